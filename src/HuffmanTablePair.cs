/// <summary>
/// Encapsulates a block of Huffman codes.
/// </summary>
/// <remarks>
/// See RFC 1951 3.2.2.
/// </remarks>
internal sealed class HuffmanTablePair
{
    /// <summary>
    /// Literal/length and distance codes are separate alphabets, so each gets a tree.
    /// </summary>
    internal HuffmanNode LiteralTree, DistanceTree;
}
