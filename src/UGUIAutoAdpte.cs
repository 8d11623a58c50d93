/*
 * At startup, points the CanvasScaler at width or height by comparing the screen with a 1334x750
 * reference.
 */
using UnityEngine;

using UnityEngine.UI;

public class UGUIAutoAdpte : MonoBehaviour{
	
	public int baseWidth = 1334;
	public int baseHeight = 750;
	public CanvasScaler canvas;
	
	int width;
	int height;
	
	
	void Awake(){
		
		width = Screen.width;
		height = Screen.height;
		
		float scaleX = (float)baseWidth/width;
		float scaleY = (float)baseHeight/height;
		
		if(canvas != null){
			// For 2000x750, scaleX is about 0.67 and scaleY is 1, so height is matched.
			if(scaleX<scaleY ){
				canvas.matchWidthOrHeight = 1;
			}else{
				canvas.matchWidthOrHeight = 0;
			}
		}
	}
}
