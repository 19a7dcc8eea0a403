using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.InputManagement
{
    // When a held direction repeats: first after Delay seconds, then every Interval seconds.
    // Zero fields fall back to 0.4 s and 0.15 s.
    [Serializable]
    public struct LinearRepeatSettings
    {
        public float Delay;
        public float Interval;

        internal float EffectiveDelay => Delay > 0f ? Delay : 0.4f;

        internal float EffectiveInterval => Interval > 0f ? Interval : 0.15f;
    }

    // Turns a stick into single grid steps: an axis steps once when it passes the dead zone and
    // again only after falling back under the threshold. Input is scaled so that maxJoyRange
    // counts as a full deflection.
    public class ClickAxis2Poller
    {
        private readonly float _deadZone;
        private readonly float _threshold;
        private readonly float _maxJoyRange;
        private bool2 _engaged;

        private ClickAxis2Poller(float deadZone, float threshold, float maxJoyRange)
        {
            _deadZone = deadZone;
            _threshold = threshold;
            _maxJoyRange = maxJoyRange > 0f ? maxJoyRange : 1f;
        }

        public static ClickAxis2Poller Create(float deadZone, float threshold, float maxJoyRange)
        {
            return new ClickAxis2Poller(deadZone, threshold, maxJoyRange);
        }

        public int2 Tick(float2 input)
        {
            int x = Step(input.x, ref _engaged.x);
            int y = Step(input.y, ref _engaged.y);
            return new int2(x, y);
        }

        private int Step(float value, ref bool engaged)
        {
            float scaled = Mathf.Clamp(value / _maxJoyRange, -1f, 1f);
            float magnitude = Mathf.Abs(scaled);
            if (engaged)
            {
                engaged = magnitude >= _threshold;
                return 0;
            }

            if (magnitude < _deadZone)
            {
                return 0;
            }

            engaged = true;
            return Math.Sign(scaled);
        }
    }

    // Stick navigation between points: a push selects the nearest point in the pushed direction,
    // starting from the selected point or from StartPosition. Directions are snapped to
    // targetCount sectors and a point may lie up to radius degrees off the snapped direction.
    public class GamepadNavigatePoints
    {
        private const float DeadZone = 0.5f;

        private readonly LinearRepeatSettings _repeat;
        private readonly int _targetCount;
        private readonly float _radius;
        private float _nextStepTime = -1f;

        public GamepadNavigatePoints(LinearRepeatSettings repeatSettings, int targetCount, float radius)
        {
            _repeat = repeatSettings;
            _targetCount = Math.Max(1, targetCount);
            _radius = radius;
        }

        // One unit cell per point, centred on it.
        public List<Rect> Rects { get; } = new List<Rect>();

        public int Selected { get; set; } = -1;

        public float2? StartPosition { get; set; }

        public void AddPoints(IEnumerable<Vector2Int> points)
        {
            foreach (Vector2Int point in points)
            {
                Rects.Add(new Rect(point.x - 0.5f, point.y - 0.5f, 1f, 1f));
            }
        }

        public Vector2Int SelectedAsVecInt2()
        {
            float2 origin = Origin();
            return new Vector2Int(Mathf.RoundToInt(origin.x), Mathf.RoundToInt(origin.y));
        }

        // Returns true when the selection moved.
        public bool Tick(float2 input)
        {
            float length = Mathf.Sqrt(input.x * input.x + input.y * input.y);
            float now = Time.unscaledTime;
            if (length < DeadZone)
            {
                _nextStepTime = -1f;
                return false;
            }

            if (_nextStepTime >= 0f && now < _nextStepTime)
            {
                return false;
            }

            _nextStepTime = now + (_nextStepTime < 0f ? _repeat.EffectiveDelay : _repeat.EffectiveInterval);

            float sector = 360f / _targetCount;
            float direction = Mathf.Round(Mathf.Atan2(input.y, input.x) * Mathf.Rad2Deg / sector) * sector;
            float2 origin = Origin();
            int best = -1;
            float bestScore = float.MaxValue;
            for (int i = 0; i < Rects.Count; i++)
            {
                if (i == Selected)
                {
                    continue;
                }

                Vector2 offset = Rects[i].center - (Vector2)origin;
                if (offset.sqrMagnitude < 0.0001f)
                {
                    continue;
                }

                float angle = Mathf.Abs(Mathf.DeltaAngle(direction, Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg));
                if (angle > _radius)
                {
                    continue;
                }

                float score = offset.magnitude * (1f + angle / Math.Max(_radius, 1f));
                if (score < bestScore)
                {
                    bestScore = score;
                    best = i;
                }
            }

            if (best < 0)
            {
                return false;
            }

            Selected = best;
            StartPosition = null;
            return true;
        }

        private float2 Origin()
        {
            if (Selected >= 0 && Selected < Rects.Count)
            {
                Vector2 center = Rects[Selected].center;
                return new float2(center.x, center.y);
            }

            return StartPosition ?? new float2(0f, 0f);
        }
    }
}
