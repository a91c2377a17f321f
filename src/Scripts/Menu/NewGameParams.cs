using UnityEngine;
using UnityEngine.UI;

public class NewGameParams : MonoBehaviour
{
	public static readonly string gameObjectName = "NewGameParams";
	public static readonly string codeVersion = "v2.4";
	public static readonly int saveVersion = 4;

    public static string externalManualURL;	

	// Text object
	public Text versionText;

    /// <summary>
    /// The same object carries these parameters from the menu into the Game scene.
    /// </summary>
    private void Awake()
    {
        externalManualURL = "file://" + Application.streamingAssetsPath + "/manual/index.html";

		versionText.text = codeVersion;
		DontDestroyOnLoad (this);

		// A second copy, for example from reloading the menu scene, destroys itself so only the
		// first instance survives.
		if (FindObjectsOfType(GetType()).Length > 1) {
			Destroy(gameObject);
		}

		Application.targetFrameRate = 60;
	}
		
	/**
	 * Set the following parameters just before loading the game scene
	 */
    public string scenario;

	// Multiplayer settings
	public bool isMultiplayer;
	public int mpGameId;
	public HWTurnData mpTurnData;
	public Defines.Side mpSide;
	public int mpScenarioId;

	// Army Settings
	public Defines.AIDifficulty[] playerType = new Defines.AIDifficulty[4];
	
	// Save ID (populated by load game script )
	public int loadSaveId = -1;
}
