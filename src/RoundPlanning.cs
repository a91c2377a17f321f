/*
 * Stores a target type, an optional target colony and the last round planned, which starts at -1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RoundPlanning {
    public AITarget targetType;
    public Defines.Colony? targetColony;
    public int lastRoundPlanned = -1;
}
