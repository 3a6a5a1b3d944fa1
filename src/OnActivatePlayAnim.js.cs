using UnityEngine;

//This plays the one shot animation we add when we enable this.
[RequireComponent(typeof(Animation))]
public class OnActivatePlayAnim : MonoBehaviour
{
	public AnimationClip deactivateAnim;

	void Awake()
	{
		if (deactivateAnim)
		{
			// The clip is stored under "deactivate", which DeactivateGameObject plays by that
			// name.
			animation.AddClip(deactivateAnim, "deactivate");
		}
	}
	
	void ActivateGameObject()
	{
		// Plays the component's default clip.
		animation.Play();
	}
	
	void DeactivateGameObject()
	{
		if (deactivateAnim)
		{
			animation.Play("deactivate");
		}
	}
}
