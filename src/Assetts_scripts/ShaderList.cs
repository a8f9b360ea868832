/*
 * Holds a list of shaders set in the Inspector and has no behavior.
 */
using UnityEngine;

public class ShaderList : MonoBehaviour
{
    public Shader[] list;
}
