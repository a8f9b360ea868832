/// <summary>
/// An ACOverride subtype that declares no members of its own.
/// </summary>
public class BlockOverride : ACOverride { }
