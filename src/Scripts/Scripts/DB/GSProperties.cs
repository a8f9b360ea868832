/*
 * Stores key-value settings whose untyped value is converted on read through Convert. A missing id
 * or a null value yields 0, or null for the string form.
 */
using System;

[Serializable]
public class GSProperties : GSStaticData<GSProperties> {
	public object value;

	public static float ByIdAsFloat(string id) {
		var item = ByID(id);
		if (item != null) {
			var val = item.value;
			if (val != null) {
				return Convert.ToSingle(val);
			}
		}
		return 0;
	}
		
	public static int ByIdAsInt(string id) {
		var item = ByID(id);
		if (item != null) {
			var val = item.value;
			if (val != null) {
				return Convert.ToInt32(val);
			}
		}
		return 0;
	}
		
	public static string ByIdAsString(string id) {
		var item = ByID(id);
		if (item != null) {
			var val = item.value;
			if (val != null) {
				return Convert.ToString(val);
			}
		}
		return null;
	}
}
