/*
 * Groups the scene references for one hero slot window: camera, hero anchor, background, info
 * panel, rank, power text, empty icon, clear button and loading spinner. Being serializable lets
 * the Inspector edit it inline.
 */
using System;
using Core.UI;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class MapHeroWindow
{
	public Camera m_Camera;

	public Transform m_HeroAnchor;

	public Image m_Background;

	public GameObject m_InfoWindow;

	public RankStars m_Rank;

	public Text m_PowerText;

	public GameObject m_EmptyIcon;

	public ButtonBehaviour m_ClearButton;

	public ZoopAnimation m_LoadingSpinner;

	public MapHeroWindow() : base()
	{
	}
}
