/*
 * Wraps a List<int> as a mutable integer list that can be parsed from delimited text, written back
 * as delimited or quoted text, and merged with another list by union or intersection. All members
 * share the one private list, which keeps order and duplicates unless a subclass overrides Add and
 * AddRange. Union and Intersection test membership with Find, which is a linear scan. BinarySearch
 * assumes ascending order, as left by Sort().
 */
namespace NorveVo.Data {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;

    [Serializable()]
    public class IntCollection : IEnumerable<int>, IList<int>, ICollection<int> {
        private List<int> _list = new List<int>();

        public IntCollection() {
        }


        /// <summary>
        /// Values go straight into the list and bypass the virtual Add, so duplicates and order are
        /// kept as given.
        /// </summary>
        public IntCollection(int value1, params int[] args) {
            _list.Add(value1);
            foreach (var item in args) {
                _list.Add(item);
            }
        }

        public IntCollection(IntCollection input) {
            AddRange(input);
        }

        public IntCollection(string list) : this(list, ',') { }

        public IntCollection(string list, char separator) {
            // Test if list.Length is > 0 since the list could be empty
            if (list.Length > 0) {
                foreach (var item in list.Split(separator.ToString().ToCharArray())) {
                    var id = 0;
                    // A piece that is not a number, such as the empty middle of "1,,3", leaves id
                    // at 0 and is still added, giving 1, 0, 3. The length check above keeps an
                    // empty string from becoming a single 0.
                    int.TryParse(item, out id);
                    _list.Add(id);
                }
            }
        }

        public int Count {
            get { return _list.Count; }
        }

        public int this[int index] {
            get { return _list[index]; }
            set { _list[index] = value; }
        }

        public virtual void Add(int item) {
            _list.Add(item);
        }

        public virtual void AddRange(IntCollection list) {
            _list.AddRange(list._list);
        }

        public bool Remove(int item) {
            return _list.Remove(item);
        }

        /// <summary>
        /// Removes the first match of each id, so an id given twice removes two copies. Ids that
        /// are not present are ignored.
        /// </summary>
        public void Remove(IntCollection ids) {
            foreach (int id in ids) {
                Remove(id);
            }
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
        /// Writes a separator before every element and then drops the leading one. For [1, 2, 3]
        /// with ',' this builds ",1,2,3" and returns "1,2,3".
        /// </summary>
        public string ToString(char separator) {
            if (_list.Count == 0) { return ""; }
            var sb = new StringBuilder();
            foreach (int i in _list) {
                sb.Append(separator);
                sb.Append(i);
            }
            if (sb.Length > 0) {
                return sb.ToString(1, sb.Length - 1);
            }
            return "";
        }

        /// <summary>
        /// Uses the same leading-separator trick and wraps each value in quote. [4, 5] with ',' and
        /// a single quote returns "'4','5'".
        /// </summary>
        public string ToString(char separator, char quote) {
            if (_list.Count == 0) { return ""; }
            var sb = new StringBuilder();
            foreach (var i in _list) {
                sb.Append(separator);
                sb.Append(quote);
                sb.Append(i);
                sb.Append(quote);
            }
            return sb.ToString(1, sb.Length - 1);
        }

        public int Find(int item) {
            for (var i = 0; i < _list.Count; i++) {
                if (_list[i] == item) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Appends values of list that are not yet present. Find sees earlier appends, so a value
        /// repeated in list is added once, while duplicates already here stay.
        /// </summary>
        public void Union(IntCollection list) {
            foreach (int i in list) {
                if (Find(i) < 0) {
                    _list.Add(i);
                }
            }
        }

        public void Intersection(IntCollection list) {
            // Walks backwards so RemoveAt only shifts elements that were already checked. Elements
            // also found in list stay, duplicates included.
            for (var i = _list.Count - 1; i >= 0; i--) {
                if (list.Find(_list[i]) < 0) {
                    _list.RemoveAt(i);
                }
            }
        }


        #region >> Sort <<
        public void Sort() {
            _list.Sort();
        }
        public void Sort(Comparison<int> comparison) {
            _list.Sort(comparison);
        }
        public void Sort(IComparer<int> comparer) {
            _list.Sort(comparer);
        }
        public void Sort(int index, int count, IComparer<int> comparer) {
            _list.Sort(index, count, comparer);
        }
        #endregion


        #region >> Enumerable <<
        /// <summary>
        /// foreach on this type binds to this non-generic enumerator, whose Current is object, so
        /// loops here declare int to unbox each element.
        /// </summary>
        public IEnumerator GetEnumerator() {
            return _list.GetEnumerator();
        }
        IEnumerator<int> IEnumerable<int>.GetEnumerator() {
            return _list.GetEnumerator();
        }
        #endregion


        #region >> IList <<
        // [2013-05-03] For consistency, these should be implemented.
        public int IndexOf(int item) {
            return _list.IndexOf(item);
        }

        public void Insert(int index, int item) {
            _list.Insert(index, item);
        }
        #endregion


        #region >> ICollection <<
        public bool Contains(int item) {
            return _list.Contains(item);
        }
        public bool Contains(IntCollection items) {
            foreach (int item in items) {
                if (!_list.Contains(item)) {
                    return false;
                }
            }
            return true;
        }

        public void CopyTo(int[] array, int arrayIndex) {
            _list.CopyTo(array, arrayIndex); 
        }

        public bool IsReadOnly {
            get { return false; }
        }
        #endregion


        /// <summary>
        /// Halves [min, max) until fewer than five candidates remain, then scans them, returning -1
        /// if the value is absent. For [1,3,5,7,9,11,13] and 11, pivot 3 holds 7, so min becomes 3,
        /// and a scan of indexes 3 to 6 finds 11 at 5. The cutoff of five keeps pivot above min, so
        /// setting min = pivot still shrinks the range.
        /// </summary>
        public int BinarySearch(int value) {
            var min = 0;
            var max = _list.Count;

            while (true) {
                if (max - min < 5) {
                    for (var i = min; i < max; i++) {
                        if (_list[i] == value) {
                            return i;
                        }
                    }
                    break;
                }

                var pivot = (min + max) / 2;
                var pivotValue = _list[pivot];
                if (pivotValue == value) {
                    return pivot;
                }

                if (pivotValue > value) {
                    max = pivot;
                } else {
                    min = pivot;
                }
            }

            return -1;
        }
    }
}
