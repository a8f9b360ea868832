/*
 * Shows a hero's HP, damage, defense and speed alongside the bonus from awakening. SetStats can
 * show the values at once, or it can start an animation that Update plays frame by frame. In the
 * animation, each stat counts up from its level-only value to its full value with flash effects,
 * and the bonus labels appear only when the count has finished.
 */
using UnityEngine;
using UnityEngine.UI;

public class subMenu_AwakenStatsBonus : MonoBehaviour
{
	/// <summary>
	/// SetStats and Update index entries 0–3 of both arrays, so each needs at least four labels.
	/// </summary>
	public Text[] m_CharAttributes = new Text[0];
	public Text[] m_AwakenAttributes = new Text[0];
	/// <summary>
	/// Minimum accumulated time, in seconds, between flash effects on rising stats.
	/// </summary>
	private const float m_EffectSpawnTimeMax = 0.2f;
	private bool m_Animating;
	private bool m_StatsPopped;
	private int[] m_CharAttributesTarget = new int[0];
	private int[] m_CharAttributesCurrent = new int[0];
	private float m_EffectSpawnTime;
	private Character c;

	public void SetStats(Character c, bool animate)
	{
		this.c = c;

		// The arrays are sized from the label count, but only the first four entries are filled;
		// any extra entries stay at 0.
		m_CharAttributesTarget = new int[m_CharAttributes.Length];
		m_CharAttributesCurrent = new int[m_CharAttributes.Length];

		m_CharAttributesCurrent[0] = Mathf.RoundToInt(c.maxHPLevelOnly);
		m_CharAttributesCurrent[1] = Mathf.RoundToInt(c.damageLevelOnly);
		m_CharAttributesCurrent[2] = Mathf.RoundToInt(c.defenseRating);
		m_CharAttributesCurrent[3] = Mathf.RoundToInt(c.Speed);

		if (!animate)
		{
			m_CharAttributes[0].text = m_CharAttributesCurrent[0].ToString();
			m_CharAttributes[1].text = m_CharAttributesCurrent[1].ToString();
			m_CharAttributes[2].text = m_CharAttributesCurrent[2].ToString();
			m_CharAttributes[3].text = m_CharAttributesCurrent[3].ToString();

			// Bonus equals full value minus level-only value. Defense and speed always show "+0".
			m_AwakenAttributes[0].text = "+" + (c.maxHP - c.maxHPLevelOnly);
			m_AwakenAttributes[1].text = "+" + (c.damage - c.damageLevelOnly);
			m_AwakenAttributes[2].text = "+" + 0;
			m_AwakenAttributes[3].text = "+" + 0;
		}
		else
		{
			// Targets are the full values, so the count climbs by exactly the awaken bonus.
			m_CharAttributesTarget = new int[m_CharAttributes.Length];
			m_CharAttributesTarget[0] = Mathf.RoundToInt(c.maxHP);
			m_CharAttributesTarget[1] = Mathf.RoundToInt(c.damage);
			m_CharAttributesTarget[2] = Mathf.RoundToInt(c.defenseRating);
			m_CharAttributesTarget[3] = Mathf.RoundToInt(c.Speed);

			// Bonus labels stay blank until Update finishes counting.
			m_AwakenAttributes[0].text = string.Empty;
			m_AwakenAttributes[1].text = string.Empty;
			m_AwakenAttributes[2].text = string.Empty;
			m_AwakenAttributes[3].text = string.Empty;
		}

		m_StatsPopped = false;
		m_Animating = animate;
	}

	private void Update ()
	{
		if (m_Animating)
		{
			// Cleared first and set again only while some stat is still below its target, so the
			// animation stops on the frame after every stat arrives.
			m_Animating = false;
			m_EffectSpawnTime += Time.deltaTime;

			for (int i = 0; i < m_CharAttributes.Length; i++)
			{
				if (m_CharAttributesCurrent[i] < m_CharAttributesTarget[i])
				{
					m_Animating = true;
					// Rises by one per frame, so a 40-point gap takes 40 frames no matter the
					// frame rate.
					m_CharAttributesCurrent[i]++;

					if (m_EffectSpawnTime > m_EffectSpawnTimeMax)
					{
						VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.magicPurpleFlashSmall, m_CharAttributes[i].rectTransform, default(Vector3), 5);
					}
				}
			}

			// Reset after the loop so that every stat still rising in that frame gets its flash.
			if (m_EffectSpawnTime > m_EffectSpawnTimeMax)
			{
				m_EffectSpawnTime = 0f;
			}

			m_CharAttributes[0].text = m_CharAttributesCurrent[0].ToString();
			m_CharAttributes[1].text = m_CharAttributesCurrent[1].ToString();
			m_CharAttributes[2].text = m_CharAttributesCurrent[2].ToString();
			m_CharAttributes[3].text = m_CharAttributesCurrent[3].ToString();

			// Runs once per SetStats call: it flashes the bonus labels and then fills them in.
			if (!m_Animating && !m_StatsPopped)
			{
				m_StatsPopped = true;

				for (int i = 0; i < m_AwakenAttributes.Length; i++)
				{
					VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.magicPurpleFlashDouble, m_AwakenAttributes[i].rectTransform, new Vector3(0f, 0.45f, 0f), 5);
				}

				m_AwakenAttributes[0].text = "+" + (c.maxHP - c.maxHPLevelOnly);
				m_AwakenAttributes[1].text = "+" + (c.damage - c.damageLevelOnly);
				m_AwakenAttributes[2].text = "+" + 0;
				m_AwakenAttributes[3].text = "+" + 0;
			}
		}
	}
}
