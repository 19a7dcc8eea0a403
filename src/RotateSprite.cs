/*
 * Spins the image continuously about its z axis at speed degrees per second, using scaled frame
 * time.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.UI;

public class RotateSprite : MonoBehaviour
{
	[SerializeField]
	private Image SpriteToRotate;
	[SerializeField]
	private float speed;

	private void Update () {
		SpriteToRotate.transform.Rotate (new Vector3 (0, 0, 1), speed * Time.deltaTime);
	}
}
