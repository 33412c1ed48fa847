/*
 * Parses a production definition from a dictionary: the recipe it uses, timing and value numbers,
 * a schedule color and one ProcessParameterSetup for each configured parameter. The setups come
 * from parallel lists read by index, so entry i of every list belongs to the parameter named at
 * entry i of InitialParameterTypesList. A second constructor builds a model in code with fixed
 * defaults.
 */
using System.Collections;
using Core;
using ModelService;

namespace Game
{
    public readonly struct ProductionModel : IItemModel
    {
        public readonly string RecipeId;
        public readonly ProcessParameterSetup[] InitialParameters;

        public readonly int ServiceTime;
        public readonly float ProductionValue;
        public readonly string ScheduleColor;

        private readonly string _id;
        public string Id => _id;

        public ProductionModel(IDictionary ht)
        {
            ParseUtil.TryGetValue(ht, "Id", out _id);
            ParseUtil.TryGetValue(ht, "RecipeId", out RecipeId);
            ParseUtil.TryGetValue(ht, "ServiceTime", out ServiceTime);
            ParseUtil.TryGetValue(ht, "ProductionValue", out ProductionValue);
            ParseUtil.TryGetValue(ht, "ScheduleColor", out ScheduleColor);

            ParseUtil.TryGetArray(ht, "InitialParameterTypesList", out string[] parameterTypesList);
            ParseUtil.TryGetArray(ht, "InitialParameterValuesList", out float[] parameterValuesList);
            ParseUtil.TryGetArray(ht, "DefaultValueList", out float[] defaultList);
            ParseUtil.TryGetArray(ht, "MinValueList", out float[] minValueList);
            ParseUtil.TryGetArray(ht, "MaxValueList", out float[] maxValueList);
            ParseUtil.TryGetArray(ht, "WorkingMinValueList", out float[] workingMinValueList);
            ParseUtil.TryGetArray(ht, "WorkingMaxValueList", out float[] workingMaxValueList);
            ParseUtil.TryGetArray(ht, "PrefixList", out string[] prefixList);
            ParseUtil.TryGetArray(ht, "ProductionWeightList", out float[] productionWeightList);
            ParseUtil.TryGetArray(ht, "RepairValueList", out float[] repairValueList);
            ParseUtil.TryGetArray(ht, "BreakingValueList", out float[] breakingValueList);

            // The type list sets the count, and every other parameter list must have at least this
            // many entries or the indexing below throws.
            int parametersCount = parameterTypesList.Length;

            InitialParameters = new ProcessParameterSetup[parametersCount];
            for (int i = 0; i < parametersCount; i++)
            {
                // Type names are matched case-insensitively, and a name that matches no parameter
                // becomes Undefined rather than failing the parse.
                if (!System.Enum.TryParse(parameterTypesList[i], true, out ProcessParameter parameter))
                    parameter = ProcessParameter.Undefined;

                InitialParameters[i] = new ProcessParameterSetup
                {
                    Parameter = parameter,
                    Value = parameterValuesList[i],
                    MinValue = minValueList[i],
                    MaxValue = maxValueList[i],
                    Prefix = prefixList[i],
                    WorkMinValue = workingMinValueList[i],
                    WorkMaxValue = workingMaxValueList[i],
                    ProductionWeight = productionWeightList[i],
                    RepairValue = repairValueList[i],
                    BreakingValue = breakingValueList[i],
                    DefaultValue = defaultList[i],
                };
            }
        }

        /// <summary>
        /// Linear search that returns the first setup for the parameter, so the earliest duplicate
        /// wins. When nothing matches, it returns a default ProcessParameterSetup whose fields all
        /// hold their type defaults.
        /// </summary>
        public ProcessParameterSetup GetParameterSetup(ProcessParameter parameter)
        {
            foreach (var setup in InitialParameters)
            {
                if (setup.Parameter == parameter)
                    return setup;
            }
            return default;
        }

        public ProductionModel(
            string id,
            string recipeId,
            ProcessParameterSetup[] parameters)
        {
            _id = id;
            RecipeId = recipeId;
            InitialParameters = parameters;
            // Models built this way get a fixed ServiceTime of 1, a ProductionValue of 3 and a
            // fixed color, instead of values read from data.
            ServiceTime = 1;
            ProductionValue = 3;
            ScheduleColor = "#DDEFA3";
        }
    }
}
