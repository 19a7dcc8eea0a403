/*
 * Abandons the current game and waits one second on the task processor, measured with the injected
 * time source. It then asks the scene loader to start a new async operation configured by the
 * supplied bindings. The class never raises OnProgress.
 */
using System;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Utilities;
using Zenject;

namespace SongsOfConquest.Client.Game.AsyncOperations
{
    public class AOAbandonAndStartOperation : IAsyncOperation
    {
        private readonly IGame _game;
        private readonly IMenuSystem _menuSystem;
        private readonly Action<DiContainer> _operationBindings;
        private readonly ILavaNetManager _lavaNetManager;
        private readonly IAsyncTaskProcessor _taskProcessor;
        private readonly ITime _time;
        private readonly IAOUtils _aoUtils;

        public AOAbandonAndStartOperation([InjectOptional] IGame game, IMenuSystem menuSystem, Action<DiContainer> operationBindings, ILavaNetManager lavaNetManager, IAsyncTaskProcessor taskProcessor, ITime time, IAOUtils aoUtils)
        {
            _game = game;
            // Only menuSystem is checked at construction; game may be absent because it is
            // optional for injection.
            _menuSystem = menuSystem ?? throw new ArgumentNullException(nameof(menuSystem));
            _operationBindings = operationBindings;
            _lavaNetManager = lavaNetManager;
            _taskProcessor = taskProcessor;
            _time = time;
            _aoUtils = aoUtils;
        }

        public Action<OnProgressPayload> OnProgress { get; set; }
        
        public void Start()
        {
            // Each step starts only after the previous one completes: the delay begins when
            // AbandonGame finishes, and the scene loader call comes after the delay.
            _aoUtils.AbandonGame(false).Wait(() =>
            {
                _taskProcessor.Delay(1f, _time).Wait(() =>
                {
                    _menuSystem.SceneLoader.StartAsyncOperation(_operationBindings, true);
                });
            });
        }
    }
}
