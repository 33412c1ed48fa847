/*
 * Checks ParseUtil's conversion of table rows, given as Hashtables of string cells, into models,
 * arrays, enums, dictionaries, colours and floats. Each test builds a row by hand and asserts the
 * parsed values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ParseUtilTests
    {
        [Fact]
        public void AModelRowIsParsedFromItsCells()
        {
            // List cells split entries on ';' and vector entries split x and y on ','. The three
            // lists are read in step, so entry i of each goes to FixedPositions[i].
            var lockMap = new StructureLockMapModel(new Hashtable
            {
                ["Id"] = "limestone_crusher",
                ["PositionsList"] = "3,4;-1,0",
                ["OrientationsList"] = "Left;Upward",
                ["IsPrebuildedList"] = "false;true",
            });
            var structure = new StructureModel(new Hashtable { ["Id"] = "limestone_crusher", ["Size"] = "2,3" });

            Assert.Equal(new[] { new Vector2Int(3, 4), new Vector2Int(-1, 0) }, lockMap.FixedPositions.Select(position => position.GridPos));
            // An orientation that is no CellSide falls back to Forward.
            Assert.Equal(new[] { CellSide.Left, CellSide.Forward }, lockMap.FixedPositions.Select(position => position.Orientation));
            Assert.Equal(new[] { false, true }, lockMap.FixedPositions.Select(position => position.IsPrebuilded));
            Assert.Equal(new Vector2Int(2, 3), structure.Size);
            // The row has no ConstructionCost cell, so the cost stays 0.
            Assert.Equal(0, structure.ConstructionCost);
        }

        [Fact]
        public void AMissingListIsNullUnlessAskedWithEmpty()
        {
            var row = new Hashtable();

            // With no CapacityList key, TryGetArray leaves the out array null.
            ParseUtil.TryGetArray(row, "CapacityList", out int[] capacities);
            // TryGetArrayWithEmpty gives an empty array instead for the same missing key.
            ParseUtil.TryGetArrayWithEmpty(row, "InputResourceValuesList", out int[] inputs, false);

            Assert.Null(capacities);
            Assert.Empty(inputs);
        }

        [Fact]
        public void AnUnparsableEnumLeavesTheRefFormAsItWasAndGivesTheOutFormItsDefault()
        {
            var side = CellSide.Right;

            // The ref form returns false and leaves side at Right, as the assertion below checks.
            Assert.False("Upward".TryParseEnum(ref side));
            // The out form writes default(CellSide), which the assertion shows to be Forward.
            ParseUtil.TryParseEnum("Upward", out CellSide parsed);

            Assert.Equal(CellSide.Right, side);
            Assert.Equal(CellSide.Forward, parsed);
        }

        [Fact]
        public void KeyAndValueListsArePairedIntoADictionary()
        {
            var row = new Hashtable { ["TaskKeyList"] = "Limestone;ammonia", ["TaskValueList"] = "10;5" };
            Dictionary<string, int> tasks = null;

            // Keys and values pair by position, Limestone with 10 and ammonia with 5, and the keys
            // keep their case.
            ParseUtil.TryGetDictionary(row, "TaskKeyList", "TaskValueList", ref tasks);

            Assert.Equal(new Dictionary<string, int> { ["Limestone"] = 10, ["ammonia"] = 5 }, tasks);
        }

        [Fact]
        public void AColorCellIsHex()
        {
            var row = new Hashtable { ["CrateColor"] = "#FF000080" };

            // Read as #RRGGBBAA: FF gives r = 1, and hex 80 is 128, so alpha is 128/255, about
            // 0.502.
            ParseUtil.TryGetValue(row, "CrateColor", out Color color);

            Assert.Equal((1f, 0f, 0f, 128 / 255f), (color.r, color.g, color.b, color.a));
        }

        [Fact]
        public void FloatByCultureAcceptsACommaOrAPoint()
        {
            // Both separators give 0.56, so the result does not depend on the current culture's
            // decimal mark.
            Assert.Equal(0.56f, "0,56".GetFloatByCulture());
            Assert.Equal(0.56f, "0.56".GetFloatByCulture());
        }
    }
}
