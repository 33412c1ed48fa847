/*
 * Operates on buttons addressed by string id. It covers activation, colour, fill value, background
 * visibility, label text, adding and removing click listeners, and position, centre and rect
 * lookups. Dev_AddResourcesWindowInteractor uses Subscribe to bind its reward buttons.
 */
using System;
using UnityEngine;

namespace Game.UI
{
  public interface IButtonsProvider
  {
    void Activate(string buttonId, bool value);
    void SetColor(string buttonId, Color color);
    void Fill(string buttonId, float value);
    void ShowBG(string buttonId, bool show);
    void SetText(string buttonId, string text);
    void Subscribe(string buttonID, Action onClick);
    void Unsubscribe(string buttonID, Action onClick);
    void UnsubscribeAllListeners(string buttonID);
    Vector3 GetButtonPosition(string buttonID);
    Vector3 GetButtonCenter(string key);
    RectTransform GetButtonRect(string key);
  }
}
