/*
 * Plays a randomly chosen audio prefab at every listed position after a random start delay,
 * optionally repeating. The coroutine schedules each round by setting per-position start times and
 * picking a clip, then Update spawns the clip at each position as its time passes. The
 * readyForPlay flag hands control between them: the coroutine only schedules while it is false,
 * and Update clears it once every position has played.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
	
	public class Announcer : MonoBehaviour {
			
		public AudioEvent[] A_AudioPrefab;
		private List<AudioEvent> sounds = new List<AudioEvent>();
			
		private bool paused;
		private float delay = 1;
		public float initialDelay_min;
		public float initialDelay_max;
			
		public float betweenPlayDelay_min = 1;
		public float betweenPlayDelay_max = 1;
		public bool loop;

		public Transform[] positions;
		private float[] time;
	
		private bool readyForPlay;
		private int numberPlayed = 0;
		private bool[] played;

		private List<int> randomPool = new List<int>();
		private int randomInt = 0;
		private int prevRandomInt;
			
		void Start () {
			// The coroutine runs only up to its first yield here, so time and played are allocated
			// before it reads them.
			StartCoroutine(PlayAudioSourceSequential());
			time = new float[positions.Length];
			played = new bool[positions.Length];
			for(int i = 0; i < played.Length; i ++) {
				played[i] = false;
			}
			for(int i = 0; i < A_AudioPrefab.Length; i ++) {
				randomPool.Add(i);
			}
		}
	
		IEnumerator PlayAudioSourceSequential() {
			Random.seed = System.DateTime.Now.Millisecond;
			yield return new WaitForSeconds(Random.Range(initialDelay_min, initialDelay_max));
			
			do {
				if(!paused && positions.Length > 0 && !readyForPlay) {
					for(int i = 0; i < positions.Length; i ++) {
						// Farther positions start later: a distance of 250 gives 2.5 seconds after
						// now.
						time[i] = Time.time + AudioManager.instance.DistanceToAudioListener(positions[i].position) / 100;
					}
					readyForPlay = true;
					
					// Clips are drawn without replacement, and the pool is refilled once it is
					// empty.
					if(randomPool.Count == 0) {
						randomPool.Clear();
						for(int i = 0; i < A_AudioPrefab.Length; i ++) {
							randomPool.Add(i);
						}
					}
					else {
						prevRandomInt = -1;
					}
					randomInt = Random.Range(0, randomPool.Count);
					// Retries only happen just after a refill, since otherwise prevRandomInt was
					// reset to -1.
					while(randomPool.Count > 1 && randomInt == prevRandomInt) {
						randomInt = Random.Range(0, randomPool.Count);
					}
					prevRandomInt = randomPool[randomInt];
					randomPool.RemoveAt(randomInt);
				}
				
				delay = Random.Range(betweenPlayDelay_min, betweenPlayDelay_max);
				// Keeps a positive wait so a zero delay range still yields between rounds.
				delay = Mathf.Max(delay, 0.01f);
				yield return new WaitForSeconds (delay);
			} while(loop);
		}
		
		public void Pause() {
			paused = true;
		}
		
		public void Resume() {
			paused = false;
		}
		
		void Update() {
			if(readyForPlay) {
				for(int i = 0; i < positions.Length; i ++) {
					if(Time.time > time[i] && !played[i]) {
						AudioEvent newSound = Instantiate(A_AudioPrefab[prevRandomInt]) as AudioEvent;
						newSound.transform.position = positions[i].position;
						newSound.playOnAwake = true;
						sounds.Add(newSound);
						numberPlayed ++;
						played[i] = true;
					}
				}
				
				// Once every position has fired, reset so the coroutine can schedule the next
				// round.
				if(numberPlayed >= positions.Length) {
					readyForPlay = false;
					numberPlayed = 0;
					for (int i = 0; i < played.Length; i ++) {
						played[i] = false;
					}
					readyForPlay = false;
					sounds.Clear();
				}
			}
		}
	}
