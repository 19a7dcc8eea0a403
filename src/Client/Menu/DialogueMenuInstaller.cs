using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Binds the dialogue menu with its settings, the persona lookup and the camera that follows
    /// the speaking persona.
    /// </summary>
    public class DialogueMenuInstaller : MonoInstaller<DialogueMenuInstaller>
    {
        [SerializeField] private DialogueMenu.Settings _settings;

        public override void InstallBindings()
        {
            Container.Bind<DialogueMenu.Settings>().FromInstance(_settings).AsSingle().WhenInjectedInto<DialogueMenu>();
            Container.Bind<IDialoguePersonaManager>().To<DialoguePersonaManager>().AsSingle();
            Container.Bind<IDialogueCameraManager>().To<DialogueCameraManager>().AsSingle();
            Container.BindInterfacesTo<DialogueMenu>().AsSingle().NonLazy();
        }
    }
}
