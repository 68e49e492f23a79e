/*
 * Keeps star and unlock progress for every world and level, saves it as a binary file in the app's
 * persistent data folder, and tracks which level is being played. One instance survives scene
 * loads. Start fills the world names and star thresholds, reads the current indices, and then
 * loads or builds progress. Worlds are found by name and created on demand with 20 levels, but
 * completing and unlocking index the list by position, so its order must match worldsNames.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using Random=UnityEngine.Random;


/// <summary>
/// Level name holds the level number as text, "1" to "20".
/// </summary>
[System.Serializable]
public class LevelInfo
{
	// Имя уровня
	public string name;

	// Собрано звезд
	public int countStars;

	public bool isOpen;

	public LevelInfo(string name2)
	{
		name = name2;

		countStars = 0;

		isOpen = false;
	}
}

[System.Serializable]
public class WorldInfo
{
	// Имя мира
	public string name;

	public List<LevelInfo> levels;

	// Открыт ли мир
	public bool isOpen;

	public WorldInfo(string name2) 
	{
		name = name2;

		levels = new List<LevelInfo>();

		isOpen = false;
	}
}


public class LevelProgressManager : MonoBehaviour 
{
	public static LevelProgressManager instance;

	public List<WorldInfo> worlds = new List<WorldInfo>();

	public	int 	currentWorldIndex {get; set;}
	public	int 	currentLevelIndex {get; set;}
    [HideInInspector]
    public  bool    isDoubleHealth;

	public	List<string> worldsNames {
		get;
		set;
	} 

	/// <summary>
	/// Stars needed to unlock each world, in worldsNames order. For example, 70 collected stars
	/// meets the first three thresholds.
	/// </summary>
	public	List<int> starsForOpenWorld {
		get;
		set;
	}

    [HideInInspector]
    public  int     countGameOverThisLevel;     

    private bool    OPEN_ALL_LEVELS = false;


	void Awake() 
	{
		if (instance != null && instance != this) 
		{
			Destroy(gameObject);

			return;
		} 
		else 
		{
			instance = this;
		}

		DontDestroyOnLoad(gameObject);
	}
	
	void Start() 
	{
		worldsNames = new List<string>();
		worldsNames.Add("Desert");
		worldsNames.Add("Lava");
		worldsNames.Add("Snow");
		worldsNames.Add("Factory");
        worldsNames.Add("Grass");
		
		starsForOpenWorld = new List<int>();
		starsForOpenWorld.Add(0);
		starsForOpenWorld.Add(30);
		starsForOpenWorld.Add(70);
		starsForOpenWorld.Add(110);
		starsForOpenWorld.Add(160);
		
		// PlayerPrefs keys are case-sensitive, so these keys must be written with exactly this
		// casing.
		currentWorldIndex = PlayerPrefs.GetInt("currentWorldIndex", 0); 
		currentLevelIndex = PlayerPrefs.GetInt("CurrentLevelIndex", 0);

		// Load must run after worldsNames is filled, because a missing or empty save is rebuilt
		// from it.
		Load();
	}

	#region Next level
	public void PlayCurrentLevel()
	{
		LoadingScreenManager.LoadScenes(GetWorldName(currentWorldIndex) + GetLevelName(currentLevelIndex), "MenuInGame", Color.black);
	}

	public void GoNextLevel()
	{
		// Levels run from 0 to 19 in each world. Going past 19 moves to level 0 of the next world;
		// in the last world the world index stays put and the level index wraps to 0.
		++currentLevelIndex;

		if(currentLevelIndex >= 20  )
		{
			GoNextWorld();

			currentLevelIndex = 0;
		}

		Save();
	}

	public void GoNextWorld()
	{
		currentWorldIndex = Mathf.Min(currentWorldIndex + 1, worlds.Count-1);
	}
	
	/// <summary>
	/// Returns false only on level index 19 or above in the last stored world, for example world 4,
	/// level 19 when five worlds are stored.
	/// </summary>
	public bool IsNextLevelExist()
	{
		if(currentLevelIndex >= 19 && currentWorldIndex >= worlds.Count-1)
		{
			return false;
		}
		return true;
	}
	#endregion

	#region Save, Load 
	public void Save()
	{
		BinaryFormatter bf = new BinaryFormatter();
		FileStream file = File.Create(GetSavedFilename());
		
		bf.Serialize(file, worlds);
		file.Close();
	}
	
	void Load()
	{
		if(File.Exists(GetSavedFilename()))
		{
			BinaryFormatter bf = new BinaryFormatter();
			// The binder admits only the progress lists and records. Any other type named in the
			// file makes Deserialize throw instead of creating an object; a file that can't be read
			// leaves worlds as it was, so the default progress is built below.
			bf.Binder = new SaveDataBinder();
			FileStream file = File.Open(GetSavedFilename(), FileMode.Open);

			try
			{
				worlds = (List<WorldInfo>) bf.Deserialize(file);
			}
			catch(SerializationException)
			{
			}
			file.Close();
		}

		// With no save or an empty one, looking up all 20 levels of each world creates the world
		// records in worldsNames order; the returned records are not needed.
		if(worlds.Count <= 0)
		{
			foreach(string world in worldsNames)
			{
				for(int i = 0; i < 20; ++i)
				{
					GetLevelInfo(world, GetLevelName(i));
				}
			}
		}
	}
	
	string GetSavedFilename()
	{
		return Application.persistentDataPath + "/Levels.gd";
	}

	/// <summary>
	/// Maps serialized type names to the progress types. The assembly name is ignored, so only the
	/// full type name has to match.
	/// </summary>
	sealed class SaveDataBinder : SerializationBinder
	{
		static readonly System.Type[] allowedTypes =
		{
			typeof(List<WorldInfo>), typeof(List<LevelInfo>),
			typeof(WorldInfo), typeof(LevelInfo),
			typeof(WorldInfo[]), typeof(LevelInfo[])
		};

		public override System.Type BindToType(string assemblyName, string typeName)
		{
			foreach(System.Type type in allowedTypes)
			{
				if(type.FullName == typeName)
				{
					return type;
				}
			}
			throw new SerializationException("Unexpected type in save file: " + typeName);
		}
	}
	#endregion

	public bool IsOpenWorld(string name)
	{
		return OPEN_ALL_LEVELS || GetWorldInfo(name).isOpen;
	}

	public bool IsOpenLevel (string worldName, string levelName)
	{
		return OPEN_ALL_LEVELS || GetLevelInfo(worldName, levelName).isOpen;
	}

	#region GetInfo
	public WorldInfo GetWorldInfo(string name)
	{
		foreach(WorldInfo worldInfo in worlds)
		{
			if(worldInfo.name.CompareTo(name) == 0)
			{
				return worldInfo;
			}
		}

		// An unknown name gets a new world with levels "1" to "20", of which only Desert level 1
		// starts open. The world is added to the list but not saved here.
		WorldInfo newWorldInfo = new WorldInfo(name);

		for(int i = 1; i <= 20; ++i)
		{
			LevelInfo levelInfo = new LevelInfo("" + i);

			if(newWorldInfo.name.CompareTo("Desert") == 0 && i == 1)
			{
				newWorldInfo.isOpen = true;
				levelInfo.isOpen = true;
			}

			newWorldInfo.levels.Add(levelInfo);
		}

		worlds.Add(newWorldInfo);

		return newWorldInfo;
	}

	public LevelInfo GetLevelInfo(int worldIndex, int levelIndex)
	{
		return GetLevelInfo(GetWorldName(worldIndex), GetLevelName(levelIndex));
	}

	public LevelInfo GetLevelInfo(string worldName, string levelName)
	{
		WorldInfo world = GetWorldInfo(worldName);

		foreach(LevelInfo levelInfo in world.levels)
		{
			if(levelInfo.name.CompareTo(levelName) == 0)
			{
				return levelInfo;
			}
		}
		// Returns null when the world has no level by that name, for example "21" or "0".
		return null;
	}
	#endregion
	
	public void ResetData()
	{
		// Saving after the clear writes an empty list; Load then finds it empty and rebuilds the
		// default progress.
		worlds.Clear();

		Save();

		Load();
	}

	public void CompleteCurrentLevel(int countStars)
	{
		// Keeps the best result, so a replay with fewer stars leaves the saved count unchanged.
		worlds[currentWorldIndex].levels[currentLevelIndex].countStars = Mathf.Max(
			worlds[currentWorldIndex].levels[currentLevelIndex].countStars, countStars);
		
		Save();
		
		OpenNextLevel();
	}

	public void PlayCurrentlevel()
	{
		LoadingScreenManager.LoadScenes(GetWorldName(currentWorldIndex)+GetLevelName(currentLevelIndex), "MenuInGame", Color.black);
	}

	public void OpenNextLevel()
	{
		int nextLevelIndex = currentLevelIndex+1;

		// Finishing the last level (index 19) opens nothing here; TryOpenWorld opens the first
		// levels of worlds.
		if(nextLevelIndex < 20)
		{
			worlds[currentWorldIndex].levels[nextLevelIndex].isOpen = true;

			Save();
		}
	}

	public string GetWorldName(int index)
	{
		return worldsNames[index];
	}

	public string GetLevelName(int index)
	{
		return "" + (index+1);
	}

	/// <summary>
	/// Opens at most one world per call, the first closed world whose threshold is met, and returns
	/// its index, or -1 if none. For example, 75 stars with world 1 closed opens world 1 and
	/// returns 1; a further call opens world 2.
	/// </summary>
	public int TryOpenWorld()
	{
		int collectedStars = GetAllCollectedStars();

		for(int i = 0; i < starsForOpenWorld.Count; ++i)
		{
			if(collectedStars >= starsForOpenWorld[i] && worlds[i].isOpen == false)
			{
				worlds[i].isOpen = true;

				worlds[i].levels[0].isOpen = true;

				Save();

				return i;
			}
		}

		return -1;
	}

	public int GetAllCollectedStars()
	{
		int starsCount = 0;

		foreach(WorldInfo world in worlds)
		{
			foreach(LevelInfo levelInfo in world.levels)
			{
				starsCount += levelInfo.countStars;
			}
		}
		return starsCount;
	}

	public bool isTutorialLevel()
	{
		// index world = 0, index level = 0
		return currentWorldIndex == 0 && currentLevelIndex == 0;
	}

    public void IncCountGameOverThisLevel()
    {
        ++countGameOverThisLevel;
    }

    /// <summary>
    /// Resets the game-over count and turns double health off.
    /// </summary>
    public void ResetCountGameOverThisLevel()
    {
        countGameOverThisLevel = 0;
        isDoubleHealth = false;
    }
}
