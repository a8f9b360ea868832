/*
 * Holds a Pet and an image name given at construction.
 */
using UnityEngine;

public class PetItem
{
	public Pet m_Pet;
	string m_Img;
	public PetItem(Pet aPet,string img)
	{
		m_Pet=aPet;
		m_Img=img;
	}
}
