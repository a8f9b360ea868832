using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WipeEffect : MonoBehaviour {

    public float duration;
    public float endPos;
    public float loopTime;

    Vector3 origPos;
    float timePassed;

    // Use this for initialization
    void Start () {
        origPos = transform.localPosition;
        transform.DOLocalMoveX(endPos, duration);
    }
	
	// Update is called once per frame
	void Update () {
        timePassed += Time.deltaTime;

        // Resetting to -duration delays later restarts: with loopTime 2 and duration 1, restarts
        // come every 3 seconds after the first.
        if (timePassed >= loopTime) {
            //Loop it around here
            timePassed = 0 - duration;
            transform.localPosition = origPos;
            transform.DOLocalMoveX(endPos, duration);
        }
	}

}
