/*
 * Builds and queries DEFLATE-style Huffman data. The static constructor fills the fixed
 * literal/length and distance codes and the length and distance base and extra-bit tables, then
 * turns the fixed codes into decoding trees. Code lengths flow from frequencies through
 * CodeLengthBuilder (sort, then package-merge up to a maximum bit length), into
 * AssignCanonicalCodes for canonical codes, and into ConstructTreeForHuffmanTable for a bit-by-bit
 * decoding tree. Cost helpers multiply frequencies by bit lengths. GetHlitHdistLengths run-length
 * encodes a code-length sequence with symbols 16, 17 and 18.
 */
using System;
using System.Linq;

namespace CytaTro
{
    internal sealed class Huffman
    {
        internal static HuffItem[] fixedLit;
        internal static HuffItem[] fixedDist;
        internal static HuffItems fixedTrees;
        /// <summary>
        /// Order in which the 19 code-length-alphabet lengths are stored in a dynamic block header.
        /// </summary>
        internal static readonly int[] codeLengthCodeOrder;
        /// <summary>
        /// Base match length of length symbols 257-285, indexed by symbol - 257; ascending, so
        /// binary search can map a length back to its symbol.
        /// </summary>
        internal static readonly int[] extraLengthBase;
        /// <summary>
        /// Extra-bit count after each length symbol, indexed like extraLengthBase.
        /// </summary>
        internal static readonly int[] extraLengthItems;
        /// <summary>
        /// Base distance of distance symbols 0-29, ascending for the same binary search.
        /// </summary>
        internal static readonly int[] extraDistBase;
        internal static readonly int[] extraDistItems;

        static Huffman()
        {
            fixedLit = new HuffItem[288];
            fixedDist = new HuffItem[32];

            // Create code length code order
            codeLengthCodeOrder = new int[] { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

            // Create extra length items
            extraLengthItems = new int[29];
            int count = 0;
            // Indices 0-7 and 28 keep 0 extra bits; from 8 the count rises by one every four
            // entries, so 8-11 get 1 and 24-27 get 5.
            for (int i = 8; i < 28; ++i)
            {
                if ((i % 4) == 0)
                    ++count;

                extraLengthItems[i] = count;
            }

            // Create extra length base values per item
            extraLengthBase = new int[]
            {
                3,  4,  5,  6,  7,  8,  9,  10, 11, 13,
                15, 17, 19, 23, 27, 31, 35, 43, 51, 59,
                67, 83, 99, 115, 131, 163, 195, 227, 258
            };

            // Create extra distance items
            extraDistItems = new int[30];
            count = 0;
            // Indices 0-3 keep 0; from 4 the count rises every two entries, so 4-5 get 1 and 28-29
            // get 13.
            for (int i = 4; i < extraDistItems.Length; ++i)
            {
                if ((i % 2) == 0)
                    ++count;

                extraDistItems[i] = count;
            }

            // Create extra distance base values per item
            extraDistBase = new int[]
            {
                1,     2,     3,     4,     5,     7,     9,     13,    17,    25,
                33,    49,    65,    97,    129,   193,   257,   385,   513,   769,
                1025,  1537,  2049,  3073,  4097,  6145,  8193,  12289, 16385, 24577
            };

            // Create fixed Huffman codes
            for (int i = 0; i <= 143; ++i)
            {
                // Fixed literal codes: 0-143 take 8-bit codes from 48, 144-255 take 9-bit codes
                // from 400, 256-279 take 7-bit codes from 0 and 280-287 take 8-bit codes from 192.
                fixedLit[i].Code = 48 + i;
                fixedLit[i].BitLength = 8;
            }

            for (int i = 144; i <= 255; ++i)
            {
                fixedLit[i].Code = 400 + i - 144;
                fixedLit[i].BitLength = 9;
            }

            for (int i = 256; i <= 279; ++i)
            {
                fixedLit[i].Code = i - 256;
                fixedLit[i].BitLength = 7;
            }

            for (int i = 280; i <= 287; ++i)
            {
                fixedLit[i].Code = 192 + i - 280;
                fixedLit[i].BitLength = 8;
            }

            // Each fixed distance code equals its symbol, in 5 bits.
            for (int i = 0; i <= 31; ++i)
            {
                fixedDist[i].Code = i;
                fixedDist[i].BitLength = 5;
            }

            // Create fixed Huffman trees
            fixedTrees = BuildTrees(fixedLit, fixedDist);
        }

        /// <summary>
        /// Dot product of the arrays, e.g. frequencies times bit lengths gives a bit count; dst
        /// must be at least as long as src.
        /// </summary>
        internal static int ComputeSum(int[] src, int[] dst)
        {
            int sum = 0;

            for (int i = 0; i < src.Length; ++i)
                sum += src[i] * dst[i];

            return sum;
        }

        /// <summary>
        /// Bit cost under the fixed codes, counting only Huffman codes and no extra bits; the
        /// arrays may be shorter than 288 and 32 but not longer.
        /// </summary>
        internal static int ComputeFixedSum(int[] litFrequencies, int[] distFrequencies)
        {
            int sum = 0;

            for (int i = 0; i < litFrequencies.Length; ++i)
                sum += litFrequencies[i] * fixedLit[i].BitLength;

            for (int i = 0; i < distFrequencies.Length; ++i)
                sum += distFrequencies[i] * fixedDist[i].BitLength;

            return sum;
        }

        /// <summary>
        /// Each input value is used as a bit length, not a count; zero means the symbol gets no
        /// code.
        /// </summary>
        internal static HuffItem[] BuildHuffmanTable(int[] frequencies)
        {
            HuffItem[] items = new HuffItem[frequencies.Length];
            for (int i = 0; i < frequencies.Length; ++i)
                items[i].BitLength = frequencies[i];

            AssignCanonicalCodes(items);

            return items;
        }

        /// <summary>
        /// Codes of one length are consecutive in symbol order and start after all shorter codes,
        /// shifted one bit longer. Example lengths {2,1,3,3}: first codes are 0 for length 1, 2 for
        /// length 2 and 6 for length 3, so the symbols get 2, 0, 6 and 7.
        /// </summary>
        internal static void AssignCanonicalCodes(HuffItem[] items)
        {
            int max = items[0].BitLength;

            for (int i = 1; i < items.Length; ++i)
            {
                if (max < items[i].BitLength)
                    max = items[i].BitLength;
            }

            // Get the number of codes per Huffman code bit length (with canonical compression)
            int[] bitLengthCounts = new int[max + 1];
            for (int i = 0; i < items.Length; ++i)
                ++bitLengthCounts[items[i].BitLength];

            // Compute first values to know where canonical huffman codes start
            int code = 0;
            int[] firstValues = new int[max + 1];
            // Unused (zero-length) entries must take no code space, so their count is cleared
            // before the first codes are computed.
            bitLengthCounts[0] = 0;
            for (int bits = 1; bits <= max; ++bits)
            {
                code = (code + bitLengthCounts[bits - 1]) << 1;
                firstValues[bits] = code;
            }

            // Assign canonical Huffman codes to data
            for (int i = 0; i < items.Length; ++i)
            {
                int length = items[i].BitLength;
                // Zero-length symbols keep Code unchanged.
                if (length != 0)
                {
                    items[i].Code = firstValues[length];
                    ++firstValues[length];
                }
            }
        }

        internal static HuffItems BuildTrees(HuffItem[] litItems, HuffItem[] distItems)
        {
            HuffItems trees = new HuffItems();
            trees.Lit = ConstructTreeForHuffmanTable(litItems);
            trees.Dist = ConstructTreeForHuffmanTable(distItems);
            return trees;
        }

        /// <summary>
        /// Keeps only symbols with a nonzero length, pairing each with its index because compaction
        /// loses the array position.
        /// </summary>
        internal static HuffmanTree ConstructTreeForHuffmanTable(HuffItem[] items)
        {
            HuffItemPair[] pairs = new HuffItemPair[items.Length];
            int pairsLength = 0;

            for (int i = 0; i < items.Length; ++i)
            {
                if (items[i].BitLength > 0)
                {
                    HuffItemPair pair = new HuffItemPair();
                    pair.Item = items[i];
                    pair.Value = (ushort)i;

                    pairs[pairsLength++] = pair;
                }
            }

            // Recursively construct Huffman tree
            return ConstructTreeForHuffmanTable(pairs, pairsLength, 0, 0);
        }

        /// <summary>
        /// Each call is the node reached by the path code of depth bits, and every pair passed in
        /// shares that prefix. A pair whose whole code equals the path becomes this node's leaf;
        /// the rest are split by their next bit, most significant first, and recursed on.
        /// </summary>
        private static HuffmanTree ConstructTreeForHuffmanTable(HuffItemPair[] pairs, int pairsLength, int code, int depth)
        {
            var zeroTree = new HuffItemPair[pairsLength];
            var oneTree = new HuffItemPair[pairsLength];
            HuffmanTree tree = new HuffmanTree();
            tree.HasValue = false;
            int oneLength = 0, zeroLength = 0;

            // Construct the huffman tree
            for (int i = 0; i < pairsLength; ++i)
            {
                HuffItemPair pair = pairs[i];

                if (pair.Item.BitLength == depth && pair.Item.Code == code)
                {
                    tree.HasValue = true;
                    tree.Value = pair.Value;
                    continue;
                }

                // Parsed as (Code >> (BitLength - depth - 1)) & 1, the bit right after the current
                // prefix.
                if ((pair.Item.Code >> pair.Item.BitLength - depth - 1 & 1) != 0)
                    oneTree[oneLength++] = pair;
                else
                    zeroTree[zeroLength++] = pair;
            }

            // Recursively construct other branches of the tree if they exist
            if (!tree.HasValue)
            {
                // A node holding a value gets no children; in a prefix-free code no other pair can
                // continue its path.
                if (zeroLength > 0)
                {
                    tree.Zero = ConstructTreeForHuffmanTable(zeroTree, zeroLength, code << 1, depth + 1);
                }

                if (oneLength > 0)
                {
                    tree.One = ConstructTreeForHuffmanTable(oneTree, oneLength, (code << 1) | 1, depth + 1);
                }
            }

            return tree;
        }

        /// <summary>
        /// symbol must be 257-285.
        /// </summary>
        internal static void GetLiteralLengthInfo(int symbol, out int baseLength, out int extraLength)
        {
            baseLength = extraLengthBase[symbol - 257];
            extraLength = extraLengthItems[symbol - 257];
        }

        internal static void GetLiteralLengthSymbol(int length, out int symbol, out int extraValue, out int extraLength)
        {
            // An exact hit is the index; otherwise ~result is the first larger base, so one less
            // is the largest base not above length. Example 12: ~9 - 1 = 8, symbol 265, extra
            // value 1 in 1 bit; 258 hits index 28, symbol 285 with no extra bits.
            int result = Array.BinarySearch(extraLengthBase, length);
            if (result < 0)
                result = ~result - 1;

            symbol = result + 257;
            extraValue = length - extraLengthBase[result];
            extraLength = extraLengthItems[result];
        }

        internal static void GetDistanceSymbol(int distance, out int symbol, out int extraValue, out int extraDistance)
        {
            // Same search over distance bases: distance 6 lies between bases 5 and 7, giving
            // symbol 5 and extra value 1 in 1 bit.
            int result = Array.BinarySearch(extraDistBase, distance);
            if (result < 0)
                result = ~result - 1;

            symbol = result;
            extraValue = distance - extraDistBase[result];
            extraDistance = extraDistItems[result];
        }

        /// <summary>
        /// Zero-frequency symbols get length 0.
        /// </summary>
        internal static int[] GetCodeLengths(int[] frequencies, int maxBitLength)
        {
            return CodeLengthBuilder.Compute(frequencies, maxBitLength);
        }

        internal static int[] GetCodeLengths(int[] frequencies)
        {
            return CodeLengthBuilder.Compute(frequencies, 15);
        }

        /// <summary>
        /// Extra bits after a repeat symbol: 2 for 16, 3 for 17, 7 for 18, none for plain lengths.
        /// </summary>
        internal static int GetHclenValue(int symbol)
        {
            switch (symbol)
            {
                case 16: return 2;
                case 17: return 3;
                case 18: return 7;
                default: return 0;
            }
        }

        /// <summary>
        /// Encodes end entries starting at src[start] (end is a count, not an index); each 16, 17
        /// or 18 is followed by its extra value in the same list.
        /// </summary>
        internal static int[] GetHlitHdistLengths(int[] src, int start, int end)
        {
            int runner;

            RunLengthPairs runLengths = new RunLengthPairs();
            int pos = 0;
            while (pos < end)
            {
                if (src[start + pos] != 0)
                {
                    int value = src[start + pos++];
                    runLengths.Add(value);

                    // [x][x][x][x] repeated lengths
                    runner = 0;
                    // Looks ahead up to 6 copies of the length just written, since 16 repeats it
                    // 3-6 times; shorter runs are written singly by later passes. Example
                    // 8,8,8,8,8 gives 8, 16, 1.
                    while (pos + runner < end && runner < 6 && src[start + pos + runner] == value)
                        ++runner;

                    if (runner >= 3)
                    {
                        runLengths.Add(16);
                        runLengths.Add(runner - 3);
                        pos += runner;
                    }
                    continue;
                }

                // [0][0][0][0][0] lengths
                runner = 0;
                // runner counts zeros from pos, stopping at the range end or at 138, the most one
                // 18 covers.
                do
                {
                    ++runner;
                    if (pos + runner >= end)
                        break;
                } while (runner < 138 && src[start + pos + runner] == 0);

                // 1-2 zeros are written plainly, 3-10 as 17 plus runner - 3, 11-138 as 18 plus
                // runner - 11; e.g. four zeros give 17, 1.
                if (runner < 3)
                {
                    if (runner >= 1)
                        runLengths.Add(0);

                    if (runner >= 2)
                        runLengths.Add(0);
                }
                else if (runner < 11)
                {
                    runLengths.Add(17);
                    runLengths.Add(runner - 3);
                }
                else
                {
                    runLengths.Add(18);
                    runLengths.Add(runner - 11);
                }

                pos += runner;
            }

            return runLengths.ToArray();
        }

        private sealed class CodeLengthBuilder
        {
            /// <summary>
            /// Sorts frequencies ascending while carrying original indices, drops zeros, computes
            /// lengths in sorted order and scatters them back by index; one used symbol gets length
            /// 1, none leaves all zeros.
            /// </summary>
            internal static int[] Compute(int[] frequencies, int maxBitLength)
            {
                int[] indices = new int[frequencies.Length];
                int[] sorted = new int[frequencies.Length];

                for (int i = 0; i < indices.Length; ++i)
                    indices[i] = i;

                Array.Copy(frequencies, sorted, frequencies.Length);
                Array.Sort(sorted, indices);

                // Skip unused symbols
                int first = 0;
                while (first < sorted.Length && sorted[first] == 0)
                    ++first;

                int[] used = new int[sorted.Length - first];
                Array.Copy(sorted, first, used, 0, used.Length);

                int[] lengths;
                if (used.Length == 0)
                    lengths = new int[0];
                else if (used.Length == 1)
                    lengths = new int[] { 1 };
                else
                    lengths = PackageMerge(used, maxBitLength);

                int[] result = new int[frequencies.Length];
                for (int i = 0; i < lengths.Length; ++i)
                    result[indices[i + first]] = lengths[i];

                return result;
            }

            /// <summary>
            /// Package-merge on ascending frequencies: each level merges pairwise sums of the level
            /// below with the original frequencies, and a symbol's length is how many selected
            /// levels contain it.
            /// </summary>
            private static int[] PackageMerge(int[] frequencies, int maxBitLength)
            {
                int count = frequencies.Length;
                int[][] levels = new int[maxBitLength][];
                levels[0] = frequencies;

                // An odd last item has no partner and is left out of packaging.
                int[] packages = new int[frequencies.Length / 2];
                for (int i = 0; i < packages.Length; ++i)
                    packages[i] = frequencies[i * 2] + frequencies[i * 2 + 1];

                for (int level = 1; level < maxBitLength; ++level)
                {
                    int[] merged = Merge(packages, frequencies);
                    levels[level] = merged;

                    packages = new int[merged.Length / 2];
                    for (int i = 0; i < packages.Length; ++i)
                        packages[i] = merged[i * 2] + merged[i * 2 + 1];
                }

                int[] lengths = new int[count];
                // The top level takes 2(n-1) items, and each package taken there demands two items
                // from the level below.
                int taken = count - 1;

                // Example [1,2,3]: the top level [1,2,3,3,6] takes three symbols and one package,
                // the level below takes 1 and 2, so lengths are 2,2,1.
                for (int level = maxBitLength - 1; level >= 0; --level)
                {
                    int[] items = levels[level];
                    int packageCount = 0;
                    int symbol = 0;

                    for (int i = 0; i < taken * 2; ++i)
                    {
                        // Items are told apart by value; Merge puts a frequency ahead of an equal
                        // package, so the next symbol is matched first.
                        if (symbol < frequencies.Length && frequencies[symbol] == items[i])
                        {
                            lengths[symbol]++;
                            symbol++;
                        }
                        else
                        {
                            packageCount++;
                        }
                    }

                    taken = packageCount;
                }

                return lengths;
            }

            /// <summary>
            /// Two-way merge of sorted arrays; on ties the frequency goes first.
            /// </summary>
            private static int[] Merge(int[] packages, int[] frequencies)
            {
                int[] result = new int[packages.Length + frequencies.Length];
                int p = 0, f = 0, r = 0;

                while (p < packages.Length && f < frequencies.Length)
                {
                    if (packages[p] < frequencies[f])
                        result[r++] = packages[p++];
                    else
                        result[r++] = frequencies[f++];
                }

                while (p < packages.Length)
                    result[r++] = packages[p++];

                while (f < frequencies.Length)
                    result[r++] = frequencies[f++];

                return result;
            }
        }

        private struct HuffItemPair
        {
            internal HuffItem Item;
            internal ushort Value;
        }
    }
}
