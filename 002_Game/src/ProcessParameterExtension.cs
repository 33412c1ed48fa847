/*
 * Every process parameter except Undefined and Electricity counts as settable.
 */
namespace Game
{
    public static class ProcessParameterExtension
    {
        public static bool IsSettableParameter(this ProcessParameter parameter)
        {
            return parameter != ProcessParameter.Undefined && parameter != ProcessParameter.Electricity;
        }
    }
}
