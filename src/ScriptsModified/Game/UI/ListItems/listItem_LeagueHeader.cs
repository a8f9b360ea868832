/*
 * Shows a brawl league header in a scroll list, with a banner, league title, trophy range and a
 * live countdown. LeagueHeaderData carries the brawl and a fixed row size for the list, and names
 * listItem_LeagueHeader as the type that renders it. Setup fills in the parts that do not change
 * from the league tier. Update then re-reads the brawl's remaining seconds every frame to choose
 * and format the timer text.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class LeagueHeaderData : ScrollBox2DataSource
{
	public Brawl brawl;

	/// <summary>
	/// Shared by all rows, so every header is 660 by 129.
	/// </summary>
	private static Vector2 size = new Vector2(660f, 129f);
	public Vector2 Size() { return size; }

	public Type ListItemType() { return typeof(listItem_LeagueHeader); }
}

public class listItem_LeagueHeader : MonoBehaviour, ScrollBox2ListItem<LeagueHeaderData>
{
	public SpriteSwapper leagueHeader;
	public Text leagueTitle;
	public Text timeLeft;
	public Text trophyRange;
	private long tournamentSecondsRemaining = long.MaxValue;
	private Brawl brawl;
	
	// PUBLIC FUNCS
	//------------------------------------
	public static listItem_LeagueHeader Instantiate(Brawl brawl)
	{
		listItem_LeagueHeader renderer = MonoBehaviour.Instantiate<listItem_LeagueHeader>(Resources.Load<listItem_LeagueHeader>(ResourcePaths.LISTITEM_LEAGUEHEADER_RESOURCES_PATH));
		renderer.Setup(brawl);
		
		return renderer;
	}

	public void Setup(LeagueHeaderData leagueHeaderData)
	{
		this.Setup(leagueHeaderData.brawl);
	}
	
	//------------------------------------
	public void Setup(Brawl brawl)
	{
		this.brawl = brawl;
		leagueHeader.SetSprite(DB.PvpDB.GetLeagueAccountBanner(this.brawl.tier));
		DB.PvpDB.pvpTier currentTier = DB.PvpDB.GetPVPTier(this.brawl.tier);
		// An unknown tier shows "NO LEAGUE" and a blank range. The trophyRange label is optional
		// on the prefab.
		if (currentTier == null) 
		{
			leagueTitle.text = "NO LEAGUE";
			if(this.trophyRange != null) 
			{
				this.trophyRange.text = Core.Str.EMPTY;
			}
		}
		else
		{
			leagueTitle.text = string.Format("{0} LEAGUE", currentTier.name).ToUpper();
			
			if(this.trophyRange != null) 
			{
				// The tier with ID 7 shows no upper bound, so a minTrophy of 3000 gives "3000+".
				// Other tiers show "min - max".
				if (currentTier.ID == 7) 
				{
					this.trophyRange.text = currentTier.minTrophy.ToString () + "+";
				} 
				else 
				{
					this.trophyRange.text = currentTier.minTrophy.ToString () + " - " + currentTier.maxTrophy.ToString ();
				}
			}
			
		}

		InitializeTournamentTimer();
	}

	public void InitializeTournamentTimer()
	{
		if (brawl != null) 
		{
			tournamentSecondsRemaining = brawl.secondsUntilEnd;
		}
	}

	private void UpdateTournamentTimer(float deltaTime)
	{
		// A null brawl or tier 0 hides the timer entirely.
		if (brawl == null || (int)brawl.tier == 0) 
		{
			timeLeft.gameObject.SetActive(false);
			return;
		}
		else
		{
			timeLeft.gameObject.SetActive(true);
		}
		// The remaining time is re-read from the brawl every frame, replacing the value
		// InitializeTournamentTimer stored.
		tournamentSecondsRemaining = brawl.secondsUntilEnd;
		if (tournamentSecondsRemaining >= 0) 
		{
			// A known tier with a user list counts down to the end of the brawl. Otherwise the
			// same seconds are shown as time until the next brawl starts, and negative seconds
			// show the waiting message.
			if (brawl != null && DB.PvpDB.GetPVPTier(brawl.tier) != null && brawl.users != null)
			{
				timeLeft.text = string.Format("<color=#FFFFFFFF>Brawl Ends In:</color> {0}", TimeStringConverter.SecToString((int)tournamentSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
			} 
			else 
			{
				timeLeft.text = string.Format("<color=#FFFFFFFF>Next Brawl Starts In:</color> {0}", TimeStringConverter.SecToString((int)tournamentSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
			}
		}
		else 
		{
			timeLeft.text = "Brawl Ended. Waiting on a new one to start...";
		}
	}

	void Update()
	{
		UpdateTournamentTimer(Time.deltaTime);
	}
}
