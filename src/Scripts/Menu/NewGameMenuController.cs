/*
 * Collects new-game choices from the scenario toggles and per-faction sliders into the shared
 * NewGameParams, then loads the Game scene asynchronously behind the loading panel. Init gates the
 * Southern scenario on DLCManager's purchase check, and ShowSouthernDLC opens the DLC panel for
 * that scenario.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class NewGameMenuController : MonoBehaviour
{
	public LoadingController loadingPanel;
	public GameObject mainMenuPanel;

	public NewGameParams newGameParams;

	public DLCManager dlcManager;
	public DLCController dlcPanel;

	public Toggle scenario1775;
	public Toggle scenario1775Short;
	public Toggle scenarioQuebec;
	public Toggle scenarioSouthern;

	public Slider armyContinentalArmy;
	public Slider armyPatriotMilitia;
	public Slider armyBritishRegulars;
	public Slider armyLoyalistMilitia;

	// DLC Stuff
	public Image southernImage;
	public Button southernMoreInfoButton;
	public Sprite southernUnlockedSprite;
	public Sprite southernLockedSprite;

	public void Init()
	{
		// Starts from the locked look on every Init; only a confirmed purchase unlocks the toggle,
		// swaps the art and hides the info button.
		scenarioSouthern.interactable = false;
		southernImage.sprite = southernLockedSprite;
		southernMoreInfoButton.gameObject.SetActive(true);
		
		if (dlcManager.IsPurchased(DLCManager.dlcSouthernScenario)) {
			scenarioSouthern.interactable = true;
			southernImage.sprite = southernUnlockedSprite;
			southernMoreInfoButton.gameObject.SetActive(false);
		}
	}

	public void StartGame()
	{
		// The first toggle that is on wins; if none is on, scenario keeps its previous value.
		if (scenario1775.isOn) {
			newGameParams.scenario = "1775Full";
		} else if (scenario1775Short.isOn) {
			newGameParams.scenario = "1775Short";
		} else if (scenarioQuebec.isOn) {
			newGameParams.scenario = "Quebec";
		} else if (scenarioSouthern.isOn) {
			newGameParams.scenario = "Southern";
		}

		// Slider values are truncated to int before the enum cast, so 1.7 would become difficulty
		// 1; the faction enum picks the slot in the four-element playerType.
		newGameParams.playerType[(int)Defines.Faction.ContinentalArmy] = (Defines.AIDifficulty)(int)armyContinentalArmy.value;
		newGameParams.playerType[(int)Defines.Faction.PatriotMilitia] = (Defines.AIDifficulty)(int)armyPatriotMilitia.value;
		newGameParams.playerType[(int)Defines.Faction.BritishRegulars] = (Defines.AIDifficulty)(int)armyBritishRegulars.value;
		newGameParams.playerType[(int)Defines.Faction.LoyalistMilitia] = (Defines.AIDifficulty)(int)armyLoyalistMilitia.value;

		// Puts loadSaveId back to its default of -1 for a fresh game.
		newGameParams.loadSaveId = -1;

		StartCoroutine(LoadGameScene());
	}

	public IEnumerator LoadGameScene()
	{
		gameObject.GetComponent<Visible>().SetVisible(false);

		loadingPanel.Init();

		// Waits one frame so the loading panel draws before LoadSceneAsync begins; the loop then
		// copies progress to the slider each frame.
		yield return null;

		AsyncOperation async = SceneManager.LoadSceneAsync("Game");

		while (!async.isDone)
		{
			loadingPanel.loadingSlider.value = async.progress;
			yield return null;
		}
	}

	[ContextMenu("ShowSouthernDLC")]
	public void ShowSouthernDLC() {
		dlcPanel.Init (DLCManager.dlcLookup [DLCManager.dlcSouthernScenario], southernImage);
		dlcPanel.GetComponent<Visible>().SetVisible(true);
	}

	public void Cancel()
	{
		gameObject.GetComponent<Visible>().SetVisible(false);
		mainMenuPanel.GetComponent<Visible>().SetVisible(true);
	}
}
