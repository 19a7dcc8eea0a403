// Stand-in for the engine's camera rig package: virtual cameras with priorities that follow and aim at targets, and a brain that drives its camera from the live one.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        GameObject VirtualCameraGameObject { get; }
    }

    public struct LensSettings
    {
        public float FieldOfView;
    }

    public class CinemachineVirtualCamera : MonoBehaviour, ICinemachineCamera
    {
        // Enabled cameras in the order they became live; the brain picks among them.
        internal static readonly List<CinemachineVirtualCamera> Enabled = new List<CinemachineVirtualCamera>();

        public LensSettings m_Lens = new LensSettings { FieldOfView = 40f };

        [SerializeField] private int m_Priority = 10;
        private Transform _follow;
        private Vector3 _followOffset;

        public int Priority
        {
            get => m_Priority;
            set => m_Priority = value;
        }

        // The camera keeps the offset it had from the target when the target was set.
        public Transform Follow
        {
            get => _follow;
            set
            {
                _follow = value;
                _followOffset = value != null ? transform.position - value.position : Vector3.zero;
            }
        }

        public Transform LookAt { get; set; }

        public GameObject VirtualCameraGameObject => this != null ? gameObject : null;

        private void OnEnable()
        {
            Enabled.Remove(this);
            Enabled.Add(this);
        }

        private void OnDisable()
        {
            Enabled.Remove(this);
        }

        private void LateUpdate()
        {
            if (_follow != null)
            {
                transform.position = _follow.position + _followOffset;
            }
            if (LookAt != null && (LookAt.position - transform.position).sqrMagnitude > 1e-6f)
            {
                transform.LookAt(LookAt);
            }
        }
    }

    public class CinemachineFramingTransposer : MonoBehaviour
    {
        public enum AdjustmentMode
        {
            ZoomOnly,
            DollyOnly,
            DollyThenZoom
        }

        public AdjustmentMode m_AdjustmentMode = AdjustmentMode.ZoomOnly;
    }

    // Puts its camera where the live virtual camera is: the enabled one with the highest priority,
    // the most recently enabled one among equals.
    public class CinemachineBrain : MonoBehaviour
    {
        public ICinemachineCamera ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCamera best = null;
                foreach (CinemachineVirtualCamera candidate in CinemachineVirtualCamera.Enabled)
                {
                    if (candidate != null && candidate.isActiveAndEnabled && (best == null || candidate.Priority >= best.Priority))
                    {
                        best = candidate;
                    }
                }
                return best;
            }
        }

        private void LateUpdate()
        {
            if (!(ActiveVirtualCamera is CinemachineVirtualCamera live))
            {
                return;
            }
            transform.position = live.transform.position;
            transform.rotation = live.transform.rotation;
            if (TryGetComponent(out Camera outputCamera))
            {
                outputCamera.fieldOfView = live.m_Lens.FieldOfView;
            }
        }
    }
}
