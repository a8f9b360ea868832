/// <summary>
/// A JSON file that JSONManager has loaded, with the version it was loaded at.
/// </summary>
public struct JSONAsset
{
	public bool downloaded;
	public string json;
	public int version;
}
