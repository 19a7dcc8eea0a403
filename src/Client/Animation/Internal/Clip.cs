/*
 * Serializable animation data. A clip holds a name, a loop flag, a random-start flag, a base frame
 * rate, a wind effect and an ordered array of frames, and each frame holds an index, a speed and a
 * trigger name.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Client.Animation.Internal
{
    [Serializable]
    public class Clip : IClip
    {
        [SerializeField] private bool _loop;
        [SerializeField] private bool _randomStart;
        [SerializeField] private string _name = "";
        [SerializeField] private float _frameRate = 6f;
        [SerializeField] private WindEffect _windEffect;
        [SerializeField] private Frame[] _frames;
        
        public string Name => _name;
        public bool Loop => _loop;
        public bool RandomStart => _randomStart;

        /// <summary>
        /// The stored _frameRate is only the input here: the rate callers get is whatever
        /// _windEffect.GetFrameRate returns for it.
        /// </summary>
        public float FrameRate => _windEffect.GetFrameRate(_frameRate);

        /// <summary>
        /// Length and the indexer read _frames directly, so valid indices run from 0 to Length - 1,
        /// and an index outside that range throws.
        /// </summary>
        public int Length => _frames.Length;
        public IFrame this[int index] => _frames[index];
    }

    [Serializable]
    public class Frame : IFrame
    {
        [SerializeField] private int _index;
        [SerializeField] private float _speed = 1f;
        [SerializeField] private string _triggerName = "";

        public int Index => _index;
        public float Speed => _speed;
        public string TriggerName => _triggerName;
    }
}
