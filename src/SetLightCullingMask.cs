/*
 * Swaps the light's culling mask to cullingMask while the player is within distance and quality is
 * at least qualityLevel. Otherwise it restores the mask read at Start.
 */
using UnityEngine;

public class SetLightCullingMask : MonoBehaviour {
	#region Fields
	LayerMask origCullingMask;
	public LayerMask cullingMask;
	
	public float distance = 30.0f;
	public QualityLevel qualityLevel = QualityLevel.Fantastic;
	
	Transform playerTransform;
	#endregion
	
	#region Unity Overrides
	/// <summary>
	/// With no tagged player the component disables itself, so Update never reads a missing
	/// transform.
	/// </summary>
	void Start() {
		
		GameObject player = GameObject.FindWithTag("Player");
		
		if (player)
		{
			playerTransform = player.transform;
			origCullingMask = light.cullingMask;
		}
		else
			enabled = false;
	}
	
	void Update() {
		
		if (QualitySettings.currentLevel >= qualityLevel &&
		    Vector3.Distance(transform.position, playerTransform.position) < distance)
			light.cullingMask = cullingMask;
		else
			light.cullingMask = origCullingMask;
	}
	#endregion
}
