using UnityEngine;
using System;
using System.Diagnostics;
using ServerObjects;

// A lot of methods relies on DB being initialized.
// flag will be set after the login routine (which sets DB time)
public class DBTimeHelper
{ 
	public static bool initialized = false;

	private static System.Diagnostics.Stopwatch s_LoginStopWatch;

	// backup if the user changes time on its local machine
	private static long s_LoginTime = 0;

	/// <summary>
	/// aTime is Unix seconds. Later reads add stopwatch time, so a change to the device clock has
	/// no effect.
	/// </summary>
	public static void SetLoginTime( long aTime)
	{
		s_LoginTime = aTime;
		s_LoginStopWatch = new Stopwatch();
		s_LoginStopWatch.Start();

		initialized = true;
	}

	/// <summary>
	/// Call SetLoginTime first, because the stopwatch is null until then. Fractional seconds are
	/// truncated.
	/// </summary>
	public static long GetCurrentDBTimestamp()
	{
		return s_LoginTime + (long)s_LoginStopWatch.Elapsed.TotalSeconds;
	}

	public static DateTime GetCurrentDBDateTime()
	{
		DateTime zero = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		zero = zero.AddSeconds( GetCurrentDBTimestamp());
		return zero;
	}

	/// <summary>
	/// Seconds left in the UTC day: at 23:00:00 this returns 3600.
	/// </summary>
	public static int GetSecsTillNextDay()
	{
		DateTime now = GetCurrentDBDateTime();
		int currentTime = now.Hour*60*60 + now.Minute*60 + now.Second;

		return 24*60*60 - currentTime;
	}
	
	public static float SecondsUntilTimestamp(long timestamp)
	{
		return timestamp - GetCurrentDBTimestamp();
	}

	// called at certain moments in time to synchronize time with the server
	public static void UpdateTimeFromServer()
	{
		ServerManager.Instance.SendMSG_villageGetTime( delegate(ServerObj_Response resp) {

			// A non-positive time is ignored, keeping the previous base and stopwatch.
			if( resp.currentTime > 0)
			{
				UnityEngine.Debug.Log( "Received time from server: "+(new DateTime( 1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).AddSeconds( resp.currentTime)+" UTC");
				s_LoginTime = resp.currentTime;
				s_LoginStopWatch.Stop();
				s_LoginStopWatch.Reset();
				s_LoginStopWatch.Start();
			}
		});
	}

	


}
