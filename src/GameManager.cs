/*
 * Runs the game's top-level flow as a state machine over State. Update advances the current state
 * on each unpaused frame, and ChangeState runs the entry actions of a new state, then raises
 * GameStateChangedManagersOnly followed by GameStateChanged. A death moves through Running, Died
 * (fade out) and ResetLevel (LevelManager reloads). After the level load, OnLevelWasLoaded re-runs
 * Init, which places the player and goes through Init and Start back to Running. Intro and outro
 * cutscenes run as coroutines that wait on an AudioEvent and the PostEffectFade. The OnGUI methods
 * draw the pause menu, mission list, settings and an access restriction screen; opening the menu
 * pauses time and audio, and the access screen polls UserManager until access is granted.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Meant to exist once: the static instance property finds it by type, and Awake destroys any other
/// copy.
/// </summary>
public class GameManager : MonoBehaviour {
    /// <summary>
    /// Current position of the game flow; ChangeState is the only place that assigns it.
    /// UpdateState acts on Intro, Outro, Died, Start and Init, while AccessRestricted and
    /// ResetLevel change only through calls from GUI code or coroutines.
    /// </summary>
    public enum State {
        Intro,
        Init,
        Start,
        Running,
        Died,
        ResetLevel,
        AccessRestricted,
        Outro
    }

    public delegate void GameStateChangedHandler( State newState );
    /// <summary>
    /// Raised before GameStateChanged on every state change; unlike GameStateChanged and ShowGUI,
    /// Init does not clear it, so its handlers are kept when a level is reloaded.
    /// </summary>
    public event GameStateChangedHandler GameStateChangedManagersOnly;
    /// <summary>
    /// Cleared in Init, so handlers must subscribe again after every Init.
    /// </summary>
    public event GameStateChangedHandler GameStateChanged;

    public delegate void ShowGUIHandler( bool show );
    /// <summary>
    /// Raised by SetShowGUI with the new visibility; Init and entering Outro drop all of its
    /// handlers.
    /// </summary>
    public event ShowGUIHandler ShowGUI;

    public GameObject playerPrefab;

    public GUISkin guiSkin;

    public Texture2D texRegisteredAccess;
    public Texture2D texPayingAccess;

    // sounds played while the access restriction screen is shown
    public AudioEvent registeredAccessPrefab, payingAccessPrefab;
    public AudioEvent soundIntro, soundEasyOutro, soundMediumOutro, soundHardOutro;

    public GameObject preCachePrefab;

    /// <summary>
    /// When set, Awake skips Init and Start enters Intro; the intro coroutine then loads a level
    /// instead of using the current one.
    /// </summary>
    public bool introOnAwake;

    private State state;
    /// <summary>
    /// Selects the outro sound, whether the outro can be skipped, and the campaign round; PlayOutro
    /// raises it from Easy to Medium to Hard after each non-final outro.
    /// </summary>
    public Difficulty difficulty;
    private bool showGUI;
    private bool showSettingsMenu;

    private GameObject player;
    /// <summary>
    /// True once the player stands on a checkpoint or was already in the scene; the Init state
    /// polls until it becomes true before moving to Start.
    /// </summary>
    private bool playerPlaced;
    /// <summary>
    /// Set on a death while Running and consumed on entering Start, where it schedules the
    /// after-death comment.
    /// </summary>
    private bool playerDied;

    private PostEffectFade postEffectFade;

    /// <summary>
    /// Access level the restriction screen waits for; set by ShowAccessRestriction, it decides the
    /// texture, sound, button label and web tab.
    /// </summary>
    private UserManager.EUserType requiredAccess = UserManager.EUserType.Registered;

    // delay before the cutscene animations are played during the outro
    public float delayCutsceneAnimation;
    // time of the last skip key press, used to detect a double press
    private float lastSkipInput;

    private bool showSkipMessage;
    /// <summary>
    /// canSkipCutscene gates Space handling in UpdateState; skipCutscene, once set, ends the
    /// cutscene's wait loop and skips its fade-out.
    /// </summary>
    private bool canSkipCutscene;
    private bool skipCutscene;

    // fields for window access
    private Texture2D texAccess;
    private AudioEvent sndAccess;
    /// <summary>
    /// Remember the fullscreen mode and resolution left behind when the login button switches to a
    /// window, so Continue can restore them.
    /// </summary>
    private bool accessWasFullscreen;
    private Resolution accessResolution;

    /// <summary>
    /// Raw slider position from 0 to 10; only its floor is stored in UserManager, so the slider can
    /// move freely between whole steps.
    /// </summary>
    private float smoothSlider;

    /// <summary>
    /// Resolution at startup, used whenever the game leaves fullscreen.
    /// </summary>
    private Resolution defaultResolution;
    /// <summary>
    /// Index into Screen.resolutions shown in the settings; 0 when the current resolution is not
    /// listed.
    /// </summary>
    private int idxScreenRes;

    /// <summary>
    /// Order used by the quality arrows in the settings: each click of &lt; or &gt; steps one entry
    /// left or right.
    /// </summary>
    private QualityLevel[] qualityLevels = new QualityLevel[] {
        QualityLevel.Fastest, QualityLevel.Fast, QualityLevel.Simple,
        QualityLevel.Good, QualityLevel.Beautiful, QualityLevel.Fantastic
    };

    /// <summary>
    /// lastFps holds the frames counted over the last interval of at least one real second.
    /// </summary>
    private float lastFpsUpdate;
    private int lastFps;
    private int lastFrameCount;
    private bool showFps;

    [System.Serializable]
    public class GMQualitySetting {
        public QualityLevel quality;
        public int MaxBotCorpses;

        public GMQualitySetting( QualityLevel q ) {
            quality = q;
        }
    }
    /// <summary>
    /// One entry per quality level; curGMQualitySetting picks the one that matches
    /// QualitySettings.currentLevel.
    /// </summary>
    public GMQualitySetting[] quality = new GMQualitySetting[] {
        new GMQualitySetting( QualityLevel.Fastest ), new GMQualitySetting( QualityLevel.Fast ), new GMQualitySetting( QualityLevel.Simple ),
        new GMQualitySetting( QualityLevel.Good ), new GMQualitySetting( QualityLevel.Beautiful ), new GMQualitySetting( QualityLevel.Fantastic )
    };

    public enum Difficulty {
        Easy, Medium, Hard
    }

    public State CurrentState {
        get {
            return state;
        }
    }

    public Difficulty CurDifficulty {
        get {
            return difficulty;
        }
        set {
            difficulty = value;
        }
    }

    /// <summary>
    /// True only when SetPause(true) has set timeScale to exactly 0; any other scale counts as
    /// running.
    /// </summary>
    public bool Paused {
        get {
            return Time.timeScale == 0.0f;
        }
    }

    public bool ShowingGUI {
        get {
            return showGUI;
        }
    }

    /// <summary>
    /// Linear search over quality; returns null if no entry matches the active level.
    /// </summary>
    public GMQualitySetting curGMQualitySetting {
        get {
            foreach(var qs in quality) {
                if(qs.quality == QualitySettings.currentLevel) {
                    return qs;
                }
            }
            return null;
        }
    }

    private static GameManager s_Instance;
    /// <summary>
    /// Found lazily by FindObjectOfType on first use and then cached; returns null if no
    /// GameManager exists.
    /// </summary>
    public static GameManager instance {
        get {
            if(s_Instance == null) {
                s_Instance = FindObjectOfType( typeof(GameManager) ) as GameManager;
            }
            return s_Instance;
        }
    }

    void Awake() {
        // Any GameManager other than the one instance resolves to destroys itself, so only the
        // cached one survives.
        if(GameManager.instance != this ) {
            Debug.LogError("Managers may not be positioned in a level. REMOVE NAUOW!");
            Destroy( gameObject );
        }
        else {
            // Captured before any change, so Exit Fullscreen and the login button can return to
            // the startup resolution.
            defaultResolution = Screen.currentResolution;
            RefreshScreenResolution();
            RefreshShaderLOD();

            // Starts with the GUI hidden, which also locks the cursor.
            SetShowGUI( false );
            // if we show the intro, all previous setup will be done after that
            if( !introOnAwake )
                Init();
        }
    }

    void Start() {
        if(introOnAwake) {
            ChangeState( State.Intro );
        }
        else {
            // skip the intro
            ChangeState( State.Init );
        }
        introOnAwake = false;

        // Seeds the slider from the stored whole-number smoothing.
        smoothSlider = UserManager.instance.MouseSmoothing;
    }

    /// <summary>
    /// Prepares a freshly loaded level: it unpauses time, drops level-bound event handlers, finds
    /// or spawns the player and caches the fade effect. It does not change state; callers enter
    /// Init or Intro afterwards.
    /// </summary>
    void Init() {
        player = null;
        playerPlaced = false;
        // Handlers from the previous level are removed, while the managers-only event keeps its
        // handlers.
        GameStateChanged = null;
        ShowGUI = null;
        SetPause( false );

        // spawn/grab the player
        player = GameObject.FindWithTag( "Player" );
        // A player already in the scene counts as placed. A spawned player is placed on the
        // checkpoint, or later by the Init state if no checkpoint is known yet.
        if(player == null) {
            // spawn the player at his usual checkpoint
            if(playerPrefab) {
                player = Instantiate( playerPrefab ) as GameObject;
                PlacePlayerOnCheckpoint();
            }
        }
        else {
            playerPlaced = true;
        }

        // instantiate prefab
        Instantiate( preCachePrefab );

        CachePostEffectFade();
    }

    /// <summary>
    /// Prefers the camera tagged PlayerMeshCamera and falls back to MainCamera; postEffectFade
    /// stays null if that camera has no PostEffectFade component, which the Died and Start states
    /// tolerate.
    /// </summary>
    void CachePostEffectFade() {
        // distinguish postprocessing camera from hud camera
        GameObject postCam = GameObject.FindWithTag("PlayerMeshCamera");
        if(!postCam)
            postCam = GameObject.FindWithTag( "MainCamera" );
        postEffectFade = postCam.GetComponent<PostEffectFade>();
    }

    // retry level, possibly use last checkpoint
    void OnLevelWasLoaded() {
        // clean up references (e.g. player has been reloaded)
        if((state != State.Init) && (state != State.Intro) && (state != State.Outro)) {
            // reset everything else
            Init();
            // change state to level-reset
            ChangeState( State.Init );
        }

        // reset volume if we're coming from the intro
        if(state == State.Intro)
            UserManager.instance.AudioVolume = 1.0f;

        // outro level loaded, fade in the post effect
        if(state == State.Outro) {
            // The outro level brings new cameras, so the fade is looked up again before fading in
            // over 3 seconds.
            CachePostEffectFade();
            postEffectFade.ActivateScreenFadeIn( 3.0f );
        }
    }

    /// <summary>
    /// Moves the player to LevelManager's current checkpoint and tells it through the PlayerPlaced
    /// message. Returns false and leaves playerPlaced unchanged when there is no LevelManager or no
    /// checkpoint yet.
    /// </summary>
    private bool PlacePlayerOnCheckpoint() {
        if(LevelManager.instance == null || !LevelManager.instance.CurrentCheckpoint)
            return false;

        player.transform.position = LevelManager.instance.CurrentCheckpoint.transform.position;
        player.transform.rotation = LevelManager.instance.CurrentCheckpoint.transform.rotation;
        player.SendMessage( "PlayerPlaced" );
        playerPlaced = true;
        return true;
    }

    /// <summary>
    /// Caps shader LOD per quality level: Good 400, Simple 350, Fast 300, Fastest 250; Beautiful,
    /// Fantastic and any other level lift the cap with int.MaxValue. Called at startup and whenever
    /// the settings change the level.
    /// </summary>
    void RefreshShaderLOD() {
        if(QualityLevel.Good == QualitySettings.currentLevel) {
            Shader.globalMaximumLOD = 400;
        }
        else if(QualityLevel.Simple == QualitySettings.currentLevel) {
            Shader.globalMaximumLOD = 350;
        }
        else if(QualityLevel.Fast == QualitySettings.currentLevel) {
            Shader.globalMaximumLOD = 300;
        }
        else if(QualityLevel.Fastest == QualitySettings.currentLevel) {
            Shader.globalMaximumLOD = 250;
        }
        // Disable LOD 
        else {
            Shader.globalMaximumLOD = int.MaxValue;
        }
    }

    /// <summary>
    /// Always logs the death stat, but only a death while Running starts the Died sequence, so
    /// repeated calls during the fade-out are ignored.
    /// </summary>
    public void PlayerDied() {
        UserManager.instance.GameStat( "playerdied," + Time.time );
        if( state == State.Running ) {
            // remember the death to comment on it after the reset
            playerDied = true;
            ChangeState( State.Died );
        }
    }

    private void PlayAfterDeathComment() {
        SgtBarryManager.instance.PlayAfterDeath();
    }

    /// <summary>
    /// Tab or P toggles the menu.
    /// </summary>
    bool IsMenuKeyDown() {
        return Input.GetKeyDown( KeyCode.Tab ) || Input.GetKeyDown( KeyCode.P );
    }

    void Update() {
        // Counts frames over at least one real second: if frameCount is 1200 and was 1140 at the
        // last sample, lastFps becomes 60. Real time is used so the counter keeps working while
        // timeScale is 0.
        if(Time.realtimeSinceStartup - lastFpsUpdate >= 1.0f) {
            lastFps = (Time.frameCount - lastFrameCount);
            lastFrameCount = Time.frameCount;
            lastFpsUpdate = Time.realtimeSinceStartup;
        }

        // Switch Menu (only if playing or in final sequence)
        if(IsMenuKeyDown()) {
            // The menu toggles only while Running, during the final hard outro, or on the access
            // screen.
            if(CanShowSettingsMenu() || IsPlayingTheEnd() || state == State.AccessRestricted) {
                ToggleSettingsMenu( !showSettingsMenu );
            }
        }

        // Show the menu if the cursor has been unlocked while playing
        if(!showSettingsMenu && !Screen.lockCursor && CanShowSettingsMenu()) {
            // Losing the cursor lock while Running opens the menu and so pauses; closing the menu
            // locks the cursor again through SetShowGUI.
            ToggleSettingsMenu( true );
        }

        // advance the state unless paused
        if(!Paused)
            UpdateState();
    }

    /// <summary>
    /// Per-frame work of the current state. It runs only when not paused, so none of these
    /// transitions happen while the menu or access screen holds timeScale at 0.
    /// </summary>
    void UpdateState() {
        switch( state ) {
            case State.Running:
                break;
            case State.Intro:
            case State.Outro:
                if(canSkipCutscene && Input.GetKeyDown( KeyCode.Space )) {
                    // Two presses less than half a second apart skip: presses at 10.0 and 10.3
                    // seconds give 0.3, which sets skipCutscene, while a single press only records
                    // its time.
                    if(Time.time - lastSkipInput < 0.5f)
                        skipCutscene = true;
                    lastSkipInput = Time.time;
                }
                break;
            case State.Died:
                // wait for screen to fade out, then reset the level
                if( !postEffectFade || !postEffectFade.Fading ) {
                    // Without a fade effect, the reset happens on the first Died frame.
                    ResetLevel();
                }
                break;
            case State.Start:
                // if screen has faded in, start the game
                if( !postEffectFade || !postEffectFade.Fading ) {
                    // Running begins once the 3-second fade-in started on entering Start has
                    // finished, or at once when there is no fade.
                    ChangeState( State.Running );
                }
                break;
            case State.Init:
                // wait until we're done spawning, abort if player has already been placed
                if( !playerPlaced ) {
                    // Retried each frame until PlacePlayerOnCheckpoint finds a LevelManager with a
                    // checkpoint.
                    PlacePlayerOnCheckpoint();
                }
                // starting can happen as soon as the player is spawned
                if( playerPlaced ) {
                    // Placement and the move to Start can happen in the same frame.
                    ChangeState( State.Start );
                }
                break;
        }
    }

    /// <summary>
    /// Stores the new state first, so entry actions and event handlers that read CurrentState see
    /// it, then runs that state's entry action, then notifies listeners. curState keeps the
    /// previous state for the ResetLevel case. Re-entering the same state repeats its entry action.
    /// </summary>
    void ChangeState( State newState ) {
        var curState = state;

        // switch to new state & setup
        state = newState;
        switch( state ) {
            case State.Start:
                // if the player died, the level was reset -> post effect saved but black
				if( postEffectFade ) {
                    postEffectFade.ActivateScreenFadeIn( 3.0f );
                }
                // comment on the death shortly after the restart
                if( playerDied ) {
                    // Invoke uses scaled time, so the comment comes one game second after the
                    // restart.
                    Invoke( "PlayAfterDeathComment", 1 );
                }
                playerDied = false;
                break;
            case State.Died:
                // fade out, then reload the level
                if( postEffectFade ) {
                    // This 1.5-second fade-out is what the Died state waits on before resetting.
                    postEffectFade.ActivateScreenFadeOut( 1.5f );
                }
                break;
            case State.AccessRestricted:
                // Pausing stops UpdateState, and showing the GUI unlocks the cursor for the access
                // screen buttons.
                SetPause( true );
                SetShowGUI( true );
                break;
            case State.Intro:
                // reset the skip state, the intro can be skipped
                skipCutscene = false;
                showSkipMessage = false;
                canSkipCutscene = true;
                // PlayIntro caches the fade itself, because Awake skips Init when the intro is
                // shown.
                StartCoroutine( PlayIntro() );
                break;
            // Resets the skip flags and allows skipping except on Hard, where Space is ignored and
            // the outro runs until its sound ends; all ShowGUI handlers are dropped.
            case State.Outro:
                // ending/reset cleanup
                skipCutscene = false;
                showSkipMessage = false;
                ShowGUI = null;
                // the final ending on hard can't be skipped
                canSkipCutscene = (difficulty == Difficulty.Hard) ? false : true;
                // collect that data!
                UserManager.instance.GameStat( "outro," + difficulty.ToString() );
                break;
            case State.ResetLevel:
                // Leaving the access screen through a level load, such as a mission started from
                // the menu, stops the user polling and access sound and hides the GUI; the pause
                // is lifted later by Init.
                if(curState == State.AccessRestricted )  {
                    StopPollUserInfo();
                    SetShowGUI( false );
                }
                break;
            default:
                break;
        }

        // inform the managers first
        if( GameStateChangedManagersOnly != null ) {
            // Managers are notified before other listeners, so they have already reacted to the
            // new state when GameStateChanged handlers run.
            GameStateChangedManagersOnly( state );
        }
        // then inform everyone else
        if( GameStateChanged != null ) {
            GameStateChanged( state );
        }

    }

    /// <summary>
    /// While paused, re-pauses the audio listener on every frame, except on the access screen so
    /// the access sound can play; unpausing happens in ToggleSettingsMenu.
    /// </summary>
    void LateUpdate() {
        if(Paused) {
            // keep the listener paused, except for the access restriction screen
			if(state != State.AccessRestricted) {
                AudioListener.pause = true;
            }
        }
    }

    /// <summary>
    /// Gameplay input is allowed only while Running with the menu closed.
    /// </summary>
    public bool IsInputAllowed() {
        return !showSettingsMenu && ( state == State.Running );
    }

    /// <summary>
    /// Opens or closes the pause menu and syncs cursor, time and audio. shouldBePaused is true for
    /// an open menu outside the final hard outro and for a closed menu on the access screen. So
    /// opening during Running pauses and mutes, closing on the access screen keeps the game paused,
    /// and opening in the hard outro leaves the cutscene running. Time and audio change only when
    /// the pause state actually flips.
    /// </summary>
    void ToggleSettingsMenu( bool show ) {
        showSettingsMenu = show;

        // refresh the selected resolution when the menu is closed
		if( !showSettingsMenu ) {
            // Re-reads the current resolution so the settings index matches it next time, which
            // drops an arrow selection that was never applied.
            RefreshScreenResolution();
        }

        // don't override access restriction
		if( state != State.AccessRestricted ) {
            // On the access screen the GUI stays shown, so its buttons remain clickable.
            SetShowGUI( showSettingsMenu );
        }

        // if settings are shown, show cursor, pause time and listener
        // if not, hide cursor and resume
		bool shouldBePaused = false;
		if( showSettingsMenu && !IsPlayingTheEnd() || !showSettingsMenu && state == State.AccessRestricted ) {
            shouldBePaused = true;
        }
        if( Paused != shouldBePaused ) {
            SetPause( shouldBePaused );
            AudioListener.pause = shouldBePaused;
            if( shouldBePaused ) {
                UserManager.instance.MuteAudio();
            }
            else {
                UserManager.instance.UnmuteAudio();
            }
        }
    }

    void SetPause( bool pause ) {
        // Only 0 or 1 is used, matching the exact check in Paused.
        Time.timeScale = pause ? 0 : 1;
    }

    void SetShowGUI(bool show) {
        showGUI = show;
        // The cursor is locked whenever the GUI is hidden and free whenever it is shown.
        Screen.lockCursor = !showGUI;
        if( ShowGUI != null ) {
            ShowGUI( showGUI );
        }
    }

    public bool CanShowSettingsMenu() {
        return state == State.Running;
    }

    /// <summary>
    /// The hard outro is the final ending: it stays in Outro, shows the menu hint instead of the
    /// skip hint, and is not paused by the menu.
    /// </summary>
    bool IsPlayingTheEnd() {
        return state == State.Outro && CurDifficulty == Difficulty.Hard;
    }

    // see if the current resolution is indeed available
    void RefreshScreenResolution() {
        // Picks the index of Screen.currentResolution in the list, or 0 when it is absent or the
        // list is empty.
        Resolution[] resolutions = Screen.resolutions;
        idxScreenRes = 0;
        for( int i = 0; i < resolutions.Length; ++i) {
            if( resolutions[i].Equals( Screen.currentResolution ) ) {
                idxScreenRes = i;
                break;
            }
        }
    }

    // need to reload the level inc. player, checkpoints, everything
    void ResetLevel() {
        // Entering ResetLevel first lets listeners react before LevelManager reloads;
        // OnLevelWasLoaded then re-runs Init and enters Init.
        ChangeState( State.ResetLevel );
        LevelManager.instance.ResetLevel();
    }

    /// <summary>
    /// Fades in over 3 seconds, spawns the intro sound and waits for it to finish or for a skip.
    /// Without a skip it fades out over 2 seconds, then loads the last reached checkpoint through
    /// the ResetLevel state.
    /// </summary>
    IEnumerator PlayIntro() {
        // FADE IN
        CachePostEffectFade();
        postEffectFade.ActivateScreenFadeIn( 3.0f );
        // Sound
        var soundObj = Instantiate( soundIntro.gameObject ) as GameObject;
        var sound = soundObj.GetComponent<AudioEvent>();
        // SKIP
        showSkipMessage = true;
        // Waits one frame before polling: the sound starts playing in its Start.
        yield return 0;
        while( sound.IsPlaying() && !skipCutscene ) {
            yield return 0;
        }
        showSkipMessage = false;
        // FADE OUT
        if(skipCutscene == false) {
            postEffectFade.ActivateScreenFadeOut( 2.0f );
            while( postEffectFade.Fading )
                yield return 0;
        }
        // LOAD LEVEL
        ChangeState( State.ResetLevel );
        LevelManager.instance.LoadLastReachedCheckpoint();
    }

    // public method for animation event
    public void PlayOutroSequence() {
        // Ignored outside Running.
        if (state == State.Running) {
            StartCoroutine (PlayOutro ());
        }
    }

    /// <summary>
    /// Needs a fade effect; without one the outro never starts. Fades out over 3 seconds, enters
    /// Outro, loads the outro level, then plays the sound for the difficulty and waits for it to
    /// end or be skipped.
    /// </summary>
    IEnumerator PlayOutro() {
        if (!postEffectFade) {
            yield break;
        }
        postEffectFade.ActivateScreenFadeOut (3.0f);
        while (postEffectFade.Fading == true)
            yield return 0;
        ChangeState (State.Outro);
        LevelManager.instance.LoadOutro ();
        yield return 0;

        // start skipeable with playing sound
        showSkipMessage = true;
        AudioEvent soundOutro = null;
        if(difficulty == Difficulty.Easy) {
            soundOutro = soundEasyOutro;
        }
        else if(difficulty == Difficulty.Medium) {
            soundOutro = soundMediumOutro;
        }
        else if(difficulty == Difficulty.Hard) {
            soundOutro = soundHardOutro;
        }
        var soundObj = Instantiate( soundOutro.gameObject ) as GameObject;
        var sound = soundObj.GetComponent<AudioEvent>();
        // Waits one frame before polling: the sound starts playing in its Start.
        yield return 0;

        // Cutscene animations start delayCutsceneAnimation real seconds after this point, so a
        // delay of 4 at time 100 triggers at 104; -1 marks that they have already been started.
        float playAnimTime = Time.realtimeSinceStartup + delayCutsceneAnimation;
        while(sound.IsPlaying() && !skipCutscene) {
            // play the animation when the time has come
            if(playAnimTime != -1.0f && Time.realtimeSinceStartup >= playAnimTime) {
                playAnimTime = -1.0f;
                // play last animation
                GameObject[] cutsceneAnimations = GameObject.FindGameObjectsWithTag("CutsceneAnimation");
                foreach(GameObject cutsceneGO in cutsceneAnimations) {
                    if (cutsceneGO.animation) {
                        cutsceneGO.animation.Play();
                    }
                }
            }
            yield return 0;
        }

        // the final ending on hard stays in the outro state
        if(IsPlayingTheEnd()) {
            yield break;
        }

        // Not reached in the hard ending, because the method returned above, so the hint stays up
        // there and OnGUI shows the menu text instead.
        showSkipMessage = false;
        // next round on the next difficulty, starting from the first level
        if(difficulty == Difficulty.Easy) {
            // Easy advances to Medium and Medium to Hard; Hard cannot reach here because of the
            // check above.
            difficulty = Difficulty.Medium;
        }
        else if(difficulty == Difficulty.Medium) {
            difficulty = Difficulty.Hard;
        }

        if(skipCutscene == false) {
            postEffectFade.ActivateScreenFadeOut( 2.0f );
            while(postEffectFade.Fading) {
                yield return 0;
            }
        }

        ChangeState( State.ResetLevel );
        // Every new round starts at level index 0 with the raised difficulty.
        LevelManager.instance.LoadLevelIndex( 0 );
    }

    /// <summary>
    /// Draws a tab as a plain label when selected and as a button otherwise; clicking the button
    /// switches selectedTab, which OnGUI_Menu reads on the next pass.
    /// </summary>
    void ShowTabButton( string name, int index ) {
        if( selectedTab == index ) {
            GUILayout.Label( name, "tabbutton_selected" );
            return;
        }
        if( GUILayout.Button( name, "tabbutton" ) ) {
            selectedTab = index;
        }
    }

    int selectedTab;
    /// <summary>
    /// The menu takes precedence over the access screen, which takes precedence over the cutscene
    /// hint, so Replay a Mission can cover the access screen.
    /// </summary>
    void OnGUI() {
        if( guiSkin ) GUI.skin = guiSkin;

        if( state == State.Running && showFps ) {
            // FPS label in a 30x20 box at the top right, shown only while Running and when enabled
            // in the settings.
            Rect rect = new Rect( Screen.width - 30, 5, 30, 20 );
            GUI.Label( rect, lastFps.ToString() );
        }

        if( showSettingsMenu ) {
            OnGUI_Menu();
        }
        else if( state == State.AccessRestricted ) {
            OnGUI_AccessRestricted();
        }
        else if( state == State.Intro || state == State.Outro ) {
            if(showSkipMessage) {
                Color skipMsgCol = new Color(0.0f, 1.0f, 0.7f, 0.78f);
                GUI.color = skipMsgCol;
                string msg = "Double-click SPACE to skip";
                if(IsPlayingTheEnd()) {
                    msg = "Press TAB or P for Menu";
                }
                Vector2 msgSize = new Vector2(200.0f, 20.0f);
                // Centres a 200x20 hint 30 pixels above the bottom edge.
                Rect msgRect = new Rect(Screen.width * 0.5f - msgSize.x*0.5f, Screen.height - 30.0f, msgSize.x, msgSize.y);
                GUI.Label(msgRect, msg, "helpertext");
            }
        }
    }

    /// <summary>
    /// Draws the small screen presenting the user access restriction (registered/paying access only).
    /// </summary>
    void OnGUI_AccessRestricted() {
        // Draws nothing until ShowAccessRestriction has chosen a texture.
        if(texAccess) {
            Vector2 rectSize = new Vector2(texAccess.width, texAccess.height);
            Rect rect = new Rect(Screen.width * 0.5f - rectSize.x*0.5f, Screen.height * 0.5f - rectSize.y*0.5f, rectSize.x, rectSize.y);
            // Scales down only when the texture exceeds the screen, using the smaller ratio to
            // keep its aspect. A 1000x500 texture on an 800x600 screen gives ratios 0.8 and 1.2,
            // so it becomes 800x400 at x 0, y 100.
            if( (Screen.width < rectSize.x) || (Screen.height < rectSize.y) ) {
                float texScaleWidth = (float)Screen.width / (float)texAccess.width;
                float texScaleHeight = (float)Screen.height / (float)texAccess.height;
                if(texScaleWidth < texScaleHeight) {
                    rect.width = texAccess.width * texScaleWidth;
                    rect.height = texAccess.height * texScaleWidth;
                    rect.x = 0;
                    rect.y = Screen.height * 0.5f - rect.height * 0.5f;
                }
                else {
                    rect.width = texAccess.width * texScaleHeight;
                    rect.height = texAccess.height * texScaleHeight;
                    rect.x = Screen.width * 0.5f - rect.width * 0.5f;
                    rect.y = 0;
                }
            }

            GUI.DrawTexture(rect, texAccess);

            Vector2 btnSize = new Vector2(200.0f, 40.0f);
            // Two 200-pixel buttons with 10-pixel gaps around a 40-pixel OR label give a 460x40
            // group, centred 10 pixels above the bottom edge.
            Vector2 groupSize = new Vector2(btnSize.x*2.0f + 20.0f + 40.0f, btnSize.y);
            Rect btnGroup = new Rect(Screen.width * 0.5f - groupSize.x*0.5f, Screen.height - groupSize.y - 10.0f, groupSize.x, groupSize.y);
            // if texture takes very little space, glue buttons to it
            if(Screen.height > texAccess.height + groupSize.y) {
                // When texture and buttons fit vertically, the buttons sit right under the image:
                // a 500-high texture on a 720-high screen is drawn from y 110 to 610, so the group
                // moves to 610.
                btnGroup.y = rect.yMax;
            }

            GUI.BeginGroup(btnGroup);
            {
                Rect btnRect = new Rect(0.0f, 0, btnSize.x, btnSize.y);
                // Checked on every GUI pass, so Continue replaces the login button as soon as
                // UserManager reports the access.
                if( UserManager.instance.CheckUserAccess( requiredAccess ) ) {
                    string label = "Continue";
                    bool reactivateFullscreen = accessWasFullscreen && Screen.fullScreen == false;
                    if(GUI.Button(btnRect, label)) {
                        if(reactivateFullscreen) {
                            Screen.SetResolution( accessResolution.width, accessResolution.height, true );
                        }
                        StopAccessSound();
                        // Running must be set before the menu closes, because
                        // ToggleSettingsMenu(false) keeps the game paused while the state is still
                        // AccessRestricted.
                        ChangeState( State.Running );
                        ToggleSettingsMenu( false ); // remove overlay
                    }
                }
                else {
                    string label = "Register/Login";
                    if( requiredAccess == UserManager.EUserType.Paying )
                        label = "Go to the Shop";
                    // The label warns that the click leaves fullscreen.
                    if(Screen.fullScreen) {
                        label += "\n(exits fullscreen)";
                    }
                    if(GUI.Button(btnRect, label)) {
                        if( Screen.fullScreen ) {
                            // Saved only when fullscreen, so Continue restores fullscreen only
                            // after this click left it.
                            accessWasFullscreen = Screen.fullScreen;
                            accessResolution = Screen.currentResolution;
                            Screen.SetResolution(defaultResolution.width, defaultResolution.height, false);
                        }
                        // The page function gets tab 1 for paying access and tab 0 for
                        // registration.
                        int tab = (requiredAccess == UserManager.EUserType.Paying) ? 1 : 0;
                        Application.ExternalCall( "OpenNewWindow", tab );
                    }
                }

                Rect orRect = new Rect( btnRect.xMax + 10.0f, btnRect.y, 40.0f, btnSize.y );
                GUI.Label(orRect, "OR", "helpertext");

                btnRect.x = orRect.xMax + 10.0f;
                // Opens the menu on the Missions tab over the access screen; playing a mission
                // then leaves AccessRestricted through ResetLevel.
                if(GUI.Button(btnRect, "Replay a Mission")) {
                    selectedTab = 0;
                    ToggleSettingsMenu( true );
                }
            }
            GUI.EndGroup();
        }
    }

    void OnGUI_Menu() {
        GUI.color = UserManager.instance.hudColor;
        // Margin of 5 to 30 pixels: a 600-high screen gives 100, clamped to 30, so the menu is 540
        // high; a 480-high screen gives -20, clamped to 5, for a height of 470.
        int heightAdjust = Mathf.Clamp(Screen.height - 500, 5, 30);

        Vector2 menuSize = new Vector2( 400, Screen.height - heightAdjust * 2);
        Rect menuRect = new Rect( Screen.width * 0.5f - menuSize.x * 0.5f, Screen.height * 0.5f - menuSize.y * 0.5f, menuSize.x, menuSize.y);
        GUILayout.BeginArea( menuRect );
        {
            GUILayout.BeginHorizontal();
            {
                ShowTabButton("Missions", 0);
                ShowTabButton("Settings", 1);
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginVertical( "tabbox" );
            if( selectedTab == 0 )
                OnGUI_MissionSelector();
            else if( selectedTab == 1 )
                OnGUI_Settings();
            GUILayout.FlexibleSpace();
            GUI.color = UserManager.instance.hudColor;
            if(GUILayout.Button("Continue", GUILayout.Height(23))) {
                ToggleSettingsMenu( false );
            }
            GUILayout.EndVertical();

        }
        GUILayout.EndArea();
    }

    private Vector2 scrollPos;

    /// <summary>
    /// Lists every checkpoint level once per difficulty from Easy to Hard. Each group is styled by
    /// a key such as missionbox_Easy and headed Training Day 1 to 3.
    /// </summary>
    void OnGUI_MissionSelector() {
        scrollPos = GUILayout.BeginScrollView( scrollPos );
        GUILayout.BeginVertical();
        Difficulty diff = Difficulty.Easy;
        // Three passes, one per Difficulty value; diff++ steps the enum at the end of each pass.
        for( int i = 0; i < 3; ++i ) {
            string missionBoxKey = "missionbox_" + diff.ToString();

            GUI.color = Color.white;
            GUILayout.BeginVertical( missionBoxKey );
                GUILayout.Label( "Training Day " + ((int)diff + 1), "mission_headline" );
            GUILayout.EndVertical();

            for( int l = 0; l < LevelManager.instance.levelSequence.Length; ++l ) {

                LevelDefinition ldef = LevelManager.instance.levelSequence[l];
                // Only levels flagged isCheckpoint are offered.
                if(ldef.isCheckpoint) {
                    GUILayout.BeginHorizontal( missionBoxKey );
                    if( ldef.thumbnail ) {
                        GUILayout.Label( (Texture)ldef.thumbnail, "mission_thumbnail" );
                    }

                    GUILayout.BeginVertical();
                    GUILayout.BeginVertical( "missionbox" );
                    GUILayout.Label( LevelManager.instance.GetPrettyName( l, diff ), "mission_title" );
                    GUILayout.Label( ldef.description, "mission_desc" );
                    GUILayout.EndVertical();

                    if( LevelManager.instance.IsLevelUnlocked( l, diff ) ) {
                        // Playing closes the menu, takes the chosen difficulty and reloads through
                        // ResetLevel, which also ends an access restriction.
                        if( GUILayout.Button( "Play", "mission_button" ) ) {
                            ToggleSettingsMenu( false );
                            difficulty = diff;
                            ChangeState( State.ResetLevel );
                            LevelManager.instance.LoadLevel( ldef );
                        }
                    }
                    else {
                        GUILayout.Label( "Locked", "mission_button_disabled" );
                    }
                    GUILayout.EndVertical();
                    GUILayout.EndHorizontal();
                }
            }
            diff++;
        }
        GUILayout.EndVertical();
        GUILayout.EndScrollView();
    }

    void OnGUI_Settings() {
        Color regular = GUI.color;
        GUI.color = Color.white;
        GUILayout.Label("Video", "settingstab");
        GUI.color = regular;
        GUILayout.BeginVertical( "settingsbox" );

            // fullscreen mode
            GUILayout.Label( "Goto Fullscreen:" );
            GUILayout.BeginHorizontal();
            Resolution[] resolutions = Screen.resolutions;
            if( resolutions.Length > 0 ) {
                if(GUILayout.Button("<")) {
                    // The arrows move only a preview index; the resolution changes when Apply is
                    // pressed, and closing the menu resets the index to the current resolution.
                    if( idxScreenRes - 1 >= 0 ) {
                        idxScreenRes--;
                    }
                }
                if(GUILayout.Button(">")) {
                    if( idxScreenRes + 1 < resolutions.Length) {
                        idxScreenRes++;
                    }
                }
                // Keeps the index inside the list, which may have shrunk since it was chosen.
                idxScreenRes = Mathf.Clamp( idxScreenRes, 0, resolutions.Length - 1 );
                Resolution res = resolutions[idxScreenRes];
                string resolution = res.width + " x " + res.height;
                // A refresh rate of 0 is left off the label.
                if(res.refreshRate != 0)
                    resolution += " @ " + res.refreshRate + "hz";
                GUILayout.Label( resolution );
                if(GUILayout.Button( "Apply" )) {
                    // Apply always switches to fullscreen at the chosen size.
                    Screen.SetResolution( res.width, res.height, true );
                }
            }
            GUILayout.EndHorizontal();

            if( Screen.fullScreen ) {
                if(GUILayout.Button( "Exit Fullscreen" )) {
                    Screen.SetResolution(defaultResolution.width, defaultResolution.height, false);
                }
            }

            // quality adjustments
            GUILayout.Label( "Quality Settings:" );
            GUILayout.BeginHorizontal();
            if( qualityLevels.Length > 0 ) {
                // Position of the active level in qualityLevels; an arrow click applies the
                // neighbouring level right away and updates the shader LOD cap.
                int currentIndex = 0;
                foreach( QualityLevel level in qualityLevels ) {
                    if( level == QualitySettings.currentLevel ) {
                        break;
                    }
                    currentIndex++;
                }

                int index = currentIndex;

                if(GUILayout.Button("<")) {
                    if( index - 1 >= 0 ) {
                        index--;
                    }
                }

                if(GUILayout.Button(">")) {
                    if( index + 1 < qualityLevels.Length ) {
                        index++;
                    }
                }

                if( currentIndex != index ) {
                    QualitySettings.currentLevel = qualityLevels[index];
                    RefreshShaderLOD();
                }

                GUILayout.Label( QualitySettings.currentLevel.ToString() );
            }
            GUILayout.EndHorizontal();
            // show FPS
            GUILayout.BeginHorizontal();
            showFps = GUILayout.Toggle( showFps, "Show frames per second (FPS)" );
            GUILayout.EndHorizontal();

        GUILayout.EndVertical();

        GUI.color = Color.white;
        GUILayout.Label("Audio", "settingstab");
        GUI.color = regular;
        GUILayout.BeginVertical( "settingsbox" );

            // sliders
            GUILayout.BeginHorizontal();
                GUILayout.Label("Master Volume:", GUILayout.Width(120));
                // Writes back only on change, so the stored volume is not set on every GUI event.
                float slider = UserManager.instance.AudioVolume;
                slider = GUILayout.HorizontalSlider( slider, 0.0f, 1.0f );
                if( slider != UserManager.instance.AudioVolume ) {
                    UserManager.instance.AudioVolume = slider;
                }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
                GUILayout.Label("Music Volume:", GUILayout.Width(120));
                float slider2 = UserManager.instance.MusicVolume;
                slider2 = GUILayout.HorizontalSlider( slider2, 0.0f, 1.0f );
                if( slider2 != UserManager.instance.MusicVolume ) {
                    UserManager.instance.MusicVolume = slider2;
                }
            GUILayout.EndHorizontal();

            // mute
            bool mute = UserManager.instance.AudioMuted;
            mute = GUILayout.Toggle(mute, "Toggle Mute (key \"m\")");
            // ToggleAudio flips the stored mute state when the checkbox differs from it.
            if( mute != UserManager.instance.AudioMuted ) {
                UserManager.instance.ToggleAudio();
            }

        GUILayout.EndVertical();

        GUI.color = Color.white;
        GUILayout.Label("Input", "settingstab");
        GUI.color = regular;
        GUILayout.BeginVertical( "settingsbox" );
			
			// sensitivity
			GUILayout.BeginHorizontal();
            GUILayout.Label( "Mouse Sensitivity:" );
            // Each axis ranges from 1 to 10.
            Vector2 oldMouseSens = UserManager.instance.MouseSensitivity;
			GUILayout.BeginVertical();

            Vector2 mouseSens = oldMouseSens;
            mouseSens.x = GUILayout.HorizontalSlider( mouseSens.x, 1.0f, 10.0f );
            mouseSens.y = GUILayout.HorizontalSlider( mouseSens.y, 1.0f, 10.0f );
            GUILayout.BeginHorizontal();
            lockMouseSensXY = GUILayout.Toggle( lockMouseSensXY, "Lock Axis" );
            // With Lock Axis on, the axis just moved drives the other: dragging x from 3 to 5 also
            // sets y to 5, and if both changed in one event, x wins.
            if( lockMouseSensXY ) {
                if(mouseSens.x != oldMouseSens.x) {
                    mouseSens.y = mouseSens.x;
                }
                else if( mouseSens.y != oldMouseSens.y ) {
                    mouseSens.x = mouseSens.y;
                }
            }
            // Written back on every GUI event, even when unchanged.
            UserManager.instance.MouseSensitivity = mouseSens;

            bool invertMouse = UserManager.instance.InvertMouse;
            UserManager.instance.InvertMouse = GUILayout.Toggle( invertMouse, "Invert Mouse (Y-axis)" );
            GUILayout.EndHorizontal();

			GUILayout.EndVertical();
			GUILayout.EndHorizontal();

			// smoothing
			GUILayout.BeginHorizontal();
			GUILayout.BeginVertical();

			GUILayout.Label( "Mouse Smoothing:" );
			GUILayout.BeginHorizontal();

			smoothSlider = GUILayout.HorizontalSlider( smoothSlider, 0.0f, 10.0f, GUILayout.ExpandWidth( true ) );
			// The stored smoothing is the floor of the slider: 3.7 stores 3, and anything below 1
			// stores 0, which is shown as off.
			int smoothing = (int)Mathf.Floor( smoothSlider );
			int oldSmoothing = UserManager.instance.MouseSmoothing;
			if( smoothing != oldSmoothing ) {
				UserManager.instance.MouseSmoothing = smoothing;
				oldSmoothing = smoothing;
			}
			string smoothingValue = oldSmoothing.ToString();
			if( oldSmoothing == 0 ) {
				smoothingValue = "off";
			}
			GUILayout.Label( smoothingValue, GUILayout.Width(40) );
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();

			GUILayout.EndHorizontal();
		GUILayout.EndVertical();
    }

    /// <summary>
    /// Does nothing if the user already has the access. Otherwise it picks the screen texture,
    /// starts polling and enters AccessRestricted, which pauses and shows the GUI.
    /// </summary>
    public void ShowAccessRestriction(UserManager.EUserType accessType) {
        if(UserManager.instance.CheckUserAccess( accessType ) == false) {
            requiredAccess = accessType;
			if( accessType == UserManager.EUserType.Paying ) {
                texAccess = texPayingAccess;
            }
            else {
                texAccess = texRegisteredAccess;
            }
            // Started by name so StopPollUserInfo can stop it with StopCoroutine using the same
            // name.
            StartCoroutine("PollUserInfo");
            ChangeState( State.AccessRestricted );
        }
    }

    /// <summary>
    /// Lock Axis checkbox state for mouse sensitivity; starts locked.
    /// </summary>
    bool lockMouseSensXY = true;
    /// <summary>
    /// Runs each frame while time is paused, so it measures with real time. After 0.5 seconds it
    /// spawns the access sound, and it ends by stopping UserManager's polling as soon as the
    /// required access is granted.
    /// </summary>
    IEnumerator PollUserInfo() {
        UserManager.instance.StartPollUserInfo();
        // delay sound somewhat
        float soundDelay = Time.realtimeSinceStartup + 0.5f;
        while(true) {
            // A sound already set in sndAccess keeps another one from spawning.
            if(sndAccess == null && Time.realtimeSinceStartup >= soundDelay) {
                AudioEvent prefab = (requiredAccess != UserManager.EUserType.Paying) ? registeredAccessPrefab : payingAccessPrefab;
                if(prefab != null) {
                    var goSnd = Instantiate(prefab.gameObject) as GameObject;
                    sndAccess = goSnd.GetComponent<AudioEvent>();
                }
            }

            if(UserManager.instance.CheckUserAccess( requiredAccess )) {
                InternalStopPollUserInfo();
                break;
            }

            yield return 0;
        }
    }

    void StopAccessSound() {
        if(sndAccess) {
            sndAccess.Stop();
        }
    }

    void InternalStopPollUserInfo() {
        UserManager.instance.StopPollUserInfo();
    }
    /// <summary>
    /// Used when leaving the access screen through a level load: stops this coroutine,
    /// UserManager's polling and the access sound.
    /// </summary>
    void StopPollUserInfo() {
        // stop gui polling
        StopCoroutine("PollUserInfo");
        InternalStopPollUserInfo();
        // stop access sound
        StopAccessSound();
    }
}
