/*
 * Animates a horizontal bar toward a fill level given as a fraction of the bar. Fill and Drain
 * change the logical level and the percentage text at once and record how much visible movement is
 * still owed, with pending fill and drain cancelling each other. Update then moves the fill
 * image's right edge by mChangeRate of the empty image's width each frame until that amount is
 * used up.
 */
using UnityEngine;
using UnityEngine.UI;


public class ProgressBarBehaviour : MonoBehaviour
{
    public GameObject mFullImage = null;
    public GameObject mEmptyImage = null;
    public GameObject mProgressText = null;

    /// <summary>
    /// Fraction of the bar moved per frame. With the default of 0.01, a full sweep takes 100
    /// frames.
    /// </summary>
    public float mChangeRate = 0.01f;
    public bool mSetAsFirstSibling = true;
    public bool m_AllowColorChange = true;

    float mCurrentFill = 0.0f;
    public float CurrentFillTarget { get { return currentFillTarget; } }

    float mBorderFlashTimer = -1.0f;

    /// <summary>
    /// Visible movement still owed, as a fraction of the bar. -1, or any value not above zero,
    /// means nothing is pending.
    /// </summary>
    float mPercentFilled = -1;
    float mPercentDrained = -1;

    float mMaximumFill = 1.0f;

    RectTransform fillTransform;
    RectTransform emptyTransform;

    RectTransform barTransform;

    Image fillImage;

    float currentFillTarget;

    /// <summary>
    /// Example: at 0.2, a target of 0.7 calls Fill(0.5), and an equal target does nothing.
    /// </summary>
    public void SetCurrentFill(float amount) {
        currentFillTarget = amount;
        if(mCurrentFill < amount) {
            Fill(amount - mCurrentFill);
        }else if(mCurrentFill > amount) {
            Drain(mCurrentFill - amount);
        }
    }

    public void Fill(float amount) {
        // Clamped so the level never goes above the maximum, which stays 1.
        amount = Mathf.Min(mMaximumFill - mCurrentFill, amount);
        // With nothing pending this is just the amount; otherwise the amount is added to the
        // pending fill. Pending drain then cancels it: a drain of 0.3 against a fill of 0.1 leaves
        // the fill at -0.2 (none) and the drain at 0.2.
        mPercentFilled = Mathf.Max(amount / mMaximumFill, (mPercentFilled + amount)/mMaximumFill);
        if(mPercentDrained > 0)
        {
            mPercentFilled -= mPercentDrained;
            mPercentDrained = (mPercentFilled < 0)? -mPercentFilled : -1;
        }

        mCurrentFill += amount;
        if(mProgressText != null) {
            Text text = mProgressText.GetComponent<Text>();
            // For example, 0.456 shows "46%" and 0.05 shows "05%".
            text.text = string.Format("{0:00}%", mCurrentFill / mMaximumFill * 100);
        }
    }

    public void Drain(float amount) {
        amount = Mathf.Min(mCurrentFill, amount);
        mPercentDrained = Mathf.Max(amount / mMaximumFill, (mPercentDrained + amount)/mMaximumFill);
        if(mPercentFilled > 0)
        {
            mPercentDrained -= mPercentFilled;
            mPercentFilled = (mPercentDrained < 0)? -mPercentDrained : -1;
        }

        mCurrentFill -= amount;
        if(mProgressText != null) {
            Text text = mProgressText.GetComponent<Text>();
            text.text = string.Format("{0:00}%", mCurrentFill / mMaximumFill * 100);
        }
    }

    void Start() {
        if(mSetAsFirstSibling) {
            RectTransform thisTransform = gameObject.GetComponent<RectTransform>();
            if(thisTransform != null) {
                thisTransform.SetAsFirstSibling();
            }
        }
    }

    void Awake() {
        mCurrentFill = 0;

        fillTransform = mFullImage.GetComponent<RectTransform>();

        emptyTransform = mEmptyImage.GetComponent<RectTransform>();

        //Fill the border
        fillTransform.offsetMax = new Vector2(-emptyTransform.offsetMin.x - emptyTransform.rect.width, fillTransform.offsetMax.y);
    }

    void Update()
    {
        if(barTransform == null) {
            barTransform = gameObject.GetComponent<RectTransform>();
        }
        if(fillTransform == null) {
            fillTransform = mFullImage.GetComponent<RectTransform>();
        }

        if(fillImage == null) {
            fillImage = mFullImage.GetComponent<Image>();
        }

        if(emptyTransform == null) {
            emptyTransform = mEmptyImage.GetComponent<RectTransform>();
        }

        // Pending fill goes first, and drain only animates once no fill is owed. The last step
        // uses the remainder and resets the pending value to -1.
        if(mPercentFilled > 0)
        {
            float change = mChangeRate;
            if(mPercentFilled < change)
            {
                change = mPercentFilled;
                mPercentFilled = -1;
            }
            else
            {
                mPercentFilled -= change;
            }

            fillTransform.offsetMax += new Vector2(change * emptyTransform.rect.width, 0);
            // Stops the fill edge from passing the empty image's right edge.
            if(fillTransform.offsetMax.x > emptyTransform.offsetMax.x)
            {
                fillTransform.offsetMax = new Vector2(emptyTransform.offsetMax.x, fillTransform.offsetMax.y);
            }
        }else if(mPercentDrained > 0)
        {
            float change = mChangeRate;
            if(mPercentDrained < change)
            {
                change = mPercentDrained;
                mPercentDrained = -1;
            }
            else
            {
                mPercentDrained -= change;
            }

            // The tint only changes while draining. For example, a bar a quarter full blends
            // mostly toward red.
            if(m_AllowColorChange) { fillImage.color = Color.Lerp(Color.red, Color.green, mCurrentFill / mMaximumFill); }

            fillTransform.offsetMax -= new Vector2(change * emptyTransform.rect.width, 0);
        }
    }
}
