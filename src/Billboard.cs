/*
 * Tilts the object about the x axis to match the camera's pitch, capped at 55 degrees. It updates
 * on zoom changes, focus-camera blends, enable, and once at the end of the first frame. In edit
 * mode it only sets a fixed 55 degree tilt in Start. A global billboarding switch also forces that
 * fixed tilt. On enable, its shadow mode is pushed to all child sprite renderers.
 */
using System.Collections;
using Fennelia.Cartography;
using Fennelia.Cartography.Rendering;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Utilities;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class Billboard : MonoBehaviour
{
	private float _currentAngle;
	/// <summary>
	/// Stops the static events from being subscribed twice, or unsubscribed when they were never
	/// added.
	/// </summary>
	private bool _didRegisterListeners;
	private Camera _activeCamera;
	private Transform _cachedTransform;
    public ShadowCastingMode ShadowCastingMode = ShadowCastingMode.On;

    public void SetCamera(Camera cam)
    {
	    // Setting a new camera reapplies the tilt at once.
	    _activeCamera = cam;
	    HandleCameraRotation();
    }
    
	public void Awake()
	{
		if (!Application.isPlaying)
		{
			return;
		}
		
		_cachedTransform = transform;
		_activeCamera	 = Camera.main;
		RegisterListeners();
	}

	void Start()
	{
		if (!Application.isPlaying)
		{
			transform.rotation = Quaternion.Euler(55, 0, 0);
			return;
		}
		
		StartCoroutine(LateInitialize());
	}

	IEnumerator LateInitialize()
	{
		// Runs after every Start of the first frame has finished, then applies the tilt again.
		yield return new WaitForEndOfFrame();
		HandleCameraRotation();
	}

	public void OnEnable()
	{
		if (!Application.isPlaying)
		{
			return;
		}
			
		HandleCameraRotation();
		HandleShadowCastingModeChanged();
	}

	public void OnDestroy()
	{
		if (!Application.isPlaying)
		{
			return;
		}
			
		// Without this, the static events would keep calling into the destroyed object.
		UnregisterListeners();
	}

	void RegisterListeners()
	{
		if (!_didRegisterListeners)
		{
			_didRegisterListeners = true;
			CameraZoomer.OnZoomChanged += HandleCameraRotation;
			AdventureFocusCameraSystem.OnCameraBlend += HandleCameraBlend;
		}
	}

	void UnregisterListeners()
	{
		if (_didRegisterListeners)
		{
			_didRegisterListeners = false;
			CameraZoomer.OnZoomChanged -= HandleCameraRotation;
			AdventureFocusCameraSystem.OnCameraBlend -= HandleCameraBlend;
		}
	}

	void HandleCameraBlend()
	{
		HandleCameraRotation();
	}

	void HandleCameraRotation()
	{
		if (_activeCamera == null)
		{
			return;
		}
			
		if (CartographyRenderer.TurnOffAllBillboarding)
		{
			_cachedTransform.rotation = Quaternion.Euler(55, 0, 0);
			return;
		}
		
		// Example: a camera pitch of 40 gives 40 and a pitch of 70 gives 55; eulerAngles.x runs
		// from 0 to 360, so a pitch of -10 reads as 350 and is capped at 55.
		var l_angle = Mathf.Min(_activeCamera.transform.rotation.eulerAngles.x,55);
		_cachedTransform.rotation = Quaternion.Euler(l_angle, 0,0);
	}

	public void HandleShadowCastingModeChanged()
	{
		var spriteRenderers = GetComponentsInChildren <SpriteRenderer>(true);

		for (int i = 0; i < spriteRenderers.Length; ++i)
		{
			spriteRenderers[i].shadowCastingMode = ShadowCastingMode;
			// Shadows are always received, whatever the casting mode.
			spriteRenderers[i].receiveShadows    = true; 
		}
	}
}
