/*
 * Declares an empty class with no members, so nothing runs here.
 */
using UnityEngine;

public class HealAction
{
}
