/// <summary>
/// The reaction an action's hits trigger on their targets: the get-hit or the buff animation.
/// </summary>
public enum getHitTriggerType { getHit, getBuff }
