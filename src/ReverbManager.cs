/*
 * Keeps a list of reverb volumes and answers which one contains a given world point. A coroutine
 * started in Awake removes destroyed entries every five seconds, and between those passes the
 * lookup skips destroyed entries itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ReverbManager : MonoBehaviour 
{
	private static ReverbManager s_Instance = null; // Our instance to allow this script to be called without a direct connection.
	public List<ReverbVolume> reverbVolumes = new List<ReverbVolume>();
	
	public static ReverbManager instance
	{
		get
		{
			if(s_Instance == null)
			{
				// Finds the scene's ReverbManager on first access and caches it; the getter stays
				// null if none exists.
				s_Instance = FindObjectOfType(typeof (ReverbManager)) as ReverbManager;
			}
			
			return s_Instance;
		}
	}

	void Awake()
	{
		StartCoroutine(RemoveNullReferences());
	}

	IEnumerator RemoveNullReferences()
	{
		while(true)
		{
			for(int i = reverbVolumes.Count-1; i >= 0; i--)
			{
				if(reverbVolumes[i]==null)
				{
					reverbVolumes.RemoveAt(i);
				}
			}
			
			yield return new WaitForSeconds(5f);
		}
	}

	
	public ReverbVolume getMyReverbVolume(Vector3 point)
	{
		if(reverbVolumes.Count > 0)
		{
			foreach(ReverbVolume reverbVolume in reverbVolumes)
			{
				if(reverbVolume)
				{
					// Returns the first volume in list order whose axis-aligned BoxCollider bounds
					// hold the point, so where volumes overlap the earlier entry wins.
					if(reverbVolume.GetComponent<BoxCollider>().bounds.Contains(point))
					{
						return reverbVolume;
					}
				}
			}
		}
		
		return null;
	}
}
