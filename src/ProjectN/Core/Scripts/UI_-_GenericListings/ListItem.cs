using UnityEngine;

/// <summary>
/// Common base of the list items (listItem_HeroPiece, listItem_GenericItem) that SpriteFlyer sends flying.
/// </summary>
public class ListItem : MonoBehaviour
{
}
