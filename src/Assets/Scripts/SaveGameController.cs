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
            string text = i + ".save";
            saveSlots[i].GetComponent<Button>().interactable = true;
            if (ES2.Exists(text))
            {
                using (ES2Reader eS2Reader = ES2Reader.Create(text))
                {
                    string value = eS2Reader.Read<string>("time");
                    string value2 = eS2Reader.Read<string>("scenarioName");
                    int value3 = eS2Reader.Read<int>("round");
                    saveSlots[i].transform.Find("Save/Time").GetComponent<Text>().text = value;
                    saveSlots[i].transform.Find("Save/ScenarioName").GetComponent<Text>().text = value2;
                    saveSlots[i].transform.Find("Save/Round").GetComponent<Text>().text = "Round: " + value3;
                }
                saveSlots[i].transform.Find("NoSave").gameObject.SetActive(false);
                saveSlots[i].transform.Find("Save").gameObject.SetActive(true);
            }
            else
            {
                saveSlots[i].transform.Find("NoSave").gameObject.SetActive(true);
                saveSlots[i].transform.Find("Save").gameObject.SetActive(false);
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
        if (GameState.currentGameState.isMultiplayer)
        {
            return;
        }
        GameState gameState = GameState.currentGameState;
        using (ES2Writer eS2Writer = ES2Writer.Create(slot + ".save"))
        {
            eS2Writer.Write(NewGameParams.saveVersion, "saveVersion");
            eS2Writer.Write(System.DateTime.Now.ToShortTimeString() + " " + System.DateTime.Now.ToShortDateString(), "time");
            eS2Writer.Write(gameState.scenario.name, "scenarioName");
            eS2Writer.Write(gameState.scenarioXMLName, "scenarioXMLName");
            eS2Writer.Write(gameState.round, "round");
            eS2Writer.Write(GameState.currentGameState, "gameState");
            List<MapArea> mapAreas = gameState.gc.GetMapAreas();
            for (int i = 0; i < mapAreas.Count; i++)
            {
                MapArea mapArea = mapAreas[i];
                eS2Writer.Write<MapUnit>(mapArea.mapUnits, "mapArea_" + mapArea.name + "_mapUnits");
                eS2Writer.Write<MapUnit>(mapArea.movingUnits, "mapArea_" + mapArea.name + "_movingUnits");
            }
            eS2Writer.Write(gameState.gc.GetMapAreaFled().mapUnits, "mapArea_fled_mapUnits");
            eS2Writer.Write(gameState.gc.GetMapAreaReinforcements().mapUnits, "mapArea_reinforcements_mapUnits");
            gameState.phaseLookup[gameState.currentPhase].Save(eS2Writer);
            eS2Writer.Save();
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
        string text = slot + ".save";
        if (ES2.Exists(text))
        {
            using (ES2Reader eS2Reader = ES2Reader.Create(text))
            {
                int num = eS2Reader.Read<int>("saveVersion");
                if (num != NewGameParams.saveVersion)
                {
                    Debug.Log("Save Version was not compatible");
                    ES2.Delete(text);
                    RefreshSlots(false);
                    saveIncompatiblePanel.SetActive(true);
                    return;
                }
                eS2Reader.Read<string>("scenarioName");
                eS2Reader.Read<string>("scenarioXMLName");
                newGameParams.loadSaveId = slot;
                StartCoroutine(LoadGameScene());
            }
        }
    }

    public IEnumerator LoadGameScene()
    {
        gameObject.GetComponent<Visible>().SetVisible(false);
        loadingPanel.Init();
        yield return null;
        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("Game");
        while (!asyncOperation.isDone)
        {
            loadingPanel.loadingSlider.value = asyncOperation.progress;
            yield return null;
        }
    }
}
