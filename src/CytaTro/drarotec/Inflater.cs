/*
 * Decompresses a DEFLATE-style stream. Decompress pulls 4096-byte chunks from a Decoder until it
 * returns nothing. The Decoder reads a block header, then either stored bytes or Huffman-coded
 * literals and length/distance back-references, through a BitReader that hands out bits
 * least-significant first. Every output byte is also written to a SlidingWindow ring buffer, which
 * is where back-references copy from. Decoder state persists between Read calls, so a
 * back-reference longer than the caller's buffer resumes on the next call: this covers the current
 * block type, the pending copy and the end-of-block flag.
 */
using CytaTro;

internal sealed class Inflater
{
    /// <summary>
    /// Ends when Read returns 0, which happens once the decoder has finished the block flagged as
    /// last.
    /// </summary>
    public static void Decompress(System.IO.Stream input, System.IO.Stream output)
    {
        byte[] buffer = new byte[4096];
        Inflater.Decoder decoder = new Inflater.Decoder(input);
        while (true)
        {
            int read = decoder.Read(buffer, 0, buffer.Length);
            if (read <= 0)
            {
                break;
            }

            output.Write(buffer, 0, read);
        }
    }

    public sealed class Decoder
    {
        /// <summary>
        /// blockType -1 means no header is loaded; Read then fetches the next header before
        /// decoding data.
        /// </summary>
        private Inflater.BitReader reader;
        private HuffItems huffmanTables;
        private bool isLastBlock;
        private int storedRemaining;
        private long blockStartBits;
        private long positionBits;
        private bool finished;

        /// <summary>
        /// pendingLength and pendingDistance hold a back-reference whose bytes did not all fit into
        /// the caller's buffer.
        /// </summary>
        private int pendingLength;

        /// <summary>
        /// Stored blocks set this to true so that ReadBlockData never enters the Huffman branch for
        /// them.
        /// </summary>
        private bool endOfBlock;

        /// <summary>
        /// Ring buffer holding the most recent output bytes; back-reference distances are measured
        /// from its write position.
        /// </summary>
        private Inflater.SlidingWindow window = new Inflater.SlidingWindow(32769);

        private int blockType = -1;

        private int pendingDistance = -1;

        public Decoder(System.IO.Stream input)
        {
            reader = new Inflater.BitReader(input);
        }

        /// <summary>
        /// Returns up to count bytes and fewer only at the end of the stream. A ReadBlockData
        /// result of 0 means the current block is exhausted, so blockType is reset and the next
        /// header is read. For example, with count 10 and a block holding 4 literals then its end
        /// code, the first pass yields 4, the second yields 0, and a new header follows.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0 || finished)
            {
                return 0;
            }

            int total = 0;
            while (total < count)
            {
                while (blockType < 0 && !finished)
                {
                    finished = !ReadBlockHeader();
                }

                if (finished)
                {
                    break;
                }

                int read = ReadBlockData(buffer, offset + total, count - total);
                if (read <= 0)
                {
                    blockType = -1;
                }
                else
                {
                    total += read;
                }
            }

            return total;
        }

        private bool ReadBlockHeader()
        {
            if (isLastBlock)
            {
                return false;
            }

            blockStartBits = reader.Position;
            // One last-block bit, then a 4-bit block type: 14 is stored, 4 uses the fixed tables
            // and 8 reads dynamic tables.
            isLastBlock = reader.ReadBits(1) > 0;
            blockType = reader.ReadBits(4);

            if (blockType == 14)
            {
                reader.AlignToByte();
                // Stored data starts on a byte boundary, and its 16-bit length is XORed with a
                // fixed mask.
                storedRemaining = reader.ReadBits(16) ^ 26906;
                huffmanTables = null;
                endOfBlock = true;
            }
            else if (blockType == 4)
            {
                storedRemaining = 0;
                huffmanTables = Huffman.fixedTrees;
                endOfBlock = false;
            }
            else if (blockType == 8)
            {
                HuffItem[] literalLengths, distances;
                ReadDynamicTables(reader, out literalLengths, out distances);
                storedRemaining = 0;
                huffmanTables = Huffman.BuildTrees(literalLengths, distances);
                endOfBlock = false;
            }

            positionBits = reader.Position;
            return true;
        }

        /// <summary>
        /// Returns the number of bytes written at offset. Stored blocks copy straight from the
        /// stream and mirror the bytes into the window. Huffman blocks first finish any pending
        /// back-reference, then decode symbols until count runs out or symbol 256 ends the block.
        /// Symbols above 285 produce no output.
        /// </summary>
        private int ReadBlockData(byte[] buffer, int offset, int count)
        {
            int start = offset;
            if (blockType == 14)
            {
                if (storedRemaining > 0)
                {
                    int length = System.Math.Min(count, storedRemaining);
                    reader.ReadBytes(buffer, offset, length);
                    window.Write(buffer, offset, length);
                    storedRemaining -= length;
                    count -= length;
                    offset += length;
                }
            }
            else if (!endOfBlock)
            {
                if (pendingLength > 0)
                {
                    CopyFromWindow(buffer, ref offset, ref count);
                }

                if (count > 0)
                {
                    do
                    {
                        int symbol = DecodeSymbol(reader, huffmanTables.Lit);
                        endOfBlock = symbol == 256;
                        if (endOfBlock)
                        {
                            break;
                        }

                        if (symbol < 256)
                        {
                            buffer[offset++] = (byte)symbol;
                            window.WriteByte((byte)symbol);
                            count -= 1;
                            continue;
                        }

                        if (symbol <= 285)
                        {
                            int length = DecodeLength(reader, symbol);
                            int distance = DecodeDistance(reader, huffmanTables.Dist);
                            pendingDistance = distance;
                            pendingLength = length;
                            // If count runs out mid-copy, the rest stays in pendingLength and is
                            // resumed on the next call at the pendingLength check.
                            CopyFromWindow(buffer, ref offset, ref count);
                        }
                    } while (count > 0);
                }
            }

            positionBits = reader.Position;
            return offset - start;
        }

        /// <summary>
        /// Copies min(pendingLength, count) bytes. When the distance is shorter than the length,
        /// the fetched chunk is repeated. For distance 3 and length 8, the chunk ABC is written
        /// twice and then AB follows, giving ABCABCAB. Each piece is appended to the window as
        /// well, so a copy resumed later still sees the same pattern.
        /// </summary>
        private void CopyFromWindow(byte[] buffer, ref int offset, ref int count)
        {
            int length = System.Math.Min(pendingLength, count);
            byte[] chunk = window.GetBytes(pendingDistance, System.Math.Min(length, pendingDistance));
            count = count - length;
            pendingLength -= length;

            while (length > chunk.Length)
            {
                System.Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                offset = offset + chunk.Length;
                length -= chunk.Length;
                window.Write(chunk, 0, chunk.Length);
            }

            System.Array.Copy(chunk, 0, buffer, offset, length);
            offset = offset + length;
            window.Write(chunk, 0, length);
        }

        /// <summary>
        /// Discards up to count bytes in 1024-byte steps. Returns false if the stream ended before
        /// count bytes were skipped, and returns true at once when count is 0 or less.
        /// </summary>
        public bool Skip(int count)
        {
            byte[] buffer = new byte[1024];

            int read;
            while (count > 0 && (read = Read(buffer, 0, System.Math.Min(1024, count))) > 0)
            {
                count -= read;
            }

            return count <= 0;
        }

        /// <summary>
        /// Drains and discards all remaining output until Read reports the end.
        /// </summary>
        public void SkipToEnd()
        {
            byte[] buffer = new byte[1024];
            do
            {
            }
            while (Read(buffer, 0, 1024) > 0);
        }

        /// <summary>
        /// Walks the tree one bit at a time, where 1 selects One and 0 selects Zero, until it
        /// reaches a node carrying a value.
        /// </summary>
        private static int DecodeSymbol(Inflater.BitReader reader, HuffmanTree node)
        {
            while (node != null && !node.HasValue)
            {
                node = reader.ReadBits(1) > 0 ? node.One : node.Zero;
            }

            return node.Value;
        }

        /// <summary>
        /// The length symbol gives a base length and a count of extra bits, and the value of those
        /// bits is added to the base.
        /// </summary>
        private static int DecodeLength(Inflater.BitReader reader, int symbol)
        {
            int baseLength, extraBits;
            Huffman.GetLiteralLengthInfo(symbol, out baseLength, out extraBits);

            if (extraBits > 0)
            {
                return baseLength + reader.ReadBits(extraBits);
            }

            return baseLength;
        }

        private static int DecodeDistance(Inflater.BitReader reader, HuffmanTree tree)
        {
            int code = DecodeSymbol(reader, tree);
            // The decoded distance code indexes the base and extra-bit tables, in the same way
            // length symbols are handled.
            int baseDistance = Huffman.extraDistBase[code];
            int extraBits = Huffman.extraDistItems[code];
            if (extraBits <= 0)
            {
                return baseDistance;
            }

            return baseDistance + reader.ReadBits(extraBits);
        }

        /// <summary>
        /// The header gives 5 bits plus 257 literal/length codes, 5 bits plus 1 distance codes and
        /// 4 bits plus 4 code-length codes. Each code-length code length takes 3 bits, stored in
        /// the permuted order given by codeLengthCodeOrder, and unsent entries stay 0. A single run
        /// of lengths is then read for both tables and split: the first literalCount entries go to
        /// the literal table and the rest go to the distance table.
        /// </summary>
        private void ReadDynamicTables(Inflater.BitReader reader, out HuffItem[] literalLengths, out HuffItem[] distances)
        {
            int literalCount = reader.ReadBits(5) + 257;
            int distanceCount = reader.ReadBits(5) + 1;
            int codeLengthCount = reader.ReadBits(4) + 4;
            int[] order = Huffman.codeLengthCodeOrder;
            int[] codeLengthLengths = new int[19];
            for (int i = 0; i < codeLengthCount; i++)
            {
                codeLengthLengths[order[i]] = reader.ReadBits(3);
            }

            HuffmanTree codeLengthTree = Huffman.ConstructTreeForHuffmanTable(Huffman.BuildHuffmanTable(codeLengthLengths));
            int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);

            literalLengths = new HuffItem[literalCount];
            for (int i = 0; i < literalCount; i++)
            {
                literalLengths[i].BitLength = lengths[i];
            }

            Huffman.AssignCanonicalCodes(literalLengths);

            distances = new HuffItem[distanceCount];
            for (int i = 0; i < distanceCount; i++)
            {
                distances[i].BitLength = lengths[i + literalCount];
            }

            Huffman.AssignCanonicalCodes(distances);
        }

        /// <summary>
        /// Symbols 0-15 are lengths as they stand. 16 repeats the previous length 3-6 times, 17
        /// leaves 3-10 zeros and 18 leaves 11-138 zeros. Zeros need no writing because the array
        /// starts zeroed. The minus one offsets the loop's increment: at index 10, symbol 17 with
        /// extra bits 2 gives 5 zeros, index becomes 14, then 15 after the increment.
        /// </summary>
        private static int[] ReadCodeLengths(Inflater.BitReader reader, HuffmanTree tree, int count)
        {
            int[] lengths = new int[count];
            for (int index = 0; index < count; index++)
            {
                int symbol = DecodeSymbol(reader, tree);
                if (symbol < 16)
                {
                    lengths[index] = symbol;
                }
                else if (symbol == 16)
                {
                    int repeat = reader.ReadBits(2) + 3;
                    for (int i = 0; i < repeat; i++)
                    {
                        lengths[index + i] = lengths[index - 1];
                    }

                    index += repeat - 1;
                }
                else if (symbol == 17)
                {
                    int zeros = reader.ReadBits(3) + 3;
                    index += zeros - 1;
                }
                else if (symbol == 18)
                {
                    int zeros = reader.ReadBits(7) + 11;
                    index += zeros - 1;
                }
            }

            return lengths;
        }
    }

    /// <summary>
    /// bitBuffer holds loaded bytes, bitPosition counts the bits already consumed from it and
    /// bitCount counts the bits loaded. Position is the total number of bits consumed.
    /// </summary>
    private sealed class BitReader
    {
        private uint bitBuffer;

        private int bitPosition;

        private int bitCount;

        private System.IO.Stream stream;

        internal long Position;

        internal BitReader(System.IO.Stream input)
        {
            stream = input;
        }

        internal int ReadBits(int count)
        {
            Position += count;
            // Loads whole bytes until enough unread bits exist. At the end of the stream ReadByte
            // returns -1, and the checked cast to uint throws OverflowException.
            for (int needed = count - (bitCount - bitPosition); needed > 0; needed -= 8)
            {
                bitBuffer |= checked((uint)stream.ReadByte()) << bitCount;
                bitCount += 8;
            }

            // Masks the low count bits after skipping consumed ones. With bitBuffer 10110110,
            // bitPosition 2 and count 3, the shift gives 101101 and the mask gives 101, which is
            // 5.
            int value = (int)(bitBuffer >> bitPosition) & (1 << count) - 1;
            bitPosition += count;
            if (bitCount == bitPosition)
            {
                bitCount = bitPosition = 0;
                bitBuffer = 0u;
                return value;
            }

            // Shifts out fully consumed bits so that unread bits sit at the bottom of the 32-bit
            // buffer.
            if (bitPosition >= 8)
            {
                bitBuffer >>= bitPosition;
                bitCount -= bitPosition;
                bitPosition = 0;
            }

            return value;
        }

        /// <summary>
        /// Drops the unread bits of the partly read byte so that ReadBytes starts on a byte
        /// boundary. There are fewer than 8, because ReadBits only loads the bytes it needs.
        /// </summary>
        internal void AlignToByte()
        {
            if (bitCount != bitPosition)
            {
                Position += bitCount - bitPosition;
            }

            bitCount = bitPosition = 0;
            bitBuffer = 0u;
        }

        /// <summary>
        /// Reads straight from the stream, bypassing bitBuffer, so the buffer must be empty first;
        /// the stored-block header path ensures this. Throws EndOfStreamException if the stream
        /// ends early.
        /// </summary>
        internal void ReadBytes(byte[] buffer, int offset, int count)
        {
            int read = 0;
            while (read < count)
            {
                int chunk = stream.Read(buffer, offset + read, count - read);
                if (chunk <= 0)
                {
                    throw new System.IO.EndOfStreamException();
                }

                read += chunk;
            }

            Position += read << 3;
        }
    }

    /// <summary>
    /// position is the next write index and wraps to 0 at Size. TotalWritten counts every byte ever
    /// written.
    /// </summary>
    private sealed class SlidingWindow
    {
        private byte[] buffer;

        private int position;

        internal int Size;

        internal long TotalWritten;

        internal SlidingWindow(int size)
        {
            Size = size;
            buffer = new byte[size];
        }

        internal void WriteByte(byte value)
        {
            buffer[position++] = value;
            if (position >= Size)
            {
                position = 0;
            }

            TotalWritten++;
        }

        internal void Write(byte[] source, int offset, int count)
        {
            TotalWritten += count;
            if (count >= Size)
            {
                System.Array.Copy(source, offset, buffer, 0, Size);
                position = 0;
                return;
            }

            // Wraps across the end of the buffer. With Size 10, position 8 and count 5, two bytes
            // go to the tail, three go to the start, and position becomes 3.
            if (position + count > Size)
            {
                int first = Size - position;
                int second = position + count - Size;
                System.Array.Copy(source, offset, buffer, position, first);
                System.Array.Copy(source, offset + first, buffer, 0, second);
                position = second;
                return;
            }

            System.Array.Copy(source, offset, buffer, position, count);
            position += count;
            if (position == Size)
            {
                position = 0;
            }
        }

        /// <summary>
        /// Reads count bytes starting distance bytes behind position; callers pass count no larger
        /// than distance. With Size 10, position 2, distance 5 and count 4, back is 3, so the bytes
        /// at 7-9 are read first, then the byte at 0.
        /// </summary>
        internal byte[] GetBytes(int distance, int count)
        {
            byte[] result = new byte[count];
            if (position >= distance)
            {
                System.Array.Copy(buffer, position - distance, result, 0, count);
                return result;
            }

            int back = distance - position;
            if (back < count)
            {
                System.Array.Copy(buffer, Size - back, result, 0, back);
                System.Array.Copy(buffer, 0, result, back, count - back);
            }
            else
            {
                System.Array.Copy(buffer, Size - back, result, 0, count);
            }

            return result;
        }
    }
}
