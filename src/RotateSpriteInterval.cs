/*
 * After StartRotation, rotates the sprite every interval seconds, starting 0.5 s after the call;
 * CleanUp cancels every repeating invoke on this component.
 */
using DG.Tweening;
using UnityEngine;

public class RotateSpriteInterval : MonoBehaviour
{
	[SerializeField]
	private RectTransform SpriteToRotate;
	[SerializeField]
	private float interval;
	[SerializeField]
	private float angle;

	public void StartRotation()
	{
		// doRotate is invoked by its name string, so renaming the method silently stops the
		// rotation.
		InvokeRepeating ("doRotate", 0.5f, interval);
	}

	void doRotate()
	{
		// Tweens toward a z rotation of -angle over 0.4 s and plays it twice with incremental
		// looping.
		SpriteToRotate.DORotate (new Vector3 (0, 0, -angle), 0.4f).SetLoops (2, LoopType.Incremental);
	}

	public void CleanUp()
	{
		CancelInvoke ();
	}
}
