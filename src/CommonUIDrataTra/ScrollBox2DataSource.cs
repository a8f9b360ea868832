using System;
using UnityEngine;

/// <summary>
/// One row of a ScrollBox2: its size and the list item type that shows it.
/// </summary>
public interface ScrollBox2DataSource
{
	Vector2 Size();

	Type ListItemType();
}

/// <summary>
/// A list item that ScrollBox2 fills with its row (it calls Setup by reflection).
/// </summary>
public interface ScrollBox2ListItem<T> where T : ScrollBox2DataSource
{
	void Setup(T data);
}
