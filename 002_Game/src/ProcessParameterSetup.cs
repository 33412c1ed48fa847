/*
 * Setup for one process parameter: current and default value, overall and working ranges, a prefix
 * string, production weight, and breaking and repair values.
 */
namespace Game
{
    public struct ProcessParameterSetup
    {
        public ProcessParameter Parameter;
        public float Value;
        public float DefaultValue;
        public float MinValue;
        public float MaxValue;
        public float WorkMinValue;
        public float WorkMaxValue;
        public string Prefix;
        public float ProductionWeight;
        public float BreakingValue;
        public float RepairValue;
    }
}
