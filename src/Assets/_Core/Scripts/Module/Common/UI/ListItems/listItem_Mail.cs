/*
 * Builds one mail row from a Mail object. The static factory loads the prefab from Resources,
 * fills the head and body text, hides the read button for mail that is already read, and adds one
 * reward entry per attached item to the scroll box. Pressing read sends the read request to the
 * server and shows the returned rewards in its callback. It also marks the mail read in the open
 * mail menu right away, without waiting for the response.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;
using DB;

public class listItem_Mail : MonoBehaviour
{
    [SerializeField]
    private Text m_TxtHead;
    [SerializeField]
    private Text m_TxtBody;
    [SerializeField]
    private Button m_ButtonRead;
    [SerializeField]
    private ScrollBox m_RewardScrollBox;

    private Mail m_MailObj;

    public static listItem_Mail Instantiate(Mail mailObj)
    {
        listItem_Mail retVal = Instantiate(Resources.Load<listItem_Mail>("UI/ListItems/listItem_Mail"));
        retVal.m_MailObj = mailObj;

        retVal.m_TxtHead.text = mailObj.head;
        retVal.m_TxtBody.text = mailObj.body;

        // A positive read timestamp means the mail is already read, so the button is hidden; zero
        // keeps it visible.
        if (mailObj.readTS > 0)
        {
            retVal.m_ButtonRead.gameObject.SetActive(false);
        }

        if (mailObj.items != null)
        {
            for (int i = 0; i < mailObj.items.Length; i++)
            {
                Item item = ItemDB.GetItem(mailObj.items[i].itemID);

                // Category 11 items are shown as hero pieces, looked up by using the item ID as a
                // token id. Every other item gets a generic item entry.
                if (item.category == 11)
                {
                    listItem_HeroPiece hero_piece = listItem_HeroPiece.Instantiate(GSCharacter.ByTokenID(item.ID), mailObj.items[i].quantity);
                    retVal.m_RewardScrollBox.AddItem(hero_piece.GetComponent<RectTransform>());
                }
                else
                {
                    listItem_GenericItem generic = listItem_GenericItem.InstantiateAsItem(item.ID, mailObj.items[i].quantity);
                    retVal.m_RewardScrollBox.AddItem(generic.GetComponent<RectTransform>());
                }
            }

            // The scale is set only when an items array exists, and only after every entry has
            // been added.
            retVal.m_RewardScrollBox.SetContentBoxScale(new Vector3(0.8f, 0.8f, 1f));
        }

        return retVal;
    }

    public void ButtonReadPresed()
    {
        ServerManager.Instance.SendMSG_setMailRead(m_MailObj.userMailID, m_MailObj.mailID, delegate (ServerObj_Response resp)
        {
            menu_ShowRewards.ShowRewards(resp);
        });

        // This runs as soon as the request is sent, before the server answers, and needs a
        // menu_Mail in the scene.
        menu_Mail mailMenu = FindObjectOfType<menu_Mail>();
        mailMenu.MarkMailRead(m_MailObj.userMailID);
    }
}
