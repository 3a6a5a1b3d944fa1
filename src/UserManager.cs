/*
 * Keeps player settings and, in the web player, talks to a server about a session. Awake keeps the
 * object across scene loads and reads session details from the page address. It then sends system
 * info, requests the user type and saved checkpoints, and loads mouse and audio settings through
 * properties that write back to PlayerPrefs on every set. All server traffic goes through Request,
 * which XOR-encodes the request into a form field and runs Handle to pass the reply to a callback.
 */
using UnityEngine;
using System.Collections;

public class UserManager : MonoBehaviour {

	public Texture2D texCursor;
	
	private bool mouseInvert;
	private Vector2 mouseSensitivity;
	private int mouseSmoothing;
	
	private bool audioMuted;
	private float audioVolume = 1.0f;
	private float musicVolume = 0.5f;
	
	public Color hudColor = Color.red;
	
	// User stuff
	public enum EUserType {
		Anonymous 		= 0,
		Registered 		= 1,
		Paying 			= 2
	}
	
	/// <summary>
	/// The user type is kept as an encrypted int and cast to and from the enum by the private
	/// property.
	/// </summary>
	protected ProtectedVaribles.Encrypted<int> _userType = (int)0;
	
	public EUserType UserType {
		get {
			return userType;
		}
	}
	
	private EUserType userType {
		get {
			return (EUserType)(int)_userType;
		}
		set {
			_userType = (int)value;
		}
	}
	
	protected ProtectedVaribles.Encrypted<bool> userInitialized = false;

	public bool UserInitialized {
		get {
			return userInitialized;
		}
	}
	
	// Saved stuff
	private Resolution defaultResolution;
	
	// Session stuff
	private bool bReportBack = false;
	private string sessionID = "";
	private bool waitingForUserInfo = false;

	// Performance data
	private float frameTime = 0.0f;
	private int frameCounter = 0;
	
	// Private variables
	private string sBaseUrl = "";
	
	/// <summary>
	/// Repeating XOR key shared by encode and decode. Character i uses key entry i modulo the key
	/// length.
	/// </summary>
	private ProtectedVaribles.Encrypted<char>[] sSecretKey = {	(ProtectedVaribles.Encrypted<char>)'c',
																(ProtectedVaribles.Encrypted<char>)'h',
																(ProtectedVaribles.Encrypted<char>)'a',
																(ProtectedVaribles.Encrypted<char>)'n',
																(ProtectedVaribles.Encrypted<char>)'g',
																(ProtectedVaribles.Encrypted<char>)'e',
																(ProtectedVaribles.Encrypted<char>)'_',
																(ProtectedVaribles.Encrypted<char>)'m',
																(ProtectedVaribles.Encrypted<char>)'e'};
	
	private static UserManager s_Instance = null;
	public static UserManager instance { 
		get {
			if (s_Instance == null) {
				// Looks the instance up lazily on first access and returns null if the scene has
				// none.
				s_Instance = FindObjectOfType(typeof(UserManager)) as UserManager;
				if (s_Instance == null)
					Debug.Log("Could not locate an UserManager object. You have to have exactly one UserManager in the scene.");
			}
			
			return s_Instance;
		}
	}
	
	void Awake () {
		
		DontDestroyOnLoad(this);
		defaultResolution = Screen.currentResolution;
		
	    if (texCursor)
	    {
		    Screen.showCursor = false;
		}
		
		// For an address like page?a&b, the second split yields a and b: b becomes the session ID,
		// and a is used as the host for the base URL.
		if (Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer) {
			string[] res = Application.absoluteURL.Split('?');
			if (res.Length > 1) {
				res = res[1].Split('&');
				if (res.Length > 1) {
					sessionID = res[1];
					sBaseUrl = "http://" + res[0] + "/game/running-man/userdata/";
					// Must be set before the calls below, because Request sends nothing while
					// bReportBack is false.
					bReportBack = true;
					
					GetUserInfo();

					string str = "systeminfo,"
						+ SystemInfo.graphicsDeviceName + ","
						+ SystemInfo.graphicsMemorySize + ","
						+ SystemInfo.operatingSystem + ","
						+ SystemInfo.processorCount + ","
						+ SystemInfo.processorType + ","
						+ SystemInfo.systemMemorySize;

					GameStat(str);

					UserInitialize();
				}
			}
		}

		// Mouse settings
		InvertMouse = (PlayerPrefs.GetInt("MouseInvert", 0) == 0) ? false : true;
		Vector2 vMouseSensitity = new Vector2(PlayerPrefs.GetFloat("MouseSensitivityX", 2.0f), PlayerPrefs.GetFloat("MouseSensitivityY", 2.0f));
		MouseSensitivity = vMouseSensitity;
		MouseSmoothing = PlayerPrefs.GetInt("MouseSmoothing", 0);
		
		// Audio settings
		AudioMuted = (PlayerPrefs.GetInt("AudioMuted", 0) == 0) ? false : true;
		AudioVolume = PlayerPrefs.GetFloat("AudioVolume", 1.0f);
		MusicVolume = PlayerPrefs.GetFloat("MusicVolume", 0.4f);
    }
    
	
	void Update () {
		
		if (Input.GetKeyDown("m")) {
			instance.ToggleAudio();
		}

		if (Input.GetKey("left alt") && Input.GetKeyDown("return")) {
			ToggleFullscreen();
		}
		
		// Frames are timed only while input is allowed. After 3000 frames it reports the average
		// rate, e.g. 3000 frames over 50 s sends 60.
		if (GameManager.instance != null && GameManager.instance.IsInputAllowed() && frameCounter < 3000) {
			
			frameTime += Time.deltaTime;
			
			frameCounter++;
			
			if (frameCounter >= 3000) {
				instance.GameStat("fps," + (frameCounter / frameTime));
				frameTime = 0.0f;
				frameCounter = 0;
			}
		}
	}
	
	void OnGUI() {
		GUI.color = hudColor;
			
		if (texCursor && Screen.lockCursor == false)
		{
			if(GameManager.instance==null || GameManager.instance.ShowingGUI==true) {
				// GUI coordinates start at the top left and mouse coordinates at the bottom left,
				// hence Screen.height minus y.
				Rect mouseRect = new Rect(Input.mousePosition.x, Screen.height - Input.mousePosition.y,
						texCursor.width, texCursor.height);
	
				GUI.Window(0, mouseRect, OnGUI_DrawCursorWindow, "", "label"); 
				GUI.BringWindowToFront(0);
			}
		}
	}
	
	void OnGUI_DrawCursorWindow(int windowID) {
		
		Rect drawCursorRect = new Rect(0, 0, texCursor.width, texCursor.height);
		

		GUI.DrawTexture(drawCursorRect, texCursor);
	}


	// Audio settings properties
	public void ToggleAudio() {
		AudioMuted = !AudioMuted;
	}

	/// <summary>
	/// Silences the listener without touching audioMuted, so UnmuteAudio can restore the saved
	/// state.
	/// </summary>
	public void MuteAudio() {
		AudioListener.volume = 0.0f;
	}

	public void UnmuteAudio() {
		AudioListener.volume = audioMuted ? 0.0f : audioVolume;
	}
	
	public void ToggleFullscreen() {
		if (Screen.fullScreen) {
			// Leaving fullscreen returns to the resolution recorded in Awake. Entering fullscreen
			// uses the current desktop resolution.
			Screen.SetResolution(defaultResolution.width, defaultResolution.height, false);
		}
		else {
			Resolution currentResolution = Screen.currentResolution;
			Screen.SetResolution(currentResolution.width, Screen.currentResolution.height, true);
		}
	}

	public bool InvertMouse {
		get {
			return mouseInvert;
		}
		set {
			PlayerPrefs.SetInt("MouseInvert", value == false ? 0 : 1);
			mouseInvert = value;
		}
	}
	
	
	public Vector2 MouseSensitivity {
		get {
			return mouseSensitivity;
		}
		set {
			PlayerPrefs.SetFloat("MouseSensitivityX", value.x);
			PlayerPrefs.SetFloat("MouseSensitivityY", value.y);
			mouseSensitivity = value;
		}
	}

	public int MouseSmoothing {
		get {
			return mouseSmoothing;
		}
		set {
			int clampedValue = Mathf.Clamp(value, 0, 10);
			PlayerPrefs.SetInt("MouseSmoothing", clampedValue);
			mouseSmoothing = clampedValue;
		}
	}


	public bool AudioMuted {
		get {
			return audioMuted;
		}
		set {
			PlayerPrefs.SetInt("AudioMuted", value == false ? 0 : 1);
			// Uses the stored audioVolume, so unmuting restores the last volume.
			AudioListener.volume = value ? 0.0f : audioVolume;
			audioMuted = value;
		}
	}
	
	public float AudioVolume {
		get {
			return audioVolume;
		}
		set {
			value = Mathf.Clamp(value, 0.0f, 1.0f);
			PlayerPrefs.SetFloat("AudioVolume", value);
			audioVolume = value;
			
			if (!audioMuted)
				AudioListener.volume = audioVolume;
		}
	}

	public float MusicVolume {
		get {
			return musicVolume;
		}
		set {
			value = Mathf.Clamp(value, 0.0f, 1.0f);
			PlayerPrefs.SetFloat("MusicVolume", value);
			musicVolume = value;
		}
	}
	
	
	// Session handling
	public void SendUserData() {
		string g = "UserData," ;
		
		LevelManager.Checkpoint j = LevelManager.instance.lastReachedCheckpoint;
		// Produces difficulty|level,difficulty|level, the same format UserInitializeCB parses.
		g += ((int)j.difficulty).ToString() + "|" + j.levelIndex.ToString() + "," ;
		
		LevelManager.Checkpoint l = LevelManager.instance.lastUnlockedCheckpoint;
		g += ((int)l.difficulty).ToString() + "|" + l.levelIndex.ToString();
		
		Request(g);
	}

	public void GameStat(string s) {
		Request("GameStat," + sessionID + "," + s , null);
	}

	public void Request(string req) {
		Request(req, null);
	}
	
	public void Request(WWWForm wForm, string req) {
		Request(wForm, req, null);
	}

	public void Request(string req, Callback callback) {
		WWWForm form = new WWWForm();

		Request(form, req, callback);
	}

	private string encode(string input) {
		string output = "";
		for (int i = 0; i < input.Length; ++i) {
			// XORing two chars gives an int, which is appended as decimal text. Three input
			// characters give three comma-separated numbers.
			output += (input[i] ^ (char)sSecretKey[i % sSecretKey.Length]);
			if (i < input.Length - 1) {
				output += ",";
			}
		}
		return output;
	}

	private string decode(string input) {
		if (input.Length == 0) {
			return "";
		}
		string[] inarr = input.Split(',');
		string output = "";
		for (int i = 0; i < inarr.Length; ++i) {
			// int.Parse throws a FormatException if any part is not a number.
			output += (char)(int.Parse(inarr[i]) ^ (char)sSecretKey[i % sSecretKey.Length]);
		}
		return output;
	}

	public delegate void Callback(string data);

	public void Request(WWWForm wForm, string req, Callback callback) {
		if (bReportBack) {
			// Only the req field carries data. The reply goes to Handle.
			wForm.AddField("req", encode(req));
			StartCoroutine(Handle(new WWW(sBaseUrl, wForm), callback));
		}
	}

	public IEnumerator Handle(WWW www, Callback callback) {
		yield return www;
		
		if (callback != null) {
			string data = "";
			
			// On a failed request the callback receives an empty string.
			if (www.error == null) {
				data = www.data;
			}
			
			callback(data);
		}
		
		www.Dispose();
	}

	
	public bool CheckUserAccess(EUserType accessType) {
		// Relies on the enum order Anonymous < Registered < Paying, so this means at least the
		// given level.
		return userType >= accessType;
	}
	
	public void StartPollUserInfo() {
		// Started by name so that StopCoroutine with the same name can stop it.
		StartCoroutine("PollUserInfo");
	}

	public void StopPollUserInfo() {
		StopCoroutine("PollUserInfo");
	}
	
	IEnumerator PollUserInfo() {
		while (true) {
			float startTime = Time.realtimeSinceStartup;
			GetUserInfo();
			while (waitingForUserInfo) {
				yield return 0;
			}
			// Keeps requests at least 5 real seconds apart. A reply after 2 s waits 3 s more, and
			// realtimeSinceStartup ignores timeScale.
			float extra = Mathf.Max(5.0f - (Time.realtimeSinceStartup - startTime), 0.0f);
			if (extra > 0.0f) {
				float endTime = Time.realtimeSinceStartup + extra;
				while (Time.realtimeSinceStartup < endTime) {
					yield return 0;
				}
			}
		}
	}

	private void GetUserInfo() {
		// The flag blocks overlapping requests until usertypeCB clears it.
		if (!waitingForUserInfo && bReportBack) {
			waitingForUserInfo = true;

			Request("UserInfo", usertypeCB);
		}
	}
	
	private void usertypeCB(string data) {
		data = decode(data);
		int value = int.Parse(data);

		// Server value 1 maps to Paying and 2 to Registered; any other value leaves the type
		// unchanged.
		if (value == 1) {
			userType = EUserType.Paying;
		}
		else if (value == 2) {
			userType = EUserType.Registered;
		}

		waitingForUserInfo = false;

		userInitialized = true;
	}

	private void UserInitialize() {
		Request("UserInitialize", UserInitializeCB);
	}

	private void UserInitializeCB(string data) {
		data = decode(data);
		// none means there are no saved checkpoints. A half that fails TryParse is skipped,
		// leaving that checkpoint as it was.
		if (data == "none") {
			return;
		}
		string[] results = data.Split(',');
		if (results.Length > 1) {
			string[] parameters1 = results[0].Split('|');
			
			int intResult1 = 0, intResult2 = 0;
			if (parameters1.Length > 1 && int.TryParse(parameters1[0], out intResult1) && int.TryParse(parameters1[1], out intResult2)) {
				LevelManager.instance.lastReachedCheckpoint.difficulty = (GameManager.Difficulty)intResult1;
				LevelManager.instance.lastReachedCheckpoint.levelIndex = intResult2;
			}
			
			string[] parameters2 = results[1].Split('|');

			int intResult3 = 0, intResult4 = 0;
			if (parameters2.Length > 1 && int.TryParse(parameters2[0], out intResult3) && int.TryParse(parameters2[1], out intResult4)) {
				LevelManager.instance.lastUnlockedCheckpoint.difficulty = (GameManager.Difficulty)intResult3;
				LevelManager.instance.lastUnlockedCheckpoint.levelIndex = intResult4;
			}
		}
	}
	
}
