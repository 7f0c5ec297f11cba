// Stand-in for the Tapjoy plugin: it logs what it was asked.
using UnityEngine;

public static class TapjoyPlugin
{
    public static void ShowOffers()
    {
        Debug.Log("TapjoyPlugin: ShowOffers");
    }
}
