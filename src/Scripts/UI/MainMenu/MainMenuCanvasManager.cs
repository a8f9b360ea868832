/*
 * Menu button handlers that log each press and raise findMatchEvent or quitEvent; when an event
 * has no subscribers, the press is only logged.
 */
using UnityEngine;
public class MainMenuCanvasManager : UnityEngine.MonoBehaviour {

    public delegate void FindMatchEvent();
    public delegate void QuitEvent();

    public event FindMatchEvent findMatchEvent;
    public event QuitEvent quitEvent;

    public void findMatchPressed() {
        Debug.Log( "find match pressed", null );
        if ( findMatchEvent != null ) findMatchEvent();
    }

    public void quitPressed() {
        Debug.Log( "quit pressed", null );
        if ( quitEvent != null ) quitEvent();
    }
}
