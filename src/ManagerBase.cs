using UnityEngine;

/// <summary>
/// The scene's one manager of type T: Instance is the live one, set when the engine wakes it.
/// </summary>
public class ManagerBase<T> : MonoBehaviour where T : ManagerBase<T> {
	public static T Instance;

	protected virtual void Awake() {
		Instance = (T)this;
	}
}
