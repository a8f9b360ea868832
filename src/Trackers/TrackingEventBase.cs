/*
 * Holds one TrackingEventData and exposes its attr and payload maps directly, so writes through
 * Attr or Payload change that same data; SetSession stamps the session id and client version.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackingEventBase
{
	public TrackingEventData Data = new TrackingEventData ();

	protected TrackingEventBase ()
	{

	}

	public IDictionary<string, object> Attr {
		get { return Data.attr; }
	}

	public IDictionary<string, object> Payload {
		get { return Data.payload; }
	}

	///////////////////////////////////////////////////
	/// Public functions
	///////////////////////////////////////////////////

	public TrackingEventData GetData ()
	{
		return Data;
	}

	public void SetSession (string sid, string clientVersion)
	{
		Data.sid = sid;
		Data.appversion = clientVersion;
	}
}
