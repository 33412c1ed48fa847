/*
 * Shows one building's tech card: header, description, icon, video, a state from the state group,
 * parameter rows, slider cells, input and output resources and electricity labels. A caller fills
 * it through the Set methods, each of which adds another cell to its container rather than
 * replacing one. Every spawned cell's GameObject is recorded in _cells and every slider
 * subscription goes into _cellsDisposable, and Clear ends both. The play button is wired only
 * between Show and Hide and forwards clicks to PlayClickCommand.
 */
using System;
using System.Collections.Generic;
using Game.UI;
using Game.Utils.MonoState.Core;
using TMPro;
using UIService;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Game
{
    /// <summary>
    /// The building's tech card. The window is reused for every building, so the cells it spawns
    /// stay until Clear.
    /// </summary>
    public class UITechCardWindow : UISimpleWindow
    {
        [SerializeField] private ButtonsProvider buttonsProvider;

        [Header("Common")]
        [SerializeField] private TextMeshProUGUI headerLabel;
        [SerializeField] private TextMeshProUGUI descriptionLabel;
        [SerializeField] private Image iconImage;
        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private Button playButton;
        [SerializeField] private MonoStateGroup stateGroup;

        [Header("Parameters")]
        [SerializeField] private RectTransform workingParamsContainer;
        [SerializeField] private UITechCardSmallParamsCellView workingParamsCellPrefab;
        [SerializeField] private RectTransform parametersZone;
        [SerializeField] private UITechCardSettingParamCellView setterCellPrefab;

        [Header("Resources")]
        [SerializeField] private RectTransform inputResourceContainer;
        [SerializeField] private UITechCardInputResourceCellView inputCellPrefab;
        [SerializeField] private RectTransform outputResourceContainer;
        [SerializeField] private UITechCardOutputResourceCellView outputCellPrefab;
        [SerializeField] private GameObject noOutputObject;

        [Header("Electricity")]
        [SerializeField] private TextMeshProUGUI electricityMinLabel;
        [SerializeField] private TextMeshProUGUI electricityMaxLabel;
        [SerializeField] private TextMeshProUGUI electricityCurrentLabel;

        /// <summary>
        /// Raised only while the window is shown, because the play button's listener exists only
        /// between Show and Hide.
        /// </summary>
        public readonly ReactiveCommand PlayClickCommand = new ReactiveCommand();

        /// <summary>
        /// Kept as GameObjects so Clear can destroy every cell, whatever its view type.
        /// </summary>
        private readonly List<GameObject> _cells = new List<GameObject>();
        /// <summary>
        /// Holds the slider and CurrentValue subscriptions of setter cells; Clear empties it and it
        /// stays usable for the next building.
        /// </summary>
        private readonly CompositeDisposable _cellsDisposable = new CompositeDisposable();

        public IButtonsProvider ButtonsProvider => buttonsProvider;
        public RectTransform ParametersZone => parametersZone;
        public RectTransform OutputResourceContainer => outputResourceContainer;

        public override void Show()
        {
            base.Show();
            // Show adds the listener and Hide removes it, so a Show/Hide pair leaves no listener
            // behind.
            playButton.onClick.AddListener(OnPlayClick);
        }

        public override void Hide(Action onHide = null)
        {
            playButton.onClick.RemoveListener(OnPlayClick);
            base.Hide(onHide);
        }

        /// <summary>
        /// Removes the spawned rows and cells and the slider bindings made for them.
        /// </summary>
        public void Clear()
        {
            // The subscriptions end first, so CurrentValue no longer pushes values into cells that
            // are about to be destroyed.
            _cellsDisposable.Clear();
            foreach (var cell in _cells)
            {
                // Unity destroys objects at the end of the frame, so the cells stay in their
                // containers until then.
                Destroy(cell);
            }

            _cells.Clear();
        }

        /// <summary>
        /// A null clip leaves the player unchanged, as in the video pop-up.
        /// </summary>
        public void SetVideoClip(VideoClip clip)
        {
            if (clip != null)
            {
                videoPlayer.clip = clip;
                // Stop before Play makes the clip start from its beginning even if it was already
                // playing.
                videoPlayer.Stop();
                videoPlayer.Play();
            }
        }

        public void SetSpriteIcon(Sprite sprite) => iconImage.sprite = sprite;

        public void SetHeader(string text) => headerLabel.text = text;

        public void SetDescription(string text) => descriptionLabel.text = text;

        /// <summary>
        /// The state group holds one state per ModularStructureStateId, in the enum's order.
        /// </summary>
        public void SetState(ModularStructureStateId stateId) => stateGroup.State = (int)stateId;

        public void SetWorkingParams(string header, string minText, string maxText)
        {
            // Each call adds a row; earlier rows remain until Clear.
            var cell = SpawnCell(workingParamsCellPrefab, workingParamsContainer);
            cell.SetCaptionValue(header);
            cell.SetMinValue(minText);
            cell.SetMaxValue(maxText);
        }

        /// <summary>
        /// The sliders run from 0 to 1 over MinValue..MaxValue: the set slider writes its value in
        /// units into SettedValue, and the current slider follows CurrentValue.
        /// </summary>
        public UITechCardSettingParamCellView SetSetterCell(TechCardSetterParamProtocol protocol)
        {
            var cell = SpawnCell(setterCellPrefab, parametersZone);
            cell.SetHeader(protocol.Header);
            cell.SetMinValue(FormatValue(protocol.MinValue, protocol.Postfix));
            cell.SetMaxValue(FormatValue(protocol.MaxValue, protocol.Postfix));

            // Read once here to place the slider; later changes come from the slider itself.
            var settedValue = protocol.SettedValue.Value;
            // Mathf.InverseLerp clamps to 0..1, e.g. MinValue 0, MaxValue 200 and a set value of
            // 50 give 0.25.
            cell.SetSettedValue(Mathf.InverseLerp(protocol.MinValue, protocol.MaxValue, settedValue),
                FormatValue(settedValue, protocol.Postfix));

            cell.OnSettedSliderChangeCommand
                .Subscribe(normalizedValue =>
                {
                    // Maps the slider back to units, e.g. 0.25 over 0..200 gives 50; the unrounded
                    // value is stored and only the text is rounded.
                    var value = Mathf.Lerp(protocol.MinValue, protocol.MaxValue, normalizedValue);
                    protocol.SettedValue.Value = value;
                    cell.SetSettedText(FormatValue(value, protocol.Postfix));
                })
                .AddTo(_cellsDisposable);

            // Each CurrentValue emission moves the current slider with the same mapping as the set
            // slider.
            protocol.CurrentValue
                .Subscribe(value =>
                {
                    cell.SetCurrentValue(Mathf.InverseLerp(protocol.MinValue, protocol.MaxValue, value),
                        FormatValue(value, protocol.Postfix));
                })
                .AddTo(_cellsDisposable);

            // Returned so the caller can still reach the cell after it is filled.
            return cell;
        }

        public UITechCardInputResourceCellView SetInputCell(Sprite icon, string countText, string resourceId)
        {
            var cell = SpawnCell(inputCellPrefab, inputResourceContainer);
            cell.SetIconSprite(icon);
            cell.SetCountText(countText);
            cell.SetResourceId(resourceId);
            return cell;
        }

        public void SetOutputCell(Sprite icon, string countText, ProductionModule module, int volume, string resourceId)
        {
            var cell = SpawnCell(outputCellPrefab, outputResourceContainer);
            cell.SetIconSprite(icon);
            cell.SetCountText(countText);
            cell.SetResourceId(resourceId);
            // The module and volume are passed to the cell together with the icon and count.
            cell.SetProductionModule(module, volume);
        }

        /// <summary>
        /// Toggled independently of the output cells; the caller decides when no output applies.
        /// </summary>
        public void SetNoOutput(bool value) => noOutputObject.SetActive(value);

        public void SetElectricityMinValue(string text) => electricityMinLabel.text = text;

        public void SetElectricityMaxValue(string text) => electricityMaxLabel.text = text;

        public void SetElectricityCurrentValue(string text) => electricityCurrentLabel.text = text;

        private T SpawnCell<T>(T prefab, Transform container) where T : MonoBehaviour
        {
            var cell = Instantiate(prefab, container);
            // Recorded so Clear destroys it with the others.
            _cells.Add(cell.gameObject);
            return cell;
        }

        /// <summary>
        /// The "0" format rounds to a whole number, e.g. 49.6 with postfix "%" gives "50 %".
        /// </summary>
        private static string FormatValue(float value, string postfix) => $"{value:0} {postfix}";

        private void OnPlayClick()
        {
            PlayClickCommand.Execute();
        }
    }
}
