using UnityEngine;
using UnityEngine.UI;

public class UnitListScroller : MonoBehaviour {

    [SerializeField]
    private RectTransform listPanel;

    [SerializeField]
    private UnitListItem unitListItem;

    // Use this for initialization
    void Start () {
        addTestItems();   
	}
	
    //The sender is the listItem that was clicked
    public void buttonClicked(UnitListItem uli) {
        // Logs the GameObject name, which addItem sets to the unit name.
        Debug.Log("Button Clicked "+uli.name);
    }

    //You can get the panel to handle the event as well
    public void panelClicked() {
        Debug.Log("Panel Clicked");
    }

    //This adds a single, properly set up item to the list, you give it everything it needs
    public void addItem(string unitName, int id) {

        //Instantiate the new object as a UnitListItem type
        UnitListItem uli = Instantiate(unitListItem);

        //Set its parent and stuff
        uli.transform.SetParent(listPanel, false);
        // Named after the unit so that buttonClicked can log which item was clicked.
        uli.name = unitName;

        //This is where we configure the list item to do what the list item does
        uli.setup(unitName, id);
    }
    
    // Adds some example items to test the list
    public void addTestItems() {
        // Adds 22 items, "unit 0" to "unit 21", whose ids match their numbers.
        for(int i = 0; i < 22; i++) {
            addItem("unit " + i, i);
        }
    }
}
