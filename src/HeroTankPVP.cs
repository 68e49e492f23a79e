/*
 * Drives one networked tank, either the local player's own or the copy of the opponent's. For the
 * local tank it reads keyboard or mouse input, moves the tank and fires, and tells the other
 * clients about each shot by RPC. For the remote copy it eases the tank toward the position and
 * rotation that arrive in the serialize stream. The other RPCs, which replay a shot, refresh the
 * health bar, set layers and handle death, run on every client that holds this view, so each
 * client keeps its own copy of the battle in step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Класс управления игроком
/// </summary>
public class HeroTankPVP : BaseTankPVP {

    /// <summary>
    /// Swaps one material slot on a renderer; used to give the opponent's tank a different look.
    /// </summary>
    [System.Serializable]
    public struct MaterialChanger {
        public MeshRenderer renderer;
        public Material newMaterial;
        public int materialIndex;

        public void Change() {
            // Renderer.materials hands back a copy of the array, so the changed array has to be
            // assigned back or the swap has no effect.
            Material[] materials = renderer.materials;
            materials[materialIndex] = newMaterial;
            renderer.materials = materials;
        }
    }

    public enum TypeBullets {
        OneBounce,
        Triple,
        Curve,
        MineCurve,
        Power,
    }

    public TypeBullets typeBullet;
    public BaseBullet bulletPrefabTriple;
    public BaseBullet bulletPrefabCurve;
    public BaseBullet bulletPrefabMineCurve;
    public BaseBullet bulletPrefabPower;
    /// <summary>
    /// Точки в дуле для проверки попадания в препятсвие (стену)
    /// </summary>
    public Transform checkHit1;
    public Transform checkHit2;
    /// <summary>
    /// Точки в дуле для расчета угла (для попадания в стену)
    /// </summary>
    public Transform transformAim1;
    public Transform transformAim2;
    [SerializeField]
    private List<MaterialChanger> matChanger;
    /// <summary>
    /// Объект полоски здоровья
    /// </summary>
    public GameObject hpBar;

    /// <summary>
    /// Target position and rotation last read from the network; Update blends the remote copy
    /// toward them.
    /// </summary>
    private Vector3 correctPlayerPos = Vector3.zero;
    private Quaternion correctPlayerRot = Quaternion.identity;

    /// <summary>
    /// Blend factor per second; at 60 fps, 8 * 0.0167 ≈ 0.13, so each frame closes about 13% of the
    /// remaining gap.
    /// </summary>
    private float SmoothingDelay = 8;

    /// <summary>
    /// Timestamps of the last two serialize packets; their difference, offsetTime, is used to
    /// advance a replayed bullet.
    /// </summary>
    private double currentPacketTime;
    private double lastPacketTime;
    private float offsetTime;
    
	private void Awake() {}

    protected override void StartInit() {
        base.StartInit();

        // The local tank goes on the "Hero" layer; the remote copy goes on "Enemy" and gets its
        // material swaps.
        if (photonView.isMine) {
            gameObject.layer = LayerMask.NameToLayer("Hero");

            if (PhotonNetwork.isMasterClient == false) {                
                  
            }
        }
        else {
            gameObject.layer = LayerMask.NameToLayer("Enemy");

             for (int i = 0; i < matChanger.Count; i++) {
                matChanger[i].Change();
            }
        }

        // Only the non-master client rotates the health bar 90° on X, matching the inverted view
        // that SpawnPointPVP sets up for that client.
        if (PhotonNetwork.isMasterClient == false) {

            hpBar.transform.Rotate(90, 0, 0);
        }
    }

    private IEnumerator Shooting() {

        while (true) {
            CalculateAngleTower(new Vector2(0, 0), true, true);
            yield return new WaitForSeconds(0.5f);
        }
    }

    private void FixedUpdate() {

        if (photonView.isMine) {

            // When touch control is off, the keyboard fills moveVec: the Vertical axis drives -x
            // and Horizontal drives z. Inverted control flips both signs, so the non-master
            // player, who sees the field turned around, still moves in screen directions.
            if (!OthersManager.IsTouchControl()) {
                //управление клавиатурой
                //pc
                if (invertedControl == false)
                {
                    moveVec = new Vector3(-Input.GetAxis("Vertical"), 0, Input.GetAxis("Horizontal"));
                }
                else {
                    moveVec = new Vector3(Input.GetAxis("Vertical"), 0, -Input.GetAxis("Horizontal"));
                }
                  
            }

            UpdateTankPosition();
        }
    }

    private void Update() {

        if (photonView.isMine) {

            if (!OthersManager.IsTouchControl()) {

                //выстрел мышкой
                if (Input.GetMouseButtonDown(0)) {
                    CalculateAngleTower(Input.mousePosition, false, true);
                }
            }

            // base.Update runs only for the local tank; the remote copy is moved only by
            // interpolation.
            base.Update();
        }
        else {
            transform.position = Vector3.Lerp(transform.position, correctPlayerPos, SmoothingDelay * Time.deltaTime);
            transform.rotation = Quaternion.Lerp(transform.rotation, correctPlayerRot, SmoothingDelay * Time.deltaTime);            
        }

        // The health bar follows the tank's x and z but keeps its own height.
        hpBar.transform.position = new Vector3(gameObject.transform.position.x, hpBar.transform.position.y, gameObject.transform.position.z);

    }

    /// <summary>
    /// Добавление пули
    /// </summary>
    /// <param name="position"></param>
    /// <param name="layer"></param>
    /// <param name="isHero"></param>
    public override void AddBullet(Vector3 position, string layer, bool isHero) {

        // Only the local tank with OneBounce bullets fires here. The base class spawns the bullet
        // locally, and then the RPC sends the tower angles and the exact spawn pose to the other
        // clients so they can replay the shot.
        if (typeBullet == TypeBullets.OneBounce && photonView.isMine) {
            base.AddBullet(position, layer, isHero);
            photonView.RPC("SendPlayersShot", PhotonTargets.Others, PhotonNetwork.player.ID, tankTowerObject.transform.localEulerAngles, spawnerBulletTransform.position, spawnerBulletTransform.rotation);
        }
    }

    public void Disabled() {
        isSleepMove = true;
    }

    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {

        // Position is written before rotation, and the reader must read them back in that same
        // order.
        if (stream.isWriting) {
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
        }

        if (stream.isReading) {
            correctPlayerPos = (Vector3)stream.ReceiveNext();
            correctPlayerRot = (Quaternion)stream.ReceiveNext();

            lastPacketTime = currentPacketTime;
            currentPacketTime = info.timestamp;
            // Time between the last two packets; at sendRateOnSerialize 20 this is about 0.05 s.
            offsetTime = (float)(currentPacketTime - lastPacketTime);
        }
    }

    [PunRPC]
    void SendPlayerGroup(string layer) {

        // Puts every other HeroTankPVP in the scene on the named layer and leaves this one
        // unchanged.
        var heroes = FindObjectsOfType<HeroTankPVP>();
        for (int i = 0; i < heroes.Length; i++) {

            if (heroes[i] != this) {
                heroes[i].gameObject.layer = LayerMask.NameToLayer(layer);
            }
        }
    }

    [PunRPC]
    void SendPlayersShot(int playerID, Vector3 eulerAngles, Vector3 truePosition, Quaternion trueRotation) {
      
        bool isMain = false;

        // isMain is true only when the shot came from the local player's own ID.
        if (PhotonNetwork.player.ID == playerID) {
            isMain = true;
        } else isMain = false;

        // Sets the tower rotation first, so the shot animation plays with the same aim the shooter
        // had.
        tankTowerObject.transform.localEulerAngles = eulerAngles;

        //создаем пулю
        BulletPVP bul = Instantiate(bulletPrefab, truePosition, trueRotation) as BulletPVP;
        //задаем ей layer игрока
        bul.SetLayerIgnore(LayerMask.LayerToName(gameObject.layer), isMain);

        PlayShotAnimation();

        //для других игроков запускаем обновление пули
        float ping = offsetTime * bul.speed;
        if (isMain == false) {
            bul.SyncUpdate(ping);
        }
    }

    /// <summary>
    /// Обновление полоски здоровья
    /// </summary>
    /// <param name="value"></param>
    [PunRPC]
    void UpdateHpBar(float value) {

        // fillAmount is a 0–1 fraction of the bar.
        healthBar.fillAmount = value;
        SoundManager.instance.PlaySound(hitSound, 1f);
    }

    /// <summary>
    /// Проигрыш
    /// </summary>
    [PunRPC]
    void SendPlayerDeath() {

        //удаляем пули
        BulletPVP[] bulletsOnMap = FindObjectsOfType<BulletPVP>();
        for (int i = 0; i < bulletsOnMap.Length; i++) {
            Destroy(bulletsOnMap[i].gameObject);
        }

        if (GameManagerPVP.instance) {
            //в менеджере игры добавляем ригдбади для тела
            GameManagerPVP.instance.AddStickmanRagdoll(transform.position);

            //эффект смерти
            GameObject effect = GameManagerPVP.instance.prefabEffectDead;
            GameObject deathEffect = Instantiate(effect, transform.position, effect.transform.rotation);
            
            // Keeps the effect prefab's own height and places it at the tank's x and z.
            deathEffect.transform.position = new Vector3(deathEffect.transform.position.x, effect.transform.position.y, deathEffect.transform.position.z);

            if (SoundManager.instance)
            {
                SoundManager.instance.PlaySound(explosionSound, 1f);
            }

            Destroy(deathEffect, 2); //удаляем через 2 секунд
        }

        // Destroys the parent, because the spawned root object holds this tank as a child.
        Destroy(transform.parent.gameObject); //удаляем игрока

        //показываем меню проигрыша
        inGameMenu.Win();
    }

}
