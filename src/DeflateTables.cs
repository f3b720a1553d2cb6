/// <summary>
/// Static tables and canonical Huffman codes for the <see cref="Inflater"/>.
/// </summary>
/// <remarks>
/// See RFC 1951 3.2.2, 3.2.5, 3.2.6 and 3.2.7.
/// </remarks>
internal static class DeflateTables
{
    // Order in which the code length code lengths are stored.
    internal static readonly int[] CodeLengthOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

    // Base distance and extra bits, by distance code.
    internal static readonly int[] DistanceBase = { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577 };
    /// <summary>
    /// DistanceBase and DistanceExtraBits are read at the same code index, so both must keep 30
    /// entries in step. For example, code 4 gives base 5 plus 1 extra bit, which covers distances 5
    /// to 6.
    /// </summary>
    internal static readonly int[] DistanceExtraBits = { 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13 };

    // Base length and extra bits, by length symbol less 257.
    private static readonly int[] lengthBase = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };
    /// <summary>
    /// lengthBase and lengthExtraBits are parallel 29-entry arrays. Symbol 285 maps to the last
    /// entry: length 258 with no extra bits.
    /// </summary>
    private static readonly int[] lengthExtraBits = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };

    // Trees of the fixed Huffman codes.
    internal static readonly HuffmanTablePair FixedTables = BuildFixedTables();

    /// <summary>
    /// Gets the base length and extra bits of a length symbol (257 to 285).
    /// </summary>
    internal static void GetLengthBase( int symbol, out int baseLength, out int extraBits )
    {
        // A symbol below 257 or above 285 throws IndexOutOfRangeException.
        baseLength = lengthBase[symbol - 257];
        extraBits = lengthExtraBits[symbol - 257];
    }

    /// <summary>
    /// Assigns the canonical code of each entry from the code lengths, in place.
    /// </summary>
    internal static void AssignCodes( CodeLengthEntry[] entries )
    {
        int[] lengthCount = new int[16];
        foreach ( CodeLengthEntry entry in entries )
        {
            // A length above 15 throws IndexOutOfRangeException here.
            lengthCount[entry.Length]++;
        }
        // Length zero marks an unused symbol and must not take code space when the first codes are
        // computed.
        lengthCount[0] = 0;

        int[] nextCode = new int[16];
        for ( int bits = 1, code = 0; bits < 16; bits++ )
        {
            // The codes of each length start where the previous length's codes end, doubled. For
            // example, lengths {2,1,3,3} give start codes 0, 2 and 6, so the codes are 10, 0, 110
            // and 111.
            code = ( code + lengthCount[bits - 1] ) << 1;
            nextCode[bits] = code;
        }

        for ( int i = 0; i < entries.Length; i++ )
        {
            if ( entries[i].Length > 0 )
            {
                // Symbols of the same length get consecutive codes in symbol order.
                entries[i].Code = nextCode[entries[i].Length]++;
            }
        }
    }

    /// <summary>
    /// Creates the entries of the given code lengths, with their canonical codes.
    /// </summary>
    internal static CodeLengthEntry[] CreateCodes( int[] lengths )
    {
        CodeLengthEntry[] entries = new CodeLengthEntry[lengths.Length];
        for ( int i = 0; i < lengths.Length; i++ )
        {
            entries[i].Length = lengths[i];
        }
        AssignCodes( entries );
        return entries;
    }

    /// <summary>
    /// Builds the literal/length and distance trees.
    /// </summary>
    internal static HuffmanTablePair BuildTables( CodeLengthEntry[] literalCodes, CodeLengthEntry[] distanceCodes )
    {
        return new HuffmanTablePair { LiteralTree = BuildTree( literalCodes ), DistanceTree = BuildTree( distanceCodes ) };
    }

    /// <summary>
    /// Builds the decode tree of the entries: the code's top bit first, a 1 bit goes right.
    /// </summary>
    internal static HuffmanNode BuildTree( CodeLengthEntry[] entries )
    {
        HuffmanNode root = new HuffmanNode();
        for ( int symbol = 0; symbol < entries.Length; symbol++ )
        {
            if ( entries[symbol].Length == 0 )
            {
                continue;
            }

            HuffmanNode node = root;
            // Codes are walked from their top bit, so the decoder must read code bits in that
            // order.
            for ( int bit = entries[symbol].Length - 1; bit >= 0; bit-- )
            {
                if ( ( ( entries[symbol].Code >> bit ) & 1 ) > 0 )
                {
                    // Codes that share a prefix share nodes. DecodeSymbol stops at the first leaf
                    // it reaches.
                    node = node.Right ?? ( node.Right = new HuffmanNode() );
                }
                else
                {
                    node = node.Left ?? ( node.Left = new HuffmanNode() );
                }
            }
            node.IsLeaf = true;
            node.Symbol = (ushort)symbol;
        }
        return root;
    }

    private static HuffmanTablePair BuildFixedTables()
    {
        int[] literalLengths = new int[288];
        for ( int i = 0; i < literalLengths.Length; i++ )
        {
            // Fixed literal/length code lengths: 0-143 use 8 bits, 144-255 use 9, 256-279 use 7,
            // and 280-287 use 8.
            literalLengths[i] = i < 144 ? 8 : i < 256 ? 9 : i < 280 ? 7 : 8;
        }

        int[] distanceLengths = new int[30];
        for ( int i = 0; i < distanceLengths.Length; i++ )
        {
            // All 30 fixed distance codes are 5 bits long.
            distanceLengths[i] = 5;
        }

        return BuildTables( CreateCodes( literalLengths ), CreateCodes( distanceLengths ) );
    }
}
