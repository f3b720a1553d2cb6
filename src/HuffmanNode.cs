/// <summary>
/// A node in a Huffman decode tree.
/// </summary>
/// <remarks>
/// See RFC 1951 3.2.2.
/// </remarks>
internal sealed class HuffmanNode
{
    /// <summary>
    /// Children of an internal node; each code bit selects one.
    /// </summary>
    internal bool IsLeaf; // True when the node holds a decoded symbol.
    internal ushort Symbol; // Decoded symbol when IsLeaf is true.
    internal HuffmanNode Left, Right;
}
