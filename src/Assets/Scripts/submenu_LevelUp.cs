/*
 * Plays the level-up presentation for a character. ShowLevelUp activates the menu and starts
 * LevelUpAnimation, which slides the surrounding UI off screen, fades images, grows the hero model
 * and counts the stat rows from old to new values. It then waits for ButtonOkay, reverses
 * everything and deactivates the menu. OnEnable records the anchored position of every sliding
 * element, and OnDisable puts them back and stops the looping tick sound, so each showing starts
 * from the same layout even if the last one was cut short.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using DarkTonic.MasterAudio;
using Core;

public class submenu_LevelUp : GameMenu
{
	//-------------------------------------------------------------------------
    public List<RectTransform> toSlideLeft;
    public List<RectTransform> toSlideRight;
    public List<RectTransform> toSlideDown;
    public List<Image> toFadeOut;

    public Text title;
    public listItem_LevelUpStat hp;
    public listItem_LevelUpStat attack;
    public listItem_LevelUpStat defense;
    public listItem_LevelUpStat skill;
    public listItem_LevelUpStat power;

    private Dictionary<RectTransform, Vector2> originalPositions;
    private bool okayClicked;

    private int startingTotalExp;
    private int endingTotalExp;

	private PlaySoundResult m_levelUpTickSound;

	//-------------------------------------------------------------------------
	public void ShowLevelUp(Character c, GameObject model, int startingTotalExp, int endingTotalExp)
    {
        // Activation must come first: it runs OnEnable, which records positions before any slide
        // starts, and a coroutine cannot be started on an inactive object.
        gameObject.SetActive(true);
        okayClicked = false;
        this.startingTotalExp = startingTotalExp;
        this.endingTotalExp = endingTotalExp;
        StartCoroutine(LevelUpAnimation(c, model));
    }

	//-------------------------------------------------------------------------
	protected override void OnEnable()
    {
        base.OnEnable();

        // Rebuilt on every enable. The slide lists must hold the same elements at disable, because
        // OnDisable looks up each one here.
        originalPositions = new Dictionary<RectTransform, Vector2>();
        List<List<RectTransform>> allLists = new List<List<RectTransform>>() { toSlideLeft, toSlideRight, toSlideDown };
        foreach(var v in allLists)
        {
            foreach(var t in v)
            {
                originalPositions[t] = t.anchoredPosition;
            }
        }
    }

	//-------------------------------------------------------------------------
	protected override void OnDisable()
	{
		if (m_levelUpTickSound != null)
		{
			Singleton<AudioManager>.Instance.StopSound(m_levelUpTickSound, 0.1f);
			m_levelUpTickSound = null;
		}

		if (originalPositions != null)
        {
            List<List<RectTransform>> allLists = new List<List<RectTransform>>() { toSlideLeft, toSlideRight, toSlideDown };
            foreach(var v in allLists)
            {
                foreach(var t in v)
                {
                    t.anchoredPosition = originalPositions[t];
                }
            }
        }
        base.OnDisable();
    }

	//-------------------------------------------------------------------------
	private IEnumerator LevelUpAnimation(Character c, GameObject model)
    {
        // Stats are read with exp temporarily set to the starting total to get the pre-level
        // values. Restoring exp means the second reading gives the new values and the character
        // ends unchanged.
        int savedExp = c.exp;
        c.exp = startingTotalExp;

        title.text = "LEVEL " + c.level;
        float curHP = c.maxHP;
        float curAttack = c.attackDamageSimulation;
        float curDefense = c.defenseRating;
        float curSkill = c.skillPower;
        float curPower = c.displayPower;

        c.exp = savedExp;

        hp.Setup(curHP, c.maxHP);
        attack.Setup(curAttack, c.attackDamageSimulation);
        defense.Setup(curDefense, c.defenseRating);
        skill.Setup(curSkill, c.skillPower);
        power.Setup(curPower, c.displayPower);

        yield return new WaitForSeconds(0.3f);


        if(model != null)
        {
            Animator anim = model.GetComponentInChildren<Animator>();
            if(anim != null)
            {
                anim.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
            }
        }

		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_character_levelup", false);

		Vector3 aPos = VillageManager.Instance.m_HeroModelAnchor.position;
		VillageEffects.Get().InstantiateEffect(VillageEffects.EffectType.lvlUp, new Vector3(aPos.x,aPos.y,aPos.z), default(Vector3), 5f);

		// easeOut is a square-root curve. easeOutBack's Bezier control value above 1 overshoots,
		// and LerpUnclamped lets the motion pass its target before settling.
		Func<float, float> easeOut = (t) => { return Mathf.Pow(t, 0.5f); };
        Func<float, float> easeOutBack = (t) => { return GameUtil.CubicBezier(t, 0.19f, 1.43f, 0.63f, 0.95f); };

        bool punchedModelBig = false;

        Vector3 modelStartScale = model != null ? model.transform.localScale : Vector3.one;
        // The model grows to 1.3 times its scale; the flag records this so that only a grown model
        // is shrunk back.
        Vector3 modelHighScale = modelStartScale * 1.3f;
        if (model != null)
        {
            punchedModelBig = true;
            StartCoroutine(Util.DoForDuration(0.4f, (t) => { model.transform.localScale = Vector3.LerpUnclamped(modelStartScale, modelHighScale, easeOutBack(t)); }));
        }

        Dictionary<Image, Color> originalColors = toFadeOut.ToDictionary(x => x, x => x.color);
        Dictionary<Image, Color> fadedColors = toFadeOut.ToDictionary(x => x, x => new Color(x.color.r, x.color.g, x.color.b, 0f));

        StartCoroutine(Util.DoForDuration(0.5f, (t) =>
        {
            toFadeOut.ForEach(x => x.color = Color.Lerp(originalColors[x], fadedColors[x], t));
        }));

        float slideDuration = 0.4f;

        // Slide distances convert screen pixels to canvas units and add 50 so the whole group
        // clears the screen edge. For example, a rightmost edge at 300 px on a canvas scale of 1.5
        // gives 300 / 1.5 + 50 = 250 units. Max and Min throw on an empty list, so each slide list
        // needs at least one element.
        float canvasScale = Util.GetCanvasScale(GetComponent<RectTransform>());
        float leftDist = toSlideLeft.Max(t => Util.ScreenRectForRectTransform(t).xMax) / canvasScale + 50.0f;
        foreach(var t in toSlideLeft)
        {
            StartCoroutine(MoveRectTransform(t, t.anchoredPosition + new Vector2(-leftDist, 0.0f), slideDuration, easeOutBack));
        }

        float rightDist = (Screen.width - toSlideRight.Min(t => Util.ScreenRectForRectTransform(t).xMin)) / canvasScale + 50.0f;
        foreach(var t in toSlideRight)
        {
            StartCoroutine(MoveRectTransform(t, t.anchoredPosition + new Vector2(rightDist, 0.0f), slideDuration, easeOut));
        }

        float downDist = toSlideDown.Max(t => Util.ScreenRectForRectTransform(t).yMax) / canvasScale + 50.0f;
        foreach(var t in toSlideDown)
        {
            StartCoroutine(MoveRectTransform(t, t.anchoredPosition + new Vector2(0.0f, -downDist), slideDuration, easeOut));
        }

        // Waiting 90 percent of the slide time lets the title update just before the panels come
        // to rest.
        yield return new WaitForSeconds(slideDuration * 0.9f);

        VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, title.rectTransform, new Vector2(0.84f, 0.0f), 5f);
        title.text = "LEVEL " + GSLevelExperience.levelFromExperience(c.rarity, startingTotalExp) + " > " + c.level;
		m_levelUpTickSound = Singleton<AudioManager>.Instance.PlaySound("ui_victorypanel_playerxp_count_loop", 0f, false);

		float statAnimateTime = 0.5f;
        float timeBetweenStats = 0.1f;

        List<listItem_LevelUpStat> allStats = new List<listItem_LevelUpStat>() { hp, attack, defense, skill, power };

        // Rows start 0.1 s apart, so 0.5 s have passed when this loop ends. The wait below adds
        // 0.4 s, for 0.9 s in total, which is when the fifth row, started at 0.4 s, finishes its
        // 0.5 s animation and the tick loop is stopped.
        foreach(var stat in allStats)
        {
            StartCoroutine(stat.Animate(statAnimateTime));
            yield return new WaitForSeconds(timeBetweenStats);
        }

        yield return new WaitForSeconds(statAnimateTime - timeBetweenStats);
            
		if (m_levelUpTickSound != null)
		{
			Singleton<AudioManager>.Instance.StopSound(m_levelUpTickSound, 0.1f);
			m_levelUpTickSound = null;
		}

		// A click on OK during the counting is only acted on here, after the counting has
		// finished.
		while (!okayClicked)
        {
            yield return null;
        }

        if (punchedModelBig && model != null)
        {
            StartCoroutine(Util.DoForDuration(0.2f, (t) => { model.transform.localScale = Vector3.LerpUnclamped(modelHighScale, modelStartScale, easeOut(t)); }));
        }

        StartCoroutine(Util.DoForDuration(0.5f, (t) =>
        {
            toFadeOut.ForEach(x => x.color = Color.Lerp(fadedColors[x], originalColors[x], t));
        }));

        // The return slides move by the same distances from wherever each element now is, with the
        // easing curves swapped.
        foreach(var t in toSlideLeft)
        {
            StartCoroutine(MoveRectTransform(t, t.anchoredPosition + new Vector2(leftDist, 0.0f), slideDuration, easeOut));
        }
        foreach(var t in toSlideRight)
        {
            StartCoroutine(MoveRectTransform(t, t.anchoredPosition + new Vector2(-rightDist, 0.0f), slideDuration, easeOutBack));
        }
        foreach(var t in toSlideDown)
        {
            StartCoroutine(MoveRectTransform(t, t.anchoredPosition + new Vector2(0.0f, downDist), slideDuration, easeOutBack));
        }

        yield return new WaitForSeconds(slideDuration);
        // Deactivation triggers OnDisable, which also snaps every element back to its recorded
        // position.
        gameObject.SetActive(false);
    }

	//-------------------------------------------------------------------------
	private IEnumerator MoveRectTransform(RectTransform rt, Vector3 endPos, float duration, Func<float, float> timeFunc)
    {
        Vector2 startPos = rt.anchoredPosition;
        // The start position is taken when this coroutine begins; endPos loses its z when written
        // back to the 2D anchored position.
        yield return Util.DoForDuration(duration, (t) => { rt.anchoredPosition = Vector3.LerpUnclamped(startPos, endPos, timeFunc(t)); });
    }

	//-------------------------------------------------------------------------
	public void ButtonOkay()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		okayClicked = true;
    }
}
