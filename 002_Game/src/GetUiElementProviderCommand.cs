/*
 * Looks up, registers and awaits UI element providers kept as entities, each under a guid formed
 * from an element key. Rect providers and button position providers form their guids through their
 * own interface, and registration returns the IDisposable that RegisterTemporalEntity gives back.
 */
using System;
using System.Threading;
using CommandService;
using Cysharp.Threading.Tasks;
using EntityService;
using Game.UI;
using Game.Utils;
using UnityEngine;

namespace Game
{
    public class GetUiElementProviderCommand : Command
    {
        public override string Id => "GetUiElementProviderCommand";
        
        private readonly EntityStorage _entityStorage;
        
        public GetUiElementProviderCommand(EntityStorage entityStorage)
        {
            _entityStorage = entityStorage;
        }
        
        public IButtonPositionProvider GetButtonPositionProvider(string elementId)
        {
            // The as cast yields null when the entity under that guid is not a button position
            // provider.
            return _entityStorage.GetByGuid(IButtonPositionProvider.FormProviderGuid(elementId)) as IButtonPositionProvider;
        }

        public IRectDataProvider GetRectProvider(string key)
        {
            return _entityStorage.GetByGuid(IRectDataProvider.FormProviderGuid(key)) as IRectDataProvider;
        } 
        
        public IDisposable RegisterRectProvider(string elementGuid, RectTransform rectTransform)
        {
            // This overload forms the guid from elementGuid, while the next one registers the
            // provider under whatever guid it already has.
            return _entityStorage.RegisterTemporalEntity<IRectDataProvider>(new ElementRectProvider(IRectDataProvider.FormProviderGuid(elementGuid), rectTransform));
        }
        
        public IDisposable RegisterRectProvider(IRectDataProvider provider)
        {
            return _entityStorage.RegisterTemporalEntity<IRectDataProvider>(provider);
        }

        public IDisposable RegisterPositionProvider(string elementGuid, Func<Vector3> getPositionFunc)
        {
            return _entityStorage.RegisterTemporalEntity<IButtonPositionProvider>( 
                new ButtonPositionProvider(elementGuid, getPositionFunc));
        }

        public async UniTask<bool> TryAwaitRectProvider(string key, CancellationToken token)
        {
            string fullKey = IRectDataProvider.FormProviderGuid(key);
            do
            {
                // Presence is checked before yielding, so the loop ends one frame after the
                // provider is seen or cancellation is noticed.
                bool elementPresent = _entityStorage.HasByGuid(fullKey);
                await UniTask.Yield();
                if(token.IsCancellationRequested || elementPresent)
                    break;
            } 
            while(true);

            // The five-frame wait runs even after cancellation, and the result is false whenever
            // the token is cancelled by its end.
            await UniTask.DelayFrame(5);
            return !token.IsCancellationRequested;
        }
    }
}
