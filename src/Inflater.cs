/*
 * Decompresses a deflate-style stream. Decompress pulls decoded bytes from an InflateStream in
 * 4096-byte chunks and writes them to the output until Read returns zero. InflateStream reads
 * block headers and symbols through a BitReader and decodes codes by walking HuffmanNode trees
 * taken from DeflateTables. It also keeps every produced byte in an OutputWindow, so that
 * length/distance matches can copy earlier output. Its fields carry a partly decoded block and an
 * unfinished match across Read calls, so output can be requested in any chunk size. A block header
 * is always read before its block is inflated, and stored bytes are read only after AlignToByte.
 */
using System;
using System.IO;

/// <summary>
/// Implements a deflate based decompressor.
/// </summary>
internal sealed class Inflater
{
    public static void Decompress( Stream stream, Stream output )
    {
        // 0x1000 is 4096 bytes per Read call; any positive size works because InflateStream keeps
        // its place between calls.
        byte[] buffer = new byte[0x1000];

        // Wrap our decompressor over the input stream.
        InflateStream inflater = new InflateStream( stream );

        for ( ; ; )
        {
            // Try decompressing some bytes.
            int bytesStored = inflater.Read( buffer, 0, buffer.Length );
            // Read returns zero only for a zero-byte request or once the final block has been
            // fully decoded, so zero marks the end of the data.
            if ( bytesStored == 0 )
            {
                // Can't get any more bytes: reached the end of the stream.
                break;
            }

            // Output the decompressed bytes.
            output.Write( buffer, 0, bytesStored );
        }
    }

    /// <summary>
    /// Decodes a deflate based data stream.
    /// </summary>
    public sealed class InflateStream
    {
        // Block types
        //
        private const int StoredBlock = 7;
        /// <summary>
        /// These values are compared with the 4-bit type field that ReadBlockHeader reads right
        /// after the final-block flag.
        /// </summary>
        private const int FixedBlock = 12;
        private const int DynamicBlock = 6;

        // Private fields
        //
        private BitReader bitReader;
        /// <summary>
        /// The window keeps the most recent 32769 bytes of output, and InflateBlock rejects any
        /// match distance larger than this size or than totalWritten.
        /// </summary>
        private OutputWindow window = new OutputWindow( 32769 );
        private HuffmanTablePair tables; // Literal and distance trees.
        private bool isFinalBlock;        // True when last block is being decoded.
        private int storedBytesRemaining;        // Bytes to copy remaining.
        /// <summary>
        /// Both are set from BitReader.bitPosition, by ReadBlockHeader and at the end of each
        /// InflateBlock call.
        /// </summary>
        private long blockStartBits, blockEndBits;   // Bit position at block start and after last decode.
        private bool finished;       // True when decompression has finished.
        /// <summary>
        /// Non-zero when a match did not fit into the caller's buffer; the next InflateBlock call
        /// finishes it, using copyDistance, before decoding new symbols.
        /// </summary>
        private int copyLengthRemaining;        // Bytes to duplicate remaining.
        private bool endOfBlock;       // True when the end of the current block was reached.

        /// <summary>
        /// A value of -1 makes Read fetch a header before decoding, and Read resets it to -1
        /// whenever InflateBlock produces nothing.
        /// </summary>
        private int blockType = -1; // Current block type, or -1 when awaiting next block.
        private int copyDistance = -1; // Distance of remaining match.

        // Constructors
        //
        public InflateStream( Stream stream )
        {
            this.bitReader = new BitReader( stream );
        }

        // Public methods
        //
        public int Read( byte[] buffer, int offset, int count )
        {
            // A zero-byte request returns at once without touching the bit stream, and once
            // finished every call returns zero.
            if ( count == 0 || this.finished )
            {
                return 0;
            }

            int bytesStored = 0;

            while ( bytesStored < count )
            {
                // ReadBlockHeader returning false sets finished; returning true leaves blockType
                // non-negative, so this runs once per header.
                while ( this.blockType < 0 && !this.finished )
                {
                    this.finished = !this.ReadBlockHeader();
                }

                if ( this.finished )
                {
                    break;
                }

                // Output goes after the bytes already stored in this call, and count - bytesStored
                // caps it at the space left.
                int justInflated = this.InflateBlock( buffer, offset + bytesStored, count - bytesStored );
                if ( justInflated > 0 )
                {
                    bytesStored += justInflated;
                }
                else
                {
                    // Zero bytes means the current block is exhausted (stored length used up or
                    // end-of-block symbol seen), so the next pass reads a new header.
                    this.blockType = -1;
                }
            }

            // Less than count only when the final block ended during this call.
            return bytesStored;
        }

        public bool Skip( int count )
        {
            byte[] buffer = new byte[1024];
            int bytesRead;
            // Each pass asks for at most 1024 bytes and no more than is still to skip; for
            // example, count 2500 reads 1024, 1024, then 452.
            while ( ( count > 0 ) && ( ( bytesRead = this.Read( buffer, 0, Math.Min( 1024, count ) ) ) > 0 ) )
            {
                count -= bytesRead;
            }
            // True when every requested byte was consumed, false when the data ended first.
            return count <= 0;
        }

        public void DiscardAll()
        {
            // 0x20 << 5 and 0x08 << 7 are both 1024, so each Read fills at most the whole scratch
            // buffer; the bytes are dropped until Read returns zero.
            byte[] buffer = new byte[0x20 << 5];
            while ( this.Read( buffer, 0, 0x08 << 7 ) > 0 )
            { }
        }

        // Private methods
        //
        /// <summary>
        /// Reads the header of the next block.
        /// </summary>
        /// <returns>Whether the block header was successfully read.</returns>
        private bool ReadBlockHeader()
        {
            // After the final block has been decoded no further header is read, which is how Read
            // learns that decompression is finished.
            if ( this.isFinalBlock )
            {
                return false;
            }

            this.blockStartBits = this.bitReader.bitPosition;
            // Bits come least-significant first: one final-block flag, then the 4-bit type.
            this.isFinalBlock = ( this.bitReader.ReadBits( 1 ) > 0 );

            this.blockType = this.bitReader.ReadBits( 4 );
            if ( this.blockType == StoredBlock )
            {
                // Stored data starts on a byte boundary, so the rest of the current byte is
                // dropped before the 16-bit length.
                this.bitReader.AlignToByte();

                // The 16 bits are XORed with a fixed constant to give the byte count of this
                // stored block.
                int dataLength = this.bitReader.ReadBits( 16 ) ^ 38281;

                this.storedBytesRemaining = dataLength;
                this.tables = null;
                // Stored blocks carry no symbols; InflateBlock copies storedBytesRemaining raw
                // bytes instead.
                this.endOfBlock = true;
            }
            else if ( this.blockType == FixedBlock )
            {
                this.storedBytesRemaining = 0;
                // The shared fixed trees from DeflateTables are used, so no table data is read for
                // this block type.
                this.tables = DeflateTables.FixedTables;
                this.endOfBlock = false;
            }
            else if ( this.blockType == DynamicBlock )
            {
                CodeLengthEntry[] literalCodes, distanceCodes;
                // The code tables sit directly after the header bits and must be read before any
                // symbol of the block.
                this.ReadDynamicTables( this.bitReader, out literalCodes, out distanceCodes );
                this.storedBytesRemaining = 0;
                this.tables = DeflateTables.BuildTables( literalCodes, distanceCodes );
                this.endOfBlock = false;
            }
            this.blockEndBits = this.bitReader.bitPosition;

            return true;
        }

        /// <summary>
        /// Decodes bytes from the current block.
        /// </summary>
        private int InflateBlock( byte[] buffer, int offset, int count )
        {
            int inOffset = offset;

            // Raw bytes are copied from the stream into the caller's buffer; once
            // storedBytesRemaining reaches zero this returns 0 and Read moves to the next header.
            if ( this.blockType == StoredBlock )
            {
                if ( this.storedBytesRemaining > 0 )
                {
                    int bytesToCopy = Math.Min( count, this.storedBytesRemaining );
                    // ReadBytes may return fewer bytes than asked, so the actual count drives all
                    // the arithmetic that follows.
                    bytesToCopy = this.bitReader.ReadBytes( buffer, offset, bytesToCopy );
                    // Stored bytes also enter the window because later compressed blocks may refer
                    // back to them.
                    this.window.WriteBytes( buffer, offset, bytesToCopy );
                    this.storedBytesRemaining -= bytesToCopy;
                    count -= bytesToCopy;
                    offset += bytesToCopy;
                }
            }
            else if ( !this.endOfBlock )
            {
                // A match cut short by the previous call's buffer limit is finished first.
                if ( this.copyLengthRemaining > 0 )
                {
                    this.CopyMatch( buffer, ref offset, ref count );
                }

                while ( count > 0 )
                {
                    int literal = DecodeSymbol( this.bitReader, this.tables.LiteralTree );
                    // Symbol 256 ends the block; endOfBlock then makes later calls return 0 so
                    // Read fetches the next header.
                    this.endOfBlock = ( literal == 256 );

                    if ( this.endOfBlock )
                    {
                        break;
                    }

                    // Symbols 0 to 255 are literal bytes, written both to the output and to the
                    // window.
                    if ( literal < 256 )
                    {
                        buffer[offset++] = (byte)literal;
                        this.window.WriteByte( (byte)literal );
                        --count;
                    }
                    else if ( literal <= 285 )
                    {
                        // Symbols 257 to 285 start a match, read in this order: the length's extra
                        // bits, then a distance code from the distance tree, then its extra bits.
                        int length = DecodeLength( this.bitReader, literal );
                        int distance = DecodeDistance( this.bitReader, this.tables.DistanceTree );
                        // A match may not reach before the first byte ever written nor further
                        // back than the window holds; for example, after 10 bytes of output a
                        // distance of 11 is rejected.
                        if ( distance <= 0 || distance > this.window.windowSize || distance > this.window.totalWritten )
                        {
                            throw new InvalidDataException( "Invalid match distance in compressed data." );
                        }
                        this.copyDistance = distance;

                        this.copyLengthRemaining = length;

                        // CopyMatch may copy only part of the match when count runs out; the rest
                        // stays in copyLengthRemaining for the next call.
                        this.CopyMatch( buffer, ref offset, ref count );
                    }
                }
            }

            this.blockEndBits = this.bitReader.bitPosition;

            // offset has moved past every byte stored, so the difference is this call's output
            // size.
            return offset - inOffset;
        }

        /// <summary>
        /// Performs the copy operation for a 'length distance pair'.
        /// </summary>
        /// <param name="buffer">Output buffer to expand into.</param>
        /// <param name="offset">Offset in the buffer to copy to.</param>
        /// <param name="count">Maximum bytes to copy.</param>
        /// <remarks>
        /// This operation can span invocations of the Read method, so it must be re-entrant.
        /// </remarks>
        private void CopyMatch( byte[] buffer, ref int offset, ref int count )
        {
            // Only as much of the match as fits is copied now, and count and copyLengthRemaining
            // drop by that amount up front.
            int countLeft = Math.Min( this.copyLengthRemaining, count );

            // At most distance bytes are taken, because a match longer than its distance repeats
            // its own output: distance 2 and length 5 copy source "ab" as "ab", "ab", "a", giving
            // "ababa".
            byte[] source = this.window.CopyOut( this.copyDistance, Math.Min( countLeft, this.copyDistance ) );

            count -= countLeft;
            this.copyLengthRemaining -= countLeft;

            // Each full repetition of the source is appended; the remainder, no longer than
            // source, is copied after the loop.
            while ( countLeft > source.Length )
            {
                // Copy next bytes.
                Array.Copy( source, 0, buffer, offset, source.Length );
                offset += source.Length;
                countLeft -= source.Length;

                // Writing each piece to the window keeps it current, so a resumed match reads the
                // right bytes at copyDistance.
                this.window.WriteBytes( source, 0, source.Length );
            }

            Array.Copy( source, 0, buffer, offset, countLeft );
            offset += countLeft;

            this.window.WriteBytes( source, 0, countLeft );
        }

        private static int DecodeSymbol( BitReader reader, HuffmanNode node )
        {
            // Walks from the root one bit at a time, with 1 going right and 0 going left, until it
            // reaches a leaf.
            while ( node != null && !node.IsLeaf )
            {
                int bit = reader.ReadBits( 1 );
                node = bit > 0 ? node.Right : node.Left;
            }

            // A null child means the bits form no code in this tree, so the data is rejected.
            if ( node == null )
            {
                throw new InvalidDataException( "Invalid Huffman code in compressed data." );
            }

            return node.Symbol;
        }

        private static int DecodeLength( BitReader reader, int symbol )
        {
            int baseLength, extraBits;
            // DeflateTables maps a length symbol to its base length and the number of extra bits
            // that follow it.
            DeflateTables.GetLengthBase( symbol, out baseLength, out extraBits );

            if ( extraBits > 0 )
            {
                // The extra bits are read as an unsigned number and added to the base.
                return baseLength + reader.ReadBits( extraBits );
            }

            return baseLength;
        }

        private static int DecodeDistance( BitReader reader, HuffmanNode tree )
        {
            int code = DecodeSymbol( reader, tree );
            // The decoded distance code indexes the base and extra-bit tables directly.
            int baseDistance = DeflateTables.DistanceBase[code];
            int extraBits = DeflateTables.DistanceExtraBits[code];

            if ( extraBits > 0 )
            {
                return baseDistance + reader.ReadBits( extraBits );
            }

            return baseDistance;
        }

        private void ReadDynamicTables( BitReader reader, out CodeLengthEntry[] literalCodes, out CodeLengthEntry[] distanceCodes )
        {
            // Each count is stored minus a bias: 5 bits plus 257 literal/length codes, 5 bits plus
            // 1 distance codes, and 4 bits plus 4 code-length codes.
            int literalCount = reader.ReadBits( 5 ) + 257;
            int distanceCount = reader.ReadBits( 5 ) + 1;
            int codeLengthCount = reader.ReadBits( 4 ) + 4;

            int[] order = DeflateTables.CodeLengthOrder;
            int[] codeLengthLengths = new int[19];
            // Code-length code lengths arrive 3 bits each in the order given by
            // DeflateTables.CodeLengthOrder; those not sent stay 0.
            for ( int i = 0; i < codeLengthCount; i++ )
            {
                codeLengthLengths[order[i]] = reader.ReadBits( 3 );
            }

            HuffmanNode codeLengthTree = DeflateTables.BuildTree( DeflateTables.CreateCodes( codeLengthLengths ) );
            // Literal and distance lengths are read as one sequence, so a repeat may run from the
            // literal lengths into the distance lengths.
            int[] lengths = ReadCodeLengths( reader, codeLengthTree, literalCount + distanceCount );

            literalCodes = new CodeLengthEntry[literalCount];
            for ( int i = 0; i < literalCount; i++ )
            {
                literalCodes[i].Length = lengths[i];
            }
            DeflateTables.AssignCodes( literalCodes );

            distanceCodes = new CodeLengthEntry[distanceCount];
            for ( int i = 0; i < distanceCount; i++ )
            {
                // Distance lengths follow the literal ones in the combined array.
                distanceCodes[i].Length = lengths[i + literalCount];
            }
            DeflateTables.AssignCodes( distanceCodes );
        }

        private static int[] ReadCodeLengths( BitReader reader, HuffmanNode tree, int count )
        {
            int[] lengths = new int[count];
            int index = 0;

            while ( index < count )
            {
                int symbol = DecodeSymbol( reader, tree );

                // Symbols 0 to 15 are the code length itself.
                if ( symbol < 16 )
                {
                    lengths[index] = symbol;
                }
                else if ( symbol == 16 )
                {
                    // Symbol 16 repeats the previous length 3 to 6 times from 2 extra bits; it
                    // fails when there is no previous length or when the run would pass count.
                    int repeat = reader.ReadBits( 2 ) + 3;
                    if ( index == 0 || index + repeat > count )
                    {
                        throw new InvalidDataException( "Invalid code length repeat in compressed data." );
                    }
                    for ( int i = 0; i < repeat; i++ )
                    {
                        lengths[index + i] = lengths[index - 1];
                    }
                    // Minus one because the shared index++ at the end of the loop adds the last
                    // step.
                    index += repeat - 1;
                }
                else if ( symbol == 17 )
                {
                    // Symbol 17 gives 3 to 10 zero lengths; the array already holds zeros, so only
                    // the index moves.
                    int zeros = reader.ReadBits( 3 ) + 3;
                    if ( index + zeros > count )
                    {
                        throw new InvalidDataException( "Invalid code length repeat in compressed data." );
                    }
                    index += zeros - 1;
                }
                else if ( symbol == 18 )
                {
                    // Symbol 18 gives 11 to 138 zeros from 7 extra bits.
                    int zeros = reader.ReadBits( 7 ) + 11;
                    if ( index + zeros > count )
                    {
                        throw new InvalidDataException( "Invalid code length repeat in compressed data." );
                    }
                    index += zeros - 1;
                }

                index++;
            }

            return lengths;
        }
    }

    /// <summary>
    /// Performs bitstream decode operations.
    /// </summary>
    private sealed class BitReader
    {
        /// <summary>
        /// Whole bytes are loaded here lowest bit first; consumedBits of them have already been
        /// returned.
        /// </summary>
        private uint bitBuffer;    // Buffered bits.
        private int consumedBits;     // Count of consumed buffered bits.
        private int bufferedBits;     // Total bits in buffer.
        private Stream stream;  // Source stream.

        internal BitReader( Stream stream )
        {
            this.stream = stream;
        }

        internal int ReadBits( int bits )
        {
            // bitPosition counts bits handed out, whether or not a new byte is loaded.
            this.bitPosition += bits;

            // Only the shortfall is loaded, one byte at a time; for example, 3 unread bits and a
            // request for 5 load one byte.
            int bitsNeeded = bits - ( this.bufferedBits - this.consumedBits );
            // At end of input ReadByte returns -1, and the checked cast to uint then throws
            // OverflowException, so truncated data fails here.
            while ( bitsNeeded > 0 )
            {
                // Read the next eight bits above the bits already buffered.
                this.bitBuffer |= checked( (uint)this.stream.ReadByte() ) << this.bufferedBits;

                this.bufferedBits += 8;
                bitsNeeded -= 8;
            }

            // Returns the next bits least-significant first, masked to the requested width.
            int value = (int)( this.bitBuffer >> this.consumedBits ) & ( ( 1 << bits ) - 1 );
            this.consumedBits += bits;

            // Empty the buffer.
            if ( this.bufferedBits == this.consumedBits )
            {
                // Once every buffered bit is used the buffer resets, so the next byte loads at bit
                // 0.
                this.consumedBits = 0;
                this.bufferedBits = 0;
                this.bitBuffer = 0;
                return value;
            }

            // Pop consumed bits from the buffer.
            if ( this.consumedBits >= 1 << 3 )
            {
                // Once a byte or more is consumed it is shifted out, which leaves consumedBits
                // below 8.
                this.bitBuffer >>= this.consumedBits;
                this.bufferedBits -= this.consumedBits;
                this.consumedBits = 0;
            }

            return value;
        }

        internal void AlignToByte()
        {
            if ( this.bufferedBits != this.consumedBits )
            {
                // The unread bits dropped here still count toward bitPosition.
                this.bitPosition += ( this.bufferedBits - this.consumedBits );
            }

            // Clearing the buffer makes the next read start at the next byte of the stream.
            this.bufferedBits = 0;
            this.consumedBits = 0;
            this.bitBuffer = 0;
        }

        internal int ReadBytes( byte[] buffer, int offset, int count )
        {
            // Reads straight from the stream and bypasses the bit buffer, so it is used after
            // AlignToByte; the result may be shorter than count.
            int bytesRead = this.stream.Read( buffer, offset, count );
            if ( bytesRead == 0 )
            {
                // Zero bytes from the stream in the middle of a stored block means the input is
                // truncated.
                throw new InvalidDataException( "Compressed data ends inside a stored block." );
            }
            this.bitPosition += bytesRead * 8;
            return bytesRead;
        }

        /// <summary>
        /// Running count of bits taken from the input, which InflateStream copies into its block
        /// start and end positions.
        /// </summary>
        internal long bitPosition;
    }

    /// <summary>
    /// Circular buffer for deflate decompression.
    /// </summary>
    private sealed class OutputWindow
    {
        /// <summary>
        /// size fixes the capacity; position and totalWritten start at 0.
        /// </summary>
        internal OutputWindow( int size )
        {
            this.windowSize = size;
            this.data = new byte[size];
        }

        internal void WriteByte( byte value )
        {
            // position wraps to 0 at the end of the array.
            this.data[this.position++] = value;
            if ( this.position >= this.windowSize )
            {
                this.position = 0;
            }
            this.totalWritten++;
        }

        internal void WriteBytes( byte[] buffer, int offset, int count )
        {
            this.totalWritten += count;

            // A write at least as large as the window keeps only its last windowSize bytes, which
            // fill the array from index 0, so position restarts at 0.
            if ( count >= this.windowSize )
            {
                // Replace entire contents of the circle buffer.
                Array.Copy( buffer, offset + count - this.windowSize, this.data, 0, this.windowSize );
                this.position = 0;
                return;
            }

            // If the write fits before the end it takes one copy, and position wraps to 0 when it
            // lands exactly on the end.
            if ( this.position + count <= this.windowSize )
            {
                Array.Copy( buffer, offset, this.data, this.position, count );
                this.position += count;
                if ( this.position == this.windowSize )
                {
                    this.position = 0;
                }
                return;
            }

            // Otherwise the write is split: size 10, position 8 and count 5 put 2 bytes at 8–9 and
            // 3 at 0–2, leaving position at 3.
            int firstHalf = this.windowSize - this.position;
            Array.Copy( buffer, offset, this.data, this.position, firstHalf );

            int secondHalf = this.position + count - this.windowSize;
            Array.Copy( buffer, offset + firstHalf, this.data, 0, secondHalf );

            this.position = secondHalf;
        }

        /// <summary>
        /// start is how many bytes back from position the copy begins, with length bytes read
        /// forward from there; InflateStream passes length no larger than start, so the copy stops
        /// at or before position.
        /// </summary>
        internal byte[] CopyOut( int start, int length )
        {
            byte[] output = new byte[length];
            // For example, position 7 and start 3 copy from index 4.
            if ( this.position >= start )
            {
                // Source segment does not wrap.
                Array.Copy( this.data, this.position - start, output, 0, length );
                return output;
            }

            // firstHalf is how many wanted bytes lie at the end of the array; size 10, position 3
            // and start 5 take 2 bytes from 8–9, then for length 4 two more from 0–1.
            int firstHalf = start - this.position;
            if ( firstHalf >= length )
            {
                // Source segment wraps, but no wrap in destination.
                Array.Copy( this.data, this.windowSize - firstHalf, output, 0, length );
            }
            else
            {
                // Wrap in both source and destination.
                Array.Copy( this.data, this.windowSize - firstHalf, output, 0, firstHalf );
                Array.Copy( this.data, 0, output, firstHalf, length - firstHalf);
            }
            return output;
        }

        private byte[] data;
        private int position;            // Offset to next byte.

        /// <summary>
        /// InflateBlock checks match distances against this capacity.
        /// </summary>
        internal int windowSize;            // Max capacity of the buffer.
        /// <summary>
        /// Counts every byte ever written, including those overwritten, so a distance can be
        /// checked against the real output length.
        /// </summary>
        internal long totalWritten;           // Total bytes stored.
    }
}

/// <summary>
/// Pairs a code length with a code value; ReadDynamicTables sets only Length and then passes the
/// entries to DeflateTables.AssignCodes.
/// </summary>
internal struct CodeLengthEntry
{
    public int Code;
    public int Length;
}
