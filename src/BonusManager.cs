using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// The bonus panel: the player's bonus balance and tokens, and the bonus machine.
/// </summary>
public class BonusManager : ManagerBase<BonusManager> {
	public Text BalanceText;
	public Text TokenText;
	public GameObject Machine;

	int Balance;
	int Token;
	Coroutine counting;

	/// <summary>
	/// Keeps and shows the values; with animate the balance counts up from the last one over
	/// seconds. machine sets the bonus machine going (true) or holds it (false).
	/// </summary>
	public void Set(int balance, int token, bool animate, int seconds, bool machine) {
		var from = Balance;
		Balance = balance;
		Token = token;
		TokenText.text = token.ToString();
		Machine.SetActive(machine);

		if(counting != null) {
			StopCoroutine(counting);
		}
		counting = animate ? StartCoroutine(Count(from, seconds)) : null;
		if(!animate) {
			BalanceText.text = balance.ToString();
		}
	}

	public void Set(bool animate, bool machine) {
		Set(Balance, Token, animate, 0, machine);
	}

	IEnumerator Count(int from, float seconds) {
		for(float passed = 0; passed < seconds; passed += Time.deltaTime) {
			BalanceText.text = (from + Mathf.FloorToInt((Balance - from) * passed / seconds)).ToString();
			yield return null;
		}
		BalanceText.text = Balance.ToString();
	}
}
