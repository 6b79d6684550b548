/*
 * Builds a static item catalogue on Start, reachable by id through a list and by name through a
 * dictionary. Because the tables are static, lookups made before Start find empty collections.
 */
using UnityEngine;
using Mirror;

using System.Collections.Generic;

internal class ItemDB : NetworkBehaviour
{
    public static List<ItemInternalData> itemDB = new List<ItemInternalData>();
    public static Dictionary<string, ItemInternalData> itemDict = new Dictionary<string, ItemInternalData>();

    void Start()
    {
        BuildItemDB();
    }

    private void BuildItemDB()
    {
        int id = 0;
        // id++ gives Log id 0 and Leaf id 1, so each id equals its list index, which GetItem(int)
        // depends on.
        ItemInternalData[] items = {
            new ItemInternalData(id++, "Log", "ItemSprites/log"),
            new ItemInternalData(id++, "Leaf", "ItemSprites/leaf"),
        };

        itemDB = new List<ItemInternalData>(items);
        itemDict = new Dictionary<string, ItemInternalData>();
        foreach (var item in items) {
            // Dictionary.Add throws on a duplicate name.
            itemDict.Add(item.name, item);
        }
    }

    public static ItemInternalData GetItem(int id)
    {
        // An out-of-range id throws, and HasItem is the bounds check to call first.
        return itemDB[id];
    }

    public static ItemInternalData GetItem(string name)
    {
        return itemDict[name];
    }

    public static bool HasItem(int id)
    {
        return (id >= 0 && id < itemDB.Count);
    }
}
