/*
 * Declares an empty menu type that inherits all behaviour from GameMenu.
 */
using UnityEngine;

public class menu_Mine : GameMenu
{
}
