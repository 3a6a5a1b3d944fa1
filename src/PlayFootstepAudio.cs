/*
 * Plays footstep, jump and landing sounds for a character driven by a LegAnimator and weighted
 * animation clips. Start makes child copies of each assigned prefab. Update watches both leg
 * cycles and, on each new foot contact, picks a step sound from whichever animation weights pass
 * their thresholds, storing the matched movement in state. JumpBroadcastEvent and
 * LandBroadcastEvent are public entry points, and the landing sound depends on the state left by
 * the most recent contact.
 */
using UnityEngine;

public class PlayFootstepAudio : MonoBehaviour
{
	private enum State {Idle, CrouchWalk,  Walk, CrouchRun, Run, Sprint, Jumping};
	/// <summary>
	/// Movement class of the latest contact. It starts as Walk, so a landing before any step uses
	/// the walk landing sound.
	/// </summary>
	private State state = State.Walk;
	
	private LegAnimator legAnimator;
	
	public AudioEvent fsWalkPrefabL;
	private AudioEvent fsWalkSoundL;
	public AudioEvent fsWalkPrefabR;
	private AudioEvent fsWalkSoundR;
	
	public AudioEvent fsWalkCrouchedPrefabL;
	private AudioEvent fsWalkCrouchedSoundL;
	public AudioEvent fsWalkCrouchedPrefabR;
	private AudioEvent fsWalkCrouchedSoundR;
	
	public AudioEvent fsRunPrefabL;
	private AudioEvent fsRunSoundL;
	public AudioEvent fsRunPrefabR;
	private AudioEvent fsRunSoundR;
	
	public AudioEvent fsRunCrouchedPrefabL;
	private AudioEvent fsRunCrouchedSoundL;
	public AudioEvent fsRunCrouchedPrefabR;
	private AudioEvent fsRunCrouchedSoundR;
	
	public AudioEvent fsSprintPrefabL;
	private AudioEvent fsSprintSoundL;
	public AudioEvent fsSprintPrefabR;
	private AudioEvent fsSprintSoundR;
	public AudioEvent fsSprintClothesPrefab;
	private AudioEvent fsSprintClothesSound;
	
	public AudioEvent fsJumpPrefab;
	private AudioEvent fsJumpSound;
	
	public AudioEvent fsLandSprintPrefab;
	private AudioEvent fsLandSprintSound;
	
	public AudioEvent fsLandWalkPrefab;
	private AudioEvent fsLandWalkSound;
	
	private LegState[] legStates;
	private bool[] footHasLanded = new bool[2]; // items 0 = left foot, 1 = right foot
	
	/// <summary>
	/// Time of the last detected contact from either foot, shared to keep any two contacts at least
	/// 0.2 s apart.
	/// </summary>
	private float fsTime;
	
	private void Start()
	{
		legAnimator = GetComponent(typeof(LegAnimator)) as LegAnimator;
		
		// instantiate prefabs as children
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
		
		if (fsWalkCrouchedPrefabL)
		{
			fsWalkCrouchedSoundL = Instantiate(fsWalkCrouchedPrefabL) as AudioEvent;
			fsWalkCrouchedSoundL.transform.parent = transform;
		}
		if (fsWalkCrouchedPrefabR)
		{
			fsWalkCrouchedSoundR = Instantiate(fsWalkCrouchedPrefabR) as AudioEvent;
			fsWalkCrouchedSoundR.transform.parent = transform;
		}
		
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
		
		if (fsRunCrouchedPrefabL)
		{
			fsRunCrouchedSoundL = Instantiate(fsRunCrouchedPrefabL) as AudioEvent;
			fsRunCrouchedSoundL.transform.parent = transform;
		}
		if (fsRunCrouchedPrefabR)
		{
			fsRunCrouchedSoundR = Instantiate(fsRunCrouchedPrefabR) as AudioEvent;
			fsRunCrouchedSoundR.transform.parent = transform;
		}
		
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
		if (fsSprintClothesPrefab)
		{
			fsSprintClothesSound = Instantiate(fsSprintClothesPrefab) as AudioEvent;
			fsSprintClothesSound.transform.parent = transform;
		}
		
		if (fsJumpPrefab)
		{
			fsJumpSound = Instantiate(fsJumpPrefab) as AudioEvent;
			fsJumpSound.transform.parent = transform;
		}
		if (fsLandSprintPrefab)
		{
			fsLandSprintSound = Instantiate(fsLandSprintPrefab) as AudioEvent;
			fsLandSprintSound.transform.parent = transform;
		}
		if (fsLandWalkPrefab)
		{
			fsLandWalkSound = Instantiate(fsLandWalkPrefab) as AudioEvent;
			fsLandWalkSound.transform.parent = transform;
		}
		
		
		
		fsTime = Time.time;
	}
	
	private void Update()
	{
		// Retried every frame until the animator's leg-state array is non-null; until then nothing
		// plays.
		if (legStates == null && legAnimator != null)
		{
			legStates = legAnimator.legStates;
		}
		
		if (legStates != null)
		{
			for(int i = 0; i < 2; i++)
			{
				LegState thisLegState = legStates[i];
			
				// A foot counts as down once its cycle passes prelandTime, and it is re-armed only
				// after the cycle falls back below postliftTime, so each stride gives at most one
				// contact per foot.
				if (!footHasLanded[i])
				{
					if (thisLegState.cycleTime > thisLegState.prelandTime && Time.time - fsTime > 0.2f)
					{					
						// Set before the sound is chosen, so the branches that play nothing
						// (Jumping, Idle) still use up the contact and restart the 0.2 s gap.
						footHasLanded[i] = true;
						
						// Branches are checked in order and the first match wins: with a sprint
						// weight of 0.3 and a walk weight of 0.8, the sprint step plays. Jump uses
						// a 0.5 threshold and idle uses 0.3; all others use 0.2.
						if (animation["upright_hip_jump"].weight > 0.5f)
						{
							state = State.Jumping;
						}
						else if (animation["upright_hip_sprint"].weight > 0.2f)
						{
							PlaySprintFootstep(i);
							state = State.Sprint;
						}
						else if (animation["upright_hip_walk_forward"].weight > 0.2f || animation["upright_aim_walk_forward"].weight > 0.2f)
						{
							PlayWalkFootstep(i);
							state = State.Walk;
						}
						else if (animation["upright_hip_idle"].weight > 0.3f || animation["upright_aim_idle"].weight > 0.3f || animation["upright_hip_idle"].weight > 0.3f || animation["upright_aim_idle"].weight > 0.3f)
						{
							state = State.Idle;
						}
						else if (animation["upright_hip_run_forward"].weight > 0.2f || animation["upright_aim_run_forward"].weight > 0.2f)
						{
							PlayRunFootstep(i);
							state = State.Run;
						}
						else if (animation["crouched_hip_run_forward"].weight > 0.2f || animation["crouched_aim_run_forward"].weight > 0.2f)
						{
							PlayRunCrouchedFootstep(i);
							state = State.CrouchRun;
						}
						else if (animation["crouched_hip_walk_forward"].weight > 0.2f || animation["crouched_aim_walk_forward"].weight > 0.2f)
						{
							PlayWalkCrouchedFootstep(i);
							state = State.CrouchWalk;
						}
						else
						{
							// Fallback when no weight passes its threshold, such as during blends
							// where every listed clip is at 0.2 or below.
							PlayWalkFootstep(i);
							state = State.Walk;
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
	
	/// <summary>
	/// Index 0 is the left foot and 1 the right. Each of these helpers calls Play on the matching
	/// instance, which stays null unless its prefab was assigned before Start.
	/// </summary>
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
	
	private void PlayWalkCrouchedFootstep(int i)
	{
		if (i==0)
		{
			fsWalkCrouchedSoundL.Play();
		}
		else
		{
			fsWalkCrouchedSoundR.Play();
		}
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
	
	private void PlayRunCrouchedFootstep(int i)
	{
		if (i==0)
		{
			fsRunCrouchedSoundL.Play();
		}
		else
		{
			fsRunCrouchedSoundR.Play();
		}
	}
	
	/// <summary>
	/// The clothes layer is optional and checked for null; the left and right sprint sounds are
	/// played without a check.
	/// </summary>
	private void PlaySprintFootstep(int i)
	{
		if (i==0)
		{
			fsSprintSoundL.Play();
		}
		else
		{
			fsSprintSoundR.Play();
		}
		if (fsSprintClothesSound)
		{
			fsSprintClothesSound.Play();
		}
	}
	
	
	/// <summary>
	/// Plays the jump sound if its prefab was assigned and leaves state unchanged.
	/// </summary>
	public void JumpBroadcastEvent()
	{
		if (fsJumpSound)
		{
			fsJumpSound.Play();
		}
	}
	
	/// <summary>
	/// Uses the sprint landing only when the last contact was classed as Sprint; every other state,
	/// Jumping included, gets the walk landing. The clothes sound plays on every landing when
	/// present.
	/// </summary>
	public void LandBroadcastEvent()
	{	
		if (state == State.Sprint)
		{
			if (fsLandSprintSound)
			{
				fsLandSprintSound.Play();
			}
		}
		else
		{
			if (fsLandWalkSound)
			{
				fsLandWalkSound.Play();
			}
		}
		if (fsSprintClothesSound)
		{
			fsSprintClothesSound.Play();
		}
	}
}
