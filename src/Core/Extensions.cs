using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extension methods of the game's core, in the global namespace, where their callers find them.
/// </summary>
public static class CoreExtensions
{
	/// <summary>
	/// Whether o is a boxed number of a built-in numeric type.
	/// </summary>
	public static bool IsNumber(this object o)
	{
		return o is sbyte || o is byte || o is short || o is ushort || o is int || o is uint
			|| o is long || o is ulong || o is float || o is double || o is decimal;
	}

	/// <summary>
	/// UITintable.SetBaseColor as an extension.
	/// </summary>
	public static void SetBaseColor(this Graphic graphic, Color color)
	{
		UITintable.SetBaseColor(graphic, color);
	}

	/// <summary>
	/// UIDesaturater.SetDesaturated as an extension.
	/// </summary>
	public static void SetDesaturated(this GameObject gameObject, bool desaturated)
	{
		UIDesaturater.SetDesaturated(gameObject, desaturated);
	}
}

namespace Core.Extensions
{
	// Named by using lines in src/; the extensions their files call are in the global namespace
	// (CoreExtensions here, TransformExtensions.ApplyRecursively in src/Assets/Scripts/Managers).
}
