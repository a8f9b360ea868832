/*
 * Deactivates its own object on Awake, so it starts hidden.
 */
using UnityEngine;

public class TutorialFocusObject : MonoBehaviour
{
    void Awake()
    {
        gameObject.SetActive(false);
    }
}
