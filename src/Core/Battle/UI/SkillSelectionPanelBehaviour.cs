using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Row of up to four skill buttons. It tracks the selected skill, places the selection indicator
/// and shows tooltips.
/// </summary>
public class SkillSelectionPanelBehaviour : MonoBehaviour
{
    /// <summary>
    /// userInitiated is false when init picks a skill automatically.
    /// </summary>
    public delegate void skillSelected(int skillId, bool userInitiated);
    public event skillSelected onSkillSelected;

	public SkillButtonBehaviour[] mSkillButtons = new SkillButtonBehaviour[4];
	public GameObject mSelectionIndicatorPrefab = null;

    public SkillToolTipBehaviour mSkillToolTip;
    public float mPressDuration = 0.2f;

    public Vector3 mPressedScale = Vector3.one;

    private List<Skill> mSkillData;

    private int mSeletedIndex = 0;

    public SelectedSkillBehaviour mSelectionIndicator;

    public bool tutorialSkillSelected = false;

    public void buttonPressed(int buttonID)
    {
        Debug.Log("button pressed");
        if (onSkillSelected != null)
        {
            onSkillSelected(buttonID, true);
        }
    }

    public void hide()
    {
        gameObject.SetActive(false);
    }

    public void SetAlpha(float alpha)
    {
        GetComponent<CanvasGroup>().alpha = alpha;
        // The tooltip box fades with the panel only if it has its own CanvasGroup.
        if (mSkillToolTip.boxTransform.GetComponent<CanvasGroup>() != null)
        {
            mSkillToolTip.boxTransform.GetComponent<CanvasGroup>().alpha = alpha;
        }
    }

	public void init(List<Skill> data)
    {
        gameObject.SetActive(true);

		mSkillData = data;

		// Display the skill buttons properly for the data we are given
		for (int i = 0; i < mSkillButtons.Length; ++i)
		{
			// If we don't have skill data, deactivate and skip this button
			if (i >= mSkillData.Count)
			{
				mSkillButtons[i].gameObject.SetActive(false);
				continue;
			}

			// Active the button we found valid skill data for
			mSkillButtons[i].gameObject.SetActive(true);

			// Update the button to reflect the skill information (lock/cooldown state)
			mSkillButtons[i].interactable = (mSkillData[i].currentCooldown == 0 && !mSkillData[i].isLocked);
			mSkillButtons[i].m_Desaturater.SetGreyscaled(!mSkillButtons[i].interactable);
			if (mSkillData[i].isLocked)
			{
				mSkillButtons[i].mCoolDownText.text = "[X]";
			}
			else if(mSkillData[i].currentCooldown > 0)
			{
				mSkillButtons[i].mCoolDownText.text = mSkillData[i].currentCooldown.ToString();
				// The fill is remaining turns over total, so 2 of 4 gives 0.5.
				mSkillButtons[i].mCoolDownImage.fillAmount = (float)(mSkillData[i].currentCooldown) / (float)(mSkillData[i].cooldown);
			}
			else
			{
				mSkillButtons[i].mCoolDownText.text = string.Empty;
				mSkillButtons[i].mCoolDownImage.fillAmount = 0.0f;
			}
			
			mSkillButtons[i].mSprite.SetSprite(ResourcePaths.PATH_SKILL_ICONS + mSkillData[i].img);
		}

        // Auto-selects the first non-null skill with no cooldown and reports it as not
        // user-initiated. If none qualify, the selection is unchanged.
        if (onSkillSelected != null && mSkillData.Count > 0)
        {
            for (int i = 0; i < mSkillData.Count; ++i)
            {
                if (mSkillData[i] != null && mSkillData[i].currentCooldown <= 0)
                {
                    onSkillSelected(i, false);
                    break;
                }
            }
        }
    }

	private void Awake()
    {
        // The click handlers below call onSkillSelected without a null check and rely on this
        // subscription.
        onSkillSelected += selectSkill;

		for (int i = 0; i < mSkillButtons.Length; ++i)
		{
			// We will have to be using the value, so give ourselves a local ordinate copy of it
			// This is necessary for closure and is known as 'ensuring closure'
			int j = i;
			
			// Grab the skill button
			SkillButtonBehaviour skillButton = mSkillButtons[i];

			// Set up button animation
			skillButton.SetPressDuration(mPressDuration);
			skillButton.SetPressedScale(mPressedScale);

			// Add a onClick event
			skillButton.AddListener_onClick(delegate
			{
				onSkillSelected(j, true);
			});
			// Setup long press
			skillButton.AddListener_onLongPress(delegate
			{
				showTooltip(j);
			});
        }

		// Tapping the tooltip dismisses it. The box starts hidden.
		mSkillToolTip.onTooltipTapped += dismissTooltip;
		mSkillToolTip.boxTransform.gameObject.SetActive(false);
	}

	private void selectSkill(int skillID, bool userInitiated)
    {
        mSeletedIndex = skillID;
        setSkillSelected(userInitiated);
        if (userInitiated)
        {
            tutorialSkillSelected = true;
        }
    }

    private void setSkillSelected(bool userInitiated)
    {
        // Destroy our current skill selection indicator, if it exists
        if (mSelectionIndicator != null)
        {
            // Destroy takes effect at the end of the frame.
            Destroy(mSelectionIndicator.gameObject);
        }

		// Make sure we have a selection indicator to spawn
		// Make sure the selected index is in legal bounds
		if (mSelectionIndicatorPrefab != null && mSeletedIndex < mSkillButtons.Length)
		{
			// Spawn the selection indicator
			GameObject go = Instantiate(mSelectionIndicatorPrefab) as GameObject;
			mSelectionIndicator = go.GetComponent<SelectedSkillBehaviour>();

			// It should be a child of the display which contains our selected skill button
			mSelectionIndicator.mRectTransform.SetParent(mSkillButtons[mSeletedIndex].mRectTransform, false);
			// It should also be the first child, so the icon is drawn on top of it
			mSelectionIndicator.mRectTransform.SetSiblingIndex(0);

            // Show the description of the selected skill
            if (!IntroTutorialManager.hideAutoSkillDescription)
            {
                showTooltip(mSeletedIndex);
            }
        }
	}
    
    private void showTooltip(int skillID)
    {
		 // Do not hide the tooltip which is about to be revealed
		CancelInvoke();

		// Position the tool tip as the value of the left side of the last skill button, plus its width, plus some offset
		// This results in the tool tip to the right of the last button

		RectTransform buttonRect = mSkillButtons[mSkillData.Count - 1].GetComponent<RectTransform>();
        float toolTipX = buttonRect.offsetMin.x + buttonRect.sizeDelta.x + 15.0f + mSkillToolTip.boxTransform.sizeDelta.x / 2;

        mSkillToolTip.ShowSkill(mSkillData[skillID], toolTipX);
		// Invoke counts scaled time, so scaling the delay keeps about 5 real seconds. At time
		// scale 2 it waits 10 scaled seconds.
		Invoke("dismissTooltip", 5.0f * Time.timeScale);
    }

    public void dismissTooltip()
    {
        mSkillToolTip.FadeOut();
    }
}
