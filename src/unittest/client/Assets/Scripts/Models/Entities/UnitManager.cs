using UnityEngine;

/**
 *  This class manages updating the data in the global user object for all heroes the user owns.
 *  This includes adding heroes, updating existing heroes, etc. Also, it sends out notifications for
 *  other parts of the game to react to (such as level ups, star ups, costume absortion, etc.).
 */
public class UnitManager {

	/**
	 *  General structure used to notify the game whenever units are added, removed, or updated.
	 */
	public delegate void UnitsUpdated(Character[] updatedUnits, string source);
	public static event UnitsUpdated OnUnitsUpdate;
	
	/**
	 *	Notifies the game that new units have been added.
	 */
	public delegate void NewUnitsAdded(Character[] newUnits, string source);
	public static event NewUnitsAdded OnNewUnitsAdded;

	/**
	 *  General structure used to notify the game whenever a unit leveled up.
	 */
	public delegate void UnitLevelUp(Character c, string source);
	public static event UnitLevelUp OnUnitLevelUp;

	/**
	 *  General structure used to notify the game whenever a unit ranked up.
	 */
	public delegate void UnitRankUp(Character c, string source);
	public static event UnitRankUp OnUnitRankUp;

	/**
	 *  Called whenever the user awakens their unit by costume upgrading them.
	 */
	public delegate void UnitAwakenUp(Character c, string source);
	public static event UnitAwakenUp OnUnitAwakenUp;
	
	/**
	 *  Add an obtained unit to the user profile. This is called upon every add/create of a unit response from the server.
	 */
	public static void addUnit(Character unit, string source){
		// Check to see if it exists first.
		if (BlitzHelper.currentUser.units.ContainsKey(unit.unitID)) {
			// A duplicate ID is logged and ignored, so the existing unit is kept and no event
			// fires.
			Debug.LogError("Unit ID " + unit.unitID + " already exists!");
			return;
		}
		
		// The unit is stored before the events fire so handlers can already find it in
		// currentUser.units.
		BlitzHelper.currentUser.units.Add (unit.unitID, unit);
		if (OnUnitsUpdate != null) { OnUnitsUpdate (new Character[] { unit }, source); }
		if (OnNewUnitsAdded != null) { OnNewUnitsAdded(new Character[] { unit }, source); }
	}

	/**
	 *  Add a grid of obtained units to the user profile. This is called upon every add/create of units response
	 *  from the server.
	 */
	public static void addUnits(Character[] units, string source){
		// Append to the users list of heroes.
		foreach(Character unit in units) {

			// Check to see if it exists first.
			if (BlitzHelper.currentUser.units.ContainsKey(unit.unitID)) {
				// Duplicates are skipped and the loop goes on with the rest.
				Debug.LogError("Unit ID " + unit.unitID + " already exists!");
				continue;
			}

			BlitzHelper.currentUser.units.Add(unit.unitID, unit);

			// Notify the user that they have a new unit if they haven't seen it.
			NotificationManager.Notify(unit.unitID, NotificationManager.NotificationType.New, NotificationManager.NotificationCategory.Hero);
		}

		// Notify the game that we added new units
		if (OnUnitsUpdate != null) { OnUnitsUpdate (units, source); }
		if (OnNewUnitsAdded != null) { OnNewUnitsAdded(units, source); }
	}

	/**
	 *	Updates the unit's keys in the global user 
	 *
	 *	@param unitID The ID of the unit to update
	 *	@param kID The ID that corresponds to the key obtained
	 *	@param q The quantity of the key obtained for the unit
	 */
	public static void addUnitKey(int unitID, int kID, int q, string source) {
		// An unknown unitID is ignored, so no event fires and notifications are not refreshed.
		if (BlitzHelper.currentUser.units.ContainsKey(unitID)) {

			// Update the unit
			BlitzHelper.currentUser.units[unitID].AddUnitKey(kID, q);

			// Tell the game that the units have changed.
			if (OnUnitsUpdate != null) { OnUnitsUpdate (new Character[] { BlitzHelper.currentUser.units[unitID] }, source); }

			// refresh upgrade notification.
			NotificationManager.UpdateUpgradeNotifications();
		}
	}
	
	/**
	 * Updates the local unit data with new unit data passed in from the server, and automatically stores this
	 * into the user object. This method will also check to see if the updated hero has leveled up or star-leveled up, and 
	 * sends out a notification if it has.
	 * @param uData the unit data we are updating
	 */
	public static void UnitsAltered(ServerObjects.unitDataObj uData, string source){
		// Check to see if hero exists first.
		if (BlitzHelper.currentUser.units.ContainsKey(uData.unitID)) {
			
			// Fetch old result to compare to updated result
			Character oldChar = BlitzHelper.currentUser.units[uData.unitID];
			// A new Character replaces the stored one instead of changing it, so oldChar keeps its
			// previous level, rank and awakenedLevel for the comparisons below.
			Character newChar = Character.FromCharacter(GSCharacter.ByClassID(uData.classID), uData.exp, uData.unitID, uData.unitKeys, -1f, BattleInitChar.BossType.NotBoss);
			// FromCharacter takes no rank argument, so the rank is copied here, and the rank-up
			// check depends on it.
			newChar.rank = uData.rank;
			
			// Update the hero's info
			BlitzHelper.currentUser.units[uData.unitID] = newChar;
			
			// Check for level up between old and updated results
			if (newChar.level > oldChar.level) {
				// One update can raise level, rank and awaken events in that order, and
				// OnUnitsUpdate always comes last.
				if (OnUnitLevelUp != null) { OnUnitLevelUp(newChar, source); }
			}

			// Check for rank up between old and updated results
			if (newChar.rank > oldChar.rank) {
				if (OnUnitRankUp != null) { OnUnitRankUp(newChar, source); }
			}

			// Check for costume upgrades between old and updated results
			if (newChar.awakenedLevel > oldChar.awakenedLevel) {
				if (OnUnitAwakenUp != null) { OnUnitAwakenUp(newChar, source); }
			}

			// Tell the game that the units have changed.
			if (OnUnitsUpdate != null) { OnUnitsUpdate (new Character[] { BlitzHelper.currentUser.units[uData.unitID] }, source); }
		}
	}

	/**
	 *  Updates the given units with the amount of exp they got from a battle or something else. This is intended for
	 *  updating multiple units at once.
	 * @param unitExp The log of units we updated.
	 */
	public static void UnitsExpAdded(ServerObjects.unitexpResponseObj[] unitExp, string source) {
		// With null input or no unit table, nothing fires, not even OnUnitsUpdate.
		if (unitExp == null || BlitzHelper.currentUser.units == null) {
			return;
		}

		// The capacity is an upper bound, because unknown IDs are skipped. The list may end up
		// empty, and OnUnitsUpdate still fires with an empty array.
		System.Collections.Generic.List<Character> updatedChars = new System.Collections.Generic.List<Character>(unitExp.Length);
		for (int i = 0; i < unitExp.Length; ++i) {
			// Check to see if unit exists first.
			if (BlitzHelper.currentUser.units.ContainsKey(unitExp[i].unitID)) {
				// Update for every character with the data we got.
				Character c = BlitzHelper.currentUser.units[unitExp[i].unitID];
				updatedChars.Add(c);

				// Here the unit is changed in place and level is read again after exp is set, so
				// the old level must be captured first.
				int oldLevel = c.level;
				c.exp = unitExp[i].exp;

				// Tell the user if we leveled the unit up.
				if (c.level > oldLevel) {
					if (OnUnitLevelUp != null) { OnUnitLevelUp(c, source); }
				}
			}
		}

		// Call the events to notify the rest of the game that units have been updated.
		if (OnUnitsUpdate != null) { OnUnitsUpdate(updatedChars.ToArray(), source); }
	}
	
	/**
	 * This method searches for a specific unit in the user object and then removes it from the list. It particularly removes
	 * units when a user fuses them and when they sell specific units.
	 * @param uID this is the unit's ID registered in the users look up table for that specific unit
	 */
	public static void removeUnit(int uID, string source)
    {
        for (int i = 0; i < BlitzHelper.currentUser.units.Count; ++i)
        {
            if (BlitzHelper.currentUser.units.ContainsKey(uID))
            {
                // Tell the game that the units have changed.
                if (OnUnitsUpdate != null) { OnUnitsUpdate(new Character[] { BlitzHelper.currentUser.units[uID] }, source); }

                // Removal comes after the update event so that listeners can still look the unit
                // up. An unknown uID does nothing.
                BlitzHelper.currentUser.units.Remove(uID);
                break;
            }
        }
    }
	}
