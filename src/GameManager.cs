/*
 * Coordinates a level's outcome. Enemy tanks register in a list, and removing the last one starts
 * the win sequence; the hero's death starts game over. Both outcomes stop the hero taking damage
 * and open the in-game menu after 1.5 seconds. The class also restarts the scene, relays health to
 * the menu and spawns ragdolls.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class GameManager : MonoBehaviour 
{
	public static GameManager instance;
	public static HeroTank hero;

    public  GameObject prefabEffectDead;
    public  GameObject prefabEffectNormalDamage;
    public  GameObject prefabEffectExplosionDamage;
    public  StickmanRagdoll prefabStickmanRagdoll;
    public  AudioClip explode;
    
    /// <summary>
    /// Both StartShow methods return at once while this is true. Game over sets it at its start,
    /// but win sets it only when its menu appears.
    /// </summary>
    bool isShowWinGameOverMenu;
    MenuInGame menuInGame;

	public  List<BaseTank> enemies = new List<BaseTank>();


    void Awake() 
    {
		instance = this;

        menuInGame = FindObjectOfType<MenuInGame>();

        // Load prefabs
        Resources.Load("Prefabs/ExplosionCurveBullet");
        Resources.Load("Prefabs/ExplosionMine");
        Resources.Load("Prefabs/Explosions/PopadanieObichnoe");
        Resources.Load("Prefabs/Explosions/PopadanieVzrivchastoe");
        Resources.Load("Prefabs/Explosions/TankDestroy");
    }

	public void Restart() 
	{
        // Reloading the active scene by build index replaces every scene object; objects marked
        // DontDestroyOnLoad carry over.
        int curlevel = SceneManager.GetActiveScene().buildIndex;

        SceneManager.LoadScene(curlevel, LoadSceneMode.Single);
	}

    public void StartShowWin()
    {
        if(isShowWinGameOverMenu)
        {
            return;
        }

        if(hero)
        {
            hero.NoTakingDamage();
        }

        Invoke("EndShowWin", 1.5f);
    }

    public void EndShowWin()
    {
        isShowWinGameOverMenu = true;

        if(menuInGame)
        {
            menuInGame.Win();
        }
    }

    // Count enemy
    public void IncreaseEnemyTanks(BaseTank enemy) 
    {
        enemies.Add(enemy);
    }

    public void DecreaseEnemyTanks(BaseTank enemy) 
    {
        enemies.Remove(enemy);

        // Reaching zero starts the win sequence. Later calls are ignored once an outcome menu has
        // been committed.
        if(enemies.Count <= 0)
        {
            StartShowWin();
        }
    }

	public void StartShowGameOver() 
	{
        if(isShowWinGameOverMenu)
        {
            return;
        }

        isShowWinGameOverMenu = true;

        if(hero)
        {
            hero.NoTakingDamage();
        }

        CancelInvoke("EndShowWin");

        Invoke("EndShowGameOver", 1.5f);
    }

    public void EndShowGameOver()
    {
        isShowWinGameOverMenu = true;

        if(menuInGame)
        {
            menuInGame.GameOver();
        }
    }

    public void RefreshHealthBar(float percentage)
    {
        if(menuInGame)
        {
            menuInGame.RefreshHealthBar(percentage);
        }
    }

    /// <summary>
    /// Spawns a ragdoll one unit above the given position; the new instance is not kept.
    /// </summary>
    public void AddStickmanRagdoll(Vector3 pos)
    {
        pos.y += 1;

        Instantiate(prefabStickmanRagdoll, pos, Quaternion.identity);
    }
}
