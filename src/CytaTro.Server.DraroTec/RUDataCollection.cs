using System;
using System.Collections.ObjectModel;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// A list of data set parts whose Add sets the parent link of each part.
    /// </summary>
    public class RUDataCollection<T> : Collection<T>
    {
        private readonly Action<T> setParent;

        public RUDataCollection()
        {
        }

        internal RUDataCollection(Action<T> setParent)
        {
            this.setParent = setParent;
        }

        protected override void InsertItem(int index, T item)
        {
            setParent?.Invoke(item);
            base.InsertItem(index, item);
        }
    }
}
