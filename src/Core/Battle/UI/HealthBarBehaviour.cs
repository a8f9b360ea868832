/*
 * Drives a screen-space health bar that follows a world transform. Heal and Damage update the
 * numbers and text at once, flash the border, and queue the change as a fraction of maximum
 * health. Update then animates the bar toward that change a little each frame. Pending gains and
 * losses cancel each other, and a value at or below zero means nothing is pending.
 */
using UnityEngine;
using UnityEngine.UI;
public class HealthBarBehaviour : MonoBehaviour {
    public Transform mTargetTransform;

    public GameObject mHealthImage = null;
    public GameObject mMissingHealthImage = null;
    public GameObject mHealthText = null;
    public GameObject mBorderImage = null;

    public Vector3 mOffset = Vector3.zero;

    private float mCurrentHealth;
    public float mHealthChangeRate = 0.01f;
    public float mBorderFlashTime = 0.5f;

    public float mFullScaleDstance = 10.0f;

    private float mBorderFlashTimer = -1.0f;
    /// <summary>
    /// Pending bar movement as fractions of maximum health; -1 is the usual marker for none.
    /// </summary>
    private float mPercentHealthGained = -1.0f;
    private float mPercentHealthLost = -1.0f;
    private float mMaximumHealth = 100.0f;

    public void SetMaximumHealth(float amount)
    {
        // Keeps the same health fraction: 50 of 100 becomes 100 of 200. The text and the bar are
        // left unchanged.
        float oldMaximumHealth = mMaximumHealth;
        mMaximumHealth = amount;
        float ratio = amount / oldMaximumHealth;
        mCurrentHealth = mCurrentHealth * ratio;
    }

    public void SetCurrentHealth(float amount)
    {
        // Equal values change nothing; otherwise the difference goes through Heal or Damage so the
        // animation and the flash play.
        if (mCurrentHealth < amount)
        {
            Heal(amount - mCurrentHealth);
        }
        else if (mCurrentHealth > amount)
        {
            Damage(mCurrentHealth - amount);
        }
    }

    public void Heal(float amount)
    {
        Text healthText = mHealthText.GetComponent<Text>();
        amount = Mathf.Min(mMaximumHealth - mCurrentHealth, amount);
        // Adds to any pending gain, or starts fresh when the old value is -1. For example, with a
        // loss of 0.2 pending, a heal of 10 out of 100 gives a gain of 0.1, then 0.1 - 0.2 = -0.1,
        // so the loss becomes 0.1 and the negative gain counts as none.
        mPercentHealthGained = Mathf.Max(amount / mMaximumHealth, mPercentHealthGained + amount / mMaximumHealth);
        if (mPercentHealthLost > 0.0f)
        {
            mPercentHealthGained -= mPercentHealthLost;
            mPercentHealthLost = mPercentHealthGained < 0.0f ? -mPercentHealthGained : -1.0f;
        }
        mCurrentHealth += amount;
        // "00" rounds to a whole number with at least two digits, so 7 shows as "07".
        healthText.text = mCurrentHealth.ToString("00") + " / " + mMaximumHealth.ToString("00");
        FlashBorder(0.0f, 0.75f, 0.0f);
    }

    public void Damage(float amount)
    {
        Text healthText = mHealthText.GetComponent<Text>();
        amount = Mathf.Min(mCurrentHealth, amount);
        mPercentHealthLost = Mathf.Max(amount / mMaximumHealth, mPercentHealthLost + amount / mMaximumHealth);
        if (mPercentHealthGained > 0.0f)
        {
            mPercentHealthLost -= mPercentHealthGained;
            mPercentHealthGained = mPercentHealthLost < 0.0f ? -mPercentHealthLost : -1.0f;
        }
        mCurrentHealth -= amount;
        healthText.text = mCurrentHealth.ToString("00") + " / " + mMaximumHealth.ToString("00");
        FlashBorder(0.75f, 0.0f, 0.0f);
    }

    private void FlashBorder(float r,float g,float b)
    {
        Image borderImage = mBorderImage.GetComponent<Image>();
        mBorderFlashTimer = mBorderFlashTime / 2.0f;
        // Fades to the flash color over half the flash time; Update fades back to white over the
        // other half.
        borderImage.CrossFadeColor(new Color(r, g, b), mBorderFlashTime / 2.0f, false, false);
    }

	void Awake ()
    {
        mCurrentHealth = mMaximumHealth;
    }

	void Update ()
    {
        RectTransform healthRectTransform = gameObject.GetComponent<RectTransform>();
        RectTransform healthImagetranform = mHealthImage.GetComponent<RectTransform>();
        Image healthImage = mHealthImage.GetComponent<Image>();
        RectTransform missingHealthRectTransform = mMissingHealthImage.GetComponent<RectTransform>();
        Image borderImage = mBorderImage.GetComponent<Image>();
       
        if (mTargetTransform != null)
        {
            healthRectTransform.position = Camera.main.WorldToScreenPoint(mTargetTransform.position + mOffset);

            Vector3 pos1 = Camera.main.WorldToScreenPoint(mTargetTransform.position);
            Vector3 pos2 = Camera.main.WorldToScreenPoint(mTargetTransform.position + Camera.main.transform.right);

            Vector3 dist1 = Camera.main.WorldToScreenPoint(Camera.main.transform.position + mFullScaleDstance * Camera.main.transform.forward);
            Vector3 dist2 = Camera.main.WorldToScreenPoint(Camera.main.transform.position + mFullScaleDstance * Camera.main.transform.forward + Camera.main.transform.right);

            // Compares the on-screen length of one world unit at the target with that at
            // mFullScaleDstance in front of the camera, so the bar has scale 1 at that distance
            // and grows when closer.
            float scale = Vector3.Distance(pos1, pos2) / Vector3.Distance(dist1, dist2);
            healthRectTransform.localScale = new Vector3(scale, scale, 1.0f);
        }

        // Only one of flash, gain or loss runs per frame, in that order. Each frame moves at most
        // mHealthChangeRate of maximum health, whatever the frame time; at 0.01, a gain of 0.25
        // takes 25 frames.
        if (mBorderFlashTimer > 0.0f)
        {
            mBorderFlashTimer -= Time.deltaTime;
            if (mBorderFlashTimer < 0.0f)
            {
                borderImage.CrossFadeColor(new Color( 1.0f, 1.0f, 1.0f ), mBorderFlashTime / 2.0f, false, false);
                mBorderFlashTimer = -1.0f;
            }
        }
        else if (mPercentHealthGained > 0)
        {
            float healthCanBeDone = mHealthChangeRate;
            if (mPercentHealthGained < healthCanBeDone)
            {
                healthCanBeDone = mPercentHealthGained;
                mPercentHealthGained = -1.0f;
            }
            else
            {
                mPercentHealthGained -= healthCanBeDone;
            }

            healthImage.color += new Color(-healthCanBeDone,healthCanBeDone,0);
            // The missing-health rect's width stands for the full bar, so that width times the
            // fraction is how far the fill edge moves.
            healthImagetranform.offsetMax += new Vector2(healthCanBeDone * missingHealthRectTransform.rect.width, 0.0f);
        }
        else if (mPercentHealthLost > 0)
        {
            float healthCanBeDone = mHealthChangeRate;
            if (mPercentHealthLost < healthCanBeDone)
            {
                healthCanBeDone = mPercentHealthLost;
                mPercentHealthLost = -1.0f;
            }
            else
            {
                mPercentHealthLost -= healthCanBeDone;
            }

            healthImage.color += new Color(healthCanBeDone,-healthCanBeDone,0);
            healthImagetranform.offsetMax -= new Vector2(healthCanBeDone * missingHealthRectTransform.rect.width, 0.0f);
        }
    }
}
