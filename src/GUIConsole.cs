/*
 * Stores entries in a fixed ring of 30 strings shared by all instances and, while display is on,
 * draws them oldest first as stacked labels.
 */
using UnityEngine;

public class GUIConsole : MonoBehaviour {
	
	const int size = 30;
	static string[] entries = new string[size];
	static GUIConsole s_Instance = null;
	
	public GUISkin guiSkin;
	public Color HUDColor;
	
	int first_index = 0;
	int next_index = 0;

	public bool display = false;
	public float top = 10;
	public float left = 10;
	
	public float linewidth = 200f;
	public float lineheight = 10f;
	public float padding = 2f;
	
	public static GUIConsole instance {
		get {
			if(s_Instance ==  null) {
				s_Instance = FindObjectOfType(typeof(GUIConsole)) as GUIConsole; 
			}
			
			return s_Instance;	
		}
	}
	public void addEntry (string entry) {
		entries[next_index++] = entry;
		if(next_index >= size) {
			next_index = 0;
		}
		
		// When the write index catches up with the oldest entry, the oldest is dropped; equal
		// indices mean empty, so at most 29 entries show.
		if(first_index == next_index) {
			first_index++;
			if(first_index >= size) {
				first_index = 0;	
			}	
		}
		
	}
	
	// Use this for initialization
	void Start () {
		addEntry ("Initiating training program ...");
	}
	
	
	void Update () {
	}

		
	void OnGUI()
	{
		if(display)
		{
			if(guiSkin) {
				GUI.skin = guiSkin;
			}
						
			float y = top;
			
			int index = first_index;
			while(index != next_index)
			{
				Rect r = new Rect (left, y, linewidth, lineheight);
				GUI.Label(r, "> "+entries[index], "GUIConsole");
	
				// Each line moves down by its height plus padding; with defaults, lines start at y
				// 10, 22, 34.
				y += lineheight + padding;
				
				++index;
				if(index >= size)
				{
					index = 0;	
				}
			}	
		}
	}
}
