/*
 * Posts the sound event named in the input field on each button click, with this object as the
 * source. While the component lives, Wwise logging is forced on and the master volume is set to
 * 80. The previous logging flag is restored on destroy.
 */
using Fennelia.Sound;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

public class AudioTesterPlayground : MonoBehaviour
{
    [SerializeField]
    private UITextMeshInputField _inputField;
    [SerializeField]
    private UIButton _button;
    [Inject]
    private ISoundManager _soundManager;

    private bool _loggingEnabled;
    
    private void Start()
    {
        _button.OnClicked += HandleClicked;
        _loggingEnabled = SoundManager.IsWwiseLoggingEnabled;
        SoundManager.IsWwiseLoggingEnabled = true;
        _soundManager.SetMasterVolume(80);
    }

    private void OnDestroy()
    {
        _button.OnClicked -= HandleClicked;
        SoundManager.IsWwiseLoggingEnabled = _loggingEnabled;
    }
    
    private void HandleClicked()
    {
        _soundManager.PostEvent(_inputField.InputFieldValue, gameObject);
    }
}
