/*
 * Drives a door with one animation clip, played forward to open and backward to close, through
 * Closed, Opening, Open and Closing states. OpenDoor and CloseDoor start or reverse the clip.
 * Update notices when a transition ends, toggles the blocking collider and raises OnDoorOpened or
 * OnDoorClosed.
 */
using UnityEngine;

public class Door : MonoBehaviour {

	public Animation doorAnimation;
		
	public Collider doorCollider;
	
	public string animName;
	public bool defaultOpen = false;
	public AudioEvent doorOpenPrefab;
	AudioEvent doorOpenSound;
	public AudioEvent doorClosePrefab;
	AudioEvent doorCloseSound;
	
	public delegate void DoorClosedHandler();

	public event DoorClosedHandler OnDoorClosed;
	
	public delegate void DoorOpenedHandler();
	
	public event DoorOpenedHandler OnDoorOpened;

	private enum State { Opening, Open, Closed, Closing };
 	private State state = State.Closed;
	
	public bool IsOpen { get { return state == State.Open; } }
	public bool IsClosed { get { return state == State.Closed; } }

	void Awake () {
		doorAnimation.playAutomatically = false;
		doorAnimation.Stop();
		
		if (defaultOpen)
			OpenDoor();
	}
	
	void Update () {
		// Reverse playback ends at time zero or below. Clamping to zero before Stop leaves the
		// clip on its closed frame.
		if (state == State.Closing) {
			// Is the door closed?
			if (doorAnimation[animName].time <= 0.0f) {
				// Disable animation updates
				doorAnimation[animName].time = 0.0f;
				doorAnimation.Stop();
				// Set the state to closed
				state = State.Closed;
				
				if (OnDoorClosed != null)
					OnDoorClosed();
			}
		}
		else
		if (state == State.Opening) {
			// Opening ends when the clip stops at its end. The collider goes off only then, so the
			// door blocks until it is fully open.
			if (!doorAnimation.isPlaying)
			{	state = State.Open;
				// Disable doorCollider
				doorCollider.gameObject.active = false;
				
				if (OnDoorOpened != null)
					OnDoorOpened();
			}
		}
	}
	
	public void OpenDoor () {
		// While the clip is still running, for example mid-close, only its speed flips, so the
		// door reverses from its current pose and no new sound is spawned.
		if (state != State.Open) {
			// Start animation if it isn't playing already
			if (!doorAnimation.isPlaying)
			{				
				doorAnimation.Play();
				
				// Open door sound
				if (doorOpenPrefab)
				{
					doorOpenSound = Instantiate(doorOpenPrefab) as AudioEvent;
					doorOpenSound.transform.parent = transform;
				}
			}
				
			doorAnimation[animName].speed = 1.0f;
			state = State.Opening;
		}
	}
	
	public void CloseDoor () {	
		if (state != State.Closed) {
			// Warp to end of animation if it isn't playing already
			if (!doorAnimation.isPlaying)
			{
				doorAnimation.Play();
				// A door at rest starts from the clip's last frame, so that speed -1 plays it back
				// toward frame zero.
				doorAnimation[animName].time = doorAnimation[animName].length;
				
				// Close door sound
				if (doorClosePrefab)
				{
					doorCloseSound = Instantiate(doorClosePrefab) as AudioEvent;
					doorCloseSound.transform.parent = transform;
				}
			}
			
			// Make animation play in reverse
			doorAnimation[animName].speed = -1.0f;
			state = State.Closing;
			
			// Enable doorCollider
			doorCollider.gameObject.active = true;
		}
	}
}
