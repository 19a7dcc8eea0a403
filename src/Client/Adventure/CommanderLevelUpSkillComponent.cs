/*
 * A Unity UI card that shows one skill offered on a commander level-up, as either a normal or a
 * power skill. Setup stores the skill, turns on the matching slot and corner set, makes the button
 * clickable and starts a delayed reveal coroutine. SetupInactive fills only the texts and leaves
 * the card unclickable. Hover events and GamepadSetSelected fade the selection frame, the panel
 * and the visible slot in or out, and a click passes the stored skill to OnClicked. OnEnable and
 * OnDisable attach and detach the button handlers, so they are only attached while the object is
 * enabled.
 */
using System;
using System.Collections;
using DG.Tweening;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Skills;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Color = UnityEngine.Color;

namespace SongsOfConquest.Client.Adventure
{
    public class CommanderLevelUpSkillComponent : MonoBehaviour
    {
        /// <summary>
        /// Set only by Setup. SetupInactive leaves it unchanged, and HandleClick passes it on.
        /// </summary>
        private SkillReference _skill;
        public SkillReference Skill => _skill;
        
        [Inject] private Fennelia.Sound.ISoundManager _soundManager;
        /// <summary>
        /// Public delegate field. HandleClick invokes it only when a listener is assigned.
        /// </summary>
        public Action<SkillReference> OnClicked;
        
        [SerializeField] private UITextMesh _headerText;
        [SerializeField] private UITextMesh _descriptionText;
        [SerializeField] private UITextMesh _skillLevelText;
        [SerializeField] private UIButton _button;
        [SerializeField] private Image _frame;
        [SerializeField] private Image _selectedPanel;
        [SerializeField] private CanvasGroup _topImage;
        [SerializeField] private CanvasGroup _selectedImageFrame;
        [SerializeField] private SkillComponentSkillSlot _normalSkill;
        [SerializeField] private SkillComponentSkillSlot _powerSkill;
        [SerializeField] private GameObject _normalCorners;
        [SerializeField] private GameObject _powerCorners;
        
        [SerializeField] private UnityEngine.Animation _levelUpRevealAnimation;
        /// <summary>
        /// Seconds the reveal coroutine waits before it plays the animation and shows the top image
        /// and the description.
        /// </summary>
        [SerializeField] private float _animationDelay;
        [SerializeField] private Image _animationGlow;
        /// <summary>
        /// Used on the selection frame only for power skills; normal skills get white.
        /// </summary>
        [SerializeField] private Color _selectedFrameColor = Color.white;
        [SerializeField] private Color _powerFrameColor = Color.white;

        private void OnEnable()
        {
            _button.OnClicked += HandleClick;
            _button.OnHoverEnter += HandleHoverEnter;
            _button.OnHoverExit += HandleHoverExit;

            // Every enable resets the card to its unselected look. The top image and the
            // description stay transparent until the reveal coroutine sets them to 1.
            _selectedImageFrame.alpha = 0;
            
            _normalSkill.gameObject.SetActive(true);
            _powerSkill.gameObject.SetActive(false);
            _normalCorners.SetActive(true);
            _powerCorners.SetActive(false);
            _topImage.alpha = 0;
            _descriptionText.alpha = 0;
        }

        private void OnDisable()
        {
            _button.OnClicked -= HandleClick;
            _button.OnHoverEnter -= HandleHoverEnter;
            _button.OnHoverExit -= HandleHoverExit;
            
            _button.SetInputIcon(null);
        }

        private void HandleHoverEnter(IUIButton obj)
        {
            // Hovering over an inactive card does nothing, but hover exit still runs its
            // fade-outs.
            if (!_button.Interactable) { return; }
            
            float transitionDuration = 0.2f;
            // The isActiveAndEnabled checks make sure only the slot that Setup switched on gets
            // faded.
            if (_powerSkill.isActiveAndEnabled) { _powerSkill.FadeIn(transitionDuration); }
            if (_normalSkill.isActiveAndEnabled) { _normalSkill.FadeIn(transitionDuration); }

            _selectedImageFrame.DOFade(1, 0.1f);
            // The panel only rises to an alpha of 0.01, the same target GamepadSetSelected uses
            // when selected.
            _selectedPanel.DOFade(0.01f, 0.16f);
            
            _soundManager.PostEvent("Adventure_LevelUpMenuSelectSkill");
        }        
        
        private void HandleHoverExit(IUIButton obj)
        {
            float transitionDuration = 0.2f;
            if (_powerSkill.isActiveAndEnabled) { _powerSkill.FadeOut(transitionDuration); }
            if (_normalSkill.isActiveAndEnabled) { _normalSkill.FadeOut(transitionDuration); }

            _selectedImageFrame.DOFade(0, 0.1f);
            _selectedPanel.DOFade(0, 0.2f);
        }

        private void HandleClick()
        {
            OnClicked?.Invoke(_skill);
        }

        public void SetupInactive(string headerText, string skillLevelText, string descriptionText)
        {
            _headerText.Text = headerText;
            _skillLevelText.Text = skillLevelText;
            _descriptionText.Text = descriptionText;

            // Turns the card into an unclickable placeholder. The reveal object is switched off,
            // the visible slot is hidden, and the button's CanvasGroup, if it has one, goes fully
            // transparent.
            _button.Interactable = false;
            
            _levelUpRevealAnimation.gameObject.SetActive(false);
            
            if (_powerSkill.isActiveAndEnabled) { _powerSkill.Hide(); }
            if (_normalSkill.isActiveAndEnabled) { _normalSkill.Hide(); }
            
            _normalCorners.SetActive(true);
            _powerCorners.SetActive(false);
            _descriptionText.alpha = 1;
            // The description shows at once here because no reveal coroutine runs to set it.
            _topImage.alpha = 0;
            
            _topImage.gameObject.SetActive(false);
            // GetComponent returns null when there is no CanvasGroup, and Unity's bool conversion
            // then skips the alpha change.
            if (_button.GetComponent<CanvasGroup>())
            {
                _button.GetComponent<CanvasGroup>().alpha = 0;
            }

            _button.Interactable = false;
        }

        public void Setup(string headerText, Sprite skillIcon, string skillLevelText, string descriptionText, bool isPowerSkill, SkillReference skill)
        {
            // Stored first so that any click after Setup reports this skill.
            _skill = skill;
            
            _levelUpRevealAnimation.gameObject.SetActive(true);
            _headerText.Text = headerText;
            _skillLevelText.Text = skillLevelText;
            _descriptionText.Text = descriptionText;

            // Afterwards only one of the two slots is active, which is what the isActiveAndEnabled
            // checks in hover and gamepad selection depend on.
            if (isPowerSkill)
            {
                _normalSkill.gameObject.SetActive(false);
                _powerSkill.gameObject.SetActive(true);

                _powerSkill.Setup(skillIcon);
                _normalCorners.SetActive(false);
                _powerCorners.SetActive(true);
                // Assumes the selection frame object carries an Image component.
                _selectedImageFrame.gameObject.GetComponent<Image>().color = _selectedFrameColor;
                _frame.color = _powerFrameColor;
            }
            else
            {
                _powerSkill.gameObject.SetActive(false);
                _normalSkill.gameObject.SetActive(true);

                _normalSkill.Setup(skillIcon);
                _normalCorners.SetActive(true);
                _powerCorners.SetActive(false);
                _selectedImageFrame.gameObject.GetComponent<Image>().color = Color.white;
                _frame.color = Color.white;
            }
            
            // A zero-length fade resets the panel immediately, in case an earlier hover left it at
            // 0.01.
            _selectedPanel.DOFade(0, 0);
            _topImage.gameObject.SetActive(true);
            if (_button.GetComponent<CanvasGroup>())
            {
                _button.GetComponent<CanvasGroup>().alpha = 1;
            }

            _button.Interactable = true;
            // Each call to Setup starts its own coroutine.
            StartCoroutine(PlayRevealAnimationWithDelay());
        }

        private IEnumerator PlayRevealAnimationWithDelay()
        {
            yield return new WaitForSeconds(_animationDelay);
            _levelUpRevealAnimation.Play();
            // DOKill stops any glow tween still running, so repeated reveals do not stack. Two
            // yoyo loops take the glow up to 1 and back to its starting alpha, 0.12 seconds each
            // way.
            _animationGlow.DOKill();
            _animationGlow.DOFade(1, 0.12f).SetEase(Ease.OutSine).SetLoops(2, LoopType.Yoyo);
            _topImage.alpha = 1f;
            _descriptionText.alpha = 1f;
        }

        /// <summary>
        /// Gamepad version of the hover handlers. Selected maps to alpha 1 and deselected to 0, so
        /// the panel goes to 0.01 or 0. The Confirm icon shows only while the card is selected, and
        /// OnDisable clears it.
        /// </summary>
        public void GamepadSetSelected(bool selected)
        {
            float transitionDuration = 0.2f;
            float alpha = selected ? 1 : 0;
            
            if (_powerSkill.isActiveAndEnabled) { _powerSkill.DOFade(alpha, transitionDuration); }
            if (_normalSkill.isActiveAndEnabled) { _normalSkill.DOFade(alpha, transitionDuration); }

            _selectedImageFrame.DOFade(alpha, 0.1f);
            _selectedPanel.DOFade(0.01f * alpha, 0.16f);
            
            if (selected) { _soundManager.PostEvent("Adventure_LevelUpMenuSelectSkill"); }
            // The cast to a nullable type gives both branches of the conditional one common type.
            _button.SetInputIcon(selected ? InputActions.UI.Confirm : (ActionReference?)null);
        }
    }
}
