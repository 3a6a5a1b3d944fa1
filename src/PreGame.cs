/*
 * Drives a loading screen. It first waits for user initialization in the web player, then requests
 * the main scene bundle and listens for its finish event. Update forwards download progress as
 * OnResize messages. When the main bundle finishes, the music switches to the soundscape and a
 * central click area opens. A click starts fadeDown, which grows each frame. Meanwhile OnGUI
 * darkens the screen, shows the title, lowers audio volume, and Update loads "Intro" once fadeDown
 * reaches 1. OnGUI also draws the version and sound and fullscreen toggle buttons.
 */
using UnityEngine;

using System.Collections;

public class PreGame : MonoBehaviour
{
    /// <summary>
    /// Black overlay color whose alpha is set from fadeDown while fading.
    /// </summary>
    Color alphaColor;
    public GUISkin guiSkin;
    public float progress;
    public Texture2D progressbarForeground;
    public Texture2D progressbarBackground;
    public Texture2D soundOn;
    public Texture2D soundOff;
    public Texture2D fullscreenOn;
    public Texture2D fullscreenOff;
    public Texture2D fadeTexture; 
    /// <summary>
    /// Zero means no fade. Any positive value means fading, and Update then adds deltaTime each
    /// frame.
    /// </summary>
    float fadeDown;
    
    bool downloadFinished;
    
    public GameObject soundScapeRoot;
    public string title = "Chapter";
    public string version = "0.0.1";
    public AudioEvent music;
    private float soundIconEdgeDistance = 5;
    private float fullscreenIconEdgeDistance = 79;

    void Start()
    {
        StartCoroutine( ValidateWebBuild() );

        // create a color to reuse when setting the gui color's alpha value
        alphaColor = new Color();
        alphaColor.r = 0;
        alphaColor.g = 0;
        alphaColor.b = 0;
    }


    IEnumerator ValidateWebBuild()
    {
        // In the web player, wait until the user is initialized before loading the bundle.
        if ( ( Application.platform == RuntimePlatform.WindowsWebPlayer ||
               Application.platform == RuntimePlatform.OSXWebPlayer ) )
        {
            // Yielding 0 resumes the coroutine next frame, so this polls once per frame.
            while ( !UserManager.instance.UserInitialized )
                yield return 0;
        }
        
        if ( Application.isPlaying )
        {
            // The handler is subscribed before the download starts, so a finish raised during
            // Download is not missed.
            AdditiveSceneStreaming.StreamEventsSingleton.Instance.StreamFinished += StreamFinished;
            StreamAdditiveSceneManager.instance.Download( StaticSceneBundle.mainScene );
            
        }       
    }

    void OnDestroy()
    {
        // The stream events outlive this loader, so the handler is taken off when it goes.
        AdditiveSceneStreaming.StreamEventsSingleton.Instance.StreamFinished -= StreamFinished;
    }

    void StreamFinished( System.Object source, AdditiveSceneStreaming.StreamFinishedEventArgs e )
    {
        // Finish events for other bundles are ignored.
        if ( e.sceneBundle.sceneNames == StaticSceneBundle.mainScene.sceneNames )
        {
            MessageDispatcher.Instance.PostMessage( new Message( gameObject, "OnReadyToLoadCenter" ) );
            downloadFinished = true;
            SwitchAudio();
            // Reports a line such as "loadtime,12.5,Version:0.0.1", using seconds since startup.
            UserManager.instance.GameStat( "loadtime," + Time.time + ",Version:" + version );
        }
    }

    void SwitchAudio()
    {
        music.FadeOut();
        AudioEvent[] audioEvents = soundScapeRoot.GetComponentsInChildren<AudioEvent>();
        foreach ( AudioEvent audioEvent in audioEvents )
        {
            audioEvent.FadeIn();
            audioEvent.volumeStartZero = false;
        }
    }

    void Update()
    {
        // Send a message to the bar to update its progress indicator ( if one is set up in the scene we are loading ).
        if ( Application.isPlaying && StaticSceneBundle.mainScene.download != null )
        {
            float newProgress = StaticSceneBundle.mainScene.download.progress;
            // A message is posted only when progress changes. The value scales the bar's x axis,
            // for example 0.4 becomes (0.4, 1, 1).
            if ( progress != newProgress )
            {
                progress = newProgress;
                MessageDispatcher.Instance.PostMessage(
                    new Message( gameObject, "OnResize", new ResizeData( new Vector3( progress, 1.0f, 1.0f ) ) ) );
            }
        }

        // fade to black after mouse click
        if ( fadeDown > 0.0f )
        {
            // Starting from the 0.01 a click adds, this reaches 1 after about 0.99 seconds.
            fadeDown += Time.deltaTime;
            if ( fadeDown >= 1.0f )
                Application.LoadLevel( "Intro" );
        }       
    }

    void OnGUI()
    {
        GUI.depth = 0;

        GUI.color = Color.red;

        // show version number
        Rect versionRect = new Rect( 5f, 5f, 200f, 20f );
        GUI.Label( versionRect, version );

        Texture2D soundIcon = UserManager.instance.AudioMuted ? soundOff : soundOn;
        if ( soundIcon != null )
        {
            // Anchored to the bottom-right corner. For a 32x32 icon on an 800x600 screen, the
            // group starts at (763, 563).
            Rect soundRect = new Rect(
                Screen.width - ( soundIcon.width + soundIconEdgeDistance ),
                Screen.height - ( soundIcon.height + soundIconEdgeDistance ),
                soundIcon.width,
                soundIcon.height + soundIconEdgeDistance );
            GUI.BeginGroup( soundRect );
            Rect buttonRect = new Rect( 0f, 0, soundIcon.width, soundIcon.height );
            if ( GUI.Button( buttonRect, soundIcon, GUIStyle.none ) )
                UserManager.instance.ToggleAudio();
            GUI.EndGroup();
        }

        Texture2D fullscreenIcon = Screen.fullScreen ? fullscreenOn : fullscreenOff;
        if ( fullscreenIcon != null )
        {
            // The fullscreen icon is drawn at half size, 79 pixels from the right edge, so it sits
            // left of the sound icon. The vertical inset uses the sound icon's edge distance.
            Rect fullScreenRect = new Rect(
                Screen.width - ( fullscreenIcon.width * 0.5f + fullscreenIconEdgeDistance ),
                Screen.height - ( fullscreenIcon.height * 0.5f + soundIconEdgeDistance ),
                fullscreenIcon.width * 0.5f,
                fullscreenIcon.height * 0.5f + fullscreenIconEdgeDistance );
            GUI.BeginGroup( fullScreenRect );
            Rect buttonRect = new Rect( 0f, 0, fullscreenIcon.width * 0.5f, fullscreenIcon.height * 0.5f );
            if ( GUI.Button( buttonRect, fullscreenIcon, GUIStyle.none ) )
                UserManager.instance.ToggleFullscreen();
            GUI.EndGroup();
        }

        float size = 400;
        if ( downloadFinished )
        {
            // Invisible 400x400 button centered on screen. Each click adds 0.01, and the first
            // click starts the fade.
            Rect fadeDownRect = new Rect( Screen.width / 2 - size / 2f, Screen.height / 2 - size / 2f, size, size );
            if ( GUI.Button( fadeDownRect, "", GUIStyle.none ) )            
                fadeDown += 0.01f;
        }

        // draw fade
        if ( fadeDown > 0f )
        {
            if ( guiSkin )
                GUI.skin = guiSkin;
            GUI.depth = -1;
            alphaColor.a = fadeDown;
            // Volume only goes down, tracking 1 - fadeDown. For example, at fadeDown 0.3 a louder
            // volume drops to 0.7.
            if ( ( 1.0f - fadeDown ) < AudioListener.volume )
                UserManager.instance.AudioVolume = 1.0f - fadeDown;
            GUI.color = alphaColor;
            Rect screenRect = new Rect( 0, 0, Screen.width, Screen.height );
            GUI.DrawTexture( screenRect, fadeTexture );

            float width = 300;
            float height = 100;
            // Red title text shares the overlay's alpha, so it fades in with the darkening.
            Color fivecolor = new Color( 1, 0, 0, fadeDown );
            GUI.color = fivecolor;
            Rect titleRect = new Rect( Screen.width / 2f - width / 2f, Screen.height / 2f - height / 2f, width, height );
            string label = "Initializing " + title;
            GUI.Label( titleRect, label );
        }
        else
            alphaColor.a = 0f;
    }
}
