/*
 * Spawns the local player's networked tank at this point and links it to the camera, the joystick
 * and the attack button. The master client puts its tank on the "Hero" layer. The other client
 * gets inverted camera and controls instead.
 */
using UnityEngine;

/// <summary>
/// Класс точки спавна игрока
/// </summary>
public class SpawnPointPVP : MonoBehaviour {

    public void CreatePlayer() {

        bool invert = false;

        //создаем игрока
        var go = PhotonNetwork.Instantiate(GameManagerPVP.instance.playerPrefab.name, transform.position, Quaternion.identity, 0);

        if (PhotonNetwork.isMasterClient) {

            go.layer = LayerMask.NameToLayer("Hero");
        }
        else { invert = true; }

        //задаем цель куда следит камера
        FindObjectOfType<Camera>().GetComponent<FollowCamera>().SetTarget(go.GetComponentInChildren<HeroTankPVP>().gameObject, invert);

        //задаем управление игроку
        HeroTankPVP hero = go.GetComponentInChildren<HeroTankPVP>();
        JoystickPVP joystick = FindObjectOfType<JoystickPVP>();
        AttackButtonPVP button = FindObjectOfType<AttackButtonPVP>();
        // Controls are linked only when both the joystick and the button exist in the scene.
        if (joystick!=null && button != null)
        {
            joystick.heroTank = hero;
            button.heroTank = hero;            
        }

        hero.invertedControl = invert;

        // Random.Range with ints excludes the maximum, so names run from "player0" to "player99".
        PhotonNetwork.player.NickName = "player" + UnityEngine.Random.Range(0, 100);
    }

}
