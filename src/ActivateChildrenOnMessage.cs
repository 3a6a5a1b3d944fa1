/*
 * Keeps this object's direct children in the opposite of activateChildren from Awake until the
 * dispatcher delivers OnReadyToLoadCenter, then recursively sets them to activateChildren.
 */
using UnityEngine;

public class ActivateChildrenOnMessage : MonoBehaviour
{
	public bool activateChildren = true;
	void Awake()
	{
		// default to the oposite state
		ChangeActiveStatus(!activateChildren);
		
		MessageDispatcher.Instance.AddObserver (gameObject, "OnReadyToLoadCenter");
	}
	
	public void OnReadyToLoadCenter (Message message)
	{	
		ChangeActiveStatus(activateChildren);
	}
	
	void ChangeActiveStatus (bool active)
	{
		foreach(Transform child in transform)
		{
			child.gameObject.SetActiveRecursively(active);
		}
	}
}
