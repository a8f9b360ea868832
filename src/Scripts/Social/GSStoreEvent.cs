/*
 * A static data row linking a store event to a store item ID.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

[Serializable]
public class GSStoreEvent : GSStaticData<GSStoreEvent> {
	public int storeItemID;
}
