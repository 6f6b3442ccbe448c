/*
 * Shows and toggles the sound-effect and music settings with on/off sprites. OnEnable redraws both
 * sprites from AudioManager's current state, and each toggle flips its setting and redraws its
 * sprite. SetSprite gives the sprite and all three button states the same name, so the button
 * keeps showing it. OnEnable and OnDisable also show and hide the debug button when the
 * preferences place it on this screen.
 */
using UnityEngine;

public class OptionsScreen : MonoBehaviour
{
    public tk2dSprite sfxToggleSprite;
    public tk2dSprite musicToggleSprite;

    private tk2dButton sfxButton;
    private tk2dButton musicButton;

    private static string on_sprite = "btn_toggle_on";
    private static string off_sprite = "btn_toggle_off";

    private void Awake()
    {
        // Each button is read from the same GameObject as its toggle sprite.
        sfxButton = sfxToggleSprite.gameObject.GetComponent<tk2dButton>();
        musicButton = musicToggleSprite.gameObject.GetComponent<tk2dButton>();
    }

    private void OnEnable()
    {
        SetSFXSprite();
        SetMusicSprite();

        // Top-Right button for Debug Menu.
        if (UIPreferences.IsShowDebugMenuBug == UIPreferences.DebugMenuBug.ShowInOptions)
        {
            BBDebugRegister.SetMenuAsDebugBug();
        }
    }

    private void OnDisable()
    {
        // Remove debug bug button.
        if (UIPreferences.IsShowDebugMenuBug == UIPreferences.DebugMenuBug.ShowInOptions)
        {
            BBDebug.instance().HideDebugBugButton();
        }
    }

    private void SFXToggle()
    {
        // Flips the global setting, then redraws the sprite from the new state.
        AudioManager.Instance.EnableSFX(!AudioManager.IsSFXEnabled);
        SetSFXSprite();
    }

    private void MusicToggle()
    {
        AudioManager.Instance.EnableMusic(!AudioManager.IsMusicEnabled);
        SetMusicSprite();
    }

    private void SetSFXSprite()
    {
        if (!sfxToggleSprite)
        {
            return;
        }

        if (AudioManager.IsSFXEnabled)
        {
            SetSprite(sfxToggleSprite, sfxButton, true);
        } else {
            SetSprite(sfxToggleSprite, sfxButton, false);
        }
    }

    private void SetMusicSprite()
    {
        if (!musicToggleSprite)
        {
            return;
        }

        if (AudioManager.IsMusicEnabled)
        {
            SetSprite(musicToggleSprite, musicButton, true);
        } else {
            SetSprite(musicToggleSprite, musicButton, false);
        }
    }


    private void SetSprite(tk2dSprite sprite, tk2dButton button, bool on)
    {
        string spriteName = on_sprite;
        if (!on)
        {
            spriteName = off_sprite;
        }

        sprite.spriteId = sprite.GetSpriteIdByName(spriteName);

        // All three states get the same name, so a press does not swap the look. UpdateSpriteIds
        // applies the new names.
        button.buttonDownSprite = spriteName;
        button.buttonPressedSprite = spriteName;
        button.buttonUpSprite = spriteName;
        button.UpdateSpriteIds();
    }
}
