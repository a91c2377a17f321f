// Stand-in for the app store's billing: knows product prices, and answers every purchase as not paid.
using System;
using System.Collections.Generic;

namespace Stores
{
	public static class Store
	{
		class Product
		{
			public string price;
			public string currency;
		}

		static readonly Dictionary<string, Product> products = new Dictionary<string, Product>();
		static readonly HashSet<string> purchased = new HashSet<string>();

		public static void RegisterProduct(string sku, string price, string currency)
		{
			products[sku] = new Product { price = price, currency = currency };
		}

		// The registered price, e.g. "$2.99"; "" for an unknown product.
		public static string GetPrice(string sku)
		{
			Product p;
			return products.TryGetValue(sku, out p) ? p.price : "";
		}

		public static string GetCurrency(string sku)
		{
			Product p;
			return products.TryGetValue(sku, out p) && !string.IsNullOrEmpty(p.currency) ? p.currency : "USD";
		}

		public static bool IsPurchased(string sku)
		{
			return purchased.Contains(sku);
		}

		// No payment can be made here: the purchase is always refused and nothing is marked bought.
		public static void Purchase(string sku, Action<bool> onResult)
		{
			if (onResult != null) onResult(false);
		}

		// Only for a test's own call, to see the game with a product already owned; the game never calls it.
		public static void MarkPurchased(string sku)
		{
			purchased.Add(sku);
		}
	}
}
