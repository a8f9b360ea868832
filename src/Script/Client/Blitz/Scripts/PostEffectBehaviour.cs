/*
 * Applies m_Material to each rendered camera frame using Graphics.Blit.
 */
using UnityEngine;

public class PostEffectBehaviour : MonoBehaviour
{
    public Material m_Material;

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        Graphics.Blit(src, dest, m_Material);
    }
}
