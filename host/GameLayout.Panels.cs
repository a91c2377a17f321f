using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using static LayoutKit;

// The Game scene's side buttons and their panels (objectives, event history, ally cards, city names, cards in hand,
// colony view), the in-game settings panel, the city name labels and the music.
public static partial class GameLayout
{
	// The mixer asset: one for the run (Scenes.Register makes it), so what one game's settings set holds in the next.
	public static AudioMixer audioMixer;

	// Called before the scene wakes.
	private static void BuildPanels(GameController gc, GameObject canvas, CameraController camera)
	{
		// Each button swaps its image between its on and off sprites.
		gc.objectivesOn = NamedSprite("Objectives on");
		gc.objectivesOff = NamedSprite("Objectives off");
		gc.eventHistoryOn = NamedSprite("Event history on");
		gc.eventHistoryOff = NamedSprite("Event history off");
		gc.allyCardsOn = NamedSprite("Ally cards on");
		gc.allyCardsOff = NamedSprite("Ally cards off");
		gc.cityNamesOn = NamedSprite("City names on");
		gc.cityNamesOff = NamedSprite("City names off");
		gc.toggleCardsOn = NamedSprite("Cards on");
		gc.toggleCardsOff = NamedSprite("Cards off");
		gc.toggleColonyViewOn = NamedSprite("Colony view on");
		gc.toggleColonyViewOff = NamedSprite("Colony view off");
		gc.objectivesButtonImage.sprite = gc.objectivesOff;
		gc.eventHistoryButtonImage.sprite = gc.eventHistoryOff;
		gc.allyCardsButtonImage.sprite = gc.allyCardsOff;
		gc.cityNamesButtonImage.sprite = gc.cityNamesOff;
		// The cards button starts on; every other side button starts off.
		gc.toggleCardsButtonImage.sprite = gc.toggleCardsOn;
		gc.toggleColonyViewButtonImage.sprite = gc.toggleColonyViewOff;
		// ButtonOn reuses a Button that is already there, so each image keeps only one.
		ButtonOn(gc.objectivesButtonImage.gameObject).onClick.AddListener(gc.ToggleObjectivesPanel);
		ButtonOn(gc.eventHistoryButtonImage.gameObject).onClick.AddListener(gc.ToggleEventHistoryPanel);
		ButtonOn(gc.toggleCardsButtonImage.gameObject).onClick.AddListener(gc.ToggleCards);

		// City names: a label over each city, scaled with the zoom. Shown while the scene wakes, so that the
		// camera finds them (it looks them up by tag when it wakes), then hidden by HideCityNames.
		GameObject cityNamesButton = gc.cityNamesButtonImage.gameObject;
		// The controller sits on the button object itself.
		CityNameController cityNames = cityNamesButton.AddComponent<CityNameController>();
		cityNames.cityNames = gc.cityNamesContainer;
		cityNames.buttonImage = gc.cityNamesButtonImage;
		cityNames.cityOn = gc.cityNamesOn;
		cityNames.cityOff = gc.cityNamesOff;
		cityNames.cameraController = camera;
		ButtonOn(cityNamesButton).onClick.AddListener(cityNames.Toggle);
		foreach (BoardArea area in Board.areas.Where(a => a.hasCity))
		{
			// Spaces are dropped from the object name: "New York" becomes "CityNameNewYork".
			Text label = Label("CityName" + area.city.Replace(" ", ""), gc.cityNamesContainer, area.city);
			label.gameObject.tag = "CityNameOverlay";
			label.transform.position = area.position;
			// Each label is given a CachedScale component.
			label.gameObject.AddComponent<CachedScale>();
		}
		gc.cityNamesContainer.SetActive(true);
		GameObject cameraRoot = camera.gameObject;
		// Moved to the end of roots, because Build wakes roots in list order. The camera then
		// wakes after the Canvas that holds the city labels, and its tag lookup finds them.
		roots.Remove(cameraRoot);
		roots.Add(cameraRoot);

		// The index is read from the faction change button before the settings button is put
		// there, which moves the faction change button one place later.
		BuildInGameSettings(canvas, camera, gc.factionChangeButton.transform.GetSiblingIndex());
		BuildMusic();
	}

	// Called once the scene is awake.
	private static void HideCityNames(GameController gc)
	{
		gc.cityNamesContainer.SetActive(false);
	}

	private static Button ButtonOn(GameObject go)
	{
		Button button = go.GetComponents<Button>().FirstOrDefault();
		return button != null ? button : go.AddComponent<Button>();
	}

	// The settings button sits among the game screen's buttons (at siblingIndex), under the tap-to-start screen and the tutorials.
	private static void BuildInGameSettings(GameObject canvas, CameraController camera, int siblingIndex)
	{
		InGameSettingsController settings = Hidden<InGameSettingsController>("InGameSettingsPanel", canvas);
		GameObject panel = settings.gameObject;
		settings.settingsButton = Child<Button>("SettingsButton", canvas);
		settings.settingsButton.transform.SetSiblingIndex(siblingIndex);
		settings.settingsButton.onClick.AddListener(settings.Show);
		settings.cameraController = camera;
		// Scenes.Register must have set audioMixer before Build runs; otherwise the settings get
		// null.
		settings.audioMixer = audioMixer;
		// The volumes run from 0 to 100 and start full.
		settings.masterVolumeSlider = SettingSlider("MasterVolume", panel, 0, 100, 100);
		settings.masterVolumeSlider.onValueChanged.AddListener(settings.MasterVolumeChanged);
		settings.masterVolumeValueText = Label("MasterVolumeValue", panel);
		settings.musicVolumeSlider = SettingSlider("MusicVolume", panel, 0, 100, 100);
		settings.musicVolumeSlider.onValueChanged.AddListener(settings.MusicVolumeChanged);
		settings.musicVolumeValueText = Label("MusicVolumeValue", panel);
		settings.effectVolumeSlider = SettingSlider("EffectVolume", panel, 0, 100, 100);
		settings.effectVolumeSlider.onValueChanged.AddListener(settings.EffectsVolumeChanged);
		settings.effectVolumeValueText = Label("EffectVolumeValue", panel);
		// Pan and zoom speed: 1..10 around CameraController's default of 5.
		settings.panSpeedSlider = SettingSlider("PanSpeed", panel, 1, 10, 5);
		settings.zoomSpeedSlider = SettingSlider("ZoomSpeed", panel, 1, 10, 5);
		settings.cameraStyleDropdown = Child<Dropdown>("CameraStyle", panel);
		// One option per enum name, ordered by the enum's values.
		settings.cameraStyleDropdown.options = Enum.GetNames(typeof(Defines.CameraStyle)).Select(n => new Dropdown.OptionData(n)).ToList();
		Child<Button>("SaveButton", panel).onClick.AddListener(settings.SaveAndHide);
		Child<Button>("QuitToMainMenuButton", panel).onClick.AddListener(settings.QuitToMainMenu);
	}

	private static Slider SettingSlider(string name, GameObject parent, float min, float max, float value)
	{
		Slider slider = Child<Slider>(name, parent);
		slider.minValue = min;
		slider.maxValue = max;
		// wholeNumbers makes the slider snap to integers.
		slider.wholeNumbers = true;
		slider.value = value;
		return slider;
	}

	// The music: a few tracks, one after another from a random one, through the mixer's Music group (into Master).
	private static void BuildMusic()
	{
		GameObject music = Root("Music");
		MusicController controller = music.AddComponent<MusicController>();
		controller.audioSource = music.AddComponent<AudioSource>();
		AudioMixerGroup master = new AudioMixerGroup { name = "Master", audioMixer = audioMixer, volumeParameter = "MasterVolume" };
		// The Music group is a child of Master, so the master volume also scales the music.
		controller.audioSource.outputAudioMixerGroup = new AudioMixerGroup { name = "Music", audioMixer = audioMixer, volumeParameter = "MusicVolume", parent = master };
		controller.musicList = new AudioClip[3];
		for (int i = 0; i < controller.musicList.Length; i++)
		{
			// The lengths are 120, 150 and 180 seconds for Track1 to Track3.
			controller.musicList[i] = new AudioClip { name = "Track" + (i + 1), length = 120f + 30f * i };
		}
	}
}
