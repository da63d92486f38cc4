using System;
using System.Linq;
using SimpleJSON;
using System.Collections.Generic;

/// <summary>
/// Joins the scripts to Connection: keeps the logged-in player and turns the trivia replies into
/// questions, answers, joker choices and seconds.
/// </summary>
public class DataManager : ManagerBase<DataManager> {
	public Connection Connection;
	public string Username;
	public string Session;

	/// <summary>
	/// The session of a successful login is kept for every later call; Completed gets the reply.
	/// </summary>
	public void Login(string Username, string Password, Action<JSONNode> Completed) {
		Connection.Login(Username, Password, o => {
			if(o["session"] != null) {
				this.Username = Username;
				Session = o["session"].Value;
			}
			Completed(o);
		});
	}

	public void StartTrivia(Action<Question> Completed) {
		Connection.StartTrivia(Username, Session, o => { if(!Failed(o)) Completed(ToQuestion(o)); });
	}

	public void GetNextTrivia(Action<Question> Completed) {
		Connection.GetNextTrivia(Username, Session, o => { if(!Failed(o)) Completed(ToQuestion(o)); });
	}

	public void TriviaAnswer(int answer, Action<QuestionAnswer> Completed) {
		Connection.TriviaAnswer(Username, Session, answer, o => { if(!Failed(o)) Completed(ToAnswer(o)); });
	}

	/// <summary>
	/// Jokers 1 and 2 reply with the choices to blank (0–3), joker 3 with an answer.
	/// </summary>
	public void JokerTrivia(int joker, Action<IEnumerable<int>> Removed, Action<QuestionAnswer> Answered) {
		Connection.JokerTrivia(Username, Session, joker, o => {
			if(Failed(o)) {
				return;
			}
			if(o["remove"] != null) {
				Removed(o["remove"].Children.Select(r => r.AsInt).ToList());
			}
			else {
				Answered(ToAnswer(o));
			}
		});
	}

	public void GetTimeTrivia(Action<int> Completed) {
		Connection.GetTimeTrivia(Username, Session, o => { if(!Failed(o)) Completed(o["time"].AsInt); });
	}

	/// <summary>
	/// An error reply is shown, not thrown: Connection would resend a request whose handler throws.
	/// The round it stopped is over, so OK gives the menu back.
	/// </summary>
	bool Failed(JSONNode o) {
		if(o["error"] == null) {
			return false;
		}
		MessageBox.Show(o["error"].Value, () => ManagerBase<GameManager>.Instance.Lock(false));
		return true;
	}

	static Question ToQuestion(JSONNode o) {
		return new Question { QuestionText = o["question"].Value, A = o["a"].Value, B = o["b"].Value, C = o["c"].Value, D = o["d"].Value };
	}

	static QuestionAnswer ToAnswer(JSONNode o) {
		return new QuestionAnswer {
			IsCorrect = o["correct"].AsBool,
			IsTimeUp = o["timeup"].AsBool,
			Gain = o["gain"].AsInt,
			Balance = o["balance"].AsInt,
			Token = o["token"].AsInt,
			Time = o["time"].AsInt
		};
	}
}
