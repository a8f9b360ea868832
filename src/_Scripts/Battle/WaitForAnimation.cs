/// <summary>
/// Holds the battle flow (the wave change and the end of the battle) while an animation it must wait for is playing.
/// </summary>
public static class WaitForAnimation
{
	/// <summary>
	/// True while such an animation is playing; the battle waits until it is false again.
	/// </summary>
	public static bool waiting;
}
