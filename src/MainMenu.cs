/*
 * Shows one button per level in the level manager's sequence and loads the chosen index. If the
 * scene has no level manager, one is created from the prefab first.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour {
	
	#region Public Members
	public LevelManager levelManagerPrefab;
	#endregion
	
	#region Private Members
	LevelDefinition[] levelSequence;
	#endregion

	#region MonoBehaviour Functions
	void Awake() {
		
		// Insert levelManager if one is not present
		if (!LevelManager.instance)
		{
			Instantiate(levelManagerPrefab.gameObject);
		}
		
		levelSequence = LevelManager.instance.levelSequence;
	}
	
	void OnGUI() {
		
		for (int i=0; i<levelSequence.Length; i++)
		{
			LevelDefinition level = levelSequence[i];
			
			if (GUILayout.Button(level.levelName))
				LevelManager.instance.LoadLevelIndex(i);
		}
	}
	#endregion
}
