using UnityEngine;

// The game's main script: LoadingScript adds it to the scene object once the script bundle has loaded.
public class MainScript : MonoBehaviour
{
	void Start()
	{
		Debug.Log("MainScript: the game's own code is running.");
	}
}
