/*
 * Asks before overwriting an occupied save slot. ShowConfirmDialog remembers the slot and labels
 * it, confirming saves to that slot and refreshes the list, and cancelling just hides the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaveConfirmController : MonoBehaviour
{
    public Text saveText;

    public int saveSlot;

    public SaveGameController saveGameController;

    public void ShowConfirmDialog(int slot)
    {
        saveSlot = slot;
        // Slot 0 is labelled Auto Save; slot 3, for example, reads Save 3.
        saveText.text = "Are you sure you want to overwrite '" + ((saveSlot == 0) ? "Auto Save" : ("Save " + saveSlot)) + "'";
        gameObject.GetComponent<Visible>().SetVisible(true);
    }

    public void OnConfirmButton()
    {
        saveGameController.Save(saveSlot, true);
        gameObject.GetComponent<Visible>().SetVisible(false);
    }

    public void OnCancelButton()
    {
        gameObject.GetComponent<Visible>().SetVisible(false);
    }
}
