/*
 * Shared flow for the tech card tutorials. OnEnter centres the camera on the building, shows the
 * subclass's opening message pointing at it, and starts WaitForParametersWindow. That method keeps
 * a click advice on the building until the tech card window exists, then walks each settable
 * production parameter, guiding its slider toward TargetParameterCf. When every slider is within
 * 0.1 of the target, OnParametersSet lets the subclass finish, usually through EndTutorial, and a
 * token source cancelled in Exit stops the loops.
 */
using System.Threading;
using Game.UI;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UniRx;

namespace Game.Tutorial
{
	public abstract class TechCardTutorialBase : TutorialState
	{
		public override bool CameraLockRequired => true;

		/// <summary>
		/// Target slider position as a fraction of the parameter's range, 0 at the minimum and 1 at
		/// the maximum; every settable parameter is guided toward it.
		/// </summary>
		public abstract float TargetParameterCf { get; }

		protected abstract ModularStructure ConstructedBuilding { get; }

		protected readonly CommandService.ICommandStorage _commandStorage;
		protected readonly ModelService.IModelStorage _modelStorage;
		
		protected CancellationTokenSource _cancellationTokenSource;

		protected UITutorialStepWindow.CharacterDisplayInfo _characterDisplayInfo;

		protected GetUiElementProviderCommand _getUiProviderCommand;
		protected Camera _camera;
		/// <summary>
		/// World position of the building, captured on entry and re-projected each frame while
		/// waiting for the window so the click advice follows the camera.
		/// </summary>
		protected Vector3 _constructedBuildingPos;

		public TechCardTutorialBase(InjectProtocol injectProtocol, CommandService.ICommandStorage commandStorage, 
			ModelService.IModelStorage modelStorage, TutorialStateMachine stateMachine) : base(injectProtocol, stateMachine)
		{
			_commandStorage = commandStorage;
			_modelStorage = modelStorage;
		}

		protected override async void OnEnter()
		{
			_cancellationTokenSource = new CancellationTokenSource();

			var cameraEntity = EntityStorage.GetSingleByType<CameraEntity>();
			_camera = cameraEntity.Camera;
			_constructedBuildingPos = ConstructedBuilding.StructureView.Transform.position;
			cameraEntity.SetLookPosition(_constructedBuildingPos);
			
			_getUiProviderCommand = _commandStorage.Get<GetUiElementProviderCommand>();

			_characterDisplayInfo = GetTutorialCharacterInfo();

			// The building is projected to the screen only after one frame has passed since the
			// camera was pointed at it.
			await UniTask.DelayFrame(1);

			var clickPos = _camera.WorldToScreenPoint(_constructedBuildingPos);
			ShowInitialMessage(clickPos);
			
			WaitForParametersWindow().Forget();
		}

		protected abstract void ShowInitialMessage(Vector2 clickPos);
		protected abstract void OnParametersSet();

		public override void Exit()
		{
			base.Exit();
			_cancellationTokenSource.Cancel();
			_cancellationTokenSource.Dispose();
		}

		protected async UniTask WaitForParametersWindow()
		{
			var key = "tech_card_window";
			var fullKey = IRectDataProvider.FormProviderGuid(key);

			var token = _cancellationTokenSource.Token;
			var keyFound = false;
			
			// Each pass re-projects the building and redraws the click advice without stopping the
			// advice interactor, then yields; the key is checked before the yield, so the loop
			// ends one frame after the window appears.
			do
			{
				var clickPos = _camera.WorldToScreenPoint(_constructedBuildingPos);
			
				ShowClickAtPoint(clickPos, stopAdviceInteractor: false);
			
				keyFound = EntityStorage.HasByGuid(fullKey);
				
				await UniTask.Yield();
			} while (!keyFound && !token.IsCancellationRequested);
			
			// A cancelled loop ends here; the window key may not exist at that point.
			if (token.IsCancellationRequested)
				return;
			
			var parametersZone = _getUiProviderCommand.GetRectProvider(key).GetRect();
			ShowStep(new TutorialStepInteractor.DisplayProtocol
			{
				NoMessagePanel = true,
				HighlightZone = parametersZone
			});
			
			var productionModel = _modelStorage.GetItem<ProductionModel>(ConstructedBuilding.ModelId);
			var productionModule = ConstructedBuilding.Modules[StructureModuleType.Production] as ProductionModule;

			var processSettings = productionModule.ProcessSettings;
			
			// Parameters are handled in the model's order; non-settable ones are skipped, and a
			// missing slider rect or a cancellation abandons the rest without calling
			// OnParametersSet.
			foreach (var parameter in productionModel.InitialParameters)
			{
				if(!parameter.Parameter.IsSettableParameter())
					continue;
				
				var sliderZoneKey = UIProviderKeys.ToTechCardParameterLineKey(parameter.Parameter.ToString());
				
				keyFound = await _getUiProviderCommand.TryAwaitRectProvider(sliderZoneKey, token);

				if (!keyFound)
					return;

				await UniTask.DelayFrame(1);

				if (token.IsCancellationRequested)
					return;
				
				var zone = _getUiProviderCommand.GetRectProvider(sliderZoneKey).GetRect();
				var targetParameter = TargetParameterCf;
					
				var scaleFactor = UiService.GetUIRoot.GetComponentInChildren<Canvas>().scaleFactor;
				// Worked example: with coefficient 0.8, width 200 and scale 1.5, the target lies
				// 1.5 × 200 × 0.3 = 90 pixels right of zone.position.
				var targetPos = zone.position + 
				                scaleFactor * zone.width * (targetParameter - 0.5f) * Vector2.right;
				
				// Each value change redraws the step with a hand whose start is recomputed from
				// the current value and moves toward the fixed target.
				var currentNormalizedValueProperty = new FloatReactiveProperty();

				currentNormalizedValueProperty.Subscribe(normalizedValue =>
				{
					ShowStep(new TutorialStepInteractor.DisplayProtocol
					{
						NoMessagePanel = true,
						HighlightZone = zone,
						HandAdviceInfo = new TutorialHandAdviceInfo(
							() => zone.position + 
							      scaleFactor * zone.width * 
							      (currentNormalizedValueProperty.Value - 0.5f) * Vector2.right,
							targetPos)
					});
				});

				// Polling ends when the value is within 0.1 of the target, for example between 0.4
				// and 0.6 for a target of 0.5.
				var range = parameter.MaxValue - parameter.MinValue;
				do
				{
					// The setting's place in its range, 0 at MinValue and 1 at MaxValue.
					currentNormalizedValueProperty.Value = (processSettings[parameter.Parameter] - parameter.MinValue) / range;
					
					await UniTask.Yield();
				} while (Mathf.Abs(currentNormalizedValueProperty.Value - targetParameter) > 0.1f && !token.IsCancellationRequested);

				// The advice is stopped and the property disposed for each parameter before moving
				// on or returning.
				StopAdviceInteractor();
				
				currentNormalizedValueProperty.Dispose();

				if (token.IsCancellationRequested)
					return;
			}
			
			OnParametersSet();
		}

		/// <summary>
		/// Closes modal windows through the message broker, then advances the state machine.
		/// </summary>
		protected void EndTutorial()
		{
			MessageBroker.Default.Publish(new CloseAllModalWindowMessage());
			MoveNext();
		}
	}
}
