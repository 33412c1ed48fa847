/*
 * Parses a recipe from a dictionary into input portions, output portions and process conditions.
 * Each group is read from parallel lists, where entry i of the types list pairs with entry i of
 * the value lists, and the types list sets the count. HaveOutput records whether the recipe yields
 * anything.
 */
using System.Collections;
using Core;
using ModelService;

namespace Game
{
    public readonly struct RecipeModel : IItemModel
    {
        public readonly ProductionResourcePortion[] InputResources;
        public readonly ProductionResourcePortion[] OutputResources;
        public readonly ProcessCondition[] Conditions;
        public readonly bool HaveOutput;
        private readonly string _id;
        public string Id => _id;

        public RecipeModel(IDictionary ht)
        {
            ParseUtil.TryGetValue(ht, "Id", out _id);

            ParseUtil.TryGetArrayWithEmpty(ht, "InputResourceTypesList", out string[] inputResourceTypesList, false);
            ParseUtil.TryGetArrayWithEmpty(ht, "InputResourceValuesList", out int[] inputResourceValuesList, false);
            // The optional-input flags are read but not kept, so InputResources carries only type
            // and volume.
            ParseUtil.TryGetArrayWithEmpty(ht, "IsInputOptionalList", out bool[] _, false);

            // A values list shorter than the types list makes the indexing below throw; the same
            // holds for the output and condition lists.
            int inputCount = inputResourceTypesList.Length;

            InputResources = new ProductionResourcePortion[inputCount];

            for (int i = 0; i < inputCount; i++)
            {
                var inputResourceType = inputResourceTypesList[i];

                InputResources[i] = new ProductionResourcePortion
                {
                    Type = inputResourceType,
                    Volume = inputResourceValuesList[i],
                };
            }

            ParseUtil.TryGetArrayWithEmpty(ht, "OutputResourceTypesList", out string[] outputResourceTypesList, false);
            ParseUtil.TryGetArrayWithEmpty(ht, "OutputResourceValuesList", out int[] outputResourceValuesList, false);

            int outputCount = outputResourceTypesList.Length;

            OutputResources = new ProductionResourcePortion[outputCount];

            for (int i = 0; i < outputCount; i++)
            {
                var outputResourceType = outputResourceTypesList[i];

                OutputResources[i] = new ProductionResourcePortion
                {
                    Type = outputResourceType,
                    Volume = outputResourceValuesList[i],
                };
            }

            // False exactly when the output types list is empty.
            HaveOutput = outputCount != 0;

            ParseUtil.TryGetArrayWithEmpty(ht, "ProcessParameterTypesList", out string[] typesList, false);
            ParseUtil.TryGetArrayWithEmpty(ht, "ProcessParameterMinValuesList", out float[] minValuesList, false);
            ParseUtil.TryGetArrayWithEmpty(ht, "ProcessParameterMaxValuesList", out float[] maxValuesList, false);

            int count = typesList.Length;

            Conditions = new ProcessCondition[count];
            
            // Each condition pairs a parameter, parsed from its name, with the min and max values
            // found at the same index.
            for (int i = 0; i < count; i++)
            {
                ParseUtil.TryParseEnum(typesList[i], out ProcessParameter type);
                Conditions[i] = new ProcessCondition
                {
                    Parameter = type,
                    MinValue = minValuesList[i],
                    MaxValue = maxValuesList[i]
                };
            }
        }
    }
}
