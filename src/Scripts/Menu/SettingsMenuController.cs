/*
 * Keeps the settings panel's toggles and dropdowns in step with PlayerPrefs. Init loads each
 * stored value into its control. Each Changed handler writes one control's new value back and
 * saves at once. Back swaps this panel's visibility with the main menu panel's through their
 * Visible components.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenuController : MonoBehaviour
{
	public GameObject mainMenuPanel;

	public Toggle skipAnimationsToggle;
	public Toggle skipDiceRollingToggle;
	public Dropdown unitStyleDropdown;
	public Dropdown aiSpeedDropdown;
	public Dropdown aiCameraDropdown;

	public void Init()
	{
		// Booleans are stored as 1 or 0, and only a stored 1 turns a toggle on, so a missing key
		// reads as off.
		skipAnimationsToggle.isOn = PlayerPrefs.GetInt(Defines.Setting.SkipAnimations.ToString(), 0) == 1;
		skipDiceRollingToggle.isOn = PlayerPrefs.GetInt(Defines.Setting.SkipDiceRolling.ToString(), 0) == 1;
		// Enum settings are stored by name, and the dropdown index is the enum's numeric value, so
		// the dropdown's options must follow the enum's order. A stored name the enum lacks makes
		// Enum.Parse throw.
		unitStyleDropdown.value = (int)Enum.Parse(typeof(Defines.UnitStyle), PlayerPrefs.GetString(Defines.Setting.UnitStyle.ToString(), Defines.UnitStyle.Models.ToString()));
		aiSpeedDropdown.value = (int)Enum.Parse(typeof(AISpeed), PlayerPrefs.GetString(Defines.Setting.AISpeed.ToString(), AISpeed.Normal.ToString()));
		aiCameraDropdown.value = (int)Enum.Parse(typeof(Defines.AICamera), PlayerPrefs.GetString(Defines.Setting.AICamera.ToString(), Defines.AICamera.FarZoom.ToString()));
	}

	public void SkipAnimationsChanged(bool skip)
	{
		PlayerPrefs.SetInt(Defines.Setting.SkipAnimations.ToString(), skip ? 1 : 0);
		PlayerPrefs.Save();
	}

	public void SkipDiceRollingChanged(bool skip)
	{
		PlayerPrefs.SetInt(Defines.Setting.SkipDiceRolling.ToString(), skip ? 1 : 0);
		PlayerPrefs.Save();
	}

	public void UnitStyleChanged(int value)
	{
		PlayerPrefs.SetString(Defines.Setting.UnitStyle.ToString(), ((Defines.UnitStyle)value).ToString());
		PlayerPrefs.Save();
	}

	public void AISpeedChanged(int value)
	{
		PlayerPrefs.SetString(Defines.Setting.AISpeed.ToString(), ((AISpeed)value).ToString());
		PlayerPrefs.Save();
	}

	public void AICameraChanged(int value)
	{
		PlayerPrefs.SetString(Defines.Setting.AICamera.ToString(), ((Defines.AICamera)value).ToString());
		PlayerPrefs.Save();
	}

	public void Back()
	{
		gameObject.GetComponent<Visible>().SetVisible(false);
		mainMenuPanel.GetComponent<Visible>().SetVisible(true);
	}
}
