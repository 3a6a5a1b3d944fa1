/*
 * Runs a wave-survival mission. Once exitDoor is closed while starting, it shows a progress bar,
 * starts combat music and spawns the first wave after 5 seconds. When every tracked bot is dead,
 * it waits for SgtBarryManager to stop talking, updates progress, announces the next or final
 * wave, pauses, and spawns it. After the last wave it ends the mission.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Scripts/Mission/Wave")]
public class WaveMission : Mission
{
	[System.Serializable]
	public class Wave
	{
		public float minSpawnDistance = 0.0f;
		public GameObject[] bots;
		
		public int spawnPointCount = 2;
		public float maxSpawnDistance = 10.0f;
	}

	public AudioEvent saraNextWavePrefab = null;
	public AudioEvent saraFinalWavePrefab = null;

	public Wave[] waves = null;
	public Transform[] patrolPositions= null;

	public int pauseBetweenWaves = 10;
	
	private int curWave = -1;

	protected override void Update ()
	{
		// base.Update is never called here, so only the Starting-to-Running step is handled each
		// frame.
		if (state == State.Starting && exitDoor.IsClosed)
		{
			state = State.Running;

			InitiateMission();
		}
	}

	private void InitiateMission()
	{
		if (waves.Length > 0)
		{
			hudManager.hudMissionProgress.enabled = true;
			hudManager.hudMissionProgress.progress = 0.0f;
			hudManager.hudMissionProgress.UseSecondaryColor(false);
		
			Invoke("SpawnNextWave", 5.0f);
			
			musicManager.PlayCombatMusic();
		}
		else
		{
			EndMission();
		}
	}
	
	private void SpawnNextWave()
	{
		if (curWave + 1 < waves.Length)
		{ 
			SpawnWave(waves[++curWave]);
		}
	}
	
	private void SpawnWave(Wave wave)
	{
		SpawnPoint[] sps= GetRatedpawnPoints(wave.minSpawnDistance, wave.maxSpawnDistance);
		int idx= UnityEngine.Random.Range(0, sps.Length);
	
		foreach(GameObject prefab in wave.bots)
		{
			SpawnBot(prefab, sps[idx]);
			
			idx= (idx+ (int)UnityEngine.Random.Range(1, 3)) % sps.Length;
		}

	}
	
	
	private void SpawnBot(GameObject prefab, SpawnPoint sp)
	{
		if (prefab != null && sp != null)
		{
			Vector3 location= GetFreeSpawnLocation(sp.transform);

			GameObject obj = Instantiate(prefab, location, sp.transform.rotation) as GameObject;
			obj.transform.parent = LevelManager.instance.ActiveLevel.transform;
			
			BaseBot[] bots= obj.GetComponentsInChildren<BaseBot>();
			foreach(BaseBot b in bots)
			{
				botsAlive.Add(b.gameObject);
			
				b.OnDeath+= OnBotKilled;

				// Swarm bots receive the patrol positions, and stop following on awake, only when
				// patrol positions are set. Other bots are left unchanged.
				if (patrolPositions.Length > 0)
				{
					SwarmBot swarmBot = b as SwarmBot;
					if (swarmBot)
					{
						swarmBot.bFollowOnAwake= false;
						swarmBot.patrolObjects.AddRange(patrolPositions);
					}
				}
			}
		}
	}

	protected override void OnBotKilled(BaseBot killedBot, GameObject killedBy, BaseBot.DeathType deathType)
	{
		base.OnBotKilled(killedBot, killedBy, deathType);
		CheckBarryComment(deathType);
		// Kills that arrive while the mission is not Running do not queue another wave.
		if (botsAlive.Count == 0 && state == State.Running)
		{
			StartCoroutine(CheckNextWave());
		}
	}

	private IEnumerator CheckNextWave()
	{
		while(SgtBarryManager.instance.Talking)
		{
			yield return null;
		}
		
		yield return new WaitForSeconds(1.0f);
		
		if (curWave + 1 < waves.Length)
		{
			// Progress is the share of waves cleared. For example, with 4 waves, clearing wave
			// index 1 sets 2/4 = 0.5.
			hudManager.hudMissionProgress.progress = (curWave + 1.0f) / waves.Length;

			if (curWave + 1 == waves.Length - 1 && saraFinalWavePrefab)
			{
				Instantiate(saraFinalWavePrefab.gameObject);
			}
			else if (saraNextWavePrefab)
			{
				Instantiate(saraNextWavePrefab.gameObject);
			}

			yield return new WaitForSeconds(pauseBetweenWaves);
		
			SpawnNextWave();
		}
		else
		{
			EndMission();
		}
	}
}
