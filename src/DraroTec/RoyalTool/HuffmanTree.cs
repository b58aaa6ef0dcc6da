/*
 * Decoding-tree node: leaves carry a symbol, other nodes branch per bit.
 */
namespace CytaTro
{
    internal sealed class HuffmanTree
    {
        internal bool HasValue;
        internal ushort Value;
        internal HuffmanTree Zero, One;
    }
}
