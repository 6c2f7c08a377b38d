/*
 * Skips duplicate strings on adding: Add ignores any value Find already locates, then defers to
 * the base Add, which also drops null and empty ones. AddRange and every constructor go through
 * Add, and pieces parsed from text are trimmed first, so "a, a ,b" gives a, b.
 */
namespace NorveVo.Data {
  using System;

  [Serializable()]
  public class UniqueStringCollection : StringCollection {

    public UniqueStringCollection() {
    }


    public UniqueStringCollection(string value1, params string[] args) {
      Add(value1);
      foreach (var item in args) {
        Add(item);
      }
    }

    public UniqueStringCollection(string list) : this(list, ',') { }

    public UniqueStringCollection(string list, char separator) {
      if (list.Length > 0) {
        foreach (var item in list.Split(separator.ToString().ToCharArray())) {
          Add(item.Trim());
        }
      }
    }

    public override void Add(string item) {
      if (Find(item) < 0) {
        base.Add(item);
      }
    }

    public override void AddRange(StringCollection list) {
      foreach (string item in list) {
        Add(item);
      }
    }
  }
}
