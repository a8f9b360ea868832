/// <summary>
/// What a screen needs to know of an item from the item table; made from the table's Item.
/// </summary>
public class ItemMetaData
{
    public int category;

    public static implicit operator ItemMetaData(Item item)
    {
        if (item == null)
            return null;
        return new ItemMetaData { category = item.category };
    }
}
