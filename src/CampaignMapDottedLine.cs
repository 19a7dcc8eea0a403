/*
 * Draws a dotted cubic Bezier path between two UI rects and can reveal its dots one at a time with
 * sound. Setup computes the endpoints and the curve strength, then instantiates every dot at once.
 * It samples the curve at 1001 points and thins them to points about _dotDensity apart. If the
 * line was not set up as visible from the start, Start runs the reveal coroutine. That coroutine
 * activates the dots in list order and completes the Async returned by StartAnimation. Start reads
 * _visibleFromStart, so Setup has to run before the first frame for that choice to take effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.MapEntities;
using UnityEngine;

public class CampaignMapDottedLine : MonoBehaviour
{
    private List<GameObject> _dots = new List<GameObject>();

    [SerializeField]
    private GameObject _dotPrefab;

    [SerializeField]
    private float _totalAnimationDuration = 1f;

    /// <summary>
    /// Used as the distance between neighbouring dots in anchored units, so a larger value gives
    /// fewer dots.
    /// </summary>
    [SerializeField]
    [Range(0.1f, 50f)]
    private float _dotDensity = 1f;

    [SerializeField]
    private Transform _dotContainer;

    [SerializeField]
    private float _minStrength = 0.2f;

    [SerializeField]
    private float _maxStrength = 0.8f;

    [SerializeField]
    private float _minDistance = 200f;

    [SerializeField]
    private float _maxDistance = 600f;

    private ISoundManager _soundManager;

    private Async _animationAsync;

    private float _curveStrength;

    private Vector2 startPos;

    private Vector2 endPos;

    private int _teamColor;

    private bool _visibleFromStart;

    public void Setup(RectTransform start, RectTransform end, int teamColor, bool visibleFromStart, ISoundManager soundManager)
    {
        _soundManager = soundManager;
        _visibleFromStart = visibleFromStart;
        _teamColor = teamColor;
        startPos = start.anchoredPosition;
        // Moves each endpoint down by half its rect's height before the curve is built.
        startPos.y -= start.rect.height / 2f;
        endPos = end.anchoredPosition;
        endPos.y -= end.rect.height / 2f;
        // The horizontal distance between the endpoints sets how far the control points are pushed
        // down, so closer endpoints curve more.
        _curveStrength = GetCurveStrength(Math.Abs(startPos.x - endPos.x));
        DrawDottedBezierCurve();
    }

    private void Start()
    {
        if (!_visibleFromStart)
        {
            StartCoroutine(AnimationRoutine());
        }
    }

    public Async StartAnimation()
    {
        _animationAsync = new Async();
        return _animationAsync;
    }

    private IEnumerator AnimationRoutine()
    {
        yield return new WaitForSeconds(0.5f);
        // Spreads the total duration over the dots: 4 dots over 1 second wait 0.25 seconds before
        // each one.
        float waitBetweenDots = _totalAnimationDuration / (float)_dots.Count;
        int i = 0;
        while (i < _dots.Count)
        {
            GameObject dot = _dots[i];
            // Each dot becomes active at zero scale, then pops to full size with an overshooting
            // tween after its wait.
            dot.transform.localScale = Vector3.zero;
            dot.gameObject.SetActive(value: true);
            yield return new WaitForSeconds(waitBetweenDots);
            dot.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack);
            // Progress runs from 1/n up to exactly 1 on the last dot, and it feeds the DotProgress
            // parameter before each dot sound.
            float progress = (float)(i + 1) / (float)_dots.Count;
            _soundManager.SetRTCPValue("DotProgress", progress);
            _soundManager.PostEvent("Common_MissionSelect_Dot");
            i++;
        }

        yield return new WaitForSeconds(0.1f);
        _soundManager.PostEvent("Common_MissionSelect_Gem");
        _animationAsync.Complete();
        _animationAsync = null;
    }

    private float GetCurveStrength(float input)
    {
        if (input > _maxDistance)
        {
            return _minStrength;
        }

        if (input <= _minDistance)
        {
            return _maxStrength;
        }

        // Linear from _maxStrength at _minDistance down to _minStrength at _maxDistance; with the
        // defaults, 400 gives 0.8 + 200 × (−0.6) / 400 = 0.5.
        return _maxStrength + (input - _minDistance) * (_minStrength - _maxStrength) / (_maxDistance - _minDistance);
    }

    private void DrawDottedBezierCurve()
    {
        // 1000 intervals yield 1001 points, including both ends, which are close enough that their
        // summed lengths approximate the arc length.
        List<Vector2> list = SampleBezierCurve(1000);
        foreach (Vector2 item in SpacePointsEvenly(list, _dotDensity).ToArray())
        {
            GameObject dot = UnityEngine.Object.Instantiate(_dotPrefab, _dotContainer);
            _dots.Add(dot);
            dot.GetComponent<RectTransform>().anchoredPosition = item;
            dot.GetComponentInChildren<TeamColorUINode>().Color = _teamColor;
            // Dots stay hidden until the reveal coroutine shows them, unless the line is visible
            // from the start.
            dot.SetActive(_visibleFromStart);
        }
    }

    private List<Vector2> SampleBezierCurve(int samples)
    {
        List<Vector2> list = new List<Vector2>();
        int i = 0;
        while (i <= samples)
        {
            float t = (float)i / (float)samples;
            list.Add(CalculateBezierPoint(t, startPos, endPos));
            i++;
        }

        return list;
    }

    private List<Vector2> SpacePointsEvenly(List<Vector2> points, float spacing)
    {
        // The first sample, the curve start, is always kept.
        List<Vector2> list = new List<Vector2> { points[0] };
        float distanceSinceLastPoint = 0f;
        for (int i = 1; i < points.Count; i++)
        {
            // Running arc length since the last emitted point; subtracting spacing carries the
            // leftover into the following segments.
            distanceSinceLastPoint += Vector2.Distance(points[i - 1], points[i]);
            while (distanceSinceLastPoint >= spacing)
            {
                // Vector2.Lerp clamps t to 0..1, so when spacing exceeds this segment's length the
                // point lands on points[i].
                float t = spacing / Vector2.Distance(points[i - 1], points[i]);
                Vector2 item = Vector2.Lerp(points[i - 1], points[i], t);
                list.Add(item);
                distanceSinceLastPoint -= spacing;
            }
        }

        return list;
    }

    private Vector2 CalculateBezierPoint(float t, Vector2 start, Vector2 end)
    {
        // Both control points sit below their endpoints by chord length × strength, so the curve
        // sags downward. With start (0,0), end (400,0) and strength 0.5 they sit at (0,−200) and
        // (400,−200), and t = 0.5 gives (200,−150).
        Vector2 startControl = start + Vector2.down * ((end - start).magnitude * _curveStrength);
        Vector2 endControl = end + Vector2.down * ((end - start).magnitude * _curveStrength);
        float oneMinusT = 1f - t;
        float tSquared = t * t;
        float oneMinusTSquared = oneMinusT * oneMinusT;
        float oneMinusTCubed = oneMinusTSquared * oneMinusT;
        float tCubed = tSquared * t;
        // Cubic Bernstein weights, which sum to 1 for any t.
        return oneMinusTCubed * start + 3f * oneMinusTSquared * t * startControl + 3f * oneMinusT * tSquared * endControl + tCubed * end;
    }
}
