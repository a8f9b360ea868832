/*
 * Picks and shows short battle banter. Battle events, and the idle and transition timers in
 * Update, find a speaker through FindComment or IsAvailableForDialogue and may find a responder
 * through FindResponse. RollDialogue then uses configured chance properties to decide whether
 * nothing plays, the comment plays alone, or a comment plus response plays. StartDialogue picks a
 * weighted line for each speaker, avoiding lines in that unit's recent history, and shows it on
 * the comment or response panel. The flags m_IsIdle, m_ActionFinished and m_InTransition gate who
 * may speak and when.
 */
using Core;
using UnityEngine;
using System.Collections.Generic;

public class DialogueManager : MonoBehaviour {
  /// <summary>
  /// Appended to a lowercased dialogue type name to form a property key, e.g. Insult gives "insult
  /// dialogue chance". Combined with GLOBAL_ID_PREFIX it gives "global dialogue chance".
  /// </summary>
  private static readonly string CHANCE_ID_SUFFIX   = " dialogue chance";
  private static readonly string GLOBAL_ID_PREFIX   = "global";
  /// <summary>
  /// Number of most recent lines kept per unit in m_DialogueHistory; older entries are trimmed in
  /// SelectDialogueOption.
  /// </summary>
  private static readonly int MAX_HISTORY_COUNT     = 6;
  /// <summary>
  /// Bounds, in seconds, of the random gap between one idle comment attempt and the next.
  /// </summary>
  private static readonly float MIN_IDLE_COMMENT_TIME = 5.0f;
  private static readonly float MAX_IDLE_COMMENT_TIME = 20.0f;
  private static readonly float COMMENT_DURATION      = 2.5f;
  private static readonly float RESPONSE_DELAY        = 2.0f;
  private static readonly float RESPONSE_DURATION     = 2.5f;

  /// <summary>
  /// Set in Awake and cleared in OnDestroy, so Get returns null before the manager wakes or after
  /// it is destroyed.
  /// </summary>
  private static DialogueManager s_Singleton;
  public static DialogueManager Get()
  {
    return s_Singleton;
  }
  /// <summary>
  /// When false, StartDialogue returns before choosing a line, so nothing is shown and no history
  /// is recorded.
  /// </summary>
  public static bool s_Enabled = true;

	[SerializeField] private DialoguePanel m_CommentDialoguePanel;
	[SerializeField] private DialoguePanel m_ResponseDialoguePanel;

  /// <summary>
  /// Set by a TransitionStarting call with enough time and cleared by BattleStarting. While it is
  /// set, only hero-team characters may speak and the turn-order checks in IsAvailableForDialogue
  /// are skipped.
  /// </summary>
  private bool m_InTransition;
  /// <summary>
  /// Cleared at TurnStarting and set when an action finishes; until then the active character
  /// cannot speak.
  /// </summary>
  private bool m_ActionFinished;
  private bool m_IsIdle;
  /// <summary>
  /// Random delay into the transition window at which one transition comment is attempted;
  /// m_TransitionTimer counts up to it.
  /// </summary>
  private float m_TransitionCommentTime;
  private float m_TransitionTimer;
  /// <summary>
  /// Cumulative threshold for the idle timer. The first idle attempt comes after
  /// MAX_IDLE_COMMENT_TIME, and each later one a random 5 to 20 seconds after the previous
  /// threshold.
  /// </summary>
  private float m_IdleCommentTime;
  private float m_IdleTimer;
  /// <summary>
  /// Lines each unit has spoken, keyed by unitID, with the newest line at index 0.
  /// </summary>
  private Dictionary<int, List<GSDialogue>> m_DialogueHistory = new Dictionary<int, List<GSDialogue>>();

  private void OnDestroy() {
    s_Singleton = null;
  }
  
  public void Hide()
  {
    m_CommentDialoguePanel.gameObject.SetActive(false);
    m_ResponseDialoguePanel.gameObject.SetActive(false);
  }

  public void UnHide()
  {
    m_CommentDialoguePanel.gameObject.SetActive(true);
    m_ResponseDialoguePanel.gameObject.SetActive(true);
  }

  /// <summary>
  /// Clears the transition flag, then lets a random available character give a battle cry, possibly
  /// answered by a comeback from a character chosen by FindResponse.
  /// </summary>
  public void BattleStarting()
  {
    m_InTransition = false;

    Dialogue commentDialogue = FindComment(null, GSDialogue.DialogueType.BattleCry);
    if (commentDialogue == null)
    {
      return;
    }

    List<GSDialogue.DialogueType> dialogueTypeOptions = new List<GSDialogue.DialogueType>();
    // FindResponse also trims commentDialogue's options to those compatible with the chosen
    // responder, even if the roll later plays the comment alone.
    Dialogue responseDialogue = FindResponse(commentDialogue, GSDialogue.DialogueType.BattleCryComeback);
    if (responseDialogue != null)
    {
      dialogueTypeOptions.Add(GSDialogue.DialogueType.BattleCryComeback);
    }

    // A roll of None matches neither branch, so nothing is said.
    GSDialogue.DialogueType rolledDialogueType = RollDialogue(GSDialogue.DialogueType.BattleCry, dialogueTypeOptions);
    if (rolledDialogueType == GSDialogue.DialogueType.BattleCryComeback)
    {
      StartDialogue(commentDialogue, responseDialogue);
    }
    else if (rolledDialogueType == GSDialogue.DialogueType.BattleCry)
    {
      StartDialogue(commentDialogue, false);
    }
  }

  /// <summary>
  /// Starts the idle clock for a new turn; ActionStarting stops it.
  /// </summary>
  public void TurnStarting()
  {
    m_ActionFinished = false;
    m_IsIdle = true;
    m_IdleCommentTime = MAX_IDLE_COMMENT_TIME;
    m_IdleTimer = 0f;
  }

  public void ActionStarting()
  {
    m_IsIdle = false;
  }

  public void DefensiveActionFinished(BattleCharacter giver, BattleCharacter recipient)
  {
    m_ActionFinished = true;

    Dialogue commentDialogue = new Dialogue(recipient, null);
    // Nothing is said when a character helped itself or the recipient has no usable ThankYou line.
    // The out argument writes straight into the Dialogue's option list.
    if (recipient.character.unitID == giver.character.unitID
      || !IsAvailableForDialogue(commentDialogue.m_BattleCharacter, giver, GSDialogue.DialogueType.ThankYou, out commentDialogue.m_DialogueOptions))
    {
      return;
    }

    List<GSDialogue.DialogueType> dialogueTypeOptions = new List<GSDialogue.DialogueType>();
    Dialogue responseDialogue = new Dialogue(giver, null);
    // The giver may answer with YoureWelcome only if it passes the same availability checks as the
    // recipient.
    if (IsAvailableForDialogue(responseDialogue.m_BattleCharacter, commentDialogue.m_BattleCharacter, GSDialogue.DialogueType.YoureWelcome, out responseDialogue.m_DialogueOptions))
    {
      dialogueTypeOptions.Add(GSDialogue.DialogueType.YoureWelcome);
    }

    GSDialogue.DialogueType rolledDialogueType = RollDialogue(GSDialogue.DialogueType.ThankYou, dialogueTypeOptions);
    if (rolledDialogueType == GSDialogue.DialogueType.YoureWelcome)
    {
      StartDialogue(commentDialogue, responseDialogue);
    }
    else if (rolledDialogueType == GSDialogue.DialogueType.ThankYou)
    {
      StartDialogue(commentDialogue, false);
    }

  }
  
  public void OffensiveActionFinished(BattleCharacter giver, BattleCharacter recipient)
  {
    // A dead recipient ends the call before m_ActionFinished is set.
    if (recipient.character.isDead)
    {
      return;
    }
    
    m_ActionFinished = true;

    // The attacker insults the recipient. The reply, chosen by RollDialogue, is either another
    // character joining in via FindResponse or the recipient's own comeback.
    Dialogue commentDialogue = new Dialogue(giver, null);
    if (!IsAvailableForDialogue(commentDialogue.m_BattleCharacter, recipient, GSDialogue.DialogueType.Insult, out commentDialogue.m_DialogueOptions))
    {
      return;
    }

    List<GSDialogue.DialogueType> dialogueTypeOptions = new List<GSDialogue.DialogueType>();

    Dialogue joinInsultDialogue = FindResponse(commentDialogue, GSDialogue.DialogueType.JoinInsult);
    if (joinInsultDialogue != null)
    {
      dialogueTypeOptions.Add(GSDialogue.DialogueType.JoinInsult);
    }

    Dialogue comebackDialogue = new Dialogue(recipient, null);
    if (IsAvailableForDialogue(comebackDialogue.m_BattleCharacter, commentDialogue.m_BattleCharacter, GSDialogue.DialogueType.Comeback, out comebackDialogue.m_DialogueOptions))
    {
      dialogueTypeOptions.Add(GSDialogue.DialogueType.Comeback);
    }

    GSDialogue.DialogueType rolledDialogueType = RollDialogue(GSDialogue.DialogueType.Insult, dialogueTypeOptions);
    if (rolledDialogueType == GSDialogue.DialogueType.Comeback)
    {
      StartDialogue(commentDialogue, comebackDialogue);
    }
    else if (rolledDialogueType == GSDialogue.DialogueType.JoinInsult)
    {
      StartDialogue(commentDialogue, joinInsultDialogue);
    }
    else if (rolledDialogueType == GSDialogue.DialogueType.Insult)
    {
      StartDialogue(commentDialogue, false);
    }
  }

  /// <summary>
  /// Unlike the action handlers, this leaves m_ActionFinished untouched.
  /// </summary>
  public void CharacterWounded(BattleCharacter battleCharacter)
  {
    Dialogue commentDialogue = new Dialogue(battleCharacter, null);
    if (!IsAvailableForDialogue(battleCharacter, null, GSDialogue.DialogueType.Wounded, out commentDialogue.m_DialogueOptions))
    {
      return;
    }

    GSDialogue.DialogueType rolledDialogueType = RollDialogue(GSDialogue.DialogueType.Wounded);
    if (rolledDialogueType == GSDialogue.DialogueType.Wounded)
    {
      StartDialogue(commentDialogue);
    }
  }

  public void TransitionStarting(float commentWindow)
  {
    // With the fixed durations this equals commentWindow minus 3 seconds. A 5 second window leaves
    // 2, so the comment time is drawn from 0 to 2. A window of 3 seconds or less returns without
    // touching m_InTransition.
    float remainingTime = commentWindow - COMMENT_DURATION + RESPONSE_DELAY - RESPONSE_DURATION;
    if (remainingTime <= Util.SUPER_LOW_PRECISION_EPSILON)
    {
      return;
    }

    m_InTransition = true;

    m_TransitionCommentTime = UnityEngine.Random.Range(0f, remainingTime);
    m_TransitionTimer = 0f;
  }

  private void IdleDialogueAvailable()
  {
    // Every available character is a candidate, with the active character passed as the associated
    // character for line lookup.
    Dialogue commentDialogue = FindComment(BattleManager.Instance().characterTurnManager.activeCharacter, GSDialogue.DialogueType.Idle);
    if (commentDialogue == null)
    {
      return;
    }

    GSDialogue.DialogueType rolledDialogueType = RollDialogue(GSDialogue.DialogueType.Idle);
    if (rolledDialogueType == GSDialogue.DialogueType.Idle)
    {
      StartDialogue(commentDialogue);
    }
  }

  private void TransitionDialogueAvailable()
  {
    Dialogue commentDialogue = FindComment(null, GSDialogue.DialogueType.TransitionComment);
    if (commentDialogue == null)
    {
      return;
    }

    List<GSDialogue.DialogueType> dialogueTypeOptions = new List<GSDialogue.DialogueType>();
    Dialogue responseDialogue = FindResponse(commentDialogue, GSDialogue.DialogueType.TransitionResponse);
    if (responseDialogue != null)
    {
      dialogueTypeOptions.Add(GSDialogue.DialogueType.TransitionResponse);
    }

    GSDialogue.DialogueType rolledDialogueType = RollDialogue(GSDialogue.DialogueType.TransitionComment, dialogueTypeOptions);
    if (rolledDialogueType == GSDialogue.DialogueType.TransitionResponse)
    {
      StartDialogue(commentDialogue, responseDialogue);
    }
    else if (rolledDialogueType == GSDialogue.DialogueType.TransitionComment)
    {
      StartDialogue(commentDialogue, false);
    }
  }
  
  private void Awake() {
    s_Singleton = this;
  }

  private void Update() {
    // Raising m_IdleCommentTime before the call means each threshold triggers exactly one attempt,
    // whether or not a line is shown.
    if (m_IsIdle) {
      m_IdleTimer += Time.deltaTime;
      if (m_IdleTimer > m_IdleCommentTime) {
        m_IdleCommentTime += UnityEngine.Random.Range(MIN_IDLE_COMMENT_TIME, MAX_IDLE_COMMENT_TIME);
        IdleDialogueAvailable();
      }
    }

    // The timer stops advancing once it passes m_TransitionCommentTime, so each TransitionStarting
    // yields at most one transition attempt.
    if (m_InTransition && m_TransitionTimer <= m_TransitionCommentTime) {
      m_TransitionTimer += Time.deltaTime;
      if (m_TransitionTimer > m_TransitionCommentTime)
      {
        TransitionDialogueAvailable();
      }
    }
  }
  
  /// <summary>
  /// Linear search of GSDialogue.NEGATIVE_RESPONSES; FindResponse uses it to draw responders from
  /// enemies instead of allies.
  /// </summary>
  private bool IsNegativeResponse(GSDialogue.DialogueType responseType)
  {
    for (int i = 0; i < GSDialogue.NEGATIVE_RESPONSES.Length; i++)
    {
      if (responseType == GSDialogue.NEGATIVE_RESPONSES[i])
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Returns true plus the speaker's candidate lines when the speaker may talk now; every rejection
  /// leaves dialogueOptions null.
  /// </summary>
  private bool IsAvailableForDialogue(BattleCharacter speakingCharacter, BattleCharacter associatedCharacter, GSDialogue.DialogueType dialogueType, out List<GSDialogue> dialogueOptions)
  {
    dialogueOptions = null;

    // Only one exchange at a time: a panel reporting active blocks all new dialogue.
    if (m_CommentDialoguePanel.IsActive() || m_ResponseDialoguePanel.IsActive())
    {
      return false;
    }

    if (speakingCharacter.character.isDead)
    {
      return false;
    }

    // During a transition only hero-team characters may speak; outside one, the turn-order rules
    // below apply instead.
    if (m_InTransition)
    {
      if (!speakingCharacter.isHeroTeam)
      {
        return false;
      }
    }
    else
    {
      //Can't comment on or help the next character's action
      if (BattleManager.Instance().characterTurnManager.activeCharacter != null
        && BattleManager.Instance().characterTurnManager.activeCharacter.character.unitID == speakingCharacter.character.unitID
        && !m_ActionFinished)
      {
        return false;
      }
      if (BattleManager.Instance().characterTurnManager.nextCharacter != null
        && BattleManager.Instance().characterTurnManager.nextCharacter.character.unitID == speakingCharacter.character.unitID)
      {
        return false;
      }
    }

    // Lines are looked up for this speaker, associated character and type; an empty result also
    // rejects the speaker.
    dialogueOptions = GSDialogue.GetCharacterDialogueOptions(speakingCharacter, associatedCharacter, dialogueType);
    if (dialogueOptions.Count <= 0)
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Collects every available character of the current group that passes IsAvailableForDialogue and
  /// returns one at uniform random, or null when none qualifies.
  /// </summary>
  private Dialogue FindComment(BattleCharacter associatedCharacter, GSDialogue.DialogueType commentType)
  {
    List<BattleCharacter> availableChars = BattleManager.Instance().characterManager.getAvailableChars(BattleManager.Instance().currentGroup);

    List<Dialogue> availableComments = new List<Dialogue>();

    foreach (var battleCharacter in availableChars)
    {
      List<GSDialogue> dialogueOptions;
      if (IsAvailableForDialogue(battleCharacter, associatedCharacter, commentType, out dialogueOptions))
      {
        availableComments.Add(new Dialogue(battleCharacter, dialogueOptions));
      }
    }

    if (availableComments.Count > 0)
    {
      Dialogue selectedComment = availableComments[UnityEngine.Random.Range(0, availableComments.Count)];
      return selectedComment;
    }

    return null;
  }

  /// <summary>
  /// Picks a responder, other than the commenter, that shares at least one compatible line with the
  /// comment and passes IsAvailableForDialogue for responseType.
  /// </summary>
  private Dialogue FindResponse(Dialogue comment, GSDialogue.DialogueType responseType)
  {
    //negative responses can only come from the other group
    Dictionary<int, BattleCharacter> availableChars = BattleManager.Instance().characterManager.getAllies(comment.m_BattleCharacter, BattleManager.Instance().currentGroup);
    if (IsNegativeResponse(responseType))
    {
      availableChars = BattleManager.Instance().characterManager.getEnemies(comment.m_BattleCharacter, BattleManager.Instance().currentGroup);
    }

    List<Dialogue> availableResponses = new List<Dialogue>();

    foreach (var battleCharacter in availableChars.Values)
    {
      //check if there are any dialogue lines that are available for either character that would stylistically work together
      bool compatibleCharacters = false;
      for (int i = 0; i < comment.m_DialogueOptions.Count; i++)
      {
        if (GSDialogue.DialogueIsAvailable(comment.m_DialogueOptions[i], comment.m_BattleCharacter, battleCharacter))
        {
          compatibleCharacters = true;
          break;
        }
      }

      if (!compatibleCharacters)
      {
        continue;
      }

      if (battleCharacter.character.unitID == comment.m_BattleCharacter.character.unitID)
      {
        continue;
      }

      List<GSDialogue> dialogueOptions;
      if (IsAvailableForDialogue(battleCharacter, comment.m_BattleCharacter, responseType, out dialogueOptions))
      {
        availableResponses.Add(new Dialogue(battleCharacter, dialogueOptions));
      }
    }

    if (availableResponses.Count > 0)
    {
      Dialogue selectedResponse = availableResponses[UnityEngine.Random.Range(0, availableResponses.Count)];

      //filter the comment to remove dialogue options that are no longer available with the selected response
      for (int i = 0; i < comment.m_DialogueOptions.Count; i++)
      {
        // This mutates comment.m_DialogueOptions in place. At least one option survives, because
        // the responder was only kept if some option matched it. Stepping i back after RemoveAt
        // keeps the next element from being skipped.
        if (!GSDialogue.DialogueIsAvailable(comment.m_DialogueOptions[i], comment.m_BattleCharacter, selectedResponse.m_BattleCharacter))
        {
          comment.m_DialogueOptions.RemoveAt(i);
          --i;
        }
      }

      return selectedResponse;
    }

    return null;
  }
  
  /// <summary>
  /// One roll r in [0,1] is reused for every threshold. If r exceeds the global chance G the result
  /// is None; if r exceeds D = type chance × G it is also None. Otherwise the options take
  /// consecutive slices of [0, D] and any r past them returns requiredType. Example: G 0.5, Insult
  /// 0.8, JoinInsult 0.1 and Comeback 0.1 give D 0.4 with slices ending at 0.1 and 0.2. Then r 0.15
  /// gives Comeback, r 0.3 gives Insult alone, and r 0.45 gives None.
  /// </summary>
  private GSDialogue.DialogueType RollDialogue(GSDialogue.DialogueType requiredType, List<GSDialogue.DialogueType> dialogueTypeOptions = null)
  {
    float globalComebackRoll = UnityEngine.Random.Range(0f, 1f);

    string globalDialogueIDString  = GLOBAL_ID_PREFIX + CHANCE_ID_SUFFIX;
    float globalDialogueChance      = GSProperties.ByIdAsFloat(globalDialogueIDString);
    if (globalComebackRoll > globalDialogueChance)
    {
      return GSDialogue.DialogueType.None;
    }

    string dialogueIDString          = requiredType.ToString().ToLower() + CHANCE_ID_SUFFIX;
    float dialogueChance              = 1f;
    // A None required type skips the per-type chance, so only the global chance applies.
    if (requiredType != GSDialogue.DialogueType.None)
    {
      dialogueChance = GSProperties.ByIdAsFloat(dialogueIDString) * globalDialogueChance;
    }
    
    if (globalComebackRoll > dialogueChance)
    {
      return GSDialogue.DialogueType.None;
    }

    if (dialogueTypeOptions != null)
    {
      float totalOptionChance = 0f;
      foreach (var dialogueTypeOption in dialogueTypeOptions)
      {
        string optionIDString = dialogueTypeOption.ToString().ToLower() + CHANCE_ID_SUFFIX;
        float optionChance      = GSProperties.ByIdAsFloat(optionIDString);
        totalOptionChance += optionChance;
      }

      float accumulator = 0f;
      foreach (var option in dialogueTypeOptions)
      {
        string defaultResponseIDString = option.ToString().ToLower() + CHANCE_ID_SUFFIX;
        // When option chances sum to more than D they are scaled down to fit inside D. For
        // example, two options at 0.3 with D 0.4 become 0.2 each, leaving no room for requiredType
        // alone.
        float defaultResponseChance     = GSProperties.ByIdAsFloat(defaultResponseIDString) * Mathf.Min(dialogueChance/totalOptionChance, 1f);
        accumulator += defaultResponseChance;
        if (globalComebackRoll <= accumulator + Util.EPSILON)
        {
          return option;
        }
      }
    }

    return requiredType;
  }

  /// <summary>
  /// History index 0 is the newest line. The first loop finds the largest i such that at least one
  /// option is not among the newest i history entries; the second removes every option found in
  /// those i entries. Example: options A, B, C with history A, B, C, A give i = 2, removing A and B
  /// and leaving C. A non-empty list never empties, because the option that made i fresh stays.
  /// When no i qualifies, e.g. a single option that was the last line spoken, i stays 0 and nothing
  /// is removed.
  /// </summary>
  private void FilterOutRecentlyUsedDialogueOptions(List<GSDialogue> dialogueOptions, int unitID)
  {
    //find the point in the history where "fresh" responses begin
    int freshResponseIndex = 0;
    for (int i = m_DialogueHistory[unitID].Count; i > 0; i--)
    {
      bool gapContainsAvailableOption = false;
      for (int j = 0; j < dialogueOptions.Count; j++)
      {
        bool usedInGap = false;
        for (int k = 0; k < i; k++)
        {
          if (dialogueOptions[j].m_IDHash == m_DialogueHistory[unitID][k].m_IDHash)
          {
            usedInGap = true;
          }
        }
        if (!usedInGap)
        {
          gapContainsAvailableOption = true;
        }
      }

      if (gapContainsAvailableOption)
      {
        freshResponseIndex = i;
        break;
      }
    }

    //remove all options that haven't been used since the fresh responses
    for (int i = 0; i < dialogueOptions.Count; i++)
    {
      for (int j = 0; j < freshResponseIndex; j++)
      {
        if (dialogueOptions[i].m_IDHash == m_DialogueHistory[unitID][j].m_IDHash)
        {
          dialogueOptions.RemoveAt(i);
          --i;
          break;
        }
      }
    }
  }
  
  /// <summary>
  /// Filters the caller's list in place, then picks an option by weight. Example: weights 1 and 3
  /// total 4; a roll of 2.5 passes the sum 1 and lands under 4, choosing the second option. A roll
  /// exactly equal to the total fails the strict comparison everywhere, so the first option is
  /// kept.
  /// </summary>
  private GSDialogue SelectDialogueOption(List<GSDialogue> dialogueOptions, int unitID)
  {
    if (m_DialogueHistory.ContainsKey(unitID))
    {
      FilterOutRecentlyUsedDialogueOptions(dialogueOptions, unitID);
    }
    else
    {
      m_DialogueHistory.Add(unitID, new List<GSDialogue>());
    }

    float weightTotal = 0f;
    foreach (var option in dialogueOptions)
    {
      weightTotal += option.m_Weight;
    }

    float weightedRoll = UnityEngine.Random.Range(0f, weightTotal);
    float weightSum = 0f;
    GSDialogue selectedOption = dialogueOptions[0];
    foreach (var option in dialogueOptions)
    {
      weightSum += option.m_Weight;
      if (weightedRoll < weightSum)
      {
        selectedOption = option;
        break;
      }
    }
    
    // The chosen line goes to the front of the unit's history and the oldest entries past
    // MAX_HISTORY_COUNT are dropped; a seventh entry makes diff 1 and removes index 6.
    m_DialogueHistory[unitID].Insert(0, selectedOption);
    int diff = m_DialogueHistory[unitID].Count - MAX_HISTORY_COUNT;
    if (diff > 0)
    {
      m_DialogueHistory[unitID].RemoveRange(MAX_HISTORY_COUNT, diff);
    }
    return selectedOption;
  }

  /// <summary>
  /// Responses go to the response panel with RESPONSE_DURATION and RESPONSE_DELAY; comments go to
  /// the comment panel with COMMENT_DURATION and a delay of 0.
  /// </summary>
  private void StartDialogue(Dialogue dialogue, bool isResponse = false)
  {
    if (!s_Enabled)
    {
      return;
    }

    GSDialogue selectedDialogue = SelectDialogueOption(dialogue.m_DialogueOptions, dialogue.m_BattleCharacter.character.unitID);

    if (selectedDialogue == null || selectedDialogue.m_Text == null)
    {
      return;
    }
    
    if (isResponse)
    {
      m_ResponseDialoguePanel.DisplayDialogue(dialogue.m_BattleCharacter, selectedDialogue.m_Text, RESPONSE_DURATION, RESPONSE_DELAY);
    }
    else
    {
      m_CommentDialoguePanel.DisplayDialogue(dialogue.m_BattleCharacter, selectedDialogue.m_Text, COMMENT_DURATION, 0f);
    }
  }

  /// <summary>
  /// StartDialogue does no availability check of its own, so the comment panel shown first does not
  /// block the response.
  /// </summary>
  private void StartDialogue(Dialogue comment, Dialogue response)
  {
    StartDialogue(comment, false);
    StartDialogue(response, true);
  }

  /// <summary>
  /// Pairs a speaker with its candidate lines. The list is shared, so FindResponse and the history
  /// filter trim it in place.
  /// </summary>
  private class Dialogue
  {
    public BattleCharacter m_BattleCharacter;
    public List<GSDialogue> m_DialogueOptions;

    public Dialogue(BattleCharacter battleCharacter, List<GSDialogue> dialogueOptions)
    {
      m_BattleCharacter = battleCharacter;
      m_DialogueOptions = dialogueOptions;
    }
  }
}
