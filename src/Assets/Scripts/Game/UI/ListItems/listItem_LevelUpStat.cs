/*
 * Counts a stat up on screen, then flashes both labels and plays a sound. Setup stores the start
 * and end values and zeroes the texts, and Animate, run as a coroutine, must come after it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class listItem_LevelUpStat : MonoBehaviour 
{	
	public Text amount;
	public Text increase;
	
	public listItem_LevelUpStat() : base()
	{
	}
	
	private float startAmount;
	private float endAmount;
	
	public void Setup(float startAmount, float endAmount)
	{
		this.startAmount = startAmount;
		this.endAmount = endAmount;
		
		amount.text = "0";
		increase.text = "+0";
	}
	
	public IEnumerator Animate(float duration)
	{
		float start = Time.time;
		var change = endAmount - startAmount;
	
		while (Time.time - start < duration) 
		{
			// Both labels count up from 0: the amount climbs to endAmount and the increase climbs
			// to endAmount minus startAmount. With a start of 100 and an end of 150, halfway
			// through they show 75 and +25.
			var progress = Mathf.Clamp01((Time.time - start)/duration);
			float curAmount = Mathf.Lerp(0, endAmount, progress);
			float curIncrease = Mathf.Lerp(0, change, progress);
			
			amount.text = GameUtil.FormatNumber(Mathf.RoundToInt(curAmount));
			increase.text = "+" + GameUtil.FormatNumber(Mathf.RoundToInt(curIncrease));
			
			yield return null;
		}
		
		VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, this.amount.rectTransform, new Vector2(-0.1f, 0), 5);
		VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, this.increase.rectTransform, new Vector2(0, 0), 5);
		
		// After the loop the exact final values are written, since the last frame may stop short
		// of progress 1.
		amount.text = GameUtil.FormatNumber(Mathf.RoundToInt(endAmount));
		increase.text = "+" + GameUtil.FormatNumber(Mathf.RoundToInt(change));
		
		AudioManager.Instance.PlaySoundAndForget("ui_text_overlay_01");
	}
}
