/*
 * Guides the player to one required structure in the build menu by sending highlight steps through
 * the injected protocol. Init reads the required structure's category, resolves the two selection
 * entities and the UI provider command, and then subscribes to the selected category and the
 * selected structure. Each category change starts an async wait. For any other category it
 * highlights the required category button inside the category zone, and for the matching category
 * it highlights the structure's build button. All waits share one CancellationTokenSource, which
 * the next category change or Dispose cancels. Selecting the required structure fires
 * OnCompleteCommand and disposes the interactor.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.UI;
using UIService;
using UniRx;
using UnityEngine;

namespace Game.Tutorial
{
    public class BuildingOptionSelectTutorialInteractor : InteractorService.Interactor
    {
        private readonly CommandService.ICommandStorage _commandStorage;
        private readonly ModelService.IModelStorage _modelStorage;
        private readonly EntityService.EntityStorage _entityStorage;

        private readonly DirectInjectProtocol _protocol;

        private string RequiredStructureId => _protocol.RequiredStructureId;
        /// <summary>
        /// Category of the required structure, read from its StructureModel in Init;
        /// OnCategoryChanged compares each selected category against it.
        /// </summary>
        private string _structureCategory;

        private Rect _categoriesContainerRect;
        private Rect _requiredCategoryRect;
        private GetUiElementProviderCommand _getProviderCommand;

        private IBuildingCategorySelectionEntity _categorySelectionEntity;
        private IConstructionSelectionEntity _constructionSelectionEntity;
        

        /// <summary>
        /// Belongs to the wait that is currently running and is null when no wait is pending; it is
        /// replaced on each category change and cleared when a wait finishes or is stopped.
        /// </summary>
        private CancellationTokenSource _currentBuildButtonCts;
        
        public BuildingOptionSelectTutorialInteractor(
            CommandService.ICommandStorage commandStorage, 
            ModelService.IModelStorage modelStorage,
            EntityService.EntityStorage entityStorage,
            DirectInjectProtocol injectProtocol)
        {
            _entityStorage = entityStorage;
            _commandStorage = commandStorage;
            _modelStorage = modelStorage;
            
            _protocol = injectProtocol;
        }
        
        public override void Init()
        {
            base.Init();
            var structureModel = _modelStorage.GetItem<StructureModel>(RequiredStructureId);
            _structureCategory = structureModel.Category;
            _categorySelectionEntity = _entityStorage.GetSingleByType<IBuildingCategorySelectionEntity>();
            _constructionSelectionEntity = _entityStorage.GetSingleByType<IConstructionSelectionEntity>();
            _getProviderCommand = _commandStorage.Get<GetUiElementProviderCommand>();

            // Both callbacks use the fields resolved above, so these subscriptions must come after
            // them.
            _categorySelectionEntity.SelectedCategoryProperty.Subscribe(OnCategoryChanged).AddTo(CompositeDisposable);
            _constructionSelectionEntity.SelectedStructureIdProperty.Subscribe(OnConstructionBuildingChanged).AddTo(CompositeDisposable);
        }

        public override void Dispose()
        {
            StopBuildingButtonAwaitCts();
            base.Dispose();
        }

        private void OnCategoryChanged(string category)
        {
            // Cancels any earlier wait before starting a new one, so only the most recent category
            // decides which button gets highlighted.
            StopBuildingButtonAwaitCts();
            _currentBuildButtonCts = new CancellationTokenSource();
            var token = _currentBuildButtonCts.Token;
            if (category != _structureCategory)
            {
                WaitForCategoryButtons(token).Forget();
            }
            else
            {
                WaitForBuildingsButtons(token).Forget();
            }
        }

        private void OnConstructionBuildingChanged(string structureId)
        {
            if (structureId == RequiredStructureId)
            {
                // Completion is reported first, then Dispose also cancels any pending button wait.
                _protocol.OnCompleteCommand.Execute();
                Dispose();
            }
        }

        private async UniTask WaitForCategoryButtons(CancellationToken token)
        {
            var categoryKey = UIProviderKeys.ToCategoryButtonProviderKey(_structureCategory);
            var categoryProviderGuid = IRectDataProvider.FormProviderGuid(categoryKey);
            var categoryZoneKey = "buildings_category_zone";
            var categoryZoneProviderGuid = IRectDataProvider.FormProviderGuid(categoryZoneKey);

            // Each pass probes both providers, yields one frame and then acts on that probe; the
            // loop ends when both rect providers are registered or the token is cancelled.
            do
            {
                var categoryProviderFound = _entityStorage.HasByGuid(categoryProviderGuid);
                var categoryZoneFound = _entityStorage.HasByGuid(categoryZoneProviderGuid);

                await UniTask.Yield();

                if (categoryProviderFound & categoryZoneFound)
                    break;
            } while (!token.IsCancellationRequested);

            // Waits five more Update frames after the providers appear, then returns if the token
            // was cancelled during the loop or the delay, so no step is shown for a stale
            // category.
            await UniTask.DelayFrame(5, PlayerLoopTiming.Update);

            if (token.IsCancellationRequested)
            {
                return;
            }

            _categoriesContainerRect = _getProviderCommand.GetRectProvider(categoryZoneKey).GetRect();
            _requiredCategoryRect = _getProviderCommand.GetRectProvider(categoryKey).GetRect();

            // The click point sits a quarter of the button height below Rect.position: a rect at
            // (200, 300) with height 80 gives (200, 280), widened to a Vector3 with z 0.
            ShowStep(_requiredCategoryRect.position + _requiredCategoryRect.height * 0.25f * Vector2.down,
                _categoriesContainerRect);
            
            // Reaching this line means the token was not cancelled, so the field still holds this
            // wait's own source, and clearing it stops a later Dispose from cancelling a finished
            // wait.
            _currentBuildButtonCts.Dispose();
            _currentBuildButtonCts = null;
        }

        private async UniTask WaitForBuildingsButtons(CancellationToken token)
        {
            // Same wait-then-highlight sequence as WaitForCategoryButtons, but for the required
            // structure's build button, whose rect serves as both the click target and the
            // highlight zone.
            var buildingKey = UIProviderKeys.ToBuildingConstructButtonProviderKey(RequiredStructureId);
            var fullKeyId = IRectDataProvider.FormProviderGuid(buildingKey);

            do
            {
                var buttonProviderPresent = _entityStorage.HasByGuid(fullKeyId);
                await UniTask.Yield();
                
                if (buttonProviderPresent)
                    break;
            } while (!token.IsCancellationRequested);
            
            await UniTask.DelayFrame(5, PlayerLoopTiming.Update);
            
            if (token.IsCancellationRequested)
                return;
            
            var zoneRect = _getProviderCommand.GetRectProvider(buildingKey).GetRect();

            ShowStep(zoneRect.position + zoneRect.height * 0.25f * Vector2.down, zoneRect);

            _currentBuildButtonCts.Dispose();
            _currentBuildButtonCts = null;
        }

        /// <summary>
        /// Cancels, disposes and nulls the shared source; it does nothing when no wait is running.
        /// </summary>
        private void StopBuildingButtonAwaitCts()
        {
            if (_currentBuildButtonCts != null)
            {
                _currentBuildButtonCts.Cancel();
                _currentBuildButtonCts.Dispose();
                _currentBuildButtonCts = null;
            }
        }
        
        private void ShowStep(Vector3 screenPos, Rect highlightZoneRect) =>
            _protocol.UpdateWindowCommand.Execute(new UpdateAdviceProtocol
            {
                ClickPosition = screenPos,
                HighlightRect = highlightZoneRect
            });

        /// <summary>
        /// Supplied by the creator: the structure to guide to, the command that receives each
        /// highlight step, and the command fired on completion.
        /// </summary>
        public struct DirectInjectProtocol
        {
            public string RequiredStructureId;
            public ReactiveCommand<UpdateAdviceProtocol> UpdateWindowCommand;
            public ReactiveCommand OnCompleteCommand;
        }
    }
}
