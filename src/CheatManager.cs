/*
 * Debug keys that work only after F9 turns cheats on. F10 sends a huge TakePain to the player, F11
 * toggles god mode, and F12 ends the scene's mission. F5 unlocks the final level on Hard, and
 * holding 7 shuts down every swarm bot. The player is looked up only when the game state becomes
 * Start, so F10 does nothing before then.
 */
using UnityEngine;

public class CheatManager : MonoBehaviour {
	
	#region Public Members
	public bool cheatsEnabled = false;
	#endregion
	
	#region Private Members
	private bool godMode = false;
	
	GameObject player;
	
	#endregion
	
	#region Properties
	
	/// <summary>
	/// God mode counts only while cheats are on, so turning cheats off with F9 suspends it without
	/// clearing the F11 flag.
	/// </summary>
	public bool GodMode { get { return cheatsEnabled && godMode; } }
	
	#endregion
	
	#region Singleton Functionality
	public static CheatManager instance {
		get {
			if (s_Instance == null) {
				s_Instance = FindObjectOfType(typeof(CheatManager)) as CheatManager;
			}
			return s_Instance;
		}
	}
	
	private static CheatManager s_Instance = null;
	#endregion
	
	#region MonoBehaviour Functions
	void Awake() {
		
		GameManager.instance.GameStateChangedManagersOnly += GameStateChanged;
	}
	
	void GameStateChanged(GameManager.State state) {
		
		if (state == GameManager.State.Start) {
			
			player = GameObject.FindWithTag("Player");
		}
	}
	
	void Update() {
		
		if (Input.GetKeyDown(KeyCode.F9)) {
			cheatsEnabled = !cheatsEnabled;
		}

		
		if (cheatsEnabled) {
			if (Input.GetKeyDown(KeyCode.F10) && player) {
				player.SendMessage("TakePain", 1000000);
			}
			
			if (Input.GetKeyDown(KeyCode.F11)) {
				godMode = !godMode;
			}
			
			if (Input.GetKeyDown(KeyCode.F12)) {
				Mission mission = FindObjectOfType(typeof(Mission)) as Mission;
				if (mission != null)
					mission.SendMessage("EndMission");
			}
			
			if (Input.GetKeyDown(KeyCode.F5)) {
				
				LevelManager.instance.lastUnlockedCheckpoint.difficulty = GameManager.Difficulty.Hard;
				// Points the last unlocked checkpoint at the final entry of the level sequence.
				LevelManager.instance.lastUnlockedCheckpoint.levelIndex = LevelManager.instance.levelSequence.Length-1;
			}
			
			// GetKey fires every frame while 7 is held, so bots spawned meanwhile are shut down
			// too.
			if (Input.GetKey(KeyCode.Alpha7)) {
				
				// Kill all the bots
				SwarmBot[] bots = FindObjectsOfType(typeof(SwarmBot)) as SwarmBot[];
				foreach (SwarmBot bot in bots)
				{
					bot.SendMessage("OnShutdown", 1);
				}
			}
		}
	}
	
	void OnGUI() {
		
		if (cheatsEnabled)
		{
			GUILayout.Label("Cheats enabled: " + (cheatsEnabled ? "enabled" : "disabled"));
			GUILayout.Label("God mode: " + (godMode ? "on" : "off"));
		}
	}
	#endregion
}
