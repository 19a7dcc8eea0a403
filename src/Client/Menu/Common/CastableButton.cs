/*
 * A list button that animates its own height and switches effect objects and interactability,
 * returning an Async for each change so callers can wait on it. Show and Hide run a coroutine that
 * lerps the height while keeping the width. The Mark methods that play an effect complete their
 * Async after a fixed 0.6 second delay, while selection changes complete at once.
 */
using System.Collections;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu.Common.ListView;
using SongsOfConquest.Client.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Menu.Common
{
    /// <summary>
    /// Buttons to be used within auto-pooling lists that hold blockers (cards, ...)
    /// </summary>
    public class CastableButton : UIButton, ICastableButton
    {
        [SerializeField] private GameObject _addEffect;
        [SerializeField] private GameObject _removeEffect;
        [SerializeField] private GameObject _castEffect;
        [SerializeField] private GameObject _selectEffect;
        [SerializeField] private Image _frame;

        protected override void Init()
        {
            base.Init();

            Reset();
        }

        public Async Show()
        {
            // An infinite speed pushes t to infinity on the first frame, which clamps to 1, so the
            // height jumps to the full width in a single frame.
            return AnimateSize(0, Size.x, float.PositiveInfinity);
        }

        public Async Hide()
        {
            // At speed 16 the shrink lasts about 1/16 of a second: at 60 frames per second t grows
            // by about 0.27 per frame and passes 1 on the fourth frame.
            return AnimateSize(Size.x, 0, 16);
        }

        private Async AnimateSize(float from, float to, float speed)
        {
            // Stops a size animation that is still running, so two coroutines never write the
            // height at once.
            StopAllCoroutines();
            Async async = new Async();
            StartCoroutine(AnimateSizeTo(async, from, to, speed));
            return async;
        }

        private IEnumerator AnimateSizeTo(Async async, float from, float to, float speed)
        {
            float t = 0;

            while (t < 1)
            {
                t += Time.deltaTime * speed;
                float progress = Mathf.Lerp(from, to, Mathf.Clamp01(t));
                Size = new Vector2(Size.x, progress);
                yield return new WaitForEndOfFrame();
            }

            async.Complete();
        }

        public void Reset()
        {
            _addEffect.SetActive(false);
            _removeEffect.SetActive(false);
            _castEffect.SetActive(false);
            _selectEffect.SetActive(false);
            // Making the height equal the width sets the resting size that Show grows back to,
            // since Show animates from 0 to Size.x.
            Size = new Vector2(Size.x, Size.x);
        }

        public Async MarkGained()
        {
            _addEffect.SetActive(true);
            // The effect is hidden after 0.45 seconds, so it is already gone when the Async
            // completes at 0.6 seconds.
            Invoke(nameof(RemoveEffects), 0.45f);
            Interactable = true;
            Async async = new Async();
            StartCoroutine(CompleteAsync(async, 0.6f));
            return async;
        }

        private void RemoveEffects()
        {
            _addEffect.SetActive(false);
            _removeEffect.SetActive(false);
        }

        public Async MarkLossed()
        {
            _removeEffect.SetActive(true);
            Invoke(nameof(RemoveEffects), 0.45f);
            Interactable = false;
            Async async = new Async();
            StartCoroutine(CompleteAsync(async, 0.6f));
            return async;
        }

        public Async MarkCasted()
        {
            Interactable = false;
            Async async = new Async();
            // Cast and select effects stay on until MarkSelected, Deselect or Reset turns them
            // off.
            _castEffect.SetActive(true);
            _selectEffect.SetActive(true);
            StartCoroutine(CompleteAsync(async, 0.6f));
            return async;
        }

        public Async MarkSelected()
        {
            _selectEffect.SetActive(true);
            _castEffect.SetActive(false);
            return Async.MakePrecompleted();
        }

        public Async Deselect()
        {
            _selectEffect.SetActive(false);
            _castEffect.SetActive(false);
            return Async.MakePrecompleted();
        }


        private IEnumerator CompleteAsync(Async async, float time)
        {
            yield return new WaitForSeconds(time);
            async.Complete();
        }

        public void SetFrame(CastableFrame frame)
        {
            // A null frame leaves the current sprite in place.
            if (frame == null)
                return;
            _frame.sprite = frame.Sprite;
        }
    }

}
