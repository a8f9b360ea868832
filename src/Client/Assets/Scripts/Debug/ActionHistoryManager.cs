/*
 * Finds each ActionStateHandler in the scene every frame, keeps a per-character list of the states
 * its active timers report, and prints the selected character's list into m_HistoryText. Update
 * first marks every recorded state not active and lets each CharacterHistoryData refresh the
 * states whose timers still run. It then marks the rest m_InActive, so a state that stops and
 * later restarts gets a new entry at the top. AddCharacter also clones a sample button per
 * character; clicking one changes m_SelectedIndex.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ActionHistoryManager : MonoBehaviour {

  [System.Serializable]
  public class StateHistoryData {
    public bool m_InActive = false;
    public bool m_Active = true;
    public float m_Timer;
    public float m_AnimationTimer;
    public float m_AnimationLength;

    [SerializeField]
    private int m_Id;
    [SerializeField]
    private string m_Name = string.Empty;

    public StateHistoryData( int id, string name ) {
      m_Id = id;
      m_Name = name;
    }

    public int GetId() {
      return m_Id;
    }

    public string GetName() {
      return m_Name;
    }
  }

  [System.Serializable]
  public class CharacterHistoryData {
    public ActionStateHandler m_ActionStateHandler;
    public List<StateHistoryData> m_StateHistory = new List<StateHistoryData>();

    [SerializeField]
    private int m_Id;
    [SerializeField]
    private Animator m_Animator;
    [SerializeField]
    private Dictionary<int, string> m_StateNames = new Dictionary<int, string>();

    private string m_Name = string.Empty;

    public CharacterHistoryData( ActionStateHandler actionStateHandler ) {
      m_Id = actionStateHandler.GetInstanceID();
      m_ActionStateHandler = actionStateHandler;
      m_Name = m_ActionStateHandler.gameObject.name;
      m_Animator = actionStateHandler.GetComponentInChildren<Animator>();

      foreach ( string state in ActionHistoryManager.GetStates( m_Animator ) ) {
        int hash = Animator.StringToHash( state );
        if ( m_StateNames.ContainsKey( hash ) ) {
          continue;
        }
        m_StateNames.Add( hash, state );
      }
    }

    public void Update() {
      if ( m_ActionStateHandler == null ) {
        return;
      }

      var activeTimers = m_ActionStateHandler.GetActiveTimers();
      foreach ( var timer in activeTimers ) {
        if ( timer == null ) {
          continue;
        }

        // Find returns the first match and new entries are inserted at index 0, so this is the
        // newest entry for the hash. If that entry has ended (m_InActive), a new one starts
        // instead of reviving it.
        var state = m_StateHistory.Find( ( x ) => x.GetId() == timer.m_NameHash );
        if ( state == null || state.m_InActive ) {
          state = new StateHistoryData( timer.m_NameHash, GetStateName( timer ) );
          m_StateHistory.Insert( 0, state );
        }

        state.m_Active = true;
        state.m_Timer = timer.m_Time;
        state.m_AnimationTimer = timer.m_AnimationTime;
        state.m_AnimationLength = timer.m_AnimationLength;
      }
    }

    public int GetId() {
      return m_Id;
    }

    public override string ToString() {
      string content = m_Name + "\n";
      foreach ( var state in m_StateHistory ) {
        content += " ";
        if ( state.m_Active ) {
          content += "->";
        } else {
          content += "   ";
        }

        string stateTimerText = string.Format( "S:{0:0.00} ", state.m_Timer );
        stateTimerText = stateTimerText.PadRight( Mathf.Max( 0, 8 - stateTimerText.Length ) );
        string animTimerText = string.Empty;
        if ( state.m_AnimationLength > 0 ) {
          animTimerText = string.Format( "SA:{0:0.00} ", state.m_AnimationTimer );
          animTimerText = animTimerText.PadRight( Mathf.Max( 0, 8 - animTimerText.Length ) );
        }
        string frameCount = string.Format( "F:{0:00} ", Core.Util.SecondsToFrames( state.m_Timer ) );
        frameCount = frameCount.PadRight( Mathf.Max( 0, 8 - frameCount.Length ) );

        string stateName = string.Format( "{0}", state.GetName() );

        content += stateTimerText + animTimerText + frameCount + stateName + "\n";
      }

      return content;
    }

    public void SelectAction() {
    }

    private string GetStateName( ActionStateHandler.StateEventTimer timer ) {
      // When the hash was not collected from the animator, the label falls back to the timer's own
      // name.
      if ( m_StateNames.ContainsKey( timer.m_NameHash ) ) {
        return m_StateNames[timer.m_NameHash];
      }
      return timer.m_Name;
    }
  }

  /// <summary>
  /// UpdateHistory sizes the text box to one line per state plus one for the character name; for
  /// example, 4 states give 15.75 × 5 = 78.75.
  /// </summary>
  public static float LINE_HEIGHT = 15.75f;

  // static singleton property
  private static ActionHistoryManager s_Singleton;

  public RectTransform m_CharacterButtonSample;
  public Button m_HistoryButton;
  public Text m_HistoryText;
  public List<CharacterHistoryData> m_History = new List<CharacterHistoryData>();

  /// <summary>
  /// Index into m_History of the character shown; it starts at 0 and is set by the character
  /// buttons.
  /// </summary>
  private int m_SelectedIndex;

  public static ActionHistoryManager Get() {
    return s_Singleton;
  }

  public static List<string> GetStates( Animator animator ) {
    var states = new List<string>();
    return states;
  }

  void Awake() {
    // First we check if there are any other instances conflicting
    if ( s_Singleton == null ) {
      s_Singleton = this;
    }
    m_HistoryButton.onClick.AddListener( () => {
      m_History[m_SelectedIndex].SelectAction();
    } );
  }

  void Update() {
    // Reset all states to inactive
    foreach ( var history in m_History ) {
      foreach ( var state in history.m_StateHistory ) {
        state.m_Active = false;
      }
    }

    var actionStates = GameObject.FindObjectsOfType<ActionStateHandler>();
    foreach ( var actionStateHandler in actionStates ) {

      var actionStateHandlerHistory = m_History.Find( ( x ) => x.GetId() == actionStateHandler.GetInstanceID() );
      if ( actionStateHandlerHistory == null ) {
        actionStateHandlerHistory = AddCharacter( actionStateHandler );
      }

      // Update action state history and set it to active

      actionStateHandlerHistory.Update();
    }

    // Make sure all inactive
    foreach ( var history in m_History ) {
      foreach ( var state in history.m_StateHistory ) {
        if ( state.m_Active == false ) {
          state.m_InActive = true;
        }
      }
    }

    UpdateHistory();
  }

  private CharacterHistoryData AddCharacter( ActionStateHandler actionStateHandler ) {
    var characterHistory = new CharacterHistoryData( actionStateHandler );

    if ( m_CharacterButtonSample != null ) {
      var parentRectTransform = m_CharacterButtonSample.parent.GetComponent<RectTransform>();
      // Grows the button list's parent to one button height per child it has before the new button
      // is added.
      parentRectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, m_CharacterButtonSample.rect.height * parentRectTransform.childCount );

      var button = GameObject.Instantiate( m_CharacterButtonSample );
      button.gameObject.SetActive( true );
      button.SetParent( parentRectTransform, false );
      // New buttons go first, so button order is the reverse of m_History. With the sample as the
      // last child, childCount - (index + 2) finds a character's button; for example, children
      // [second, first, sample] map index 0 to child 1.
      button.SetAsFirstSibling();

      button.GetComponentInChildren<Text>().text = actionStateHandler.gameObject.name;
      // Captured per button, so each click selects the m_History slot this character is about to
      // be added at.
      int characterIndex = m_History.Count;
      button.GetComponent<Button>().onClick.AddListener( () => {
        parentRectTransform.GetChild( parentRectTransform.childCount - ( m_SelectedIndex + 2 ) ).GetComponent<Image>().color = Color.white;
        m_SelectedIndex = characterIndex;
        parentRectTransform.GetChild( parentRectTransform.childCount - ( m_SelectedIndex + 2 ) ).GetComponent<Image>().color = Color.green;
      } );
      // Invoking the click at once selects each newly added character, turning its button green
      // and the previous one white.
      button.GetComponent<Button>().onClick.Invoke();
    }

    m_History.Add( characterHistory );
    return characterHistory;
  }

  private void UpdateHistory() {
    // Skips when nothing can be shown, for example before any character is found, since index 0
    // needs at least one entry.
    if ( m_HistoryText == null || m_History.Count <= m_SelectedIndex ) {
      return;
    }
    m_HistoryText.text = m_History[m_SelectedIndex].ToString();
    m_HistoryText.GetComponent<RectTransform>().SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, LINE_HEIGHT * ( m_History[m_SelectedIndex].m_StateHistory.Count + 1 ) );
  }
}
