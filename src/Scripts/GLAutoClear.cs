/*
 * Before the attached camera renders, clears only the depth buffer and leaves colour untouched.
 */
using UnityEngine;

public class GLAutoClear : MonoBehaviour
{
    void OnPreRender()
    {
        GL.Clear(true, false, Color.red);
    }
}
