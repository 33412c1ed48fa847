/*
 * Runs a production structure's work cycle on each Update. It first sends the structure to
 * Repairing when the weighted efficiency has fallen to zero or below, or any situation parameter
 * has left its working range, unless the DisableInstallationBreaks flag is set. Otherwise it takes
 * the recipe inputs to start a cycle, adds elapsed time until the reaction time is reached, and
 * then puts the outputs into the output storage. While working, parameters drift away from their
 * midpoint, and while the busy module is busy they move back toward the process settings. Each
 * change feeds UpdateProductionValues, which sets the efficiency and cycle length that the next
 * Update reads.
 */
using CommandService;
using ModelService;
using Services;
using Game.UserData;
using UniRx;
using UnityEngine;

namespace Game.ModularStructureStates
{
    public class ProductionState : TransportationUnitMainState
    {
        private readonly SettingsData _settingsData;
        private readonly IModelStorage _modelStorage;
        private readonly IFlagsManager _flags;

        private ProductionModule _productionModule;
        private BusyModule _busyModule;

        private IStorage _inputStorage;
        private IStorage _outputStorage;

        private ProductionModel _productionModel;
        
        private readonly CompositeDisposable _compositeDisposable = new ();

        private bool _disableBreaks = false;
        /// <summary>
        /// True from the frame the looping work sound starts until the stop sound plays, so each
        /// sound plays once per transition rather than every frame.
        /// </summary>
        private bool _isProductionStateLoop;

        public ProductionState( SettingsData settingsData, ICommandStorage commandStorage, IModelStorage modelStorage, IFlagsManager flags) : base(commandStorage)
        {
            _settingsData = settingsData;
            _modelStorage = modelStorage;
            _flags = flags;
        }

        public override void AssignStructure(ModularStructure structure)
        {
            // _structure is read below but is not assigned in this class, so the base call has to
            // come first.
            base.AssignStructure(structure);

            _productionModule = structure.Modules[StructureModuleType.Production] as ProductionModule;
            _busyModule = structure.Modules[StructureModuleType.Busy] as BusyModule;
            
            _inputStorage = structure.InputStorage;
            _outputStorage = structure.OutputStorage;
            
            // The production model is looked up once per assignment and supplies the parameter
            // setups that every method below reads.
            _productionModel = _modelStorage.GetItem<ProductionModel>(_structure.ModelId);
        }

        public override void Enter()
        {
            base.Enter();
            
            // Mirrors the flag into _disableBreaks; the subscription sits in the composite, so
            // Exit's Clear ends it.
            _flags.GetOrCreateFlagReactiveProperty<DisableInstallationBreaks>().Subscribe(x =>
            {
                _disableBreaks = x;
            }).AddTo(_compositeDisposable);
            
            //set initial values
            foreach (var parameter in _productionModule.SituationParameters.Parameters)
            {
                // Every parameter is reset to its model default on each Enter, so drift from an
                // earlier stay in this state does not carry over.
                var setup = _productionModel.GetParameterSetup(parameter.Key);
                parameter.Value.SetValueAndForceNotify(setup.DefaultValue);
            }

            // Computes the efficiency and reaction time before the first Update reads them in its
            // break check.
            UpdateProductionValues();
            _isProductionStateLoop = false;
        }

        public override void Update(float deltaTime)
        {
            var brokenParam = HasAnyParamInLimitZone();
            // Either condition alone is enough. For example, a coefficient of 0 breaks the
            // structure even when every parameter is inside its working range, and the flag
            // overrides both conditions.
            if ((_productionModule.SituationParameters.ResultingReactionCoef <= 0f || brokenParam) && !_disableBreaks)
            {
                var statesModule = _structure.Modules[StructureModuleType.Controller] as StatesModule;
                statesModule?.ChangeState(ModularStructureStateId.Repairing);
                _isProductionStateLoop = false;
                return;
            }
            
            if (!_productionModule.IsProcessing)
            {
                var hasResourceToStart = TryStartCycle();
                if (!hasResourceToStart)
                {
                    // Without inputs the structure is marked Idle on every such frame;
                    // UpdateParams(true) lets repairs go on but stops the drift toward breaking.
                    _structure.StructureState.SetValueAndForceNotify(ModularStructureStateId.Idle);
                    UpdateParams(true);
                    if (_isProductionStateLoop)
                    {
                        _isProductionStateLoop = false;
                        if (_structure.StructureView != null)
                            _settingsData.PlaySFX(_structure.StructureView.AudioSource, "structure_work_stop");
                    }

                    return;
                }
            }
            
            // The first working frame after Enter or after an idle spell starts the looping sound.
            if (!_isProductionStateLoop)
            {
                _isProductionStateLoop = true;
                
                if (_structure.StructureView != null)
                    _settingsData.PlaySFX(_structure.StructureView.AudioSource, "structure_work_loop", true);
            }
            
            _structure.StructureState.SetValueAndForceNotify(ModularStructureStateId.Active);
            UpdateParams(false);
            // The cycle can only end on a frame where it is already processing, because the idle
            // branch above returns first.
            var (canProcessEnd, remainingTime) = TryEndCycle(deltaTime);
            if (!canProcessEnd)
            {
                return;
            }
            
            // A recipe without outputs always counts as produced.
            var canProduce = _productionModule.Recipe.HaveOutput ? _outputStorage.TryAddResources(_productionModule.Recipe.OutputResources): true;
            if (canProduce)
            {
                // Carries the overshoot forward. For example, with a reaction time of 10 and 10.3
                // elapsed, the next cycle starts at 0.3.
                _productionModule.CycleTimeLeft = remainingTime;
                _productionModule.IsProcessing = false;
            }
            else
            {
                // With no room for the outputs, IsProcessing stays true and the timer is set to
                // the full reaction time. The next Update then passes the threshold again and
                // retries storing the outputs without taking new inputs.
                _productionModule.CycleTimeLeft = _productionModule.SituationParameters.ResultingReactionTime;
            }
        }

        public override void Exit()
        {
            if (_structure.StructureView != null)
                _settingsData.StopSFX(_structure.StructureView.AudioSource);
            
            base.Exit();
            // Clear keeps the composite reusable for the next Enter; only Dispose below finishes
            // it.
            _compositeDisposable.Clear();
        }

        public override void Dispose()
        {
            base.Dispose();
            _compositeDisposable.Dispose();
        }

        private bool TryStartCycle()
        {
            // A cycle starts only when TryGetResources succeeds for the whole input list of the
            // recipe.
            var hasResource = _inputStorage.TryGetResources(_productionModule.Recipe.InputResources);
            if (hasResource)
            {
                _productionModule.IsProcessing = true;
            }
            else
            {
                // Resetting the timer makes a cycle that starts later count from zero.
                _productionModule.CycleTimeLeft = 0f;
            }
            return hasResource;
        }

        private (bool,float) TryEndCycle(float dt)
        {
            var diff = 0f;
            var isCompleted = false;
                    
            // CycleTimeLeft counts elapsed time upward. For example, with a reaction time of 20, a
            // value of 19.8 plus a delta of 0.3 gives 20.1, which completes the cycle with 0.1
            // carried over.
            _productionModule.CycleTimeLeft += dt;
            if (_productionModule.CycleTimeLeft >= _productionModule.SituationParameters.ResultingReactionTime)
            {
                diff = _productionModule.CycleTimeLeft - _productionModule.SituationParameters.ResultingReactionTime;
                isCompleted = true;
            }

            return (isCompleted, diff);
        }

        private void UpdateParams(bool updateOnlyBusy)
        {
            // Repair takes precedence over breaking; while busy, parameters never drift away.
            if (_busyModule.IsBusy)
            {
                RepairValues();
            }
            else if (!updateOnlyBusy)
            {
                BreakingValues();
            }
            UpdateProductionValues();
        }

        private void BreakingValues()
        {
            foreach (var parameter in _productionModule.SituationParameters.Parameters)
            {
                var situationSetup = _productionModel.GetParameterSetup(parameter.Key);
                
                var value = parameter.Value.Value;
                
                // Values above half the maximum rise and the rest fall, moving away from the
                // midpoint. For example, with MaxValue 100, BreakingValue 2 and a frame of 0.5, a
                // value of 60 becomes 61 and a value of 50 becomes 49. The rate uses
                // Time.deltaTime, not the deltaTime passed to Update.
                if (value > situationSetup.MaxValue / 2f)
                {
                    value += situationSetup.BreakingValue * Time.deltaTime;
                }
                else
                {
                    value -= situationSetup.BreakingValue * Time.deltaTime;
                }
                
                parameter.Value.SetValueAndForceNotify(value);
            }
        }
        
        private void RepairValues()
        {
            foreach (var parameter in _productionModule.SituationParameters.Parameters)
            {
                var targetValue = _productionModule.ProcessSettings[parameter.Key];
                var situationSetup = _productionModel.GetParameterSetup(parameter.Key);
                
                var value = parameter.Value.Value;
                // MoveTowards steps toward the process setting without overshooting it. For
                // example, with value 40, target 50, RepairValue 4 and a frame of 0.5, the value
                // becomes 42.
                value = Mathf.MoveTowards(value, targetValue, situationSetup.RepairValue * Time.deltaTime);
                parameter.Value.SetValueAndForceNotify(value);
            }
        }

        private void UpdateProductionValues()
        {
            var resultEfficiency = 0f;
            var targetEfficiency = 0f;
            
            foreach (var parameter in _productionModule.SituationParameters.Parameters)
            {
                var setup = _productionModel.GetParameterSetup(parameter.Key);
                
                // Both sums weight each parameter's CalculateValueOnLine result by its
                // ProductionWeight: one sum uses the current value and the other uses the player's
                // process setting.
                var calculateWorkValue = _productionModule.SituationParameters.CalculateValueOnLine(setup.MinValue, setup.MaxValue, setup.Value, parameter.Value.Value);
                var currentEfficiency = calculateWorkValue * setup.ProductionWeight;
                resultEfficiency += currentEfficiency;
                
                var calculateTargetValue = _productionModule.SituationParameters.CalculateValueOnLine(setup.MinValue, setup.MaxValue, setup.Value, _productionModule.ProcessSettings[parameter.Key]);
                var currentTargetValue = calculateTargetValue * setup.ProductionWeight;
                targetEfficiency += currentTargetValue;
            }
            
            _productionModule.SituationParameters.ResultingReactionCoef = resultEfficiency;
            // Higher efficiency shortens the cycle: a coefficient of 0 gives 30, 0.5 gives 20, and
            // 1 gives 10. Mathf.Lerp clamps its third argument, so values outside 0 to 1 stay
            // between 10 and 30.
            _productionModule.SituationParameters.ResultingReactionTime = Mathf.Lerp(30, 10, _productionModule.SituationParameters.ResultingReactionCoef);
            _productionModule.SituationParameters.TargetReactionCoef = targetEfficiency;
        }

        private bool HasAnyParamInLimitZone()
        {
            foreach (var parameter in _productionModule.SituationParameters.Parameters)
            {
                var value = parameter.Value.Value;
                var setup = _productionModel.GetParameterSetup(parameter.Key);
                
                // The bounds themselves count as inside the range; the first parameter outside it
                // returns true.
                if (value < setup.WorkMinValue ||
                    value > setup.WorkMaxValue)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
