/*
 * Fills one name and value label pair for a statistics row.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatRowController : MonoBehaviour
{
    public Text statName;

    public Text statValue;

    public void Init(string name, string value)
    {
        statName.text = name;
        statValue.text = value;
    }
}
