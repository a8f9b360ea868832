/*
 * Shows floating battle text, either anchored to a world point or placed in screen space, through
 * a static instance set in Awake. Each text type maps to a BattleTextData style and, through its
 * m_AnimationIndex, to an AnimationData set of curves. Each request clones a template into a
 * BattleText. Start calls put it on a short-term queue that Update releases one text per queue per
 * frame, staggered. Queue calls hold it in a long-term queue until TriggerQueue or a Start call
 * with the same ID moves it over. Running texts advance on unscaled time and are destroyed once
 * their duration has passed.
 */
using System;
using System.Collections.Generic;
using Core;
using TMPro;
using UnityEngine;

public class BattleTextManager : MonoBehaviour
{
	/// <summary>
	/// Template cloned for every text. Clones are parented to its parent, and the template is
	/// destroyed along with the manager.
	/// </summary>
	[SerializeField]
	private GameObject m_TextSample;

	/// <summary>
	/// Seconds a queue's last started text must have run before the next text in that queue starts,
	/// unless that text has already finished.
	/// </summary>
	[SerializeField]
	private float m_BattleTextStaggering = 0.25f;

	/// <summary>
	/// Screen-space Y step per offset increment. With -5 and a count of 3, world text sits 15 units
	/// lower.
	/// </summary>
	[SerializeField]
	private float m_BattleTextYOffsetIncrements = -5f;

	/// <summary>
	/// Looked up by BattleTextData.m_AnimationIndex in Awake, where an index outside this array
	/// throws.
	/// </summary>
	[SerializeField]
	private BattleTextManager.AnimationData[] m_AnimationData = new BattleTextManager.AnimationData[]
	{
		new BattleTextManager.AnimationData()
	};

	/// <summary>
	/// One entry per text type. m_TextType must be unique, because Awake uses Dictionary.Add, which
	/// throws on a duplicate key.
	/// </summary>
	[SerializeField]
	private BattleTextManager.BattleTextData[] m_BattleTextData = new BattleTextManager.BattleTextData[]
	{
		new BattleTextManager.BattleTextData()
	};

	private Dictionary<string, BattleTextManager.AnimationData> m_AnimationDataDictionary = new Dictionary<string, BattleTextManager.AnimationData>();

	private Dictionary<string, BattleTextManager.BattleTextData> m_BattleTextDataDictionary = new Dictionary<string, BattleTextManager.BattleTextData>();

	/// <summary>
	/// Queues whose texts Update starts in order, looked up by queue ID with a linear search.
	/// </summary>
	private List<BattleTextManager.BattleTextQueue> m_ShortTermQueues = new List<BattleTextManager.BattleTextQueue>();

	/// <summary>
	/// Holding area for Queue calls. Nothing here appears until it is moved to the short-term queue
	/// with the same ID.
	/// </summary>
	private List<BattleTextManager.BattleTextQueue> m_LongTermQueues = new List<BattleTextManager.BattleTextQueue>();

	/// <summary>
	/// Texts that have started and are animated each frame until they are done.
	/// </summary>
	private List<BattleTextManager.BattleText> m_ActiveText = new List<BattleTextManager.BattleText>();

	/// <summary>
	/// Every static entry point returns early, or returns an empty or false result, while this is
	/// null.
	/// </summary>
	private static BattleTextManager s_Singleton;

	/// <summary>
	/// Returns a copy of the configured type names, or an empty list when no manager exists.
	/// </summary>
	public static List<string> GetTextTypes()
	{
		if (BattleTextManager.s_Singleton == null)
		{
			return new List<string>();
		}
		return new List<string>(BattleTextManager.s_Singleton.m_BattleTextDataDictionary.Keys);
	}

	/// <summary>
	/// Puts the text on its short-term queue, which also pulls in any text held under the same ID.
	/// A negative increment count is clamped to 0.
	/// </summary>
	public static void StartWorldText(Vector3 position, string textType, string text, int queueID, int offsetIncrementCount, string icon = null, float iconScale = 1f)
	{
		if (BattleTextManager.s_Singleton == null)
		{
			return;
		}
		BattleTextManager.BattleText battleText = BattleTextManager.s_Singleton.InstantiateBattleText(textType, text, queueID, icon, iconScale, false);
		if (battleText == null)
		{
			return;
		}
		offsetIncrementCount = Mathf.Max(offsetIncrementCount, 0);
		battleText.SetupWorldScrolling(position, 0f, BattleTextManager.s_Singleton.m_BattleTextYOffsetIncrements * offsetIncrementCount);
		BattleTextManager.s_Singleton.StartBattleText(battleText, queueID);
	}

	/// <summary>
	/// Bypasses the queues: the text starts at once and is not staggered against other texts. Its
	/// queue ID of -1 only appears in the object name.
	/// </summary>
	public static void StartWorldText(Vector3 position, string textType, string text, int offsetIncrementCount, string icon = null, float iconScale = 1f)
	{
		if (BattleTextManager.s_Singleton == null)
		{
			return;
		}
		BattleTextManager.BattleText battleText = BattleTextManager.s_Singleton.InstantiateBattleText(textType, text, -1, icon, iconScale, false);
		if (battleText == null)
		{
			return;
		}
		offsetIncrementCount = Mathf.Max(offsetIncrementCount, 0);
		battleText.SetupWorldScrolling(position, 0f, BattleTextManager.s_Singleton.m_BattleTextYOffsetIncrements * offsetIncrementCount);
		battleText.StartText();
		BattleTextManager.s_Singleton.m_ActiveText.Add(battleText);
	}

	/// <summary>
	/// The text waits until TriggerQueue or a Start call uses this ID.
	/// </summary>
	public static void QueueWorldText(Vector3 position, string textType, string text, int queueID, int offsetIncrementCount, string icon = null, float iconScale = 1f)
	{
		if (BattleTextManager.s_Singleton == null)
		{
			return;
		}
		BattleTextManager.BattleText battleText = BattleTextManager.s_Singleton.InstantiateBattleText(textType, text, queueID, icon, iconScale, false);
		if (battleText == null)
		{
			return;
		}
		offsetIncrementCount = Mathf.Max(offsetIncrementCount, 0);
		battleText.SetupWorldScrolling(position, 0f, BattleTextManager.s_Singleton.m_BattleTextYOffsetIncrements * offsetIncrementCount);
		BattleTextManager.s_Singleton.QueueBattleText(battleText, queueID);
	}

	public static void TriggerQueue(int queueID)
	{
		if (BattleTextManager.s_Singleton == null)
		{
			return;
		}
		BattleTextManager.s_Singleton.StartQueuedBattleText(queueID);
	}

	/// <summary>
	/// position is a 0 to 1 screen fraction, where (0.5, 0.5) is the canvas centre. The sound plays
	/// at call time, even if the text starts later because of staggering.
	/// </summary>
	public static void StartScreenText(Vector2 position, string textType, string text, int queueID)
	{
		if (BattleTextManager.s_Singleton == null)
		{
			return;
		}
		BattleTextManager.BattleText battleText = BattleTextManager.s_Singleton.InstantiateBattleText(textType, text, queueID, null, 1f, false);
		if (battleText == null)
		{
			return;
		}
		battleText.SetupScreenScrolling(position);
		BattleTextManager.s_Singleton.StartBattleText(battleText, queueID);
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_text_overlay", false);
	}

	/// <summary>
	/// Counts only short-term texts still waiting to start. Texts held long-term and texts already
	/// running do not count.
	/// </summary>
	public static bool IsTextQueued(int queueID)
	{
		if (BattleTextManager.s_Singleton == null)
		{
			return false;
		}
		int num = BattleTextManager.s_Singleton.FindQueueIndex(queueID, BattleTextManager.s_Singleton.m_ShortTermQueues);
		return num >= 0 && BattleTextManager.s_Singleton.m_ShortTermQueues[num].m_QueuedText.Count > 0;
	}

	public static void QueueScreenText(Vector2 position, string textType, string text, int queueID)
	{
		if (BattleTextManager.s_Singleton == null)
		{
			return;
		}
		BattleTextManager.BattleText battleText = BattleTextManager.s_Singleton.InstantiateBattleText(textType, text, queueID, null, 1f, false);
		if (battleText == null)
		{
			return;
		}
		battleText.SetupScreenScrolling(position);
		BattleTextManager.s_Singleton.QueueBattleText(battleText, queueID);
	}

	/// <summary>
	/// Empties the short-term queues and destroys running texts. Long-term queues are left as they
	/// are.
	/// </summary>
	public static void ClearAllText()
	{
		if (BattleTextManager.s_Singleton == null)
		{
			return;
		}
		BattleTextManager.s_Singleton.m_ShortTermQueues.Clear();
		foreach (BattleTextManager.BattleText battleText in BattleTextManager.s_Singleton.m_ActiveText)
		{
			battleText.CleanUp();
		}
		BattleTextManager.s_Singleton.m_ActiveText.Clear();
	}

	/// <summary>
	/// Appends the text to its short-term queue, creating the queue if needed, and then moves any
	/// held long-term text in behind it.
	/// </summary>
	private void StartBattleText(BattleTextManager.BattleText battleText, int queueID)
	{
		int num = this.FindQueueIndex(queueID, this.m_ShortTermQueues);
		if (num < 0)
		{
			num = this.m_ShortTermQueues.Count;
			this.m_ShortTermQueues.Add(new BattleTextManager.BattleTextQueue(queueID));
		}
		this.m_ShortTermQueues[num].m_QueuedText.Add(battleText);
		this.StartQueuedBattleText(queueID, num);
	}

	private void QueueBattleText(BattleTextManager.BattleText battleText, int queueID)
	{
		int num = this.FindQueueIndex(queueID, this.m_LongTermQueues);
		if (num < 0)
		{
			num = this.m_LongTermQueues.Count;
			this.m_LongTermQueues.Add(new BattleTextManager.BattleTextQueue(queueID));
		}
		this.m_LongTermQueues[num].m_QueuedText.Add(battleText);
	}

	private void StartQueuedBattleText(int queueID)
	{
		this.StartQueuedBattleText(queueID, this.FindQueueIndex(queueID, this.m_ShortTermQueues));
	}

	/// <summary>
	/// Creates both queues on demand, appends all long-term texts in order to the short-term queue,
	/// then empties the long-term one. With held texts A and B and a new text C from
	/// StartBattleText, the short-term order is C, A, B.
	/// </summary>
	private void StartQueuedBattleText(int queueID, int shortTermQueueIndex)
	{
		if (shortTermQueueIndex < 0)
		{
			shortTermQueueIndex = this.m_ShortTermQueues.Count;
			this.m_ShortTermQueues.Add(new BattleTextManager.BattleTextQueue(queueID));
		}
		int num = this.FindQueueIndex(queueID, this.m_LongTermQueues);
		if (num < 0)
		{
			num = this.m_LongTermQueues.Count;
			this.m_LongTermQueues.Add(new BattleTextManager.BattleTextQueue(queueID));
		}
		foreach (BattleTextManager.BattleText item in this.m_LongTermQueues[num].m_QueuedText)
		{
			this.m_ShortTermQueues[shortTermQueueIndex].m_QueuedText.Add(item);
		}
		this.m_LongTermQueues[num].m_QueuedText.Clear();
	}

	/// <summary>
	/// Logs and returns null for an unknown type. Awake fills both dictionaries together, so they
	/// share the same keys.
	/// </summary>
	private BattleTextManager.BattleText InstantiateBattleText(string textType, string text, int queueID, string icon = null, float iconScale = 1f, bool ignoresStagger = false)
	{
		if (!this.m_BattleTextDataDictionary.ContainsKey(textType) || !this.m_AnimationDataDictionary.ContainsKey(textType))
		{
			Debug.LogError(base.GetType().Name + ".InstantiateBattleText: Text type " + textType + " does not exist.");
			return null;
		}
		return new BattleTextManager.BattleText(this.m_TextSample, this.m_BattleTextDataDictionary[textType], this.m_AnimationDataDictionary[textType], text, queueID, icon, iconScale, ignoresStagger);
	}

	/// <summary>
	/// Returns -1 when no queue in the list has the ID.
	/// </summary>
	private int FindQueueIndex(int queueID, List<BattleTextManager.BattleTextQueue> queues)
	{
		for (int i = 0; i < queues.Count; i++)
		{
			if (queueID == queues[i].GetId())
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Only the first instance becomes the static instance, but every instance builds its own
	/// lookup dictionaries.
	/// </summary>
	private void Awake()
	{
		if (BattleTextManager.s_Singleton == null)
		{
			BattleTextManager.s_Singleton = this;
		}
		foreach (BattleTextManager.BattleTextData battleTextData in this.m_BattleTextData)
		{
			this.m_BattleTextDataDictionary.Add(battleTextData.m_TextType, battleTextData);
			this.m_AnimationDataDictionary.Add(battleTextData.m_TextType, this.m_AnimationData[battleTextData.m_AnimationIndex]);
		}
	}

	private void OnDestroy()
	{
		this.m_BattleTextDataDictionary.Clear();
		this.m_AnimationDataDictionary.Clear();
		UnityEngine.Object.Destroy(this.m_TextSample);
		this.m_TextSample = null;
	}

	private void Update()
	{
		for (int i = 0; i < this.m_ShortTermQueues.Count; i++)
		{
			if (this.m_ShortTermQueues[i].m_QueuedText.Count != 0)
			{
				// A queue starts its next text when nothing has started from it yet, when the last
				// text has run longer than m_BattleTextStaggering, or when the last text is done.
				// With 0.25, three texts queued together start roughly 0.25 s apart.
				bool flag = this.m_ShortTermQueues[i].m_LastActivatedText == null || this.m_ShortTermQueues[i].m_LastActivatedText.GetTimer() > this.m_BattleTextStaggering || this.m_ShortTermQueues[i].m_LastActivatedText.IsDone();
				if (flag)
				{
					this.m_ShortTermQueues[i].m_LastActivatedText = this.m_ShortTermQueues[i].m_QueuedText[0];
					this.m_ShortTermQueues[i].m_LastActivatedText.StartText();
					this.m_ActiveText.Add(this.m_ShortTermQueues[i].m_LastActivatedText);
					this.m_ShortTermQueues[i].m_QueuedText.RemoveAt(0);
				}
			}
		}
		// After RemoveAt the index steps back, so the element shifted into slot j is not skipped.
		// Unscaled time keeps text moving when timeScale is 0.
		for (int j = 0; j < this.m_ActiveText.Count; j++)
		{
			if (this.m_ActiveText[j].IsDone())
			{
				this.m_ActiveText[j].CleanUp();
				this.m_ActiveText.RemoveAt(j);
				j--;
			}
			else
			{
				this.m_ActiveText[j].Update(Time.unscaledDeltaTime);
			}
		}
	}

	/// <summary>
	/// Curves are sampled at normalized time t = timer / m_Duration, from 0 to 1. The default alpha
	/// curve fades in over the first 10% and out over the last 10%.
	/// </summary>
	[Serializable]
	public class AnimationData
	{
		public AnimationData()
		{
		}

		public AnimationCurve m_PositionCurve = new AnimationCurve(new Keyframe[]
		{
			new Keyframe(0f, 0f),
			new Keyframe(1f, 1f)
		});

		public AnimationCurve m_ScaleCurve = new AnimationCurve(new Keyframe[]
		{
			new Keyframe(0f, 1f),
			new Keyframe(1f, 1f)
		});

		public AnimationCurve m_AlphaCurve = new AnimationCurve(new Keyframe[]
		{
			new Keyframe(0f, 0f),
			new Keyframe(0.1f, 1f),
			new Keyframe(0.9f, 1f),
			new Keyframe(1f, 0f)
		});

		public AnimationCurve m_WiggleCurve = new AnimationCurve(new Keyframe[]
		{
			new Keyframe(0f, 0f),
			new Keyframe(1f, 0f)
		});

		public float m_Duration = 1f;

		/// <summary>
		/// Rise in world units for world text. For screen text it is multiplied by 5% of the canvas
		/// height.
		/// </summary>
		public float m_VerticalOffset = 1f;

		/// <summary>
		/// Seconds per wiggle swing at full strength, scaled by the wiggle curve value.
		/// </summary>
		public float m_WigglePeriod;
	}

	[Serializable]
	public class BattleTextData
	{
		public BattleTextData()
		{
		}

		public string m_TextType = "default";

		/// <summary>
		/// Index into the manager's m_AnimationData array.
		/// </summary>
		public int m_AnimationIndex;

		public Color m_TextColor = Color.white;

		/// <summary>
		/// When set, the top and bottom colours are applied as a vertex gradient on top of the flat
		/// colour.
		/// </summary>
		public bool m_ColorGradient;

		public Color m_GradientTopColor = Color.white;

		public Color m_GradientBottomColor = Color.black;

		public Color m_OutlineColor = Color.black;

		/// <summary>
		/// Multiplies the template's font size once and truncates it to an integer, so 36 × 1.5 =
		/// 54.
		/// </summary>
		public float m_FontScale = 1f;
	}

	/// <summary>
	/// One text instance. It owns its cloned object until CleanUp destroys it.
	/// </summary>
	private class BattleText
	{
		public BattleText(GameObject sample, BattleTextManager.BattleTextData textData, BattleTextManager.AnimationData animationData, string text, int queueID, string icon = null, float iconScale = 1f, bool ignoresStagger = false)
		{
			GameObject gameObject = global::UnityEngine.Object.Instantiate<GameObject>(sample);
			gameObject.name = text + " " + queueID;
			// Parenting with worldPositionStays false keeps the template's local layout under the
			// same parent.
			gameObject.transform.SetParent(sample.transform.parent, false);
			this.m_RectTransform = gameObject.GetComponent<RectTransform>();
			this.m_Text = gameObject.GetComponentInChildren<TextMeshProUGUI>();
			this.m_Icon = gameObject.GetComponentInChildren<SpriteSwapper>();
			this.m_BattleTextData = textData;
			this.m_AnimationData = animationData;
			this.m_Text.fontSize = (int)(this.m_Text.fontSize * this.m_BattleTextData.m_FontScale);
			this.m_Text.text = text;
			this.m_IgnoresStagger = ignoresStagger;
			// With an icon, the clone must contain a SpriteSwapper. Without one, the icon object
			// is hidden.
			if (icon != null)
			{
				this.m_Icon.gameObject.SetActive(true);
				this.m_Icon.SetSprite(icon, false);
				this.m_Icon.transform.localScale = Vector3.one * iconScale;
			}
			else
			{
				this.m_Icon.gameObject.SetActive(false);
			}
		}

		public bool IgnoresStagger()
		{
			return this.m_IgnoresStagger;
		}

		/// <summary>
		/// Converts a screen fraction to canvas units around the centre. On a 1920×1080 pixel
		/// canvas at scale factor 1, (0.75, 0.5) gives (480, 0). The end point rises by
		/// m_VerticalOffset × 5% of the height, so 1 × 54 = 54 units.
		/// </summary>
		public void SetupScreenScrolling(Vector2 originPosition)
		{
			this.m_ScreenSpaceScrolling = true;
			Canvas componentInParent = this.m_RectTransform.GetComponentInParent<Canvas>();
			Vector2 b = componentInParent.pixelRect.size / componentInParent.scaleFactor;
			this.m_OriginPosition = Util.Vector2Mul(originPosition - Vector2.one * 0.5f, b);
			this.m_FinalPosition = this.m_OriginPosition;
			this.m_FinalPosition.y = this.m_FinalPosition.y + this.m_AnimationData.m_VerticalOffset * b.y * 0.05f;
		}

		/// <summary>
		/// Positions stay in world space and the rise is in world units. The screen offset is added
		/// after projection in Update, so it stays fixed on screen as the camera moves.
		/// </summary>
		public void SetupWorldScrolling(Vector3 originPosition, float xOffset, float yOffset)
		{
			this.m_ScreenSpaceScrolling = false;
			this.m_OriginPosition = originPosition;
			this.m_FinalPosition = this.m_OriginPosition;
			this.m_FinalPosition.y = this.m_FinalPosition.y + this.m_AnimationData.m_VerticalOffset;
			this.m_ScreenOffset = new Vector3(xOffset, yOffset, 0f);
		}

		/// <summary>
		/// Activates the clone and applies its style, then calls Update(0) so it is placed and
		/// faded correctly before any time passes.
		/// </summary>
		public void StartText()
		{
			this.m_RectTransform.gameObject.SetActive(true);
			this.m_Text.color = this.m_BattleTextData.m_TextColor;
			if (this.m_BattleTextData.m_ColorGradient)
			{
				this.m_Text.enableVertexGradient = true;
				this.m_Text.colorGradient = new VertexGradient(this.m_BattleTextData.m_GradientTopColor, this.m_BattleTextData.m_GradientTopColor, this.m_BattleTextData.m_GradientBottomColor, this.m_BattleTextData.m_GradientBottomColor);
			}
			this.m_Text.outlineColor = this.m_BattleTextData.m_OutlineColor;
			this.Update(0f);
		}

		public void CleanUp()
		{
			global::UnityEngine.Object.Destroy(this.m_RectTransform.gameObject);
		}

		private void OnDestroy()
		{
			BattleTextManager.s_Singleton = null;
		}

		public void Update(float deltaTime)
		{
			if (this.IsDone() || this.m_RectTransform == null)
			{
				return;
			}
			this.m_Timer += deltaTime;
			// With m_Duration 1 and m_Timer 0.4, t is 0.4 and every curve is sampled at that
			// point.
			float num = Mathf.Clamp01(this.m_Timer / this.m_AnimationData.m_Duration);
			if (this.m_ScreenSpaceScrolling)
			{
				this.m_RectTransform.anchoredPosition = Vector3.Lerp(this.m_OriginPosition, this.m_FinalPosition, this.m_AnimationData.m_PositionCurve.Evaluate(num));
			}
			else
			{
				// World text is projected again every frame, so it follows camera movement.
				Canvas componentInHighestParent = Util.GetComponentInHighestParent<Canvas>(this.m_RectTransform);
				Vector3 a = Util.ProjectOntoCanvas(this.m_OriginPosition, componentInHighestParent, 0f) + this.m_ScreenOffset;
				Vector3 b = Util.ProjectOntoCanvas(this.m_FinalPosition, componentInHighestParent, 0f) + this.m_ScreenOffset;
				this.m_RectTransform.position = Vector3.Lerp(a, b, this.m_AnimationData.m_PositionCurve.Evaluate(num));
			}
			this.m_RectTransform.localScale = Vector3.one * this.m_AnimationData.m_ScaleCurve.Evaluate(num);
			float num2 = this.m_AnimationData.m_AlphaCurve.Evaluate(num);
			// Only alpha changes. Text colour is rebuilt from the style colour each frame, so
			// faded alpha never accumulates.
			this.m_Icon.myImg.color = Util.NewColor(this.m_Icon.myImg.color, num2);
			this.m_Text.color = Util.NewColor(this.m_BattleTextData.m_TextColor, num2);
			if (this.m_BattleTextData.m_ColorGradient)
			{
				this.m_Text.enableVertexGradient = true;
				this.m_Text.colorGradient = new VertexGradient(Util.NewColor(this.m_BattleTextData.m_GradientTopColor, num2), Util.NewColor(this.m_BattleTextData.m_GradientTopColor, num2), Util.NewColor(this.m_BattleTextData.m_GradientBottomColor, num2), Util.NewColor(this.m_BattleTextData.m_GradientBottomColor, num2));
			}
			// Wiggle strength w is clamped to 0 to 1. Every m_WigglePeriod × w seconds the target
			// flips to ±w × 180 degrees, and the rotation eases toward it. From a previous value
			// of 0 with w = 0.5, the first target is -90, then +90.
			float num3 = Mathf.Clamp01(this.m_AnimationData.m_WiggleCurve.Evaluate(num));
			if (num3 > Util.EPSILON)
			{
				float num4 = Mathf.Max(Util.EPSILON, this.m_AnimationData.m_WigglePeriod * num3);
				if (this.m_WiggleTimer > num4)
				{
					this.m_WiggleTimer = 0f;
					this.m_PreviousWiggle = this.m_CurrentWiggle;
					this.m_CurrentWiggle = num3 * 180f;
					this.m_CurrentWiggle *= -Mathf.Sign(this.m_PreviousWiggle);
				}
				this.m_WiggleTimer += deltaTime;
				float z = Mathf.Lerp(this.m_PreviousWiggle, this.m_CurrentWiggle, Mathf.Clamp01(this.m_WiggleTimer / num4));
				this.m_RectTransform.localRotation = Quaternion.Euler(Vector3.forward * z);
			}
			else
			{
				// Without wiggle, the rotation snaps back to none.
				this.m_RectTransform.localRotation = Quaternion.identity;
			}
		}

		public float GetTimer()
		{
			return this.m_Timer;
		}

		/// <summary>
		/// Reports done only once the timer exceeds the duration, so a text at exactly t = 1 is
		/// still drawn.
		/// </summary>
		public bool IsDone()
		{
			return this.m_Timer > this.m_AnimationData.m_Duration;
		}

		private RectTransform m_RectTransform;

		private Vector3 m_OriginPosition = Vector3.zero;

		private Vector3 m_FinalPosition = Vector3.zero;

		private TextMeshProUGUI m_Text;

		private SpriteSwapper m_Icon;

		private BattleTextManager.BattleTextData m_BattleTextData;

		private BattleTextManager.AnimationData m_AnimationData;

		private bool m_ScreenSpaceScrolling;

		private float m_Timer;

		private float m_PreviousWiggle;

		private float m_CurrentWiggle;

		private Vector3 m_ScreenOffset = Vector2.zero;

		/// <summary>
		/// Starting at infinity makes the first frame with wiggle pick a target immediately.
		/// </summary>
		private float m_WiggleTimer = float.PositiveInfinity;

		private bool m_IgnoresStagger;
	}

	/// <summary>
	/// A per-ID list of waiting texts plus the most recently started one, which Update uses for
	/// staggering.
	/// </summary>
	private class BattleTextQueue
	{
		public BattleTextQueue(int id)
		{
			this.m_QueueId = id;
		}

		public int GetId()
		{
			return this.m_QueueId;
		}

		public List<BattleTextManager.BattleText> m_QueuedText = new List<BattleTextManager.BattleText>();

		public BattleTextManager.BattleText m_LastActivatedText;

		private int m_QueueId;
	}
}
