/*
 * Keeps an ordered sequence of level scenes, loads them either by full scene replacement (by
 * index, checkpoint or outro) or additively one after another, and tracks reached and unlocked
 * checkpoints. RegisterLevel makes each passed level active; the first registration after a full
 * load places it and records the checkpoint. Additive loads are serialized through loadingLevel,
 * then append the new level's lightmaps and align it to the previous level's exit. PurgeLevels
 * destroys every registered level but the active one and trims the lightmap array to match.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// levelName is the scene that gets loaded and matched against lastLoadedLevelName, prettyName
/// feeds GetPrettyName, and playMoodSound triggers the mood sound when a checkpoint is saved there.
/// </summary>
[System.Serializable]
public class LevelDefinition
{
	public string  levelName;
	public string  prettyName;
	public string  description;
	public bool    isCheckpoint;
	public bool    playMoodSound;
	public Texture2D thumbnail;
};

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// levelIndex -1 means no level; checkpoints are ordered by difficulty first and by index
    /// second.
    /// </summary>
    [System.Serializable]
    public class Checkpoint
    {
        public GameManager.Difficulty difficulty;
        public int                    levelIndex = -1;
    };
	
	public LevelDefinition[]         levelSequence;
	public Vector3                   initialLevelPosition;
	
	/// <summary>
	/// -1 when the loaded scene is not found in levelSequence; an outro load also sets -1, so
	/// LoadNextLevel refuses to continue from it.
	/// </summary>
	private int                      activeLevelSeqIndex = -1;
	/// <summary>
	/// Set when LoadNextLevel wraps to index 0; while set, CheckpointTriggered ignores every
	/// checkpoint, and only InternalLoadLevel clears it.
	/// </summary>
	private bool                     loopedAround = false;
	
	
    public AudioEvent soundCheckpointReached;
    public Checkpoint lastReachedCheckpoint;
    public Checkpoint lastUnlockedCheckpoint;


	public bool  LoopedAround
	{
		get { return loopedAround; }
	}
	
	
	PlayerCheckpoint                          curCheckpoint = null;
	List<Level>                               registeredLevels = new List<Level>();
	/// <summary>
	/// True for the whole of LoadLevelAsync; both load coroutines wait on it, so an additive load
	/// is never interrupted by another load.
	/// </summary>
	bool                                      loadingLevel = false;
	public PlayerCheckpoint  CurrentCheckpoint
	{
		get { return curCheckpoint; }
	}
	public bool  Loading
	{
		get { return loadingLevel; }
	}

	
	
	string                                    lastLoadedLevelName = null;
	
	
	public delegate void LevelLoadedHandler(string levelName);
	public event LevelLoadedHandler  LevelLoaded = null;
	
	
	/// <summary>
	/// Set by a full load so that the next RegisterLevel call performs the first-level setup
	/// exactly once.
	/// </summary>
	bool                                      initialLoad = false;
	
	
	Level                                     activeLevel = null;
	/// <summary>
	/// The level that was active before the latest registration; AlignLevels attaches the new level
	/// to its exit point.
	/// </summary>
	Level                                     oldActiveLevel = null;
	public Level  ActiveLevel
	{
		get { return activeLevel; }
	}
	
	
	
	
	
	
	
	static LevelManager s_Instance = null;
	static public LevelManager instance 
	{
		get { 
	        if(s_Instance == null) {
	            s_Instance = FindObjectOfType(typeof(LevelManager)) as LevelManager;
	        } 
	        return s_Instance; 
	    } 
	}
	
	void Awake()
	{
		// Keeps the manager and its checkpoint state alive across the Application.LoadLevel calls
		// made in InternalLoadLevel.
		DontDestroyOnLoad(this);
		lastLoadedLevelName = Application.loadedLevelName;
		
		// Raise the priority of background loading.
		Application.backgroundLoadingPriority = ThreadPriority.High;
	}



    void ShowGUIInfo(string message, string info)
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player)
            player.SendMessage(message, info);
    }
	
	public void LoadLevelIndex(int i)
	{
			// The stat is sent even when the index is out of range and nothing is loaded.
			UserManager.instance.GameStat(("loadlevel," + i + "," + Time.time));
			
			if(i >= 0 && levelSequence.Length > 0 && i < levelSequence.Length)
			{
				StartCoroutine(InternalLoadLevel(i));
			}
	}
    public string GetCurrentPrettyName()
    {
        return GetPrettyName(lastReachedCheckpoint.levelIndex, lastReachedCheckpoint.difficulty);
    }

    /// <summary>
    /// Builds "L4-", then the difficulty ordinal plus one, then the index zero-padded to two
    /// digits, then the pretty name; e.g. difficulty ordinal 1 with index 3 gives "L4-203 Name". An
    /// invalid index returns an empty string.
    /// </summary>
    public string GetPrettyName(int idxLevel, GameManager.Difficulty diff)
    {
        if (idxLevel >= 0 && idxLevel < levelSequence.Length)
        {
            string levelName = "L4-";
            levelName += ((int)diff + 1).ToString();
            if (idxLevel < 10) levelName += "0";
            levelName += idxLevel.ToString();
            levelName += " " + levelSequence[idxLevel].prettyName;
            return levelName;
        }
        return "";
    }

	/// <summary>
	/// Matches by reference, so ld must be the very object held in levelSequence; an unknown
	/// definition loads nothing.
	/// </summary>
	public void LoadLevel(LevelDefinition ld)
	{
		// Search the name and then call levelindex.
		int indexLevel = -1;
		for(int i = 0; i < levelSequence.Length; ++i)
		{
			if(levelSequence[i] == ld)
			{
				indexLevel = i;
				break;
			}
		}

		if(indexLevel != -1)
			LoadLevelIndex(indexLevel);
	}
	
	/// <summary>
	/// Waits for any additive load to finish, then replaces the whole scene and resets the
	/// per-scene state. Clearing LevelLoaded means listeners must subscribe again after every full
	/// load.
	/// </summary>
	IEnumerator InternalLoadLevel(int levelIndex)
	{
		while(loadingLevel)
			yield return null;
		
		
		// Stop any running coroutine
		StopAllCoroutines();
		
		// Clean internal variables
		activeLevel = null;
		oldActiveLevel = null;
		registeredLevels.Clear();
		
		// Drop all LevelLoaded subscribers.
		LevelLoaded = null;
		
		
		initialLoad = true;
		loopedAround = false;
		activeLevelSeqIndex = levelIndex; 
		
		// Index -1 loads a scene named "Outro" followed by the current difficulty's enum name;
		// other negative values keep the previous scene name.
		if(levelIndex >= 0)
          lastLoadedLevelName = levelSequence[levelIndex].levelName;
        else if(levelIndex == -1)
        {
            lastLoadedLevelName = "Outro";
            lastLoadedLevelName += GameManager.instance.CurDifficulty.ToString();
        }
		
		Application.LoadLevel(lastLoadedLevelName);
	}
	
	/// <summary>
	/// Each call makes the given level active and remembers the previous one for alignment. All
	/// levels are kept in registeredLevels so PurgeLevels can destroy them later.
	/// </summary>
	public void RegisterLevel(Level level)
	{
		oldActiveLevel = activeLevel;
		activeLevel = level;

		// First level after a full load: resolve its sequence index if it is still unknown, save
		// its child PlayerCheckpoint as reached, move it to initialLevelPosition and broadcast the
		// alignment.
		if(initialLoad == true)
		{
			if(activeLevelSeqIndex == -1)
				CacheActiveLevelInSequence();
			
			SaveCheckpointReached(activeLevel.GetComponentInChildren<PlayerCheckpoint>());
			activeLevel.transform.position = initialLevelPosition;
			
			SendAlignMessage();
			
			initialLoad = false;
		}
		
		registeredLevels.Add(level);
	}
	
	/// <summary>
	/// Advances through the sequence and wraps after the last entry; e.g. with 5 levels, index 4
	/// goes to 0 and sets loopedAround.
	/// </summary>
	public void LoadNextLevel()
	{
		if(activeLevelSeqIndex == -1)
		{
			Debug.Log("Current scene is not part of the Level sequence. Cannot load next Level");
			return;
		}
		
		if(activeLevelSeqIndex+1 < levelSequence.Length)
			activeLevelSeqIndex++;
		else
		{
			activeLevelSeqIndex = 0;
			loopedAround = true;
		}

		
		StartCoroutine(LoadLevelAsync(levelSequence[activeLevelSeqIndex].levelName));
	}

    public void LoadOutro()
    {
        StartCoroutine(InternalLoadLevel(-1));
    }
	
	/// <summary>
	/// Additive loading leaves the current levels in place. The frame yield after LoadLevelAdditive
	/// gives the new scene time to load. AddNewLightmaps and AlignLevels work on activeLevel, so
	/// they rely on the new level having registered during that frame.
	/// </summary>
	IEnumerator LoadLevelAsync(string levelName)
	{
		while(loadingLevel)
			yield return null;

		
		loadingLevel = true;
		
		ShowGUIInfo("OnLoading", "Loading...");
		yield return new WaitForEndOfFrame();
		
		Application.LoadLevelAdditive(levelName);
		lastLoadedLevelName = levelName;
		yield return null;
		AddNewLightmaps();
		
		AlignLevels();
		
		// Listeners receive the scene name only after lightmaps and alignment are done.
		if(LevelLoaded != null) LevelLoaded(lastLoadedLevelName);

		
		loadingLevel = false;
	}
	
	/// <summary>
	/// Lightmaps are trimmed to the active level's set before the other levels are destroyed.
	/// Removal happens in a second loop because the list cannot change while foreach walks it.
	/// </summary>
	public void PurgeLevels()
	{
		RemoveOldLightmaps();
		
		List<Level> levelsToRemove = new List<Level>();
		foreach(Level level in registeredLevels)
		{
			if(level != activeLevel)
			{
				levelsToRemove.Add(level);
				Destroy(level.gameObject);
			}
		}
		foreach(Level level in levelsToRemove)
			registeredLevels.Remove(level);
	}
	
	public void ResetLevel()
	{
		LoadLastReachedCheckpoint();
	}
	
	/// <summary>
	/// debugLevelSeqIndex is used as the search start only when it lies in 1..Length-1; if that
	/// search fails, the whole sequence is searched. For example, a start of 3 with the scene at
	/// index 1 fails first and then finds 1.
	/// </summary>
	void CacheActiveLevelInSequence()
	{
		if(activeLevel != null)
		{
			int searchIndex = 0;
			if(activeLevel.debugLevelSeqIndex != -1)
			{
				if(activeLevel.debugLevelSeqIndex > 0 && activeLevel.debugLevelSeqIndex < levelSequence.Length)
				{
					searchIndex = activeLevel.debugLevelSeqIndex;
				}
			}
			
			bool success = CacheActiveLevelInSequenceStartingFrom(searchIndex);
			if(!success && searchIndex > 0)
				success = CacheActiveLevelInSequenceStartingFrom(0);
		}
	}
	
	bool CacheActiveLevelInSequenceStartingFrom(int searchIndex)
	{
		for(int i=searchIndex; i<levelSequence.Length; ++i)
		{
			if(levelSequence[i].levelName == lastLoadedLevelName)
			{
				activeLevelSeqIndex = i;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Runs only when the level changed and both exit and enter markers exist. The rotation turns
	/// the enter marker's forward onto the old exit's forward, and LookRotation then removes roll
	/// so up stays world up. The offset is taken after rotating because the rotation moves the
	/// enter marker; translating then makes the two markers coincide.
	/// </summary>
	void AlignLevels()
	{
		if(oldActiveLevel != activeLevel && oldActiveLevel && oldActiveLevel.onExitAlignment && activeLevel && activeLevel.onEnterAlignment)
		{
			Quaternion diffQuat = Quaternion.FromToRotation(activeLevel.onEnterAlignment.transform.forward, oldActiveLevel.onExitAlignment.transform.forward);
			activeLevel.transform.rotation *= diffQuat;
			
			activeLevel.transform.rotation = Quaternion.LookRotation(activeLevel.transform.forward, Vector3.up);

			Vector3 dist = oldActiveLevel.onExitAlignment.position - activeLevel.onEnterAlignment.position;
			activeLevel.transform.position += dist;
			
			SendAlignMessage();
		}
	}
	
	void SendAlignMessage()
	{		
		if(activeLevel)
			activeLevel.BroadcastMessage("OnLevelWasAligned", lastLoadedLevelName, SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Falls back to index 0 when no checkpoint is stored or its index is out of range; the stored
	/// difficulty is applied only for a valid index.
	/// </summary>
	public void LoadLastReachedCheckpoint()
	{
		int level = 0;
		if(lastReachedCheckpoint != null)
		{
			if(lastReachedCheckpoint.levelIndex >= 0 && lastReachedCheckpoint.levelIndex < levelSequence.Length)
            {
                level = lastReachedCheckpoint.levelIndex;
                GameManager.instance.CurDifficulty = lastReachedCheckpoint.difficulty;
            }
		}

		if(level >= 0) {
            LoadLevelIndex(level);
		}
	}

    public void CheckpointTriggered(PlayerCheckpoint newCheckpoint)
    {
        // Re-triggering the current checkpoint does nothing. After a wrap-around no checkpoint is
        // recorded until a full load clears loopedAround.
        if (curCheckpoint != newCheckpoint && !loopedAround)
        {
            // Unless it is the first one ever, the Checkpoint must be part of the Level. This is to ignore duplicated Prefab objects (e.g. the player)
            // with Checkpoints.
            // This must be done, because the new level might be already partially loaded, with the player preposition next to the target (esp. for free roam)
            // -> we may trigger the checkpoint, albeit the player never actually entered the new level.
            if (curCheckpoint == null || newCheckpoint.transform.IsChildOf(activeLevel.transform))
            {
                SaveCheckpointReached(newCheckpoint);
                
                // A new sound instance is spawned on each save.
                GameObject.Instantiate(soundCheckpointReached.gameObject);

                ShowGUIInfo("OnLevelInfo", GetCurrentPrettyName());
            }
        }
    }

    /// <summary>
    /// Difficulty decides first and index breaks ties. With unlocked (difficulty 1, index 4):
    /// difficulty 0 is always true; difficulty 1 is true up to index 4 and false at 5; difficulty 2
    /// is false.
    /// </summary>
    public bool IsLevelUnlocked(int levelidx, GameManager.Difficulty difficulty)
    {
        if (levelidx >= 0 && levelidx < levelSequence.Length)
        {
            if (difficulty > lastUnlockedCheckpoint.difficulty) return false;
            if (difficulty < lastUnlockedCheckpoint.difficulty) return true;
            if (levelidx <= lastUnlockedCheckpoint.levelIndex) return true;
            else return false;
        }
        return false;
    }

    /// <summary>
    /// Looks forward from activeLevelSeqIndex for the last loaded scene name, so the first match at
    /// or after the current position wins. The reached checkpoint is overwritten every time. The
    /// unlocked one only advances, e.g. from (1, 4) to (1, 6), never from (1, 6) back to (1, 2).
    /// </summary>
    void SaveCheckpointReached(PlayerCheckpoint newCheckpoint)
    {
        if (newCheckpoint)
        {
            curCheckpoint = newCheckpoint;

            if (activeLevelSeqIndex != -1)
            {
                // Search from this index (we might skip levels)
                for (int i = activeLevelSeqIndex; i < levelSequence.Length; ++i)
                {
                    if (levelSequence[i].levelName == lastLoadedLevelName)
                    {
                        GameManager.Difficulty diff = GameManager.instance.CurDifficulty;
                        lastReachedCheckpoint.levelIndex = i;
                        lastReachedCheckpoint.difficulty = diff;

                        if (diff > lastUnlockedCheckpoint.difficulty || (diff == lastUnlockedCheckpoint.difficulty && i > lastUnlockedCheckpoint.levelIndex))
                        {
                            lastUnlockedCheckpoint.levelIndex = i;
                            lastUnlockedCheckpoint.difficulty = diff;
                        }

						UserManager.instance.SendUserData();
						

                        if (levelSequence[i].playMoodSound)
							SgtBarryManager.instance.PlayMood();
                        break;
                    }
                }
            }
        }
    }

    #region Lightmaps
    // NOTE: Be aware: It would be really nice to add and remove lightmaps on single segments. 
	// However, when mixing lightmaps from different levels, the shadows blend very wrong.
	void AddNewLightmaps()
	{
		// Grows the global lightmap array only by the number of new maps that cannot fit into null
		// slots. For example, 3 existing slots with one null and 2 new maps give 3 + max(0, 2 - 1)
		// = 4 slots.
		if(activeLevel.lightmaps != null && activeLevel.lightmaps.Length > 0)
		{
			int numValues = 0;
			foreach(LightmapData lmapd in LightmapSettings.lightmaps)
			{
				
				if(lmapd == null) 
					numValues++;
			}
			
			// Create new Arrays & store Lightmap count.
			int i = LightmapSettings.lightmaps.Length + Mathf.Max(0, activeLevel.lightmaps.Length - numValues);
			LightmapData[] newLightmaps = new LightmapData[i];
			int[] lightingMapping = new int[activeLevel.lightmaps.Length];
			
			// Copy old Array to new Array
			int x = 0;
			int j = 0;
			// Valid existing entries keep their slots, so renderers of loaded levels keep their
			// indices. Every other slot gets a fresh entry, and the new maps fill these slots in
			// order while lightingMapping records the global slot of each one.
			for(; x<newLightmaps.Length; ++x)
			{
				if(x < LightmapSettings.lightmaps.Length && LightmapSettings.lightmaps[x] != null && LightmapSettings.lightmaps[x].lightmap != null)
				{
					newLightmaps[x] = LightmapSettings.lightmaps[x];
				}
				else
				{
					newLightmaps[x] = new LightmapData();
					if(j < activeLevel.lightmaps.Length)
					{
						newLightmaps[x].lightmap = activeLevel.lightmaps[j];   // Adding new Lightmaps
						lightingMapping[j] = x;
						j++;
					}
				}
			}
			
			// Renderers hold indices local to the level's own lightmap list; these are rewritten
			// to global slots, e.g. local 1 stored at slot 3 becomes 3. Inactive children are
			// included.
			Renderer[] renderers = activeLevel.GetComponentsInChildren<Renderer>(true);
			foreach (Renderer r in renderers)
			{
				if (r.lightmapIndex != -1 && r.lightmapIndex < lightingMapping.Length)
				{
					r.lightmapIndex = lightingMapping[r.lightmapIndex];
				}
			}
			
			// Assign newLightmaps to LightmapSettings
			LightmapSettings.lightmaps = newLightmaps;
		}
		
	}
	
	/// <summary>
	/// Keeps only the slots holding one of the active level's lightmaps, at the same indices, and
	/// cuts the array after the last kept slot. Other slots become empty entries so that the active
	/// level's renderer indices stay valid; e.g. kept slots 2 and 4 give length 5 with 0, 1 and 3
	/// empty.
	/// </summary>
	void RemoveOldLightmaps()
	{
		List<int> mapsfound = new List<int>();
		int maxidx = -1;
		for(int i = 0; i < LightmapSettings.lightmaps.Length; ++i)
		{
			LightmapData lmapdata = LightmapSettings.lightmaps[i];
			foreach(Texture2D lmap in activeLevel.lightmaps)
			{
				if(lmapdata.lightmap == lmap)
				{
					maxidx = i;
					mapsfound.Add(i);
					break;
				}
			}
		}

		LightmapData[] lmaps = null;

		if(maxidx != -1)
		{
			lmaps = new LightmapData[maxidx + 1];

			for(int i = 0; i < lmaps.Length; ++i)
				lmaps[i] = new LightmapData();

			for(int i = 0; i < mapsfound.Count; ++i)
				lmaps[mapsfound[i]].lightmap = LightmapSettings.lightmaps[mapsfound[i]].lightmap;
		}
		else
			lmaps = new LightmapData[0]; // No levels found, delete all lightmaps.

		LightmapSettings.lightmaps = lmaps;
		// Verify...
		string s = "";
		int count = 0;
		for(int i = 0; i < LightmapSettings.lightmaps.Length; ++i)
		{
			if(LightmapSettings.lightmaps[i].lightmap != null)
			{
				s += i + "(" + LightmapSettings.lightmaps[i].lightmap.name + "), ";
				count++;
			}
		}
	}
    #endregion
}
