/*
 * Records the starting local scale and, on each dispatched OnResize message, sets the scale to
 * that original times the message's factor per axis, so resizes never accumulate.
 */
using UnityEngine;

public class ResizeChildrenOnMessage : MonoBehaviour
{
	Vector3 orgScale;
	
	void Awake()
	{
		orgScale = transform.localScale;
		
		MessageDispatcher.Instance.AddObserver (gameObject, "OnResize");
	}
	
	public void OnResize (Message message)
	{	
		ResizeData data = (ResizeData)message.Data;
		transform.localScale = Vector3.Scale (orgScale, data.resizeFactor);
	}
}

public class ResizeData : UnityEngine.Object
{
	public readonly Vector3 resizeFactor;
	
	public ResizeData (Vector3 inResizeFactor)
	{	
		resizeFactor = inResizeFactor;
	}
}
