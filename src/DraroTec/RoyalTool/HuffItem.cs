namespace CytaTro
{
    internal struct HuffItem
    {
        internal int Code;
        internal int BitLength;
    }
}
