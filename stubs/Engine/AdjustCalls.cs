// Stand-in for the project's wrapper around the Adjust analytics SDK: records each revenue event, sends nothing.
using System.Collections.Generic;

public static class AdjustCalls
{
	public class Revenue
	{
		public string price;
		public string eventToken;
		public string currency;
	}

	public static readonly List<Revenue> revenueEvents = new List<Revenue>();

	public static void RevenueEvent(string price, string eventToken, string currency)
	{
		revenueEvents.Add(new Revenue { price = price, eventToken = eventToken, currency = currency });
	}
}
