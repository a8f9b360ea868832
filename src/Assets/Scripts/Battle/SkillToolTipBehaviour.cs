/*
 * Shows one tooltip box for either a skill or a status effect: it fills in the name, description
 * and cooldown or duration text, places the box, then plays a scale "bloop" tween that starts from
 * a quarter of the box's scale. Awake caches the box's CanvasGroup and left offset, and ShowSkill
 * uses that offset to keep the box on screen. ShowEffect replaces the cached CanvasGroup with one
 * found from the box upward, and FadeOut later fades whichever group was cached last. Taps on the
 * tooltip are passed on through onTooltipTapped.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class SkillToolTipBehaviour : MonoBehaviour {

	public Text skillNameText;
	public Text skillDescriptionText;
	public Text skillCooldownText;
	public SpriteSwapper iconCircle;
	public SpriteSwapper icon;

	public RectTransform boxTransform;
	CanvasGroup canvasGroup;
	float leftPadding;

	public float bloopDuration = 0.2f;
	public float bloopOvershoot = 1.1f;
	public Ease bloopEase = Ease.OutBack;

	public event TooltipTapped onTooltipTapped;
	public delegate void TooltipTapped();

	public Color m_PositiveColor;
	public Color m_NegativeColor;


	public void Awake ()
	{
		canvasGroup = boxTransform.GetComponent<CanvasGroup> ();
		// Left offset of the box from its anchors, used as the minimum margin in ShowSkill.
		leftPadding = boxTransform.offsetMin.x;
	}

	#region UI Callbacks
	public void OnPointerDown ()
	{
		onTooltipTapped ();
	}
	#endregion

	#region Public APIs
	public void ShowSkill (Skill skill, float x)
	{
		boxTransform.gameObject.SetActive (true);

		// Shift the anchored location of the tooltip around a bit if it's too close to the
		// left edge.
		float newPos = x;
		// The box's center must sit at least half its width plus the margin from the left. For
		// example, a margin of 20 and a width of 300 give a minimum of 170, so x = 100 becomes
		// 170.
		if (newPos < leftPadding + boxTransform.sizeDelta.x/2)  {
			newPos = leftPadding + boxTransform.sizeDelta.x/2;
		}
		boxTransform.anchoredPosition = new Vector2 (newPos, boxTransform.anchoredPosition.y);

		// Set the text.
		skillNameText.text = skill.displayName.ToUpper ();
		skillDescriptionText.text = skill.description;
		if (skill.cooldown > 0) {
			skillCooldownText.gameObject.SetActive (true);
			skillCooldownText.text = string.Format ("Cooldown: {0} turns", skill.cooldown);
		} else {
			skillCooldownText.gameObject.SetActive (false);
		}

		canvasGroup.alpha = 1;
		// Completing any running tween first puts localScale back to full size before it is read.
		// Without this, a re-show during the bloop would capture a shrunken scale as the target.
		boxTransform.DOKill (true);
		Vector3 originalScale = boxTransform.localScale;
		boxTransform.localScale *= 0.25f;
		boxTransform.DOScale (originalScale, bloopDuration).SetEase (bloopEase, bloopOvershoot);
	}

	public void ShowEffect (Effect effect, RectTransform sourceRT)
	{
		string uppercaseEffectName = effect.effectType.displayName.ToUpper ();
		// The effect name may contain a "{1}" placeholder, which is filled with the effect's
		// property.
		skillNameText.text = uppercaseEffectName.Replace ("{1}", effect.property);
		string effectDescription = effect.effectType.description;

		// Effects that come from the caster's pet passive are prefixed with the pet's name.
		if (effect.caster.character.pet != null && effect.sourceSkill.id == effect.caster.character.pet.passiveSkill.id) {
			effectDescription = effect.caster.character.pet.name + " - " + effectDescription;
		}

		if (effect.type == EffectType.Buff || effect.type == EffectType.Debuff) {
			StatChangeEffect sEffect = (StatChangeEffect) effect;
			// The fraction is shown as an unsigned percentage with at most one decimal: -0.25
			// shows as "25" and 0.1234 shows as "12.3".
			effectDescription = effectDescription.Replace ("{0}", Mathf.Abs (sEffect.fraction * 100).ToString ("0.#"));
		}

		skillDescriptionText.text = effectDescription;

		if (effect.isPermanent) {
			skillCooldownText.text = string.Format ("Passive", effect.duration);
		} else {
			skillCooldownText.text = string.Format ("Duration: {0} turns", effect.duration);
		}

		boxTransform.gameObject.SetActive (true);
		Vector2 newPos = SwitchToRectTransform (sourceRT, GetComponent<RectTransform>());
		// Lifts the tooltip 35 units above the source's converted position.
		newPos.y += 35;
		float newPosX = newPos.x; 
		boxTransform.anchoredPosition = new Vector2 (newPosX, newPos.y);

		if (iconCircle != null && icon != null) {
			iconCircle.gameObject.SetActive(true);
			icon.SetSprite(effect.effectType.iconImage);
			iconCircle.myImg.color = (effect.effectType.isBeneficial) ? m_PositiveColor : m_NegativeColor;
		}

		// Later FadeOut calls use this group.
		canvasGroup = boxTransform.GetComponentInParent<CanvasGroup> ();
		canvasGroup.alpha = 1;
		boxTransform.DOKill (true);
		Vector3 originalScale = boxTransform.localScale;
		boxTransform.localScale *= 0.25f;
		// SetUpdate(true) runs the tween on unscaled time, so it still plays while the game's time
		// scale is zero.
		boxTransform.DOScale (originalScale, bloopDuration).SetEase (bloopEase, bloopOvershoot).SetUpdate(true);
	}

	/// <summary>
	/// Takes the screen point of the "from" rect's position, using a null camera, adds its
	/// pivot-derived offset, and converts the result into the local space of "to". It then
	/// subtracts the pivot-derived offset of "to".
	/// </summary>
	public static Vector2 SwitchToRectTransform (RectTransform from, RectTransform to)
	{
		Vector2 localPoint;
		Vector2 fromPivotDerivedOffset = new Vector2(from.rect.width * from.pivot.x + from.rect.xMin, from.rect.height * from.pivot.y + from.rect.yMin);
		
		Vector2 screenP = RectTransformUtility.WorldToScreenPoint(null, from.position);
		
		screenP += fromPivotDerivedOffset;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(to, screenP, null, out localPoint);
		
		Vector2 pivotDerivedOffset = new Vector2(to.rect.width * to.pivot.x + to.rect.xMin, to.rect.height * to.pivot.y + to.rect.yMin);
		return localPoint - pivotDerivedOffset;
	}

	public void FadeOut ()
	{
		// The fade takes 0.15 seconds on unscaled time, and the box is deactivated only after it
		// completes.
		canvasGroup.DOFade (0, 0.15f).SetUpdate (true).OnComplete (() => {
			boxTransform.gameObject.SetActive (false);
		});
	}
	#endregion

	#region Unity API
	/// <summary>
	/// The box's active state follows this component's enabled state.
	/// </summary>
	void OnEnable ()
	{
		boxTransform.gameObject.SetActive (true);
	}

	void OnDisable ()
	{
		boxTransform.gameObject.SetActive (false);
	}
	#endregion

	#region Utils
	void HideTooltip ()
	{
		boxTransform.gameObject.SetActive (false);
	}
	#endregion
}
