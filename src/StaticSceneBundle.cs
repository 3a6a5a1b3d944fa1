/*
 * Describes downloadable scene bundles, with one shared entry for the main game holding its url,
 * name, scene names, download and load state.
 */
using UnityEngine;

public class StaticSceneBundle
{
	public static SceneBundle mainScene = new SceneBundle("MainGame.unity3d", "maingame");

	public class SceneBundle
	{
		public string url;
		public string name;
		
		public string[] sceneNames;
		
		public AssetBundle assetBundle;
		public WWW download;
		
		private bool _loading;
		
		public bool finishedLoading;
		
			public SceneBundle(string _url, string _name)
			{
				url = _url.ToLower();
				name = _name;
			}
			
			public bool loading
			{
				get
				{
					// In the editor the state comes from Unity's level loading, so set values are
					// only read in builds.
					if(Application.isEditor)
						return Application.isLoadingLevel;
					
					return _loading;
				}
				
				set
				{
					_loading = value;
				}
			}
	}
}
