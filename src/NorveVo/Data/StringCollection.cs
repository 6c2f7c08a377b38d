/*
 * Wraps a List<string> as a mutable string list that is parsed from delimited text, joined back
 * with optional quotes and quote escaping, and merged by union and intersection. Union and
 * Intersection use Find, a linear, case-sensitive ordinal comparison. Add skips null and empty
 * strings, while the params constructor and AddRange write to the list directly.
 */
namespace NorveVo.Data {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Text;

  [Serializable()]
  public class StringCollection : IEnumerable<string>, IList<string>, ICollection<string> {
    private List<string> _list = new List<string>();

    public StringCollection() {
    }


    public StringCollection(string value1, params string[] args) {
      _list.Add(value1);
      foreach (var item in args) {
        _list.Add(item);
      }
    }

    public StringCollection(StringCollection input) {
      AddRange(input);
    }

    public StringCollection(string list) : this(list, ',') { }

    /// <summary>
    /// Each non-empty piece is trimmed before it is added, so "a, b,,c" yields a, b, c, and an
    /// empty string gives an empty list.
    /// </summary>
    public StringCollection(string list, char separator) {
      foreach (var item in list.Split(separator.ToString().ToCharArray())) {
        if (item.Length > 0) {
          _list.Add(item.Trim());
        }
      }
    }

    public int Count {
      get { return _list.Count; }
    }

    public string this[int index] {
      get { return _list[index]; }
      set { _list[index] = value; }
    }

    public virtual void Add(string item) {
      if (item != null && item.Length > 0) {
        _list.Add(item);
      }
    }
    public virtual void AddRange(StringCollection list) {
      _list.AddRange(list._list);
    }

    public bool Remove(string item) {
      return _list.Remove(item);
    }
    public bool Remove(StringCollection items) {
      var result = true;
      foreach (string item in items) {
        result = Remove(item);
      }
      return result;
    }

    public void RemoveAt(int index) {
      _list.RemoveAt(index);
    }

    public void Clear() {
      _list.Clear();
    }

    public override string ToString() {
      return ToString(',');
    }
    /// <summary>
    /// Writes a separator before each item and then drops the first character, so ["a", "b"] with
    /// ';' returns "a;b".
    /// </summary>
    public string ToString(char separator) {
      if (_list.Count == 0) { return ""; }
      var sb = new StringBuilder();
      foreach (string i in _list) {
        sb.Append(separator);
        sb.Append(i);
      }
      if (sb.Length > 0) {
        return sb.ToString(1, sb.Length - 1);
      }
      return "";
    }

    public string ToString(char separator, char quote) {
      if (_list.Count == 0) { return ""; }
      var sb = new StringBuilder();
      foreach (string i in _list) {
        sb.Append(separator);
        sb.Append(quote);
        sb.Append(i);
        sb.Append(quote);
      }
      if (sb.Length > 0) {
        return sb.ToString(1, sb.Length - 1);
      }
      return "";
    }

    /// <summary>
    /// Replaces every quote inside an item with quoteEscape before wrapping it. With ',', a single
    /// quote and an escape of two single quotes, the item it's becomes 'it''s'.
    /// </summary>
    public string ToString(char separator, char quote, string quoteEscape) {
      if (_list.Count == 0) { return ""; }
      var sb = new StringBuilder();
      foreach (string i in _list) {
        sb.Append(separator);
        sb.Append(quote);
        sb.Append(i.Replace(quote.ToString(), quoteEscape));
        sb.Append(quote);
      }
      if (sb.Length > 0) {
        return sb.ToString(1, sb.Length - 1);
      }
      return "";
    }

    /// <summary>
    /// Formats only the item at index in the same way, so the one separator written is the one
    /// dropped and none appears in the result. An empty list returns "" before index is used;
    /// otherwise an out-of-range index throws.
    /// </summary>
    public string ToString(char separator, char quote, string quoteEscape, int index) {
      if (_list.Count == 0) { return ""; }
      var sb = new StringBuilder();
      var value = _list[index];
      sb.Append(separator);
      sb.Append(quote);
      sb.Append(value.Replace(quote.ToString(), quoteEscape));
      sb.Append(quote);

      if (sb.Length > 0) {
        return sb.ToString(1, sb.Length - 1);
      }
      return "";
    }

    public int Find(string item) {
      for (int i = 0; i < _list.Count; i++) {
        if (_list[i] == item) {
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// Appends items that are not yet present, so a string repeated in list is added once, and "A"
    /// and "a" count as different.
    /// </summary>
    public void Union(StringCollection list) {
      foreach (string i in list) {
        if (Find(i) < 0) {
          _list.Add(i);
        }
      }
    }

    /// <summary>
    /// Walking backwards keeps the indexes of unchecked items stable while RemoveAt drops items
    /// absent from list.
    /// </summary>
    public void Intersection(StringCollection list) {
      for (int i = _list.Count - 1; i >= 0; i--) {
        if (list.Find(_list[i]) < 0) {
          _list.RemoveAt(i);
        }
      }
    }

    #region >> Sort <<
    public void Sort() {
      _list.Sort();
    }
    public void Sort(Comparison<string> comparison) {
      _list.Sort(comparison);
    }
    public void Sort(IComparer<string> comparer) {
      _list.Sort(comparer);
    }
    public void Sort(int index, int count, IComparer<string> comparer) {
      _list.Sort(index, count, comparer);
    }
    #endregion



    #region >> Enumerable <<
    /// <summary>
    /// foreach binds to this non-generic enumerator, so loops over this type name string
    /// explicitly.
    /// </summary>
    public IEnumerator GetEnumerator() {
      return _list.GetEnumerator();
    }
    IEnumerator<string> IEnumerable<string>.GetEnumerator() {
      return _list.GetEnumerator();
    }
    #endregion

    #region >> IList <<
    // [2013-05-03] For consistency, these should be implemented.
    public int IndexOf(string item) {
      return _list.IndexOf(item);
    }

    public void Insert(int index, string item) {
      _list.Insert(index, item);
    }
    #endregion

    #region >> ICollection <<
    public bool Contains(string item) {
      return _list.Contains(item);
    }

    public void CopyTo(string[] array, int arrayIndex) {
      _list.CopyTo(array, arrayIndex);
    }

    public bool IsReadOnly {
      get { return false; }
    }
    #endregion
  }
}
