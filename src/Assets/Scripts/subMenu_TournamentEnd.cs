/*
 * Shows the end-of-season tournament results for one brawl. Setup fills in the league name, a date
 * range and a scrolling list of participant rows, then starts RewardSequence. RewardSequence
 * scrolls to the current player's row and launches flying currency toward the village coin
 * counter. The close callback given to Setup is held until the object is disabled, which ButtonOk
 * does; OnDisable fires it once and clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DB;

public class subMenu_TournamentEnd : MonoBehaviour
{
	//-------------------------------------------------------------------------
	[SerializeField] private Text txtLeageName;
	[SerializeField] private Text txtLeagueTimeRange;
	[SerializeField] private ScrollBox2 scrollBox;

    public GameObject leaderboardUserPrefab;
    public SpriteSwapper leagueHeader;
    private System.Action onClose;

	//-------------------------------------------------------------------------
	public void Setup (Brawl brawl = null, System.Action onClose = null)
	{
		// With no brawl there is nothing to show, so the panel is left as it is and the caller's
		// close callback runs at once instead of on disable.
		if(brawl == null)
		{
			if(onClose != null)
			{
				onClose();
			}
			return;
		}

		this.onClose = onClose;

		DB.PvpDB.Tournament tounr = null;
		List<DB.PvpDB.TournamentUser> users = null;
		var pvpTier = DB.PvpDB.GetPVPTier(brawl.tier);

		txtLeageName.text = pvpTier.name;

		// brawl.start and brawl.end are read as seconds since the Unix epoch in UTC; for example,
		// a start of 86400 adds one day and prints as January 2.
		DateTime dtStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		DateTime dtEnd = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		double dblStart = System.Convert.ToDouble(brawl.start);
		double dblEnd = System.Convert.ToDouble(brawl.end);
		TimeSpan spanStart = TimeSpan.FromSeconds(dblStart);
		TimeSpan spanEnd = TimeSpan.FromSeconds(dblEnd);
		dtStart = dtStart.Add(spanStart);
		dtEnd = dtEnd.Add(spanEnd);
		
		txtLeagueTimeRange.text = "End of Season (" + dtStart.ToString("MMMM") + " " + dtStart.Day + " - " + dtEnd.ToString("MMMM") + " " + dtEnd.Day + ")";

		gameObject.SetActive(true);

		leagueHeader.SetSprite(DB.PvpDB.GetLeagueAccountBanner(brawl.tier), false);
		int myID = 0;

		scrollBox.Clear();

		List<LeaderboardUserDataEnd> dataSource = new List<LeaderboardUserDataEnd>(brawl.users.Count);
		// Stays 0 when the current user is not among brawl.users, so the list then scrolls to the
		// first row.
		int playerIndex = 0;
		for(int i = 0; i < brawl.users.Count; i++)
		{
			int rank = 0;
			if(tounr != null && users != null)
			{
				for(int j = 0; j < users.Count; j++)
				{
					if(users[j].ID == brawl.users[i].userID)
					{
						rank = j + 1;
						break;
					}
				}
			}

			if(BlitzHelper.currentUser.ID == brawl.users[i].userID)
			{

				myID = BlitzHelper.currentUser.ID;
			}
			LeaderboardUserDataEnd listdata = new LeaderboardUserDataEnd();
			listdata.user = brawl.users[i];
			listdata.tier = brawl.tier;
			listdata.index = i;
			
			if(brawl.users[i].userID == BlitzHelper.currentUser.ID)
			{
				playerIndex = i;
			}
			dataSource.Add(listdata);
		}

		// Rows are passed as data together with the prefab, and each row's index records that
		// user's position in brawl.users.
		scrollBox.AddItems(dataSource, leaderboardUserPrefab, false);

		StartCoroutine(RewardSequence(playerIndex));	
	}

	//-------------------------------------------------------------------------
	IEnumerator RewardSequence(int playerIndex)
	{
		scrollBox.ScrollToIndex(playerIndex);

		yield return new WaitForSeconds(0.4f);

		SpriteFlyer.CreateFlyingCurrencySprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, transform, VillageManager.Instance.m_TargetCoin.GetComponent<RectTransform>(), 10, 2);

		yield return null;
	}

	//-------------------------------------------------------------------------
	public void ButtonOk ()
	{
		gameObject.SetActive(false);
	}

	public void OnDisable()
    {
        // Clearing after the call means a later disable with no new Setup fires nothing.
        if (onClose != null)
        {
            this.onClose();
            this.onClose = null;
        }
    }
}
