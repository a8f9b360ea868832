/// <summary>
/// The endpoints reply: where the game server, asset bundles, JSON files and analytics live, and
/// which environment ("release", "stable", "rc", else dev) they belong to.
/// </summary>
public class EndpointsObject
{
	public string gameServer;
	public string assetBundleLocation;
	public string jsonLocation;
	public string enviroment;
	public string analyticsServer;
}
