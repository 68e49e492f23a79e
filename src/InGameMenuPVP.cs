/*
 * Controls the battle's overlay panels and runs the round cycle on each client. On load it spawns
 * the local player at once. Win or lose opens the matching result menu, and from there a two-step
 * RPC handshake agrees on a rematch, NextPlayer leaves the room and waits for a new full room, or
 * the player exits. Each respawn path first destroys the local player's networked objects and then
 * spawns through GameManagerPVP.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Класс управления игровым меню
/// </summary>
public class InGameMenuPVP : Photon.MonoBehaviour {

    /// <summary>
    /// Игровые панели
    /// </summary>
    public GameObject controlPadTap;
    public GameObject startPanel;
    public GameObject pauseMenu;
    public GameObject winMenu;
    public Text requestTextWin;
    public GameObject loseMenu;
    public Text requestTextLose;

    /// <summary>
    /// Set when the other player has asked for a rematch; the next ReplayRequest press then
    /// confirms instead of asking again.
    /// </summary>
    private bool gotReplayRequest = false;

    private void Start() {

        StartGame();       

        SoundManager.instance.PlayGameBackgroundMusic();
    }

    /// <summary>
    /// Открытие стартового меню
    /// </summary>
    public void OpenStartMenu() {

        startPanel.SetActive(true);

        //выключаем обьекты управления игроком
        controlPadTap.SetActive(false);
    }

    /// <summary>
    /// Остановка коннекта
    /// </summary>
    public void Disconnect() {

        // Disconnects only while joined to a room and does nothing in any other state.
        if (PhotonNetwork.connectionStateDetailed == ClientState.Joined) {
            PhotonNetwork.Disconnect();
        }
    }

    /// <summary>
    /// Возобновление коннекта
    /// </summary>
    public void Reconnect() {

        // Reconnects only from the PeerCreated state.
        if (PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated) {
            PhotonNetwork.Reconnect();
        }
    }

    /// <summary>
    /// Старт игры
    /// </summary>
    public void StartGame() {

        //удаляем текущих игроков
        PhotonNetwork.DestroyPlayerObjects(PhotonNetwork.player.ID);

        //выключаем меню
        winMenu.SetActive(false);
        loseMenu.SetActive(false);

        //включаем панели управления
        controlPadTap.SetActive(true);

        GameManagerPVP.instance.SpawnPlayer();
    }

    /// <summary>
    /// Нажатие кнопки смерти игрока
    /// </summary>
    public void Death() {

        AdsManager.instance.ShowBanner();
        AdsManager.instance.PVPInterstitial();

        if (SoundManager.instance) {
            SoundManager.instance.StopBackgroundMusic();
            SoundManager.instance.PlayGameOver();
        } 

        // Clears any leftover rematch message from an earlier round.
        requestTextLose.text = string.Empty;

        loseMenu.SetActive(true);
    }

    /// <summary>
    /// Нажатие кнопки победы
    /// </summary>
    public void Win() {

        AdsManager.instance.ShowBanner();
        AdsManager.instance.PVPInterstitial();

        if (SoundManager.instance) {
            SoundManager.instance.StopBackgroundMusic();
            SoundManager.instance.PlayWin();
        }
 
        requestTextWin.text = string.Empty;

        winMenu.SetActive(true);
    }

    /// <summary>
    /// Открытие попап с паузой
    /// </summary>
    public void Pause() {
        pauseMenu.SetActive(!pauseMenu.activeInHierarchy);
    }

    /// <summary>
    /// Polls every frame until a room is joined, then every 0.1 s until the room is full, then
    /// respawns the same way StartGame does.
    /// </summary>
    public IEnumerator WaitPlayer() {
        //ждем подключения
        while (PhotonNetwork.connectionStateDetailed != ClientState.Joined) {

            yield return null;
        }

        while (PhotonNetwork.playerList.Length < PhotonNetwork.room.MaxPlayers) {

            yield return new WaitForSeconds(0.1f);
        }

        //удаляем текущих игроков
        PhotonNetwork.DestroyPlayerObjects(PhotonNetwork.player.ID);

        //выключаем меню
        winMenu.SetActive(false);
        loseMenu.SetActive(false);

        //включаем панели управления
        controlPadTap.SetActive(true);

        GameManagerPVP.instance.SpawnPlayer();
    }

    /// <summary>
    /// Запрос о переигровки
    /// </summary>
    public void ReplayRequest() {

        // First press: the other client gets SendReplayRequest and its flag turns true. When that
        // client presses, its flag is true, so it resets the flag and sends ConfirmReplayRequest
        // to all, and both clients restart.
        if (gotReplayRequest == false) {

            //отправляем всем запрос
            photonView.RPC("SendReplayRequest", PhotonTargets.Others, PhotonNetwork.player.ID);

            //выводим сообщение ожидания ответа
            if (winMenu.activeInHierarchy) {

                requestTextWin.text= "Waiting for a response";
            }
            else {
                requestTextLose.text = "Waiting for a response";
            }
        }
        else {

            gotReplayRequest = false;

            //подтверждаем переигровку всем игрокам
            photonView.RPC("ConfirmReplayRequest", PhotonTargets.All);
        }
    }

    [PunRPC]
    void SendReplayRequest(int playerID) {

        // Records the other player's request; the text then shows either the waiting message or
        // the request notice, based on who sent it.
        gotReplayRequest = true;

        if (PhotonNetwork.player.ID == playerID) {

            if (winMenu.activeInHierarchy) {

                requestTextWin.text= "Waiting for a response";
            }
            else {
                requestTextLose.text = "Waiting for a response";
            }
        }
        else {

            if (winMenu.activeInHierarchy) {

                requestTextWin.text = "Other Player Send Replay Request";
            }
            else {
                requestTextLose.text = "Other Player Send Replay Request";
            }
        }
    }

    [PunRPC]
    void ConfirmReplayRequest() {

        //выключаем меню
        winMenu.SetActive(false);
        loseMenu.SetActive(false);

         //включаем панели управления
        controlPadTap.SetActive(true);

        //удаляем всех игроков
        PhotonNetwork.DestroyPlayerObjects(PhotonNetwork.player.ID);

        GameManagerPVP.instance.SpawnPlayer();

    }

	public void ExitToMainMenu()
	{
		FlurryManager.instance.Event("ExitFromMultiplayer");
		// Disconnects before the main menu scene loads.
		PhotonNetwork.Disconnect();

        LoadingScreenManager.LoadScene("MainMenu", Color.black);
        AdsManager.instance.HideBanner();
	}


    /// <summary>
    /// перезаупуск игры
    /// </summary>
    public void NextPlayer() {

        Debug.Log("NextPlayer Button");

        // Hides the win menu, removes the local tank, leaves the room, then waits in WaitPlayer
        // for a new room to fill.
        winMenu.SetActive(false);

        PhotonNetwork.DestroyPlayerObjects(PhotonNetwork.player.ID);
        PhotonNetwork.LeaveRoom(true);

        StartCoroutine(WaitPlayer());
    }

    /// <summary>
    /// Открыть промо-приложение
    /// </summary>
    public void OpenPromoApp() {
        // Tries the store app link first; if OpenURL throws, it opens the web store page instead.
        try
        {
            Application.OpenURL("market://details?id=com.example.promoapp");
        }
        catch
        {
            Application.OpenURL("http://play.google.com/store/apps/details?id=com.example.promoapp");
        }
        
    }

    /// <summary>
    /// Открыть второе промо-приложение
    /// </summary>
    public void OpenPromoApp2() {
        try
        {
            Application.OpenURL("market://details?id=com.example.promoapp2");
        }
        catch
        {
            Application.OpenURL("http://play.google.com/store/apps/details?id=com.example.promoapp2");
        }

    }

}
