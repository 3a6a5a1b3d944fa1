using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 0168
/// <summary>
/// Mission where the player has to capture certain areas.
/// The mission is put in a "capturing state" if the player enters a starting trigger.
/// If at any time during this state the player leaves the capture trigger, the time is reduced.
/// If it reaches zero, the player needs to go back to the start trigger again to continue
/// the capturing process.
/// 
/// If a capture process is successfull, new bots are spawned until all capture areas are
/// captured.
/// </summary>
[AddComponentMenu("Scripts/Mission/Capture")]
public class CaptureMission : Mission
{
	// Gameplay
	public float captureTime = 10.0f;
	
	public bool hasToCaptureFirstArea = true;
	
	private float leftCaptureAreaTime = -1; // time when player left the capture area
	
	// Bots waves
	public BotWave[] botWaves;
	
	private int curWave = -1;
	
	// Capture Areas
	public CaptureArea[] captureAreas;
	
	private CaptureArea curCaptureArea;
	private float curCaptureTime;
	
	// Audio
	public AudioEvent saraAreaSecured;
	
	public AudioEvent saraChooseNextArea;
	
	public AudioEvent saraReturnToArea;
	private MissionState missionState;
	
	// manager
	private AudioManager audioManager;
	protected override void Start()
	{
		base.Start();
		
		if(enabled)
		{
			foreach(CaptureArea area in captureAreas)
			{
				// Handlers are hooked only when the base start left the mission enabled.
				area.startTrigger.PlayerTriggered += new PlayerInsideTrigger.PlayerTriggeredHandler(PlayerTriggeredCapturePoint);
			}
			
			audioManager = AudioManager.instance;
		}
	}
	
	private void PlayerTriggeredCapturePoint(PlayerInsideTrigger sender, bool entered)
	{
		// Only on entering, when mission is running and idle
		if(entered && state == State.Running && missionState == MissionState.Idle)
		{
			for(int i = 0; i < captureAreas.Length; i++)
			{
				// While the first area is required, only index 0 can start a capture.
				if(hasToCaptureFirstArea && i != 0) break;
				
				CaptureArea area = captureAreas[i];
				if(area.startTrigger == sender)
				{
					if(!area.Captured)
					{
						StartCapturingArea(area);
						break;
					}
				}
			}
		}
	}
	
	private void StartCapturingArea(CaptureArea newCaptureArea)
	{
		// Audio
		audioManager.PlaySaraDefendThisArea((int)captureTime);
		musicManager.PlayCombatMusic();
		
		// Gameplay
		curCaptureTime = 0;
		curCaptureArea = newCaptureArea;
		// After any capture starts, areas may be taken in any order.
		hasToCaptureFirstArea = false;
		
		// HUD
		hudManager.hudMissionProgress.enabled = true;
		hudManager.hudMissionProgress.progress = 0;
		hudManager.hudMissionProgress.UseSecondaryColor(false);
		
		UpdateSpawnParameters();
		
		missionState = MissionState.Capturing;
		
		// Waypoints
		UpdateWaypoints(curCaptureArea);
	}
	
	
	private void UpdateSpawnParameters()
	{
		// Each capture moves to the next wave, and the last wave is reused once the list runs out.
		if(curWave + 1 < botWaves.Length)
		{
			curWave++;
		}
		
		// curWave stays at -1 when there are no waves.
		if(curWave >= 0)
		{
			botWaves[curWave].nextWaveTime = Time.time + botWaves[curWave].firstWaveTime;
		}
	}
	
	private IEnumerator StopCapturingArea()
	{
		if(curCaptureArea != null)
		{
			// EndingCapture blocks new triggers and UpdateMission while the voice lines play.
			missionState = MissionState.EndingCapture;
			
			curCaptureArea.Captured = true;
			curCaptureArea = null;
			
			// Waits for the sergeant's line to finish so the voice lines do not overlap.
			while(SgtBarryManager.instance.Talking)
			{
				yield return 0;
			}
			
			bool areasNotCaptured = false;
			
			foreach(CaptureArea area in captureAreas)
			{
				if(!area.Captured)
				{
					areasNotCaptured = true;
					break;
				}
			}
			
			if(!areasNotCaptured) // everything captured
			{
				UpdateWaypoints(null);
				
				EndMission();
			}
			else
			{
				if(saraAreaSecured)
				{
					musicManager.StopCombatMusic();
					
					GameObject sound = Instantiate(saraAreaSecured.gameObject) as GameObject;
					AudioEvent sndAreaSecured = sound.GetComponent<AudioEvent>();
					
					// Waits one frame so the new sound has started before it is polled.
					yield return 0;
					
					while(sndAreaSecured.IsPlaying())
					{
						yield return 0;
					}
					
					if(saraChooseNextArea)
					{
						yield return new WaitForSeconds(1);
						
						sound = Instantiate(saraChooseNextArea.gameObject) as GameObject;
						sndAreaSecured = sound.GetComponent<AudioEvent>();
						
						yield return 0;
						
						while(sndAreaSecured.IsPlaying())
						{
							yield return 0;
						}
					}
				}

				// start next area, if player is in trigger
				{
					bool foundArea = false;
					
					foreach(CaptureArea area in captureAreas) // next capture area
					{
						// Continues straight into the next area only if the player already
						// stands on its start trigger.
						if(!area.Captured && area.startTrigger.PlayerInside)
						{
							StartCapturingArea(area);
							foundArea = true;
							break;
						}	
					}
					
					// player was not at any area, reset
					if(!foundArea)
					{
						missionState = MissionState.Idle;
						
						UpdateWaypoints(null);
					}
				}
			}
		}
	}
	
	private void UpdateWaypoints(CaptureArea captureArea)
	{
		foreach(CaptureArea area in captureAreas)
		{
			// With no area given, all uncaptured areas are marked; with one given, only its
			// waypoint is marked.
			if((captureArea == null && !area.Captured) || (captureArea != null && area.waypoint == captureArea.waypoint))
			{
				WaypointManager.instance.AddWaypoint(area.waypoint);
			}
			else
			{
				WaypointManager.instance.RemoveWaypoint(area.waypoint);
			}
		}	
	}
	
	public override void StartMission()
	{
		base.StartMission();
		
		// Only when starting or restarting
		if(state == State.Starting && exitDoor.IsClosed)
		{	
			state = State.Running;
			
			if(captureAreas.Length > 0 && captureAreas[0].startTrigger.PlayerInside)
			{
				StartCapturingArea(captureAreas[0]);
			}
			else if(hasToCaptureFirstArea)
			{
				// Points the player at the first area only, because it must be taken first.
				UpdateWaypoints(captureAreas[0]);
			}
			else
			{
				UpdateWaypoints(null);
			}
		}
	}
	
	protected override void UpdateMission()
	{	
		if(missionState == MissionState.Capturing)
		{
			float captureTimeDelta = Time.deltaTime;
			
			if(!curCaptureArea.captureTrigger.PlayerInside)
			{
				// -1 means the player is inside; the first frame outside records when they left.
				if(leftCaptureAreaTime == -1)
				{
					leftCaptureAreaTime = Time.time;
				}
				
				// Repeats the return prompt every ten seconds while the player stays outside.
				if(Time.time - leftCaptureAreaTime > 10.0f)
				{
					Object.Instantiate(saraReturnToArea.gameObject);
					leftCaptureAreaTime = Time.time;
				}
				
				// Outside the area progress drains at half speed; 10 seconds out removes 5 seconds
				// of progress.
				captureTimeDelta *= -0.5f;
			}
			else
			{
				leftCaptureAreaTime = -1;
			}
			
			// Progress is clamped between zero and captureTime, so draining never goes below zero.
			curCaptureTime = Mathf.Clamp(curCaptureTime + captureTimeDelta, 0, captureTime);
			
			// UI
			hudManager.hudMissionProgress.progress = curCaptureTime / captureTime;
			if(captureTimeDelta<0)
			{
				hudManager.hudMissionProgress.UseSecondaryColor(true);	
			}
			else
			{
				hudManager.hudMissionProgress.UseSecondaryColor(false);
			}
			
			// Once full, the capture ends and no more bots spawn for it.
			if(curCaptureTime >= captureTime)
			{
				StartCoroutine(StopCapturingArea());
				hudManager.hudMissionProgress.enabled = false;
			}
			else
			{
				// spawn bots
				
				// exclude the current waveBot if no more waves
				if(botWaves != null && botWaves.Length > 0 && curWave < botWaves.Length)
				{
					int maxBots = botWaves[curWave].maxBotsAlive;

					if(botsAlive.Count < maxBots && Time.time > botWaves[curWave].nextWaveTime)
					{
						SpawnBotWave();
						
						// Waves are at least one second apart.
						botWaves[curWave].nextWaveTime = Time.time + Mathf.Clamp(botWaves[curWave].waveFrequency, 1, botWaves[curWave].waveFrequency);
					}
				}
			}
		}
	}
	
	private void SpawnBotWave()
	{
		// The clamp keeps the index inside the waves array.
		int waveIndex = Mathf.Clamp(curWave, 0, botWaves.Length-1);
		
		// 1. Calculate SpawnPoint
		BotWave bw = botWaves[waveIndex];
		
		SpawnPoint[] spawnpoints = GetRatedpawnPoints(bw.minSpawnDistance, bw.maxSpawnDistance);
		int spIndex = Random.Range(0, spawnpoints.Length);
		
		// 2. Spawn Bots
		foreach(GameObject botPrefab in bw.bots)
		{
			SpawnBot(botPrefab, spawnpoints[spIndex]);
			// Each later bot moves one or two spawn points on, wrapping, to spread the bots out.
			spIndex = (spIndex + Random.Range (1, 3))%spawnpoints.Length;
		}
	}
	
	private void SpawnBot(GameObject prefab, SpawnPoint sp)
	{
		if(prefab != null && sp != null)
		{
			Vector3 pos = GetFreeSpawnLocation (sp.transform);
			GameObject go = Object.Instantiate(prefab, pos, sp.transform.rotation) as GameObject;
			
			// Bots are parented to the active level.
			go.transform.parent = LevelManager.instance.ActiveLevel.transform;

			BaseBot[] bots = go.GetComponentsInChildren<BaseBot>();
			
			foreach(BaseBot bot in bots)
			{
				// Each bot counts toward maxBotsAlive.
				botsAlive.Add(bot.gameObject);
				bot.OnDeath += new BaseBot.DeathHandler(OnBotKilled);
				
				// add capture area as swarmbot patrol point
				SwarmBot sb = bot as SwarmBot;
				if(sb)
				{
					// Swarm bots patrol around the area being captured.
					sb.patrolObjects.Add (curCaptureArea.waypoint);
				}
			}
			
			BotGroup group = go.GetComponent<BotGroup>();
			
			if(group)
			{
				// The group counts as one bot alive until OnBotGroupKilled removes it.
				botsAlive.Add(go);
				group.OnDeath += new BotGroup.DeathHandler(OnBotGroupKilled);
			}
		}
	}
	
	protected override void OnBotKilled(BaseBot killedBot, GameObject killedBy, BaseBot.DeathType deathType)
	{
		base.OnBotKilled(killedBot, killedBy, deathType);
		
		if(missionState == MissionState.Capturing)
		{
			CheckBarryComment(deathType);
		}
	}
	
	private void OnBotGroupKilled(BotGroup killedBot)
	{
		// A group is removed from the alive list as a whole.
		botsAlive.Remove(killedBot.gameObject);
	}
	
	// some classes used for this mission type
	[System.Serializable]
	public class BotWave
	{
		public float minSpawnDistance;
		public float maxSpawnDistance = 10;
		
		public float firstWaveTime = 1;
		public float waveFrequency = 10;
		public int maxBotsAlive = 5;
		
		[HideInInspector]
		public float nextWaveTime;
		
		public GameObject[] bots;
	}
	
	[System.Serializable]
	public class CaptureArea
	{
		public PlayerInsideTrigger startTrigger;
		public PlayerInsideTrigger captureTrigger;
		
		public Transform waypoint;
		
		private bool captured = false;
		
		public bool Captured
		{
			get{ return captured; }
			set{ captured = value; }
		}
	}
	
	private enum MissionState
	{
		Idle,
		Capturing,
		EndingCapture
		// more combat states can be added (e.g. chase thief,...)
	}
}
#pragma warning restore 0168
