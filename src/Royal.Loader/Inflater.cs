using System;
using System.IO;
using CytaTro;

internal sealed class Inflater
{
	public static void Inflate(Stream input, Stream output)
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
		private Inflater.BitReader reader;

		private HuffItems tables;

		private bool isFinalBlock;

		private int storedRemaining;

		private long blockStart;

		private long blockEnd;

		private Inflater.HistoryWindow history = new Inflater.HistoryWindow(32769);

		private bool finished;

		private int copyRemaining;

		private int blockType = -1;

		private int copyDistance = -1;

		private bool endOfBlock;

		public Decoder(Stream input)
		{
			this.reader = new Inflater.BitReader(input);
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0 || this.finished)
			{
				return 0;
			}
			int total = 0;
			while (total < count)
			{
				while (this.blockType < 0 && !this.finished)
				{
					this.finished = !this.ReadBlockHeader();
				}
				if (this.finished)
				{
					break;
				}
				int read = this.ReadBlockData(buffer, offset + total, count - total);
				if (read > 0)
				{
					total += read;
				}
				else
				{
					this.blockType = -1;
				}
			}
			return total;
		}

		private bool ReadBlockHeader()
		{
			if (this.isFinalBlock)
			{
				return false;
			}
			this.blockStart = this.reader.Position;
			this.isFinalBlock = this.reader.ReadBits(1) > 0;
			this.blockType = this.reader.ReadBits(4);
			HuffItem[] literalLengths;
			HuffItem[] distances;
			if (this.blockType == 2)
			{
				this.reader.AlignToByte();
				this.storedRemaining = this.reader.ReadBits(16) ^ 8806;
				this.tables = null;
				this.endOfBlock = true;
			}
			else if (this.blockType == 11)
			{
				literalLengths = Huffman.fixedLit;
				distances = Huffman.fixedDist;
				this.storedRemaining = 0;
				this.tables = Huffman.fixedTrees;
				this.endOfBlock = false;
			}
			else if (this.blockType == 6)
			{
				this.ReadDynamicLengths(this.reader, out literalLengths, out distances);
				this.storedRemaining = 0;
				this.tables = Huffman.BuildTrees(literalLengths, distances);
				this.endOfBlock = false;
			}
			this.blockEnd = this.reader.Position;
			return true;
		}

		private int ReadBlockData(byte[] buffer, int offset, int count)
		{
			int start = offset;
			if (this.blockType == 2)
			{
				if (this.storedRemaining > 0)
				{
					int length = Math.Min(count, this.storedRemaining);
					this.reader.ReadBytes(buffer, offset, length);
					this.history.Write(buffer, offset, length);
					this.storedRemaining -= length;
					count -= length;
					offset += length;
				}
			}
			else if (!this.endOfBlock)
			{
				if (this.copyRemaining > 0)
				{
					this.CopyFromHistory(buffer, ref offset, ref count);
				}
				if (count > 0)
				{
					do
					{
						int symbol = Decoder.DecodeSymbol(this.reader, this.tables.Lit);
						this.endOfBlock = symbol == 256;
						if (this.endOfBlock)
						{
							break;
						}
						if (symbol < 256)
						{
							buffer[offset++] = (byte)symbol;
							this.history.WriteByte((byte)symbol);
							count--;
							continue;
						}
						if (symbol <= 285)
						{
							int length = Decoder.ReadLength(this.reader, symbol);
							int distance = Decoder.ReadDistance(this.reader, this.tables.Dist);
							this.copyDistance = distance;
							this.copyRemaining = length;
							this.CopyFromHistory(buffer, ref offset, ref count);
						}
					}
					while (count > 0);
				}
			}
			this.blockEnd = this.reader.Position;
			return offset - start;
		}

		private void CopyFromHistory(byte[] buffer, ref int offset, ref int count)
		{
			int length = Math.Min(this.copyRemaining, count);
			byte[] pattern = this.history.Read(this.copyDistance, Math.Min(length, this.copyDistance));
			count -= length;
			this.copyRemaining -= length;
			while (length > pattern.Length)
			{
				Array.Copy(pattern, 0, buffer, offset, pattern.Length);
				offset += pattern.Length;
				length -= pattern.Length;
				this.history.Write(pattern, 0, pattern.Length);
			}
			Array.Copy(pattern, 0, buffer, offset, length);
			offset += length;
			this.history.Write(pattern, 0, length);
		}

		public bool Skip(int count)
		{
			byte[] buffer = new byte[1024];
			int read;
			while (count > 0 && (read = this.Read(buffer, 0, Math.Min(1024, count))) > 0)
			{
				count -= read;
			}
			return count <= 0;
		}

		public void Drain()
		{
			byte[] buffer = new byte[1024];
			do
			{
			}
			while (this.Read(buffer, 0, 1024) > 0);
		}

		private static int DecodeSymbol(Inflater.BitReader reader, HuffmanTree node)
		{
			while (node != null && !node.HasValue)
			{
				node = ((reader.ReadBits(1) > 0) ? node.One : node.Zero);
			}
			return node.Value;
		}

		private static int ReadLength(Inflater.BitReader reader, int symbol)
		{
			int result;
			int extraBits;
			Huffman.GetLiteralLengthInfo(symbol, out result, out extraBits);
			if (extraBits > 0)
			{
				return result + reader.ReadBits(extraBits);
			}
			return result;
		}

		private static int ReadDistance(Inflater.BitReader reader, HuffmanTree tree)
		{
			int code = Decoder.DecodeSymbol(reader, tree);
			int distance = Huffman.extraDistBase[code];
			int extraBits = Huffman.extraDistItems[code];
			if (extraBits <= 0)
			{
				return distance;
			}
			int extra = reader.ReadBits(extraBits);
			return distance + extra;
		}

		private void ReadDynamicLengths(Inflater.BitReader reader, out HuffItem[] literalLengths, out HuffItem[] distances)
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
			int[] lengths = Decoder.ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);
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

		private static int[] ReadCodeLengths(Inflater.BitReader reader, HuffmanTree tree, int count)
		{
			int[] result = new int[count];
			int i = 0;
			while (i < count)
			{
				int symbol = Decoder.DecodeSymbol(reader, tree);
				if (symbol < 16)
				{
					result[i] = symbol;
				}
				else if (symbol == 16)
				{
					int repeat = reader.ReadBits(2) + 3;
					for (int j = 0; j < repeat; j++)
					{
						result[i + j] = result[i - 1];
					}
					i += repeat - 1;
				}
				else if (symbol == 17)
				{
					int zeros = reader.ReadBits(3) + 3;
					i += zeros - 1;
				}
				else if (symbol == 18)
				{
					int zeros = reader.ReadBits(7) + 11;
					i += zeros - 1;
				}
				i++;
			}
			return result;
		}
	}

	private sealed class BitReader
	{
		internal long Position;

		private uint bitBuffer;

		private int bitOffset;

		private int bitCount;

		private Stream stream;

		internal BitReader(Stream input)
		{
			this.stream = input;
		}

		internal int ReadBits(int count)
		{
			this.Position += count;
			for (int missing = count - (this.bitCount - this.bitOffset); missing > 0; missing -= 8)
			{
				this.bitBuffer |= checked((uint)this.stream.ReadByte()) << this.bitCount;
				this.bitCount += 8;
			}
			int result = (int)(this.bitBuffer >> this.bitOffset) & ((1 << count) - 1);
			this.bitOffset += count;
			if (this.bitCount == this.bitOffset)
			{
				this.bitOffset = 0;
				this.bitCount = 0;
				this.bitBuffer = 0u;
				return result;
			}
			if (this.bitOffset >= 8)
			{
				this.bitBuffer >>= this.bitOffset;
				this.bitCount -= this.bitOffset;
				this.bitOffset = 0;
			}
			return result;
		}

		internal void AlignToByte()
		{
			if (this.bitOffset != this.bitCount)
			{
				this.Position += this.bitCount - this.bitOffset;
			}
			this.bitOffset = 0;
			this.bitCount = 0;
			this.bitBuffer = 0u;
		}

		internal void ReadBytes(byte[] buffer, int offset, int count)
		{
			int read = 0;
			while (read < count)
			{
				int chunk = this.stream.Read(buffer, offset + read, count - read);
				if (chunk <= 0)
				{
					throw new EndOfStreamException();
				}
				read += chunk;
			}
			this.Position += read << 3;
		}
	}

	private sealed class HistoryWindow
	{
		internal int Size;

		internal long Total;

		private byte[] buffer;

		private int position;

		internal HistoryWindow(int size)
		{
			this.Size = size;
			this.buffer = new byte[size];
		}

		internal void WriteByte(byte value)
		{
			this.buffer[this.position++] = value;
			if (this.position >= this.Size)
			{
				this.position = 0;
			}
			this.Total += 1L;
		}

		internal void Write(byte[] source, int offset, int count)
		{
			this.Total += count;
			if (count >= this.Size)
			{
				Array.Copy(source, offset + count - this.Size, this.buffer, 0, this.Size);
				this.position = 0;
				return;
			}
			if (this.position + count > this.Size)
			{
				int first = this.Size - this.position;
				int second = this.position + count - this.Size;
				Array.Copy(source, offset, this.buffer, this.position, first);
				Array.Copy(source, offset + first, this.buffer, 0, second);
				this.position = second;
				return;
			}
			Array.Copy(source, offset, this.buffer, this.position, count);
			this.position += count;
			if (this.position == this.Size)
			{
				this.position = 0;
			}
		}

		internal byte[] Read(int distance, int length)
		{
			byte[] result = new byte[length];
			if (this.position >= distance)
			{
				Array.Copy(this.buffer, this.position - distance, result, 0, length);
				return result;
			}
			int wrapped = distance - this.position;
			if (wrapped >= length)
			{
				Array.Copy(this.buffer, this.Size - wrapped, result, 0, length);
			}
			else
			{
				Array.Copy(this.buffer, this.Size - wrapped, result, 0, wrapped);
				Array.Copy(this.buffer, 0, result, wrapped, length - wrapped);
			}
			return result;
		}
	}
}
