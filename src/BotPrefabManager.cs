/*
 * Publishes the last instance to run Awake in a static field, with its own difficulty tables.
 */
using UnityEngine;

public class BotPrefabManager : MonoBehaviour {
	public static BotPrefabManager manager;
	public BotDifficultyManager.DifficultyUpgrade[] difficultyUpgrade = new BotDifficultyManager.DifficultyUpgrade[3];
	
	private void Awake() {
		BotPrefabManager.manager = this;
	}
}
