/*
 * Plays radio messages as a small state machine driven by Update. Each Play method sets a request
 * flag or comment and moves the state to ReadyForStartNoise. Update then starts the background
 * noise and the opening static, plays one clip, plays the closing static, and finally stops the
 * background noise. When several requests are pending, the debrief plays first, then the
 * after-death clip, then the mood clip, then any comment. Start instantiates every prefab as a
 * child first, because Update calls the instances directly.
 */
using System.Collections.Generic;
using UnityEngine;

public class SgtBarryManager : MonoBehaviour 
{
	public AudioEvent[] debriefingsPrefab;
	public AudioEvent moodCommentPrefab;
	AudioEvent	    moodCommentSound;
	public AudioEvent afterDeathPrefab;
	AudioEvent	    afterDeathSound;
	public AudioEvent allCommentsPrefab;
	AudioEvent  	allCommentsSound;
	public AudioEvent radioStaticStartPrefab;
	AudioEvent	    radioStaticStartSound;
	public AudioEvent radioBackgroundNoisePrefab;
	AudioEvent	    radioBackgroundNoiseSound;
	public AudioEvent radioStaticEndPrefab;
	AudioEvent	    radioStaticEndSound;
	
	/// <summary>
	/// Holds one instance per debriefing prefab, in prefab order; debriefMeter picks which one
	/// plays, with PlayDebriefBad choosing index 0 and PlayDebriefGood index 1.
	/// </summary>
	List<AudioEvent> debriefingsSound = new List<AudioEvent>();
	
	State state;
	Comment comment;
	
	/// <summary>
	/// Index into debriefingsSound; starts at 1, and Start clamps it back to 0 when there is a
	/// single debriefing.
	/// </summary>
	int debriefMeter = 1;
	
	public float minTimeBetweenComments = 10f;
	/// <summary>
	/// Time.time of the last accepted comment, used by PlayComment to space comments apart.
	/// </summary>
	float lastPlayedCommentTime;
	
	/// <summary>
	/// Request flags set by the Play methods and read by Update; debrief stays set until the
	/// closing static ends.
	/// </summary>
	bool debrief, mood, afterDeath;
	
	public enum State
	{
		Off,
		ReadyForStartNoise,
		StartNoisePlaying,
		BarryPlaying,
		EndnoisePlaying
	}
	
	public enum Comment
	{
		Off,
		Headshot,
		Killspree,
		GoodAccuracy,
		BadAccuracy,
		BotExplodeHit
	}
	
	public enum MeterChange
	{
		Down = 0,
		Same = 1,
		Up = 2
	}
	
	
	public delegate void DebriefEndedHandler();
	public event DebriefEndedHandler OnDebriefEnded;
	
	/// <summary>
	/// True during every stage from a queued request until the closing static finishes.
	/// </summary>
	public bool Talking
	{
		get { return state != State.Off; }
	}
	
	static SgtBarryManager s_Instance = null; // Our instance to allow this script to be called without a direct connection.
	public static SgtBarryManager instance
	{
		get
		{
			if(s_Instance == null)
			{
				s_Instance = FindObjectOfType(typeof (SgtBarryManager)) as SgtBarryManager;
			}
			
			return s_Instance;
		}
	}
	
	void Awake()
	{
		GameManager.instance.GameStateChangedManagersOnly += GameStateChanged;
	}
	
	void GameStateChanged(GameManager.State state)
	{
		if(state == GameManager.State.Init)
		{
			// Drops all debrief-end subscribers when the game returns to Init, so handlers
			// registered before the reset are not called.
			OnDebriefEnded = null;
		}
	}
	
	void Start () 
	{
		// Backdates the last comment time so the spacing check passes as soon as Time.time moves
		// past its value at Start.
		lastPlayedCommentTime = Time.time - minTimeBetweenComments;

		if(debriefingsPrefab.Length > 0)
		{
			foreach(AudioEvent debriefing in debriefingsPrefab)
			{
				debriefingsSound.Add(InstantiateAndParent(debriefing));
			}
			// With three prefabs the meter stays at 1.
			debriefMeter = Mathf.Min(debriefMeter, debriefingsSound.Count - 1);
		}
		
		if(allCommentsPrefab)
		{
			allCommentsSound = InstantiateAndParent(allCommentsPrefab);
		}
		
		if(moodCommentPrefab)
		{
			moodCommentSound = InstantiateAndParent(moodCommentPrefab);
		}
		
		if(afterDeathPrefab)
		{
			afterDeathSound = InstantiateAndParent(afterDeathPrefab);
		}
		
		if(radioStaticStartPrefab)
		{
			radioStaticStartSound = InstantiateAndParent(radioStaticStartPrefab);
		}
		
		if(radioBackgroundNoisePrefab)
		{
			radioBackgroundNoiseSound = InstantiateAndParent(radioBackgroundNoisePrefab);
		}
		
		if(radioStaticEndPrefab)
		{
			radioStaticEndSound = InstantiateAndParent(radioStaticEndPrefab);
		}
	}
	
	
	AudioEvent InstantiateAndParent(AudioEvent prefab)
	{
		// Parents each copy to this manager so it follows it and is destroyed along with it.
		AudioEvent retObject = Instantiate(prefab) as AudioEvent;
		retObject.transform.parent = transform;
		return retObject;
	}
	
	void Update () 
	{
		if(state == State.ReadyForStartNoise)
		{
			radioBackgroundNoiseSound.Play();
			radioStaticStartSound.Play();
			state = State.StartNoisePlaying;
		}
		else if(state == State.StartNoisePlaying)
		{
			// Once the opening static ends, only the highest-priority pending request plays. Every
			// comment kind uses the same allCommentsSound. The debrief flag is not cleared here,
			// because the end-noise stage checks it to fire OnDebriefEnded.
			if(!radioStaticStartSound.IsPlaying())
			{
				if(debrief)
				{
					debriefingsSound[debriefMeter].Play();
				}
				else if(afterDeath)
				{
					afterDeathSound.Play();
					afterDeath = false;
				}
				else if(mood)
				{
					moodCommentSound.Play();
					mood = false;
				}
				else if(comment == Comment.Headshot)
				{
					allCommentsSound.Play();
					comment = Comment.Off;
				}
				else if(comment == Comment.BadAccuracy)
				{
					allCommentsSound.Play();
					comment = Comment.Off;
				}	
				else if(comment == Comment.BotExplodeHit)
				{
					allCommentsSound.Play();
					comment = Comment.Off;
				}
				else if(comment == Comment.GoodAccuracy)
				{
					allCommentsSound.Play();
					comment = Comment.Off;
				}
				else if(comment == Comment.Killspree)
				{
					allCommentsSound.Play();
					comment = Comment.Off;
				}
				
				state = State.BarryPlaying;
			}
		}
		else if(state == State.BarryPlaying)
		{
			// Moves on only once none of the four clips is playing, whichever one was started.
			if(!afterDeathSound.IsPlaying() && !debriefingsSound[debriefMeter].IsPlaying() && !moodCommentSound.IsPlaying() && !allCommentsSound.IsPlaying())
			{
				radioStaticEndSound.Play();
				state = State.EndnoisePlaying;
			}
		}
		else if(state == State.EndnoisePlaying)
		{
			if(!radioStaticEndSound.IsPlaying())
			{
				// The state becomes Off before the handler runs, so Talking is already false
				// inside OnDebriefEnded subscribers.
				state = State.Off;
				
				radioBackgroundNoiseSound.Stop();
				
				if(debrief)
				{
					if(OnDebriefEnded != null)
					{
						OnDebriefEnded();
					}
					
					debrief = false;
				}
			}
		}
	}
	
	public void PlayDebrief(MeterChange meterChange)
	{
		switch(meterChange)
		{
			case MeterChange.Down:
				debriefMeter--;
				break;
			
			case MeterChange.Up:
				debriefMeter++;
				break;
		}
		
		// Keeps the index in range: Down from 0 gives -1, which clamps to 0; with three
		// debriefings, Up from 2 gives 3, which clamps to 2. Same leaves the index unchanged.
		debriefMeter = (int)Mathf.Clamp(debriefMeter, 0, debriefingsSound.Count - 1);
		
		debrief = true;
		// Setting this state while a message is playing restarts the sequence from the opening
		// static on the next Update.
		state   = State.ReadyForStartNoise;
	}
	
	public void PlayDebriefGood()
	{
		// The Min keeps the index valid when only one debriefing exists.
		debriefMeter = Mathf.Min(1, debriefingsSound.Count - 1);
		debrief = true;
		state   = State.ReadyForStartNoise;
	}
	
	public void PlayMood()
	{
		mood = true;
		state = State.ReadyForStartNoise;
	}
	
	public void PlayAfterDeath()
	{
		afterDeath = true;
		state = State.ReadyForStartNoise;
	}
	
	public void PlayDebriefBad()
	{
		debriefMeter = 0;
		debrief = true;
		state   = State.ReadyForStartNoise;
	}
	
	public void PlayComment(Comment comment)
	{
		// Comments less than minTimeBetweenComments seconds apart are dropped and not queued; a kill
		// spree, which comes with the headshot comment it follows, is never dropped.
		if(comment == Comment.Killspree || Time.time - lastPlayedCommentTime > minTimeBetweenComments)
		{
			this.comment = comment;
			state = State.ReadyForStartNoise;
			// A kill spree also resets the timer, so it holds off the next ordinary comment as
			// well.
			lastPlayedCommentTime = Time.time;
		}
	}
}
