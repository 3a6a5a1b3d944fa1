/*
 * Streams scene asset bundles. In web players, Start may authorize the shared download cache from
 * a four-word license file. Download starts a coroutine that builds a WWW request for the current
 * platform, raises StreamStarted, waits for the transfer, stores the asset bundle, then raises
 * StreamFinished and updates the bundle's loading flags. In the editor no request is made and the
 * coroutine only waits one frame.
 */
using UnityEngine;
using System.Collections;
using AdditiveSceneStreaming;

public class StreamAdditiveSceneManager : MonoBehaviour
{
    private static StreamAdditiveSceneManager s_Instance = null; // Our instance to allow this script to be called without a direct connection.
    public static StreamAdditiveSceneManager instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(StreamAdditiveSceneManager)) as StreamAdditiveSceneManager;
            }

            return s_Instance;
        }
    }

    public TextAsset licenseFile;
    /// <summary>
    /// Version passed to LoadFromCacheOrDownload; a cached bundle stored under a different version
    /// is downloaded again.
    /// </summary>
    public int version = 0;
    private bool usingCache = false;

    void OnApplicationQuit()
    {
        // Clears the static reference at quit, so a later access searches the scene again instead
        // of returning this component.
        s_Instance = null;
    }

    void Start()
    {
        if (Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer)
        {
            // The cache is used only when caching is enabled and the page URL contains
            // cloudfront.net.
            if (Caching.enabled && Application.absoluteURL.IndexOf("cloudfront.net") != -1)
            {
                string productName = "ProductNameHere";
                string domain = "http://domain.com/";
                int capacity = 52428800;
                string generatedString = "generated string from urlsigner goes here";

                if (licenseFile)
                {
                    // Expects exactly four space-separated words: product name, domain, capacity
                    // and signed string; any other count keeps the defaults above. Convert.ToInt32
                    // throws if the capacity word is not a number.
                    string[] words = licenseFile.text.Split(new char[] { ' ' });
                    if (words.Length == 4)
                    {
                        productName = words[0];
                        domain = words[1];
                        capacity = System.Convert.ToInt32(words[2]);
                        generatedString = words[3];
                    }
                }

                if (Caching.Authorize(productName, domain, capacity, generatedString))
                {
                    usingCache = true;
                }
            }
        }//end web player
    }

    public void Download(StaticSceneBundle.SceneBundle scene)
    {
        StartCoroutine(StartDownload(scene));
    }

	IEnumerator StartDownload(StaticSceneBundle.SceneBundle scene) 
    {		
		scene.loading = true;

        // In the editor nothing is downloaded, and scene.download and scene.assetBundle are left
        // as they were.
        bool usingWWW = !Application.isEditor;

        if (usingWWW)
        {
            if (scene.url.IndexOf("file://") == 0 || scene.url.IndexOf("http://") == 0)
            {
                scene.download = new WWW(scene.url);
            }
            else if (Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer)
            {
                // Resolves relative bundle URLs against the folder of the page's player file,
                // whatever the player file is called (the query string is left out).
                string pageUrl = Application.absoluteURL.Split('?')[0];
                // For a page ".../game/player.unity3d?x=1" this gives ".../game/", to which the
                // bundle's relative url is appended.
                string baseUrl = pageUrl.Substring(0, pageUrl.LastIndexOf('/') + 1);

                if (usingCache)
                {
                    scene.download = WWW.LoadFromCacheOrDownload(baseUrl + scene.url, version);
                }
                else
                {
                    scene.download = new WWW(baseUrl + scene.url);
                }

            }
            else if (Application.platform == RuntimePlatform.OSXEditor)
            {
                scene.download = new WWW("file://" + Application.dataPath + "/../" + scene.url); //only works in the bundle, so cheat and go back a directory
            }
            else
            {
                // On other platforms the url is treated as a local file path.
                scene.download = new WWW("file://" + scene.url);
            }
        }

        // Raised after the request is created but before waiting, so handlers can read
        // scene.download in web builds.
        StreamEventsSingleton.Instance.OnStreamStarted(new StreamStartedEventArgs(scene));

        if (usingWWW)
        {
            yield return scene.download;

            // On error the coroutine ends here: StreamFinished is not raised, loading stays true
            // and finishedLoading stays false.
            if (scene.download.error != null)
            {
                Debug.LogError("Error while downloading: " + scene.download.error);
                yield break;
            }

            scene.assetBundle = scene.download.assetBundle;
        }
        else
        {
            yield return new WaitForEndOfFrame();
        }

        // The event fires before the flags change, so handlers still see loading as true.
        StreamEventsSingleton.Instance.OnStreamFinished(new StreamFinishedEventArgs(scene));
        scene.loading = false;
        scene.finishedLoading = true;
	}
}
