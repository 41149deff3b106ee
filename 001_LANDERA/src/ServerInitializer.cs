using UnityEngine;

public class ServerInitializer : uLink.MonoBehaviour
{
    public int port = 7100;
    public int maxConnections = 64;

    public int targetFrameRate = 60;

    void Start()
    {
        // Setting the target frame rate avoids the server spinning at thousands of frames per second
        // The good setting for anything other than the most trivial setups is the same as your target clients
        Application.targetFrameRate = targetFrameRate;

        // In a authoritative server architecture it's the server that is responsible for the creation and destruction
        // of network entities.
        uLink.Network.isAuthoritativeServer = true;

        // The limit and port come from the inspector fields, 64 and 7100 unless overridden.
        uLink.Network.InitializeServer(maxConnections, port);
        // Pings every 3 seconds and drops a peer after 6 seconds, so about two missed pings close
        // the connection.
        uLink.Network.config.timeBetweenPings = 3f;
        uLink.Network.config.timeoutDelay = 6f;
    }

    void uLink_OnServerInitialized()
    {
        Debug.Log("Server successfully started on port " + uLink.Network.listenPort);
    }
}
