/*
 * Keeps items in a binary min-heap inside a list, where the children of index i sit at 2i+1 and
 * 2i+2, so index 0 always holds the smallest item by CompareTo. Enqueue appends and sifts the item
 * up; Dequeue takes index 0, moves the last item there and sifts it down; Peek reads index 0
 * without removing it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace caltevia.Common.Core
{
  public class PriorityQueue<T> where T : IComparable<T>
  {
    private readonly List<T> data;

    public PriorityQueue()
    {
      this.data = new List<T>();
    }

    public void Enqueue(T item)
    {
      data.Add(item);
      int ci = data.Count - 1; // child index; start at end
      while (ci > 0) {
        int pi = (ci - 1) / 2; // parent index
        // Example: with [3, 5], enqueueing 1 puts it at index 2, whose parent (2-1)/2 = 0 holds 3,
        // so they swap and 1 becomes the front. Equal items stop the climb, so ties are not kept
        // in insertion order.
        if (data[ci].CompareTo(data[pi]) >= 0)
          break; // child item is larger than (or equal) parent so we're done
        T tmp = data[ci];
        data[ci] = data[pi];
        data[pi] = tmp;
        ci = pi;
      }
    }

    public T Dequeue()
    {
      // assumes pq is not empty; up to calling code
      int li = data.Count - 1; // last index (before removal)
      // On an empty queue this indexer throws ArgumentOutOfRangeException, as does Peek.
      T frontItem = data[0]; // fetch the front
      data[0] = data[li];
      data.RemoveAt(li);

      --li; // last index (after removal)
      int pi = 0; // parent index. start at front of pq
      while (true) {
        int ci = pi * 2 + 1; // left child index of parent
        if (ci > li) break; // no children so done
        int rc = ci + 1; // right child
        if (rc <= li && data[rc].CompareTo(data[ci]) < 0) // if there is a rc (ci + 1), and it is smaller than left child, use the rc instead
          ci = rc;
        if (data[pi].CompareTo(data[ci]) <= 0) break; // parent is smaller than (or equal to) smallest child so done
        T tmp = data[pi]; data[pi] = data[ci]; data[ci] = tmp; // swap parent and child
        pi = ci;
      }
      return frontItem;
    }

    public T Peek()
    {
      return data[0];
    }

    public int Count()
    {
      return data.Count;
    }

    public override string ToString()
    {
      var s = new StringBuilder();
      // Items are printed in heap array order, which is not sorted order.
      for (int ii = 0; ii < data.Count; ii++)
        s.AppendFormat("{0} ", data[ii]);
      s.Append("count = " + data.Count);
      return s.ToString();
    }

    public void Clear()
    {
      this.data.Clear();
    }
  }
}
