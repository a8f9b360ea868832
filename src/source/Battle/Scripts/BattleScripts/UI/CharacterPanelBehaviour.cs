/*
 * Only holds inspector-set references for a character panel's portrait, health bar, death
 * indicator and images.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterPanelBehaviour : MonoBehaviour
{
    public Transform mPortrait;
    public HealthBarBehaviour mHealthBar;
    public RectTransform mRectTransform;
    public Image mDeadIndicator;
    public Image mPanel;
}
