using UnityEngine;

/// <summary>
/// Shows its sign while the game waits on the server.
/// </summary>
public class BusyManager : MonoBehaviour {
	public static bool IsBusy;
	public GameObject Sign;

	void Update() {
		Sign.SetActive(IsBusy);
	}
}
