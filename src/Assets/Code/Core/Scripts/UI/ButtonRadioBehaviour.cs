/*
 * Makes a set of ButtonBehaviour buttons act as a radio group whose single selected index is
 * m_SelectedIndex, or -1 for none. Start hooks each button's onClick to ButtonSelected, which
 * works out the new index and pushes selected to every button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Core.UI
{
    public class ButtonRadioBehaviour : MonoBehaviour
    {
        public bool m_CanDeSelect;

        public ButtonBehaviour[] m_RadioGroup = new ButtonBehaviour[0];

        private int m_SelectedIndex = -1;
        public int m_SelectedByDefault = -1;

        [Obsolete("Use GetSelectedIndex and this.m_RadioGroup[index].FakePress() instead.")]
        public int selectedIndex
        {
            get
            {
                return m_SelectedIndex;
            }
            set
            {
                if (value < m_RadioGroup.Length)
                {
                    m_RadioGroup[value].FakePress();
                }
            }
        }

        public int GetSelectedIndex()
        {
            return m_SelectedIndex;
        }

        public void DeSelect()
        {
            this.ButtonSelected(-1);
        }

        void Start()
        {
            for (int i = 0; i < m_RadioGroup.Length; i++)
            {
                // A copy made on each pass, so each listener passes its own index and not the
                // loop's final value.
                int index = i;
                m_RadioGroup[i].AddListener_onClick(() =>
                {
                    ButtonSelected(index);
                });

				// Stops the buttons toggling themselves, so that only ButtonSelected sets their
				// selected state.
				m_RadioGroup[i].m_ToggleOnClick = false;
            }
            if (m_SelectedByDefault >= 0 && m_SelectedByDefault < m_RadioGroup.Length)
            {
                m_RadioGroup[m_SelectedByDefault].selected = true;
                ButtonSelected(m_SelectedByDefault);
            }
        }

        private void ButtonSelected(int index)
        {
            // Clicking the selected button clears the group only when m_CanDeSelect is set; e.g.
            // with 2 selected, clicking 2 gives -1, or else keeps 2. DeSelect passes -1, which
            // matches no button.
            if (index == m_SelectedIndex && m_CanDeSelect)
            {
                m_SelectedIndex = -1;
            }
            else
            {
                m_SelectedIndex = index;
            }
            for (int i = 0; i < m_RadioGroup.Length; i++)
            {
                m_RadioGroup[i].selected = i == m_SelectedIndex;
            }
        }
    }
}
