// Stand-in for Prime31's EtceteraAndroid plugin: it logs what it was asked.
using UnityEngine;

public static class EtceteraAndroid
{
    public static void askForReviewNow(string title, string message, bool isAmazonAppStore)
    {
        Debug.Log("EtceteraAndroid: askForReviewNow \"" + title + "\" \"" + message + "\" amazon=" + isAmazonAppStore);
    }
}
