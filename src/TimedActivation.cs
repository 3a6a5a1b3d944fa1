/*
 * Waits the given number of seconds after start, then activates every descendant of this object,
 * depth first through the hierarchy.
 */
using UnityEngine;

public class TimedActivation : MonoBehaviour 
{
	public float time = 1.0f;

	void Start()
	{
		Invoke("ActivateChildren", time);
	}

	void ActivateChildren() 
	{
		ActivateAllChildren(transform);
	}

	void ActivateAllChildren(Transform trans)
	{
		foreach(Transform child in trans)
		{
			child.gameObject.active = true;
			ActivateAllChildren(child);
		}
	}
}
