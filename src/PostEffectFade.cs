/*
 * Fades the screen by drawing a full-viewport quad with FadeShader after the camera renders. The
 * Activate methods set a fade from 1 to 0 or from 0 to 1 over a duration. Each OnPostRender moves
 * FadeValue along a smoothstep curve. While FadeValue is nonzero, the quad is drawn at the end of
 * the frame, and the shader's _FadeValue is updated only when it changes. Start must run first,
 * since it creates the material.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("Image Effects/Fade")]
public class PostEffectFade : MonoBehaviour
{
    public Shader FadeShader;

    float FadeValue;
    float startFadeTime;
    float duration;
    float startValue;
    float goalValue;
    float oldFadeValue;
    Material mat;

    public bool Fading
    {
        get { return FadeValue != goalValue; }
    }

    protected void Start()
    {
        mat = new Material(FadeShader);
    }

    IEnumerator OnPostRender()
    {
        if ( FadeValue != goalValue )
        {
            // Normalized elapsed time. For example, with duration 2 and 1 second passed, this
            // gives 0.5, and smoothstep from 1 to 0 gives 0.5.
            float interpVal = Mathf.Clamp( ( Time.time - startFadeTime ) / duration, 0f, 1f );
            FadeValue = Mathf.SmoothStep( startValue, goalValue, interpVal );
            // The value is snapped to the goal so that Fading reports false once the curve reaches
            // the end.
            if ( Mathf.Approximately( FadeValue, goalValue ) )
                FadeValue = goalValue;
        }

        if ( FadeShader != null && FadeValue != 0.0f )
        {
            yield return new WaitForEndOfFrame();

            if ( oldFadeValue != FadeValue )
            {
                mat.SetFloat( "_FadeValue", FadeValue );
                oldFadeValue = FadeValue;
            }

            mat.SetPass( 0 );

            GL.PushMatrix();
            // Orthographic space maps 0..1 onto the viewport, so the unit quad below covers the
            // whole screen.
            GL.LoadOrtho();
            
            GL.Begin( GL.QUADS );
            GL.Vertex3( 0, 0, 0.0f );
            GL.Vertex3( 1, 0, 0.0f );
            GL.Vertex3( 1, 1, 0.0f );
            GL.Vertex3( 0, 1, 0.0f );
            GL.End();

            GL.PopMatrix();
        }
    }

    public void ActivateScreenFadeIn( float duration )
    {
        StartFade( 0.0f, duration );
    }

    public void ActivateScreenFadeOut( float duration )
    {
        StartFade( 1.0f, duration );
    }

    void StartFade( float endVal, float in_duration )
    {
        // A fade always starts from the opposite extreme, not from the current value. Fading out
        // goes from 0 to 1 and fading in from 1 to 0.
        startValue = 1.0f - endVal;
        goalValue = endVal;
        startFadeTime = Time.time;
        duration = in_duration;
        FadeValue = startValue;
    }
}
