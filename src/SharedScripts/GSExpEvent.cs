using System;

/* Simple Schema:
 * id=expEventID
 * title
 */

[Serializable]
public class GSExpEvent : GSStaticData<GSExpEvent>
{
	/// <summary>
	/// The record's id holds the exp event ID, as in the schema above.
	/// </summary>
	public string title;

    public GSExpEvent()
    {

    }
}
