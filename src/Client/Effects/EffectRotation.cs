using UnityEngine;

namespace SongsOfConquest.Client.Effects
{
	// EffectRotation is a simple effect that allows you to assign a rotation vector to an object, which describes how quickly that object should rotate.
	//
	// NOTES:
	//  - The object rotates around it's own pivot point at an independent speed per axis.

	[ExecuteInEditMode]
	public class EffectRotation : MonoBehaviour, ISerializationCallbackReceiver
	{
		[Header("Rotate axises by degrees per second")]
		public Vector3 rotateVector = Vector3.zero;

		[Header("Should the rotation take place in local or world space?")]
		public SpaceEnum RotationSpace;
	    
		/// <summary>
		/// Rotation captured on Awake, restored before the scene is saved so the spinning seen in edit
		/// mode is not saved into the scene.
		/// </summary>
		protected Quaternion _originalRotation;

		void Awake()
		{
			_originalRotation = transform.rotation;
		}

#if UNITY_EDITOR
		void OnEnable()
		{
			UnityEditor.SceneManagement.EditorSceneManager.sceneSaving += OnSceneSaving;
		}

		void OnDisable()
		{
			UnityEditor.SceneManagement.EditorSceneManager.sceneSaving -= OnSceneSaving;
		}

		private void OnSceneSaving(UnityEngine.SceneManagement.Scene scene, string path)
		{
			if (!Application.isPlaying && gameObject.scene == scene)
				transform.rotation = _originalRotation;
		}
#endif

		// Every frame, rotate the object by multiplying the rotate vector with the deltaTime relative to the frame.
		void Update()
		{
			// rotateVector holds degrees per second per axis; scaling by deltaTime keeps speed
			// independent of frame rate.
			transform.Rotate(rotateVector * Time.deltaTime, RotationSpace == SpaceEnum.Local ? Space.Self : Space.World);
		}

		public void OnBeforeSerialize()
		{
			// Runs in edit mode as well because of ExecuteInEditMode.
		}

		public void OnAfterDeserialize()
		{
		}

		public enum SpaceEnum
		{
			Local,
			World
		}
	}
}
