/*
 * Crossfades between an idle and a combat music track that are instanced as children in Start.
 * PlayCombatMusic and StopCombatMusic only set fade flags; Update then fades one track out and the
 * other in each frame until both are done. Outside a fade it holds the current track at the user's
 * music volume. Game state changes stop both tracks on death, restricted access and outro, and
 * restart idle music on Start.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour
{
	public float fadeInTime = 0.5f;
	public float fadeOutTime = 0.5f;
	
	public AudioEvent idleMusicPrefab;
	private AudioEvent idleMusicSound;
	
	public AudioEvent combatMusicPrefab;
	private AudioEvent combatMusicSound;
	
	bool combat = false;
	bool fadeToCombat = false;
	bool fadeToIdle = false;
	
	bool idleMusicStopped = false;
	bool combatMusicStopped = false;
	
	bool idleMusicFadedIn = false;
	bool combatMusicFadedIn = false;

	static MusicManager s_Instance;
	static public MusicManager instance
	{
		get
		{
			if(s_Instance == null)
			{
				s_Instance = FindObjectOfType(typeof(MusicManager)) as MusicManager;
			}

			return s_Instance;
		}
	}

	void Awake()
	{
		// If no GameManager exists at Awake, state changes are never received.
		if(GameManager.instance)
			GameManager.instance.GameStateChangedManagersOnly += GameStateChanged;
	}
	
	void Update()
	{
		if(fadeToCombat)
		{
			if(idleMusicSound.IsPlaying())
			{
				// Lerp with t = deltaTime × fadeOutTime eases exponentially, so a larger value
				// fades faster; at 60 fps with 0.5, each frame removes about 0.8% of the remaining
				// volume. The track stops once the volume drops below 0.05.
				idleMusicSound.volume = Mathf.Lerp(idleMusicSound.volume, 0f, Time.deltaTime * fadeOutTime);
				if(idleMusicSound.volume < 0.05f)
				{
					idleMusicSound.volume = 0f;
					idleMusicSound.Stop();
					idleMusicStopped = true;
				}
			}
			
			if(!combatMusicSound.IsPlaying())
			{
				combatMusicSound.volume = 0f;
				combatMusicSound.Play();
			}
			// The fade-in heads toward 1 but completes once it is within 0.05 of the user's music
			// volume, then snaps to it; e.g. with a volume of 0.6 it finishes as soon as it passes
			// 0.55.
			combatMusicSound.volume = Mathf.Lerp(combatMusicSound.volume, 1f, Time.deltaTime * fadeInTime);
			if(combatMusicSound.volume > UserManager.instance.MusicVolume - 0.05f)
			{
				combatMusicSound.volume = UserManager.instance.MusicVolume;
				combatMusicFadedIn = true;
			}
			
			// The fade flag stays set, and the fade keeps running, until both the stop and the
			// fade-in have completed.
			if(idleMusicStopped && combatMusicFadedIn)
			{
				fadeToCombat = false;
			}
		}
		else if(fadeToIdle)
		{
			if(combatMusicSound.IsPlaying())
			{
				combatMusicSound.volume = Mathf.Lerp(combatMusicSound.volume, 0f, Time.deltaTime * fadeOutTime);
				if(combatMusicSound.volume < 0.05f)
				{
					combatMusicSound.volume = 0f;
					combatMusicSound.Stop();
					combatMusicStopped = true;
				}
			}
			if(!idleMusicSound.IsPlaying())
			{
				idleMusicSound.volume = 0f;
				idleMusicSound.Play();
			}
			idleMusicSound.volume = Mathf.Lerp(idleMusicSound.volume, 1f, Time.deltaTime * fadeInTime);
			if(idleMusicSound.volume > UserManager.instance.MusicVolume - 0.05f)
			{
				idleMusicSound.volume = UserManager.instance.MusicVolume;
				idleMusicFadedIn = true;
			}
			if(combatMusicStopped && idleMusicFadedIn)
			{
				fadeToIdle = false;
			}
		}
		else
		{
			if(combat)
			{
				combatMusicSound.volume = UserManager.instance.MusicVolume;
			}
			else
			{
				idleMusicSound.volume = UserManager.instance.MusicVolume;
			}
		}
	}
	
	/// <summary>
	/// Ignored while a combat fade is already running; otherwise it clears all completion flags so
	/// Update starts the crossfade from the current volumes.
	/// </summary>
	public void PlayCombatMusic()
	{
		if(!fadeToCombat)
		{
			fadeToCombat = true;
			fadeToIdle = false;
			combat = true;
			idleMusicStopped = false;
			combatMusicStopped = false;
			
			idleMusicFadedIn = false;
			combatMusicFadedIn = false;
		}
	}
	
	public void StopCombatMusic()
	{
		// Only starts when combat music is actually playing.
		if(combatMusicSound.IsPlaying() && !fadeToIdle)
		{
			fadeToIdle = true;
			fadeToCombat = false;
			combat = false;
			idleMusicStopped = false;
			combatMusicStopped = false;
			
			idleMusicFadedIn = false;
			combatMusicFadedIn = false;
		}
	}
	
	public void Pause()
	{
		if(idleMusicSound)
			idleMusicSound.Pause();
		if(combatMusicSound)
			combatMusicSound.Pause();
	}
	
	public void Resume()
	{
		if(idleMusicSound)
			idleMusicSound.Resume();
		if(combatMusicSound)
			combatMusicSound.Resume();
	}
	
	void Start()
	{
		if(idleMusicPrefab)
		{
			idleMusicSound = Instantiate(idleMusicPrefab) as AudioEvent;
			idleMusicSound.transform.parent = transform;
			idleMusicSound.volume = UserManager.instance.MusicVolume;
		}
		if(combatMusicPrefab)
		{
			combatMusicSound = Instantiate(combatMusicPrefab) as AudioEvent;
			combatMusicSound.transform.parent = transform;
		}
	}
	
	/// <summary>
	/// Stopping also clears the fade flags, so Update does not restart either track.
	/// </summary>
	void GameStateChanged(GameManager.State state)
	{
		if(state == GameManager.State.Died || state == GameManager.State.AccessRestricted || state == GameManager.State.Outro)
		{
			fadeToCombat = false;
			fadeToIdle = false;
			combat = false;
			if(combatMusicSound)
				combatMusicSound.Stop();
			if(idleMusicSound)
				idleMusicSound.Stop();
		}
		else if(state == GameManager.State.Start)
		{
			if(idleMusicSound && !idleMusicSound.IsPlaying())
			{
				idleMusicSound.volume = UserManager.instance.MusicVolume;
				idleMusicSound.Play();
			}
		}
	}
}
