using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour {
	
	#region Properties
	
	public AudioListener Listener { get { return listener; } }
	AudioListener listener;
	Transform		listenerTransform;
	
	public List<AudioEvent> duckingSounds = new List<AudioEvent>();
	
	public AudioEvent saraDefendThisAreaPrefab;
	AudioEvent saraDefendThisAreaSound;
	
	public AudioEvent saraDefendThisArea30Prefab;
	AudioEvent saraDefendThisArea30Sound;
	
	public AudioEvent saraDefendThisArea35Prefab;
	AudioEvent saraDefendThisArea35Sound;
	
	public AudioEvent saraDefendThisArea40Prefab;
	AudioEvent saraDefendThisArea40Sound;
	
	public AudioEvent heartbeatPrefab;
	AudioEvent heartbeatSound;
	
	#endregion
	#region Singleton Functionality
	/// <summary>
	/// Lazily found on first access and cached; returns null if no AudioManager exists in the
	/// scene.
	/// </summary>
	public static AudioManager instance {
		get {
			if (s_Instance == null) {
				s_Instance = FindObjectOfType(typeof(AudioManager)) as AudioManager;
			}
			return s_Instance;
		}
	}
	
	private static AudioManager s_Instance = null;
	#endregion
	
	
	#region MonoBehaviour Overrides
	
	/// <summary>
	/// Subscribes only when a GameManager exists; otherwise the Init and Start handlers never run.
	/// </summary>
	void Awake() {
		if (GameManager.instance)
			GameManager.instance.GameStateChangedManagersOnly += GameStateChanged;
		
		StartCoroutine(RemoveNullReferences());
	}
	
	/// <summary>
	/// Ducking sounds destroyed elsewhere leave null entries; they are swept out every 5 seconds,
	/// iterating backwards so RemoveAt keeps indices valid.
	/// </summary>
	IEnumerator RemoveNullReferences() {
		
		while (true)
		{
			for (int i=duckingSounds.Count-1; i>=0; i--)
				if (duckingSounds[i] == null)
					duckingSounds.RemoveAt(i);
			
			yield return new WaitForSeconds(5f);
		}
	}
	
	// Use this for initialization
	void Start() {
		
		if (saraDefendThisAreaPrefab != null)
		{
			saraDefendThisAreaSound = Instantiate(saraDefendThisAreaPrefab) as AudioEvent;
			saraDefendThisAreaSound.transform.parent = transform;
		}
		
		if (saraDefendThisArea30Prefab != null)
		{
			saraDefendThisArea30Sound = Instantiate(saraDefendThisArea30Prefab) as AudioEvent;
			saraDefendThisArea30Sound.transform.parent = transform;
		}
		
		if (saraDefendThisArea35Prefab != null)
		{
			saraDefendThisArea35Sound = Instantiate(saraDefendThisArea35Prefab) as AudioEvent;
			saraDefendThisArea35Sound.transform.parent = transform;
		}
		
		if (saraDefendThisArea40Prefab != null)
		{
			saraDefendThisArea40Sound = Instantiate(saraDefendThisArea40Prefab) as AudioEvent;
			saraDefendThisArea40Sound.transform.parent = transform;
		}
		
		if (heartbeatPrefab != null)
		{
			heartbeatSound = Instantiate(heartbeatPrefab) as AudioEvent;
			heartbeatSound.transform.parent = transform;
		}
	}
	#endregion
	#region Public Functionality
	/// <summary>
	/// Only 30, 35 and 40 have dedicated lines; any other value plays the generic line. Each line
	/// plays only when its prefab was assigned.
	/// </summary>
	public void PlaySaraDefendThisArea(int seconds) {
		
		int playSeconds = seconds;
		switch(playSeconds) {
		case 30:
			if (saraDefendThisArea30Sound)
				saraDefendThisArea30Sound.Play();
			break;
			
		case 35:
			if (saraDefendThisArea35Sound)
				saraDefendThisArea35Sound.Play();
			break;
			
		case 40:
			if (saraDefendThisArea40Sound)
				saraDefendThisArea40Sound.Play();
			break;
			
		default:
			if (saraDefendThisAreaSound)
				saraDefendThisAreaSound.Play();
			break;
		}
	}
	
	/// <summary>
	/// Both heartbeat calls do nothing when heartbeatPrefab was not assigned, since heartbeatSound
	/// is created only then.
	/// </summary>
	public void FadeOutHeartbeat() {
		
		if (heartbeatSound)
			heartbeatSound.FadeOut();
	}
	
	public void FadeInHeartbeat() {
		
		if (heartbeatSound)
			heartbeatSound.FadeIn();
	}

	#endregion
	#region Private Functionality
	/// <summary>
	/// On Init the listener is looked up again and ducking sounds are cleared; on Start the
	/// heartbeat fades out, and on Died it fades in.
	/// </summary>
	void GameStateChanged(GameManager.State state) {
		
		if (state == GameManager.State.Init)
		{
			listener = FindObjectOfType(typeof(AudioListener)) as AudioListener;
			
			if (listener)
				listenerTransform = listener.transform;
			
			duckingSounds.Clear();
		}
		
		if (state == GameManager.State.Start)
		{
			FadeOutHeartbeat();
		}
		
		if (state == GameManager.State.Died)
		{
			FadeInHeartbeat();
		}
	}
	
	/// <summary>
	/// Returns distance to main audio listener.
	/// </summary>
	/// <returns>
	/// The distance that the given position is away from the audio listener, 0 if there is no listener.
	/// </returns>
	/// <param name='position'>
	/// The position to measure the distance from.
	/// </param>
	public float DistanceToAudioListener(Vector3 position) {
		
		if (listenerTransform)
			return Vector3.Distance(listenerTransform.position, position);
		else
			return 0f;
	}
	#endregion
}
