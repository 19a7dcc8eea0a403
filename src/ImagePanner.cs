/*
 * Pans a UI element back and forth horizontally between its starting position and a point
 * panDistance to the right, easing each leg with SmoothStep. Each leg takes panDistance / panSpeed
 * seconds, which is 100 with the defaults.
 */
using UnityEngine;

public class ImagePanner : MonoBehaviour
{
    [Header("Panning Settings")]
    [SerializeField]
    private float panSpeed = 2f;

    [SerializeField]
    private float panDistance = 200f;

    [SerializeField]
    private bool startPanningRight = true;

    [HideInInspector]
    public bool PanningEnabled = true;

    [SerializeField]
    private RectTransform rectTransform;

    private float panTimer;

    private Vector2 startPos;

    private Vector2 endPos;

    private float journeyLength;

    private bool isMovingForward;

    private void Start()
    {
        // Replaces the serialized reference with this object's own RectTransform.
        rectTransform = GetComponent<RectTransform>();
        startPos = rectTransform.anchoredPosition;
        journeyLength = panDistance;
        endPos = startPos + Vector2.right * journeyLength;
        if (startPanningRight)
        {
            isMovingForward = false;
            // Initial progress works out to panSpeed² / 2. For a speed of 2 that is 2, so the
            // first frame clamps to startPos and turns forward. For a speed of 1 it is 0.5, so
            // panning starts midway and heads back to startPos.
            panTimer = journeyLength / 2f * panSpeed;
        }
        else
        {
            isMovingForward = true;
            panTimer = 0f;
        }
    }

    private void Update()
    {
        if (!PanningEnabled)
        {
            return;
        }

        if (PanningEnabled)
        {
            panTimer += Time.deltaTime;
        }

        // Fraction of the current leg; Mathf.SmoothStep clamps it to 0..1 before easing.
        float progress = panTimer * panSpeed / journeyLength;
        if (isMovingForward)
        {
            float t = Mathf.SmoothStep(0f, 1f, progress);
            rectTransform.anchoredPosition = Vector2.Lerp(startPos, endPos, t);
            if (progress >= 1f)
            {
                isMovingForward = false;
                panTimer = 0f;
            }
        }
        else
        {
            float t2 = Mathf.SmoothStep(0f, 1f, progress);
            rectTransform.anchoredPosition = Vector2.Lerp(endPos, startPos, t2);
            if (progress >= 1f)
            {
                isMovingForward = true;
                panTimer = 0f;
            }
        }
    }
}
