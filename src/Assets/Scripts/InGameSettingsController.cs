/*
 * Runs the in-game settings panel. Show loads stored preferences into the controls, and the volume
 * handlers push slider changes straight to the audio mixer. SaveAndHide writes every control back
 * to PlayerPrefs, reapplies the volumes and camera style, and closes the panel. Volume sliders are
 * treated as 0 to 100 and mapped linearly onto mixer attenuation in decibels. While the panel is
 * open the settings button stays disabled.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InGameSettingsController : MonoBehaviour
{
    public Button settingsButton;

    public CameraController cameraController;

    public Slider masterVolumeSlider;

    public Slider musicVolumeSlider;

    public Slider effectVolumeSlider;

    public Slider panSpeedSlider;

    public Slider zoomSpeedSlider;

    public Dropdown cameraStyleDropdown;

    public Text masterVolumeValueText;

    public Text musicVolumeValueText;

    public Text effectVolumeValueText;

    public AudioMixer audioMixer;

    public void Show()
    {
        // Absent preferences fall back to 100 for each volume, 5 for pan and zoom speed, and 0 for
        // the camera style index.
        masterVolumeSlider.value = PlayerPrefs.GetInt(Defines.Setting.MasterVolume.ToString(), 100);
        musicVolumeSlider.value = PlayerPrefs.GetInt(Defines.Setting.MusicVolume.ToString(), 100);
        effectVolumeSlider.value = PlayerPrefs.GetInt(Defines.Setting.EffectVolume.ToString(), 100);
        panSpeedSlider.value = PlayerPrefs.GetInt(Defines.Setting.PanSpeed.ToString(), 5);
        zoomSpeedSlider.value = PlayerPrefs.GetInt(Defines.Setting.ZoomSpeed.ToString(), 5);
        cameraStyleDropdown.value = PlayerPrefs.GetInt(Defines.Setting.CameraStyle.ToString(), 0);
        masterVolumeValueText.text = masterVolumeSlider.value.ToString();
        musicVolumeValueText.text = musicVolumeSlider.value.ToString();
        effectVolumeValueText.text = effectVolumeSlider.value.ToString();
        // Disabling the button keeps the panel from being reopened while it is showing;
        // SaveAndHide enables it again.
        settingsButton.interactable = false;
        gameObject.GetComponent<Visible>().SetVisible(true);
    }

    public void MasterVolumeChanged(float volume)
    {
        // Maps 0..100 onto -80..0 dB. A value of 100 gives 0, 50 gives (1 - 0.5) * -80 = -40, and
        // 0 gives -80.
        audioMixer.SetFloat("MasterVolume", (1f - volume / 100f) * -80f);
    }

    public void MusicVolumeChanged(float volume)
    {
        audioMixer.SetFloat("MusicVolume", (1f - volume / 100f) * -80f);
    }

    public void EffectsVolumeChanged(float volume)
    {
        audioMixer.SetFloat("EffectsVolume", (1f - volume / 100f) * -80f);
    }

    public void SaveAndHide()
    {
        // Slider values are floats and are truncated to int when stored, matching the GetInt reads
        // in Show.
        PlayerPrefs.SetInt(Defines.Setting.MasterVolume.ToString(), (int)masterVolumeSlider.value);
        PlayerPrefs.SetInt(Defines.Setting.MusicVolume.ToString(), (int)musicVolumeSlider.value);
        PlayerPrefs.SetInt(Defines.Setting.EffectVolume.ToString(), (int)effectVolumeSlider.value);
        // Reapplies the mixer from the final slider values, using the same 0..100 to -80..0 dB
        // mapping as the change handlers.
        audioMixer.SetFloat("MasterVolume", (1f - masterVolumeSlider.value / 100f) * -80f);
        audioMixer.SetFloat("MusicVolume", (1f - musicVolumeSlider.value / 100f) * -80f);
        audioMixer.SetFloat("EffectsVolume", (1f - effectVolumeSlider.value / 100f) * -80f);
        PlayerPrefs.SetInt(Defines.Setting.PanSpeed.ToString(), (int)panSpeedSlider.value);
        PlayerPrefs.SetInt(Defines.Setting.ZoomSpeed.ToString(), (int)zoomSpeedSlider.value);
        PlayerPrefs.SetInt(Defines.Setting.CameraStyle.ToString(), cameraStyleDropdown.value);
        PlayerPrefs.Save();
        // The dropdown index is cast straight to the camera style enum, so the order of the
        // dropdown options must match the enum's order.
        cameraController.SetCameraStyle((Defines.CameraStyle)cameraStyleDropdown.value);
        gameObject.GetComponent<Visible>().SetVisible(false);
        settingsButton.interactable = true;
    }

    public void QuitToMainMenu()
    {
        // GameObject.Find only locates active objects by name. The object it finds is destroyed
        // before the MainMenu scene loads.
        Destroy(GameObject.Find("NewGameParams"));
        SceneManager.LoadScene("MainMenu");
    }
}
