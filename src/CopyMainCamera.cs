/*
 * Once per frame, after updates, copies the field of view of the main camera, found once at Start,
 * onto this object's camera.
 */
using UnityEngine;

[RequireComponent( typeof( Camera ) )]
public class CopyMainCamera : MonoBehaviour
{
    Camera mainCam;
    
    void Start()
    {
        mainCam = Camera.main;
    }

    void LateUpdate()
    {
        if ( mainCam )
        {
            camera.fov = mainCam.fov;
        }
    }
}
