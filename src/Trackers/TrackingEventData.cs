/*
 * Serializable record of one tracking event: the action type, kept privately and exposed by name
 * through action, plus attribute and payload maps and the session fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TrackingEventData
{
	TrackingEventType m_action;

	public Dictionary<string, object> attr = new Dictionary<string, object> ();
	public Dictionary<string, object> payload = new Dictionary<string, object> ();
	public string sid;
	public string appversion;

	public TrackingEventType GetAction ()
	{
		return m_action;
	}

	public void SetAction (TrackingEventType type)
	{
		m_action = type;
	}

	public string action {
		get { return m_action.ToString (); }
	}
}
