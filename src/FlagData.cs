/*
 * Controls how a flag looks. On Start it randomises the animator's phase and speed, and SetSide
 * swaps the cloth and counter materials to the British, American or neutral set.
 */
using UnityEngine;

public class FlagData : MonoBehaviour
{
    public Animator animator;
    public Material flagUS;
    public Material flagGB;
    public Material flagNeutral;
    public GameObject flagCloth;

    public GameObject counter;
    public Material counterUS;
    public Material counterGB;
    public Material counterNeutral;

    private void Start()
    {
        if (animator != null)
        {
            // An offset from 0 to 1 and a speed multiplier from 0.8 to 1.2 give each flag its own
            // wave timing.
            animator.SetFloat("StartOffset", Random.value);
            animator.SetFloat("SpeedMultiplier", Random.Range(0.8f, 1.2f));
        }
    }

    public void SetSide(Defines.Side side)
    {
        // A side value matching no case leaves both materials as they were.
        switch (side)
        {
            case Defines.Side.British:
            {
                flagCloth.GetComponent<Renderer>().material = flagGB;
                counter.GetComponent<Renderer>().material = counterGB;
            }
            break;
            case Defines.Side.American:
            {
                flagCloth.GetComponent<Renderer>().material = flagUS;
                counter.GetComponent<Renderer>().material = counterUS;
            }
            break;
            case Defines.Side.Neutral:
            {
                flagCloth.GetComponent<Renderer>().material = flagNeutral;
                counter.GetComponent<Renderer>().material = counterNeutral;
            }
            break;
        }
    }
}
