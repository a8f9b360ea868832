/*
 * Keeps the battle's turn order by speed and advances it one character per turn. StartBattle must
 * run first with a non-empty list. Each StartNextTurn then moves to the next position, wrapping
 * after the last. It raises onCharTurnUpdate with a snapshot of the order, updates activeCharacter
 * and nextCharacter, adds a turn indicator and logs the order. The order is fixed at StartBattle,
 * and dead characters stay in it and still become active.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

public class CharTurnManager : MonoBehaviour
{
    public delegate void charTurnUpdate(List<TurnOrderData> data);
    public static event charTurnUpdate onCharTurnUpdate;

   
    [System.NonSerialized]
    public int activeCharacterIndex;
    [System.NonSerialized]
    public List<BattleCharacter> sortedCharacters = new List<BattleCharacter>();
    [System.NonSerialized]
    public BattleCharacter activeCharacter;
    [System.NonSerialized]
    public BattleCharacter nextCharacter;
    public CharIndicatorManager indicatorManager;

    public void CleanUp()
    {
        activeCharacter = null;
        nextCharacter = null;
        sortedCharacters.Clear();
        indicatorManager.CleanUp();
    }
    
    public void StartBattle(List<BattleCharacter> characters)
    {
        sortedCharacters = new List<BattleCharacter>(characters);
        // Sorted by descending Speed; List.Sort is not stable, so tied speeds may come out in any
        // order.
        sortedCharacters.Sort((x, y) => y.character.Speed.CompareTo(x.character.Speed));
        // -1 makes the first StartNextTurn land on index 0, the fastest character. With one
        // character, 1 % 1 is 0, so nextCharacter is the active one.
        activeCharacterIndex = -1;
        activeCharacter = sortedCharacters[0];
        nextCharacter = sortedCharacters[1 % sortedCharacters.Count];

    }

    public void StartNextTurn()
    {
        activeCharacterIndex++;
        // With three characters the index runs 0, 1, 2, 0, and at index 2 the next character is
        // index 0.
        if (activeCharacterIndex >= sortedCharacters.Count) activeCharacterIndex = 0;
        List<TurnOrderData> order = SortedTurnOrder();
        if (onCharTurnUpdate != null)
        {
            onCharTurnUpdate(order);
        }
        activeCharacter = sortedCharacters[activeCharacterIndex];
        nextCharacter = sortedCharacters[(activeCharacterIndex + 1) % sortedCharacters.Count];
        
        //dead will get indicator when they revive
        if (!activeCharacter.character.isDead && !activeCharacter.character.IsRenderedInactive())
            indicatorManager.addIndicator(activeCharacter);

        StringBuilder information = new StringBuilder();
        information.Append("Active character: " + activeCharacter.character.displayName + " " + activeCharacter.character.name + "\n");
        information.Append("Turn order: \n");
        foreach(BattleCharacter bc in sortedCharacters)
        {
            information.Append(bc.character.displayName + " " + bc.character.name + " " + (bc.character.isDead ? "(Dead)" : String.Empty) + (bc.character.IsRenderedInactive() ? "(Stunned)" : String.Empty) + "\n");
        }
        Debug.Log(information.ToString());
    }

    private List<TurnOrderData> SortedTurnOrder()
    {
        List<TurnOrderData> turnOrder = new List<TurnOrderData>();
        for (int i = 0; i < sortedCharacters.Count; i++)
        {
            turnOrder.Add(new TurnOrderData(sortedCharacters[i]));
        }
        return turnOrder;
    }
}
