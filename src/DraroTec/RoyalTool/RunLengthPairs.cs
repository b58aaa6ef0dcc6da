/*
 * A growable int list: Add appends at _searchPos, doubling the backing array when it is full, and
 * returns the new slot's index. Length and ToArray cover only the first _searchPos entries.
 */
using System;

namespace CytaTro
{
    internal class RunLengthPairs
    {
        private int[] _array;
        private int _searchPos;

        public int Length
        {
            get
            {
                return _searchPos;
            }
        }

        public int this[int index]
        {
            get
            {
                return _array[index];
            }
        }

        public RunLengthPairs()
        {
            _array = new int[16];
        }

        public int Add(int runLength)
        {
            if (_searchPos == _array.Length)
            {
                // Capacity doubles from 16 to 32 to 64, and the copy keeps existing entries.
                var items = new int[_searchPos * 2];
                Array.Copy(_array, 0, items, 0, _searchPos);
                _array = items;
            }
            _array[_searchPos] = runLength;

            // The first Add returns 0, the second 1.
            int index = _searchPos;
            _searchPos++;

            return index;
        }

        public int[] ToArray()
        {
            var result = new int[_searchPos];
            Array.Copy(_array, 0, result, 0, _searchPos);
            return result;
        }
    }
}
