/*
 * Skips duplicates on adding: Add ignores values that Find already locates, and AddRange and every
 * constructor go through that Add. Unlike the base text constructor, pieces that fail to parse are
 * skipped rather than added as 0, so "3,x,3,4" gives 3, 4.
 */
namespace NorveVo.Data {
  using System;

  [Serializable()]
  public class UniqueIntCollection : IntCollection {

    public UniqueIntCollection() {
    }


    public UniqueIntCollection(int value1, params int[] args) {
      Add(value1);
      foreach (var item in args) {
        Add(item);
      }
    }

    public UniqueIntCollection(string list) : this(list, ',') { }

    public UniqueIntCollection(int item) : this() {
      Add(item);
    }

    public UniqueIntCollection(string list, char separator) {
      if (list.Length > 0) {
        foreach (var item in list.Split(separator.ToString().ToCharArray())) {
          int id;
          if (int.TryParse(item, out id)) {
            Add(id);
          }
        }
      }
    }

    public override void Add(int item) {
      if (Find(item) < 0) {
        base.Add(item);
      }
    }

    public override void AddRange(IntCollection list) {
      foreach (int item in list) {
        Add(item);
      }
    }
  }
}
