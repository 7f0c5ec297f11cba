using UnityEngine;

// A networked game: this machine is its server; players and creatures are network-instantiated and act through RPCs.
public static class Multiplayer
{
    public const int MaxConnections = 4;
    public const int Port = 25000;
    public const string FirstLevel = "DungeonPart01";

    public static bool IsActive
    {
        get { return Network.isServer; }
    }

    public static void Initialize()
    {
        if (Network.InitializeServer(MaxConnections, Port, false) == NetworkConnectionError.NoError)
        {
            GameManager.Instance.StartNewGame(FirstLevel);
        }
    }
}
