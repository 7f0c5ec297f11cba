// Stand-in for the AppMetr analytics plugin: it logs what it was asked to track and sends nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppMetr
{
    private const string IdentifierKey = "AppMetrInstanceIdentifier";

    public static void TrackEvent(string eventName, IDictionary<string, object> properties)
    {
        Debug.Log("AppMetr: event " + eventName + " " + Format(properties));
    }

    public static void TrackLevel(int level)
    {
        Debug.Log("AppMetr: level " + level);
    }

    public static void TrackPayment(IDictionary<string, object> payment)
    {
        Debug.Log("AppMetr: payment " + Format(payment));
    }

    public static string GetInstanceIdentifier()
    {
        string id = PlayerPrefs.GetString(IdentifierKey, string.Empty);
        if (id == string.Empty)
        {
            id = System.Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(IdentifierKey, id);
        }
        return id;
    }

    private static string Format(IDictionary<string, object> properties)
    {
        return "{" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}
