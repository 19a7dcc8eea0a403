/*
 * Shows a commander's remaining movement as an image fill amount with optional tick marks, and
 * feeds a hover tooltip that describes it. SetMovementBar is the entry point: it stores the total,
 * rebuilds the ticks, then refreshes the fill and tooltip details without animation. The fill
 * fraction is kept in _barValue, which SnapTo writes and OnDisable reapplies. MovementBarDetails
 * carries the values into the tooltip and lays out its text, picking a closing line from whether a
 * destination is set and whether the commander can move.
 */
using DG.Tweening;
using SongsOfConquest.Assets.Scripts;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class MovementBar : MonoBehaviour
    {
        [SerializeField] private Image _fill;
        [SerializeField] UIButton _tooltipImage;
        [SerializeField] Image _tick;
        [SerializeField] GameObject _tickContainer;
        [SerializeField] bool _drawTicks = default;

        [Inject] private IInputManager _inputManager;

        /// <summary>
        /// Last applied fill fraction; SnapTo forces it to 0 when movement is blocked and the bar
        /// is not full.
        /// </summary>
        float _barValue = 0;
        float _totalMoves;

        public void SetMovementBar(float movesLeft, float totalMoves, bool canMove, bool hasDestination = false)
        {
            _totalMoves = totalMoves;
            SetTicks();
            RefreshMovementBar(movesLeft, totalMoves, false, canMove, hasDestination);
        }
        void RefreshMovementBar(float movesLeft, float totalMoves, bool animateMovementBar, bool canMove, bool destinationSet)
        {
            // Less than half a move counts as none, so 0.3 left shows an empty bar and a 0 in the
            // tooltip.
            if (movesLeft < 0.5f)
            {
                movesLeft = 0;
            }

            _totalMoves = totalMoves;

            // Example: 3 of 12 moves gives 0.25, which SnapTo may still replace with 0.
            _barValue = movesLeft / totalMoves;
            SnapTo(_barValue, animateMovementBar, canMove);

            // The key bound to move-to-destination goes into the tooltip so its hint names the
            // current binding.
            string moveKeyRaw = _inputManager.GetMappedButtonName(InputActions.Adventure.MoveToDestination, false);

            // Max truncates the total, so 12.7 moves is shown as 12.
            MovementBarDetails details = new MovementBarDetails
            {
                Current = movesLeft,
                Max = (int)totalMoves,
                DestinationSet = destinationSet,
                CanMove = canMove,
                MoveKey = moveKeyRaw
            };

            if (_tooltipImage != null)
            {
                _tooltipImage.SetDetails(details);
            }
        }

        void SetTicks()
        {
            if (_tickContainer != null)
            {
                // Old ticks are removed first so a changed total leaves no extra marks; this
                // happens even when ticks are disabled.
                foreach (Transform child in _tickContainer.transform)
                {
                    Destroy(child.gameObject);
                }

                if (!_drawTicks)
                {
                    return;
                }

                // One tick per move, rotated evenly about the container's center: 8 moves place
                // ticks every 45 degrees, while a fractional total such as 7.5 gives 8 ticks 48
                // degrees apart.
                for (int i = 0; i < _totalMoves; i++)
                {
                    Image image = Instantiate(_tick, Vector3.zero, Quaternion.identity, _tickContainer.transform);
                    image.transform.localScale = Vector3.one * 1.8f;
                    image.transform.localPosition = new Vector3(0, 0, 0);
                    image.transform.localEulerAngles = new Vector3(0, 0, i * (360f / _totalMoves));
                }
            }
        }

        void SnapTo(float barValue, bool animate = false, bool canMove = true)
        {

            // A full bar stays visible even when movement is blocked; any partial bar shows empty,
            // so 0.25 with canMove false displays 0.
            if (canMove || barValue == 1)
            {
                _barValue = barValue;
            }
            else
            {
                _barValue = 0;
            }

            if (animate)
            {
                // Tweens from the current fill to the target over 0.3 seconds, writing each step
                // through SmoothFillAmount.
                DOTween.To(SmoothFillAmount, _fill.fillAmount, _barValue, 0.3f);
            }
            else
            {
                _fill.fillAmount = _barValue;
            }
        }

        void SmoothFillAmount(float x)
        {
            _fill.fillAmount = x;
        }

        private void OnDisable()
        {
            // Passing canMove true keeps whatever value, full or zeroed, is already stored.
            SnapTo(_barValue, false, true);
        }

    }

    /// <summary>
    /// Tooltip content for the movement bar, filled by RefreshMovementBar and rendered by Draw.
    /// </summary>
    public class MovementBarDetails : IDetails
    {
        public float Current;
        public int Max;
        public bool DestinationSet;
        public bool CanMove;
        public string MoveKey;
        public DetailsFrame Frame => DetailsFrame.Medium;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            const string HeaderString = "Commanders/Tooltip/Movement";
            const string TextString = "Commanders/Tooltip/Description/MovementBar";
            string headerString = loc.GetText(HeaderString);
            string textString = loc.GetText(TextString);

            // The localized hint has the bound key inserted and is colored as positive.
            string moveKey = loc.GetText("GameActions/Adventure/HUDActionMoveToDestination", MoveKey).ColorPositive();

            const string noMove = "GameActions/Adventure/HUDActionNoMoveDestination";
            string noMoveString = loc.GetText(noMove);

            drawer.AddText(headerString, FontType.Header, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.White);
            drawer.AddText(textString.Color("C1AC82"), FontType.Body, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.White);

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Default);
            drawer.AddImageDivider();
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);

            // Rounds the stored value itself before printing, so 4.6666 shows as 4.67 / 12.
            Current = (float)Math.Round(Current, 2);
            string movediv = Current.ToString().ColorMovement() + " / " + Max;
            drawer.AddText(movediv, FontType.Medium, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.White);

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);

            // This block and the next cannot both run; with no destination set, neither is drawn.
            if (DestinationSet && CanMove)
            {
                drawer.AddImageDivider();
                drawer.AddText(moveKey, FontType.Large, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.Gold);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Default);
            }

            if (DestinationSet && !CanMove)
            {
                drawer.AddImageDivider();
                drawer.AddText(noMoveString, FontType.Large, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.Bad);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Default);
            }
        }
    }
}
