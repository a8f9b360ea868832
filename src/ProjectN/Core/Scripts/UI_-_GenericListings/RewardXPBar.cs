/*
 * Animates an experience bar from a starting total to a final total, wrapping the fill at each
 * level threshold and raising level-up and completion events. ShowExp computes the totals, the
 * current level and the static fill. ShowExpGainAnimated then starts the animation or, when the
 * same character is already animating, extends it through AddToAnimation. Update advances a timer
 * and maps it through the curve to a total XP, calls LevelUp on crossing the current threshold,
 * redraws fill, text and tick effects, and calls EndAnimation once the duration passes. The
 * duration grows by a fixed amount per unit of level progress measured by
 * CalculateLevelDifference.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardXPBar : MonoBehaviour {

	public delegate void expAnimationCompleteEvent( int startingTotalExp, int endingTotalExp );
	public delegate void levelUpEvent(int newLvl);

	public event levelUpEvent OnLevelUp;
	public event expAnimationCompleteEvent OnExpAnimationComplete;

	public static readonly float BASE_ANIMATION_DURATION = 1.3f;
	private static readonly float ADDITIONAL_DURATION_PER_LEVEL = 0.5f;
	private static readonly float MIN_FILL_AMOUNT;
	private static readonly float MAX_FILL_AMOUNT = 0.98f;

	private static readonly float TICK_FX_INTERVAL = 0.05f;

	public Image m_GainedXPBar;
	public Image m_XPBar;
	public Text m_XPText;
	public AnimationCurve m_AnimationCurve = AnimationCurve.Linear(0, 0, 1, 1);
	public int m_AnimationStartLevel = -1;

	public RectTransform m_FXAnchor;
	public GameObject m_TickFXPrefab;

	private Character m_Character;
	
	private bool m_Animating;
	private float m_Timer;
	private float m_AnimationDuration;

	/// <summary>
	/// Fill value at which the last tick effect spawned; Update spawns another once the gained bar
	/// has moved more than TICK_FX_INTERVAL (0.05) away from it, including the drop back toward
	/// zero after a level-up.
	/// </summary>
	private float m_LastTickAtFillAmount;

	private int m_GainedXP;
	private int m_LevelUpXP;
	private int m_StartingTotalXP;
	private int m_FinalTotalXP;
	/// <summary>
	/// Cumulative XP at the start of m_CurrentLevel, subtracted from totals to get the progress
	/// inside that level.
	/// </summary>
	private int m_CurrentLevelTotalXP;
	private int m_CurrentLevel;

	public int GetCurrentLevel() {
		return m_CurrentLevel;
	}

	public bool IsAnimating(){
		return m_Animating;
	}

	public void ShowExpGainAnimated(Character character, int expGained) {

        // The id check runs only while animating, so m_Character is set by then; a different
        // character falls through to ShowExp, which drops that running animation without raising
        // OnExpAnimationComplete.
        if( m_Animating && m_Character.id == character.id )
        {
            AddToAnimation(expGained);
        }
        else
        {
            ShowExp(character, expGained);
            // ShowExp empties the gained bar; starting it at the base bar's fill makes the gain
            // grow out of the existing progress.
            m_GainedXPBar.fillAmount = m_XPBar.fillAmount;

            if (m_GainedXP > 0)
            {
                SpawnTickFX();

                m_Animating = true;
                m_Timer = 0;
                // Example: from 30% into level 3 to 50% into level 6, the level difference is 0.3
                // + 0.5 + 2 = 2.8, so the duration is 1.3 + 0.5 × 2.8 = 2.7 seconds.
                m_AnimationDuration = BASE_ANIMATION_DURATION + ADDITIONAL_DURATION_PER_LEVEL * CalculateLevelDifference(m_StartingTotalXP, m_FinalTotalXP, m_Character.rarity);
            } 
        }

	}

    public void ShowExp( Character character, int expGained = 0 ) {
        // Ending the current animation first raises OnExpAnimationComplete for it before its
        // totals are overwritten.
        if (m_Animating && m_Character == character)
        {
            EndAnimation();
        }

		m_Character = character;
		m_StartingTotalXP = m_Character.exp - expGained;
		// The final total is capped at the cumulative XP of the character's max level, so
		// m_GainedXP can be less than expGained and is zero at the cap, in which case
		// ShowExpGainAnimated starts no animation.
		m_FinalTotalXP = Mathf.Min( m_Character.exp, GSLevelExperience.total(m_Character.maxLevel, m_Character.rarity) );
		m_GainedXP = m_FinalTotalXP - m_StartingTotalXP;

		m_CurrentLevel = GSLevelExperience.levelFromExperience( m_Character.rarity, m_StartingTotalXP );
		m_CurrentLevelTotalXP = GSLevelExperience.total( m_CurrentLevel, m_Character.rarity );
		m_LevelUpXP = GSLevelExperience.toNext( m_CurrentLevel, m_Character.rarity );
		
		// Progress inside the starting level, e.g. a level total of 1000, to-next of 500 and a
		// start of 1200 give (1200 − 1000) / 500 = 0.4.
		float xpAmount = (float)(m_StartingTotalXP - m_CurrentLevelTotalXP) / (float)m_LevelUpXP;

		m_XPBar.fillAmount = xpAmount;
		m_GainedXPBar.fillAmount = 0;

        m_Animating = false;

		if( m_XPText != null ) {
			m_XPText.text = (m_StartingTotalXP - m_CurrentLevelTotalXP) + " / " + m_LevelUpXP;
		}

		Debug.Log("start " + m_StartingTotalXP + " end " + m_FinalTotalXP + " level total " + m_CurrentLevelTotalXP );

    }

    /// <summary>
    /// Extends a running animation without a jump in the shown value: the XP at the current timer
    /// is kept, the total and duration grow, and the timer is rescaled so the same XP sits at the
    /// new fraction. Example: 0→100 over 2 s at 1 s shows 50; adding 100 with 0.5 s more gives
    /// 0→200 over 2.5 s and a timer of 50/200 × 2.5 = 0.625 s, which again lerps to 50.
    /// </summary>
    private void AddToAnimation( int addAmount ) {
        // clamp the addAmount to not exceed max allowed exp
        addAmount = Mathf.Min( addAmount, GSLevelExperience.total( m_Character.maxLevel, m_Character.rarity ) - m_FinalTotalXP );

        // Nothing remains below the cap, so the running animation is left unchanged.
        if(addAmount <= 0 )
            return;

        float currentAnimatedXP = Mathf.Lerp( m_StartingTotalXP, m_FinalTotalXP, m_Timer / m_AnimationDuration );
        float additionalDuration = ADDITIONAL_DURATION_PER_LEVEL * CalculateLevelDifference( m_FinalTotalXP, m_FinalTotalXP + addAmount, m_Character.rarity );

        m_GainedXP += addAmount;
        m_FinalTotalXP += addAmount;
        m_AnimationDuration += additionalDuration;
        m_Timer = ((currentAnimatedXP - m_StartingTotalXP) / (m_FinalTotalXP - m_StartingTotalXP)) * m_AnimationDuration;

        Debug.Log( "add " + addAmount + " additional duration " + additionalDuration + " sanity check " + currentAnimatedXP + " == " + Mathf.Lerp(m_StartingTotalXP, m_FinalTotalXP, m_Timer / m_AnimationDuration) );
    }

    /// <summary>
    /// Measures the span in units of level progress: the start's fraction into its level, plus the
    /// end's fraction into its level when the level changes, plus one for each whole level strictly
    /// between. Example: 30% into level 3 to 50% into level 6 gives 0.3 + 0.5 + (6 − 1 − 3) = 2.8.
    /// </summary>
    private float CalculateLevelDifference(float startingExp, float endingExp, int rarity) {
        float startingLevel = GSLevelExperience.levelFromExperience(rarity, (int)startingExp);
        float endingLevel   = GSLevelExperience.levelFromExperience(rarity, (int)endingExp);

        float startingLevelTotalExp = GSLevelExperience.total((int)startingLevel, rarity);
        float endingLevelTotalExp   = GSLevelExperience.total((int)endingLevel, rarity);

        float startingLevelUpExp = GSLevelExperience.toNext((int)startingLevel, rarity);
        float endingLevelUpExp   = GSLevelExperience.toNext((int)endingLevel, rarity);

		float result = 0;
		// A level with zero XP to next contributes no fraction, which keeps the division from
		// running on zero.
		if( startingLevelUpExp > 0 ) {
			result += (startingExp - startingLevelTotalExp) / startingLevelUpExp;
		}

		if( endingLevel - startingLevel > 0 && endingLevelUpExp > 0 ) {
       		result += (endingExp - endingLevelTotalExp) / endingLevelUpExp;
		}

        if( (endingLevel-startingLevel) > 1 ) {
            result += (endingLevel - 1) - startingLevel;
        }

        return result;
    }

    /// <summary>
    /// Sets both anchors' x to the gained bar's fill so the anchor becomes a point at the bar's
    /// leading edge, keeps its y anchors, then clears the offset.
    /// </summary>
    private void PositionTickFXAnchor() {
		if( m_FXAnchor == null )
			return;

        // we align it on the relative scale of the bar
		m_FXAnchor.anchorMax = new Vector2( m_GainedXPBar.fillAmount, m_FXAnchor.anchorMax.y );
		m_FXAnchor.anchorMin = new Vector2( m_GainedXPBar.fillAmount, m_FXAnchor.anchorMin.y );
		m_FXAnchor.anchoredPosition = Vector2.zero;
    }

	private void SpawnTickFX() {
		if( m_TickFXPrefab == null )
			return;

		PositionTickFXAnchor();

		// Recorded before spawning so Update measures the next interval from this fill.
		m_LastTickAtFillAmount = m_GainedXPBar.fillAmount;
		var go = Instantiate( m_TickFXPrefab ) as GameObject;
		go.transform.localScale = new Vector3(0.07f, 0.08f, 1f);
		// Passing false keeps the local scale set just above instead of converting it from world
		// space; each effect removes itself after three seconds.
		go.transform.SetParent( m_FXAnchor, false );
		go.transform.localPosition = Vector3.zero;
		Destroy( go, 3.0f );
	}

	private void LevelUp() {
        // Advances exactly one level and reloads the threshold values, so Update normalizes
        // against the new level from here on.
        m_CurrentLevel ++;
        m_CurrentLevelTotalXP = GSLevelExperience.total( m_CurrentLevel, m_Character.rarity );
        m_LevelUpXP = GSLevelExperience.toNext( m_CurrentLevel, m_Character.rarity );
		// this is done for a smooth transition between levels in the animation
        m_XPBar.fillAmount = 0;
        if (OnLevelUp != null) {
            OnLevelUp(m_CurrentLevel);
        }        
    }

	private void EndAnimation() {
		m_Animating = false;
		if( OnExpAnimationComplete != null ) {
			// Reports the totals of the whole animation, including any amounts added while it ran.
			OnExpAnimationComplete( m_StartingTotalXP, m_FinalTotalXP );
		}
    }

    void Update () {
        if( !m_Animating )
            return;

        m_Timer += Time.deltaTime;
        // Mathf.Lerp clamps its fraction to 0–1, so once the timer passes the duration the value
        // holds at the final total.
        float xpAmount = Mathf.Lerp(m_StartingTotalXP, m_FinalTotalXP, m_AnimationCurve.Evaluate(m_Timer / m_AnimationDuration));
        // At most one level is taken per frame; EPSILON keeps float rounding from leaving a value
        // that should reach the threshold just short of it.
        if( (xpAmount - m_CurrentLevelTotalXP) + Core.Util.EPSILON  >= m_LevelUpXP ) {
            LevelUp();
        }

        xpAmount = xpAmount - m_CurrentLevelTotalXP; // normalize to current level
        // xpAmount is now progress inside the current level, so this is a 0–1 fraction of the
        // level's XP to next.
        float xpBarAmount = xpAmount / m_LevelUpXP;

        m_GainedXPBar.fillAmount = xpBarAmount;

        PositionTickFXAnchor();

        if( Mathf.Abs(xpBarAmount-m_LastTickAtFillAmount) > TICK_FX_INTERVAL ) {
            SpawnTickFX();
        }

        if( m_XPText != null ) {
            // EPSILON keeps the floor from showing one less when the float sits just under a whole
            // number.
            m_XPText.text = Mathf.FloorToInt(xpAmount + Core.Util.EPSILON) + " / " + m_LevelUpXP;
        }

        // The last frame has already drawn the final value, since the lerp fraction clamps at 1.
        if( m_Timer > m_AnimationDuration ) {
            EndAnimation();
        }
    }
}
