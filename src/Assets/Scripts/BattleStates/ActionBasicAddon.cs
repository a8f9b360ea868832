using UnityEngine;

/// <summary>
/// An effect (FX prefab) that an action spawns on its caster or on its targets, optionally attached to a bone.
/// </summary>
public class ActionBasicAddon : MonoBehaviour
{
	public enum CastOn { Target, Self }

	public CastOn castOn;

	/* name of the bone to attach to; empty to stay at the character's position */
	public string attachTo = string.Empty;

	/* seconds to wait before the addon spawns */
	public float startDelay;

	/* mirror the addon when its character was flipped */
	public bool flipIfCharFlipped;
}
