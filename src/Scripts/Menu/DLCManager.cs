/*
 * Holds a static table of downloadable content keyed by SKU and registers the one southern
 * scenario product with the store when the component wakes. Price, currency and ownership queries
 * go straight to the store, and Purchase raises OnPurchaseCompleted only when the store's callback
 * reports success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Stores;

public class DLC
{
    public string title;
    public string info;
    public string sku;
    public string eventToken;
}

// The downloadable content sold through the store.
public class DLCManager : MonoBehaviour
{
    public static readonly string dlcSouthernScenario = "southern_theatre";

    /// <summary>
    /// Each entry's key and sku are the same string, so a key can be passed directly to GetPrice,
    /// IsPurchased or Purchase.
    /// </summary>
    public static Dictionary<string, DLC> dlcLookup = new Dictionary<string, DLC>
    {
        { dlcSouthernScenario, new DLC {
            title = "Southern Theatre",
            info = "Fight for the southern colonies: the British turn south to Georgia and the Carolinas, where Loyalists are strong.",
            sku = dlcSouthernScenario,
            eventToken = "southern_theatre_purchase" } }
    };

    public event Action OnPurchaseCompleted;

    // Offers the products to the store.
    private void Awake()
    {
        Store.RegisterProduct(dlcSouthernScenario, "$2.99", "USD");
    }

    public string GetPrice(string sku)
    {
        return Store.GetPrice(sku);
    }

    public string GetCurrency(string sku)
    {
        return Store.GetCurrency(sku);
    }

    public bool IsPurchased(string sku)
    {
        return Store.IsPurchased(sku);
    }

    public void Purchase(string sku)
    {
        // A failed purchase, or one with no subscribers, raises nothing.
        Store.Purchase(sku, purchased =>
        {
            if (purchased && OnPurchaseCompleted != null)
            {
                OnPurchaseCompleted();
            }
        });
    }
}
