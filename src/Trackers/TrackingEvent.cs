/*
 * Represents a named custom event whose name is stored in the attr map under "eventName" and whose
 * extra values go into the payload map.
 */
using UnityEngine;

// Used for CustomEvents 
public class TrackingEvent : TrackingEventBase
{
	public TrackingEvent ()
	{
	}

	public TrackingEvent (string _eventName)
	{
		Data.SetAction (TrackingEventType.EVENT);
		this.EventName = _eventName;
	}

	public TrackingEvent (string _eventName, params object[] _payload) : this (_eventName)
	{
		// Items alternate key, value: ("win", "lvl", 3, "mode", null) stores lvl = 3 and mode =
		// ""; null keys and a trailing odd item are dropped.
		for (int i = 1; i < _payload.Length; i += 2) {
			if (_payload [i - 1] != null)
				Payload [_payload [i - 1].ToString ()] = (_payload [i] ?? string.Empty);
		}
	}

	public string EventName {
		get { return Data.attr.ContainsKey ("eventName") ? Data.attr ["eventName"].ToString () : null; }
		set { Data.attr ["eventName"] = value; }
	}

	public virtual bool Validate ()
	{
		return (Data.GetAction () != TrackingEventType.EVENT || this.EventName != null);
	}
}
