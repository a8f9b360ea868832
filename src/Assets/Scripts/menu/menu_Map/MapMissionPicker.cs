/*
 * Builds a vertical scrolling list of mission panels for one map location and difficulty, picks
 * which panel to select and scroll to, and animates the list in or out. SetUp destroys old panels,
 * creates one panel per mission, sizes the scroll content to the summed panel heights and chooses
 * a target scroll position. Update drives the shared animation fields: either a slide from an
 * offset to that target, or a tint fade that ends by calling Clear. SelectMission records the
 * chosen panel, forwards the index to the callback and swaps the selected and unselected images.
 * Update also shows the reward reset countdown and the scroll edge gradients.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MapMissionPicker : MonoBehaviour
{
    /// <summary>
    /// Read in SetUp only when the saved location key matches the location being shown.
    /// </summary>
    public static readonly string LAST_SELECTED_MISSION_PREFKEY = "LastSelectedMissionIndex";
    /// <summary>
    /// Seconds per panel for the slide-in, so duration scales with list length: 8 panels give 0.6
    /// seconds.
    /// </summary>
    private static readonly float ANIMATION_DURATION = 0.075f;
    private static readonly float FADE_DURATION = 0.3f;

    public Text m_LocationName = null;
    public Image m_TopEdgeGradient = null;
    public Image m_BottomEdgeGradient = null;
    public ScrollRect m_ScrollRect = null;
    public MapMissionPanel m_MissionPanelPrefab = null;
    public MapMissionPanelBoss m_MissionPanelBossPrefab = null;
    public UITintable m_Tint = null;
    public GameObject m_RewardsResetPanel = null;
    public Text m_RewardsResetText = null;

    public MapMissionPanel m_SelectedMission = null;
    private Action<int> m_MissionSelectAction = null;

    /// <summary>
    /// Starts empty so Clear and SelectMission can loop over it before the first SetUp.
    /// </summary>
    private MapMissionPanel[] m_MissionPanels = new MapMissionPanel[0];
    private float m_FromVerticalPosition;
    private float m_ToVerticalPosition;
    private float m_AnimationTimer;
    private float m_AnimationDuration;
    private bool m_Animating;
    /// <summary>
    /// m_AnimatedClear marks the running animation as a fade-out and keeps AnimatedClear from
    /// restarting it; m_IsClear stays true until SetUp has built a list.
    /// </summary>
    private bool m_AnimatedClear;
    private bool m_IsClear = true;

    public bool IsClear() { return m_IsClear; }
    public bool IsAnimating() { return m_Animating; }

    public void SetUp(menu_Map.MapLocation location, int difficulty, Action<int> missionSelectAction)
    {
        m_LocationName.text = location.m_LocationName;
        m_MissionSelectAction = missionSelectAction;
        m_SelectedMission = null;

        Clear();

        float missionPanelHeight = m_MissionPanelPrefab.GetComponent<RectTransform>().rect.height;
        float missionPanelBossHeight = m_MissionPanelBossPrefab.GetComponent<RectTransform>().rect.height;
        float viewportHeight = m_ScrollRect.viewport.GetComponent<RectTransform>().rect.height;

        float contentHeight = 0;
        int lastWinBattleIndex = 0;

        MapMissionPanel startingPanel = null;
        MapMissionPanel goToPanel = null;

        m_MissionPanels = new MapMissionPanel[location.m_Difficulties[difficulty].m_Missions.Length];
        for (int i = 0; i < location.m_Difficulties[difficulty].m_Missions.Length; ++i)
        {
            var missionBattleDB = location.m_Difficulties[difficulty].m_Missions[i];
            var missionIndex = missionBattleDB.m_BattleID;
            var missionInfo = DB.BattleDB.s_Battles.ContainsKey(missionIndex) ? DB.BattleDB.s_Battles[missionIndex] : null;
            // A battle ID missing from BattleDB gives a null missionInfo and falls back to the
            // normal prefab.
            if (missionInfo != null && missionInfo.units.Any(x => x.isBoss == BattleInitChar.BossType.Boss))
            {
                m_MissionPanels[i] = Instantiate(m_MissionPanelBossPrefab);
                contentHeight += missionPanelBossHeight;
            }
            else
            {
                m_MissionPanels[i] = Instantiate(m_MissionPanelPrefab);
                contentHeight += missionPanelHeight;
            }
            m_MissionPanels[i].SetUp(this, missionBattleDB, i, SelectMission);
            m_MissionPanels[i].transform.SetParent(m_ScrollRect.content, false);

            if (DB.BattleDB.BattleIsBeaten(location.m_Difficulties[difficulty].m_Missions[i].m_BattleID))
            {
                lastWinBattleIndex = i + 1;
            }

            // When several panels match the stored recent win key, the last one wins; the -1
            // default applies when that key was never stored.
            if (missionInfo != null && missionInfo.needKey == PlayerPrefs.GetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, -1))
            {
                goToPanel = m_MissionPanels[i];
            }

            // startingPanel ends as the last interactable panel; in the tutorial each earlier
            // interactable panel is disabled and greyed, so only that last one stays selectable.
            if (m_MissionPanels[i].m_SelectButton.interactable)
            {
                if (IntroTutorialManager.isTutorial && startingPanel != null)
                {
                    startingPanel.m_SelectButton.interactable = false;
                    startingPanel.GetComponent<UITintable>().SetTint(Color.grey);
                }

                startingPanel = m_MissionPanels[i];
            }
        }

        m_ScrollRect.content.sizeDelta = new Vector2(m_ScrollRect.content.sizeDelta.x, contentHeight);

        // Priority: the recent win panel is scrolled to without calling SelectMission, then the
        // starting panel or a saved index is selected and scrolled to, and otherwise nothing is
        // selected and the list rests at 0.
        if (goToPanel != null)
        {
            m_ToVerticalPosition = CalculateVerticalPostion(goToPanel.GetIndex(), contentHeight, viewportHeight, missionPanelHeight, missionPanelBossHeight);
        }
        else if (startingPanel != null)
        {
            int missionIndex = startingPanel.GetIndex();
            int savedMissionIndex = PlayerPrefs.GetInt(LAST_SELECTED_MISSION_PREFKEY, startingPanel.GetIndex());
            // The saved index must lie below Length - 1, so with 5 missions only 0 to 3 are
            // accepted, and the saved location must equal this one; the location key is then set
            // to -1, so a later SetUp skips the saved index until it is stored again.
            if (savedMissionIndex >= 0 && savedMissionIndex < location.m_Difficulties[difficulty].m_Missions.Length - 1
                && PlayerPrefs.GetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, -1) == location.m_Index)
            {
                missionIndex = savedMissionIndex;
                PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, -1);
            }

            SelectMission(missionIndex);
            m_ToVerticalPosition = CalculateVerticalPostion(missionIndex, contentHeight, viewportHeight, missionPanelHeight, missionPanelBossHeight);
        }
        else
        {
            SelectMission(-1);
            m_ToVerticalPosition = 0;
        }

        m_Animating = true;
        m_AnimatedClear = false;
        m_IsClear = false;
        m_AnimationTimer = 0;
        m_AnimationDuration = m_MissionPanels.Length * ANIMATION_DURATION;
        // The slide starts one panel height past the full content height, and Update moves it to
        // m_ToVerticalPosition.
        m_FromVerticalPosition = contentHeight + missionPanelHeight;
        m_ScrollRect.content.anchoredPosition = new Vector2(m_ScrollRect.content.anchoredPosition.x, m_FromVerticalPosition);
        m_Tint.SetAlpha(1f);

        m_RewardsResetPanel.SetActive(false);
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_area_listunfold", false);
    }

    /// <summary>
    /// Starts the fade; Update calls Clear once the timer passes FADE_DURATION.
    /// </summary>
    public void AnimatedClear()
    {
        if (m_AnimatedClear) { return; }
        m_Animating = true;
        m_AnimatedClear = true;
        m_AnimationTimer = 0;
        m_AnimationDuration = FADE_DURATION;
    }

    /// <summary>
    /// Leaves the tint and animation fields alone, so after a fade alpha stays at 0 until SetUp
    /// sets it back to 1.
    /// </summary>
    public void Clear()
    {
        foreach (var panel in m_MissionPanels)
        {
            if (panel != null) { Destroy(panel.gameObject); }
        }
        m_MissionPanels = new MapMissionPanel[0];
        m_IsClear = true;
    }

    /// <summary>
    /// An out-of-range index such as -1 selects null, but the callback still receives the raw
    /// index; with no callback the images are left unchanged.
    /// </summary>
    public void SelectMission(int index)
    {
        m_SelectedMission = index >= 0 && index < m_MissionPanels.Length ? m_MissionPanels[index] : null;
        if (m_MissionSelectAction == null) { return; }

        m_MissionSelectAction(index);

        for (int i = 0; i < m_MissionPanels.Length; ++i)
        {
            // Skips panels whose selected image is already in the wanted state, so the pop plays
            // only on a newly selected panel.
            if ((index == i) == (m_MissionPanels[i].m_SelectedImage.gameObject.activeSelf)) { continue; }

            if (index == i)
            {
                { m_MissionPanels[i].m_SelectedImage.ZoopEvent(true, 1.2f, new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.7f, 1.2f), new Keyframe(1f, 1f)), false); }
            }
            else
            {
                m_MissionPanels[i].m_SelectedImage.gameObject.SetActive(false);
            }

            m_MissionPanels[i].m_UnSelectedImage.gameObject.SetActive(!(index == i));
        }
    }

    /// <summary>
    /// Sums the heights of panels 0 to missionIndex inclusive and subtracts the viewport height,
    /// aligning that panel's bottom with the viewport's bottom. Example: heights 100, 100 and a 150
    /// boss, viewport 200, index 2 gives 350 - 200 = 150; results below 0 become 0, and content
    /// that fits returns 0.
    /// </summary>
    private float CalculateVerticalPostion(int missionIndex, float contentHeight, float viewportHeight, float missionPanelHeight, float missionPanelBossHeight)
    {
        float canvasScale = Core.Util.GetCanvasScale(m_ScrollRect.content);

        if (contentHeight > viewportHeight)
        {
            float goToContentHeight = 0;
            for (int i = 0; i <= missionIndex; ++i)
            {
                goToContentHeight += m_MissionPanels[i] is MapMissionPanelBoss ? missionPanelBossHeight : missionPanelHeight;
            }

            return Mathf.Max(goToContentHeight - viewportHeight, 0f);
        }
        else
        {
            return 0;
        }
    }

    void Update()
    {
        // The countdown shows only for a positive reset time, and the cast drops fractional
        // seconds.
        if (m_SelectedMission != null && m_SelectedMission.m_DailyPieceResetTime > 0f)
        {
            m_RewardsResetPanel.SetActive(true);
            m_RewardsResetText.text = TimeStringConverter.SecToString((int)m_SelectedMission.m_DailyPieceResetTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        }
        else
        {
            m_RewardsResetPanel.SetActive(false);
        }

        if (m_Animating)
        {
            m_AnimationTimer += Time.deltaTime;
            if (m_AnimatedClear)
            {
                m_Tint.SetAlpha(1f - Mathf.Clamp01(m_AnimationTimer / m_AnimationDuration));
            }
            else
            {
                // Mathf.Lerp clamps its t to 0..1, so overshooting the duration leaves the content
                // exactly at the target.
                m_ScrollRect.content.anchoredPosition = new Vector2(m_ScrollRect.content.anchoredPosition.x, Mathf.Lerp(m_FromVerticalPosition, m_ToVerticalPosition, m_AnimationTimer / m_AnimationDuration));
            }

            // The strict comparison ends the animation on the first frame where the timer exceeds
            // the duration.
            if (m_AnimationTimer > m_AnimationDuration)
            {
                m_Animating = false;

                if (m_AnimatedClear) { Clear(); }
            }
        }

        // Content that fits shows no gradients; otherwise the bottom gradient shows until the list
        // reaches its bottom and the top gradient until it reaches its top.
        if (m_ScrollRect.viewport.rect.height > m_ScrollRect.content.rect.height)
        {
            m_BottomEdgeGradient.gameObject.SetActive(false);
            m_TopEdgeGradient.gameObject.SetActive(false);
        }
        else
        {
            m_BottomEdgeGradient.gameObject.SetActive(m_ScrollRect.normalizedPosition.y > Core.Util.SUPER_LOW_PRECISION_EPSILON);
            m_TopEdgeGradient.gameObject.SetActive(m_ScrollRect.normalizedPosition.y < 1f - Core.Util.SUPER_LOW_PRECISION_EPSILON);
        }
    }
}
