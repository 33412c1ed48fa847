/*
 * Tutorial step window with a character block, an advice label, a highlight mask over one target,
 * a continue button, and a message panel that can be placed and hidden. Callers set up each part
 * through its own method. The continue button executes CloseCommand, which leaves closing to
 * whoever subscribes to it. Named restriction zones are looked up by key, and two keys are
 * predefined as constants.
 */
using Game.UI;
using Game.Utils;
using UIService;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UniRx;
using Game.Utils.MonoState.Core;

namespace Game.Tutorial
{
    public class UITutorialStepWindow : UISimpleWindow
    {
        [SerializeField] private Image simpleCharacterImage;
        [SerializeField] private Image complexCharacterImage;
        [SerializeField] private TextMeshProUGUI characterName;
        [SerializeField] private TextMeshProUGUI characterStatus;
        [SerializeField] private MonoStateGroup  characterInfoGroup;

        [Space]
        [SerializeField] private TextMeshProUGUI adviceLabel;
        [SerializeField] private HighlightMask highlightMask;
        [SerializeField] private RectTransform highlightZone;

        [SerializeField] private GameObject continueButtonObject;

        [SerializeField] private SerializableDictionary<string,RectTransform> restrictionZones;
        [SerializeField] private MonoStateGroup positionGroup;
        [SerializeField] private GameObject messagePanelGo;

        public const string GameViewOnlyRestrictionZoneKey = "game_view_only";
        public const string ConstructionButtonsZoneKey = "construction_buttons";

        public readonly ReactiveCommand CloseCommand = new ReactiveCommand();

        public void SetCharacterInfo(CharacterDisplayInfo characterInfo)
        {
            // Complex mode (state 1) shows the portrait, name and description; simple mode (state
            // 0) uses a separate image and sets only the portrait.
            if (characterInfo.UseComplexMode)
            {
                characterInfoGroup.State = 1;
                complexCharacterImage.sprite = characterInfo.CharacterPortrait;
                characterName.text = characterInfo.CharacterName;
                characterStatus.text = characterInfo.CharacterDescription;
            }
            else
            {
                characterInfoGroup.State = 0;
                simpleCharacterImage.sprite = characterInfo.CharacterPortrait;
            }
        }

        public void SetText(string text)
        {
            // Null or empty text is ignored, which leaves the label's previous text and enabled
            // state unchanged.
            if (!string.IsNullOrEmpty(text))
            {
                adviceLabel.text = text;
                adviceLabel.enabled = true;
            }
        }

        public void SetupHighlightMask(RectTransform highlightTarget)
        {
            // A null target turns the mask off instead of pointing it at nothing.
            if(highlightTarget != null)
            {
                highlightMask.OnCenterSquareChanged(highlightTarget);
                highlightMask.SetActive(true);
            }
            else
            {
                highlightMask.SetActive(false);
            }
        }

        public void SetupHighlightMask(Rect rect)
        {
            // Moves and resizes the highlightZone transform to the given rect, so the mask can
            // centre on it the same way it does on a UI element.
            highlightZone.sizeDelta = rect.size;
            highlightZone.position = rect.position;
            highlightMask.OnCenterSquareChanged(highlightZone);
            highlightMask.SetActive(true);
        }

        public void StopHighlight() => highlightMask.SetActive(false);
        public void SetContinueButtonVisibility(bool x) => continueButtonObject.SetActive(x);

        public RectTransform GetRestrictionZone(string key) => restrictionZones[key];

        public void PositionMessagePanel(MessagePanelPosition position)
        {
            // Each MessagePanelPosition value maps to the state with the same number through a
            // byte cast.
            positionGroup.State = (byte) position;
        }

        public void SetMessagePanelVisibility(bool x) => messagePanelGo.SetActive(x);

        /// <summary>
        /// UseComplexMode decides whether CharacterName and CharacterDescription are shown at all.
        /// </summary>
        public struct CharacterDisplayInfo
        {
            public bool UseComplexMode;
            public Sprite CharacterPortrait;
            public string CharacterName;
            public string CharacterDescription;
        }

        public void Button_Continue() => CloseCommand.Execute();
    }
}
