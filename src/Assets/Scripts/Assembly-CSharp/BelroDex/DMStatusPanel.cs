using Core;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class DMStatusPanel: MonoBehaviour {

	public SpriteSwapper m_SpriteSwapper;

	[SerializeField] TooltipButton m_TooltipButton;

	List<Effect> m_StatusEffects;

	public void Initialize(List<Effect> statusEffects) {
		// Stored before the null/empty check, so GetStatusEffects returns whatever was passed in,
		// including null or an empty list.
		m_StatusEffects = statusEffects;

		if (statusEffects == null || statusEffects.Count == 0) {
			Debug.LogError("No effects given");
			return;
		}

		Effect firstEffect = m_StatusEffects[0];

		if (firstEffect.isPetEffect) {
			// Use pet info instead
			Pet pet = firstEffect.caster.character.pet;
			m_SpriteSwapper.SetSprite(pet.image);
			m_TooltipButton.SetCustomTooltip(
				firstEffect.tooltipTitle.ToUpper(),
				pet.name + " Pet" + "\n" + firstEffect.tooltipDescription + "\n"
				+ firstEffect.tooltipDurationText,
				pet.image);
		}
		else {
			m_SpriteSwapper.SetSprite(firstEffect.effectType.iconImage);
      
			// Before we display the description text, check for difference in effects, this may happen
			// for certain effects like poison
			bool hasDifferentDuration = m_StatusEffects.Any(x => x.tooltipDurationText != firstEffect.tooltipDurationText);

			string tooltipText = string.Empty;
			foreach (Effect e in m_StatusEffects) {
				// Every entry after the first is preceded by a newline, so the entries form one
				// block with no leading blank line.
				if (e != firstEffect) {
					tooltipText += "\n";
				}

				// Example with two effects: equal durations give "descA\ndescB\ndur", and
				// differing durations give "descA\ndurA\ndescB\ndurB".
				tooltipText += e.tooltipDescription + (hasDifferentDuration ? "\n" + e.tooltipDurationText : string.Empty);
			}

			// If there are no duration differences, show the duration after the entire description
			if (!hasDifferentDuration) {
				tooltipText += "\n" + firstEffect.tooltipDurationText;
			}

			m_TooltipButton.SetCustomTooltip(firstEffect.tooltipTitle.ToUpper(), tooltipText, firstEffect.effectType.iconImage);
		}
	}

	public List<Effect> GetStatusEffects() {
		return m_StatusEffects;
	}
}
