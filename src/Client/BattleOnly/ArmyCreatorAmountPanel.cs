/*
 * Drives the amount picker for one troop entry: a slider and a text field kept in step, capped by
 * how many troops the player's resources can pay for. SetupValues must run before Show, since it
 * stores the maximum size, the resource handler and the costs that Show reads. Show works out the
 * affordable cap and places a limit message along the slider. Slider changes play a direction
 * sound and push the rounded value to the input field, the troop entry and the resource handler's
 * total, while typed input is clamped to the cap and written into the slider.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Economy;
using static SongsOfConquest.Common.Economy.Cost;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;
using TMPro;
using Fennelia.Sound;

namespace SongsOfConquest.Client.BattleOnly
{
    public class ArmyCreatorAmountPanel : MonoBehaviour
    {
        [SerializeField] private ArmyCreatorTroopEntry _entry;

        [SerializeField] private ArmyCreatorResourceHandler _armyCreatorResourceHandler;

        [SerializeField] private UIButton _amountPanelArea;

        [SerializeField] private UISlider _slider;
        [SerializeField] private GameObject _limitMessage;
        [SerializeField] private UITextMesh _limitMessageText;

        [SerializeField] private CostEntry _goldCost;
        [SerializeField] private CostEntry _exoticCost;

        [SerializeField] private UITextMesh _maxSizeText;

        [SerializeField] private UITextMeshInputField _amountInputField;

        [Inject] private ILocalizationHandler _localisationHandler;
        
        [Inject] private ISoundManager _soundManager;

        /// <summary>
        /// Last rounded slider value handled, so change events that round to the same whole number
        /// are ignored.
        /// </summary>
        private int _sliderValue;

        private int _currentTroopSize;
        private int _maxTroopSize;

        /// <summary>
        /// Set to true in SetupValues when the second cost entry has a nonzero amount; SetupValues
        /// only ever sets it to true.
        /// </summary>
        bool _hasExoticCost;

        /// <summary>
        /// Subscriptions made here are removed in OnDestroy.
        /// </summary>
        private void Start()
        {
            _amountPanelArea.OnHoverExit += HandleHoverExit;
            _slider.OnSliderValueChanged += HandleSliderChanged;
            _amountInputField.OnInputFieldChanged += HandleAmountInputChanged;
        }

        private void OnDestroy()
        {
            _amountPanelArea.OnHoverExit -= HandleHoverExit;
            _slider.OnSliderValueChanged -= HandleSliderChanged;
            _amountInputField.OnInputFieldChanged -= HandleAmountInputChanged;
        }

        /// <summary>
        /// Pins both min value and min limit to zero and both max value and max limit to the full
        /// size; Show later narrows only the max limit. The cost list is read by position, gold at
        /// the Gold enum's index and the other resource at index 1. It ends by running the input
        /// handler so the shown amount is clamped and the slider moved to match.
        /// </summary>
        public void SetupValues(int currentTroopSize, int maxTroopSize, ArmyCreatorResourceHandler armyCreatorResourceHandler, List<CostEntry> allCosts)
        {
            _currentTroopSize = currentTroopSize;
            _maxTroopSize = maxTroopSize;
            
            _slider.SliderMinValue = 0;
            _slider.SliderMinLimit = 0;
            
            _slider.SliderMaxValue = _maxTroopSize;
            _slider.SliderMaxLimit = _maxTroopSize;

            _maxSizeText.text = "/" + _maxTroopSize.ToString();

            _amountInputField.InputFieldValue = _currentTroopSize.ToString();

            _armyCreatorResourceHandler = armyCreatorResourceHandler;
            
            _goldCost = allCosts[(int)ResourceType.Gold];
            _exoticCost = allCosts[1];
            
            if (_exoticCost.Amount != 0)
            {
                _hasExoticCost = true;
            }
            
            _limitMessage.SetActive(false);
            
            HandleAmountInputChanged(_amountInputField);
        }

        /// <summary>
        /// Takes the smaller of the affordable counts for each cost, adds the troops already held
        /// and caps the result at the maximum size. Example: gold affords 4, the other resource
        /// affords 6, current size is 3 and maximum is 10, giving min(4, 6) + 3 = 7 as the slider's
        /// max limit.
        /// </summary>
        public void Show(int troopSize)
        {
            _currentTroopSize = troopSize;
        
            var resourcesGoldAmount = _armyCreatorResourceHandler.CanAffordTroopSize(ResourceType.Gold, _maxTroopSize, _goldCost.Amount);
            // Without a second cost this large value leaves the gold count as the minimum in
            // practice.
            var resourcesExoticAmount = 99999;

            if (_hasExoticCost)
            {
                resourcesExoticAmount = _armyCreatorResourceHandler.CanAffordTroopSize(_exoticCost.Type, _maxTroopSize, _exoticCost.Amount);
            }

            var troopSizeSliderLimit = Mathf.Min(resourcesGoldAmount, resourcesExoticAmount);
            
            // Names the resource quoted in the limit message; when both counts are equal, gold is
            // chosen.
            var resource = troopSizeSliderLimit == resourcesGoldAmount ? new Resource(ResourceType.Gold, 0) : new Resource(_exoticCost.Type, 0);
            

            if (troopSizeSliderLimit == resourcesGoldAmount)
            {
                resource = new Resource(ResourceType.Gold, 0);
            }
            
            // The affordable count is added to the troops already held to give an absolute cap on
            // the slider.
            troopSizeSliderLimit += _currentTroopSize;
            
            _slider.SliderMaxLimit = Mathf.Min(troopSizeSliderLimit, _maxTroopSize);
            
            // The message appears only when the troop is not yet full and resources, not the
            // maximum size, set the cap.
            if (_currentTroopSize != _maxTroopSize && _slider.SliderMaxLimit != _maxTroopSize)
            {
                var sliderSizeZ = _slider.GetComponent<RectTransform>().sizeDelta.x;

                // Maps the limit's share of the maximum onto the slider width, then subtracts half
                // the width so the offset is measured from the slider's centre.
                var limitPositionX = _slider.SliderMaxLimit / _maxTroopSize * sliderSizeZ - sliderSizeZ / 2.0f;

                _limitMessageText.text = $"{_localisationHandler.GetText("BattleOnly/ArmyCreator/TroopSelect/ResourceLimit")} <b>{_slider.SliderMaxLimit} </b> ({_localisationHandler.GetText(resource.GetLocalizationKey())})";
                _limitMessage.SetActive(true);
            
                _limitMessage.transform.localPosition = new Vector3(limitPositionX, _limitMessage.transform.localPosition.y, _limitMessage.transform.localPosition.z);
            }
        
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            // Show only turns the limit message on inside its branch, so it is hidden here to keep
            // a stale message from showing on the next Show.
            _limitMessage.SetActive(false);

            gameObject.SetActive(false);
        }

        private void HandleHoverExit(IUIButton button)
        {
            Hide();
        }
        
        private void HandleSliderChanged(IUISlider slider)
        {
            // Slider positions are rounded to whole troops; a change that rounds to the stored
            // value does nothing.
            var sliderValue = Mathf.RoundToInt(slider.SliderValue);

            if (sliderValue == _sliderValue)
            {
                return;
            }

            // Direction compares the raw slider value with the last rounded value to pick the
            // increase or decrease sound.
            if (Math.Abs(slider.SliderValue - _sliderValue) > 1e-06f)
            {
                if (slider.SliderValue > _sliderValue)
                {
                    _soundManager.PostEvent("Common_SliderIncrease");
                }
                else if (slider.SliderValue < _sliderValue)
                {
                    _soundManager.PostEvent("Common_SliderDecrease");
                }
            }
            
            // The entry's costs and size are updated before the resource handler recalculates its
            // total.
            _sliderValue = sliderValue;
            
            _amountInputField.InputFieldValue = _sliderValue.ToString();

            _entry.UpdateCostValues(_sliderValue);

            _entry.UpdateTroopSize(_sliderValue);

            _armyCreatorResourceHandler.RecalculateTotalCost();
        }

        /// <summary>
        /// Text that does not parse as a number is left as typed. A parsed value above the slider's
        /// max limit is lowered to it and written back into the field; the slider is only set when
        /// it holds a different value.
        /// </summary>
        private void HandleAmountInputChanged(IUITextMeshInputField inputField)
        {
            if (float.TryParse(inputField.InputFieldValue, out var inputValue))
            {
                inputValue = inputValue < _slider.SliderMaxLimit ? inputValue : _slider.SliderMaxLimit;

                inputField.InputFieldValue = inputValue.ToString();
                
                if (_slider.SliderValue == inputValue)
                {
                    return;
                }
                
                _slider.SliderValue = inputValue;
            }
        }       
    }
}
