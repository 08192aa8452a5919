/*
 * Keeps a list with a cursor that wraps around both ends, for stepping forward or backward through
 * items. Index is not checked by its setter or by Add. VerifyAndCorrectIndex repairs it before
 * Current reads it and after removals or list replacement. Items and enumeration work on a copy of
 * the list, so changing the CircleList inside a foreach does not disturb the loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CircleList<T> : IEnumerable<T>
{
    private List<T> _items;

    public bool KeepIndexOnListChange { get; private set; }

    public int Index { get; set; }

    public int Count => _items.Count;

    public CircleList()
    {
        _items = new List<T>();
        Index = 0;
        KeepIndexOnListChange = true;
    }

    public T ElementAt(int index)
    {
        return _items[index];
    }

    public CircleList(IEnumerable<T> items, int startAt = 0, bool keepIndexOnListChange = true)
    {
        _items = items.ToList();
        Index = startAt;
        KeepIndexOnListChange = keepIndexOnListChange;
    }

    public T Current()
    {
        VerifyAndCorrectIndex();
        return _items[Index];
    }

    public List<T> Items => _items.ToList();

    public void Add(T item)
    {
        _items.Add(item);
    }

    public T UpdateList(IEnumerable<T> newItems)
    {
        _items = newItems.ToList();
        if (KeepIndexOnListChange)
        {
            VerifyAndCorrectIndex();
        }
        else
        {
            Index = 0;
        }
        // With an empty newItems, index 0 does not exist and this read throws.
        return _items[Index];
    }

    public bool Replace(T incoming, Func<T, bool> comparer)
    {
        for (int i = 0; i < _items.Count; i++)
        {
            if (comparer(_items[i]))
            {
                _items[i] = incoming;
                return true;
            }
        }
        return false;
    }

    public void Clear()
    {
        _items.Clear();
        Index = 0;
    }

    public void RemoveAt(int index)
    {
        if (_items.Count < 1)
        {
            return;
        }

        if (index >= _items.Count)
        {
            throw new IndexOutOfRangeException("Tried to remove an element outside of circular list's range");
        }

        _items.RemoveAt(index);
        VerifyAndCorrectIndex();
    }

    public bool Remove(Func<T, bool> comparer)
    {
        for (int i = 0; i < _items.Count; i++)
        {
            if (comparer(_items[i]))
            {
                _items.RemoveAt(i);
                // Removing at or before the cursor shifts the current element down one, so the
                // index follows it; removing index 0 while Index is 0 gives -1, which the
                // correction wraps to the last element.
                if (i <= Index)
                {
                    Index--;
                }
                VerifyAndCorrectIndex();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only one wrap is applied: past the end always goes to 0 and below zero to the last element,
    /// e.g. with 3 items Index 1 plus 3 gives 4, which becomes 0 rather than 1.
    /// </summary>
    private void VerifyAndCorrectIndex()
    {
        if (Index >= _items.Count)
        {
            Index = 0;
        }

        if (Index < 0)
        {
            Index = _items.Count - 1;
        }
    }

    public T Increment(Action<T, T> extraAction, int by = 1)
    {
        // Reading previous first means an empty list throws before the index moves; extraAction
        // receives the new element first and the old one second.
        var previous = _items[Index];
        Index += by;
        VerifyAndCorrectIndex();
        var next = _items[Index];
        extraAction?.Invoke(next, previous);
        return next;
    }

    public T Decrement(Action<T, T> extraAction, int by = -1)
    {
        return Increment(extraAction, by);
    }

    public T CycleTo(Func<T, bool> comparer)
    {
        // Steps forward before each test, so the starting element is tested last; if nothing
        // matches, the cursor ends back at start and default(T) is returned.
        var start = Index;
        do
        {
            if (comparer(Increment(null)))
            {
                return Current();
            }
        } while (Index != start);

        return default(T);
    }

    public IEnumerator<T> GetEnumerator()
    {
        return Items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
