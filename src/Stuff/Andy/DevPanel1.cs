/*
 * Parses the typed unit ID as an integer and only logs it; non-numeric or empty text throws.
 */
using UnityEngine;
using UnityEngine.UI;


public class DevPanel1 : MonoBehaviour 
{
	public InputField unitIDInput;
	public Button addUnitBtn;
	
	public void addUnitBtnPressed()
	{
		int unitID = System.Convert.ToInt32(unitIDInput.text);
		
		Debug.Log("attempting to add unit " + unitID);
	}
}
