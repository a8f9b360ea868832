using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public static partial class Util
	{
		/// <summary>
		/// Tolerance for float comparisons that should be all but exact.
		/// </summary>
		public const float EPSILON = 0.00001f;

		/// <summary>
		/// Tolerance for amounts too small to matter (health, distances, timers).
		/// </summary>
		public const float LOW_PRECISION_EPSILON = 0.001f;

		/// <summary>
		/// Tolerance for normalized UI values such as scroll positions.
		/// </summary>
		public const float SUPER_LOW_PRECISION_EPSILON = 0.01f;

		/// <summary>
		/// Width over height of a 16:9 screen.
		/// </summary>
		public const float ASPECT_16_9 = 16f / 9f;

		/// <summary>
		/// How long an area-of-effect object stays before it is destroyed.
		/// </summary>
		public const float AOE_SPAWN_LIFETIME = 3f;

		/// <summary>
		/// The pause after each area-of-effect object is shown.
		/// </summary>
		public const float AOE_SPAWN_DELAY = 0.5f;

		/// <summary>
		/// The frame rate animations are authored at.
		/// </summary>
		public const float FRAMES_PER_SECOND = 30f;

		/// <summary>
		/// How far above and below a position FindGround looks for the ground.
		/// </summary>
		public const float FIND_GROUND_HEIGHT = 50f;

		private static readonly string[] SMALL_NUMBER_WORDS =
		{
			"zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten",
			"eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen"
		};

		private static readonly string[] TENS_WORDS =
		{
			"", "", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety"
		};

		private static readonly int[] ROMAN_VALUES = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		private static readonly string[] ROMAN_NUMERALS = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

		/// <summary>
		/// The ground-plane (x, z) part of a vector; also an extension of Vector3.
		/// </summary>
		public static Vector2 Vector3To2(this Vector3 v)
		{
			return new Vector2(v.x, v.z);
		}

		/// <summary>
		/// A ground-plane vector (x, z) lifted to the given height.
		/// </summary>
		public static Vector3 Vector2To3(Vector2 v, float y)
		{
			return new Vector3(v.x, y, v.y);
		}

		/// <summary>
		/// Component-wise product of two vectors.
		/// </summary>
		public static Vector2 Vector2Mul(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x * b.x, a.y * b.y);
		}

		/// <summary>
		/// Squared distance between two points in the (x, y) plane, such as screen points.
		/// </summary>
		public static float SqrDistance(Vector2 a, Vector2 b)
		{
			return (a - b).sqrMagnitude;
		}

		/// <summary>
		/// Whether two floats differ by less than EPSILON.
		/// </summary>
		public static bool Approximately(float a, float b)
		{
			return Mathf.Abs(a - b) < EPSILON;
		}

		/// <summary>
		/// True modulo: the result has the sign of m, so -1 mod 5 is 4.
		/// </summary>
		public static int Mod(int x, int m)
		{
			return ((x % m) + m) % m;
		}

		/// <summary>
		/// True modulo: the result has the sign of m, so -1 mod 5 is 4.
		/// </summary>
		public static float Mod(float x, float m)
		{
			return x - m * Mathf.Floor(x / m);
		}

		/// <summary>
		/// The animation frame that a time in seconds falls on.
		/// </summary>
		public static int SecondsToFrames(float seconds)
		{
			return Mathf.RoundToInt(seconds * FRAMES_PER_SECOND);
		}

		/// <summary>
		/// Point t of the way along an arc from a to b that rises height along normal, its highest point
		/// apex of the way along (a quadratic Bezier; an apex past 0..1 makes it overshoot and come back).
		/// </summary>
		public static Vector3 LerpArc3(Vector3 a, Vector3 b, Vector3 normal, float height, float apex, float t)
		{
			Vector3 control = Vector3.LerpUnclamped(a, b, apex) + normal.normalized * (2f * height);
			float u = 1f - t;
			return a * (u * u) + control * (2f * u * t) + b * (t * t);
		}

		/// <summary>
		/// Point t of the way along an arc from a to b that rises height upwards at its middle.
		/// </summary>
		public static Vector3 LerpArc2(Vector3 a, Vector3 b, float height, float t)
		{
			return LerpArc3(a, b, Vector3.up, height, 0.5f, t);
		}

		/// <summary>
		/// The color with its alpha replaced.
		/// </summary>
		public static Color NewColor(Color color, float alpha)
		{
			return new Color(color.r, color.g, color.b, alpha);
		}

		/// <summary>
		/// Component-wise a / b; a channel of b that is zero gives 1.
		/// </summary>
		public static Color DivideColors(Color a, Color b)
		{
			return new Color(Divide(a.r, b.r), Divide(a.g, b.g), Divide(a.b, b.b), Divide(a.a, b.a));
		}

		private static float Divide(float a, float b)
		{
			return b == 0f ? 1f : a / b;
		}

		/// <summary>
		/// The number in English words ("twenty one").
		/// </summary>
		public static string NumberToWords(int number)
		{
			if (number < 0)
			{
				return "minus " + NumberToWords(-number);
			}
			if (number < 20)
			{
				return SMALL_NUMBER_WORDS[number];
			}
			if (number < 100)
			{
				return TENS_WORDS[number / 10] + (number % 10 > 0 ? " " + SMALL_NUMBER_WORDS[number % 10] : string.Empty);
			}
			if (number < 1000)
			{
				return NumberToWordsScaled(number, 100, "hundred");
			}
			if (number < 1000000)
			{
				return NumberToWordsScaled(number, 1000, "thousand");
			}
			if (number < 1000000000)
			{
				return NumberToWordsScaled(number, 1000000, "million");
			}
			return NumberToWordsScaled(number, 1000000000, "billion");
		}

		private static string NumberToWordsScaled(int number, int scale, string scaleName)
		{
			string words = NumberToWords(number / scale) + " " + scaleName;
			return number % scale > 0 ? words + " " + NumberToWords(number % scale) : words;
		}

		/// <summary>
		/// The number in Roman numerals; empty for zero or less.
		/// </summary>
		public static string NumberToRomanNumerals(int number)
		{
			string numerals = string.Empty;
			for (int i = 0; i < ROMAN_VALUES.Length; i++)
			{
				while (number >= ROMAN_VALUES[i])
				{
					numerals += ROMAN_NUMERALS[i];
					number -= ROMAN_VALUES[i];
				}
			}
			return numerals;
		}

		/// <summary>
		/// The first transform below root (depth first) with that name, else what root.Find answers.
		/// </summary>
		public static Transform FindInTransformChildren(Transform root, string name)
		{
			return FindDescendant(root, name, StringComparison.Ordinal);
		}

		/// <summary>
		/// The first transform below root (depth first) whose name matches ignoring case, else what
		/// root.Find answers.
		/// </summary>
		public static Transform FindChildIgnoreCase(Transform root, string name)
		{
			return FindDescendant(root, name, StringComparison.OrdinalIgnoreCase);
		}

		private static Transform FindDescendant(Transform root, string name, StringComparison comparison)
		{
			Transform found = SearchDescendants(root, name, comparison);
			if (found != null)
			{
				return found;
			}
			return root.Find(name);
		}

		private static Transform SearchDescendants(Transform root, string name, StringComparison comparison)
		{
			foreach (Transform child in root)
			{
				if (string.Equals(child.name, name, comparison))
				{
					return child;
				}
				Transform found = SearchDescendants(child, name, comparison);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The T on the highest of t and its parents that has one.
		/// </summary>
		public static T GetComponentInHighestParent<T>(Transform t) where T : Component
		{
			T highest = null;
			for (; t != null; t = t.parent)
			{
				T[] found = t.GetComponents<T>();
				if (found.Length > 0)
				{
					highest = found[0];
				}
			}
			return highest;
		}

		/// <summary>
		/// Puts go (and, if asked, everything below it) on the named layer.
		/// </summary>
		public static void SetLayer(GameObject go, string layername, bool include_children = true)
		{
			int layer = LayerMask.NameToLayer(layername);
			go.layer = layer;
			if (include_children)
			{
				foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
				{
					t.gameObject.layer = layer;
				}
			}
		}

		/// <summary>
		/// Where the ground under (or over) position is: of the hits on the layers in layerMask along the
		/// line through position in direction up, the one nearest position; position itself if none.
		/// </summary>
		public static Vector3 FindGround(Vector3 position, Vector3 up, int layerMask)
		{
			Ray ray = new Ray(position + up.normalized * FIND_GROUND_HEIGHT, -up);
			Vector3 ground = position;
			float nearest = float.MaxValue;
			foreach (RaycastHit hit in Physics.RaycastAll(ray, 2f * FIND_GROUND_HEIGHT, layerMask))
			{
				float distance = (hit.point - position).sqrMagnitude;
				if (distance < nearest)
				{
					nearest = distance;
					ground = hit.point;
				}
			}
			return ground;
		}

		/// <summary>
		/// The materials of the renderers on go and, if asked, on its children.
		/// </summary>
		public static Material[] GetMaterials(GameObject go, bool includeChildren, bool includeInactive)
		{
			Renderer[] renderers = includeChildren ? go.GetComponentsInChildren<Renderer>(includeInactive) : go.GetComponents<Renderer>();
			List<Material> materials = new List<Material>();
			foreach (Renderer r in renderers)
			{
				materials.AddRange(r.materials);
			}
			return materials.ToArray();
		}

		/// <summary>
		/// Sets the alpha of every CanvasRenderer on target and below it.
		/// </summary>
		public static void SetAlphaRecursively(Transform target, float alpha)
		{
			foreach (CanvasRenderer cr in target.GetComponentsInChildren<CanvasRenderer>(true))
			{
				cr.SetAlpha(alpha);
			}
		}

		/// <summary>
		/// Fades the CanvasRenderers on target and below it from fromAlpha to toAlpha over secs of real
		/// time, telling onAlpha (if any) each alpha it sets. Run it as a coroutine.
		/// </summary>
		public static IEnumerator Fade(Transform target, float toAlpha, float secs, float fromAlpha, Action<float> onAlpha)
		{
			for (float time = 0f; time < secs; time += Time.unscaledDeltaTime)
			{
				SetFadeAlpha(target, Mathf.Lerp(fromAlpha, toAlpha, time / secs), onAlpha);
				yield return null;
			}
			SetFadeAlpha(target, toAlpha, onAlpha);
		}

		private static void SetFadeAlpha(Transform target, float alpha, Action<float> onAlpha)
		{
			SetAlphaRecursively(target, alpha);
			if (onAlpha != null)
			{
				onAlpha(alpha);
			}
		}

		/// <summary>
		/// Calls onStep each frame for secs of real time with how far along it is (0 to 1, ending on 1),
		/// then onDone (if any). Run it as a coroutine.
		/// </summary>
		public static IEnumerator DoForDuration(float secs, Action<float> onStep, Action onDone = null)
		{
			for (float time = 0f; time < secs; time += Time.unscaledDeltaTime)
			{
				onStep(time / secs);
				yield return null;
			}
			onStep(1f);
			if (onDone != null)
			{
				onDone();
			}
		}

		/// <summary>
		/// The scale factor of the canvas that rt is on: screen pixels per canvas unit.
		/// </summary>
		public static float GetCanvasScale(RectTransform rt)
		{
			Canvas canvas = rt.GetComponentInParent<Canvas>();
			return canvas != null ? canvas.rootCanvas.scaleFactor : 1f;
		}

		/// <summary>
		/// The screen rectangle, in pixels, that rt covers.
		/// </summary>
		public static Rect ScreenRectForRectTransform(RectTransform rt)
		{
			Vector3[] corners = new Vector3[4];
			rt.GetWorldCorners(corners);
			Camera cam = CanvasCamera(rt.GetComponentInParent<Canvas>());
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
			Vector2 max = new Vector2(float.MinValue, float.MinValue);
			foreach (Vector3 corner in corners)
			{
				Vector2 p = RectTransformUtility.WorldToScreenPoint(cam, corner);
				min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
				max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
			}
			return new Rect(min, max - min);
		}

		/// <summary>
		/// The position on canvas, in its world space, that covers worldPosition as the canvas's camera
		/// (or the main camera) sees it; z is how far behind the canvas plane it lies.
		/// </summary>
		public static Vector3 ProjectOntoCanvas(Vector3 worldPosition, Canvas canvas, float z = 0f)
		{
			Canvas root = canvas.rootCanvas;
			Camera worldCamera = root.worldCamera != null ? root.worldCamera : Camera.main;
			Vector2 screen = RectTransformUtility.WorldToScreenPoint(worldCamera, worldPosition);
			Camera cam = CanvasCamera(root);
			if (cam == null)
			{
				return new Vector3(screen.x, screen.y, z);
			}
			return cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, root.planeDistance + z));
		}

		/// <summary>
		/// The camera that renders canvas; null for a screen overlay, whose world space is screen pixels.
		/// </summary>
		private static Camera CanvasCamera(Canvas canvas)
		{
			if (canvas == null)
			{
				return null;
			}
			Canvas root = canvas.rootCanvas;
			return root.renderMode == RenderMode.ScreenSpaceOverlay ? null : root.worldCamera;
		}
	}
}
