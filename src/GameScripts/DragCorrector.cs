/*
 * Sets the EventSystem drag threshold on this object from the screen's DPI, so a drag needs a
 * similar physical distance on any display.
 */
using UnityEngine;

public class DragCorrector : MonoBehaviour {
    public int dragTH;
    public int baseTH = 6;
    public int basePPI = 210;
    
	void Start () 
	{
	    // Integer math truncates: at 420 DPI the threshold is 6 * 420 / 210 = 12 pixels.
	    dragTH = baseTH * (int)Screen.dpi / basePPI;

        UnityEngine.EventSystems.EventSystem eventSystem = GetComponent<UnityEngine.EventSystems.EventSystem>();
        
        
        if (eventSystem)
        {
            eventSystem.pixelDragThreshold = dragTH;           
        }
    }

}
