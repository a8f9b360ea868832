/*
 * Pet slot button that holds an optional pet and swaps the slot icon between a fixed pet sprite
 * and a generic one. Selection is shown by a separate image object.
 */
using Core;
using UnityEngine;

public class Button_EquipPet : MonoBehaviour
{
    Pet m_Pet;
    public GameObject m_SelectedImg;
    public SpriteSwapper m_petImg;

	public void Setup(Pet pet)
	{
		m_Pet = pet;
        m_petImg.SetSprite("Sprites/SpiritPet Icons/Button_Pet_Cat");
	}

    public void ClearInfo()
    {
        m_Pet = null;
        m_petImg.SetSprite("Sprites/SpiritPet Icons/Button_Pet_Generic");
    }

    public bool IsFilled()
    {
        if(m_Pet == null)
            return false;
        else
            return true;
    }

    public Pet GetPetInfo()
    {
        return m_Pet;
    }

    /// <summary>
    /// Selection is read from activeInHierarchy, so a slot under an inactive parent reports not
    /// selected.
    /// </summary>
    public bool IsSelected()
    {
        return m_SelectedImg.activeInHierarchy;
    }

    public void SetSelected(bool b)
    {
        m_SelectedImg.SetActive(b);
    }

}
