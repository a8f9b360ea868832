/// <summary>
/// Whether a tracking event reports something that happened or a user attribute.
/// </summary>
public enum TrackingEventType
{
	EVENT,
	USER_ATTR
}
