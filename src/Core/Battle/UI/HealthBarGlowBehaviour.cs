/*
 * Shows a pulsing glow over part of a health bar for a previewed heal, damage or deathblow.
 * SetRange places the glow over a fractional span of the container, and SetHeal and SetDamage
 * choose which images show. UpdateVisibility keeps the object active only while either stored
 * amount exceeds Core.Util.LOW_PRECISION_EPSILON.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
public class HealthBarGlowBehaviour : MonoBehaviour
{
	public Image healGlowImage;
	public Image damageGlowImage;
	public Image iconGlowImage;
	public RectTransform container;
	public RectTransform bounds;
	public CanvasGroup canvasGroup;

	public enum GlowState
	{
		PotentialHeal,
		PotentialDamage,
		Deathblow
	}

    private GlowState glowState;
    private float damageAmount;
    private float healAmount;

	public void Awake()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0.0f;

		// Fades the canvas group up to 0.5 and back down in 1.25 seconds, looping forever (-1).
		// SetUpdate(true) makes it ignore Time.timeScale.
		Sequence pulseSequence = DOTween.Sequence();
		pulseSequence.Append(canvasGroup.DOFade(0.5f, 0.5f));
		pulseSequence.AppendInterval(0.25f);
		pulseSequence.Append(canvasGroup.DOFade(0.0f, 0.5f));
		pulseSequence.SetLoops(-1);
		pulseSequence.SetUpdate(true);

		gameObject.SetActive(false);
    }

    public void SetRange(float lowerBound, float upperBound)
    {
        lowerBound = Mathf.Max(lowerBound, 0.0f);
		upperBound = Mathf.Min(upperBound, 1.0f);

		// For example, bounds of 0.2 to 0.6 in a 200-wide container give a left offset of 40 and a
		// right offset of -80.
		bounds.offsetMin = new Vector2(lowerBound * container.rect.width, bounds.offsetMin.y);
        bounds.offsetMax = new Vector2(-(1.0f - upperBound) * container.rect.width, bounds.offsetMax.y);
	}

    public void SetHeal(float amount)
    {
        healAmount = amount;
        if (healAmount > Core.Util.LOW_PRECISION_EPSILON)
        {
            healGlowImage.color = new Color(119.0f / 255.0f, 255.0f / 255.0f, 47.0f / 255.0f);//Healing in Heroes is a strong green
            healGlowImage.gameObject.SetActive(true);

			damageGlowImage.gameObject.SetActive(false);
			iconGlowImage.gameObject.SetActive(false);
        }
		// Both amounts are kept, so setting one to zero leaves the object shown while the other is
		// still above the epsilon.
		UpdateVisibility();
    }

    public void SetDamage(float amount, bool isDeathblow)
    {
        damageAmount = amount;
        if (damageAmount > Core.Util.LOW_PRECISION_EPSILON)
        {
            damageGlowImage.color = new Color(255.0f / 255.0f, 49.0f / 255.0f, 49.0f / 255.0f);//Damage in Heroes is a strong red

			healGlowImage.gameObject.SetActive(false);
            damageGlowImage.gameObject.SetActive(true);
            
            // The icon glow appears only for a deathblow, and it takes the damage color.
            if (isDeathblow)
            {
                iconGlowImage.color = damageGlowImage.color;
                iconGlowImage.gameObject.SetActive(true);
            }
            else
				iconGlowImage.gameObject.SetActive(false);
        }
		UpdateVisibility();
	}
    private void UpdateVisibility()
    {
		bool isActive = damageAmount > Core.Util.LOW_PRECISION_EPSILON || healAmount > Core.Util.LOW_PRECISION_EPSILON;
		gameObject.SetActive(isActive);
	}
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
