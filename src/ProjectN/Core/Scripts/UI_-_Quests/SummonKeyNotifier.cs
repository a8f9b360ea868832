/*
 * Shows this object and the scene object named "MotherKey_VillageFX" while the current user holds
 * at least one ACCESS-category item with a count above zero, and hides them otherwise. It rechecks
 * on every ItemManager.OnItemsUpdate from Start until OnDestroy, and SetShowable can hide it at
 * once or trigger a recheck.
 */
using System.Collections.Generic;
using UnityEngine;

public class SummonKeyNotifier : MonoBehaviour
{
    bool loop = true;
    bool isActive = true;
    bool isShowable = true;
    bool newKeysAvailable = false;
    GameObject m_FxGameObject;

    void Start()
    {
        ItemManager.OnItemsUpdate += CheckForAvailableSummons;
        m_FxGameObject = GameObject.Find("MotherKey_VillageFX");
        CheckForAvailableSummons(null, null);
        Debug.LogWarning(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> summon key notifier active");
    }

    void OnDestroy()
    {
        ItemManager.OnItemsUpdate -= CheckForAvailableSummons;
    }

    public void SetShowable(bool showable)
    {
        // Only a change from hidden to showable triggers a recheck; hiding happens right away.
        bool isStateChange = (showable == true) && (isShowable == false);
        this.isShowable = showable;

        if (false == isShowable && this.gameObject.activeInHierarchy)
        {
            SetVisualsActive(false);
        }

        if (isStateChange)
        {
            CheckForAvailableSummons(null, null);
        }
    }


    /// <summary>
    /// The event's arguments are ignored; the whole inventory is scanned, stopping at the first
    /// held ACCESS item.
    /// </summary>
    public void CheckForAvailableSummons(Dictionary<int, int> newItems, string source)
    {
        newKeysAvailable = false;
        if (BlitzHelper.currentUser.items != null)
        {
            foreach (int itemId in BlitzHelper.currentUser.items.Keys)
            {
                ItemMetaData item = DB.ItemDB.GetItem(itemId);
                if (item.category == (int)DB.ItemCategory.ACCESS)
                {
                    if (BlitzHelper.currentUser.items[itemId] > 0)
                    {
                        newKeysAvailable = true;
                        break;
                    }
                }
            }
        }

        if (false == newKeysAvailable)
        {
            SetVisualsActive(false);
        }
        else if (newKeysAvailable && isShowable)
        {
            SetVisualsActive(true);
        }


    }

    void SetVisualsActive(bool b)
    {
        if (m_FxGameObject != null)
        {
            m_FxGameObject.SetActive(b);
        }
        else
        {
            // When no FX object was found earlier, this call only looks it up again and does not
            // toggle it.
            m_FxGameObject = GameObject.Find("MotherKey_VillageFX");
        }

        // Deactivation does not remove the event handler, so a later items update can show this
        // object again.
        gameObject.SetActive(b);
    }

}
