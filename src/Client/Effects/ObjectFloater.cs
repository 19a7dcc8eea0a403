/*
 * Bobs the object along _direction between its local origin and _direction, once every 2π/_speed
 * seconds. The random phase offset keeps several floaters out of step.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Effects
{
    public class ObjectFloater : MonoBehaviour
    {
        [SerializeField] private float _speed = 8;
        [SerializeField] private Vector3 _direction = Vector3.up;

        private float _offset;
        
    	private void Awake()
        {
            _offset = Random.value;
        }
        
        private void Update()
        {
            float t = (Mathf.Sin((Time.time + _offset) * _speed) + 1.0f) / 2.0f;
            var newPosition = _direction * t;
            transform.localPosition = newPosition;
        }
    }
}
