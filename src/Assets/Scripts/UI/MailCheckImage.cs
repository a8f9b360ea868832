/// <summary>
/// Shows the notification image when MailManager reports a non-empty mail list and hides it for an
/// empty one. It listens only while enabled, so the image keeps its last state until the next
/// update after enabling.
/// </summary>
public class MailCheckImage : UnityEngine.MonoBehaviour {
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Image imgNotification;

    private void OnEnable() {
        MailManager.onMailUpdated += MailUpdated;
    }

    private void OnDisable() {
        MailManager.onMailUpdated -= MailUpdated;
    }

    private void MailUpdated( System.Collections.Generic.List<Mail> updatedMail ) {
        imgNotification.gameObject.SetActive( updatedMail.Count > 0 );
    }
}
