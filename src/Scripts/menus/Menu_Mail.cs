/*
 * Lists the player's mail in a scroll box, split into unread and read by each message's read
 * timestamp, and marks messages read. Setup shows unread mail when mail data exists, hides the
 * small loading indicator and runs the mail tutorial story; the two buttons switch category, and
 * MarkMailRead stores the current DB time for one message before redrawing the unread list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class menu_Mail : GameMenu {

    [SerializeField] private ScrollBox m_Scrollbox;
    [SerializeField] private Text m_TxtMailCount;

    public void Setup() {
        if (MailManager.GetMail() != null)
        {    
            ShowMail(MailCategory.newMail);
        }
        Debug.Log("is there new mail? " + MailManager.IsNewMailFound());

        Singleton<LoadingManager>.Instance.HideSmallLoad();

        DB.StoryDB.DoTutorialStoryIfNotDone("Mail");
    }

    public void MarkMailRead(int userMailID)
    {
        if (MailManager.GetMail() == null)
        {
            return;
        }
        List<Mail> mail = MailManager.GetMail();
        for (int i = 0; i < mail.Count; i++)
        {
            // Only the first message with a matching ID is marked; an unknown ID marks nothing but
            // the list is still redrawn.
            if (mail[i].userMailID == userMailID)
            {
                MailManager.MarkMailRead(mail[i].userMailID, DBTimeHelper.GetCurrentDBTimestamp());
                break;
            }
        }
        ShowMail(MailCategory.newMail);
    }

    public void ButtonShowNewMail()
    {
        ShowMail(MailCategory.newMail);
    }
    public void ButtonShowOldMail()
    {
        ShowMail(MailCategory.oldMail);
    }

    private enum MailCategory
    {
        oldMail = 0,
        newMail
    }

    private void ShowMail(MailCategory mCat)
    {
        // The box is cleared before the null check, so with no mail data it ends up empty and the
        // count label keeps its previous text.
        m_Scrollbox.Clear();
        if (MailManager.GetMail() == null)
        {
            return;
        }
        int newMailCount = 0;
        int mailCounter = 0;
        List<Mail> mail = MailManager.GetMail();
        for (int i = 0; i < mail.Count; i++)
        {
            if (mCat == MailCategory.oldMail)
            {
                // A read timestamp above zero means read, and zero or below means unread, so each
                // message falls into exactly one category.
                if (mail[i].readTS > 0)
                {
                    mailCounter++;
                    m_Scrollbox.AddItem(listItem_Mail.Instantiate(mail[i]).gameObject.GetComponent<RectTransform>());
                }
            }
            else if (mCat == MailCategory.newMail)
            {
                if (mail[i].readTS <= 0)
                {
                    newMailCount++;
                    m_Scrollbox.AddItem(listItem_Mail.Instantiate(mail[i]).gameObject.GetComponent<RectTransform>());
                }
            }
        }

        if (mCat == MailCategory.newMail)
        {
            m_TxtMailCount.text = "New mail: " + newMailCount;
        }
        else if (mCat == MailCategory.oldMail)
        {
            m_TxtMailCount.text = "Old mail: " + mailCounter;
        }
    }
}
