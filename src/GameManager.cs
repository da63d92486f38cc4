using UnityEngine.UI;

/// <summary>
/// The main menu: its buttons can't be pressed while a trivia round runs.
/// </summary>
public class GameManager : ManagerBase<GameManager> {
	public Button[] MenuButtons;

	public void Lock(bool locked) {
		foreach(var button in MenuButtons) {
			button.interactable = !locked;
		}
	}
}
