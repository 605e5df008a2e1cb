/*
 * Decompresses a block-structured stream of Huffman-coded literals and back-references into plain
 * bytes. Inflate pumps 4096-byte chunks out of an InflateStream. Its Read alternates between
 * ReadBlockHeader, which sets up a stored, fixed-table or dynamic-table block, and ReadBlockData,
 * which fills the caller's buffer. BitReader supplies bits least-significant first and, after byte
 * alignment, raw bytes; SlidingWindow keeps the most recently produced bytes so back-references
 * can copy from it. A header must be read before its block's data, and a match cut short by a full
 * buffer is kept in matchRemaining and matchDistance and resumed on the next Read.
 */
using System;
using System.IO;

internal sealed class Inflater
{
    /// <summary>
    /// Copies decoded bytes until Read returns 0; neither stream is closed here.
    /// </summary>
    public static void Inflate(Stream input, Stream output)
    {
        byte[] buffer = new byte[4096];
        InflateStream inflateStream = new InflateStream(input);
        int read;
        while ((read = inflateStream.Read(buffer, 0, buffer.Length)) > 0) {
            output.Write(buffer, 0, read);
        }
    }

    public sealed class InflateStream
    {
        /// <summary>
        /// Every byte produced, whether literal, stored or copied, is also written here so later
        /// matches can reach it.
        /// </summary>
        private SlidingWindow window = new SlidingWindow(32769);
        private BitReader bitReader;
        private HuffmanTrees trees;
        private bool lastBlock;
        /// <summary>
        /// Bytes still to deliver from the current stored block (type 8).
        /// </summary>
        private int storedRemaining;
        /// <summary>
        /// -1 means the next Read must parse a block header first; Read sets it back to -1 when a
        /// block yields no more data.
        /// </summary>
        private int blockType = -1;
        private int matchDistance = -1;
        private long blockStart;
        private long blockEnd;
        private bool finished;
        /// <summary>
        /// Match bytes not yet delivered because the caller's buffer filled; CopyMatch finishes
        /// them first on the next call.
        /// </summary>
        private int matchRemaining;
        /// <summary>
        /// True once symbol 256 has ended a coded block, so ReadBlockData returns 0 and Read moves
        /// on to the next header.
        /// </summary>
        private bool blockEnded;

        public InflateStream(Stream input)
        {
            bitReader = new BitReader(input);
        }

        /// <summary>
        /// Fills up to count bytes, crossing block boundaries as needed; it returns fewer than
        /// count only when the final block is exhausted, and 0 after that or when count is 0.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0 || finished) {
                return 0;
            }
            int total = 0;
            while (total < count) {
                while (blockType < 0 && !finished) {
                    finished = !ReadBlockHeader();
                }
                if (finished) {
                    break;
                }
                int read = ReadBlockData(buffer, offset + total, count - total);
                if (read > 0) {
                    total += read;
                } else {
                    // A block with nothing more to give, a stored block with no bytes left or a
                    // coded block past its end symbol, makes the loop read a new header.
                    blockType = -1;
                }
            }
            return total;
        }

        private bool ReadBlockHeader()
        {
            // Once the block flagged as last has been fully read, no more headers are parsed and
            // Read reports the end.
            if (lastBlock) {
                return false;
            }
            blockStart = bitReader.BitPosition;
            // One flag bit marks the final block, then four bits give the block kind tested below.
            lastBlock = bitReader.ReadBits(1) > 0;
            blockType = bitReader.ReadBits(4);
            if (blockType == 8) {
                // Stored data starts on a byte boundary, so the leftover bits of the current byte
                // are dropped before the 16-bit length.
                bitReader.AlignToByte();
                storedRemaining = bitReader.ReadBits(16) ^ 28139;
                trees = null;
                blockEnded = true;
            } else if (blockType == 13) {
                storedRemaining = 0;
                // Type 13 reuses the shared trees in DeflateTables.aao instead of reading any from
                // the stream.
                trees = DeflateTables.aao;
                blockEnded = false;
            } else if (blockType == 14) {
                CodeEntry[] literals;
                CodeEntry[] distances;
                // Type 14 carries its own code lengths, from which DeflateTables.aay builds this
                // block's trees.
                ReadDynamicTrees(bitReader, out literals, out distances);
                storedRemaining = 0;
                trees = DeflateTables.aay(literals, distances);
                blockEnded = false;
            }
            blockEnd = bitReader.BitPosition;
            return true;
        }

        /// <summary>
        /// Returns how many bytes it placed in buffer from offset on; 0 tells Read the block is
        /// done.
        /// </summary>
        private int ReadBlockData(byte[] buffer, int offset, int count)
        {
            int start = offset;
            if (blockType == 8) {
                if (storedRemaining > 0) {
                    int chunk = Math.Min(count, storedRemaining);
                    // stream.Read may return fewer bytes than asked, so the count actually read
                    // comes from how far BitPosition moved; zero bytes means the input ended
                    // inside the block.
                    long before = bitReader.BitPosition;
                    bitReader.ReadBytes(buffer, offset, chunk);
                    chunk = (int)((bitReader.BitPosition - before) >> 3);
                    if (chunk <= 0) {
                        throw new EndOfStreamException();
                    }
                    window.Write(buffer, offset, chunk);
                    storedRemaining -= chunk;
                    count -= chunk;
                    offset += chunk;
                }
            } else if (!blockEnded) {
                // Finish a match left over from the previous call before decoding new symbols.
                if (matchRemaining > 0) {
                    CopyMatch(buffer, ref offset, ref count);
                }
                while (count > 0) {
                    // A symbol below 256 is a literal byte, 256 ends the block, and 257 to 285
                    // start a length/distance match.
                    int symbol = DecodeSymbol(bitReader, trees.LiteralTree);
                    blockEnded = symbol == 256;
                    if (blockEnded) {
                        break;
                    }
                    if (symbol < 256) {
                        buffer[offset++] = (byte)symbol;
                        window.WriteByte((byte)symbol);
                        count--;
                    } else if (symbol <= 285) {
                        int length = ReadLength(bitReader, symbol);
                        int distance = ReadDistance(bitReader, trees.DistanceTree);
                        // A distance must point into data already produced and still held in the
                        // window; for example, distance 10 after only 6 bytes of output is
                        // rejected.
                        if (distance <= 0 || distance > window.Size || distance > window.TotalWritten) {
                            throw new InvalidDataException();
                        }
                        matchDistance = distance;
                        matchRemaining = length;
                        // CopyMatch delivers as much of the match as count allows and leaves the
                        // rest in matchRemaining.
                        CopyMatch(buffer, ref offset, ref count);
                    }
                }
            }
            blockEnd = bitReader.BitPosition;
            return offset - start;
        }

        /// <summary>
        /// Copies min(matchRemaining, count) bytes from matchDistance back. When the distance is
        /// shorter than the length, the source overlaps the output, so the last matchDistance bytes
        /// are repeated: distance 2 and length 5 after "ab" yield "ababa" (ab, ab, then a). Each
        /// piece also goes into the window, so a match resumed on a later call still sees the right
        /// preceding bytes.
        /// </summary>
        private void CopyMatch(byte[] buffer, ref int offset, ref int count)
        {
            int length = Math.Min(matchRemaining, count);
            byte[] chunk = window.CopyDistance(matchDistance, Math.Min(length, matchDistance));
            count -= length;
            matchRemaining -= length;
            while (length > chunk.Length) {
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
        /// Decodes and discards count bytes in steps of at most 1024; returns false if the data
        /// ended before count bytes were produced.
        /// </summary>
        public bool Skip(int count)
        {
            byte[] buffer = new byte[1024];
            int read;
            while (count > 0 && (read = Read(buffer, 0, Math.Min(1024, count))) > 0) {
                int remaining = count - read;
                count = remaining;
            }
            return count <= 0;
        }

        /// <summary>
        /// Decodes and discards all remaining output until Read returns 0.
        /// </summary>
        public void Drain()
        {
            byte[] buffer = new byte[1024];
            while (Read(buffer, 0, 1024) > 0) {
                ;
            }
        }

        /// <summary>
        /// Walks from the root one bit at a time until it reaches a leaf; a missing child means the
        /// bits match no code and throws InvalidDataException.
        /// </summary>
        private static int DecodeSymbol(BitReader reader, HuffmanNode node)
        {
            while (node != null && !node.IsLeaf) {
                node = reader.ReadBits(1) > 0 ? node.Right : node.Left;
            }
            if (node == null) {
                throw new InvalidDataException();
            }
            return node.Symbol;
        }

        /// <summary>
        /// DeflateTables.abb maps the length symbol to a base length and an extra-bit count; the
        /// extra bits, read as an unsigned number, are added to the base.
        /// </summary>
        private static int ReadLength(BitReader reader, int symbol)
        {
            int baseLength;
            int extraBits;
            DeflateTables.abb(symbol, out baseLength, out extraBits);
            return extraBits > 0 ? baseLength + reader.ReadBits(extraBits) : baseLength;
        }

        private static int ReadDistance(BitReader reader, HuffmanNode tree)
        {
            // The decoded code indexes aas for the base distance and aat for its extra-bit count;
            // a code outside either array throws.
            int code = DecodeSymbol(reader, tree);
            if (code < 0 || code >= DeflateTables.aas.Length || code >= DeflateTables.aat.Length) {
                throw new InvalidDataException();
            }
            int distance = DeflateTables.aas[code];
            int extraBits = DeflateTables.aat[code];
            if (extraBits > 0) {
                return distance + reader.ReadBits(extraBits);
            }
            return distance;
        }

        private void ReadDynamicTrees(BitReader reader, out CodeEntry[] literals, out CodeEntry[] distances)
        {
            // 5 bits plus 257 give the literal/length count, 5 bits plus 1 the distance count, and
            // 4 bits plus 4 how many 3-bit code-length-code lengths follow.
            int literalCount = reader.ReadBits(5) + 257;
            int distanceCount = reader.ReadBits(5) + 1;
            int codeLengthCount = reader.ReadBits(4) + 4;
            // Those 3-bit lengths arrive in the order DeflateTables.aap gives; slots not reached
            // stay 0, so with codeLengthCount 4 only order[0] to order[3] are set.
            int[] order = DeflateTables.aap;
            int[] codeLengthLengths = new int[19];
            for (int i = 0; i < codeLengthCount; i++) {
                codeLengthLengths[order[i]] = reader.ReadBits(3);
            }
            HuffmanNode codeLengthTree = DeflateTables.aaz(DeflateTables.aaw(codeLengthLengths));
            // Literal and distance lengths are decoded as one run of literalCount + distanceCount
            // values, so a repeat may span the boundary; they are then split, each length going
            // into an entry's Code field.
            int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);
            literals = new CodeEntry[literalCount];
            for (int i = 0; i < literalCount; i++) {
                literals[i].Code = lengths[i];
            }
            DeflateTables.aax(literals);
            distances = new CodeEntry[distanceCount];
            for (int i = 0; i < distanceCount; i++) {
                distances[i].Code = lengths[i + literalCount];
            }
            DeflateTables.aax(distances);
        }

        /// <summary>
        /// Symbols 0 to 15 are lengths, 16 repeats the previous length 3 to 6 times, 17 skips 3 to
        /// 10 and 18 skips 11 to 138 zero lengths, relying on the new array starting zeroed.
        /// </summary>
        private static int[] ReadCodeLengths(BitReader reader, HuffmanNode tree, int count)
        {
            int[] lengths = new int[count];
            int i = 0;
            while (i < count) {
                int symbol = DecodeSymbol(reader, tree);
                if (symbol < 16) {
                    lengths[i] = symbol;
                } else if (symbol == 16) {
                    int repeat = reader.ReadBits(2) + 3;
                    // Symbol 16 needs a previous length to copy, and no run may go past count.
                    if (i == 0 || i + repeat > count) {
                        throw new InvalidDataException();
                    }
                    for (int j = 0; j < repeat; j++) {
                        lengths[i + j] = lengths[i - 1];
                    }
                    // Moves one short of the run because the shared i++ below adds the last step;
                    // 16 with extra value 2 fills 5 slots and advances i by 5 in total.
                    i += repeat - 1;
                } else if (symbol == 17) {
                    int zeros = reader.ReadBits(3) + 3;
                    if (i + zeros > count) {
                        throw new InvalidDataException();
                    }
                    i += zeros - 1;
                } else if (symbol == 18) {
                    int zeros = reader.ReadBits(7) + 11;
                    if (i + zeros > count) {
                        throw new InvalidDataException();
                    }
                    i += zeros - 1;
                }
                i++;
            }
            return lengths;
        }
    }

    /// <summary>
    /// Reads bits least-significant first from a byte stream, fetching a byte only when the
    /// buffered bits run short; BitPosition counts every bit consumed or skipped.
    /// </summary>
    private sealed class BitReader
    {
        private uint bitBuffer;
        /// <summary>
        /// bitOffset is the next unread bit in bitBuffer; bitCount is how many bits bitBuffer
        /// holds, and bits below bitOffset are spent.
        /// </summary>
        private int bitOffset;
        private int bitCount;
        private Stream stream;
        internal long BitPosition;

        internal BitReader(Stream input)
        {
            stream = input;
        }

        /// <summary>
        /// Returns count bits as an unsigned number, with the first bit read lowest; with bitBuffer
        /// holding 10110100 and bitOffset 0, ReadBits(3) returns 4 and leaves bitOffset at 3. Fewer
        /// than 8 unread bits and a bitOffset below 8 remain after each call, so counts up to 16
        /// stay within the 32-bit buffer.
        /// </summary>
        internal int ReadBits(int count)
        {
            BitPosition += count;
            int missing = count - (bitCount - bitOffset);
            while (missing > 0) {
                int next = stream.ReadByte();
                if (next < 0) {
                    throw new EndOfStreamException();
                }
                bitBuffer |= (uint)next << bitCount;
                bitCount += 8;
                missing -= 8;
            }
            int result = (int)(bitBuffer >> bitOffset) & ((1 << count) - 1);
            bitOffset += count;
            // Everything buffered has been used, so the buffer is reset to empty.
            if (bitCount == bitOffset) {
                bitCount = bitOffset = 0;
                bitBuffer = 0;
                return result;
            }
            // Whole consumed bytes are shifted out so spent bits never pile up in the buffer.
            if (bitOffset >= 8) {
                bitBuffer >>= bitOffset;
                bitCount -= bitOffset;
                bitOffset = 0;
            }
            return result;
        }

        /// <summary>
        /// Drops the unread bits of the partly used byte and adds them to BitPosition. Fewer than 8
        /// bits are ever left over, so the stream then sits exactly at the next byte boundary,
        /// which ReadBytes relies on.
        /// </summary>
        internal void AlignToByte()
        {
            if (bitCount != bitOffset) {
                BitPosition += bitCount - bitOffset;
            }
            bitCount = bitOffset = 0;
            bitBuffer = 0;
        }

        /// <summary>
        /// Reads whole bytes straight from the stream, bypassing the bit buffer, so it must follow
        /// AlignToByte; a short read shows up only in BitPosition.
        /// </summary>
        internal void ReadBytes(byte[] buffer, int offset, int count)
        {
            int read = stream.Read(buffer, offset, count);
            BitPosition += read << 3;
        }
    }

    /// <summary>
    /// Circular buffer of the last Size bytes produced; position is the next write slot, and
    /// TotalWritten counts every byte ever written, including ones since overwritten.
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
            if (position >= Size) {
                position = 0;
            }
            TotalWritten++;
        }

        /// <summary>
        /// A count of Size or more keeps only the last Size bytes of data and restarts at slot 0;
        /// smaller writes wrap past the end when needed.
        /// </summary>
        internal void Write(byte[] data, int offset, int count)
        {
            TotalWritten += count;
            if (count >= Size) {
                Array.Copy(data, offset + count - Size, buffer, 0, Size);
                position = 0;
                return;
            }
            // With Size 10, position 8 and count 5, 2 bytes go to slots 8-9 and 3 to slots 0-2,
            // leaving position 3.
            if (position + count > Size) {
                int firstPart = Size - position;
                int secondPart = position + count - Size;
                Array.Copy(data, offset, buffer, position, firstPart);
                Array.Copy(data, offset + firstPart, buffer, 0, secondPart);
                position = secondPart;
            } else {
                Array.Copy(data, offset, buffer, position, count);
                position += count;
                if (position == Size) {
                    position = 0;
                }
            }
        }

        /// <summary>
        /// Returns length bytes starting distance back from position, wrapping from slot 0 to the
        /// end; length must not exceed distance, which CopyMatch ensures. With Size 10, position 3,
        /// distance 5 and length 4, tail is 2, so slots 8-9 and then 0-1 are copied.
        /// </summary>
        internal byte[] CopyDistance(int distance, int length)
        {
            byte[] result = new byte[length];
            if (position >= distance) {
                Array.Copy(buffer, position - distance, result, 0, length);
                return result;
            }
            int tail = distance - position;
            if (tail >= length) {
                Array.Copy(buffer, Size - tail, result, 0, length);
            } else {
                Array.Copy(buffer, Size - tail, result, 0, tail);
                Array.Copy(buffer, 0, result, tail, length - tail);
            }
            return result;
        }
    }
}
