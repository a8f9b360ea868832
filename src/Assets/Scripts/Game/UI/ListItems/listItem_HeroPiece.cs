/*
 * Shows a hero piece icon with a quantity label and an idle Spine effect whose skin follows the
 * hero's affinity, optionally greyed out with a loot-reset overlay and timer. Instantiate clones
 * the prefab and calls the GSCharacter Setup, while the Item Setup finds the hero through the
 * item's token ID instead. Animate arms a pop-in that Update plays: the piece shrinks from six
 * times normal size and spins back from 120 degrees while fading in, then switches on its hit and
 * idle effects.
 */
using UnityEngine;
using Spine.Unity;
using UnityEngine.UI;

public class listItem_HeroPiece : ListItem 
{
	// PUBLIC MEMBERS
	//------------------------------------
	
	public SpriteSwapper m_Hero;
	public Text m_Quantity;
	public UITintable m_Tint;
	public GameObject m_IdleFX;
	public GameObject m_AnimationHitFX;
	public GameObject m_LootResetPanel;
	public Text m_ResetTimer;
	/// <summary>
	/// Starts at -1. The Item Setup stores the loot reset timer here when the piece is looted.
	/// </summary>
	public float m_ResetTime = -1;
	public UIDesaturater m_Desaturater;
	public Image m_AlternateBackground;
	
	public static readonly float ANIMATION_WAIT_TIME = .35f;
	
	// PRIVATE MEMBERS
	//------------------------------------
	private static readonly float TOTAL_ANIMATION_DURATION = 0.4f;
	private static readonly float ALPHA_ANIMATION_DURATION = 0.05f;
	/// <summary>
	/// Indexed by the position of the hero's affinity in GSCharacter.affinities, so the order here
	/// must match that list.
	/// </summary>
	private static readonly string[] SKIN_NAMES = {"Black", "Yellow", "Purple", "Red", "Green"};
	
	private bool m_Animating = false;
	private float m_Timer = 0;
	private AnimationCurve m_AnimationCurve = null;

	// STATIC FUNCTIONS
	//------------------------------------
	
	//------------------------------------
	public static listItem_HeroPiece Instantiate(GSCharacter c, int quantity, bool showQ = true, bool useAlternateBG = false)
	{
		listItem_HeroPiece t = MonoBehaviour.Instantiate<listItem_HeroPiece>(Resources.Load<listItem_HeroPiece>(ResourcePaths.LISTITEM_HERO_PIECE_RESOURCES_PATH));
		
		t.Setup(c, quantity, showQ, useAlternateBG);
		
		return t;
	}

	//------------------------------------
	public void Setup(GSCharacter c, int quantity, bool showQ = true, bool useAlternateBG = false)
	{
		// Setup activates the object itself, so an entry that was hidden becomes visible when it
		// is set up again.
		gameObject.SetActive(true);
		
		// A null character leaves the current sprite and skin untouched, but the quantity and
		// background settings are still applied.
		if (c != null)
		{
			string imagePath = ResourcePaths.PATH_HERO_ICONS + c.image;
			m_Hero.SetSprite(imagePath);
		}

		if (showQ == true)
		{
			m_Quantity.text = "x" + quantity;
		}
		else
		{
			m_Quantity.text = string.Empty;
		}

		// IndexOf returns -1 for an affinity that is not in the list, which skips the skin change.
		// Otherwise the third affinity, for example, gets the "Purple" skin.
		int skinIndex = (c != null ? GSCharacter.affinities.IndexOf(c.affinity) : -1);
		if(skinIndex >= 0)
		{
			SkeletonGraphic skeletonGraphic = m_IdleFX.GetComponentInChildren<SkeletonGraphic>();
			skeletonGraphic.initialSkinName = SKIN_NAMES[skinIndex];
			// Initialize is called with overwrite set to true, so the graphic is rebuilt with the
			// new initial skin.
			skeletonGraphic.Initialize(true);
		}

		// This only toggles the alternate image; it never disables another background.
		if (m_AlternateBackground != null)
		{
			if (useAlternateBG == true)
			{
				m_AlternateBackground.enabled = true;
			}
			else
			{
				m_AlternateBackground.enabled = false;
			}
		}
	}

	/// <summary>
	/// In this overload the quantity arrives already formatted as a string and is shown without an
	/// "x" prefix.
	/// </summary>
	public void Setup(Item c, string quantity, bool looted, float timer, bool showQ = true, bool useAlternateBG = false)
	{
		gameObject.SetActive(true);

		if (c != null)
		{
			// The item's ID is treated as a hero token ID to find the character whose image and
			// affinity are used.
			string imagePath = ResourcePaths.PATH_HERO_ICONS + GSCharacter.ByTokenID(c.ID).image;
			m_Hero.SetSprite(imagePath);
		}
		
		if (showQ == true)
		{
			m_Quantity.text = quantity;
		}
		else
		{
			m_Quantity.text = string.Empty;
		}
		
		int skinIndex = (c != null ? GSCharacter.affinities.IndexOf(GSCharacter.ByTokenID(c.ID).affinity) : -1);
		if(skinIndex >= 0)
		{
			SkeletonGraphic skeletonGraphic = m_IdleFX.GetComponentInChildren<SkeletonGraphic>();
			skeletonGraphic.initialSkinName = SKIN_NAMES[skinIndex];
			skeletonGraphic.Initialize(true);
		}

		// A looted piece shows the reset panel with the raw timer value as text and turns
		// greyscale. Passing false does not hide a panel or undo greyscale left by an earlier
		// call.
		if (looted) 
		{
			m_LootResetPanel.SetActive (true);
			m_ResetTime = timer;
			m_ResetTimer.text = timer.ToString ();
			m_Desaturater.SetGreyscaled(true);
		}

		if (m_AlternateBackground != null)
		{
			if (useAlternateBG == true)
			{
				m_AlternateBackground.enabled = true;
			}
			else
			{
				m_AlternateBackground.enabled = false;
			}
		}
		
	}

	public void SetHeroImageVisable(bool b) 
	{
		if (m_Hero != null) 
		{
			m_Hero.gameObject.SetActive (b);
			m_Quantity.gameObject.SetActive (b);
		}
	}

	//------------------------------------
	public static void Animate(Transform transform, AnimationCurve animationCurve)
	{	
		listItem_HeroPiece component = transform.GetComponent<listItem_HeroPiece>();
		if (component == null)
		{
			return;
		}

		if (transform.GetComponent<UIButtonBloop>() != null)
		{
			transform.GetComponent<UIButtonBloop>().ignoreOnInstantiateTime = 5.0f;
		}

		component.m_Animating = true;
		component.m_Timer = 0;
		component.m_AnimationCurve = animationCurve;
	}

	//------------------------------------
	void Update()
	{	
		if (m_Animating == false)
		{
			return;
		}
		
		m_Timer += Time.deltaTime;
		
		float t = m_AnimationCurve.Evaluate(m_Timer / TOTAL_ANIMATION_DURATION);
		
		Transform t1 = transform;
		
		// The scale goes from 6 at curve value 0 to 1 at value 1, unclamped. The rotation uses a
		// clamped lerp, so it stays between 120 and 0 degrees about Z even if the curve leaves 0
		// to 1.
		t1.localScale = Vector3.LerpUnclamped(Vector3.one * 6f, Vector3.one, t);
		t1.localEulerAngles = Vector3.Lerp(Vector3.forward * 120f, Vector3.zero, t);
		m_Tint.SetAlpha(Mathf.Clamp01(m_Timer / ALPHA_ANIMATION_DURATION));
		
		// Once the duration has passed, the hit and idle effects turn on, and the scale, rotation
		// and alpha snap to their rest values.
		if (m_Timer > TOTAL_ANIMATION_DURATION)
		{
			m_AnimationHitFX.SetActive(true);
			m_IdleFX.SetActive(true);
			
			t1.localScale = Vector3.one;
			t1.localEulerAngles = Vector3.zero;
			m_Tint.SetAlpha(1f);
			
			m_Animating = false;
		}
	}
}
