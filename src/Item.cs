/*
 * Serializable item payloads, including item lists with a status and time_to_open, plus a comparer
 * that orders items by value.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Item{
    public string skin;
    public string classid;
    public long assetid;
    public int value;
    public bool sold;
    public string hashcode;
}
//Payload for list of items
[Serializable]
public class Items{
    public string prefix;
    public List<Item> items;
    public string status;
    public int time_to_open;
}
public class ItemsComparer : IComparer<Item>{
    public int Compare(Item x, Item y){
        // Comparing y to x gives descending order, so an item worth 50 sorts before one worth 20.
        return y.value.CompareTo(x.value);
    }
}
[Serializable]
public class InventoryItems{
    public string prefix;
    public List<InventoryItem> items;
}
[Serializable]
public class InventoryItem{
    public string skin;
    public string classid;
    public long assetid;
    public string hashcode;
    public long time;
}
