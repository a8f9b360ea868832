/*
 * Only holds references to a skill button's parts; it has no logic.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillButtonBehavior : MonoBehaviour
{
    public Transform mIconMask;
    public RectTransform mRectTransform;
    public Text mCoolDownText;
    public Button mButton;
    public Image mCoolDownImage;
}
