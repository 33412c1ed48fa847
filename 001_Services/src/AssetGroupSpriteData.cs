/*
 * Specializes the group loader for sprites and re-emits each (sprite, loaded count, total) step on
 * a public command; this forwarding is disposed when Load finishes.
 */
using System;
using UniRx;
using UnityEngine;

namespace Services
{
    public class AssetGroupSpriteData : AssetGroupData<Sprite>
    {
        public readonly ReactiveCommand<(Sprite asset, int, int)> LoadProgressStep;

        public AssetGroupSpriteData(string groupId) : base(groupId)
        {
            LoadProgressStep = new();

            internalLoadProgressStep
                .Subscribe(progressStep => { LoadProgressStep.Execute(progressStep); })
                .AddTo(compositeDisposable);
        }
    }
}
