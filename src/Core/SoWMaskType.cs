using System;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// The masks of the Shard of Whispers; a value indexes ShardOfWhispersMaskHandler's mask roots.
	/// </summary>
	public enum SoWMaskType
	{
		None
	}

	/// <summary>
	/// Labels the elements of an array field with the names of an enum's values.
	/// </summary>
	public class EnumListAttribute : PropertyAttribute
	{
		public readonly Type enumType;

		public EnumListAttribute(Type enumType)
		{
			this.enumType = enumType;
		}
	}
}
