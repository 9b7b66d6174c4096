/*
 * Checks two helpers. The first is ObjectList: IndexOf must keep giving the right position in a
 * 200-item list after inserts, removes and an indexer write. The second is XPCollectionCompare,
 * which builds a comparer from SortProperty entries over the property descriptors of a plain Row
 * class. The comparer is checked on multi-column sorting that ignores case and honours the
 * descending direction. GetPos is checked for where a new row would go in a sorted list. Values
 * that cannot be compared must fall back to their hash codes, and building a comparer for an
 * unknown column must throw.
 */
using System;
using System.Collections;
using System.ComponentModel;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using Xunit;

namespace TorbeTec.Tests {
    public class CollectionHelpersTests {
        [Fact]
        public void ObjectListFindsItemsPastTheIndexedSizeAfterEdits() {
            ObjectList list = new ObjectList();
            object[] items = new object[200];
            for(int i = 0; i < items.Length; i++) {
                items[i] = new object();
                list.Add(items[i]);
            }
            // The last of the 200 items is found at 199 before any edit, so all later checks start
            // from a list whose positions are known.
            Assert.Equal(199, list.IndexOf(items[199]));
            object inserted = new object();
            // Inserting at 10 shifts every later item up by one, so items[150] moves from 150 to
            // 151 and items[151] moves from 151 to 152.
            list.Insert(10, inserted);
            Assert.Equal(10, list.IndexOf(inserted));
            Assert.Equal(151, list.IndexOf(items[150]));
            Assert.Equal(152, list.IndexOf(items[151]));
            // items[151] sat at 152, so removing it leaves items[150] at 151 and moves items[152]
            // down from 153 to 152.
            list.Remove(items[151]);
            Assert.Equal(151, list.IndexOf(items[150]));
            Assert.Equal(152, list.IndexOf(items[152]));
            // Removing items[5], which sits before the insert, shifts items[150] back from 151 to
            // 150.
            list.Remove(items[5]);
            Assert.Equal(-1, list.IndexOf(items[5]));
            Assert.Equal(150, list.IndexOf(items[150]));
            object replacement = new object();
            // Writing through the indexer must replace the entry: the new object is found at 150
            // and the old one is no longer found at all.
            list[150] = replacement;
            Assert.Equal(150, list.IndexOf(replacement));
            Assert.Equal(-1, list.IndexOf(items[150]));
        }

        class Row {
            public string Name;
            public int Rank;
            public object Tag;
            public Row(string name, int rank) { Name = name; Rank = rank; Tag = new object(); }
            public string NameValue { get { return Name; } }
            public int RankValue { get { return Rank; } }
            public object TagValue { get { return Tag; } }
        }

        /// <summary>
        /// TypeDescriptor.GetProperties returns only properties, so sorting has to name the
        /// NameValue and RankValue properties of Row rather than its public fields.
        /// </summary>
        static IComparer Comparer(params SortProperty[] sorting) {
            return XPCollectionCompare.CreateComparer(new SortingCollection(sorting), false, TypeDescriptor.GetProperties(typeof(Row)));
        }

        [Fact]
        public void CompareSortsByColumnsWithoutCaseAndDescending() {
            ArrayList rows = new ArrayList(new Row[] { new Row("b", 1), new Row("A", 2), new Row("a", 1), new Row("C", 0) });
            // Names compare without case, so "A" and "a" tie, and RankValue descending then puts
            // A2 before a1. "C" lands after "b", which an ordinal compare would not do, because it
            // ranks capitals first.
            rows.Sort(Comparer(new SortProperty("NameValue", SortingDirection.Ascending), new SortProperty("RankValue", SortingDirection.Descending)));
            Assert.Equal("A2,a1,b1,C0", Join(rows));
            IComparer byRank = Comparer(new SortProperty("RankValue", SortingDirection.Descending));
            rows.Sort(byRank);
            Assert.Equal(2, ((Row)rows[0]).Rank);
            // After sorting, the ranks are 2, 1, 1, 0. A rank of 2 goes to 0 and a rank of 1 goes
            // to 1, ahead of the equal rows. A rank of -1 goes past the end, at Count, which is 4.
            Assert.Equal(0, XPCollectionCompare.GetPos(byRank, new Row("x", 2), rows));
            Assert.Equal(1, XPCollectionCompare.GetPos(byRank, new Row("x", 1), rows));
            Assert.Equal(rows.Count, XPCollectionCompare.GetPos(byRank, new Row("x", -1), rows));
        }

        [Fact]
        public void CompareOrdersUncomparableValuesByHashAndRefusesUnknownColumns() {
            Row first = new Row("x", 0);
            Row second = new Row("y", 0);
            IComparer byTag = Comparer(new SortProperty("TagValue", SortingDirection.Ascending));
            // Tag holds a plain object that has no ordering, so only the sign of the result is
            // checked against the order of the two tags' hash codes.
            Assert.Equal(Math.Sign(first.Tag.GetHashCode().CompareTo(second.Tag.GetHashCode())), Math.Sign(byTag.Compare(first, second)));
            // The unknown name fails while the comparer is being built, before any Compare call.
            Assert.Throws<DevExpress.Data.Filtering.Exceptions.InvalidPropertyPathException>(delegate { Comparer(new SortProperty("Missing", SortingDirection.Ascending)); });
        }

        static string Join(ArrayList rows) {
            string result = string.Empty;
            foreach(Row row in rows) result += (result.Length > 0 ? "," : "") + row.Name + row.Rank;
            return result;
        }
    }
}
