/*
 * A list whose indexer reads are clamped into range and shifted down by one, while writes use the
 * plain index.
 */
using System.Collections.Generic;

class ClampedList<T>:List<T>
{
    public ClampedList(int capacity): base(capacity)
    {
    }
    new public T this[int index]
    {
        get
        {
            // With Count 3, index 5 reads element 2, index 2 reads element 1, and 0 or 1 reads
            // element 0.
            if (index >= Count)
                return base[Count-1];
            if (index >= 1)
                return base[index-1];
            return base[0];
        }
        set
        {
            base[index]=value;
        }
    }
}
