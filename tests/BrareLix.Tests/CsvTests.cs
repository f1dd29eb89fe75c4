/*
 * Deserializes CSV text with CSVSerialization into rows. NamedRow matches columns to members by
 * header name, and IndexedRow maps columns by index.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BrareLix.Model;
using BrareLix.Tools;
using Xunit;

namespace BrareLix.Tests
{
    public class CsvTests
    {
        public enum Size { Small, Big }

        /// <summary>
        /// Cells are split on ';' and matched by header name; the Costs array is read from the
        /// header "cost" given by DataMember, and the Speed property is filled as well.
        /// </summary>
        [CSVSerializable(';')]
        public class NamedRow
        {
            public string Name;
            public Size Size;
            public List<int> Levels;
            [DataMember(Name = "cost")] public string[] Costs;
            public float Speed { get; set; }
        }

        [CSVSerializable(true, 1, ';')]
        public class IndexedRow
        {
            [CSVColumnIndex(0)] public string Id;
            /// <summary>
            /// One Condition is built from three columns: type, amount and target.
            /// </summary>
            [CSVMultiColumnParsing(1, 2, 3)] public Condition Condition;
            [CSVColumnIndex(4)] public Size Size;
        }

        [Fact]
        public void ReadsRowsByHeaderNames()
        {
            // Lines may end in \r\n or \n; "1|2|3" becomes a list and "10HC|5BF" an array. The
            // short row "broken;Small" still produces a row, but its Name stays null.
            var rows = CSVSerialization.Deserialize<NamedRow>("Name;Size;Levels;cost;Speed\r\nrocket;Big;1|2|3;10HC|5BF;2.5\nbroken;Small\n");

            Assert.Equal(2, rows.Count);
            Assert.Equal("rocket", rows[0].Name);
            Assert.Equal(Size.Big, rows[0].Size);
            Assert.Equal(new List<int> { 1, 2, 3 }, rows[0].Levels);
            Assert.Equal(new[] { "10HC", "5BF" }, rows[0].Costs);
            Assert.Equal(2.5f, rows[0].Speed);
            Assert.Null(rows[1].Name);
        }

        [Fact]
        public void ReadsRowsByColumnIndexes()
        {
            var rows = CSVSerialization.Deserialize<IndexedRow>("id;type;amount;target;size\ntip1;TownHallAtLevelOrMore;3;townhall;Big\n");

            var row = Assert.Single(rows);
            Assert.Equal("tip1", row.Id);
            Assert.Equal(ConditionType.TownHallAtLevelOrMore, row.Condition.Type);
            Assert.Equal(3, row.Condition.Amount);
            Assert.Equal("townhall", row.Condition.TargetId);
            Assert.Equal(Size.Big, row.Size);
        }
    }
}
