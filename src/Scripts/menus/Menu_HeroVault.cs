/*
 * Lists the current user's units in one scroll box and lets the player place copies of them into
 * radio-button slots. Awake sizes the slot array to the radio group, Setup builds the unit list
 * and wires each entry's click to whichever slot is selected, and Update compares every list entry
 * against the slot entries each frame to set its interactable state.
 */
using UnityEngine;
using Core.UI;

public class menu_HeroVault : GameMenu {
    [SerializeField] private ScrollBox m_UnSafeScrollBox;
    [SerializeField] private ScrollBox m_SafeScrollBox;
    [SerializeField] private ButtonRadioBehaviour m_UnitSlots;


    /// <summary>
    /// Starts empty rather than null so Update can iterate before Setup has run.
    /// </summary>
    private listItem_Unit [] m_Units = new listItem_Unit[ 0 ];

    /// <summary>
    /// Awake gives this one entry per radio slot; a slot that was never filled holds null.
    /// </summary>
    private listItem_Unit [] m_ProtectedUnits = new listItem_Unit[ 0 ];

    public void Setup() {
        m_UnitSlots.DeSelect();
        m_UnSafeScrollBox.Clear();
        m_SafeScrollBox.Clear();

        m_Units = new listItem_Unit[ BlitzHelper.currentUser.units.Values.Count ];
        int i = 0;
        foreach ( Character unit in BlitzHelper.currentUser.units.Values ) {
            listItem_Unit unitItem = listItem_Unit.Instantiate( unit );
            // The slot index is read when the click happens, not when the listener is added, so
            // the unit goes into whichever slot is selected at that moment.
            unitItem.GetComponent<ButtonBehaviour>().onClick.AddListener( () => { UnitSelected(  m_UnitSlots.GetSelectedIndex() , unitItem.GetUnitInfo() ); } );
            m_UnSafeScrollBox.AddItem( unitItem.GetComponent<RectTransform>() );
            m_Units[i] = unitItem;
            i++;
        }
    }

    public void OnEnable() {
        VillageManager.Instance.SetTopVisible(false);
    }

    public void OnDisable() {
        VillageManager.Instance.SetTopVisible(true);
    }

    void Awake() {
        m_ProtectedUnits = new listItem_Unit[ m_UnitSlots.m_RadioGroup.Length ];
     }

    void Update() {
        foreach ( listItem_Unit u in m_Units ) {
            bool disabled = false;
            foreach ( listItem_Unit u2 in m_ProtectedUnits ) {
                if ( u.Equals( u2 ) ) {
                    disabled = true;
                    break;
                }
            }
            u.GetComponent<ButtonBehaviour>().interactable = !disabled;
        }
    }

    private void UnitSelected( int slotIndex , Character c ) {
    
        // A negative index means no slot is selected, so the click does nothing.
        if ( slotIndex < 0 )
            return;
        Protect( slotIndex , c );
    }



    void Protect( int slotIndex , Character c ) {
        // Any unit already in the slot is destroyed first; the new copy is parented under the
        // slot's radio button and made the first sibling so it draws behind the button's other
        // children.
        Release( slotIndex );
        m_UnitSlots.DeSelect();
        m_ProtectedUnits[ slotIndex ] = listItem_Unit.Instantiate( c );
        m_ProtectedUnits[ slotIndex ].GetComponent<RectTransform>().SetParent( m_UnitSlots.m_RadioGroup[ slotIndex ].transform , false );
        m_ProtectedUnits[ slotIndex ].GetComponent<RectTransform>().SetAsFirstSibling();
    }

    void Release( int slotIndex ) {
        if ( m_ProtectedUnits[ slotIndex ] != null ) {
            Destroy( m_ProtectedUnits[ slotIndex ].gameObject );
        }
    }
}
