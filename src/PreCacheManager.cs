/*
 * Instantiates each listed object and destroys the copy, then destroys its own object.
 */
using UnityEngine;

public class PreCacheManager : MonoBehaviour
{
	public GameObject[] objects;

	void Awake()
	{
		foreach(GameObject obj in objects)
		{
			GameObject tempObject = Instantiate(obj) as GameObject;
			Destroy(tempObject);
		}
		
		Destroy(gameObject);
	}
}
