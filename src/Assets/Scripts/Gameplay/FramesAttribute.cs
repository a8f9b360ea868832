using UnityEngine;

/// <summary>
/// Marks a float field that holds seconds, which the inspector shows as animation frames.
/// </summary>
public class FramesAttribute : PropertyAttribute
{
}
