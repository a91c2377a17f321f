/*
 * Drives the save and load slot list, storing each slot as an ES2 file named by its index, such as
 * 0.save. RefreshSlots reads each file's time, scenario name and round into the slot's Save child,
 * or shows its NoSave child when no file exists. Save(slot) relies on that refresh: an active Save
 * child means the slot is occupied and routes through the confirm dialog, otherwise the slot is
 * written at once. Load checks the stored version, records the slot on the new-game parameters and
 * loads the Game scene asynchronously behind the loading panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SaveGameController : MonoBehaviour
{
    public LoadingController loadingPanel;

    public NewGameParams newGameParams;

    public GameObject[] saveSlots;

    public SaveConfirmController saveConfirmController;

    public GameObject saveIncompatiblePanel;

    public void Show(bool isLoading)
    {
        RefreshSlots(isLoading);
        gameObject.GetComponent<Visible>().SetVisible(true);
    }

    public void RefreshSlots(bool isLoading)
    {
        for (int i = 0; i < saveSlots.Length; i++)
        {
            string fileName = i + ".save";
            // Reset to interactable on each pass, so slots disabled by an earlier loading view
            // become usable again when saving.
            saveSlots[i].GetComponent<Button>().interactable = true;
            if (ES2.Exists(fileName))
            {
                using (ES2Reader reader = ES2Reader.Create(fileName))
                {
                    // Only these three keys are read for the listing.
                    string time = reader.Read<string>("time");
                    string scenarioName = reader.Read<string>("scenarioName");
                    int round = reader.Read<int>("round");
                    saveSlots[i].transform.Find("Save/Time").GetComponent<Text>().text = time;
                    saveSlots[i].transform.Find("Save/ScenarioName").GetComponent<Text>().text = scenarioName;
                    saveSlots[i].transform.Find("Save/Round").GetComponent<Text>().text = "Round: " + round;
                }
                saveSlots[i].transform.Find("NoSave").gameObject.SetActive(false);
                saveSlots[i].transform.Find("Save").gameObject.SetActive(true);
            }
            else
            {
                saveSlots[i].transform.Find("NoSave").gameObject.SetActive(true);
                saveSlots[i].transform.Find("Save").gameObject.SetActive(false);
                // When loading, an empty slot cannot be picked. When saving, it stays clickable so
                // a new save can be made there.
                if (isLoading)
                {
                    saveSlots[i].GetComponent<Button>().interactable = false;
                }
            }
        }
    }

    public void Hide()
    {
        gameObject.GetComponent<Visible>().SetVisible(false);
    }

    public void Save(int slot)
    {
        // Occupancy is judged from the UI state set by RefreshSlots, not by checking the file, so
        // the slots must have been refreshed first.
        if (saveSlots[slot].transform.Find("Save").gameObject.activeSelf)
        {
            saveConfirmController.ShowConfirmDialog(slot);
        }
        else
        {
            Save(slot, true);
        }
    }

    public void Save(int slot, bool refreshSlots)
    {
        // Multiplayer games are never written. The call returns before opening the file, and the
        // slots are not refreshed.
        if (GameState.currentGameState.isMultiplayer)
        {
            return;
        }
        GameState gameState = GameState.currentGameState;
        using (ES2Writer writer = ES2Writer.Create(slot + ".save"))
        {
            // Load compares this version against NewGameParams.saveVersion, and a mismatch makes
            // Load delete the file.
            writer.Write(NewGameParams.saveVersion, "saveVersion");
            // Time and date use the current culture's short formats, so the text shown in the
            // slots follows the machine's settings.
            writer.Write(System.DateTime.Now.ToShortTimeString() + " " + System.DateTime.Now.ToShortDateString(), "time");
            writer.Write(gameState.scenario.name, "scenarioName");
            writer.Write(gameState.scenarioXMLName, "scenarioXMLName");
            writer.Write(gameState.round, "round");
            writer.Write(GameState.currentGameState, "gameState");
            List<MapArea> mapAreas = gameState.gc.GetMapAreas();
            for (int i = 0; i < mapAreas.Count; i++)
            {
                MapArea mapArea = mapAreas[i];
                // Keys are built from each area's name: an area named Ridge gives
                // mapArea_Ridge_mapUnits and mapArea_Ridge_movingUnits. Two areas with the same
                // name would write the same keys.
                writer.Write<MapUnit>(mapArea.mapUnits, "mapArea_" + mapArea.name + "_mapUnits");
                writer.Write<MapUnit>(mapArea.movingUnits, "mapArea_" + mapArea.name + "_movingUnits");
            }
            // The fled and reinforcement pools are stored under fixed keys, and only their map
            // units are saved.
            writer.Write(gameState.gc.GetMapAreaFled().mapUnits, "mapArea_fled_mapUnits");
            writer.Write(gameState.gc.GetMapAreaReinforcements().mapUnits, "mapArea_reinforcements_mapUnits");
            // The current phase object appends its own data through the same writer before the
            // file is written.
            gameState.phaseLookup[gameState.currentPhase].Save(writer);
            // Writes the collected keys out to the slot file before the using block disposes the
            // writer.
            writer.Save();
        }
        if (refreshSlots)
        {
            RefreshSlots(false);
        }
    }

    public void WriteSaveFile(string filename)
    {
    }

    public void Load(int slot)
    {
        Debug.Log("LOADING");
        string fileName = slot + ".save";
        // If no file exists for the slot, the call does nothing.
        if (ES2.Exists(fileName))
        {
            using (ES2Reader reader = ES2Reader.Create(fileName))
            {
                // The version is read before anything else, so an incompatible save is rejected
                // before any other key is read.
                int saveVersion = reader.Read<int>("saveVersion");
                if (saveVersion != NewGameParams.saveVersion)
                {
                    Debug.Log("Save Version was not compatible");
                    // The incompatible file is deleted, so its slot shows as empty after the
                    // refresh.
                    ES2.Delete(fileName);
                    RefreshSlots(false);
                    saveIncompatiblePanel.SetActive(true);
                    return;
                }
                reader.Read<string>("scenarioName");
                reader.Read<string>("scenarioXMLName");
                // Stores the chosen slot on the new-game parameters before the scene switch
                // starts.
                newGameParams.loadSaveId = slot;
                StartCoroutine(LoadGameScene());
            }
        }
    }

    public IEnumerator LoadGameScene()
    {
        gameObject.GetComponent<Visible>().SetVisible(false);
        loadingPanel.Init();
        // Waiting one frame lets the hidden panel and the initialised loading panel render before
        // the scene load begins.
        yield return null;
        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("Game");
        while (!asyncOperation.isDone)
        {
            // The slider follows the operation's progress value, which runs from 0 towards 1.
            loadingPanel.loadingSlider.value = asyncOperation.progress;
            yield return null;
        }
    }
}
