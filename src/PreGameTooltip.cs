/*
 * Shows a tooltip at the bottom centre of the screen and changes it every interval seconds: tips
 * up to index mandetoryCount come in order, then random later tips follow.
 */
using UnityEngine;

public class PreGameTooltip : MonoBehaviour {
	
    public string[] tips;
    public int mandetoryCount;
	public GUISkin guiSkin;
	
	private string defaultTip = "Please add tip";
    private int currentTip = -1; 
	public float interval = 0.3f;
    private float lastTipTime = 0;//in seconds

    float tooltipWidth = 450f;
    float tooltipHeight = 50f;
	float edgeMargin = 80f;
	
	
    private void setRand() {
        // Gives an index from 0 to Length-1; with 5 tips, Random.value times 4.9 truncates to 0
        // through 4.
        currentTip = (int) ((Random.value) * (tips.Length-0.1f));
	}
    private void changeTip() {
		
		if((currentTip <mandetoryCount || currentTip >= (tips.Length)))
            currentTip++;
        else {
            // Redraws until the tip differs from the last one and is past the mandatory ones; with
            // at most one such tip, the loop is skipped and the tip stays.
            int lastTip = currentTip;
            while((lastTip == currentTip || currentTip < mandetoryCount) && tips.Length - mandetoryCount > 1) setRand();
        }
 		
		lastTipTime = Time.time;
    }
	// Use this for initialization
	void Start () {
		changeTip();
	}
	// Update is called once per frame
	void Update () {
		
		if((Time.time - lastTipTime) > interval)
		{
			changeTip ();
		}
		
		
		
	}
	
	void OnGUI()
	{
		if(guiSkin) {
			GUI.skin = guiSkin;
		}
		
	    // Shows defaultTip when the index is out of range, as with an empty tips array.
	    if (tips == null || tips.Length == 0 || (currentTip >= tips.Length)|| currentTip < 0)
	    {
			
	        Rect toolTipRect = new Rect((Screen.width / 2) - (tooltipWidth / 2), Screen.height - tooltipHeight - edgeMargin, tooltipWidth, tooltipHeight);
	        GUI.TextArea(toolTipRect, defaultTip, 300);
	    } else {
	        Rect toolTipRect = new Rect((Screen.width / 2) - (tooltipWidth / 2), Screen.height - tooltipHeight - edgeMargin, tooltipWidth, tooltipHeight);
	        GUI.TextArea(toolTipRect, tips[currentTip], 300);
	    }
	}
}
