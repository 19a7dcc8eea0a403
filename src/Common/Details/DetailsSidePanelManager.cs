/*
 * Shows a column of detail panels on the left or right side, reusing pooled panel objects instead
 * of destroying them. DrawPanels clears the previous set, spawns and initializes one hidden panel
 * per description, and starts a coroutine that waits for the layout group to place them. The
 * coroutine then turns layout off, so the panels can be faded in and slid horizontally one after
 * another. Clear returns every active panel to the pool and stops any pending reveal.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Common.Details {
    public class DetailsSidePanelManager : MonoBehaviour {
        [SerializeField] private RectTransform _sidePanelLeftSideParent;
        [SerializeField] private VerticalLayoutGroup _layoutGroupLeftSide;
        [SerializeField] private RectTransform _sidePanelRightSideParent;
        [SerializeField] private VerticalLayoutGroup _layoutGroupRightSide;
        [SerializeField] private DetailsSidePanel _sidePanelPrefab;
        [SerializeField] private float _fadeDuration = 0.2f;
        [SerializeField] private float _timebetweenSpawns = 0.1f;
        [SerializeField] private float _initialDelay = 0.5f;
        private Queue<DetailsSidePanel> _inactivePanels = new();
        private List<DetailsSidePanel> _activePanels = new();
        private float _xTargetPos;

        public float WidthInPixels {
            get {
                // Despawned panels stay parented where they were, so inactive pooled children also
                // count here.
                if (_sidePanelLeftSideParent.childCount > 0) {
                    return _sidePanelLeftSideParent.sizeDelta.x;
                }
                
                return _sidePanelRightSideParent.sizeDelta.x;
            }
        }

        public float HeightInPixels {
            get {
                var height = 0f;
                // Spacing is added after every panel, including the last: two panels 100 tall give
                // 250.
                var spacing = 25f;

                foreach (var panel in _activePanels) {
                    height += panel.RectTransform.sizeDelta.y + spacing;
                }
                
                return height;
            }
        }

        public void DrawPanels(IEnumerable<DetailsSidePanelDescription> descriptions, bool drawOnRightSide) {
            // Clear also stops a reveal still waiting from an earlier call.
            Clear();
                   
            if (drawOnRightSide) {
                _layoutGroupRightSide.enabled = true;
            } else {
                _layoutGroupLeftSide.enabled = true;
            }
            
            // Every panel starts at alpha 0, so panels stay invisible unless the routine below
            // runs.
            foreach (var description in descriptions) {
                var panel = Spawn(drawOnRightSide);
                panel.CanvasGroup.alpha = 0;
                panel.Initialize(description);
            }

            // The descriptions are enumerated a second time here.
            if (gameObject.activeInHierarchy && descriptions.Any()) {
                StartCoroutine(DrawPanelsRoutine(drawOnRightSide));
            }
        }

        private IEnumerator DrawPanelsRoutine(bool drawOnRightSide) {
            yield return new WaitForSeconds(_initialDelay);
            // Layout is switched off after the delay so it does not override the tweened anchored
            // positions.
            _layoutGroupLeftSide.enabled = false;
            _layoutGroupRightSide.enabled = false;

            if (_activePanels.Count == 0) {
                yield break;
            }

            // Every panel slides to the first panel's laid-out x, which assumes the column shares
            // one x position.
            _xTargetPos = _activePanels[0].GetComponent<RectTransform>().anchoredPosition.x;
            
            for (int i = 0; i < _activePanels.Count; i++) {
                var panel = _activePanels[i];
                panel.CanvasGroup.DOKill();
                panel.RectTransform.DOKill();
                
                // Each panel starts one step after the previous one: with 0.1 s steps, panel i = 2
                // begins 0.2 s after the initial delay.
                panel.CanvasGroup.DOFade(1, _fadeDuration).SetDelay(i * _timebetweenSpawns);
                
                var xPos = panel.RectTransform.anchoredPosition.x;
                
                if (drawOnRightSide) {
                    // Panels are offset 100 px toward the screen centre and then slide back
                    // outward to the target.
                    xPos -= 100f;
                } else {
                    xPos += 100f;
                }
                
                panel.RectTransform.anchoredPosition = new Vector2(xPos, panel.RectTransform.anchoredPosition.y);

                panel.RectTransform
                    .DOAnchorPosX(_xTargetPos, _fadeDuration)
                    .SetDelay(i * _timebetweenSpawns);
            }
        }

        public void Clear() {
            // Iterates backwards because Despawn removes the panel from this list.
            for (int i = _activePanels.Count - 1; i >= 0; i--) {
                Despawn(_activePanels[i]);
            }
            
            _activePanels.Clear();
            
            _sidePanelLeftSideParent.gameObject.SetActive(false);
            _sidePanelRightSideParent.gameObject.SetActive(false);
            StopAllCoroutines();
        }

        private DetailsSidePanel Spawn(bool drawOnRightSide) {
            DetailsSidePanel panel;

            if (_inactivePanels.Count > 0) {
                panel = _inactivePanels.Dequeue();
            } else {
                panel = Instantiate(_sidePanelPrefab, drawOnRightSide ? _sidePanelRightSideParent : _sidePanelLeftSideParent);
            }

            panel.gameObject.SetActive(true);
            // A pooled panel may sit under the other side's parent, so it is always reparented.
            panel.transform.SetParent(drawOnRightSide ? _sidePanelRightSideParent : _sidePanelLeftSideParent);
            // Moving the panel to the end keeps sibling order matching the description order for
            // the layout group.
            panel.transform.SetAsLastSibling();
            
            _activePanels.Add(panel);
            
            _sidePanelLeftSideParent.gameObject.SetActive(!drawOnRightSide);
            _sidePanelRightSideParent.gameObject.SetActive(drawOnRightSide);

            return panel;
        }

        private void Despawn(DetailsSidePanel panel) {
            panel.CanvasGroup.DOKill();
            panel.RectTransform.DOKill();
            // Tweens are killed first so a running fade or slide cannot touch the panel while it
            // sits in the pool.
            panel.DOKill();
            
            panel.gameObject.SetActive(false);
            // Moves the inactive panel behind any active siblings.
            panel.transform.SetAsLastSibling();
            _activePanels.Remove(panel);
            _inactivePanels.Enqueue(panel);
        }
    }
}
