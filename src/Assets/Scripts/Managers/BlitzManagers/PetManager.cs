/*
 * Applies server-reported pet changes to the current user's pets dictionary, keyed by petID. Each
 * change is broadcast through static events that carry a source string. OnAnyUpdate fires for each
 * kind of change alongside the more specific event. Additions set a New notification per pet and
 * removals clear it. Methods finish by refreshing upgrade notifications unless they return early
 * on a duplicate.
 */
using UnityEngine;
using System.Collections.Generic;


public class PetManager {
    public delegate void AnyUpdated(List<Pet> petsUpdated, string source);
    public static event AnyUpdated OnAnyUpdate;
    public delegate void NewPetAdded(Pet pet, string source);
    public static event NewPetAdded OnNewPetAdded;
    public delegate void PetSold(Pet pet, string source);
    public static event PetSold OnPetSold;
    public delegate void PetEquipped(Pet pet, string source);
    public static event PetEquipped OnPetEquipped;
    public delegate void PetUnequipped(Pet pet, string source);
    public static event PetUnequipped OnPetUnequipped;
    public delegate void PetUpgraded(Pet pet, string source);
    public static event PetUpgraded OnPetUpgraded;

    /// <summary>
    /// A duplicate petID is logged and ignored. Otherwise the server object is converted with
    /// Pet.FromServer before storing, and listeners receive the stored copy.
    /// </summary>
    public static void addPet(Pet pet, string source) {
        if (BlitzHelper.currentUser.pets.ContainsKey(pet.petID)) {
            Debug.LogError("pet ID " + pet.id + " already exists!");
            return;
        }
        pet = Pet.FromServer(pet);
        BlitzHelper.currentUser.pets[pet.petID] = pet;
        if (OnNewPetAdded != null) {
            OnNewPetAdded(pet, source);
        }
        if (OnAnyUpdate != null) {
            OnAnyUpdate(new List<Pet> { pet }, source);
        }
        
        NotificationManager.Notify(pet.petID, NotificationManager.NotificationType.New, NotificationManager.NotificationCategory.Pet);
        NotificationManager.UpdateUpgradeNotifications();
    }

    /// <summary>
    /// Batch version: each pet is converted and stored as it is met. Listeners are told only after
    /// the loop, one OnNewPetAdded per pet followed by a single OnAnyUpdate with the whole list,
    /// which is also handed to BattleOverData.petsAdded.
    /// </summary>
    public static void addPets(Pet[] pets, string source) {
        List<Pet> petsAdded = new List<Pet>();
        foreach (Pet pet in pets) {
            Pet newPet = Pet.FromServer(pet);
            if (BlitzHelper.currentUser.pets.ContainsKey(newPet.petID)) {
                Debug.LogError("pet ID " + newPet.petID + " already exists!");
                return;
            }
            BlitzHelper.currentUser.pets[newPet.petID] = newPet;
            petsAdded.Add(newPet);
            NotificationManager.Notify(newPet.petID, NotificationManager.NotificationType.New, NotificationManager.NotificationCategory.Pet);
        }
        BattleOverData.petsAdded = petsAdded;
        if (OnNewPetAdded != null) {
            foreach (Pet pet in petsAdded) {
                OnNewPetAdded(pet, source);
            }
        }
        if (OnAnyUpdate != null) {
            OnAnyUpdate(petsAdded, source);
        }
        NotificationManager.UpdateUpgradeNotifications();
    }

    /// <summary>
    /// The pet object is read before removal so listeners still get its data. The New notification
    /// is cleared even if the ID was not present.
    /// </summary>
    public static void RemovePet(ServerObjects.PetRemovedObj aPet, string source) {
        if (BlitzHelper.currentUser.pets.ContainsKey(aPet.petID)) {
            Pet pet = BlitzHelper.currentUser.pets[aPet.petID];
            BlitzHelper.currentUser.pets.Remove(aPet.petID);
            if (OnAnyUpdate != null) {
                OnAnyUpdate(new List<Pet> { pet }, source);
            }
            if (OnPetSold != null) {
                OnPetSold(pet, source);
            }
        }
        NotificationManager.Unnotify(aPet.petID, NotificationManager.NotificationType.New, NotificationManager.NotificationCategory.Pet);
        NotificationManager.UpdateUpgradeNotifications();
    }

    /// <summary>
    /// Unequipping is represented by setting unitID to 0 on the stored pet.
    /// </summary>
    public static void UnequipPet(ServerObjects.PetUnequippedObj aPet, string source) {
        if (BlitzHelper.currentUser.pets != null && BlitzHelper.currentUser.pets.ContainsKey(aPet.petID)) {
            Pet pet = BlitzHelper.currentUser.pets[aPet.petID];
            pet.unitID = 0;
            if (OnAnyUpdate != null) {
                OnAnyUpdate(new List<Pet> { pet }, source);
            }
            if (OnPetUnequipped != null) {
                OnPetUnequipped(pet, source);
            }
        }
        NotificationManager.UpdateUpgradeNotifications();
    }

    /// <summary>
    /// Copies only unitID from the incoming pet onto the stored one. OnAnyUpdate gets the stored
    /// pet, while OnPetEquipped gets the argument itself.
    /// </summary>
    public static void EquipPet(Pet pet, string source) {
        if (BlitzHelper.currentUser.pets != null && BlitzHelper.currentUser.pets.ContainsKey(pet.petID)) {
            BlitzHelper.currentUser.pets[pet.petID].unitID = pet.unitID;
            if (OnAnyUpdate != null) {
                OnAnyUpdate(new List<Pet> { BlitzHelper.currentUser.pets[pet.petID] }, source);
            }
            if (OnPetEquipped != null) {
                OnPetEquipped(pet, source);
            }
        }
        NotificationManager.UpdateUpgradeNotifications();
    }

    /// <summary>
    /// Same pattern as EquipPet but copies only level. Unknown IDs still trigger the notification
    /// refresh.
    /// </summary>
    public static void UpgradePet(Pet pet, string source) {
        if (BlitzHelper.currentUser.pets.ContainsKey(pet.petID)) {
            BlitzHelper.currentUser.pets[pet.petID].level = pet.level;
            if (OnAnyUpdate != null) {
                OnAnyUpdate(new List<Pet> { BlitzHelper.currentUser.pets[pet.petID] }, source);
            }
            if (OnPetUpgraded != null) {
                OnPetUpgraded(pet, source);
            }
        }        
        NotificationManager.UpdateUpgradeNotifications();
    }
}
