// Stand-in for the Tenjin attribution SDK's wrapper: Connect and SetConsent are printed.
using UnityEngine;

public static class TenjinWrapper {
    public static void Connect () {
        Debug.Log("[Tenjin] Connect");
    }

    public static void SetConsent (bool consent) {
        Debug.Log("[Tenjin] " + (consent ? "OptIn" : "OptOut"));
    }
}
