/*
 * Shows one summon key in an expandable list, built from a map of item ID to count that groups
 * keys of one kind. Instantiate loads the prefab, takes the name, description and skin from the
 * first key in the map, disables all buttons during the intro tutorial and starts a free-summon
 * countdown if the group holds the free key ID. UpdateQuantity runs at creation and on every
 * enable: it writes the summed count and greys out the key when none remain. Update counts the
 * free timer down in unscaled time and shows a NEW banner once a key is held.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Spine.Unity;

using System.Linq;
using static DB.ItemDB;

public class expandListItem_SummonKey : ExpandableListItem
{
    [SerializeField]
    private Text m_TxtName;
    [SerializeField]
    private Text m_TxtDesc;
    [SerializeField]
    private Text m_TxtQuantity;
    [SerializeField]
    private Text m_TxtFreeSummonTime;
    [SerializeField]
    private GameObject m_FreeSummonBanner,m_NewSummonBanner;
    [SerializeField]
    private SkeletonGraphic m_SkeletonAnimKey;

    [SerializeField]
    private Material[] m_GreyscaleStateMaterials;

    /// <summary>
    /// Keys are item IDs and values are the counts held.
    /// </summary>
    private Dictionary<int, int> m_GroupedItems;

    private Action<expandListItem_SummonKey> m_Resp;

    private List<string> m_PossibleRewardAvatars = new List<string>();
    public bool ignoreInputForTutorial = false;

    private static readonly int s_freeSummonKeyID = 210;
    /// <summary>
    /// -1 until the first count; freeTimeLeft stays at -10 when no free timer runs, and Update only
    /// acts while it is above zero.
    /// </summary>
    private int currentQuantity = -1;
    private float freeTimeLeft = -10;
    private float m_SwapTime = 0, m_SwapTimeMax = 1.9f, m_SwapDuration = 0.45f;

    public int GetItemQuantity()
    {
        if (m_GroupedItems == null)
            return 0;

        int quantity = 0;
        // Sums every count, e.g. {210: 1, 211: 2} gives 3; a null map gives 0.
        foreach (int itemID in m_GroupedItems.Keys)
        {
            quantity += m_GroupedItems[itemID];
        }
        return quantity;
    }

    public bool IsFreeKey()
    {
        if (m_GroupedItems != null)
        {
            return m_GroupedItems.Keys.Contains(s_freeSummonKeyID);
        }
        return false;
    }

    public static expandListItem_SummonKey Instantiate(Dictionary<int, int> groupedItems, Action<expandListItem_SummonKey> resp)
    {
        expandListItem_SummonKey instance = Instantiate(Resources.Load<expandListItem_SummonKey>("UI/ListItems/ExpandListItem_SummonKey"));

        Item currentItem = null;
        // Only the first enumerated ID supplies the name, description and skin, because the loop
        // breaks after one.
        foreach (int itemId in groupedItems.Keys)
        {
            currentItem = GetItem(itemId);
            break;
        }
        instance.m_GroupedItems = groupedItems;
        instance.m_TxtName.text = currentItem.name;
        instance.m_TxtDesc.text = currentItem.description;
        instance.m_Resp = resp;
        if (instance.m_SkeletonAnimKey.Skeleton != null)
        {
            instance.m_SkeletonAnimKey.Skeleton.SetSkin(currentItem.img);
        }
        else
        {
            Debug.LogError("SKELETEN IS NULL: itemID: " + currentItem.ID);
        }


        NotificationHandler.SetAssociatedID(instance.gameObject, currentItem.ID);

        if (IntroTutorialManager.isTutorial)
        {
            Button[] buttons = instance.gameObject.GetComponentsInChildren<Button>();
            foreach (Button btn in buttons)
            {
                btn.interactable = false;
            }
        }
        instance.m_FreeSummonBanner.SetActive(false);
        instance.m_NewSummonBanner.SetActive(false);
        if (instance.IsFreeKey())
        {
            // Seconds until the next free-summon reset, which Update then counts down.
            instance.freeTimeLeft = ResetTimerManager.TimeTillNextReset(ResetTimerManager.ResetType.freeSummon);
        }
        instance.UpdateQuantity();
        return instance;
    }

    public Item GetFirstItem()
    {
        foreach (int itemId in m_GroupedItems.Keys)
        {
            // Returns the first entry with a positive ID, whatever its count; GetItemWithQuantity
            // instead returns the first entry with a positive count.
            if (itemId > 0)
                return GetItem(itemId);
        }
        return null;
    }

    public Item GetItemWithQuantity()
    {
        foreach (int itemId in m_GroupedItems.Keys)
        {
            if (m_GroupedItems[itemId] > 0)
                return GetItem(itemId);
        }
        return null;
    }

    public void ToggleState()
    {
        base.ToggleState();
        if (m_Resp != null)
        {
            // The sound and callback only run when a callback was supplied.
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            m_Resp(this);
        }
    }

    public void ButtonInfo()
    {
        if (ignoreInputForTutorial) return;
        if (this.m_GroupedItems == null) return; 
        if (m_GroupedItems.Keys.Count > 0)
            FindObjectOfType<menu_HeroSummoner>().KeyInfoSelected(GetFirstItem());
    }
    private void UpdateQuantity()
    {
        currentQuantity = GetItemQuantity();
        m_TxtQuantity.text = "x" + currentQuantity;

        // The empty state freezes the key animation and uses the greyscale material at index 1.
        if (currentQuantity <= 0 && m_SkeletonAnimKey.AnimationState != null)
        {
            m_SkeletonAnimKey.AnimationState.TimeScale = 0;
            m_SkeletonAnimKey.material = m_GreyscaleStateMaterials[1];
        }
    }
    void OnEnable()
    {
        UpdateQuantity();
    }

    void Update()
    {
        // The free banner is shown whenever the timer is positive.
        if(freeTimeLeft > 0 && !m_FreeSummonBanner.activeInHierarchy)
        {
            m_FreeSummonBanner.SetActive(true);
        }
        if (m_FreeSummonBanner.activeInHierarchy && freeTimeLeft > 0)
        {
            freeTimeLeft -= Time.unscaledDeltaTime;
            // With a key held, each frame shows the banner again and then hides it behind the NEW
            // banner, while the timer keeps counting.
            if (GetItemQuantity() > 0)
            {
                m_TxtFreeSummonTime.text = "NEW";
                m_NewSummonBanner.SetActive(true);
                m_FreeSummonBanner.SetActive(false);
            }
            else
            {
                m_TxtFreeSummonTime.text = TimeStringConverter.SecToString((int)freeTimeLeft, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            }
            
            // Runs the daily key check on the frame the timer drops below zero with no keys; on
            // later frames freeTimeLeft is no longer positive, so this block is skipped.
            if (freeTimeLeft < 0 && GetItemQuantity() <= 0)
            { 
                ResetTimerManager.DailyKeyTimeCheck();
            }
        }

    }

}
