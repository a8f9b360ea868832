/*
 * Shows a speech panel beside a battle character. DisplayDialogue sets the text, width and timers;
 * Update then tracks the character, waits out the response delay, fades in, and after the duration
 * calls EndDialogue to start the fade-out. Both fades share m_FadeTimer, and m_IsActive clears
 * only when the fade-out finishes, so new dialogue is refused until then.
 */
using UnityEngine;
using UnityEngine.UI;
public class DialoguePanel : MonoBehaviour
{
    [SerializeField]
    private UITintable m_Tint;
    [SerializeField]
    private Text m_Text;
    [SerializeField]
    private Transform m_Image;

    private static readonly float IDEAL_WIDTH = 220;

    private static readonly float FADE_IN_DURATION = 0.5f;
    private static readonly float FADE_OUT_DURATION = 0.5f;

    private Canvas m_Canvas;
    private RectTransform m_RectTransform;
    private BattleChar m_BattleChar;

    private bool m_IsActive;
    private bool m_FadingIn;
    private bool m_FadingOut;
    private float m_Duration;
    private float m_ResponseDelay;

    private float m_Timer;
    private float m_FadeTimer;
    /// <summary>
    /// +1 for the hero team and -1 otherwise; it picks the side of the character that the panel is
    /// shifted to.
    /// </summary>
    private float m_TeamMultiplyer;

	public bool IsActive() { return m_IsActive; }

	public void DisplayDialogue(BattleCharacter character, string text, float duration, float responseDelay)
	{
		if (m_IsActive)
		{
			Debug.LogError("DialoguePanel.DisplayDialogue: Cannot display new dialogue while panel is already active.");
			return;
		}

		m_IsActive = true;
		m_Timer = 0;
		m_FadingIn = true;
		m_FadingOut = false;
		m_FadeTimer = 0;

		// A missing BattleChar is only logged: the panel still activates, and the next Update sees
		// the null and starts the fade-out.
		m_BattleChar = character.GetComponentInChildren<BattleChar>();
		if (m_BattleChar == null)
		{
			Debug.LogError(string.Format("DialoguePanel.DisplayDialogue: Could not find battle character in heirarchy of character {0}.", character.gameObject.name));
		}

		m_Text.text = text;
		m_Duration = duration;
		m_ResponseDelay = responseDelay;

		// Runs before the measurement so that the new pivot decides which edge stays fixed when
		// the width changes below.
		SetTeam(character.isHeroTeam);

		// Update the size to be just right
		// This is sort of a hack, to make sure that no matter what happens the preferred width
		// grows to fit our text
		TextGenerator generator = new TextGenerator();
        float scale = Core.Util.GetCanvasScale(m_Text.rectTransform);
		TextGenerationSettings settings = m_Text.GetGenerationSettings(m_Text.rectTransform.sizeDelta * scale);
		settings.generationExtents = new Vector2(IDEAL_WIDTH, m_RectTransform.sizeDelta.y);
		// The generator works at the scaled size, so its result is divided back by the scale; for
		// example, a preferred width of 300 at canvas scale 2 gives 150.
		float width = generator.GetPreferredWidth(text, settings) / scale;
		m_RectTransform.sizeDelta = new Vector2(Mathf.Max(m_RectTransform.sizeDelta.y, width), m_RectTransform.sizeDelta.y);
	}

	public void EndDialogue()
	{
		if (!m_IsActive)
		{
			return;
		}

		m_FadingIn = false;
		m_FadingOut = true;
		// Turns fade-in progress into the fade-out starting point: after a finished fade-in (timer
		// of 0.5 or more) the ratio clamps to 1, so the fade-out starts at 0 with full alpha.
		m_FadeTimer = 1.0f - Mathf.Clamp01(m_FadeTimer / FADE_OUT_DURATION);
	}

	private void SetTeam(bool playerTeam)
	{
		m_TeamMultiplyer = playerTeam ? 1 : -1;
		if (playerTeam)
		{
			m_RectTransform.pivot = new Vector2(0, 0.5f);
			m_Image.localScale = new Vector3(-1, 1, 1);
			m_Text.rectTransform.localScale = new Vector3(-1, 1, 1);
		}
		else
		{
			m_RectTransform.pivot = new Vector2(1, 0.5f);
			m_Image.localScale = Vector3.one;
			m_Text.rectTransform.localScale = Vector3.one;
		}
	}

	private void Awake()
	{
		if (m_Tint)
		{
			m_Tint.SetAlpha(0);
		}
		m_Canvas = GetComponentInParent<Canvas>();
		m_RectTransform = GetComponent<RectTransform>();
	}

	private void PositionPanel()
	{
		if (m_BattleChar != null)
		{
			float SHIFT_AMOUNT = m_BattleChar.characterCollider.radius;

			// Shifts the overhead point by the collider radius along the camera's right, rightward
			// for the hero team and leftward otherwise.
			Vector3 currentPosition = m_BattleChar.GetFixedOverheadPoint(0) + m_Canvas.worldCamera.transform.right * (SHIFT_AMOUNT * m_TeamMultiplyer);
			m_RectTransform.position = Core.Util.ProjectOntoCanvas(currentPosition, m_Canvas, 0);
		}
	}

	private void FadeOut()
	{
		m_FadeTimer += Time.deltaTime;
		if (m_Tint)
		{
			m_Tint.SetAlpha(Mathf.Clamp01(1 - m_FadeTimer / FADE_OUT_DURATION));
		}
		if (m_FadeTimer > FADE_OUT_DURATION)
		{
			m_IsActive = false;

			// Fade out completed
			m_Image.gameObject.SetActive(false);
		}
	}

	private void FadeIn()
	{
		m_Image.gameObject.SetActive(true);

		m_FadeTimer += Time.deltaTime;
		if (m_Tint)
		{
			m_Tint.SetAlpha(Mathf.Clamp01(m_FadeTimer / FADE_IN_DURATION));
		}
	}

	private void Update()
	{
		// Closes the dialogue if the character is gone; EndDialogue ignores an inactive panel.
		if (m_BattleChar == null && !m_FadingOut)
		{
			EndDialogue();
		}

		if (!m_IsActive)
		{
			return;
		}

		// Position the panel above the character
		PositionPanel();

		// Handle fading out before other fade-related updates
		if (m_FadingOut && m_FadeTimer <= FADE_OUT_DURATION)
		{
			FadeOut();
			return;
		}

		m_Timer += Time.deltaTime;
		if (m_Timer <= m_ResponseDelay) { return; }

		// Check for the end of the dialogue display process
		if (m_Timer > m_Duration + m_ResponseDelay)
		{
			EndDialogue();
		}

		// If necessary, perform the fade-in upon appearance
		if (m_FadingIn && m_FadeTimer <= FADE_IN_DURATION)
		{
			FadeIn();
		}
	}
}
