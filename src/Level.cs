/*
 * Registers the level with LevelManager and adds a trigger box below it that sends lethal pain and
 * a shutdown message to anything entering it.
 */
using UnityEngine;

public class Level : MonoBehaviour {

	
	public Transform onEnterAlignment;
	public Transform onExitAlignment;
	public Texture2D[] lightmaps;
	public int debugLevelSeqIndex;
	
	/// <summary>
	/// Size of the kill volume below the level, set in the scene.
	/// </summary>
	public Vector3 KillVolumeSize;
	private BoxCollider killVolume;
	
	
	void Start() {		
		LevelManager.instance.RegisterLevel(this);
		killVolume = gameObject.AddComponent<BoxCollider>();
		killVolume.isTrigger = true;
		killVolume.size = KillVolumeSize;
		// The centre moves down by the full height, so with a size y of 10 the box spans from -15
		// to -5 on the local y axis.
		killVolume.center = new Vector3(0, -1.0f*KillVolumeSize.y, 0);
		
	}
	
	void OnTriggerEnter(Collider col) {
		col.gameObject.SendMessage("TakePain", 1000000, SendMessageOptions.DontRequireReceiver);
		col.gameObject.SendMessage("OnShutdown", 0, SendMessageOptions.DontRequireReceiver);
	}
	
}
