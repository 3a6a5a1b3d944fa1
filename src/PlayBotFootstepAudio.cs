/*
 * Plays left and right footstep sounds for a bot by watching the two leg cycles of a LegAnimator
 * on the same object. Start makes child copies of the assigned step prefabs. Update then waits for
 * the leg states and, when a leg's cycle passes its pre-land time, plays a walk or run step chosen
 * from the current animation weights. A per-foot landed flag and a shared timestamp keep each step
 * from sounding more than once.
 */
using UnityEngine;

public class PlayBotFootstepAudio : MonoBehaviour
{
	private LegAnimator legAnimator;
	
	public AudioEvent fsWalkPrefabL;
	private AudioEvent fsWalkSoundL;
	public AudioEvent fsWalkPrefabR;
	private AudioEvent fsWalkSoundR;
	public AudioEvent fsWalkServoPrefab;
	private AudioEvent fsWalkServoSound;
	
	public AudioEvent fsRunPrefabL;
	private AudioEvent fsRunSoundL;
	public AudioEvent fsRunPrefabR;
	private AudioEvent fsRunSoundR;
	public AudioEvent fsRunServoPrefab;
	private AudioEvent fsRunServoSound;
	
	public AudioEvent fsSprintPrefabL;
	private AudioEvent fsSprintSoundL;
	public AudioEvent fsSprintPrefabR;
	private AudioEvent fsSprintSoundR;
	public AudioEvent fsSprintServoPrefab;
	private AudioEvent fsSprintServoSound;
	
	private LegState[] legStates;
	private bool[] footHasLanded = new bool[2]; // items 0 = left foot, 1 = right foot
	
	/// <summary>
	/// Time of the last step from either foot. It is shared so that no two steps, left or right,
	/// sound within 0.2 seconds of each other.
	/// </summary>
	private float fsTime;
	
	private void Start()
	{
		legAnimator = GetComponent(typeof(LegAnimator)) as LegAnimator;
		
		// instantiate prefabs as children
		// walking
		if (fsWalkPrefabL)
		{
			fsWalkSoundL = Instantiate(fsWalkPrefabL) as AudioEvent;
			fsWalkSoundL.transform.parent = transform;
		}
		if (fsWalkPrefabR)
		{
			fsWalkSoundR = Instantiate(fsWalkPrefabR) as AudioEvent;
			fsWalkSoundR.transform.parent = transform;
		}
		// running
		if (fsRunPrefabL)
		{
			fsRunSoundL = Instantiate(fsRunPrefabL) as AudioEvent;
			fsRunSoundL.transform.parent = transform;
		}
		if (fsRunPrefabR)
		{
			fsRunSoundR = Instantiate(fsRunPrefabR) as AudioEvent;
			fsRunSoundR.transform.parent = transform;
		}
		// sprinting
		if (fsSprintPrefabL)
		{
			fsSprintSoundL = Instantiate(fsSprintPrefabL) as AudioEvent;
			fsSprintSoundL.transform.parent = transform;
		}
		if (fsSprintPrefabR)
		{
			fsSprintSoundR = Instantiate(fsSprintPrefabR) as AudioEvent;
			fsSprintSoundR.transform.parent = transform;
		}
		
		fsTime = Time.time;
	}
	
	private void Update()
	{
		// Fetched in Update rather than Start and retried every frame while null; no steps play
		// until the array is available.
		if (legStates == null && legAnimator != null)
		{
			legStates = legAnimator.legStates;
		}
		
		if (legStates != null)
		{
			for(int i = 0; i < 2; i++)
			{
				LegState thisLegState = legStates[i];
			
				if (!footHasLanded[i])
				{
					// A step that comes within 0.2 s of the previous one is not marked landed, so
					// it retries on later frames. For example, if left sounds at t=1.00 and right
					// crosses pre-land at t=1.10, right sounds on the first frame after t=1.20.
					if (thisLegState.cycleTime > thisLegState.prelandTime && Time.time - fsTime > 0.2f)
					{					
						footHasLanded[i] = true;
						
						if (animation["walk_forward_a"].weight > 0.2f)
						{
							PlayWalkFootstep(i);
						}
						else if (animation["run_forward_a"].weight > 0.2f || animation["run_forward_b"].weight > 0.2f || animation["run_forward_c"].weight > 0.2f)
						{
							PlayRunFootstep(i);
						}
						else
						{
							PlayWalkFootstep(i);
						}
						
						fsTime = Time.time;
					}
				}
				else if (thisLegState.cycleTime < thisLegState.postliftTime)
				{
					footHasLanded[i] = false;
				}
			}
		}
	}
	
	private void PlayWalkFootstep(int i)
	{
		if (i==0)
		{
			fsWalkSoundL.Play();
		}
		else
		{
			fsWalkSoundR.Play();
		}
	}
	
	// The bots' timed footstep messages (SwarmBot) play a step of the walk or run sounds.
	private void PlayWalkFootsteps()
	{
		PlayWalkFootstep(0);
	}
	
	private void PlayRunFootsteps()
	{
		PlayRunFootstep(0);
	}
	
	private void PlayRunFootstep(int i)
	{
		if (i==0)
		{
			fsRunSoundL.Play();
		}
		else
		{
			fsRunSoundR.Play();
		}
	}
}
