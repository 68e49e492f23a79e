/*
 * Sets up one level button on the world map. It shows the level number and looks up saved progress
 * by world name and level number. When a record exists, it swaps the number for a lock on closed
 * levels and lights stars to match the best count.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelCell : MonoBehaviour 
{
	public	int numberLevel;
	public	string nameWorld;
	public	GameObject numberText;
	public	GameObject lockImage;
	public	GameObject star1active;
	public	GameObject star2active;
	public	GameObject star3active;
	public	GameObject star1passive;
	public	GameObject star2passive;
	public	GameObject star3passive;

	void Start()
	{
		numberText.GetComponent<Text>().text = "" + numberLevel;
		
		if (LevelProgressManager.instance)
		{
			// Level numbers go in as text because LevelInfo names are the 1-based numbers as
			// strings. An unknown world name creates a new world record here.
			LevelInfo levelInfo = LevelProgressManager.instance.GetLevelInfo(nameWorld, "" + numberLevel);
			
			bool isOpen = LevelProgressManager.instance.IsOpenLevel(nameWorld, "" + numberLevel);

			if (levelInfo != null)
			{
				if (isOpen)
				{
					numberText.SetActive(true);
					lockImage.SetActive(false);
				}
				else
				{
					numberText.SetActive(false);
					lockImage.SetActive(true);
				}

				star1active.SetActive(false);
				star2active.SetActive(false);
				star3active.SetActive(false);

				star1passive.SetActive(true);
				star2passive.SetActive(true);
				star3passive.SetActive(true);

				// Each star lights once the count reaches it: 2 stars lights stars 1 and 2 and
				// leaves star 3 passive.
				if (levelInfo.countStars >= 1)
				{
					star1active.SetActive(true);
					star1passive.SetActive(false);
				}

				if (levelInfo.countStars >= 2)
				{
					star2active.SetActive(true);
					star2passive.SetActive(false);
				}

				if (levelInfo.countStars >= 3)
				{
					star3active.SetActive(true);
					star3passive.SetActive(false);
				}
			}
		}

	}
}
