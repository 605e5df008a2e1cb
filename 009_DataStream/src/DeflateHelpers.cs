/*
 * Decompresses an LZ77 and Huffman coded bit stream made of blocks, each header carrying a
 * last-block bit and a 4-bit type that selects stored, fixed-table or dynamic-table data. Inflate
 * pulls 4096-byte chunks from an Inflater until a read yields nothing. The Inflater decodes
 * through a BitReader and copies every output byte into a 32769-byte OutputWindow, so that
 * back-references can reach output from earlier calls. Decoder state survives across Read calls:
 * blockType -1 means a header must be parsed next, and a match cut short by a full caller buffer
 * waits in matchLength and matchDistance.
 */
using System;
using System.IO;

internal sealed class DeflateHelpers
{
    public static void Inflate(Stream input, Stream output)
    {
        byte[] buffer = new byte[4096];
        Inflater inflater = new Inflater(input);
        int read;
        while ((read = inflater.Read(buffer, 0, buffer.Length)) > 0)
        {
            output.Write(buffer, 0, read);
        }
    }

    public sealed class Inflater
    {
        private const int StoredBlock = 7;
        private const int FixedBlock = 9;
        private const int DynamicBlock = 13;
        private const int EndOfBlockSymbol = 256;

        private BitReader reader;
        private HuffmanTables tables;
        private bool lastBlock;
        private int storedRemaining;
        private long blockStart;
        private long lastPosition;
        private bool finished;
        /// <summary>
        /// matchLength is what remains of a match that the caller's buffer could not hold;
        /// CopyMatch resumes it at the start of the next Huffman read.
        /// </summary>
        private int matchLength;
        /// <summary>
        /// Set once end-of-block is decoded. Stored blocks set it in the header, so the Huffman
        /// path is never entered for them.
        /// </summary>
        private bool endOfBlock;
        /// <summary>
        /// Every byte handed to the caller is also written here, keeping the history that matches
        /// copy from.
        /// </summary>
        private OutputWindow window = new OutputWindow(32769);
        private int blockType = -1;
        private int matchDistance = -1;

        public Inflater(Stream input)
        {
            reader = new BitReader(input);
        }

        /// <summary>
        /// Fills up to count bytes across block boundaries: when ReadBlockData returns 0, blockType
        /// goes back to -1 and the next header is parsed. It returns fewer than count only after
        /// the block flagged as last has been consumed.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0 || finished)
                return 0;

            int total = 0;
            while (total < count)
            {
                while (blockType < 0 && !finished)
                    finished = !ReadBlockHeader();
                if (finished)
                    break;

                int read = ReadBlockData(buffer, offset + total, count - total);
                if (read > 0)
                    total += read;
                else
                    blockType = -1;
            }
            return total;
        }

        /// <summary>
        /// Returns false without reading anything once a header flagged as last has been seen.
        /// Otherwise it reads 1 last-block bit and 4 type bits and sets up the per-type state.
        /// </summary>
        private bool ReadBlockHeader()
        {
            if (lastBlock)
                return false;

            blockStart = reader.position;
            lastBlock = reader.ReadBits(1) > 0;
            blockType = reader.ReadBits(4);

            if (blockType == StoredBlock)
            {
                // Stored data starts on a byte boundary. The 16-bit length read after aligning
                // uses two whole bytes and leaves the bit buffer empty, so ReadBytes can then read
                // the stream directly.
                reader.AlignToByte();
                storedRemaining = reader.ReadBits(16) ^ 51835;
                tables = null;
                endOfBlock = true;
            }
            else if (blockType == FixedBlock)
            {
                storedRemaining = 0;
                tables = f.gz;
                endOfBlock = false;
            }
            else if (blockType == DynamicBlock)
            {
                HuffmanCode[] literalCodes;
                HuffmanCode[] distanceCodes;
                // Dynamic blocks read their code lengths from the stream. The value f.hj returns
                // for the two code arrays becomes tables.
                ReadDynamicTrees(reader, out literalCodes, out distanceCodes);
                storedRemaining = 0;
                tables = f.hj(literalCodes, distanceCodes);
                endOfBlock = false;
            }

            lastPosition = reader.position;
            return true;
        }

        /// <summary>
        /// Returns the number of bytes placed in buffer. A result of 0 tells Read that the block is
        /// exhausted.
        /// </summary>
        private int ReadBlockData(byte[] buffer, int offset, int count)
        {
            int start = offset;

            if (blockType == StoredBlock)
            {
                if (storedRemaining > 0)
                {
                    int length = Math.Min(count, storedRemaining);
                    long before = reader.position;
                    reader.ReadBytes(buffer, offset, length);
                    // The length is recomputed from how far the bit position moved, because
                    // Stream.Read may deliver fewer bytes than asked. storedRemaining drops only
                    // by what arrived.
                    length = (int)((reader.position - before) >> 3);
                    window.Write(buffer, offset, length);
                    storedRemaining -= length;
                    count -= length;
                    offset += length;
                }
            }
            else if (!endOfBlock)
            {
                if (matchLength > 0)
                    CopyMatch(buffer, ref offset, ref count);

                while (count > 0)
                {
                    int symbol = DecodeSymbol(reader, tables.LiteralTree);
                    endOfBlock = symbol == EndOfBlockSymbol;
                    if (endOfBlock)
                        break;

                    if (symbol < 256)
                    {
                        buffer[offset++] = (byte)symbol;
                        window.WriteByte((byte)symbol);
                        count -= 1;
                    }
                    else if (symbol <= 285)
                    {
                        int length = DecodeLength(reader, symbol);
                        int distance = DecodeDistance(reader, tables.DistanceTree);
                        matchDistance = distance;
                        matchLength = length;
                        // The match goes into fields first, so a copy cut short by count can
                        // finish on the next call.
                        CopyMatch(buffer, ref offset, ref count);
                    }
                }
            }

            lastPosition = reader.position;
            return offset - start;
        }

        /// <summary>
        /// Copies min(matchLength, count) bytes from matchDistance back. When the distance is
        /// shorter than the length, the source overlaps the output, so the distance-sized chunk is
        /// repeated: distance 3 with length 8 copies 3, then 3, then 2 bytes. Each piece is also
        /// written to the window.
        /// </summary>
        private void CopyMatch(byte[] buffer, ref int offset, ref int count)
        {
            int length = Math.Min(matchLength, count);
            byte[] chunk = window.GetRecentBytes(matchDistance, Math.Min(length, matchDistance));
            count -= length;
            matchLength -= length;

            while (length > chunk.Length)
            {
                Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                offset += chunk.Length;
                length -= chunk.Length;
                window.Write(chunk, 0, chunk.Length);
            }

            Array.Copy(chunk, 0, buffer, offset, length);
            offset += length;
            window.Write(chunk, 0, length);
        }

        /// <summary>
        /// Decodes and discards up to count bytes in steps of at most 1024. Returns false if the
        /// data ended first.
        /// </summary>
        public bool Skip(int count)
        {
            byte[] buffer = new byte[1024];
            int read;
            while (count > 0 && (read = Read(buffer, 0, Math.Min(1024, count))) > 0)
            {
                count -= read;
            }
            return count <= 0;
        }

        public void Discard()
        {
            byte[] buffer = new byte[1024];
            while (Read(buffer, 0, 1024) > 0)
            {
            }
        }

        /// <summary>
        /// Takes one bit per level, 1 going Right and 0 going Left, until it reaches a leaf, whose
        /// Symbol is returned.
        /// </summary>
        private static int DecodeSymbol(BitReader reader, HuffmanNode node)
        {
            while (node != null && !node.IsLeaf)
            {
                node = reader.ReadBits(1) > 0 ? node.Right : node.Left;
            }
            return node.Symbol;
        }

        /// <summary>
        /// The result is the first out value of f.hm, plus, when the second out value is positive,
        /// that many further bits read as a number.
        /// </summary>
        private static int DecodeLength(BitReader reader, int symbol)
        {
            int length;
            int extraBits;
            f.hm(symbol, out length, out extraBits);
            if (extraBits > 0)
                return length + reader.ReadBits(extraBits);
            return length;
        }

        /// <summary>
        /// The result is f.hd[code], plus f.he[code] further bits when that count is positive.
        /// </summary>
        private static int DecodeDistance(BitReader reader, HuffmanNode tree)
        {
            int code = DecodeSymbol(reader, tree);
            int distance = f.hd[code];
            int extraBits = f.he[code];
            if (extraBits > 0)
                return distance + reader.ReadBits(extraBits);
            return distance;
        }

        /// <summary>
        /// Header counts are 5 bits plus 257 literal/length codes, 5 bits plus 1 distance codes,
        /// and 4 bits plus 4 code-length lengths. The code-length lengths are 3 bits each, placed
        /// at the indices f.ha lists; any of the 19 slots not reached stay 0.
        /// </summary>
        private void ReadDynamicTrees(BitReader reader, out HuffmanCode[] literalCodes, out HuffmanCode[] distanceCodes)
        {
            int literalCount = reader.ReadBits(5) + 257;
            int distanceCount = reader.ReadBits(5) + 1;
            int codeLengthCount = reader.ReadBits(4) + 4;
            int[] order = f.ha;
            int[] codeLengthLengths = new int[19];

            for (int i = 0; i < codeLengthCount; i++)
                codeLengthLengths[order[i]] = reader.ReadBits(3);

            HuffmanNode codeLengthTree = f.hk(f.hh(codeLengthLengths));
            // Literal and distance lengths are decoded as one run and split afterwards, so a
            // repeat can carry over from the last literal length into the distance lengths.
            int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);

            literalCodes = new HuffmanCode[literalCount];
            // Each entry's Value field receives its code length before f.hi is applied to the
            // array.
            for (int i = 0; i < literalCount; i++)
                literalCodes[i].Value = lengths[i];
            f.hi(literalCodes);

            distanceCodes = new HuffmanCode[distanceCount];
            for (int i = 0; i < distanceCount; i++)
                distanceCodes[i].Value = lengths[i + literalCount];
            f.hi(distanceCodes);
        }

        /// <summary>
        /// Symbols 0 to 15 are lengths as they stand. 16 repeats the previous length 3 to 6 times.
        /// 17 and 18 skip 3 to 10 and 11 to 138 entries, which stay 0 because the array starts
        /// zeroed. Example: 16 with extra bits 2 writes 5 copies; index then advances by 4, and by
        /// 1 more at the end of the loop.
        /// </summary>
        private static int[] ReadCodeLengths(BitReader reader, HuffmanNode tree, int count)
        {
            int[] lengths = new int[count];
            int index = 0;

            while (index < count)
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
                        lengths[index + i] = lengths[index - 1];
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
                index++;
            }
            return lengths;
        }
    }

    /// <summary>
    /// Serves bits least-significant first from a 32-bit buffer that is refilled one byte at a
    /// time. position counts consumed bits for both ReadBits and ReadBytes.
    /// </summary>
    private sealed class BitReader
    {
        private uint bitBuffer;
        private int bitOffset;
        private int bitCount;
        private Stream stream;
        internal long position;

        internal BitReader(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Loads bytes above bitCount until enough unread bits exist, then masks count bits from
        /// bitOffset. Example: with bitOffset 5 and bitCount 8, ReadBits(4) loads one byte
        /// (bitCount becomes 16) and returns bits 5 to 8. bitOffset becomes 9, which is at least 8,
        /// so the buffer shifts right by 9, leaving 7 bits at offset 0.
        /// </summary>
        internal int ReadBits(int count)
        {
            position += count;

            int missing = count - (bitCount - bitOffset);
            while (missing > 0)
            {
                // In a checked context, casting ReadByte's end-of-stream -1 to uint throws
                // OverflowException.
                bitBuffer = bitBuffer | checked((uint)stream.ReadByte()) << bitCount;
                bitCount += 8;
                missing -= 8;
            }

            int value = (int)(bitBuffer >> bitOffset) & ((1 << count) - 1);
            bitOffset += count;
            // Clearing the buffer when every loaded bit is used means a read that ends on a byte
            // boundary leaves nothing buffered.
            if (bitCount == bitOffset)
            {
                bitCount = bitOffset = 0;
                bitBuffer = 0u;
                return value;
            }
            if (bitOffset >= 8)
            {
                bitBuffer >>= bitOffset;
                bitCount -= bitOffset;
                bitOffset = 0;
            }
            return value;
        }

        /// <summary>
        /// Drops the unread buffered bits, counting them into position, so the next read starts
        /// with a fresh byte from the stream.
        /// </summary>
        internal void AlignToByte()
        {
            if (bitCount != bitOffset)
                position += bitCount - bitOffset;
            bitCount = bitOffset = 0;
            bitBuffer = 0u;
        }

        /// <summary>
        /// Bypasses the bit buffer, so the buffer must be empty for the bytes to follow on in
        /// order. position grows by 8 for each byte actually read.
        /// </summary>
        internal void ReadBytes(byte[] buffer, int offset, int count)
        {
            int read = stream.Read(buffer, offset, count);
            position += read << 3;
        }
    }

    /// <summary>
    /// Circular history buffer. writePos is the next slot to fill and, once the buffer has wrapped,
    /// also the oldest byte.
    /// </summary>
    private sealed class OutputWindow
    {
        private byte[] buffer;
        private int writePos;
        internal int size;
        internal long totalWritten;

        internal OutputWindow(int size)
        {
            this.size = size;
            buffer = new byte[size];
        }

        internal void WriteByte(byte value)
        {
            buffer[writePos++] = value;
            if (writePos >= size)
                writePos = 0;
            totalWritten++;
        }

        internal void Write(byte[] data, int offset, int count)
        {
            totalWritten += count;

            // A write at least as large as the window keeps only its last size bytes, oldest first
            // from index 0, so slot 0 is again the oldest.
            if (count >= size)
            {
                Array.Copy(data, offset + count - size, buffer, 0, size);
                writePos = 0;
                return;
            }

            // Example: with size 10, writePos 8 and count 5, 2 bytes go to slots 8 and 9 and 3 to
            // slots 0 to 2, leaving writePos 3.
            if (writePos + count > size)
            {
                int first = size - writePos;
                int rest = writePos + count - size;
                Array.Copy(data, offset, buffer, writePos, first);
                Array.Copy(data, offset + first, buffer, 0, rest);
                writePos = rest;
                return;
            }

            Array.Copy(data, offset, buffer, writePos, count);
            writePos += count;
            if (writePos == size)
                writePos = 0;
        }

        /// <summary>
        /// Returns length bytes starting distance bytes before writePos, wrapping to the end of the
        /// array when needed. Example: with size 32769, writePos 2, distance 5 and length 4, tail
        /// is 3, so slots 32766 to 32768 are copied, then slot 0.
        /// </summary>
        internal byte[] GetRecentBytes(int distance, int length)
        {
            byte[] result = new byte[length];

            if (writePos < distance)
            {
                int tail = distance - writePos;
                if (tail >= length)
                {
                    Array.Copy(buffer, size - tail, result, 0, length);
                }
                else
                {
                    Array.Copy(buffer, size - tail, result, 0, tail);
                    Array.Copy(buffer, 0, result, tail, length - tail);
                }
                return result;
            }

            Array.Copy(buffer, writePos - distance, result, 0, length);
            return result;
        }
    }
}
