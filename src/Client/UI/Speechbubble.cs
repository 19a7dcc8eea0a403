/*
 * Provides a speech bubble that sets its text and mirroring and runs show and hide steps through
 * an async task processor, plus a Zenject installer that wires it from serialized UI parts. The
 * installer binds the transform, text and button for the bubble only, and creates the bubble at
 * install time, which hooks the button so clicks reach OnClicked.
 */
using System;
using System.Collections;
using System.Text;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Input;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class SpeechbubbleInstaller : MonoInstaller<SpeechbubbleInstaller>
    {
        [SerializeField] private UITransform _transform;
        [SerializeField] private UIText _text;
        [SerializeField] private UIButton _button;

        public override void InstallBindings()
        {
            Container.Bind<IUITransform>().FromInstance(_transform).AsSingle().WhenInjectedInto<Speechbubble>();
            Container.Bind<IUIText>().FromInstance(_text).AsSingle().WhenInjectedInto<Speechbubble>();
            Container.Bind<IUIButton>().FromInstance(_button).AsSingle().WhenInjectedInto<Speechbubble>();

            // An existing task processor binding is kept; a new single processor is bound only
            // when none is found.
            if (!Container.HasBinding<IAsyncTaskProcessor>())
            {
                Container.BindInterfacesAndSelfTo<AsyncTaskProcessor>().AsSingle();
            }

            Container.Bind<ISpeechbubble>().To<Speechbubble>().AsSingle().NonLazy();
        }
    }

    public class Speechbubble : ISpeechbubble, IPoolable
    {
        private IUITransform _transform;
        private IUIText _text;
        private IAsyncTaskProcessor _taskProcessor;
        private StringBuilder _stringBuilder;
        private IUIButton _button;

        public bool Active
        {
            get { return _transform.Active; }
            set { _transform.Active = value; }
        }

        public IUITransform Transform => _transform;
        public Action<Speechbubble> OnClicked { get; set; }

        public Speechbubble(IUITransform transform, IUIText text, IUIButton button, IAsyncTaskProcessor taskProcessor)
        {
            _transform = transform;
            _button = button;
            _button.OnClicked += HandleClicked;
            _text = text;
            _taskProcessor = taskProcessor;
            _stringBuilder = new StringBuilder();
        }

        private void HandleClicked()
        {
            OnClicked.SafeInvoke(this);
        }

        /// <summary>
        /// Clears the string builder, sets the text at once, and mirrors the bubble horizontally
        /// with a negative X scale when mirrored is true, then starts the show step.
        /// </summary>
        public void Show(string text, bool mirrored, float time = 0.2f)
        {
            _stringBuilder.Remove(0, _stringBuilder.Length);
            _text.Text = text;
            _transform.Scale = new Vector3(mirrored ? -1 : 1, 1, 1);

            _taskProcessor.Process(ShowAnimation(time, text));
        }

        /// <summary>
        /// Yields a single null and ends; HideAnimation below does the same.
        /// </summary>
        private IEnumerator ShowAnimation(float time, string text)
        {
            yield return null;
        }

        public void Hide(float time = 0.05f)
        {
            _taskProcessor.Process(HideAnimation(time));
        }

        private IEnumerator HideAnimation(float time)
        {
            yield return null;
        }
    }
}
