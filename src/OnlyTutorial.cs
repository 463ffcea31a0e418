using UnityEngine;

public class OnlyTutorial : MonoBehaviour {

	// Use this for initialization
	void Awake () {
    // Destroyed in Awake, so this object never runs while tutorials are disabled in the save.
    if (Braveland.GameData.Save.Current.Progress.disableTutorial)
      Destroy(gameObject);
	}
}
