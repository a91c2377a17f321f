/*
 * Offers one DLC for sale. Init shows its title, text and current price, and BuyNow starts the
 * purchase by SKU through the DLC manager. The manager's completion event, subscribed in Start,
 * hides the panel, reinitialises the new-game menu and reports revenue with the item's price and
 * currency.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLCController : MonoBehaviour
{
    public DLCManager dlcManager;

    public NewGameMenuController newGameMenuController;

    public Text scenarioTitle;

    public Text scenarioText;

    public Image scenarioImage;

    public Text purchaseText;

    public string steamStorePage;

    private DLC dlc;

    private void Start()
    {
        // The handler reads the dlc field, so Init must have run before any purchase completes.
        dlcManager.OnPurchaseCompleted += OnPurchaseCompleted;
    }

    public void Init(DLC dlc, Image scenarioImage)
    {
        this.dlc = dlc;
        scenarioTitle.text = dlc.title;
        scenarioText.text = dlc.info;
        string price = dlcManager.GetPrice(dlc.sku);
        purchaseText.text = "Click the 'Buy Now' below to purchase this DLC for " + price;
    }

    public void BuyNow()
    {
        Debug.Log("Initializing Purchase");
        dlcManager.Purchase(dlc.sku);
    }

    public void Cancel()
    {
        base.GetComponent<Visible>().SetVisible(false);
    }

    public void OnPurchaseCompleted()
    {
        Debug.Log("OnPurchaseCompleted Called");
        base.GetComponent<Visible>().SetVisible(false);
        newGameMenuController.Init();
        AdjustCalls.RevenueEvent(dlcManager.GetPrice(dlc.sku), dlc.eventToken, dlcManager.GetCurrency(dlc.sku));
    }
}
