/*
 * Exposes one method that starts a camera shake with the tunable strength, duration and delay
 * fields.
 */
using UnityEngine;
using Core;

public class BossWalkBehaviour : MonoBehaviour
{
    public float mDelay = 1.0f;
    public float mDuration = 1.0f;
    public float mStrength = 3.0f;

    public void StartShake()
    {
        CameraMovementController.Instance().StartShake(mStrength, mDuration, mDelay);
    }
}
