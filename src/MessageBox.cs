using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A panel with a message and an OK button; OK hides it and runs what Show was given.
/// </summary>
public class MessageBox : ManagerBase<MessageBox> {
	public GameObject Panel;
	public Text MessageText;

	Action ok;

	public static void Show(string message, Action ok) {
		var box = ManagerBase<MessageBox>.Instance;
		box.MessageText.text = message;
		box.ok = ok;
		box.Panel.SetActive(true);
	}

	public void Ok() {
		Panel.SetActive(false);
		ok();
	}
}
