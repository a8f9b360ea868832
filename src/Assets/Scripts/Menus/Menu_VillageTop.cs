/*
 * Shows or hides the sections of the village top bar in a single call. By default every section is
 * shown except quick loot.
 */
using UnityEngine;

public class menu_VillageTop : MonoBehaviour
{
    [SerializeField] private GameObject usernameSection;
    [SerializeField] private GameObject currencySection;
    [SerializeField] private GameObject optionsSection;
    [SerializeField] private GameObject pveStamSection;
    [SerializeField] private GameObject chatSection;
    [SerializeField] private GameObject questList;
	[SerializeField] private GameObject quickLootSection;

    public void Setup(bool rootIsVisible, bool showUsername = true, bool showCurrency = true, bool showOptions = true, bool showPVEStam = true, bool showChat = true, bool showQuests = true, bool showQuickLoot = false)
    {
        // Children are toggled even when the root is hidden, so their states are already correct
        // when the root is shown later.
        gameObject.SetActive(rootIsVisible);
        usernameSection.SetActive(showUsername);
        currencySection.SetActive(showCurrency);
        optionsSection.SetActive(showOptions);
        pveStamSection.SetActive(showPVEStam);
        chatSection.SetActive(showChat);
        questList.SetActive(showQuests);
		quickLootSection.SetActive (showQuickLoot);
    }
}
