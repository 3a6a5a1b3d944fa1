/*
 * Runs a scripted tutorial mission. While starting, it waits for exitDoor to close and then arms
 * the first kill room. Each kill room waits for the player to enter its start trigger, plays an
 * optional sound, and spawns its bots. When every tracked bot is dead it plays a closing sound,
 * then opens the room's exit door and arms the next room. After the last room it ends the mission.
 * A separate wave mode waits on startWaveTrigger, plays a briefing, and spawns each wave after a
 * pause once the previous one is cleared, ending after the final wave.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Scripts/Mission/Tutorial")]
public class TutorialMission : Mission {

	[System.Serializable]
	public class Wave
	{
		public float minSpawnDistance = 0.0f;
		public GameObject[] bots;
		
		public int spawnPointCount = 2;
		public float maxSpawnDistance = 10.0f;
	}
	
	[System.Serializable]
	public class KillRoom
	{
		public PlayerInsideTrigger startTrigger = null;
		public Transform waypoint = null;
		public AudioEvent soundBeforeSpawn = null;
		public AudioEvent soundAfterSpawn = null;
		public Door exitDoor = null;	
	
		public GameObject[] bots = null;
	}

	public AudioEvent saraBriefWavePrefab = null;
	public AudioEvent saraNextWavePrefab = null;
	public AudioEvent saraFinalWavePrefab = null;

	public Wave[] waves = null;
	
	public PlayerInsideTrigger startWaveTrigger = null;
	
	public KillRoom[] killRooms = null;
	
	public int pauseBetweenWaves = 10;
	
	/// <summary>
	/// The room whose trigger, sounds, bots and exit door the kill-room steps act on; it stays null
	/// until NextKillRoom first runs.
	/// </summary>
	private KillRoom curKillRoom = null;
	
	/// <summary>
	/// Both indices start at -1 so the first pre-increment lands on element 0. For example, with
	/// three rooms idxKillRoom goes 0, 1, 2, and then the +1 &lt; Length check fails.
	/// </summary>
	private int curWave = -1;
	private int idxKillRoom = -1;
	
	private enum TutorialState
	{
		KillRoom,
		Wave,
	}
	
	/// <summary>
	/// Only Starting lets a start trigger begin a room, and only Killing lets a kill finish it, so
	/// trigger or death callbacks in other states are ignored.
	/// </summary>
	private enum KillRoomState
	{
		NotStarted,
		Starting,
		Killing,
		Stopping,
		Ending,
	}
	
	private KillRoomState killRoomState = KillRoomState.NotStarted;
	private TutorialState tutorialState = TutorialState.KillRoom;

	protected override void Update ()
	{
		if (state == State.Starting)
		{
			// The first room is armed only once exitDoor reports closed. Until then the state
			// stays Starting and base.Update is not run.
			if (exitDoor.IsClosed)
			{
				NextKillRoom();                                                                      
			
				state = State.Running;
			}
		}
		else
		{
			base.Update();
		}
	}
	
	protected override void OnBotKilled(BaseBot killedBot, GameObject killedBy, BaseBot.DeathType deathType)
	{
		base.OnBotKilled(killedBot, killedBy, deathType);
		
		// Requiring Killing means deaths reported while a room is already stopping do not start a
		// second StopKillRoom.
		if (tutorialState == TutorialState.KillRoom && killRoomState == KillRoomState.Killing)
		{
			if (botsAlive.Count == 0)
			{
				StartCoroutine(StopKillRoom());
			}
		}		
		else if (tutorialState == TutorialState.Wave)
		{
			CheckBarryComment(deathType);
			
			if (botsAlive.Count == 0)
			{
				StartCoroutine(CheckNextWave());
			}
		}
	}
	
	private void PlayerTriggeredStartTrigger(PlayerInsideTrigger sender, bool entered)
	{
		if (entered && state == State.Running)
		{
			if (tutorialState == TutorialState.KillRoom)
			{
				if (killRoomState == KillRoomState.Starting && sender == curKillRoom.startTrigger)
				{
					// Unsubscribing before the coroutine starts means re-entering the trigger
					// cannot start the same room twice.
					curKillRoom.startTrigger.PlayerTriggered -= PlayerTriggeredStartTrigger;
				
					StartCoroutine(StartKillRoom());
				}
			}
			else if (tutorialState == TutorialState.Wave)
			{
				if (sender == startWaveTrigger)
				{
					startWaveTrigger.PlayerTriggered -= PlayerTriggeredStartTrigger;
					
					if (waves.Length > 0)
					{
						if (saraBriefWavePrefab)
							Instantiate(saraBriefWavePrefab.gameObject);
						
						// The first wave spawns 5 seconds after entry, and Invoke calls it by
						// name, so SpawnNextWave must keep that name.
						Invoke("SpawnNextWave", 5.0f);
						
						musicManager.PlayCombatMusic();
					}
					else
					{
						EndMission();
					}
				}
			}
		}
	}
	
	private void NextKillRoom()
	{
		// Does nothing once the last room has been reached. Otherwise it arms the next room's
		// start trigger, shows its waypoint and sets Starting.
		if (idxKillRoom + 1 < killRooms.Length)
		{
			curKillRoom = killRooms[++idxKillRoom];
			curKillRoom.startTrigger.PlayerTriggered += PlayerTriggeredStartTrigger;
			
			WaypointManager.instance.AddWaypoint(curKillRoom.waypoint);
			
			killRoomState = KillRoomState.Starting;
		}
	}

	private IEnumerator StartKillRoom()
	{	
		if (curKillRoom.soundBeforeSpawn)
		{
			GameObject soundObj = Instantiate(curKillRoom.soundBeforeSpawn.gameObject) as GameObject;
			
			AudioEvent soundEvent = soundObj.GetComponent<AudioEvent>();
			// Polls once per frame until the instantiated sound stops, so bots appear only after
			// it finishes.
			do
			{
				yield return null;
			}
			while (soundEvent.IsPlaying());
		}
		
		killRoomState = KillRoomState.Killing;
		
		yield return new WaitForSeconds(1.0f);
		
		SpawnPoint[] spawnPoints = LevelManager.instance.ActiveLevel.GetComponentsInChildren<SpawnPoint>();
		// Each bot prefab goes to a randomly chosen spawn point of the active level, so two bots
		// may share one point. A prefab can hold several BaseBots, and each is tracked in
		// botsAlive and hooked to OnBotKilled.
		if (spawnPoints.Length > 0 && curKillRoom.bots.Length > 0)
		{
			foreach (GameObject bot in curKillRoom.bots)
			{
				Vector3 spawnPosition = spawnPoints[Random.Range(0, spawnPoints.Length)].transform.position;	
				
				GameObject obj = Instantiate(bot, spawnPosition, Quaternion.identity) as GameObject;
				obj.transform.parent = LevelManager.instance.ActiveLevel.transform;
				
				BaseBot[] bots = obj.GetComponentsInChildren<BaseBot>();
				foreach (BaseBot b in bots)
				{
					botsAlive.Add(b.gameObject);
				
					b.OnDeath+= OnBotKilled;
				}
			}
		}
	}

	private IEnumerator StopKillRoom()
	{
		killRoomState = KillRoomState.Stopping;
		
		yield return new WaitForSeconds(1.0f);
	
		if (curKillRoom.soundAfterSpawn)
		{
			GameObject soundObj = Instantiate(curKillRoom.soundAfterSpawn.gameObject) as GameObject;
			
			AudioEvent soundEvent = soundObj.GetComponent<AudioEvent>();		
			do
			{
				yield return null;
			}
			while (soundEvent.IsPlaying());
		}
		
		// A room that is not the last opens its exit door and arms the next room at once. The last
		// room ends the mission first and opens its door only after state reaches Ended.
		if (idxKillRoom + 1 < killRooms.Length)
		{
			curKillRoom.exitDoor.OpenDoor();
		
			NextKillRoom();
		}
		else
		{
			killRoomState = KillRoomState.Ending;
			
			EndMission();
			
			while (state != State.Ended)
			{
				yield return null;
			}
			
			curKillRoom.exitDoor.OpenDoor();
		}
	}

	private void StartWave()
	{
		tutorialState = TutorialState.Wave;
		
		startWaveTrigger.PlayerTriggered += PlayerTriggeredStartTrigger;			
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
		SpawnPoint[] sps = GetRatedpawnPoints(wave.minSpawnDistance, wave.maxSpawnDistance);
		// Starts at a random rated spawn point, then steps forward 1 or 2 points with wrap-around.
		// For example, with 4 points, starting at 3 and stepping 2 gives index 1.
		int idx= UnityEngine.Random.Range(0, sps.Length);
	
		foreach(GameObject prefab in wave.bots)
		{
			SpawnBot(prefab, sps[idx]);
			
			idx= (idx+ UnityEngine.Random.Range(1, 3)) % sps.Length;
		}	
	}
	
	private void SpawnBot(GameObject prefab, SpawnPoint sp)
	{
		// A null prefab or spawn point is skipped and no bot is spawned.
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
			}
		}
	}

	private IEnumerator CheckNextWave()
	{
		// Waits until SgtBarryManager stops talking, then one more second, before announcing the
		// next wave or ending.
		while(SgtBarryManager.instance.Talking)
		{
			yield return null;
		}
		
		yield return new WaitForSeconds(1.0f);
		
		if (curWave + 1 < waves.Length)
		{
			// This compares the index of the wave about to spawn with the last index. With 3
			// waves, clearing wave 0 announces wave 1 as a next wave, while clearing wave 1 plays
			// the final prefab if one is set, otherwise the next-wave one.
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
