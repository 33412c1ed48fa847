using System.Collections;
using System.Collections.Generic;
using Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ParseUtilTests
    {
        private enum CellSide
        {
            Forward,
            Right,
            Backward,
            Left,
        }

        /// <summary>
        /// Built from a table row the way the game's models are.
        /// </summary>
        private readonly struct LockMapModel
        {
            public readonly string Id;
            public readonly Vector2Int[] Positions;
            public readonly Vector2Int Size;
            public readonly CellSide Orientation;
            public readonly int ConstructionCost;

            public LockMapModel(IDictionary ht)
            {
                ht.TryGetValue("Id", out Id);
                ht.TryGetArray("PositionsList", out Positions);
                ParseUtil.TryGetValue(ht, "Size", out Size);
                Orientation = default;
                ParseUtil.TryGetEnumValue(ht, "Orientation", ref Orientation);
                ParseUtil.TryGetValue(ht, "ConstructionCost", out ConstructionCost);
            }
        }

        [Fact]
        public void AModelRowIsParsedFromItsCells()
        {
            var row = new Dictionary<string, object>
            {
                ["Id"] = "limestone_crusher",
                ["PositionsList"] = "3,4;-1,0",
                ["Size"] = "2,3",
                ["Orientation"] = "Left",
            };

            var model = new LockMapModel(row);

            Assert.Equal("limestone_crusher", model.Id);
            Assert.Equal(new[] { new Vector2Int(3, 4), new Vector2Int(-1, 0) }, model.Positions);
            Assert.Equal(new Vector2Int(2, 3), model.Size);
            Assert.Equal(CellSide.Left, model.Orientation);
            Assert.Equal(0, model.ConstructionCost);
        }

        [Fact]
        public void AMissingListIsNullUnlessAskedWithEmpty()
        {
            var row = new Hashtable();

            ParseUtil.TryGetArray(row, "CapacityList", out int[] capacities);
            ParseUtil.TryGetArrayWithEmpty(row, "InputResourceValuesList", out int[] inputs, false);

            Assert.Null(capacities);
            Assert.Empty(inputs);
        }

        [Fact]
        public void AnUnparsableEnumLeavesTheRefFormAsItWasAndGivesTheOutFormItsDefault()
        {
            var side = CellSide.Right;

            Assert.False("Upward".TryParseEnum(ref side));
            ParseUtil.TryParseEnum("Upward", out CellSide parsed);

            Assert.Equal(CellSide.Right, side);
            Assert.Equal(CellSide.Forward, parsed);
        }

        [Fact]
        public void KeyAndValueListsArePairedIntoADictionary()
        {
            var row = new Hashtable { ["TaskKeyList"] = "Limestone;ammonia", ["TaskValueList"] = "10;5" };
            Dictionary<string, int> tasks = null;

            ParseUtil.TryGetDictionary(row, "TaskKeyList", "TaskValueList", ref tasks);

            Assert.Equal(new Dictionary<string, int> { ["Limestone"] = 10, ["ammonia"] = 5 }, tasks);
        }

        [Fact]
        public void AColorCellIsHex()
        {
            var row = new Hashtable { ["CrateColor"] = "#FF000080" };

            ParseUtil.TryGetValue(row, "CrateColor", out Color color);

            Assert.Equal((1f, 0f, 0f, 128 / 255f), (color.r, color.g, color.b, color.a));
        }

        [Fact]
        public void FloatByCultureAcceptsACommaOrAPoint()
        {
            Assert.Equal(0.56f, "0,56".GetFloatByCulture());
            Assert.Equal(0.56f, "0.56".GetFloatByCulture());
        }
    }
}
