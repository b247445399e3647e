/*
 * Shows a smoothed frame time and frame rate in the top-left corner.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
	private float deltaTime = 0.0f;
	
	void Update()
	{ deltaTime += (Time.deltaTime - deltaTime) * 0.1f; }
	
	void OnGUI () {
    	int w = Screen.width, h = Screen.height;
 
    	GUIStyle style = new GUIStyle();
 
    	Rect rect = new Rect(0, 0, w, h * 2 / 100);
    	style.alignment = TextAnchor.UpperLeft;
    	// Sizes scale with screen height using integer division; at 1080 px the font is 30 and the
    	// label area is 21 px tall.
    	style.fontSize = h * 2 / 70;
    	style.normal.textColor = new Color (1.0f, 1.0f, 1.0f, 1.0f);
    	float ms = deltaTime * 1000.0f;
    	float fps = 1.0f / deltaTime;
    	string text = string.Format("  {0:0.0} ms ({1:0.} fps)", ms, fps);
    	GUI.Label(rect, text, style);
	}
}
