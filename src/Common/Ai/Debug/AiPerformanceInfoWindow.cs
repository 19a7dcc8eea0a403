/*
 * A debug panel that shows active and total counts for four AI object pools held by the server
 * debug container, each as "active/total" text. Refresh fills in the texts and resets a countdown
 * to 1/RefreshesPerSecond. With no server container, it hides the panel and sets the countdown to
 * 100 seconds, so it checks again far less often. Tick subtracts the frame time and refreshes when
 * the countdown reaches zero.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class AiPerformanceInfoWindow : IInitializable, ITickable
    {
        [System.Serializable]
        public class Settings
        {
            public UITransform PoolInfoContainer;
            public UITextMesh PoolInfoOptionsText;
            public UITextMesh PoolInfoCalculatorsText;
            public UITextMesh PoolInfoConsiderationsText;
            public UITextMesh PoolInfoUtilityCalculationsText;
            /// <summary>
            /// 10 refreshes per second gives a 0.1 second interval.
            /// </summary>
            public float RefreshesPerSecond = 10;
        }

        Settings _settings;
        IClientAdventureFacade _adventureFacade;

        float _refreshTimeInSeconds;
        float _refreshTimer;

        public AiPerformanceInfoWindow(Settings settings, IClientAdventureFacade adventureFacade)
        {
            _settings = settings;
            _adventureFacade = adventureFacade;

            _refreshTimeInSeconds = 1 / _settings.RefreshesPerSecond;

            // A placeholder until the Refresh in Initialize sets the real interval or the long
            // fallback.
            _refreshTimer = 100;
        }

        public void Initialize()
        {
            Refresh();
        }

        void Refresh()
        {
            if (AdventureDebugContainer.ServerInstance != null)
            {
                _settings.PoolInfoContainer.Active = true;

                AdventureDebugContainer container = AdventureDebugContainer.ServerInstance;
                // For example, "12/40" means 12 of 40 pooled options are in use.
                _settings.PoolInfoOptionsText.Text = $"{container.Pool.Option.GetActiveCount()}/{container.Pool.Option.GetTotalCount()}";
                _settings.PoolInfoCalculatorsText.Text = $"{container.Pool.Calculator.GetActiveCount()}/{container.Pool.Calculator.GetTotalCount()}";
                _settings.PoolInfoConsiderationsText.Text = $"{container.Pool.Consideration.GetActiveCount()}/{container.Pool.Consideration.GetTotalCount()}";
                _settings.PoolInfoUtilityCalculationsText.Text = $"{container.Pool.UtilityCalculation.GetActiveCount()}/{container.Pool.UtilityCalculation.GetTotalCount()}";

                _refreshTimer = _refreshTimeInSeconds;
            }
            else
            {
                _settings.PoolInfoContainer.Active = false;
                _refreshTimer = 100;
            }
        }

        public void Tick()
        {
            // Counts down only while the timer is non-negative, and each Refresh sets it back to a
            // positive value.
            if (_refreshTimer >= 0)
            {
                _refreshTimer -= UnityEngine.Time.deltaTime;

                if (_refreshTimer <= 0)
                {
                    Refresh();
                }
            }
        }
    }
}
