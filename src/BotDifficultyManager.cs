/*
 * Holds per-difficulty tables of bot stats filled in the inspector and finds the entry for one bot
 * type, either at the game's current difficulty or at a given one. The manager is kept across
 * scene loads and is located through a scene search whose result is cached.
 */
using UnityEngine;

public class BotDifficultyManager : MonoBehaviour {
	public enum UpgradeType {
		SwarmBot = 0,
		EMPBot = 1,
		TankBot = 2,
		RunBot = 3,
		None
	};
	
	#region Private Members
	/// <summary>
	/// Sizes each default botUpgrades array; None is not counted, so only the four real bot types
	/// get slots.
	/// </summary>
	public const int TypeCount = 4;
	private static BotDifficultyManager s_Instance;
	
	[System.Serializable]
	public class BotUpgrade {
		public UpgradeType botType;
		public float health;
		public float normalSpeed;
		public float rageSpeed;
		public float chargeDistance;
		public float meleeDamage;
		public float empDamage;
		public float empRadius;
		public GameObject shield;
	}
	
	[System.Serializable]
	public class DifficultyUpgrade {
		public GameManager.Difficulty difficulty;
		public BotUpgrade[] botUpgrades = new BotUpgrade[TypeCount];
	}
	
	public DifficultyUpgrade[] difficultyUpgrade = new DifficultyUpgrade[3];
	#endregion
	#region Properties
	public GameManager.Difficulty CurDifficulty { get { return GameManager.instance.CurDifficulty; } }
	#endregion
	#region Singleton Implementation
	public static BotDifficultyManager instance {
		get {
			if (s_Instance == null) {
				s_Instance = FindObjectOfType(typeof(BotDifficultyManager)) as BotDifficultyManager;
			}
			return s_Instance;
		}
	}
	#endregion
	#region MonoBehaviour Implementation
	void Awake() {
		DontDestroyOnLoad(this);
	}
	#endregion
	#region Public Methods
	public BotUpgrade GetBotUpgrade(UpgradeType upgradeType) {
		return GetBotUpgrade(CurDifficulty, upgradeType);
	}

	/// <summary>
	/// Scans tables in order and returns the first entry whose botType matches inside a table with
	/// the wanted difficulty. If that table lacks the type, later tables with the same difficulty
	/// are still tried, and null is returned when none match. Example: with tables Easy, Normal and
	/// Hard, asking for Hard and TankBot skips the first two and returns Hard's TankBot entry.
	/// </summary>
	public BotUpgrade GetBotUpgrade(GameManager.Difficulty diff, UpgradeType upgradeType) {
		if (difficultyUpgrade != null)
			foreach (DifficultyUpgrade upgradeTable in difficultyUpgrade)
				if (upgradeTable.difficulty == diff)
				{
					if (upgradeTable.botUpgrades != null)
						foreach (BotUpgrade upgrade in upgradeTable.botUpgrades)
							if (upgrade.botType == upgradeType)
								return upgrade;
				}
		
		return null;
	}
	#endregion
}
