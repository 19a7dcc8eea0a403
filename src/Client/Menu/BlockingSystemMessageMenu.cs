/*
 * Keeps a stack of owner-tagged blocking messages and shows the most recent one in a single panel
 * with a full-screen blocker button. Show pushes a message and displays it at once. Hide removes
 * one owner's messages and then either falls back to the newest remaining one or turns the panel
 * off, and HideAll empties the stack. The installer supplies the scene references through Settings
 * and creates the menu as an eagerly built singleton.
 */
using SongsOfConquest.Client.UI;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class BlockingSystemMessageMenuInstaller : MonoInstaller<BlockingSystemMessageMenuInstaller>
    {
        [SerializeField]
        private BlockingSystemMessageMenu.Settings _settings;

        public override void InstallBindings()
        {
            // Settings is visible only to BlockingSystemMessageMenu, so no other class can receive
            // these scene references by injection.
            Container.Bind<BlockingSystemMessageMenu.Settings>()
                .FromInstance(_settings)
                .AsSingle()
                .WhenInjectedInto<BlockingSystemMessageMenu>();

            // NonLazy builds the menu when the container is built, so its constructor hides the
            // panel before any message is shown.
            Container.BindInterfacesAndSelfTo<BlockingSystemMessageMenu>()
                .AsSingle()
                .NonLazy();
        }
    }

    public class BlockingSystemMessageMenu : IBlockingSystemMessageMenu
    {
        private Settings _settings;
        public bool IsOpen => _stack.Count > 0;
        
        private List<BlockingMessage> _stack = new List<BlockingMessage>();

        public BlockingSystemMessageMenu(Settings settings)
        {
            _settings = settings;
            HideAll();
        }

        public void Show(object owner, string header, string message)
        {
            BlockingMessage newMessage = new BlockingMessage
                                         {
                                             Owner = owner,
                                             Header = header,
                                             Message = message
                                         };
            // The newest message goes at the end of the list, which Hide treats as the top.
            _stack.Add(newMessage);

            _settings.MainTransform.MakeLastSibling();
            _settings.UIBlocker.gameObject.SetActive(true);
            _settings.ContainerCanvasGroup.gameObject.SetActive(true);
            
            _settings.HeaderText.Text = header;
            _settings.DescriptionText.Text = message;
        }

        public void Hide(object owner)
        {
            // Walks backwards so RemoveAt never shifts an index not yet visited; owners are
            // compared by reference, so Hide needs the same instance that was given to Show.
            for(int i = _stack.Count - 1; i >= 0; i--)
            {
                if(_stack[i].Owner == owner)
                {
                    _stack.RemoveAt(i);
                }
            }

            // With messages left the panel stays open and shows the last one added, e.g. after
            // Show(a), Show(b), Hide(b) it shows a's header and text again.
            if(_stack.Count > 0)
            {
                BlockingMessage blockingMessage = _stack[^1];
                _settings.HeaderText.Text = blockingMessage.Header;
                _settings.DescriptionText.Text = blockingMessage.Message;
            }
            else
            {
                _settings.ContainerCanvasGroup.gameObject.SetActive(false);
                _settings.UIBlocker.gameObject.SetActive(false);
            }
        }

        public void HideAll()
        {
            _settings.ContainerCanvasGroup.gameObject.SetActive(false);
            _settings.UIBlocker.gameObject.SetActive(false);
            _stack.Clear();
        }
        
        [System.Serializable]
        public class Settings
        {
            public UITransform MainTransform;
            public CanvasGroup ContainerCanvasGroup;
            public UITextMesh HeaderText;
            public UITextMesh DescriptionText;
            public UIButton UIBlocker;
        }

        private struct BlockingMessage
        {
            public object Owner;
            public string Header;
            public string Message;
        }
    }
}
