/*
 * Keeps the string identifiers for achievements and reports any one of them to Unity's social
 * platform. Each report claims full completion and only logs the result.
 */
using UnityEngine;
using UnityEngine.UI;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;
using Stores;

public class AchievementManager : MonoBehaviour {
    public static readonly string americanWin = "american_win";
    public static readonly string britishWin = "british_win";
    public static readonly string multiplayerWin = "multiplayer_win";
    public static readonly string decimate = "decimate";
    public static readonly string highSeas = "high_seas";
    public static readonly string goneFishing = "gone_fishing";
    public static readonly string wardenOfTheNorth = "warden_of_the_north";
    public static readonly string johnButler = "john_butler";
    public static readonly string comteDeRochambeau = "comte_de_rochambeau";
    public static readonly string declarationOfIndependence = "declaration_of_independence";

    /// <summary>
    /// Reporting 100 percent progress is how Unity's Social API unlocks an achievement. The
    /// callback only logs the success flag, so a failed report is not retried here.
    /// </summary>
    public static void Unlock(string achievement) {
        Social.ReportProgress(achievement, 100.0, success => Debug.Log("Achievement " + achievement + " reported: " + success));
    }
}
