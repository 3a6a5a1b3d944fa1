using UnityEngine;

public class TimedDestruction : MonoBehaviour {

	float startTime;
	public float timeToDestroy = 1;
	
	// Use this for initialization
	void Start () {
		startTime = Time.time;
	}
	
	// Update is called once per frame
	void Update () {
		// Counted from Start. Zero or a negative time destroys the object on the first Update.
		if(Time.time-startTime >= timeToDestroy){
			Destroy(gameObject);
		}
	}
}
