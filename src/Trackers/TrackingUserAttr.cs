/*
 * Marks the event as a user-attribute update; Validate passes once any attribute is set, and Get
 * throws for a missing key.
 */
using UnityEngine;

public class TrackingUserAttr : TrackingEvent
{
	public TrackingUserAttr ()
	{
		Data.SetAction (TrackingEventType.USER_ATTR);
	}

	public void Set (string _attr, object _val)
	{
		Data.attr [_attr] = _val;
	}

	public object Get (string _attr)
	{
		return Data.attr [_attr];
	}

	public override bool Validate ()
	{
		return Data.attr.Count > 0;
	}
}
