/*
 * Lets a UI layer join the shared selection-layer stack.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.UI
{
	public class UISelectionLayer : MonoBehaviour, IUISelectionLayer
	{
		/// <summary>
		/// Awake uses this field, so it must be injected before Awake runs.
		/// </summary>
		[Inject] private IUISelectionLayerStack _layerStack;
		[Tooltip("Determines if this selection layer should be pushed automatically on Awake. Only one layer should use this in a scene.")]
		[SerializeField] private bool _pushOnAwake = false;
		[Tooltip("If set this selectable will automatically become selected when the layer is pushed onto the stack.")]
		[SerializeField] private Selectable _defaultSelectable;
		[Tooltip("Used for enabling/disabling interaction when this layer is pushed/popped onto the stack. Should typically be a component on the same object as the UISelectionLayer, but does not have to be.")]
		[SerializeField] private CanvasGroup _canvasGroup;
		[Tooltip("Does this layer require a selectable to be selected at all times? Generally this is true, but some layers may lack a selectable (f.ex. the root layers for the adventure/battle HUDs).")]
		[SerializeField] private bool _requireSelectable = true;

		private bool _registered;

		public Selectable DefaultSelectable { get => _defaultSelectable; set => _defaultSelectable = value; }
		/// <summary>
		/// This reads and writes the CanvasGroup directly, so it needs _canvasGroup to be assigned.
		/// </summary>
		public bool Interactable { get => _canvasGroup.interactable; set => _canvasGroup.interactable = value; }
		public bool RequiresSelectable { get => _requireSelectable; set => _requireSelectable = value; }

		private void Awake()
		{
			// A layer without a CanvasGroup logs an error and is never registered or pushed.
			if (_canvasGroup == null)
			{
				Debug.LogError($"{this} is missing a CanvasGroup.", this);
				return;
			}

			_layerStack.Register(this);
			// This flag makes OnDestroy unregister only a layer that was registered.
			_registered = true;

			if (_pushOnAwake)
			{
				_layerStack.Push(this);
			}
		}

		private void OnDestroy()
		{
			if (_registered)
			{
				_layerStack.Unregister(this);
				_registered = false;
			}
		}
	}
}
