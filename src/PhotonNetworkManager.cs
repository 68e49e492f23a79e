/*
 * Keeps one persistent object that runs matchmaking through Photon. It connects, joins a random
 * room or creates a two-player room, and then waits up to maxWaitTime for an opponent. If none
 * comes it closes the room and marks the match as against a bot. Either way it loads the battle
 * scene with the menu scene added. A watchdog coroutine exits to the main menu after 5 s without a
 * change in the send-acknowledgement time, and if the opponent leaves, the win menu shows and the
 * client disconnects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Класс управления сетевыми соединениями (коннект)
/// </summary>
public class PhotonNetworkManager : Photon.MonoBehaviour{

    public static PhotonNetworkManager instance;

    /// <summary>
    /// True when the wait timed out and the match is played against a bot.
    /// </summary>
    public bool vsBot
    {
        get;
        private set;
    }

    private int m_LastPhotonACKTime;                        // Time in millisead we got a "Reliably Delivery Acknowledgement" (or any result) from the server the last time. We can see this value if commands are stuck in the queue.
    private double m_LastPhotonACKTimeReceived = 0;         // Time changes when we get the last server-ACK. Used to measure if the connection might be dead

    private InGameMenuPVP inGameMenu;
    private Coroutine connectionCor;
    private Coroutine connectionState;

    [SerializeField]
    private float maxWaitTime = 10;

    private void Awake() {

        if (instance != null && instance != this) {

            Destroy(gameObject);
        }
        else {

            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        // With scene sync on, LoadLevel on the master client makes the other clients load the same
        // level.
        PhotonNetwork.automaticallySyncScene = true;
    }

    private void Start() {

        PhotonNetwork.sendRate = 30;
        PhotonNetwork.sendRateOnSerialize = 20;
    }

    /// <summary>
    /// Старт подключения
    /// </summary>
    public void Connect() {

        // The app version acts as the Photon game version, so only builds with the same version
        // get matched.
        PhotonNetwork.ConnectUsingSettings(Application.version);
    }

    private void OnJoinedLobby() {

        //Присоединение к пабу
        PhotonNetwork.JoinRandomRoom();
    }

    private void OnPhotonRandomJoinFailed() {

        RoomOptions options = new RoomOptions();
        options.MaxPlayers = 2;

        // A null name lets the server pick one; the room holds at most 2 players.
        PhotonNetwork.CreateRoom(null, options, TypedLobby.Default);
    }

    private void OnJoinedRoom() {

        connectionCor = StartCoroutine(WaitForConnection());

        Debug.Log("Joined Room "+ PhotonNetwork.room);
    }

    private void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
        
    }

    private void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {

        inGameMenu = FindObjectOfType<InGameMenuPVP>();

        // Removes the leaver's objects and shows the win menu, unless the in-game menu is not
        // loaded yet or a result menu is already open, and then shuts the session down.
        PhotonNetwork.DestroyPlayerObjects(otherPlayer.ID);

        if (inGameMenu && inGameMenu.winMenu.activeInHierarchy == false && inGameMenu.loseMenu.activeInHierarchy == false) {
            inGameMenu.winMenu.SetActive(true);
        }

        PhotonNetwork.DestroyAll();
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// За каждым потерянным соединением следим здесь
    /// </summary>
    private IEnumerator CheckConnection() {

        while (true) {
            if (PhotonNetwork.connected) {
                // Each change in the ack time restarts the clock. If it stays the same for more
                // than 5 s of PhotonNetwork.time, the player goes back to the main menu. The != 0
                // check keeps this from firing before the first change has been seen.
                if (m_LastPhotonACKTime != PhotonNetwork.networkingPeer.LastSendAckTime) {
                    m_LastPhotonACKTime = PhotonNetwork.networkingPeer.LastSendAckTime;
                    m_LastPhotonACKTimeReceived = PhotonNetwork.time;
                }
                else if ((m_LastPhotonACKTimeReceived != 0) && (PhotonNetwork.time - m_LastPhotonACKTimeReceived) > 5) {

                    inGameMenu = FindObjectOfType<InGameMenuPVP>();

                    inGameMenu.ExitToMainMenu();
                    PhotonNetwork.Disconnect();

                }
            }

            yield return null;
        }

    }

    public void StopConnection() {

        if (connectionCor != null) {
            StopCoroutine(connectionCor);
            StopCoroutine(connectionState);
        }
    }
        
    /// <summary>
    /// Ждем подключения еше одного игрока или бота
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitForConnection() {

        // Counts down by frame time, e.g. with maxWaitTime 10 and no one joining, after about 10 s
        // the room is closed to newcomers and bot mode begins.
        float timeLeft = maxWaitTime;

        connectionState = StartCoroutine(CheckConnection());

        while (PhotonNetwork.playerList.Length < PhotonNetwork.room.MaxPlayers) {

            if (timeLeft <= 0) {
                vsBot = true;
                PhotonNetwork.room.IsOpen = false;

                FlurryManager.instance.Event("ConnectedPlayerAndBot");

                // The level loads as a single scene and the in-game menu scene is added on top, so
                // both are present.
                PhotonNetwork.LoadLevel("PvPSceneDesert");

                SceneManager.LoadScene("MenuInGamePVP", LoadSceneMode.Additive);

                yield break;
            }

            timeLeft -= Time.deltaTime;

            yield return null;
        }

        if (PhotonNetwork.isMasterClient) {

            FlurryManager.instance.Event("PlayersConnected");
        }

        vsBot = false;
        PhotonNetwork.LoadLevel("PvPSceneDesert");

        SceneManager.LoadScene("MenuInGamePVP", LoadSceneMode.Additive);
    }
}
