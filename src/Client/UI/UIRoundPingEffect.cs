/*
 * Plays a ping effect when the team in local control gains a new artifact. While enabled, the
 * component listens to OnArtifactChanged, and the handler finds the artifact's owning commander
 * and that commander's team. Ping fades the master canvas in and animates three rings and a glow
 * out. It then restores their start values and fades the canvas away.
 */
using DG.Tweening;
using UnityEngine;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class UIRoundPingEffect : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup masterCanvas;

        [SerializeField]
        private CanvasGroup pingEffect1;

        [SerializeField]
        private CanvasGroup pingEffect2;

        [SerializeField]
        private CanvasGroup pingEffect3;

        [SerializeField]
        private CanvasGroup pingGlow;

        [SerializeField]
        private int _loopAmount = 0;
        
        [Inject] private IClientAdventureFacade _adventureFacade;
        
        private void OnEnable()
        {
            _adventureFacade.Commands.OnArtifactChanged += HandleArtifactChanged;
        }

        private void OnDisable()
        {
            _adventureFacade.Commands.OnArtifactChanged -= HandleArtifactChanged;
        }

        /// <summary>
        /// Returns early in four cases: the object is inactive in the hierarchy, the change is not
        /// new, the artifact lookup gives null, or no commander owns the artifact. Only an owner on
        /// the local team triggers Ping.
        /// </summary>
        private void HandleArtifactChanged(int artifactId, bool isNew)
        {
            if (gameObject.activeInHierarchy == false) return;
            
            if (isNew == false)
            {
                return;
            }

            var localTeamId = _adventureFacade.Teams.LocalTeamInControlId;

            var artifact = _adventureFacade.Artifacts.Get(artifactId);

            if (artifact != null)
            {
                var ownerId = artifact.OwnerId;

                var owner = _adventureFacade.Commanders.Get(ownerId);

                if (owner == null)
                {
                    Debug.LogWarning(("Tried to ping artifact without owner " + artifact.Type.ToString()));
                    return;
                }
                
                var commander = _adventureFacade.Commanders.Get(ownerId);
                var teamId = commander.TeamId;

                if (localTeamId == teamId)
                {
                    Ping();
                }
            }
        }

        public void Ping()
        {
            // Killing the tweens first cancels any fade-out still running from an earlier ping, so
            // the canvas fades back in over 0.2 seconds.
            masterCanvas.DOKill();
            masterCanvas.DOFade(1, .2f);

            Sequence pingSequence = DOTween.Sequence();

            // Every tween is joined to the first, so all of them run together for 0.32 seconds.
            // The rings scale to 0.66, 0.44 and 0.48 while fading out. Two rings rotate to 180
            // degrees and the third to -180, and the glow fades. Each SetLoops call returns the
            // sequence, so it sets the loop count of the whole sequence.
            pingSequence.Append(pingEffect1.transform.DOScale(0.66f, 0.32f)).SetLoops(_loopAmount)
            .Join(pingEffect1.DOFade(0f, .32f)).SetLoops(_loopAmount)
            .Join(pingEffect1.transform.DORotate(new Vector3(0, 0, 180), 0.32f))
            .Join(pingEffect2.transform.DOScale(0.44f, 0.32f)).SetLoops(_loopAmount)
            .Join(pingEffect2.DOFade(0f, .32f)).SetLoops(_loopAmount)
            .Join(pingEffect2.transform.DORotate(new Vector3(0, 0, 180), 0.32f))
            .Join(pingEffect3.transform.DOScale(0.48f, 0.32f)).SetLoops(_loopAmount)
            .Join(pingEffect3.DOFade(0f, .32f)).SetLoops(_loopAmount)
            .Join(pingEffect3.transform.DORotate(new Vector3(0, 0, -180), 0.32f))
            .Join(pingGlow.DOFade(0, .32f)).SetLoops(_loopAmount).OnComplete(() =>
            {   
                // Zero-duration tweens restore the start state that the next Ping animates from.
                // After that, the master canvas fades out over one second.
                pingEffect1.transform.DOScale(0.32f, 0);
                pingEffect2.transform.DOScale(0.29f, 0);
                pingEffect3.transform.DOScale(0.32f, 0);
                pingEffect1.DOFade(1, 0);
                pingEffect2.DOFade(1f, 0);
                pingEffect3.DOFade(1, 0);
                pingEffect1.transform.DORotate(new Vector3(0, 0, 0f), 0);
                pingEffect2.transform.DORotate(new Vector3(0, 0, 00f), 0);
                pingEffect3.transform.DORotate(new Vector3(0, 0, 0f), 0);
                pingGlow.DOFade(1, 0);
                masterCanvas.DOFade(0, 1);
            });
        }
    }
}
