/*
 * An empty GameMenu subclass; all of its behaviour comes from GameMenu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class menu_Guild : GameMenu
{
}
