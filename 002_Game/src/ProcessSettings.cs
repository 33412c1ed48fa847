/*
 * Holds the configured value of each process parameter and raises OnParametersChangedCommand
 * whenever a value is added or changed.
 */
using System;
using System.Collections.Generic;
using UniRx;

namespace Game
{
    public class ProcessSettings : IDisposable
    {
        public readonly ReactiveCommand OnParametersChangedCommand = new ReactiveCommand();

        private readonly Dictionary<ProcessParameter, float> _parameters = new Dictionary<ProcessParameter, float>();

        /// <summary>
        /// An unset parameter reads as 0, so use HasParam to tell an unset parameter from one set
        /// to 0.
        /// </summary>
        public float this[ProcessParameter parameter] => _parameters.TryGetValue(parameter, out var value) ? value : 0.0f;

        public bool HasParam(ProcessParameter parameter)
        {
            return _parameters.ContainsKey(parameter);
        }

        public void ApplySetup(ProcessParameterSetup setup)
        {
            // Fires only for a new key or a different value; reapplying the same value, compared
            // exactly, raises nothing.
            if (!_parameters.TryGetValue(setup.Parameter, out var value) || value != setup.Value)
            {
                _parameters[setup.Parameter] = setup.Value;
                OnParametersChangedCommand.Execute();
            }
        }

        public void Dispose()
        {
            OnParametersChangedCommand.Dispose();
        }
    }
}
