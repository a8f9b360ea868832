/*
 * Plays a story as a popup, one entry per Continue call: each entry can pick a layout variant with
 * text, avatar and speaker name, show a floating image, show a background with an optional
 * fade-in, and move a focus marker under a scene object found by name. Setup stores the story and
 * completion callback, sends the story's hide key to the server when it is positive, lays out the
 * first entry and then activates the object. OnEnable wires the screen-wide button to Continue and
 * sets the battle UI's CanvasGroup alpha to 0. Once the index passes the last entry, Continue
 * fades out the background if the last entry had one, and Close then unloads sprites, resets state
 * and fires the callback once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

using DB;

public class StoryPopup : MonoBehaviour
{
    [SerializeField] Button m_ContinueScreenwideButton;
    [SerializeField] SpriteSwapper m_Background;
    [SerializeField] Image m_FullBackground;
    [SerializeField] GameObject m_DarkBackground;
    [SerializeField] SpriteSwapper m_FloatingImage;
    [SerializeField] RectTransform m_FocusObject;
    /// <summary>
    /// Sized to the number of PopupOrientation values; Continue matches array index i against
    /// (int)popupOrientation, so slot order must follow the enum values.
    /// </summary>
    [SerializeField] Orientation[] m_Orientations = new Orientation[System.Enum.GetValues(typeof(StoryDB.BattleStoryEntry.PopupOrientation)).Length];

    /// <summary>
    /// Cleared by Close, so a Setup with a null callback after a Close leaves no callback.
    /// </summary>
    UnityAction m_CompleteAction = null;

    StoryDB.BattleStory m_ActiveStory = null;
    /// <summary>
    /// -1 means nothing shown; Continue increments before reading, so its first call shows entry 0.
    /// </summary>
    int m_CurrentStoryIndex = -1;

    /// <summary>
    /// While true, Continue returns at once, so taps during the closing fade are ignored.
    /// </summary>
    bool m_IsFading = false;

    #region Main Methods
    /// <summary>
    /// Continue runs before SetActive(true), so the first entry is laid out before OnEnable. With
    /// closeManually true the screen-wide button is hidden and taps don't advance entries.
    /// </summary>
    public void Setup(StoryDB.BattleStory story, bool closeManually, UnityAction completeCall = null)
    {
        m_ActiveStory = story;

        if (completeCall != null)
        {
            m_CompleteAction = completeCall;
        }

        if (m_ActiveStory != null && ServerManager.Instance != null)
        {
            if (m_ActiveStory.hideKey > 0)
            {
                ServerManager.Instance.SendMSG_addKey(m_ActiveStory.hideKey, false);
            }
        }

        Continue();
        
        m_ContinueScreenwideButton.gameObject.SetActive(!closeManually);
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);

        //  Deactivate, unload and destroy elements
        foreach(Orientation orientation in m_Orientations)
        {
            orientation.m_RootGameObject.SetActive(false);
            if (orientation.m_Avatar != null)
            {
                orientation.m_Avatar.UnloadSprite();
            }
        }

        m_FloatingImage.gameObject.SetActive(false);
        m_FloatingImage.UnloadSprite();

        m_Background.gameObject.SetActive(false);
        m_Background.UnloadSprite();

        m_ActiveStory = null;
        m_CurrentStoryIndex = -1;

        //  Invoke
        if (m_CompleteAction != null)
        {
            // The callback is copied and cleared before it runs, so a callback that calls Setup
            // again keeps its new callback.
            UnityAction call = m_CompleteAction;
            m_CompleteAction = null;
            call.Invoke();
        }
    }

    void Continue()
    {
        if (m_IsFading) return;

        //  Go to next story entry
        ++m_CurrentStoryIndex;

        //  Check if there are any more entries left to display
        //  If no more entries, close the story panel
        if (m_CurrentStoryIndex >= m_ActiveStory.storyEntry.Length)
        {
            // Looks at the entry just shown (index minus one). If it had a background, that image
            // fades to clear over 1.9s, then the full background fades to clear black over 0.3s;
            // both colours go back to opaque before Close, so the next story starts visible.
            if( !string.IsNullOrEmpty(m_ActiveStory.storyEntry[m_CurrentStoryIndex-1].bgID) ) {
                m_IsFading = true;

                m_Background.myImg.DOColor(new Color(1f, 1f, 1f, 0f), 1.9f).OnComplete(() =>
                {
                    m_FullBackground.DOColor(new Color(0f, 0f, 0f, 0f), 0.3f).OnComplete(() => { m_FullBackground.color = new Color(0f, 0f, 0f, 1f); m_Background.myImg.color = new Color(1f, 1f, 1f, 1f); m_IsFading = false; Close(); });
                });
            }
            else { Close(); }
            return;
        }

        //  Get current entry
        StoryDB.BattleStoryEntry currentEntry = m_ActiveStory.storyEntry[m_CurrentStoryIndex];

        // A non-negative numeric orientation overrides popupOrientation, and the result is written
        // back onto the entry.
        if (currentEntry.orientation >= 0) { currentEntry.popupOrientation = (StoryDB.BattleStoryEntry.PopupOrientation)currentEntry.orientation; }

        SetFloatingImage(currentEntry);

        SetBackground(currentEntry);

        if (!string.IsNullOrEmpty(currentEntry.focusObject))
        {
            // These two object names never get the focus marker.
            if (currentEntry.focusObject != "Button_Summoner" && currentEntry.focusObject != "UI_Keys_Skeleton")
            {
                m_FocusObject.gameObject.SetActive(true);

                // If no object has that name, the marker is still shown and scaled but stays under
                // its previous parent.
                if (GameObject.Find(currentEntry.focusObject) != null)
                {
                    GameObject focusGO = GameObject.Find(currentEntry.focusObject);

                    m_FocusObject.gameObject.transform.SetParent(focusGO.transform);
                    // First sibling draws the marker behind the target's children; zeroing
                    // anchoredPosition places it on the target's anchor point.
                    m_FocusObject.gameObject.transform.SetAsFirstSibling();
                    m_FocusObject.gameObject.transform.position = Vector3.zero;
                    m_FocusObject.anchoredPosition = Vector2.zero;
                }

                m_FocusObject.localScale = new Vector3(currentEntry.focusScale, currentEntry.focusScale, 1f);

                // For Img_HP the entry's focusScale is replaced by a fixed scale of 5.
                if (currentEntry.focusObject == "Img_HP") { m_FocusObject.localScale = new Vector3(5f, 5f, 1f); }
            }
        }
        else if(m_FocusObject != null)
        {
            // Moves the marker back under the popup so it doesn't stay attached to a scene object
            // between entries.
            m_FocusObject.gameObject.transform.SetParent(gameObject.transform);
            m_FocusObject.gameObject.SetActive(false);
        }

        //  Activate the correct popup variant
        for (int i = 0; i < m_Orientations.Length; ++i)
        {
            if (i == (int)currentEntry.popupOrientation)
            {
                //  Set elements
                if (!string.IsNullOrEmpty(currentEntry.txt))
                {
                    // An empty txt leaves the text from an earlier entry in this variant.
                    m_Orientations[i].m_MessageText.text = currentEntry.txt;
                }

                StoryAvatarDB.StoryAvatarObj avatar = StoryAvatarDB.GetStoryAvatar(currentEntry.avatarID);
                if (avatar != null && m_Orientations[i].m_Avatar != null)
                {
                    // A sprite already loaded in this slot is unloaded before the new avatar
                    // loads.
                    if (m_Orientations[i].m_Avatar.myImg.mainTexture != null) { m_Orientations[i].m_Avatar.UnloadSprite(); }

                    m_Orientations[i].m_Avatar.SetSprite(StoryDB.s_UnitAvatarsPath + avatar.resourceName, true);
                    m_Orientations[i].m_Avatar.gameObject.SetActive(true);
                    // The avatar's offset shifts it only horizontally.
                    m_Orientations[i].m_Avatar.GetComponent<RectTransform>().anchoredPosition = Vector3.right * avatar.offset;
                }
                else if(m_Orientations[i].m_Avatar != null)
                {
                    m_Orientations[i].m_Avatar.gameObject.SetActive(false);
                }

                // With no avatar or an empty display name, the speaker name keeps its previous
                // text.
                if (avatar != null && !string.IsNullOrEmpty(avatar.displayName) && m_Orientations[i].m_SpeakerNameText != null)
                {
                    m_Orientations[i].m_SpeakerNameText.text = avatar.displayName;
                }

                m_Orientations[i].m_RootGameObject.SetActive(true);
            }
            else
            {
                // Only active variants are hidden and have their avatar unloaded.
                if (m_Orientations[i].m_RootGameObject.activeSelf)
                {
                    m_Orientations[i].m_RootGameObject.SetActive(false);
                    if (m_Orientations[i].m_Avatar != null)
                    {
                        m_Orientations[i].m_Avatar.UnloadSprite();
                    }
                }
            }
        }
    }

    void SetFloatingImage(StoryDB.BattleStoryEntry currentEntry)
    {
        // The previous image is always cleared first, so an entry without floatingImage shows
        // none.
        m_FloatingImage.gameObject.SetActive(false);
        m_FloatingImage.UnloadSprite();
        if (string.IsNullOrEmpty(currentEntry.floatingImage)) { return; }
        m_FloatingImage.SetSprite(currentEntry.floatingImage, true);

        m_FloatingImage.gameObject.SetActive(true);

        RectTransform myTransform = m_FloatingImage.myImg.GetComponent<RectTransform>();
        myTransform.anchorMin = new Vector2(0.5f, 0.5f);
        myTransform.anchorMax = new Vector2(0.5f, 0.5f);
        myTransform.pivot = new Vector2(0.5f, 0.5f);
        // Placement goes by the loaded sprite's name: the key sits at (0, 75), the cleaver at (75,
        // 75), anything else at the centre.
        if (m_FloatingImage.myImg.sprite.name == "Story_Img_Key")
        {
            myTransform.anchoredPosition = new Vector2(0f, 75f);
        }
        else if (m_FloatingImage.myImg.sprite.name == "Story_Img_Cleaver")
        {
            myTransform.anchoredPosition = new Vector2(75f, 75f);
        }
        else
        {
            myTransform.anchoredPosition = new Vector2(0f, 0f);
        }
    }
    void SetBackground(StoryDB.BattleStoryEntry currentEntry)
    {
        // The dark overlay shows only when darkBGEnabled is exactly 1.
        m_DarkBackground.SetActive(currentEntry.darkBGEnabled == 1 ? true : false);

        m_FullBackground.gameObject.SetActive(false);
        m_Background.gameObject.SetActive(false);
        m_Background.UnloadSprite();
        if (string.IsNullOrEmpty(currentEntry.bgID)) { return; }

        m_Background.SetSprite(StoryDB.s_BackgroundsPath + currentEntry.bgID, false);

        m_FullBackground.gameObject.SetActive(true);
        m_Background.gameObject.SetActive(true);

        // With order 1 the background starts fully transparent and fades in over 3.5s.
        if (currentEntry.order == 1)
        {
            m_Background.myImg.color = new Color(1f, 1f, 1f, 0f);

            m_Background.myImg.DOColor(new Color(1f, 1f, 1f, 1f), 3.5f).OnComplete(() => { m_IsFading = false;});
        }
    }

    #endregion

    #region MonoBehaviour
    void OnEnable()
    {
        // Listeners are added on every enable and removed in OnDisable, so repeated shows don't
        // stack handlers.
        m_ContinueScreenwideButton.onClick.AddListener(() => Continue());
        m_ContinueScreenwideButton.onClick.AddListener(() => Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.CONFIRM_DIALOGUE));

        //  Force a redraw of the canvas. This keeps the image from showing for one frame.
        Canvas myCanvas = GetComponent<Canvas>();
        if (myCanvas != null)
        {
            // Setting sortingOrder away and back makes the canvas redraw.
            int sortingOrder = myCanvas.sortingOrder;
            myCanvas.sortingOrder = 0;
            myCanvas.sortingOrder = sortingOrder;
        }

        // The battle UI is made invisible while the popup is shown; OnDisable sets its alpha back
        // to 1.
        if (BattleUIManager.Instance() != null) { BattleUIManager.Instance().GetComponent<CanvasGroup>().alpha = 0f; }
    }

    void OnDisable()
    {
        m_ContinueScreenwideButton.onClick.RemoveAllListeners();

        if (BattleUIManager.Instance() != null) { BattleUIManager.Instance().GetComponent<CanvasGroup>().alpha = 1f; }

        if(m_FocusObject != null) { m_FocusObject.gameObject.SetActive(false); }
    }

    #endregion

    #region Orientation Subclass
    /// <summary>
    /// One layout variant of the popup. Continue null-checks the avatar and speaker name, but it
    /// uses the root object and message text without checks.
    /// </summary>
    [System.Serializable]
    public class Orientation
    {
        public GameObject m_RootGameObject;
        public SpriteSwapper m_Avatar;
        public Text m_MessageText;
        public Text m_SpeakerNameText;
    }
    #endregion
}
