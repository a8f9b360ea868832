/*
 * Lets one battle-tester slot pick a hero from a dropdown, and keeps that choice across sessions
 * in PlayerPrefs. Setup fills the dropdown from the entries, hooks value changes and taps, and
 * then restores the slot's saved hero. Every change reports the current Character to the
 * onSelected callback. CharacterUpdated then writes the slot's saved JSON, or deletes it. The
 * saved key is "BattleTesterHeroSlot" plus the slot number, so each slot is stored on its own.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using System;

public class listItem_BattleTesterHeroSelect : MonoBehaviour {
    /// <summary>
    /// Pairs a dropdown option with its hero data. A null c stands for an empty choice that clears
    /// the slot.
    /// </summary>
    public class Entry {
        public Dropdown.OptionData option;
        public GSCharacter c;
        public Entry(Dropdown.OptionData option, GSCharacter c) {
            this.option = option;
            this.c = c;
        }
    }

    /// <summary>
    /// The JSON shape stored in PlayerPrefs. rank starts at 1, so saved data without a rank field
    /// restores as rank 1.
    /// </summary>
    private class SavedCharacter {
        public string id;
        public Dictionary<int, int> unitKeys;
        public int exp;
        public int rank = 1;
        public float powerOverride;

        public SavedCharacter() { }

        public SavedCharacter(Character c) {
            id = c.id;
            exp = c.exp;
            unitKeys = c.unitKeys;
            rank = c.rank;
            powerOverride = c.powerOverride;
        }
    }

    public Dropdown dropdown;
    [NonSerialized]
    public Character character;
    int slot;
    Action<Character, listItem_BattleTesterHeroSelect> onSelected;
    List<Entry> entries;

    public void Setup(int slot, List<Entry> entries, Action<Character, listItem_BattleTesterHeroSelect> onSelected) {
        dropdown.ClearOptions();
        this.entries = entries;
        this.slot = slot;
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>(entries.Count);
        foreach (var entryItem in entries) {
            options.Add(entryItem.option);
        }
        dropdown.AddOptions(options);
        this.onSelected = onSelected;
        // Picking a different hero builds a fresh Character with zero exp and rank 1. Picking the
        // same id again keeps the current Character with its rank, exp, unit keys and power
        // override.
        dropdown.onValueChanged.AddListener(value => {
            var charaInfo = this.entries[value].c;
            if (charaInfo == null) {
                character = null;
            } else if (character == null || character.id != charaInfo.id) {
                character = Character.FromCharacter(charaInfo, 0, slot);
                character.rank = 1;
            }
            this.onSelected.Invoke(character, this);
            CharacterUpdated();
        });

        //dropdown click doesn't trigger onEndEdit, need to use custom event triggers here
        EventTrigger trigger = dropdown.gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener(data => { OnTap((PointerEventData)data); });
        trigger.triggers.Add(entry);

        // The value listener is already attached at this point. Setting dropdown.value below to a
        // new index therefore runs it, and because the ids match, the restored character is kept,
        // reported and saved again.
        if (PlayerPrefs.HasKey("BattleTesterHeroSlot" + slot)) {
            var savedData = JsonConvert.DeserializeObject<SavedCharacter>(PlayerPrefs.GetString("BattleTesterHeroSlot" + slot));
            character = Character.FromCharacter(GSStaticData<GSCharacter>.ByID(savedData.id), savedData.exp, slot, savedData.unitKeys);
            character.rank = savedData.rank;
            character.powerOverride = savedData.powerOverride;

            // If the saved hero is not among the entries, the character is still restored, but the
            // dropdown keeps its current index.
            var entryFound = entries.FirstOrDefault(x => x.c != null && x.c.id == character.id);
            if (entryFound != null) {
                dropdown.value = entries.IndexOf(entryFound);
            }
        }
    }

    public void NameTapped() {
        onSelected(character, this);
    }

    void OnTap(PointerEventData e) {
        onSelected(character, this);
    }

    /// <summary>
    /// Call this after any change to character so the saved slot mirrors it. A null character
    /// deletes the key rather than saving an empty record.
    /// </summary>
    public void CharacterUpdated() {
        if (character == null) {
            PlayerPrefs.DeleteKey("BattleTesterHeroSlot" + slot);
        } else {
            var savedData = new SavedCharacter(character);
            PlayerPrefs.SetString("BattleTesterHeroSlot" + slot, JsonConvert.SerializeObject(savedData));
        }
    }

    void OnDisable() {
        if (dropdown != null)
            dropdown.onValueChanged.RemoveAllListeners();
    }
}
