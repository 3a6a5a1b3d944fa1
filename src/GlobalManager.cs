/*
 * Spawns the level manager and managers prefabs when their singletons are missing, then removes
 * itself.
 */
using UnityEngine;

public class GlobalManager : MonoBehaviour {


	public GameObject managersPrefab;
	public GameObject levelManagerPrefab;

	private static GlobalManager s_Instance;
	public static GlobalManager instance {
		get {
			// Looks up and caches the scene's first GlobalManager on first access.
			if (s_Instance == null) {
				s_Instance = FindObjectOfType (typeof(GlobalManager)) as GlobalManager;
			}
			return s_Instance;

		}

	}
	
	public bool spawnManagers = true;
	public bool spawnLevelManager = true;
	void Awake (){
		
		
		// Each prefab is spawned only if its flag is set and no instance exists yet.
		if (!LevelManager.instance && spawnLevelManager)
			Instantiate(levelManagerPrefab);
		if (!GameManager.instance && spawnManagers)
		Instantiate(managersPrefab);
		
		Destroy(gameObject);
		
	}

	
	
}
