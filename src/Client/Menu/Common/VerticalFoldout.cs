/*
 * A foldout that animates a UI element's height between zero and the combined height of its
 * children, ChildSize per child, and deactivates the element once it is closed. Open and Close
 * only set the target state. Tick, run each frame, moves the height toward that target and
 * rebuilds the layout of the element and its parent.
 */
using System;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Common
{
    public class VerticalFoldout : ITickable
    {
        public string Name;
        private IUITransform _transform;
        private bool _isOpen;
        private float _size;

        public int ChildSize = 82;
        public float Speed = 0.25f;

        public VerticalFoldout(IUITransform transform)
        {
            if (transform == null)
            {
                throw new ArgumentNullException(nameof(transform));
            }

            _transform = transform;
            _isOpen = false;
            _transform.Active = false;
            SetSize(0);
        }

        public IUITransform Transform => _transform;
        public bool IsOpen => _isOpen;
        

        public void Open()
        {
            _isOpen = true;
            // Activating at once lets the children show while the height grows; Close leaves the
            // element active until Tick has shrunk it.
            _transform.Active = true;
        }
        
        public void Close()
        {
            _isOpen = false;
        }
        
        public void Toggle()
        {
            if (_isOpen)
            {
                Close();
                return;
            }
            
            Open();
        }


        public void Tick()
        {
            int totalSize = ChildSize * _transform.ChildCount;

            float targetSize = _isOpen ? totalSize : 0;
            float distance = totalSize * Speed;

            // The step scales with the full height: three children give 246, times Speed 0.25 is
            // 61.5, times 32 is 1968 units a second, so opening takes about 0.125 seconds.
            _size = Mathf.MoveTowards(_size, targetSize, (Time.deltaTime * distance) * 32);
            SetSize(Mathf.RoundToInt(_size));

            // A closing element is deactivated once its height falls below 8 units.
            if (!_isOpen && _size < 8)
            {
                _transform.Active = false;
                RebuildLayout();
            }
        }

        private void SetSize(int size)
        {
            _size = size;

            float _ = Mathf.Floor(_size) + (2 - _size % 2);
            int totalSize = ChildSize * _transform.ChildCount;

            _transform.Size = new Vector2(_transform.Size.x, Mathf.Clamp(_size, 0, totalSize));

            RebuildLayout();
        }

        private void RebuildLayout()
        {
            _transform.RebuildLayout();
            _transform.Parent.RebuildLayout();
        }

        public class Factory : PlaceholderFactory<VerticalFoldout>
        {
        }
    }
}
