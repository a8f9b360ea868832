/*
 * Edits and displays one test character for the battle tester. Setup stores the character and its
 * selector entry, fills the four input fields, refreshes the read-only stat rows and binds a
 * handler to each input. Each handler parses the typed text, colours the field white or red
 * depending on whether the value is in range, and writes the change into the character. It then
 * notifies the selector through CharacterUpdated and calls Refresh so the derived stats are
 * redrawn. The Set...Maxed methods only write text into an input and rely on that input's
 * value-changed event to run its handler.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DB;

public class submenu_BattleTesterHeroInfo : MonoBehaviour
{
    public listItem_BattleTesterHeroStat rarity;
    public listItem_BattleTesterHeroStat race;
    public listItem_BattleTesterHeroStat affinity;
    public listItem_BattleTesterHeroStat powerOverride;

    public listItem_BattleTesterHeroStat level;
    public listItem_BattleTesterHeroStat rank;
    public listItem_BattleTesterHeroStat skillLevel;

    public listItem_BattleTesterHeroStat power;
    public listItem_BattleTesterHeroStat hp;
    public listItem_BattleTesterHeroStat attack;
    public listItem_BattleTesterHeroStat defense;
    public listItem_BattleTesterHeroStat critChance;
    public listItem_BattleTesterHeroStat critDamage;
    public listItem_BattleTesterHeroStat speed;

    public listItem_BattleTesterHeroStat skill1;
    public listItem_BattleTesterHeroStat skill2;
    public listItem_BattleTesterHeroStat skill3;
    public listItem_BattleTesterHeroStat skill4;
    public listItem_BattleTesterHeroStat skill5;
    public listItem_BattleTesterHeroStat skill6;
    public listItem_BattleTesterHeroStat friendship;

    public Text title;
    public Text maxSkill;

    private Character character;
    private listItem_BattleTesterHeroSelect heroSelect;
    public void Setup(Character c, listItem_BattleTesterHeroSelect heroSelect)
    {
        character = c;
        this.heroSelect = heroSelect;

        // The fields are filled before the handlers are rebound below; a null character clears
        // them.
        powerOverride.input.text = character == null ? null : character.powerOverride.ToString();
        level.input.text = character == null ? null : character.level.ToString();
        rank.input.text = character == null ? null : character.rank.ToString();
        skillLevel.input.text = character == null ? null : character.awakenedLevel.ToString();

        Refresh();

        // Listeners are removed first so that repeated Setup calls do not stack handlers on the
        // same input.
        powerOverride.input.onValueChanged.RemoveAllListeners();
        powerOverride.input.onValueChanged.AddListener((string val) =>
        {
            int outInt = 0;
            bool valid = int.TryParse(val, out outInt);
            // Only a parsed value of zero or more is applied; anything else turns the text red and
            // leaves powerOverride unchanged.
            if(valid && outInt >= 0)
            {
                powerOverride.input.textComponent.color = Color.white;

                if(character != null)
                {
                    character.powerOverride = outInt;
                    this.heroSelect.CharacterUpdated();
                }
            }
            else
            {
                powerOverride.input.textComponent.color = Color.red;
            }

            Refresh();
        });
        powerOverride.input.onValidateInput = validateAsNumber;

        level.input.onValueChanged.RemoveAllListeners();
        level.input.onValueChanged.AddListener((string val) =>
        {
            int outInt = 0;
            bool valid = int.TryParse(val, out outInt);
            if(valid && outInt > 0 && outInt <= 60)
            {
                level.input.textComponent.color = Color.white;
                if(character != null)
                {
                    // The level is set by writing the total experience for that level and rarity
                    // into exp, not by assigning a level value.
                    character.exp = GSLevelExperience.total(outInt, character.rarity);
                    this.heroSelect.CharacterUpdated();
                }
            }
            else
            {
                level.input.textComponent.color = Color.red;
            }

            Refresh();
        });
        level.input.onValidateInput = validateAsNumber;

        rank.input.onValueChanged.RemoveAllListeners();
        rank.input.onValueChanged.AddListener((string val) =>
        {
            int outInt = 0;
            bool valid = int.TryParse(val, out outInt);
            // Unlike level and power, rank is always written. A value outside 1 to 6, or an empty
            // field, turns the text red and sets rank 1; typing 9, for example, gives rank 1.
            int newRank = 1;
            if(valid && outInt > 0 && outInt <= 6)
            {
                rank.input.textComponent.color = Color.white;
                newRank = outInt;
            }
            else
            {
                rank.input.textComponent.color = Color.red;
            }

            if(character != null)
            {
                character.rank = newRank;
                this.heroSelect.CharacterUpdated();
            }

            Refresh();
        });
        rank.input.onValidateInput = validateAsNumber;

        skillLevel.input.onValueChanged.RemoveAllListeners();
        skillLevel.input.onValueChanged.AddListener((string val) =>
        {
            int outInt = 0;
            bool valid = int.TryParse(val, out outInt);
            // The range check only sets the colour. The typed value is applied below even when it
            // exceeds maxAwakeningLevel, and an unparsable field counts as 0.
            if(valid && outInt >= 0 && outInt <= (character == null ? 0 : character.maxAwakeningLevel))
            {
                skillLevel.input.textComponent.color = Color.white;
            }
            else
            {
                skillLevel.input.textComponent.color = Color.red;
            }

            if(character != null)
            {
                // Builds a fresh key set for awakening levels 1 through outInt, mapping each key
                // found in AwakenDB.s_AwakenKeys to 1 and skipping levels with no entry. For 3 the
                // set holds the keys for levels 1, 2 and 3; for 0 it is empty.
                var unitKeys = new Dictionary<int, int>();
                for(int i = 1; i <= outInt; i++)
                {
                    if(AwakenDB.s_AwakenKeys.ContainsKey(i))
                    {
                        unitKeys[AwakenDB.s_AwakenKeys[i]] = 1;
                    }
                }

                character.unitKeys = unitKeys;
                this.heroSelect.CharacterUpdated();
            }

            Refresh();
        });
        skillLevel.input.onValidateInput = validateAsNumber;
    }

    public void SetLevelMaxed()
    {
        // Assigning text raises onValueChanged, so the level handler applies 60 to the character.
        level.input.text = "60";
    }

    public void SetRankMaxed()
    {
        rank.input.text = "6";
    }

    public void SetSkillLevelMaxed()
    {
        // Needs a character; a null one throws here.
        skillLevel.input.text = character.maxAwakeningLevel.ToString();
    }

    /// <summary>
    /// Rejects a character by returning '\0' when the text with that character appended would not
    /// parse as an int. A lone '-' and any digit that would overflow int are refused, so only
    /// digits within int range can be typed. The check always appends at the end, whatever
    /// charIndex is.
    /// </summary>
    private char validateAsNumber(string input, int charIndex, char addedChar)
    {
        int outInt = 0;
        bool valid = int.TryParse(input + addedChar, out outInt);
        if(!valid)
        {
            addedChar = '\0';
        }

        return addedChar;
    }

    public void Refresh()
    {
        // When no character is set, every row is blanked and the title reads "Hero Info". Crit
        // values are fractions shown as percentages, so 0.15 becomes 15%.
        title.text = character == null ? "Hero Info" : character.displayName + " " + character.name;
        rarity.text = character == null ? null : character.displayRarity.ToUpper();
        rarity.value.color = character == null ? Color.white : character.rarityColor;
        race.text = character == null ? null : character.race;
        affinity.text = character == null ? null : character.affinity;

        maxSkill.text = character == null ? null : character.maxAwakeningLevel.ToString();
        power.text = character == null ? null : GameUtil.FormatNumber(Mathf.RoundToInt(character.displayPower));
        hp.text = character == null ? null : character.maxHP.ToString();
        attack.text = character == null ? null : Mathf.RoundToInt(character.attackDamageBasic).ToString();
        defense.text = character == null ? null : Mathf.RoundToInt(character.defenseRating).ToString();
        critChance.text = character == null ? null : Mathf.RoundToInt(character.Crit * 100.0f) + "%";
        critDamage.text = character == null ? null : Mathf.RoundToInt(character.CritDamage * 100.0f) + "%";
        speed.text = character == null ? null : Mathf.RoundToInt(character.speed).ToString();

        skill1.text = character == null ? null : character.skillID1;
        skill2.text = character == null ? null : character.skillID2;
        skill3.text = character == null ? null : character.skillID3;
        skill4.text = character == null ? null : character.skillID4;
        skill5.text = character == null ? null : character.skillID5;
        skill6.text = character == null ? null : character.skillID6;
        friendship.text = character == null ? null : character.friendshipSkillID;
    }
}
