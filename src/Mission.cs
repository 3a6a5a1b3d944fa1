/*
 * Base for a combat mission tied to one difficulty; only an instance whose difficulty matches the
 * current one stays enabled. StartMission closes the exit door and sets Starting, and Update
 * drives UpdateMission while Running. EndMission shuts down the live bots and starts a coroutine
 * that plays the end sound, waits for SgtBarryManager's debrief and loads the next level. When
 * that load is reported, the exit door opens with a waypoint and the state becomes Ended. Derived
 * classes use GetRatedpawnPoints and GetFreeSpawnLocation to choose spawns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class Mission : MonoBehaviour {
	
	
	
	public enum State {
		Inactive,
		Starting,
		Running,
		LoadingNext,
		Ended
	}
	
	public GameManager.Difficulty difficulty;
	public Door exitDoor;
	public AudioEvent saraStartMissionPrefab;
	public AudioEvent saraEndMissionPrefab;
	public AudioEvent saraGotoExitDoorPrefab;
	/// <summary>
	/// Headshots this many seconds apart or less count toward a spree of killSpreeCount.
	/// </summary>
	public float killSpreeTimeWindow = 5.0f;
	public int killSpreeCount = 4;

	
	
	
	protected MusicManager musicManager;
	protected State state;
	protected List<GameObject> botsAlive = new List<GameObject>();	
	protected SpawnPoint[] spawnPoints;
	protected GameObject player;
	protected HUDManager hudManager;
	
	private bool waitingForBarry;
	private List<float> killTimes = new List<float>();
	private bool exitDoorClosed;
	
	
	void Awake() {
		if(exitDoor == null) {
			Debug.LogError(name + ": The exit door must be specified in order to start a mission. Disabling..");
			enabled = false;	
		}
	}
	
	
	void OnDisable() {
		// The waypoint is removed only in Ended, the state OnLevelLoaded sets right after adding
		// it.
		if(state == State.Ended && WaypointManager.instance) {
			WaypointManager.instance.RemoveWaypoint(exitDoor.transform);
		}
	}
	
	protected bool DifficultyMatch() {
		return difficulty == GameManager.instance.CurDifficulty;
	}
	
	protected virtual void Start() {
		
		if(DifficultyMatch()) {
			player = GameObject.FindWithTag("Player");
			spawnPoints = GetComponentsInChildren<SpawnPoint>();	
			musicManager = MusicManager.instance;
			hudManager = player.GetComponent<HUDManager>();
		} else {
			state = State.Ended;
			enabled = false;
		}		
	}

	
	protected virtual void Update() {
		
		// Keeps calling StartMission while Starting, so a mission that waits for its exit door runs once it is closed.
		if(state == State.Starting)
			StartMission();
		
		if(state == State.Running)
			UpdateMission();
		
	}
	
	
	public virtual void StartMission() {
		// Acts only from Inactive, so repeated calls while Starting change nothing here.
		if(state == State.Inactive) {
			state = State.Starting;
			
			if(exitDoor.IsOpen) {
				exitDoor.CloseDoor();
			}
			
			if(saraStartMissionPrefab) {
				Instantiate(saraStartMissionPrefab.gameObject);
			}
		}
	}
	
	
	protected virtual void UpdateMission() {
		
	}
	
	
	
	protected void EndMission() {
		
		// A second call during LoadingNext or after Ended returns at once.
		if(!enabled || state == State.Ended || state == State.LoadingNext)
			return;
				
		state = State.LoadingNext;
	
		float m_delta = 0;
		
		foreach(GameObject bot in botsAlive) {
			BaseBot bBot = bot.GetComponent<BaseBot>();
			if(bBot != null) {
				bBot.OnShutdown(m_delta);
				// Shutdown delays step by 0.3 and wrap below 1: 0, 0.3, 0.6, 0.9, then 0.2.
				m_delta = Mathf.Repeat(m_delta + 0.3f, 1.0f);
			}
		}
		hudManager.hudMissionProgress.enabled = false;
		StartCoroutine(EndingMission());	
			
		musicManager.StopCombatMusic();
	}
	
	
	
	IEnumerator EndingMission() {
		
		yield return new WaitForSeconds(0.5f);
		
		// Play sound
		if(saraEndMissionPrefab) {
			GameObject saraEndMissionGO = Instantiate(saraEndMissionPrefab.gameObject) as GameObject;
			AudioEvent saraEndMissionSound = saraEndMissionGO.GetComponent<AudioEvent>();
			yield return null;
			
			// Wait for sound to finish
			while(saraEndMissionSound.IsPlaying()) {
				yield return null;
			}
		}
		
		yield return new WaitForSeconds(0.3f);
		
		// OnDebriefEnded clears waitingForBarry and detaches itself, which ends the loop below.
		SgtBarryManager.instance.OnDebriefEnded += OnDebriefEnded;
		SgtBarryManager.instance.PlayDebrief(SgtBarryManager.MeterChange.Same);
		waitingForBarry = true;
		
		while(waitingForBarry) {
			yield return null;
		}
		
		yield return new WaitForSeconds(1.0f);
		
		// Attached before LoadNextLevel is called; OnLevelLoaded acts only while LoadingNext and
		// then detaches itself.
		LevelManager.instance.LevelLoaded += OnLevelLoaded;
		LevelManager.instance.LoadNextLevel();
		
	}
	
	
	void OnDebriefEnded() {
		SgtBarryManager.instance.OnDebriefEnded -= OnDebriefEnded;
		waitingForBarry = false;	
	}
	
	void OnLevelLoaded(string levelName) {	
		if(state == State.LoadingNext) {
			if(saraGotoExitDoorPrefab) {
				Instantiate(saraGotoExitDoorPrefab.gameObject);	
			}
			LevelManager.instance.LevelLoaded -= OnLevelLoaded;					

			exitDoor.OpenDoor();
			WaypointManager.instance.AddWaypoint(exitDoor.transform);
			
			state = State.Ended;		
		}
	}
	
	
	protected virtual void OnBotKilled(BaseBot killedBot, GameObject killedBy, BaseBot.DeathType deathType) {
	
		
		botsAlive.Remove(killedBot.gameObject);	
		if(UserManager.instance) {
			// The stat is "botkill," plus the enum name, such as "botkill,HeadShot".
			UserManager.instance.GameStat("botkill," + deathType);
		}
	}

	
	
	protected void CheckBarryComment(BaseBot.DeathType deathType) {
		
		// Every headshot while Running gets a comment. Its time is logged after times older than
		// killSpreeTimeWindow are dropped. With the defaults, four logged headshots within 5
		// seconds trigger the spree comment and clear the log.
		if(state == State.Running && deathType == BaseBot.DeathType.HeadShot) {
			SgtBarryManager.instance.PlayComment(SgtBarryManager.Comment.Headshot);
			List<float> removeTimes = new List<float>();
			foreach(float t in killTimes) {
				if(Time.time - t > killSpreeTimeWindow)
					removeTimes.Add(t);
			}
			foreach(float t in removeTimes) {
				killTimes.Remove(t);
			}
			killTimes.Add(Time.time);
			if(killTimes.Count >= killSpreeCount) {
				SgtBarryManager.instance.PlayComment(SgtBarryManager.Comment.Killspree);
				killTimes.Clear();
			}
		}
	}
	
	
	
	/// <summary>
	/// Called by name through SendMessageUpwards from an OnTriggerSetSpawnpoints child. The new
	/// array replaces the one found in Start.
	/// </summary>
	void SetSpawnpoints(OnTriggerSetSpawnpoints trigger) {
		spawnPoints = trigger.spawnPoints;
	}
	
	
	
	/// <summary>
	/// With equal ends the capsule check is a sphere of radius 1, centred one unit along the
	/// spawn's up. A taken spot leads to a 3x3 grid with 2-unit steps along forward and right. The
	/// spawn's own position is returned when every cell is blocked.
	/// </summary>
	protected Vector3 GetFreeSpawnLocation(Transform sp) {
		Vector3 testPos = sp.transform.position;
		
		if(!Physics.CheckCapsule(testPos + sp.transform.up, testPos + sp.transform.up, 1.0f)) {
			return testPos;
		} else {
			for(int dir = -1; dir <= 1; dir++) {
				for(int right = -1; right <= 1; right++) {
					testPos = sp.transform.position + sp.transform.forward*dir*2.0f + sp.transform.right*right*2.0f;
					if(!Physics.CheckCapsule(testPos + sp.transform.up, testPos + sp.transform.up, 1.0f)) {
						return testPos;
					}
				}
			}
		}
		return sp.transform.position;
	}
	
	
	
	
	/// <summary>
	/// Peaks at 20 midway between the distances and falls to 0 at either end. Beyond maxDistance
	/// adds 7, inside minDistance subtracts 5, and a linecast whose first hit is the player's
	/// collider subtracts 30. With min 10 and max 30, distance 20 gives 20, 40 gives 7 and 5 gives
	/// -5.
	/// </summary>
	protected float RateSpawnPoint(SpawnPoint sp, float minDistance, float maxDistance) {
		float distPlayer = Vector3.Distance(player.transform.position, sp.gameObject.transform.position);
		float inMiddle = Mathf.InverseLerp(minDistance, maxDistance, distPlayer);
		float best =  (0.5f - Mathf.Abs(inMiddle - 0.5f))*2.0f;
		float rating = best*20.0f;
		if(distPlayer > maxDistance) {				
			rating += 7.0f;				
		} else if(distPlayer < minDistance) {
			rating -= 5.0f;
		}
		
		RaycastHit hit;
		if(Physics.Linecast(sp.transform.position, player.transform.position, out hit)) {
			if(hit.collider == player.collider)
				rating -= 30.0f;
		}
		
		return rating;
	}
	
	/// <summary>
	/// Sorts all the spawn points by their rating, best rated first.
	/// Acceptable distances are given as arguments.
	/// </summary>
	/// <returns>The sorted spawn points</returns>
	/// <param name="minDist">Minimum distance from player for spawn points</param>
	/// <param name="maxDist">Maximum distance from player for spawn points</param>
	protected SpawnPoint[] GetRatedpawnPoints(float minDist, float maxDist) {
		
		List<SpawnPoint> ratedSpawnPoints = new List<SpawnPoint>();
		
		// Insertion sort into descending order. Each point is compared from the end backwards and
		// placed after the first entry that outrates it, or at the front if none does. Inserting
		// 15 into [20, 10] lands at index 1, and an equal rating goes ahead of the older entry.
		for(int i = 0; i < spawnPoints.Length; i++) {
			SpawnPoint sp = spawnPoints[i];	
			int idx = 0;
			idx = ratedSpawnPoints.Count - 1;
			while(idx >= 0) {
				if(RateSpawnPoint(sp, minDist, maxDist) < RateSpawnPoint(ratedSpawnPoints[idx], minDist, maxDist)) {
					ratedSpawnPoints.Insert(idx+1, sp);
					break;
				}
				idx--;
			}
			if(idx < 0) {
				ratedSpawnPoints.Insert(0, sp);
			}
		}
		
		return ratedSpawnPoints.ToArray();		
	}
	
}
