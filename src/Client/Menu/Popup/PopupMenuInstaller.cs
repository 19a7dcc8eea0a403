/*
 * Zenject installer that copies the inspector-assigned scene references and default sound keys
 * into one PopupMenu.Settings instance. That instance is bound for injection into PopupMenu only.
 * PopupMenu itself is bound as a single instance, reachable through its interfaces and its own
 * type, and created at install time rather than on first request.
 */
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu.Popup
{
    public class PopupMenuInstaller : MonoInstaller<PopupMenuInstaller>
    {
        public Transform TopContainer;
        public CanvasGroup CanvasGroup;
        public UIImage GenericBackgroundSprite;
        public UITransform ContainerTransform;
        public UITransform UIblockerTransform;
        public UIImage BackgroundImage;
        public UITransform HeaderTextTransform;
        public UITextMesh HeaderText;
        public UITextMesh MessageText;
        public GameObject MessageDividerLine;
        public UIButton PositiveButton;
        public UIButton NegativeButton;
        public UITextMeshInputField InputField;
        public FactionUIController FactionUIController;
        public TeamColorController TeamColorController;
        public GameObject FactionBackground;
        public GameObject[] NonFactionUIElements;
        public Image GamePanel;
        public UITransform PortraitContainer;
        public UITransform PortraitPrefabContainer;
        public UISelectionLayer SelectionLayer;

        /// <summary>
        /// Inspector-editable defaults; OnOpened and OnClosed use them when a show call passes no
        /// override key.
        /// </summary>
        public string DefaultOpenSoundKey = "Common_DefaultPopupOpen";
        public string DefaultCloseSoundKey = "Common_DefaultPopupClose";

        public override void InstallBindings()
        {
            PopupMenu.Settings settings = new PopupMenu.Settings
            {
                TopContainer = TopContainer,
                CanvasGroup = CanvasGroup,
                GenericBackgroundSprite = GenericBackgroundSprite,
                ContainerTransform = ContainerTransform,
                UIBlockerTransform = UIblockerTransform,
                BackgroundImage = BackgroundImage,
                HeaderTextTransform = HeaderTextTransform,
                HeaderText = HeaderText,
                MessageDividerLine = MessageDividerLine,
                MessageText = MessageText,
                PositiveButton = PositiveButton,
                NegativeButton = NegativeButton,
                InputField = InputField,
                FactionUIController = FactionUIController,
                TeamColorController = TeamColorController,
                NonFactionUIElements = NonFactionUIElements,
                FactionBackground = FactionBackground,
                GamePanel = GamePanel,
                DefaultOpenSoundKey = DefaultOpenSoundKey,
                DefaultCloseSoundKey = DefaultCloseSoundKey,
                PortraitContainer = PortraitContainer,
                PortraitPrefabContainer = PortraitPrefabContainer,
                SelectionLayer = SelectionLayer,
            };
            // WhenInjectedInto limits this Settings binding to PopupMenu, so other classes cannot
            // resolve it.
            Container.Bind<PopupMenu.Settings>().FromInstance(settings).AsSingle().WhenInjectedInto<PopupMenu>();
            // NonLazy makes the container build PopupMenu during install, and its constructor
            // hides the popup straight away.
            Container.BindInterfacesAndSelfTo<PopupMenu>().AsSingle().NonLazy();
        }
    }
}
