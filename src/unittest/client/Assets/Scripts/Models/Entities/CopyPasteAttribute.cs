/*
 * Marker attribute for fields; it adds no members to Unity's PropertyAttribute.
 */
using UnityEngine;

public class CopyPasteAttribute : PropertyAttribute {
	
}
