/*
 * Chooses between the classic and winter main-menu animations. Zenject calls Setup with the game
 * config. Each config change copies the boolean under _winter2022ThemeConfigKey into the client
 * settings, defaulting to false. SetupCurrentTheme, called from elsewhere, reads that setting,
 * hides the winter objects, then activates and plays one theme. OnDestroy removes the config
 * subscription.
 */
using DG.Tweening;
using Fennelia.GameConfig;
using SongsOfConquest.Client.Settings;
using UnityEngine;
using Zenject;

public class MainMenuThemeManager : MonoBehaviour
{
    [Header("Classic campaign theme")]
    [SerializeField]
    private Animation _classicThemeAnimation;
    
    [Header("Winter 2022 theme")]
    [SerializeField]
    private Animation _winter2022ThemeAnimation;
    [SerializeField]
    private CanvasGroup _frostCorners;
    [SerializeField]
    private string _winter2022ThemeConfigKey;
    
    [Inject]
    private IClientSettings _clientSettings;

    private IGameConfig _gameConfig;

    [Inject]
    private void Setup(IGameConfig gameConfig)
    {
        _gameConfig = gameConfig;
        _gameConfig.OnChanged += HandleChanges;
    }

    private void HandleChanges()
    {
        // This only stores the setting; the visible theme changes only on the next
        // SetupCurrentTheme call.
        _clientSettings.ShowWinter2022ThemeInMainMenu = _gameConfig.GetValue(_winter2022ThemeConfigKey, false);
    }

    public void SetupCurrentTheme()
    {
        // Winter objects are hidden first every time. The classic animation is hidden only on the
        // winter path and re-enabled on the classic path.
        ClearExtraThemes();

        if (_clientSettings.ShowWinter2022ThemeInMainMenu)
        {
            SetupWinter2022Theme();
        }
        else
        {
            // Default to classic theme.
            SetupClassicTheme();
        }
    }

    private void SetupClassicTheme()
    {
        _classicThemeAnimation.gameObject.SetActive(true);
        _classicThemeAnimation.Play();
    }

    private void SetupWinter2022Theme()
    {
        // Hide classic theme.
        ClearClassicTheme();
        
        // Fade in frost corners.
        _winter2022ThemeAnimation.gameObject.SetActive(true);
        _winter2022ThemeAnimation.Play();
        if (_frostCorners != null)
        {
            _frostCorners.gameObject.SetActive(true);
        }
        
        // Do the frost corners stuff...
        if (_frostCorners != null)
        {
            // The corners fade to 0.8 alpha over five seconds, starting from whatever alpha the
            // CanvasGroup already has.
            _frostCorners.DOFade(0.8f, 5f);
        }
    }

    private void ClearExtraThemes()
    {
        ClearWinter2022Theme();
    }

    private void ClearClassicTheme()
    {
        _classicThemeAnimation.gameObject.SetActive(false);
    }

    private void ClearWinter2022Theme()
    {
        if (_frostCorners != null)
        {
            _frostCorners.gameObject.SetActive(false);
        }
        _winter2022ThemeAnimation.gameObject.SetActive(false);
    }
    
    private void OnDestroy()
    {
        // _gameConfig stays null if Setup was never injected, and then there is nothing to
        // unsubscribe.
        if (_gameConfig == null)
        {
            return;
        }
        
        _gameConfig.OnChanged -= HandleChanges;
    }
}
