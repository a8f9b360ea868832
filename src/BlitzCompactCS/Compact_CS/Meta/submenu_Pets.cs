/*
 * Lists the user's unequipped pets that the current hero's level allows, under a header showing
 * the hero's equipped pet, and sends taps to the shared submenu_PetInfo panel. Setup stores the
 * character and draws both parts. Pet update events redraw them again and play the equip animation
 * if the equipped pet changed. Selection is shown only by each list item's glow, which PetTapped,
 * EquippedPetTapped and DeselectPet keep in step; the info panel calls DeselectPet when it is
 * disabled.
 */
using DB;
using ServerObjects;
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class submenu_Pets : GameMenu
{
    public ScrollBox scrollBox;
    public GameObject noPetEquippedParent;
    public GameObject petEquippedParent;
    public SpriteSwapper petEquippedImage;
    public Transform petAnimationParent;
    public Text petEquippedName;
    public Text petRarity;
    public Text petEquippedPassiveDescription;
    public submenu_PetInfo petInfo;
    public Animator petAnimator;
    private Character character;
    /// <summary>
    /// The last pet drawn in the header. The header is rebuilt only when character.pet becomes a
    /// different reference.
    /// </summary>
    private Pet equippedPet;

    private List<listItem_CollectionPet> listItems = new List<listItem_CollectionPet>();

    private void PetsUpdated(List<Pet> pets, string source)
    {
        // Passing true lets the "SlamDown" trigger fire when an update has changed the equipped
        // pet.
        SetupEquippedPet(true);
        FillScrollBox();
    }

    public void Setup(Character character)
    {
        this.character = character;
        SetupEquippedPet(false);
        FillScrollBox();
        StoryDB.DoTutorialStoryIfNotDone("Hero Pets", null);
    }

    private void SetupEquippedPet(bool playEquipAnimation = false)
    {
        // When both references are null, including on a first Setup for a hero with no pet,
        // neither parent object is toggled here.
        if (equippedPet == character.pet) return;

        equippedPet = character.pet;
        noPetEquippedParent.SetActive(equippedPet == null);
        petEquippedParent.SetActive(equippedPet != null);
        if (equippedPet != null)
        {
            petEquippedName.text = equippedPet.name.ToUpper();
            petRarity.text = equippedPet.rarity.ToUpper();
            petRarity.color = equippedPet.rarityColor;
            petEquippedImage.SetSprite(equippedPet.image, false);
            petEquippedImage.gameObject.SetActive(true);
            petEquippedPassiveDescription.text = equippedPet.staticSkill.description;
            Singleton<ABM>.Instance.GetPrefabAsync(equippedPet.prefab, delegate (GameObject prefab)
            {
                foreach (Transform child in petAnimationParent)
                {
                    UnityEngine.Object.Destroy(child.gameObject);
                }
                GameObject pet = UnityEngine.Object.Instantiate(prefab);
                pet.transform.SetParent(petAnimationParent);
                pet.transform.localScale = Vector3.one;
                pet.transform.localPosition = new Vector3(0f, equippedPet.prefabYOffset, 0f);
                pet.transform.rotation = Quaternion.identity;
                petEquippedImage.gameObject.SetActive(false);
                // Only update events pass true, so opening the menu doesn't play the slam
                // animation.
                if (playEquipAnimation)
                {
                    petAnimator.SetTrigger("SlamDown");
                }
            }, null, null);
        }
    }
    private void OnEnable()
    {
        PetManager.OnAnyUpdate += PetsUpdated;
        base.OnEnable();
    }

    private void OnDisable()
    {
        PetManager.OnAnyUpdate -= PetsUpdated;
        base.OnDisable();
    }

    public void EquippedPetTapped()
    {
        using (List<listItem_CollectionPet>.Enumerator enumerator = this.listItems.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                enumerator.Current.glow.SetActive(false);
            }
        }
        // The equipped pet has no list row, so every glow is cleared before its info opens.
        Pet pet = this.character.pet;
        if (pet != null)
        {
            this.petInfo.Setup(pet, this.character);
        }
    }

    private void PetTapped(Pet pet)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_PET);
        using (List<listItem_CollectionPet>.Enumerator enumerator = this.listItems.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                // Only the row whose pet is the tapped reference glows.
                enumerator.Current.glow.SetActive(enumerator.Current.pet == pet);
            }
        }
        this.petInfo.Setup(pet, this.character);
    }

    public void DeselectPet()
    {
        using (List<listItem_CollectionPet>.Enumerator enumerator = this.listItems.GetEnumerator()) {
            while (enumerator.MoveNext()) {
                enumerator.Current.glow.SetActive(false);
            }
        }
    }

    private void FillScrollBox()
    {
        // The list is rebuilt from scratch, so the stored rows and the scroll box stay in step.
        this.scrollBox.Clear();
        this.listItems.Clear();
        using (Dictionary<int, Pet>.ValueCollection.Enumerator enumerator = BlitzHelper.currentUser.pets.Values.GetEnumerator()) {
            while (enumerator.MoveNext()) {
                Pet pet = enumerator.Current;
                // unitID 0 marks an unequipped pet. Pets above the hero's level are left out, so a
                // level 20 hero doesn't list a level 25 pet.
                if (pet.unitID == 0 && pet.level <= this.character.level) {
                    listItem_CollectionPet item =
                        UnityEngine.Object.Instantiate(Resources.Load<listItem_CollectionPet>(ResourcePaths.LISTITEM_COLLECTIONPET_RESOURCES_PATH));
                    // Each row calls PetTapped with its pet when tapped.
                    item.Setup(pet, PetTapped);
                    listItems.Add(item);
                    scrollBox.AddItem(item.GetComponent<RectTransform>());
                }
            }
        }
    }

}
