/*
 * Shows a collectible pet's image and rarity icon and reports taps to an optional callback.
 * Assigning pet swaps both sprites. Setup also ties the object to the pet's id for notifications.
 */
using UnityEngine;
using System;

public class listItem_CollectionPet : MonoBehaviour {
    public SpriteSwapper image;
    public SpriteSwapper rarityIcon;
    public GameObject glow;

    private Pet _pet;
    private Action<Pet> onTap;

    public Pet pet {
        get { return _pet; }
        set {
            _pet = value;
            image.SetSprite(_pet.image);
            rarityIcon.SetSprite(_pet.rarityIcon);
        }
    }

    public void Setup(Pet pet, Action<Pet> onTap) {
        NotificationHandler.SetAssociatedID(gameObject, pet.petID);
        this.pet = pet;
        this.onTap = onTap;
    }

    public void Tapped() {
        if (onTap != null) {
            onTap(pet);
        }
    }
}
