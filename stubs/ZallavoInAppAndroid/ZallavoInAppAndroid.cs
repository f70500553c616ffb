// Stand-in for the Android in-app purchase plug-in (ZallavoInAppAndroid): there is no store, so
// every item answers unpaid and a purchase request ends at once unpaid. Only a test may add an item
// to Purchased.
using System.Collections.Generic;
using UnityEngine;

public static class ZallavoInAppAndroid
{
    public static readonly HashSet<string> Purchased = new HashSet<string>();

    public static bool ZallavoIsItemPurchased(string item) { return Purchased.Contains(item); }
    public static void ZallavoInAppBuyItem(string item) { Debug.Log("In-app purchase of " + item + ": no store, unpaid"); }
    public static bool isInPurchasing() { return false; }
}
