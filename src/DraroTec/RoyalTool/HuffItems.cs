/*
 * Groups two HuffmanTree references, Lit and Dist, into one object.
 */
namespace CytaTro
{
    internal sealed class HuffItems
    {
        internal HuffmanTree Lit;
        internal HuffmanTree Dist;
    }
}
