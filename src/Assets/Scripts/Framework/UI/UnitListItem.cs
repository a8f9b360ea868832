using UnityEngine;
using UnityEngine.UI;
using System;

public class UnitListItem : MonoBehaviour {

    [SerializeField]
    private Text unitName;

    [SerializeField]
    private Button btn;

    private int id;

    //Reference to the parent
    private UnitListScroller uls;

	// Use this for initialization
	void Start () {
        //This is how you get the reference to the parent
        uls = GetComponentInParent<UnitListScroller>();	
	}

    /// <summary>
    /// Relies on the parent scroller found in Start.
    /// </summary>
    public void clicked() {
        uls.buttonClicked(this);
    }

    /// <summary>
    /// The id is only stored here and read back through getID.
    /// </summary>
    public void setup(String unitName, int id) {
        this.unitName.text = unitName;
        this.id = id;
    }

    public int getID() {
        return id;
    }

}
