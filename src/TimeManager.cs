/*
 * Runs a temporary slow-motion effect and lets the keypad keys change the global time scale.
 * GoBulletTime sets the scale to 0.4 and schedules the return to normal speed, and Update restores
 * it when the deadline passes.
 */
using UnityEngine;

public class TimeManager : MonoBehaviour 
{
	private static TimeManager s_Instance = null; // Our instance to allow this script to be called without a direct connection.
	
	public static TimeManager instance
	{
		get
		{
			if(s_Instance == null)
			{
				s_Instance = FindObjectOfType(typeof (TimeManager)) as TimeManager;
			}
			
			return s_Instance;
		}
	}
	
	float endBulletTime = -1f;

	public void GoBulletTime()
	{
		// Time.time is scaled, so one second of game time at 0.4 lasts about 2.5 real seconds.
		endBulletTime 	 = Time.time + 1f;
		Time.timeScale = 0.4f;
	}
	
	void Update () 
	{
		// -1 marks that no slow-motion period is pending; a later GoBulletTime call simply moves
		// the deadline.
		if(endBulletTime != -1f && Time.time >= endBulletTime)
		{
			Time.timeScale = 1f;	
			endBulletTime = -1f;
		}
		
		if(Input.GetKeyDown(KeyCode.KeypadPlus))
		{
			// Each press changes the scale by 0.1, and the multiply key resets it to normal speed.
			Time.timeScale += 0.1f;
			Debug.Log("Increasing timeScale: " + Time.timeScale);
		}
		
		if(Input.GetKeyDown(KeyCode.KeypadMinus))
		{
			Time.timeScale -= 0.1f;
			Debug.Log("Decreasing timeScale: " + Time.timeScale);
		}
		
		if(Input.GetKeyDown(KeyCode.KeypadMultiply))
		{
			Time.timeScale = 1f;
			Debug.Log("Reset timeScale: " + Time.timeScale);
		}
	}
}
