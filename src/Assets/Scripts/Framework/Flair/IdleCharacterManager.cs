/*
 * Fills active village locators with the current user's units. Each locator takes a unit whose
 * first, second or third village slot names it, and one call places each unit at most once. Models
 * load through MenuModelLoader, and the callback records each spawned object and mutes its
 * action-state sounds. Awake registers the component as the static instance; OnDestroy clears it
 * and destroys the spawned models.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;

public class IdleCharacterManager : MonoBehaviour {
  public Transform[] m_CharacterLocators = new Transform[0];

  private List<GameObject> m_IdleCharacters = new List<GameObject>(); 

  // Singleton implementation
  private static IdleCharacterManager s_Singleton = null;
  /// <summary>
  /// Returns null before Awake has run or after the component is destroyed.
  /// </summary>
  public static IdleCharacterManager Get() { return s_Singleton; }

  /// <summary>
  /// The indices refer to m_CharacterLocators, and inactive locators are skipped. A chosen unit
  /// leaves the pool, so later locators in the same call cannot take it.
  /// </summary>
  public void SpawnIdleCharacters(List<int> availableLocatorIndices) {

    List<int> availableCharacters = new List<int>(BlitzHelper.currentUser.units.Keys);

    foreach (int locatorIndex in availableLocatorIndices) {
      if (!m_CharacterLocators[locatorIndex].gameObject.activeSelf) {
        continue;
      }

      Character characterToSpawn = FindCharacterForLocator(availableCharacters, locatorIndex);

      if (characterToSpawn != null) {
        availableCharacters.Remove(characterToSpawn.unitID);

        SpawnCharacter(characterToSpawn, locatorIndex);
      }
    }
  }

  void Awake() {
    s_Singleton = this;  
  }

  void OnDestroy() {
    s_Singleton = null;

    foreach (GameObject character in m_IdleCharacters) {
      if (character != null) {
        GameObject.Destroy(character);
      }
    }

    m_IdleCharacters.Clear();
  }

  /// <summary>
  /// Slot values are 1-based, so locator 0 matches units whose slot holds 1. Matches on the first
  /// slot win over the second, and the second over the third; within a tier the pick is random, and
  /// null comes back when nothing matches.
  /// </summary>
  private Character FindCharacterForLocator(List<int> availableCharacters, int locatorIndex) {
    List<Character> characterLocatorTrue = new List<Character>();
    List<Character> characterLocatorFalse = new List<Character>();
    List<Character> characterLocatorDeath = new List<Character>();

    foreach (int unitId in availableCharacters) {
      if (BlitzHelper.currentUser.units[unitId].villageSlot1 == (locatorIndex + 1))
        characterLocatorTrue.Add(BlitzHelper.currentUser.units[unitId]);

      if (BlitzHelper.currentUser.units[unitId].villageSlot2 == (locatorIndex + 1))
        characterLocatorFalse.Add(BlitzHelper.currentUser.units[unitId]);

      if (BlitzHelper.currentUser.units[unitId].villageSlot3 == (locatorIndex + 1))
        characterLocatorDeath.Add(BlitzHelper.currentUser.units[unitId]);
    }

    // Choose based on these priorities
    if (characterLocatorTrue.Count > 0) {
      return characterLocatorTrue[UnityEngine.Random.Range(0, characterLocatorTrue.Count)];
    }
    if(characterLocatorFalse.Count > 0) {
      return characterLocatorFalse[UnityEngine.Random.Range(0, characterLocatorFalse.Count)];
    }
    if(characterLocatorDeath.Count > 0) {
      return characterLocatorDeath[UnityEngine.Random.Range(0, characterLocatorDeath.Count)];
    }

    return null;
  }

  private void SpawnCharacter(Character characterToSpawn, int locatorIndex) {

    // The model is placed at the locator with no offset or rotation at scale 0.8, and the village
    // camera is passed along.
    MenuModelLoader.Load3DModel(
      characterToSpawn.classID,


      m_CharacterLocators[locatorIndex],
      Vector3.zero, 
      Quaternion.identity,
      0.8f,

      VillageManager.Instance.m_assetHandler.m_VillageCamera,

      this.gameObject,
      (idleCharacter) => {
        OnCharacterSpawned(idleCharacter);
      },
        true);
  }

  private void OnCharacterSpawned(GameObject characterObject) {
    // Recorded so that OnDestroy can destroy it.
    m_IdleCharacters.Add(characterObject);


    // The action state handler may make animation related sounds..disable them
    ActionStateHandler actionStateHandlerToMute = characterObject.GetComponentInChildren<ActionStateHandler>();
    if (actionStateHandlerToMute) {
      actionStateHandlerToMute.SetSoundsEnabled(false);
    }
  }
}
