/*
 * Drives a floating spell icon that follows the pointer while a spell is dragged from the
 * spellbook or the quickbar onto a quickbar slot. Each public BeginDrag overload records the
 * source, its greyscale state and its start position, then the shared private BeginDrag shows the
 * icon and registers for input polling. LateUpdate moves the icon each frame, raycasts for a
 * quickbar entry under the pointer, and ends the drag on left-button release, on cancel, or when
 * the pointer strays too far. EndDrag either gives up or tweens the icon into the hovered slot,
 * and a second icon carries a displaced spell back when two quickbar slots swap. Clear resets the
 * shared fields, hides the object and unregisters input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using Fennelia.Sound;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Spells;
using Zenject;
using Object = UnityEngine.Object;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class SpellbookMovableSpell : MonoBehaviour
    {
        private void Start()
        {
            _mainRectTransform = transform.GetComponent<RectTransform>();
            // Starts hidden and is only shown once a drag begins.
            gameObject.SetActive(false);
            // Picks the first CanvasScaler not tagged "Debug"; First throws if there is none. Its
            // reference height scales the drag offset in BeginDrag.
            _canvasScaler = FindObjectsOfType<CanvasScaler>().First(x => !x.CompareTag("Debug"));

            _replacedMovableSpell.gameObject.SetActive(false);
        }

        //  ████████████████████████
        //  ███                  ███
        //  ███     Drag Stuff    ██
        //  ███                  ███
        //  ████████████████████████
        
        //  Dragging from the quickbar
        public void BeginDrag(SpellbookQuickbarEntry quickbarEntry)
        {
            // Completing running tweens fires their OnComplete callbacks, so an unfinished
            // previous drop assigns its spell and clears before this drag overwrites the shared
            // fields.
            _mainRectTransform.DOKill(true);
            _replacedMovableSpell.DOKill(true);

            // Spells that cannot be cast are drawn greyscale, and a null material restores the
            // default look.
            _icon.Material = quickbarEntry.CanCast ? null : _greyscaleMaterial;
            _movableBackground.Material = quickbarEntry.CanCast ? null : _greyscaleMaterial;
            // Only quickbar drags set this. EndDrag uses it to tell the two sources apart and to
            // find the slot for a swap.
            _quickbarOrigin = quickbarEntry;

            _spellDefinition = quickbarEntry.Spell;
            _beginDragPosition = quickbarEntry.transform.position;
            
            BeginDrag();
        }

        //  Dragging from the spellbook
        public void BeginDrag(SpellbookSpellEntry spellEntry)
        {
            _mainRectTransform.DOKill(true);
            _replacedMovableSpell.DOKill(true);

            _icon.Material = spellEntry.CanCast ? null : _greyscaleMaterial;
            _movableBackground.Material = spellEntry.CanCast ? null : _greyscaleMaterial;

            // _quickbarOrigin is left null here, so EndDrag treats the drag as coming from the
            // spellbook.
            _spellDefinition = spellEntry.SpellDefinition;
            _beginDragPosition = spellEntry.SpellIconImage.rectTransform.position;

            BeginDrag();
        }

        private void BeginDrag()
        {
            // A source with no spell starts nothing: the icon stays hidden and no input is
            // registered.
            if ( _spellDefinition is null )
                return;

            _isDragging = true;
            _icon.Sprite = _spellDefinition.Icon;
            _soundManager.PostEvent("Common_SpellbookBeginDrag");

            transform.position = _inputManager.Screen.Primary.Position;
            // Registering lets IsKeyDown and IsMouseButtonUp be polled with this object as the
            // owner.
            _inputManager.RegisterAsButtonPoller(this, InputLevel.Unity);

            gameObject.SetActive(true);
            // With a reference height of 1080 on a 2160-pixel screen the scale is 2, so a
            // 64-unit-tall icon gets a 64-pixel offset.
            var scale =  Screen.height / (float)_canvasScaler.referenceResolution.y;
            _dragOffset = _mainRectTransform.rect.height * 0.5f * scale;
        }

        private void LateUpdate()
        {
            if (_isDragging == false)
                return;

            // The same offset is applied on both axes, which puts the icon up and to the right of
            // the pointer.
            transform.position = _inputManager.Screen.Primary.Position + new Vector2(_dragOffset, _dragOffset);

            var width = Screen.width * 0.5f;
            var height = Screen.height * 0.5;

            var xdif = Math.Abs(transform.position.x - _beginDragPosition.x);

            var ydif = Math.Abs(transform.position.y - _beginDragPosition.y);

            // On a 1920-wide screen with a start x of 100, an icon x of 1100 gives a difference of
            // 1000, which is more than 960, so the drag ends.
            var shouldQuequickbarOrigin = xdif > width || ydif > height;

            UpdateHoveringEntry();

            var cancelPressed = _inputManager.IsKeyDown(this, InputActions.UI.Cancel);
            // Dropping the hover target makes EndDrag take the no-target branch, so cancel never
            // assigns a spell.
            if (cancelPressed)
                _hoverQuickbarEntry = null;

            if (_inputManager.IsMouseButtonUp(this, MouseButton.Left) || shouldQuequickbarOrigin || cancelPressed)
                EndDrag();
        }
        
        private void UpdateHoveringEntry()
        {
            // After this method runs, the hover target is always the first quickbar entry found
            // under the pointer, or null if there is none.
            var quickbarEntry = GetEntryUnderCursor(GetEventSystemRaycastResults());

            if (quickbarEntry != null && quickbarEntry != _hoverQuickbarEntry)
            {
                _hoverQuickbarEntry = quickbarEntry;
                return;
            }

            if (quickbarEntry == null && _hoverQuickbarEntry != null)
            {
                _hoverQuickbarEntry = null;
            }
        }

        private SpellbookQuickbarEntry GetEntryUnderCursor(List<RaycastResult> eventSystemRaysastResults)
        {
            // Hits are scanned in the order RaycastAll returns them.
            for (int i = 0; i < eventSystemRaysastResults.Count; i++)
            {
                RaycastResult curRaysastResult = eventSystemRaysastResults[i];
                var spellbookUIBasicFEntry = curRaysastResult.gameObject.GetComponent<SpellbookQuickbarEntry>();
                if (spellbookUIBasicFEntry != null)
                {
                    return spellbookUIBasicFEntry;
                }
            }
            return null;
        }

        private List<RaycastResult> GetEventSystemRaycastResults()
        {
            var pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = _inputManager.Screen.Primary.Position;

            var eventSystemRaysastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, eventSystemRaysastResults);

            return eventSystemRaysastResults;
        }

        private void EndDrag()
        {
            // Unregistering stops polling at once. Clear unregisters again later.
            _inputManager.Unregister(this);
            _isDragging = false;

            // With no target, a quickbar origin is reset with SetEmpty and everything is cleared
            // at once, with no tween.
            if ( _hoverQuickbarEntry == null )
            {
                _soundManager.PostEvent("Common_SpellbookEndDragCancel");

                // If dragged from the quickbar, refresh that entry
                if ( _quickbarOrigin != null )
                {
                    _quickbarOrigin.SetEmpty(true, false);
                }

                Clear();
                return;
            }

            _soundManager.PostEvent("Common_SpellbookEndDragEquip");
            var posToMoveTo = _hoverQuickbarEntry == null ? _beginDragPosition : (Vector2)_hoverQuickbarEntry.transform.position;
            // Swap case: the target slot already holds a spell and the drag started on the
            // quickbar.
            var replacingExistingEntryWithAnotherQuickbarEntry = _hoverQuickbarEntry != null && _hoverQuickbarEntry.Spell is not null && _quickbarOrigin != null;

            // The spell is assigned only when the 0.2-second move finishes.
            _mainRectTransform.DOMove(posToMoveTo, 0.2f)
                .SetEase(Ease.OutQuad)
                .OnComplete(() => 
                {
                    if (_hoverQuickbarEntry != null)
                    {
                        _hoverQuickbarEntry.SetSpell(_spellDefinition);
                    }
                    // If dragged from the quickbar, refresh that entry
                    else if ( _quickbarOrigin != null )
                    {
                        _quickbarOrigin.SetSpell(_spellDefinition);
                    }

                    // In a swap, Clear waits for the second tween, because it nulls
                    // _quickbarOrigin, which that tween's callback still needs.
                    if (!replacingExistingEntryWithAnotherQuickbarEntry)
                    {
                        Clear();
                    }
                });

            if (replacingExistingEntryWithAnotherQuickbarEntry)
            {
                // Captured before SetEmpty, because the second tween writes this spell into the
                // origin slot.
                ISpellDefinition _spellToSet = _hoverQuickbarEntry.Spell;

                _replacedMovableSpellBackground.material = _hoverQuickbarEntry.CanCast ? null : _greyscaleMaterial;
                _replacedMovableSpellIcon.material = _hoverQuickbarEntry.CanCast ? null : _greyscaleMaterial;
                
                _replacedMovableSpell.position = _hoverQuickbarEntry.transform.position;
                // The target is emptied right away, so the displaced spell is seen only on the
                // second icon while it flies.
                _hoverQuickbarEntry.SetEmpty(true, false);
                _replacedMovableSpell.gameObject.SetActive(true);
                _replacedMovableSpellIcon.sprite = _spellToSet.Icon;
                // The second icon carries the displaced spell to the origin over the same 0.2
                // seconds.
                _replacedMovableSpell.DOMove(_quickbarOrigin.transform.position, 0.2f)
                    .SetEase(Ease.OutQuad)
                    .OnComplete(() =>

                    {
                        _quickbarOrigin.SetSpell(_spellToSet);
                        _replacedMovableSpell.gameObject.SetActive(false);
                        Clear();
                    });
            }
        }

        private void Clear()
        {
            // _isDragging is not reset here; EndDrag has already cleared it.
            _quickbarOrigin = null;
            _spellDefinition = null;
            _hoverQuickbarEntry =  null;
            
            gameObject.SetActive(false);
            _inputManager.Unregister(this);
        }

        [SerializeField]
        private UIImage _icon;

        [SerializeField]
        private UIImage _movableBackground;
        [SerializeField]
        private Transform _replacedMovableSpell;

        [SerializeField]
        private Image _replacedMovableSpellIcon;
        [SerializeField]
        private Image _replacedMovableSpellBackground;
        [SerializeField]
        private Material _greyscaleMaterial;
        
        [Inject]
        private ISoundManager _soundManager;

        [Inject]
        private IInputManager _inputManager;
        private RectTransform _mainRectTransform;

        /// <summary>
        /// Position of the drag source, compared with the icon position each frame for the distance
        /// cut-off.
        /// </summary>
        private Vector2 _beginDragPosition;
        private SpellbookQuickbarEntry _hoverQuickbarEntry;
        private CanvasScaler _canvasScaler;

        private bool _isDragging;

        private ISpellDefinition _spellDefinition;
        /// <summary>
        /// Half the icon's scaled height, in pixels.
        /// </summary>
        private float _dragOffset;
        private SpellbookQuickbarEntry _quickbarOrigin;
    }
}
