/*
 * One entry in a server selection list. Instantiate clones the prefab, shows the server name and
 * keeps the server, asset, JSON and analytics locations on the instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_ServerChoice : MonoBehaviour {

	public Text m_TxtServerName;

	private string m_ServerName;
	private string m_ServerAddress;
    private string m_AssetLoc;
    private string m_JsonLoc;
    private string m_AnalyticsAddress;

	public static listItem_ServerChoice Instantiate(string serverName, string serverAddress, string assetLoc, string jsonLoc, string analyticsServer)
    {
        listItem_ServerChoice newServerOption = Instantiate( Resources.Load<listItem_ServerChoice>("UI/Listitems/listItem_ServerChoice") );
        newServerOption.m_ServerName = serverName;
        newServerOption.m_ServerAddress = serverAddress;
        // Only the name is displayed. The other values stay private to the instance.
        newServerOption.m_TxtServerName.text = serverName;
        newServerOption.m_AssetLoc = assetLoc;
        newServerOption.m_JsonLoc = jsonLoc;
        newServerOption.m_AnalyticsAddress = analyticsServer;
        return newServerOption;
    }

	public void ButtonSelected()
	{
        
	}
}
