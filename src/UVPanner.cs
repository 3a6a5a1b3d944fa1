/*
 * Scrolls the main texture offset by speed per second, pausing timeDelay seconds after every
 * timeUntilDelay seconds of movement; a timeUntilDelay of zero never pauses.
 */
using UnityEngine;

public class UVPanner : MonoBehaviour 
{
    public float timeUntilDelay;
	
    public float timeDelay; 
    private float timeLastDelay;
    public Vector2 speed;
    Vector2 offset;

    void Update () 
    {
        float delay =Time.time - timeLastDelay;

        if (timeUntilDelay == 0 || delay < timeUntilDelay)
        {
            offset +=speed * Time.deltaTime;
            renderer.material.SetTextureOffset ("_MainTex", offset);
        }
        else
        if (delay > (timeUntilDelay + timeDelay))
            timeLastDelay = Time.time;
       
    }
}
