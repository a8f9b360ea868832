/*
 * Switches every MaskableGraphic under this object between its own material and a shared greyscale
 * material, and fades Text to 0.65 alpha while greyed. SetDesaturated adds the component when
 * needed. Awake loads the material once for all instances and gathers children, including inactive
 * ones.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIDesaturater : MonoBehaviour
{
    /// <summary>
    /// One copy, made from the Resources asset, is shared by every instance.
    /// </summary>
    private static Material greyScaledMaterial = null;
    private MaskableGraphic[] elements;
    /// <summary>
    /// The keys are indices into elements. That array is captured only once in Awake, so children
    /// added later are not affected.
    /// </summary>
    private Dictionary<int, Material> originalMaterials = new Dictionary<int, Material>();

    public static void SetDesaturated(GameObject gameObject, bool desaturated)
    {
        UIDesaturater desaturater = gameObject.GetComponent<UIDesaturater>();
        if(desaturater == null)
        {
            desaturater = gameObject.AddComponent<UIDesaturater>();
        }
        desaturater.SetGreyscaled(desaturated);
    }

    void Awake()
    {
        if(greyScaledMaterial == null)
        {
            greyScaledMaterial = Instantiate(Resources.Load("UI/Materials/Mat_Greyscale") as Material);
        }
        elements = null;
        elements = GetComponentsInChildren<MaskableGraphic>(true);
    }

    public void SetGreyscaled(bool b)
    {
        if(elements == null)
        {
            return;
        }

        for (int i = 0; i < elements.Length; i++)
        {
            // An element's material is recorded the first time it is seen without an entry. The
            // first call therefore stores the originals before any swap.
            if (elements[i].material != null && !originalMaterials.ContainsKey(i))
            {
                originalMaterials.Add(i, elements[i].material);
            }

            if (!b && originalMaterials.ContainsKey(i))
            {
                if (elements[i] != null && elements[i].material != null &&  originalMaterials[i] != null)
                {
                    elements[i].material = originalMaterials[i];
                }
            }
            else
            {
                if (elements[i] != null && elements[i].material != null)
                {
                    // When un-greying an element that has no stored original, its material is set
                    // to null.
                    elements[i].material = b ? greyScaledMaterial : null;
                }
            }

            // Only an exact Text type matches here. Un-greying sets alpha to 1 whatever the alpha
            // was before.
            if (elements[i].GetType() == typeof(Text))
            {
                (elements[i] as Text).color = b ? new Color(elements[i].color.r, elements[i].color.g, elements[i].color.b, 0.65f) : new Color(elements[i].color.r, elements[i].color.g, elements[i].color.b, 1f);
            }
        }
    }
}
