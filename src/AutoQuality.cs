using UnityEngine;
using System.Collections.Generic;

public class AutoQuality : MonoBehaviour {
	private List<float> frameTimes = new List<float>(1000);
	private float avgFrameTime = 0; 
	private int maxSize = 1000;
	private float targetFrameRate = 40;
	private int framesToMeasure = 0; // frames left until the average holds only frames of the current level
	
	/// <summary>
	/// Prefilled with 1000 frames at 1/40 s, so the sum starts at 25 s and the estimate starts at
	/// exactly 40 fps.
	/// </summary>
	private void Awake() {			
		// Prefill all values to targetFrameRate, so it doesn't go into <30 from start
		for(int i = 0; i < maxSize; i++) {
			frameTimes.Add(1.0f / targetFrameRate);
			avgFrameTime += 1.0f / targetFrameRate;
		}
	}
	
	private void Update() {
		autoQuality();
	}
	
	private void autoQuality() {
		// Dequeue first, the remove
		float firstFrameTime = frameTimes[0];
		float frameTime = Time.deltaTime;
			
		// Push	
		frameTimes.RemoveAt(0);
		frameTimes.Add(frameTime);	
		
		// Remove firstFrameTime from the avgFrameTime and add the new frametime. 	
		avgFrameTime -= firstFrameTime;
		avgFrameTime += frameTime;
		
		// After a change, the next one waits until the average no longer holds frames of the old level
		if(framesToMeasure > 0) {
			framesToMeasure--;
			return;
		}
		
		// Decrease quality if avgFrameTime is below the target frame rate (40)
		if(maxSize/avgFrameTime < targetFrameRate) {
			QualitySettings.DecreaseLevel();
			framesToMeasure = maxSize;
		}
		
		// Increase quality is the frame rate is above 50
		if(maxSize/avgFrameTime > targetFrameRate+10) {
			QualitySettings.IncreaseLevel();
			framesToMeasure = maxSize;
		}
	}
}
