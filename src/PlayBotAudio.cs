using UnityEngine;

/// <summary>
/// Plays a bot's sounds on the messages the bots broadcast (death, EMP explosion, shutdown, the
/// four melee attacks). The prefabs are instantiated as children, as PlayBotFootstepAudio does.
/// </summary>
public class PlayBotAudio : MonoBehaviour
{
	public AudioEvent sndDeathPrefab;
	public AudioEvent sndEMPExplodePrefab;
	public AudioEvent sndShutdownPrefab;
	public AudioEvent[] sndAttackPrefabs = new AudioEvent[4]; // A, B, C, D
	
	private AudioEvent sndDeath;
	private AudioEvent sndEMPExplode;
	private AudioEvent sndShutdown;
	private AudioEvent[] sndAttacks = new AudioEvent[4];
	
	private void Start()
	{
		sndDeath = InstantiateAudioEvent(sndDeathPrefab);
		sndEMPExplode = InstantiateAudioEvent(sndEMPExplodePrefab);
		sndShutdown = InstantiateAudioEvent(sndShutdownPrefab);
		for (int i = 0; i < sndAttackPrefabs.Length && i < 4; i++)
		{
			sndAttacks[i] = InstantiateAudioEvent(sndAttackPrefabs[i]);
		}
	}
	
	private AudioEvent InstantiateAudioEvent(AudioEvent prefab)
	{
		if (prefab)
		{
			AudioEvent obj = Instantiate(prefab) as AudioEvent;
			obj.transform.parent = transform;
			obj.transform.localPosition = Vector3.zero;
			return obj;
		}
		return null;
	}
	
	private void Play(AudioEvent snd)
	{
		if (snd)
		{
			snd.Play();
		}
	}
	
	private void PlayDeathSound() { Play(sndDeath); }
	private void PlayExplodeSound() { Play(sndEMPExplode); }
	private void PlayShutdownSound() { Play(sndShutdown); }
	private void PlayBotAttackA() { Play(sndAttacks[0]); }
	private void PlayBotAttackB() { Play(sndAttacks[1]); }
	private void PlayBotAttackC() { Play(sndAttacks[2]); }
	private void PlayBotAttackD() { Play(sndAttacks[3]); }
}
