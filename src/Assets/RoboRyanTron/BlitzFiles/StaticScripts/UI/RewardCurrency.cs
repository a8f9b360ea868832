/*
 * Animates a currency reward. Init sets the starting balance and the amount to add. Repeated
 * UpdateCurrency calls with a progress value move part of that amount into the balance. Update
 * redraws both labels each frame, and effect prefabs spawn at a locator as the amount grows and on
 * completion.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardCurrency : MonoBehaviour
{
    public GameObject m_TickEffectPrefab;
    public GameObject m_FinishedEffectPrefab;
    public int m_CurrencyPerEffect =100;

    public RectTransform m_EffectsLocator;
    public int m_Type;
    public Text m_BaseCurrency;
    public Text m_AddCurrency;

    private long mCurrency;
    private long mNewCurrency;
    private long mDeltaCurrency;
    private long mAccum;

    void Update()
    {
        m_BaseCurrency.text = (mCurrency + mDeltaCurrency).ToString();
        // The "+N" label shows what is still to add and hides once less than one remains.
        if(mNewCurrency - mDeltaCurrency<1)
        {
            m_AddCurrency.gameObject.SetActive(false);
        }
        else
        {
            m_AddCurrency.gameObject.SetActive(true); 
            m_AddCurrency.text = "+" + (mNewCurrency - mDeltaCurrency);
        }
    }

    public void UpdateCurrency(float delta)
    {
        // Because progress is scaled by 1.2 before clamping, about 0.83 already transfers
        // everything; for example, 0.5 of 500 gives 0.6 × 500 = 300.
        delta *= 1.2f;
        long delta_currency = Mathf.RoundToInt(Mathf.Clamp01(delta) * mNewCurrency);
        mAccum += (delta_currency - mDeltaCurrency);
        if (mAccum > m_CurrencyPerEffect )
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            // Without a world camera no tick effect spawns and mAccum is not reset, so it keeps
            // growing.
            if (canvas != null && canvas.worldCamera != null)
            {
                GameObject effectsTick = Instantiate(m_TickEffectPrefab);
                effectsTick.transform.position = m_EffectsLocator.position;
                mAccum =0;
            }
        }

        // The finished effect fires only on a call that reaches the full amount from a lower one.
        if (delta_currency == mNewCurrency && delta_currency != mDeltaCurrency)
        {
            GameObject effectsFinal = Instantiate(m_FinishedEffectPrefab);
            effectsFinal.transform.position = m_EffectsLocator.position;            
        }

        mDeltaCurrency = delta_currency;
    }

    public void Init(long currency, long newCurrency)
    {
        if (currency < 0)
        {
            mCurrency = 0;
        }
        else
        {
            mCurrency = currency;
        }
        m_BaseCurrency.text = mCurrency.ToString();
        mNewCurrency = newCurrency;
        if (mNewCurrency < 1)
        {
            m_AddCurrency.gameObject.SetActive(false);
        }
        else
        {
            m_AddCurrency.gameObject.SetActive(true);
            m_AddCurrency.text = "+" + mNewCurrency;
        }
    }
}
