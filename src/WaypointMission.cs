using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Scripts/Mission/Waypoint")]
public class WaypointMission : Mission
{
	#region Public Members
	
	/// <summary>
	/// Each trigger's PlayerTriggered event is hooked in Start; only the trigger held in
	/// curWaypoint advances the mission.
	/// </summary>
	public PlayerInsideTrigger[]		waypoints;		// Waypoints to visit
	public float						minDistToNextWaypoint = 20f;
	
	#endregion
	
	#region Private Members
	
	List<PlayerInsideTrigger>			waypointsLeft;
	PlayerInsideTrigger					curWaypoint;
	int									totalWaypointsCleared;
	
	[System.Serializable]
	public class WaveDef
	{
		public GameObject[] prefabs;
		/// <summary>
		/// Waves fire once this many waypoints are cleared; Start raises each to at least one more
		/// than the previous, e.g. -1, -1, 5 becomes 0, 1, 5.
		/// </summary>
		public int numWaypointsCleared = -1;	// Inclusive
	}
	
	public WaveDef[]					waves;
	
	public float						minTimeBeforeNextSpawn;
	float 								nextSpawnTime;
	
	WaveDef								curWave;
	int 								idxWave = -1;
	BaseBot[] 							curWaveBots;
	
	public AudioEvent					saraWayPointReachedProceedNext;
	public AudioEvent					saraWayPointReachedProceedFinal;

	#endregion
	
	#region MonoBehaviour Functions
	
	// Use this for initialization
	protected override void Start() {
		
		base.Start();
		
		foreach (PlayerInsideTrigger trigger in waypoints)
			trigger.PlayerTriggered += new PlayerInsideTrigger.PlayerTriggeredHandler(PlayerTriggeredCapturePoint);
		
		// Hook up the wave clears
		int minNumWaypointsCleared = 0;
		// Forces strictly increasing thresholds so UpdateSpawnDefinition can stop scanning at the
		// first wave not yet reached.
		foreach (WaveDef def in waves)
		{
			if (def.numWaypointsCleared < minNumWaypointsCleared)
				def.numWaypointsCleared = minNumWaypointsCleared;
			minNumWaypointsCleared = def.numWaypointsCleared+1;
		}
	}
	#endregion
	
	#region Mission Implementation
	
	/// <summary>
	/// Handler for Trigger's PlayerTriggered event.
	/// 
	/// When the active waypoint is entered while the mission is running,
	/// call ChooseNextWaypoint().
	/// </summary>
	/// <param name="sender">
	/// A <see cref="PlayerInsideTrigger"/>
	/// </param>
	/// <param name="entered">
	/// A <see cref="System.Boolean"/>
	/// </param>
	void PlayerTriggeredCapturePoint(PlayerInsideTrigger sender, bool entered) {
		
		if (state == State.Running) {
			
			// Process the waypoint cleared and find the next waypoint
			if (entered && curWaypoint != null && sender == curWaypoint)
				ChooseNextWaypoint();
		}
	}
	
	/// <summary>
	/// Called when a mission is started.
	/// 
	/// This can be overriden by subclassing the Mission. Note that when overriding
	/// this function, you have to call base first.
	/// </summary>
	public override void StartMission() {

		// StartMission may be called repeatedly; the first call copies the waypoint list, later
		// calls wait in Starting until the exit door is closed.
		if (state == State.Inactive) {
			
			waypointsLeft = new List<PlayerInsideTrigger>(waypoints);
			
			base.StartMission();
			
			musicManager.PlayCombatMusic();
		}
		if (state == State.Starting && exitDoor.IsClosed) {
			state = State.Running;
			
			// Display the mission progress UI
			hudManager.hudMissionProgress.enabled = true;
			hudManager.hudMissionProgress.UseSecondaryColor(false);
			
			ChooseNextWaypoint();
		}
	}
	
	/// <summary>
	/// Remove the current waypoint and find the next one to move to.
	/// 
	/// After selecting the new waypoint, ask for the next spawn definition.
	/// 
	/// When there are no more waypoints left, end the mission.
	/// </summary>
	void ChooseNextWaypoint() {
		
		// Stays null on the first pick, so the opening waypoint is purely random and no distance
		// test is made.
		PlayerInsideTrigger lastTrigger = null;
		
		// Remove the last waypoint
		if (curWaypoint)
		{
			WaypointManager.instance.RemoveWaypoint(curWaypoint.transform);
			lastTrigger = curWaypoint;
			
			curWaypoint = null;
			++totalWaypointsCleared;
		}
		
		// Pick the next waypoint
		if (waypointsLeft.Count > 0)
		{
			int idxWaypoint = 0;
			if (waypointsLeft.Count > 1)
			{
				idxWaypoint = Random.Range(0, waypointsLeft.Count);
				
				if (lastTrigger != null)
				{
					// Grab waypoint that is the furthestaway from the current waypoint
					int idxMostDistant = idxWaypoint;
					float maxDistanceSeen = 0;
					// Walks the list once from a random start, wrapping around; the first waypoint
					// at least minDistToNextWaypoint away wins, otherwise the farthest seen.
					for(int i=0; i<waypointsLeft.Count; i++)
					{
						PlayerInsideTrigger waypoint = waypointsLeft[idxWaypoint];
						float distance = Vector3.Distance(waypoint.transform.position, lastTrigger.transform.position);
						if (distance > maxDistanceSeen)
						{
							idxMostDistant = idxWaypoint;
							maxDistanceSeen = distance;

							// No need to evaluate the rest if this one is far away enough,
							// this is a fairly arbitrary distance though
							if (maxDistanceSeen >= minDistToNextWaypoint)
								break;
						}
						
						if (++idxWaypoint >= waypointsLeft.Count) idxWaypoint = 0;
					}
					
					idxWaypoint = idxMostDistant;
				}
				
				// The proceed-next line is skipped on the very first pick, when nothing has been
				// reached yet.
				if (waypointsLeft.Count != waypoints.Length &&
				    saraWayPointReachedProceedNext != null)
				    Instantiate(saraWayPointReachedProceedNext.gameObject);
			}
			else if (saraWayPointReachedProceedFinal != null)
				Instantiate(saraWayPointReachedProceedFinal.gameObject);
			
			curWaypoint = waypointsLeft[idxWaypoint];
			waypointsLeft.Remove(curWaypoint);
			
			// Show the new waypoint
			WaypointManager.instance.AddWaypoint(curWaypoint.transform);
			
			// Update progress
			hudManager.hudMissionProgress.progress = (float)(waypoints.Length-waypointsLeft.Count-1) / (float)waypoints.Length;
			
			// Decide if we need to set up different spawn characteristics
			UpdateSpawnDefinition();
		}
		else
		{
			// End Mission
			hudManager.hudMissionProgress.enabled = false;
			
			EndMission();
		}
	}
	
	/// <summary>
	/// Picks the last wave whose threshold is reached; the check against idxWave means waves only
	/// ever advance, never repeat.
	/// </summary>
	void UpdateSpawnDefinition() {
		
		int newWaveIdx = -1;
		for (int i=0; i<waves.Length; i++)
		{
			if (waves[i].numWaypointsCleared <= totalWaypointsCleared)
				newWaveIdx = i;
			else
				break;
		}
		
		if (newWaveIdx != -1 && newWaveIdx > idxWave)
		{
			curWave = waves[newWaveIdx];
			idxWave = newWaveIdx;

			// One slot per prefab; a null slot means that prefab's bot is not alive and may be
			// spawned again.
			curWaveBots = new BaseBot[curWave.prefabs.Length];
		}
	}

	BaseBot SpawnBot(GameObject prefab, SpawnPoint sp)
	{
		if (prefab != null && sp != null)
		{
			Vector3 pos = GetFreeSpawnLocation(sp.transform);

			GameObject createdBot = (GameObject)Instantiate(prefab, pos, sp.transform.rotation);
			createdBot.transform.parent = LevelManager.instance.ActiveLevel.transform;
			botsAlive.Add(createdBot);
			
			BaseBot botScript = createdBot.GetComponent<BaseBot>();
			botScript.OnDeath += OnBotKilled;
			
			return botScript;
		}

		return null;
	}
	
	protected override void OnBotKilled(BaseBot killedBot, GameObject killedBy, BaseBot.DeathType deathType) {
		
		base.OnBotKilled(killedBot, killedBy, deathType);
		
		CheckBarryComment(deathType);
		
		// Only the first kill after a spawn batch starts the delay; further kills leave the timer
		// unchanged.
		if (nextSpawnTime == -1f)
			nextSpawnTime = Time.time + minTimeBeforeNextSpawn;
		
		for (int i=0; i<curWaveBots.Length; i++)
			if (curWaveBots[i] == killedBot)
			{
				curWaveBots[i] = null;
				break;
			}
	}
	
	/// <summary>
	/// Called from Update only when the mission is running.
	/// </summary>
	void UpdateSpawning() {

		if (curWave != null)
		{
			if (spawnPoints != null && spawnPoints.Length > 0)
			{
				// nextSpawnTime is -1 until a bot dies, so no bots spawn until the first kill
				// after a wave is chosen.
				if (nextSpawnTime != -1f && Time.time >= nextSpawnTime)
				{
					if (botsAlive.Count < curWaveBots.Length)
					{
						List<int> validIndices = new List<int>();
						for (int i=0; i<curWaveBots.Length; i++)
						{
							if (curWaveBots[i] == null)
								validIndices.Add(i);
						}
						
						// Only empty slots are refilled, each with its own prefab, at a random
						// spawn point.
						int numToSpawn = curWaveBots.Length-botsAlive.Count;
						for (int i=0; i<numToSpawn; i++)
						{
							if (validIndices.Count > 0)
							{
								int chosenIdx = 0;
								if (validIndices.Count > 1)
								{
									chosenIdx = Random.Range(0, validIndices.Count);
								}
								
								SpawnPoint sp = spawnPoints[0];
								if (spawnPoints.Length > 1)
								{
									sp = spawnPoints[Random.Range(0, spawnPoints.Length)];
								}
								
								curWaveBots[validIndices[chosenIdx]] = SpawnBot(curWave.prefabs[validIndices[chosenIdx]], sp);
								validIndices.RemoveAt(chosenIdx);
							}
						}
						
						// Cleared even if fewer bots were spawned than slots, so the next batch
						// waits for another kill.
						nextSpawnTime = -1f;
					}
				}
			}
		}
	}
	
	#endregion
	
	#region Component Overrides
	
	protected override void UpdateMission() {

		if (state == State.Running)
		{
			UpdateSpawning();
		}
	}
	#endregion
}
