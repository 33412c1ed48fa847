using UniRx;

namespace Game
{
    /// <summary>
    /// One settable parameter line of the tech card. CurrentValue is the live value of the process;
    /// the card writes the slider into SettedValue, both in the parameter's own units.
    /// </summary>
    public class TechCardSetterParamProtocol
    {
        public string Header;
        public float MinValue;
        public float MaxValue;
        public string Postfix;
        public ReactiveProperty<float> CurrentValue;
        public ReactiveProperty<float> SettedValue;
    }
}
