/*
 * Owns the array of hero slot windows and the fourth slot's lock icon and text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MapHeroWindows : MonoBehaviour
{
	public GameObject m_FourthWindowLockIcon;

	public Text m_FourthWindowLockText;

	public MapHeroWindow[] m_Windows = new MapHeroWindow[0];

	public MapHeroWindows() : base()
	{
	}

	private void Awake()
	{
		foreach (MapHeroWindow window in this.m_Windows)
		{
			if (window.m_Background != null)
			{
				// Each background gets its own cloned material, so material changes on one window
				// do not affect the shared asset or the other windows.
				window.m_Background.material = UnityEngine.Object.Instantiate<Material>(window.m_Background.material);
			}
		}
	}

	private void OnDestroy()
	{
		foreach (MapHeroWindow window in this.m_Windows)
		{
			if (window.m_Background != null)
			{
				// The clones made in Awake are destroyed here, because an Image being destroyed
				// does not free a material it was given.
				UnityEngine.Object.Destroy(window.m_Background.material);
			}
		}
	}
}
