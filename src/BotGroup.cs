using UnityEngine;
using System.Collections.Generic;

public class BotGroup : MonoBehaviour {

	/// <summary>
	/// Raises the death event delegate handler.
	/// </summary>
	public delegate void DeathHandler(BotGroup killed);
	/// <summary>
	/// Keeps track of the living monsters within the collective group of bots.
	/// </summary>
	private List<GameObject> botsAlive = new List<GameObject>();
	public event DeathHandler OnDeath;
	
	void Start () {
		
		// Only direct children with a BaseBot_old are counted.
		foreach (Transform child in transform) {
			BaseBot_old bot = child.GetComponent<BaseBot_old>();
			if (bot) {
				botsAlive.Add (child.gameObject);
				bot.OnDeath += OnBotKilled;
			}
		}
	}
	
	void Update () {
		// A group with no bot children reports death on its first Update. Destroy takes effect at
		// the end of the frame, so OnDeath fires once.
		if (botsAlive.Count <= 0) {
			if (OnDeath != null) {
				OnDeath(this);
			}
			Destroy (gameObject);
		}
	}
	
	void OnBotKilled(BaseBot_old killedbot, GameObject killedby, BaseBot_old.DeathType deathtype) {
		// The group listens for its bots' OnDeath events and drops each killed bot from the living
		// list.
		botsAlive.Remove (killedbot.gameObject);
	}
}
