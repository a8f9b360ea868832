/*
 * Shows a character's equipped pet icon, or a paw placeholder when the character has no pet. A tap
 * opens the pet info panel, or switches the hero collection to its pets page when there is no pet.
 * Every pet update redraws from the stored character, so Setup must have run before the object is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class submenu_PetPreview : MonoBehaviour
{
    public Image paw;
    public SpriteSwapper petImage;
    public submenu_PetInfo petInfo;
    public menu_HeroCollections heroCollection;
    public Character character;
    public Pet pet;

    public void Setup(Character character)
    {
        // The notification ID is the pet's petID, or -1 when there is no pet.
        NotificationHandler.SetAssociatedID(base.gameObject, (character.pet != null) ? character.pet.petID : -1);
        this.character = character;
        this.pet = character.pet;
        this.petImage.gameObject.SetActive(this.pet != null);
        this.paw.gameObject.SetActive(this.pet == null);
        if (this.pet != null) {
            this.petImage.SetSprite(this.pet.image, false);
        }
    }

    private void OnEnable()
    {
        PetManager.OnAnyUpdate += new PetManager.AnyUpdated(this.PetsUpdated);
    }

    private void OnDisable()
    {
        PetManager.OnAnyUpdate -= new PetManager.AnyUpdated(this.PetsUpdated);
    }

    private void PetsUpdated(System.Collections.Generic.List<Pet> pets, string source)
    {
        this.Setup(this.character);
    }

    public void Tapped()
    {
        if (this.pet == null) {
            this.heroCollection.SetMenuState((int)menu_HeroCollections.MenuState.PETS);
            return;
        }
        this.petInfo.Setup(this.pet, this.character);
    }
}
