// Stand-in for the platform's app store (in-app billing): billing is not rebuilt; it answers "not paid".
using UnityEngine;

public static class AppStore
{
    public static bool Pays;   // false; only a test's own call may set it

    public static void Purchase(string purchaseId, System.Action<bool, string> done)
    {
        Debug.Log("AppStore: purchase " + purchaseId + " -> " + (Pays ? "paid" : "not paid"));
        done(Pays, Pays ? System.Guid.NewGuid().ToString("N") : null);
    }
}
