/*
 * Shows the current world and level as an upper-case title in two Text fields, then removes its
 * own object one second after Start. For example, world 0 and level 2 give the localised world
 * name followed by "3".
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class NumberLevel : MonoBehaviour 
{
	public	Text nameLevel;
    public  Text nameLevel2;

	void Start()
	{
		if(LevelProgressManager.instance)
		{
			int world = LevelProgressManager.instance.currentWorldIndex;
			int level = LevelProgressManager.instance.currentLevelIndex;

            string worldName = LevelProgressManager.instance.GetWorldName(world);
            Debug.Log("1 worldName = " + worldName);
            // The stored world name is used as the localisation key.
            worldName = LanguageManager.Instance.GetTextValue(worldName);
            Debug.Log("2 worldName = " + worldName);

			nameLevel.text = worldName + " " + LevelProgressManager.instance.GetLevelName(level);
			nameLevel.text = nameLevel.text.ToUpper();
            nameLevel2.text = nameLevel.text;
		}

		Destroy(this.gameObject, 1);
	}
}
