using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Tab moves selection to the selectable found downward by navigation, and Shift+Tab upward.
/// </summary>
public class InputNavigator : MonoBehaviour 
{
	EventSystem system;

	#region Private Functions

	// Use this for initialization
	void Start () 
	{
		system = EventSystem.current;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(Input.GetKeyDown(KeyCode.Tab))
		{
			Selectable next = null;
			// With nothing selected, Tab does nothing.
			if (system.currentSelectedGameObject == null)
				return;
			
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) 
			{
				next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp();
			}
			else
			{
				next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
			}
			
			if(next != null) 
			{
				
				InputField inputfield = next.GetComponent<InputField>();
				if(inputfield != null) 
					inputfield.OnPointerClick (new PointerEventData(system));  //if it's an input field, also set the text caret
				
				// Selection is set after the click so the new field ends up selected.
				system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
			}
		}
	}

	#endregion

}
