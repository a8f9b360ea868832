/*
 * Briefly shows the name and icon of a used skill: it fades in over 0.25 s, holds for 0.75 s,
 * fades out over 0.25 s, then deactivates itself.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
public class SkillActivationPanelBehaviour : MonoBehaviour
{
    public Image skillIcon;
    public Text skillName;
	private CanvasGroup canvasGroup;

    public void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void ShowSkill(Skill skill)
    {
		// Skills with any damaging effect based on attack power are never shown.
		if (skill.staticEffects.Exists(x => x.doesDamage && x.statSource == StatType.attackPower))
			return;

        // Activating first also runs Awake on a never-activated object, so canvasGroup is set
        // before use.
        gameObject.SetActive(true);
        canvasGroup.alpha = 0.0f;
	    
        skillName.text = skill.displayName;
        skillIcon.GetComponent<SpriteSwapper>().SetSprite(ResourcePaths.PATH_SKILL_ICONS + skill.img);

		Sequence pulseSequence = DOTween.Sequence();

		pulseSequence.Append(canvasGroup.DOFade(1.0f, 0.25f));
		pulseSequence.AppendInterval(0.75f);
		pulseSequence.Append(canvasGroup.DOFade(0.0f, 0.25f));
		pulseSequence.OnComplete(() => gameObject.SetActive(false));
	}
}
