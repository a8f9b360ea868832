/*
 * Keeps the user's mail in a static list filled from the server. After each fetch, and whenever a
 * message is marked read, it reports the unread subset (readTS <= 0) to onMailUpdated listeners.
 * Users below the level that unlocks the mail feature skip the request entirely, though onComplete
 * still runs.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using ServerObjects;

public class Mail{
	public Int32 mailID;
	public Int32 userMailID;
	public Int64 sentTS;
	public Int64 readTS;
	public string head;
	public string body;
	public mailItem[] items;
}

public class mailItem{
	public Int32 itemID;
	public Int32 quantity;
}

public class MailManager{

	public delegate void MailUpdated(List<Mail> mailUpdated);
	public static event MailUpdated onMailUpdated = null;

	private static List<Mail> userMail = null;

	//use this function to check for mail
	public static void CheckForMail (System.Action onComplete = null){
		if (BlitzHelper.currentUser.GetLevel () < GSLevelUnlock.ByFeature ("mail")) {
			if (onComplete != null) {
				onComplete ();
			}
			return;
		}

		// A null response leaves the previous list untouched. A response with no mail array
		// replaces it with an empty list.
		ServerManager.Instance.SendMSG_GetMail (delegate(ServerObj_Response resp) {
			UnityEngine.Debug.LogWarning ("MAIL RECEIVED. todo: unfinished");
			if (resp == null) {
				// There was probably a connection error.
				if (onComplete != null) {
					onComplete();
				}
				return;
			}
			Mail[] mail = resp.mail;
			if (mail == null){
				userMail = new List<Mail>();
			}
			else{
				userMail = resp.mail.ToList();
			}
			bool newMail = IsNewMailFound();
			if (onMailUpdated != null){
				onMailUpdated(userMail.Where(x=>x.readTS <= 0).ToList());
			}
			if (onComplete != null) {
				onComplete();
			}
		});
	}

	/// <summary>
	/// Matches on userMailID, stamps readTS locally, clears that mail's notification by mailID and
	/// stops at the first match. It does nothing before the first fetch.
	/// </summary>
	public static void MarkMailRead(Int32 umID, Int64 ts){
		if (userMail == null){
			return;
		}
		for (int i=0; i < userMail.Count; i++){
			if (userMail[i].userMailID == umID){
				Mail m = userMail[i];
				m.readTS = ts;
                NotificationManager.Unnotify(m.mailID, NotificationManager.NotificationType.New, NotificationManager.NotificationCategory.Mail);
                if (onMailUpdated != null){
					onMailUpdated(userMail.Where(x=>x.readTS <= 0).ToList());
				}
				break;
			}
		}
	}

	/// <summary>
	/// Notifies only the first unread mail it meets, then returns true.
	/// </summary>
	public static bool IsNewMailFound(){
		if (userMail == null){
			return false;
		}
		foreach (Mail m in userMail){
			if (m.readTS <= 0) {
                NotificationManager.Notify(m.mailID, NotificationManager.NotificationType.New, NotificationManager.NotificationCategory.Mail);
                return true;
            }
		}
		return false;
	}

	public static List<Mail> GetMail(){
		return userMail;
	}

}
