/*
 * Holds an inventory's size, name, owner and UI container as a value type, with the size clamped
 * on construction.
 */
using UnityEngine;
using UnityEngine.UI;

public struct InventoryStruct
{
	public int size;
	public string name;
	public GameObject owner;
	public GameObject containerUI;
	public static int defaultInventorySize = 10;
	public static int maxInventorySize = 100;
	public InventoryStruct(int size, string name, GameObject owner)
	{
		// Negative sizes become 1 and sizes above maxInventorySize become 100, so -5 gives 1 and
		// 250 gives 100, while 0 stays 0.
		this.size = size < 0 ? 1 : size;
		this.size = this.size > InventoryStruct.maxInventorySize ? InventoryStruct.maxInventorySize : this.size;
		this.name = name;
		this.owner = owner;
		this.containerUI = null;
		for (int i = 0; i < this.size; i++)
		{
		}
	}
	public bool IsNull()
	{
		// Compares every field against a default struct, so size 0 with all references null counts
		// as null.
		return this.Equals(new InventoryStruct());
	}
}
