using UnityEngine;

/// <summary>
/// A full-screen overlay over the game, with a loading sign on it.
/// </summary>
public class SceneManager : ManagerBase<SceneManager> {
	public GameObject Overlay;
	public GameObject Loading;

	public void Open() {
		Overlay.SetActive(true);
	}

	public void Close() {
		Overlay.SetActive(false);
	}

	/// <summary>
	/// true hides the loading sign, false shows it.
	/// </summary>
	public void DisplayNone(bool none) {
		Loading.SetActive(!none);
	}
}
