/*
 * Serializable record holding a map area string and an integer value.
 */
using System;

[Serializable]
public class VictoryPoint
{
	public string mapArea;
	public int value;
}
