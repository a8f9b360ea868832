/*
 * Pools reticle objects built from one prefab: a single turn indicator made in Awake and hidden,
 * and a list of target indicators grown on demand and reused. addIndicator moves the turn
 * indicator onto the acting character. addTargetIndicators hides all target indicators, then
 * places one per target with a selected or unselected reticle. Awake must run first, because the
 * other methods use turnIndicator and targetIndicators without creating them; CleanUp destroys
 * both kinds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CharIndicatorManager : MonoBehaviour
{
    #region Public Variables

    public GameObject indicatorPrefab;

    #endregion

    #region Private Variables

    GameObject turnIndicator;
    List<GameObject> targetIndicators;

    int count;
    #endregion


    public CharIndicatorManager()
    {
    }

    /// <summary>
    /// Destroys every pooled indicator and empties the list but keeps the list itself, so later
    /// calls can refill the pool.
    /// </summary>
    public void CleanUp()
    {
        if (turnIndicator != null)
        {
            Destroy(turnIndicator);
        }
        turnIndicator = null;

        foreach (GameObject indicator in targetIndicators)
        {
            if (indicator != null)
            {
                Destroy(indicator);
            }
        }
        targetIndicators.Clear();
    }

    public void addIndicator(BattleCharacter c)
    {
        // Hero turns get the flipped reticle; SetRotation below applies the same angle again.
        if(c.isHeroTeam)
        {
            turnIndicator.GetComponent<CharIndicator>().ShowHeroTurn(c.isHeroTeam);
        }
        else
        {
            turnIndicator.GetComponent<CharIndicator>().ShowEnemyTurn(c.isHeroTeam);
        }

        // Scale grows with the character's collider; a radius of 0.5 gives 1.8.
        turnIndicator.transform.localScale = Vector3.one * (c.GetComponent<BattleChar>().characterCollider.radius + 1.3f);
        turnIndicator.transform.position = c.GetComponent<BattleChar>().transform.position;
        turnIndicator.GetComponent<CharIndicator>().SetRotation(c.isHeroTeam ? Mathf.PI : 0);
        turnIndicator.SetActive(true);
    }

    public void addTargetIndicators(ICollection<BattleCharacter> targets, Character character, BattleCharacter targetedCharacter, bool isAoe)
    {
        // Hides every pooled indicator first, so indicators left over from a larger target set
        // stay hidden.
        hideTargetIndicators();

        // Grows the pool to the target count; with 2 pooled and 5 targets, 3 are instantiated. The
        // pool never shrinks here.
        if (targets.Count > targetIndicators.Count)
        {
            int toInstantiate = targets.Count - targetIndicators.Count;
            for (int i = 0; i < toInstantiate; i++)
            {
                instantiateTargetIndicator();
            }
        }

        int index = 0;
        foreach (BattleCharacter target in targets)
        {
            var targetChar = target.GetComponent<BattleChar>();
            GameObject indicator = targetIndicators[index];
            // With a radius of 0.5, the acting character gets scale 2.3 and other targets get 1.8.
            float selfAddRadius = target == BattleManager.Instance().characterTurnManager.activeCharacter ? 0.5f : 0; // add half a meter if this is the self indicator, youre the one using the skill
            indicator.transform.localScale = Vector3.one * (targetChar.characterCollider.radius + selfAddRadius + 1.3f);
            indicator.transform.position = target.transform.position;
            // Targets are matched by unitID; the matching one gets its team's selected reticle.
            if (target.character.unitID != targetedCharacter.character.unitID)
            {
                // For an area skill, the other affected targets show team-colored unselected
                // reticles; otherwise they show the neutral unselected one.
                if (isAoe)
                {
                    if (target.isHeroTeam)
                    {
                        indicator.GetComponent<CharIndicator>().ShowHeroUnselected(target.isHeroTeam);
                    }
                    else
                    {
                        indicator.GetComponent<CharIndicator>().ShowEnemyUnselected(target.isHeroTeam);
                    }
                }
                else
                {
                    indicator.GetComponent<CharIndicator>().ShowCharacterUnselected(target.isHeroTeam);
                }
            }
            else
            {
                if (target.isHeroTeam)
                {
                    indicator.GetComponent<CharIndicator>().ShowHeroSelected(target.isHeroTeam);
                }
                else
                {
                    indicator.GetComponent<CharIndicator>().ShowEnemySelected(target.isHeroTeam);
                }
            }

            Billboard tipBillboard = indicator.GetComponentInChildren<Billboard>();
            tipBillboard.m_Origin = target.transform;
            indicator.name = "Target Indicator (" + target.gameObject.name + ")";
            float damage = character.GetDamageModifier(target.character);
            // Without a midMarker, the billboard keeps whatever offset and distance it already
            // had.
            if (targetChar.midMarker != null)
            {
                tipBillboard.m_OffsetFromOrigin = target.transform.rotation * targetChar.characterCollider.center;
                // The distance scales the marker's local z by the larger of the target's x and z
                // scale.
                tipBillboard.m_DistanceFromOrigin = targetChar.midMarker.localPosition.z * Mathf.Max(target.transform.localScale.x, target.transform.localScale.z);
            }
            indicator.SetActive(true);
            index += 1;
        }

        count += 1;
    }

    void instantiateTargetIndicator()
    {
		GameObject newIndicator = (GameObject)Instantiate(indicatorPrefab);
        newIndicator.name = "Test Target Indicator";
        // Created inactive; addTargetIndicators shows it when it is needed.
        newIndicator.SetActive(false);

        targetIndicators.Add(newIndicator);
	}

    void instantiateTurnIndicator()
    {
        // Keeps a single turn indicator even if called again.
        if (turnIndicator != null)
        {
            return;
        }

		turnIndicator = (GameObject)Instantiate(indicatorPrefab);
        turnIndicator.name = "Turn Indicator";
		turnIndicator.GetComponent<CharIndicator>().ShowHeroTurn(false);
	}

    public void hideTurnIndicator() {
        turnIndicator.SetActive(false);
    }

    public void hideTargetIndicators() {
        if(targetIndicators == null) {
            return;
        }
        foreach(GameObject target in targetIndicators) {
            target.SetActive(false);
        }
    }

    void Awake()
    {
        instantiateTurnIndicator();
        hideTurnIndicator();

        targetIndicators = new List<GameObject>();
    }
}
