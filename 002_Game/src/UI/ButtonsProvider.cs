/*
 * Maps string ids to serialized ButtonInfo entries and sets a button's interactable flag, label
 * color or text, fill amount and background visibility by id; the setters return quietly for ids
 * missing from buttonsInfo. Subscribe records every click handler per id in _subscriptions and
 * also adds it to the button's onClick, so Unsubscribe, UnsubscribeAllListeners and
 * ClearSubscriptions can remove the handlers later. When clearSubscriptionOnDisable is set,
 * disabling the component drops the recorded handlers. The position getters read the button's
 * transform directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Game.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.UI
{
    public class ButtonsProvider : MonoBehaviour, IButtonsProvider
    {
        [SerializeField] private bool clearSubscriptionOnDisable = true;
        /// <summary>
        /// Starts with a "close" entry that holds a default ButtonInfo, to be filled in the
        /// Inspector.
        /// </summary>
        [SerializeField] private SerializableDictionary<string, ButtonInfo> buttonsInfo = new()
        {
            {"close", default}
        };

        /// <summary>
        /// Handlers recorded per button id, kept apart from onClick so they can be found and
        /// removed later.
        /// </summary>
        private readonly ConcurrentDictionary<string, HashSet<UnityAction>> _subscriptions =
            new ConcurrentDictionary<string, HashSet<UnityAction>>();

        public void Activate(string buttonId, bool value)
        {
            if (!buttonsInfo.TryGetValue(buttonId, out var info))
                return;
            
            info.button.interactable = value;

            if (info.noAutoChangeStateGroup)
            {
            }
        }

        public void SetColor(string buttonId, Color color)
        {
            if (!buttonsInfo.TryGetValue(buttonId, out var info))
                return;
            
            if (info.label == null)   return;
            
            info.label.color = color;
        }

        public void Fill(string buttonId, float value)
        {
            if (!buttonsInfo.TryGetValue(buttonId, out var info))
                return;

            info.fillImage.fillAmount = value;
        }

        public void ShowBG(string buttonId, bool show)
        {
            if (!buttonsInfo.TryGetValue(buttonId, out var info))
                return;
            
            if (info.bgImage == null)   return;

            info.bgImage.gameObject.SetActive(show);
        }

        public void SetText(string buttonId, string text)
        {
            if (!buttonsInfo.TryGetValue(buttonId, out var info))
                return;
            
            if (info.label == null)   return;

            info.label.text = text;
        }

        public void Subscribe(string buttonID, Action onClick)
        {
            // TryAdd keeps an existing set, so repeated subscriptions under one id share it.
            _subscriptions.TryAdd(buttonID, new HashSet<UnityAction>());

            _subscriptions[buttonID].Add(onClick.Invoke);
            
            // A handler for an id with no button entry is still recorded, but it is not attached
            // to any button.
            if (buttonsInfo.TryGetValue(buttonID, out var buttonInfo))
            {
                buttonInfo.button.onClick.AddListener(onClick.Invoke);
            }
        }

        public void Unsubscribe(string buttonID, Action onClick)
        {
            if (!_subscriptions.ContainsKey(buttonID))
                return;

            // A fresh onClick.Invoke delegate equals the stored one because both bind the same
            // Action instance and method, so this lookup and the removal match what Subscribe
            // added.
            if (!_subscriptions[buttonID].Contains(onClick.Invoke))
                return;
            
            _subscriptions[buttonID].Remove(onClick.Invoke);
            
            if (buttonsInfo.TryGetValue(buttonID, out var buttonInfo))
            {
                buttonInfo.button.onClick.RemoveListener(onClick.Invoke);
            }
        }

        public void UnsubscribeAllListeners(string buttonID)
        {
            if (!_subscriptions.TryGetValue(buttonID, out var subscription))
            {
                return;
            }
            
            subscription.Clear();
            
            if (buttonsInfo.TryGetValue(buttonID, out var buttonInfo))
            {
                // RemoveAllListeners clears every runtime listener on the button, including
                // listeners not added through Subscribe.
                buttonInfo.button.onClick.RemoveAllListeners();
            }
        }

        public Vector3 GetButtonPosition(string key)
        {
            var t = buttonsInfo[key].button.transform;

            return t.position;
        }

        public Vector3 GetButtonCenter(string key)
        {
            var t = buttonsInfo[key].button.transform;
            // Maps the rect's local center into world space, which differs from transform.position
            // whenever the pivot is not centered.
            return t.TransformPoint(t.GetComponent<RectTransform>().rect.center);
        }
        
        public RectTransform GetButtonRect(string key)
        {
            return (RectTransform)buttonsInfo[key].button.transform;
        }
        
        private void OnDisable()
        {
            if (clearSubscriptionOnDisable)
                ClearSubscriptions();
        }

        public void ClearSubscriptions()
        {
            // Walks buttonsInfo, so handlers recorded under ids that have no button entry stay in
            // _subscriptions.
            foreach (var buttonInfo in buttonsInfo)
            {
                if (_subscriptions.TryGetValue(buttonInfo.Key, out var actions))
                {
                    foreach (var action in actions)
                    {
                        buttonInfo.Value.button.onClick.RemoveListener(action);
                    }
                }
                
                _subscriptions.TryRemove(buttonInfo.Key, out _);
            }
        }
    }
}
