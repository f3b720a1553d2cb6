/*
 * Growable int array: Add appends an item and returns its index, doubling the backing array from
 * 16 slots whenever it is full. The indexer only reads, and ToArray returns a copy of exactly
 * Count items.
 */
using System;

/// <summary>
/// Defines a growable array of ints.
/// </summary>
class IntList
{
    private int[] items;

    public int Count
    {
        get { return this.itemCount; }
    }

    public int this[int index]
    {
        get { return this.items[index]; }
    }

    private int itemCount;

    public IntList()
    {
        this.items = new int[16];
    }

    public int Add( int itemCode )
    {
        if ( this.itemCount == this.items.Length )
        {
            // Capacity goes 16, 32, 64, and so on, and the existing items are copied over.
            int[] newItems = new int[this.itemCount * 2];
            Array.Copy( this.items, 0, newItems, 0, this.itemCount );
            this.items = newItems;
        }

        this.items[this.itemCount] = itemCode;
        return this.itemCount++;
    }

    public int[] ToArray()
    {
        int[] copy = new int[this.itemCount];
        Array.Copy( this.items, 0, copy, 0, this.itemCount );
        return copy;
    }
}
