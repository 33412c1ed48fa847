/*
 * Parses a modular structure model from a dictionary: the id, the function list stored under the
 * key FunctionsList, and an optional workstation position.
 */
using System.Collections;
using Core;
using ModelService;
using UnityEngine;

namespace Game
{
    public readonly struct ModularStructureModel : IItemModel
    {
        public string Id => _id;
        public readonly string[] Functions;
        public readonly WorkStationPosition WorkStationPosition;

        private readonly string _id;

        public ModularStructureModel(IDictionary ht)
        {
            // The id key comes from nameof, so renaming the Id member changes the key that is
            // read.
            ParseUtil.TryGetValue(ht, nameof(Id), out _id);
            ParseUtil.TryGetArray(ht, "FunctionsList", out Functions);
            if (ParseUtil.TryGetValue(ht, nameof(WorkStationPosition), out string workStationPos) && !string.IsNullOrEmpty(workStationPos))
            {
                // The text before the first underscore is parsed as a Vector2Int cell position,
                // and the text after it as a CellSide.
                var split = workStationPos.Split('_');
                var vector = ParseUtil.ParseVector2Int(split[0]);
                ParseUtil.TryParseEnum(split[1], out CellSide cellSide);
                WorkStationPosition = new()
                {
                    IsValid = true,
                    CellPosition = vector,
                    Orientation = cellSide,
                };
            }
            else
            {
                // A missing or empty value leaves a default-constructed position in which IsValid
                // is not set to true.
                WorkStationPosition = new();
            }
        }
    }
}
