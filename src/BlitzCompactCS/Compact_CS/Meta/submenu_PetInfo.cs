/*
 * Shows a detail panel for one pet and lets the player equip, unequip, sell or upgrade it through
 * server requests. Setup fills every label, stat bar and button from the given Pet and Character,
 * then zooms the panel in. Setup runs again whenever a pet update or currency update event arrives
 * while the panel is enabled, so the panel redraws after pet or coin changes. The pet and
 * character fields hold the pair being shown, and every button handler reads them, so Setup must
 * run before any handler. The village hero model anchor stays hidden while the panel is shown, and
 * HidePanel turns it back on once the close animation ends.
 */
using System;
using System.Collections.Generic;
using ServerObjects;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class submenu_PetInfo : MonoBehaviour
{
    public Text petName;
    public SpriteSwapper petImage;
    public Transform petAnimationParent;
    public Text passiveDescription;
    public Text rarity;
    public Text level;
    public submenu_PetInfoStatBar stat1;
    public submenu_PetInfoStatBar stat2;
    public submenu_PetInfoStatBar stat3;
    public GameObject equipButtonParent;
    public Button equipButton;
    public GameObject sellButtonParent;
    public Button sellButton;
    public Text sellPrice;
    public GameObject upgradeButtonParent;
    public Button upgradeButton;
    public Text upgradeCost;
    public Image upgradeCoinImage;
    public Text upgradeFullText;
    public GameObject unequipButtonParent;
    public Button unequipButton;
    public Animator petAnimator;
    public SkeletonGraphic petUpgradeFX;
    public SkeletonGraphic petUpgradeButtonFX;
    public Pet pet;
    public Character character;
    public GameObject tutTargetUpgrade;
    public GameObject tutTargetEquip;
    /// <summary>
    /// Set by Setup to whether the upgrade button was enabled. UpgradePressed checks it before
    /// spending anything.
    /// </summary>
    private bool upgradable;
    /// <summary>
    /// Nullable so the upgrade button's own Image color is captured only once, on the first
    /// equipped Setup. Without it, a later capture could pick up the grey disabled tint, which
    /// Setup restores from this value.
    /// </summary>
    private Color? upgradeButtonBaseColor;

    /// <summary>
    /// Can be called again for the same pet. Each branch below sets the labels and buttons it
    /// shows, so a redraw replaces the earlier state.
    /// </summary>
    public void Setup(Pet pet, Character character)
    {
        this.pet = pet;
        this.character = character;
        this.petName.text = pet.name.ToUpper();
        this.petImage.SetSprite(pet.image, false);
        // The static sprite stays visible until the asynchronous prefab load finishes. The load
        // callback then hides it.
        this.petImage.gameObject.SetActive(true);
        // The callback first clears any earlier animated model so that repeated Setup calls don't
        // stack models. Each callback destroys the existing children before adding its own, so the
        // model left on screen belongs to the last callback that runs.
        Singleton<ABM>.Instance.GetPrefabAsync(pet.prefab, delegate (GameObject prefab) {
            foreach (Transform child in this.petAnimationParent) {
                UnityEngine.Object.Destroy(child.gameObject);
            }
            GameObject o = UnityEngine.Object.Instantiate<GameObject>(prefab);
            o.transform.SetParent(this.petAnimationParent);
            o.transform.localScale = Vector3.one;
            // SetParent keeps the world transform by default, so scale, position and rotation are
            // reset in local terms here. prefabYOffset lifts the model inside its parent.
            o.transform.localPosition = new Vector3(0f, pet.prefabYOffset, 0f);
            o.transform.rotation = Quaternion.identity;
            this.petImage.gameObject.SetActive(false);
        }, null, null);
        this.passiveDescription.text = pet.staticSkill.description;
        this.rarity.text = pet.rarity.ToUpper();
        this.rarity.color = pet.rarityColor;
        // The level is shown against a fixed cap of 60, the same cap the upgrade branch checks.
        // For example, a level 12 pet shows "12/60".
        this.level.text = pet.level + "/60";


        // The three fixed bars take pet.stats in order. A pet with two stats hides the third bar,
        // and any stats beyond three are not shown.
        List<submenu_PetInfoStatBar> list = new List<submenu_PetInfoStatBar>(3);
        list.Add(this.stat1);
        list.Add(this.stat2);
        list.Add(this.stat3);
        List<submenu_PetInfoStatBar> list2 = list;
        for (int i = 0; i < 3; i++) {
            submenu_PetInfoStatBar bar = list2[i];
            if (i < pet.stats.Count) {
                bar.Setup(pet, pet.stats[i]);
            } else {
                bar.gameObject.SetActive(false);
            }
        }
        // Equipped pets show the upgrade and unequip buttons, and unequipped pets show equip and
        // sell. Upgrading is therefore only offered for a pet that is equipped.
        bool flag = pet.equippedTo != null;
        this.equipButtonParent.SetActive(!flag);
        this.sellButtonParent.SetActive(!flag);
        this.upgradeButtonParent.SetActive(flag);
        this.unequipButtonParent.SetActive(flag);
        if (flag) {
            if (this.upgradeButtonBaseColor == null) {
                this.upgradeButtonBaseColor = this.upgradeButton.GetComponent<Image>().color;
            }
            // An upgrade is offered only while the pet is below the hero's level. When coins are
            // short, the cost is tinted with outOfResources but the button stays interactable, and
            // UpgradePressed checks the coins again.
            if (pet.level < character.level) {
                this.upgradeCost.text = pet.upgradeCost.ToString("N0");
                bool flag2 = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, pet.upgradeCost, false);
                this.upgradeCost.gameObject.SetActive(true);
                UITintable.SetBaseColor(this.upgradeCost, (!flag2) ? ColorConstants.outOfResources : Color.white);
                this.upgradeCoinImage.gameObject.SetActive(true);
                this.upgradeFullText.gameObject.SetActive(false);
                this.upgradeButton.interactable = true;
                this.upgradeButton.GetComponent<Image>().color = this.upgradeButtonBaseColor.Value;
                this.upgradable = true;
            } else {
                // At or above the hero's level, the button says "AT HERO LVL" below 60 and "MAXED"
                // at 60 or more. For example, a level 25 pet with a level 25 hero shows "AT HERO
                // LVL".
                if (pet.level < 60) {
                    this.upgradeFullText.text = "AT HERO LVL";
                } else {
                    this.upgradeFullText.text = "MAXED";
                }
                this.upgradeCost.gameObject.SetActive(false);
                this.upgradeCoinImage.gameObject.SetActive(false);
                this.upgradeFullText.gameObject.SetActive(true);
                this.upgradeButton.interactable = false;
                this.upgradable = false;
                this.upgradeButton.GetComponent<Image>().color = ColorConstants.buttonGrey;
            }
        } else {
            // Only unequipped pets get a sell price. In this branch the upgrade labels are left
            // untouched.
            this.sellPrice.text = pet.sellPrice.ToString("N0");
        }
        this.ShowPanel();
    }

    /// <summary>
    /// The change amounts and source are ignored, and any currency change triggers a full redraw so
    /// the upgrade cost tint follows the coin balance. It does nothing before the first Setup.
    /// </summary>
    public void CurrencyUpdate(long crownChange, long coinChange, string source)
    {
        if (this.pet == null) {
            return;
        }
        this.Setup(this.pet, this.character);
    }

    /// <summary>
    /// Subscribes the handlers that OnDisable removes. Delegate removal matches on the same target
    /// and method, so each subscription is undone.
    /// </summary>
    private void OnEnable()
    {
        PetManager.OnAnyUpdate += new PetManager.AnyUpdated(this.PetsUpdated);
        CurrencyManager.OnCurrencyUpdate += new CurrencyManager.currencyUpdated(this.CurrencyUpdate);
    }

    private void OnDisable()
    {
        // Closing the panel clears the selection glow in a pets list, if one exists in the scene.
        submenu_Pets submenu_Pets = UnityEngine.Object.FindObjectOfType<submenu_Pets>();
        if (submenu_Pets != null) {
            submenu_Pets.DeselectPet();
        }
        PetManager.OnAnyUpdate -= new PetManager.AnyUpdated(this.PetsUpdated);
        CurrencyManager.OnCurrencyUpdate -= new CurrencyManager.currencyUpdated(this.CurrencyUpdate);
        // Stops any FX hide calls that UpgradePressed scheduled with Invoke.
        base.CancelInvoke();
    }

    private void PetsUpdated(List<Pet> pets, string source)
    {
        // If the shown pet is no longer among the user's pets, for example after it was sold, the
        // panel closes instead of redrawing.
        if (this.pet == null || !BlitzHelper.currentUser.pets.ContainsKey(this.pet.petID)) {
            this.HidePanel();
            return;
        }
        // Swaps in the matching pet instance from the event list by petID, so Setup reads its
        // level, cost and equipped state. If the list lacks that ID, the held object is redrawn as
        // it is.
        using (List<Pet>.Enumerator enumerator = pets.GetEnumerator()) {
            while (enumerator.MoveNext()) {
                Pet pet = enumerator.Current;
                if (pet.petID == this.pet.petID) {
                    this.pet = pet;
                }
            }
        }
        this.Setup(this.pet, this.character);
    }

    private void OnDestroy()
    {
        // Runs HidePanel so the close animation's callback turns the hero model anchor back on.
        this.HidePanel();
    }

    public void HidePanel()
    {
        // The anchor is re-enabled only in the completion callback, after the panel has zoomed
        // out.
        ZoopAnimation.StartZoop(base.gameObject, false, delegate {
            VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(true);
        });
    }

    public void ShowPanel()
    {
        VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(false);
        ZoopAnimation.StartZoop(base.gameObject, true, null);
    }

    public void EquipPressed()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // Input stays blocked from here until the server response arrives. The callback does not
        // call Setup itself.
        Singleton<LoadingManager>.Instance.EnableInputBlocker();
        ServerManager.Instance.SendMSG_villageEquipPet(this.pet.petID, this.character.unitID, delegate (ServerObj_Response resp) {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_pets_equip", false);
            Singleton<LoadingManager>.Instance.DisableInputBlocker();
            this.petAnimator.SetTrigger("DelayPulse");
        });
    }

    public void SellPressed()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // Nothing is sent until the player confirms. For a level 5 pet the message reads "Are you
        // sure you want to sell:\nLevel 5", then the rarity and name, then "?". Cancel passes
        // null, so the input blocker is enabled only on SELL.
        GenericPopup popup = PopupManager.Instance().NewConfirmationPopup("SELL PET?", string.Concat(new object[] {
            "Are you sure you want to sell:\nLevel ",
            this.pet.level,
            " ",
            this.pet.rarity,
            " ",
            this.pet.name,
            "?"
        }), "SELL", "CANCEL", delegate {
            Singleton<LoadingManager>.Instance.EnableInputBlocker();
            ServerManager.Instance.SendMSG_villageSellPet(this.pet.petID, delegate (ServerObj_Response resp) {
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_pets_sell", false);
                Singleton<LoadingManager>.Instance.DisableInputBlocker();
            });
        }, null, ColorConstants.buttonYellow, ColorConstants.buttonRed);
    }

    public void UpgradePressed()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // upgradable stops a click on a disabled-state upgrade. The coin check passes true here,
        // where Setup passed false.
        if (this.upgradable && BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, this.pet.upgradeCost, true)) {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_skill_upgrade", false);
            Singleton<LoadingManager>.Instance.EnableInputBlocker();
            // The button effect starts at once, before the server replies. Its hide delay is the
            // clip duration divided by timeScale, so a 1.2 s clip at timeScale 2 hides after 0.6
            // s.
            this.petUpgradeButtonFX.gameObject.SetActive(true);
            this.petUpgradeButtonFX.AnimationState.SetAnimation(0, "Button_Frame", false);
            this.petUpgradeButtonFX.AnimationState.Update(0f);
            Spine.TrackEntry current = this.petUpgradeButtonFX.AnimationState.GetCurrent(0);
            // Invoke looks the method up by name, so renaming HidePetUpgradeButtonFX or
            // HidePetUpgradeFX stops these calls from finding them.
            base.Invoke("HidePetUpgradeButtonFX", current.animation.duration / current.timeScale);
            ServerManager.Instance.SendMSG_villageUpgradePet(this.pet.petID, delegate (ServerObj_Response resp) {
                Singleton<LoadingManager>.Instance.DisableInputBlocker();
                this.petUpgradeFX.gameObject.SetActive(true);
                this.petUpgradeFX.AnimationState.SetAnimation(0, "Pet_Upgrade", false);
                this.petUpgradeFX.AnimationState.Update(0f);
                Spine.TrackEntry trackEntry = this.petUpgradeFX.AnimationState.GetCurrent(0);
                base.Invoke("HidePetUpgradeFX", trackEntry.animation.duration / trackEntry.timeScale);
                // Marks the tutorial's pet-upgrade step as done, only while the intro tutorial is
                // running.
                if (IntroTutorialManager.isTutorial) {
                    IntroTutorialManager.tutorialStepPetUpgraded = true;
                }
            });
        }
    }

    private void HidePetUpgradeButtonFX()
    {
        // Checks the effect object against Unity's null in case it was destroyed before the
        // delayed call fired.
        if (this.petUpgradeButtonFX != null) {
            this.petUpgradeButtonFX.gameObject.SetActive(false);
        }
    }

    private void HidePetUpgradeFX()
    {
        if (this.petUpgradeFX != null) {
            this.petUpgradeFX.gameObject.SetActive(false);
        }
    }

    public void UnequipPressed()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        Singleton<LoadingManager>.Instance.EnableInputBlocker();
        // Uses the pet's own unitID rather than the character's, so the request names whichever
        // unit holds the pet.
        ServerManager.Instance.SendMSG_villageUnequipPet(this.pet.petID, this.pet.unitID, delegate (ServerObj_Response resp) {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_pets_unequip", false);
            Singleton<LoadingManager>.Instance.DisableInputBlocker();
        });
    }
}
