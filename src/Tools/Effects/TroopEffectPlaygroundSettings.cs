/*
 * Runs the troop-effect playground's scene controls for splitting the two troop containers, muting
 * sound and clearing decals. Start records where the containers began, wires three buttons and
 * sets the atmosphere to fixed values. The split button animates the containers apart along X and
 * back, and flips a flag that tracks which way the next click goes. The decal button destroys
 * every scene object on layer 19, and the sound button switches the master volume between 0 and
 * 80.
 */
using System.Collections.Generic;
using Fennelia.AtmosphereNS;
using Fennelia.Sound;
using UnityEngine;
using Zenject;
using Atmosphere = Fennelia.AtmosphereNS.Atmosphere;
using SongsOfConquest.Client.UI;
using DG.Tweening;
namespace SongsOfConquest.Tools.Effects
{
    public class TroopEffectPlaygroundSettings : MonoBehaviour
    {
        /// <summary>
        /// Distance in local units that each container moves sideways when separated; the gap
        /// between them grows by twice this value.
        /// </summary>
        [SerializeField] float _offset =1;
        [SerializeField] private UIButton _separateToggleButton;
        [SerializeField] private UIButton _clearDecalsButton;
        [SerializeField] private Transform _leftContainer;
        [SerializeField] private Transform _rightContainer;

        [SerializeField] UIButton _soundToggleButton;
        [SerializeField] UITextMesh _soundToggleText;
        
        [Inject] private ISoundManager _soundManager;
        
        private Vector3 _leftLocalStartPos;
        private Vector3 _rightLocalStartPos;
        private bool _isSeparated;
        
        private void Start()
        {
            // The start positions are both the targets for rejoining and the base for the
            // separated X positions, so they must be captured before any toggle runs.
            _leftLocalStartPos = _leftContainer.localPosition;
            _rightLocalStartPos = _rightContainer.localPosition;
            _separateToggleButton.OnClicked += HandleClick;
            _soundToggleButton.OnClicked += HandleSoundToggleClick;
            _clearDecalsButton.OnClicked += HandleClearDecalsClick;
            // The label does not reflect the real volume until the first toggle click sets it.
            _soundToggleText.Text = "Sound unknown";
            // Fixes time of day and turns rain and thunder off so effects are viewed under the
            // same lighting each run.
            Atmosphere.time = 1f;
            Atmosphere.rain = 0f;
            Atmosphere.thunder = 0f;
        }

        private void OnDestroy()
        {
            _separateToggleButton.OnClicked -= HandleClick;
            _soundToggleButton.OnClicked -= HandleSoundToggleClick;
            _clearDecalsButton.OnClicked -= HandleClearDecalsClick;
        }

        private void HandleClearDecalsClick()
        {
            var decals =  GetDecals();
            if (decals == null) return;

            foreach (var decal in decals)
            {
                Destroy(decal);
            }
        }

        /// <summary>
        /// Returns null rather than an empty array when nothing matches, so callers must check for
        /// null, as HandleClearDecalsClick does.
        /// </summary>
        private GameObject[] GetDecals()
        {
            // Scans every active GameObject in the scene, which costs more as the scene grows.
            var all = FindObjectsOfType(typeof(GameObject)) as GameObject[];
            var decals = new List<GameObject>();
            for (var i = 0; i < all.Length; i++)
            {
                if(all[i].layer != 19) continue;
                decals.Add(all[i]);
            }

            if (decals.Count == 0)
            {
                Debug.Log("Found no decals");
                return null;
            }

            return decals.ToArray();
        }

        private void HandleSoundToggleClick()
        {
            // Any positive volume counts as on, so the first click mutes and the next click
            // restores the volume to 80, not to its earlier value.
            if (_soundManager.GetMasterVolume() > 0)
            {
                _soundManager.SetMasterVolume(0);
                _soundToggleText.Text = "Sound off";
            }
            else
            {
                _soundManager.SetMasterVolume(80);
                _soundToggleText.Text = "Sound on";
            }
        }

        private void HandleClick()
        {
            // Killing running tweens lets a click during an animation start the new move from
            // wherever the container is now.
            _leftContainer.DOKill();
            _rightContainer.DOKill();
            if (_isSeparated)
            {
                _leftContainer.DOLocalMove(_leftLocalStartPos, 0.3f).SetEase(Ease.OutBack);
                _rightContainer.DOLocalMove(_rightLocalStartPos, 0.3f).SetEase(Ease.OutBack);;
            }
            else
            {
                // Only X changes here; Y and Z stay as they are. With _offset 1 and left start x
                // -2, left goes to -3 and right goes to its start x plus 1.
                _leftContainer.DOLocalMoveX(_leftLocalStartPos.x - _offset, 0.3f).SetEase(Ease.OutBack);;
                _rightContainer.DOLocalMoveX(_rightLocalStartPos.x + _offset,0.3f).SetEase(Ease.OutBack);;
            }
            
            // The flag flips as soon as the tween starts, not when it ends, so quick repeated
            // clicks alternate direction each time.
            _isSeparated = !_isSeparated;
        }
    }
}
