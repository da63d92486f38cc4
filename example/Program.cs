using System;
using System.Linq;
using UnityEngine;
using System.Threading;
using System.Diagnostics;
using System.Collections.Concurrent;

/// <summary>
/// The start: points the game at a server, builds the scene, checks the version, logs in and opens
/// the trivia; then runs frames in real time, passes typed taps to the scripts and prints what the
/// screen shows whenever it changes.
/// </summary>
public static class Program {
	public const int Version = 1;

	public static void Main(string[] args) {
		if(args.Length != 3) {
			Console.Error.WriteLine("usage: Example <server address> <username> <password>");
			Environment.Exit(2);
		}
		Connect(args[0]);
		Application.Loader = () => Begin(args[1], args[2]);
		Application.LoadLevel(Application.loadedLevel);
		Console.WriteLine("taps: start, 1-4, joker 1-3, again, sound, ok, quit");

		var taps = new ConcurrentQueue<string>();
		new Thread(() => {
			for(string line; (line = Console.ReadLine()) != null;) {
				taps.Enqueue(line.Trim());
			}
		}) { IsBackground = true }.Start();

		var clock = Stopwatch.StartNew();
		double last = 0;
		string shown = null;
		while(!Application.HasQuit) {
			while(taps.TryDequeue(out var tap)) {
				if(!Tap(tap)) {
					Console.WriteLine("(nothing to press for \"" + tap + "\")");
				}
			}
			var now = clock.Elapsed.TotalSeconds;
			Engine.Frame((float)(now - last));
			last = now;
			var screen = Describe();
			if(screen != shown) {
				Console.WriteLine(shown = screen);
			}
			Thread.Sleep(20);
		}
	}

	/// <summary>Points both of Connection's addresses at the server.</summary>
	public static void Connect(string server) {
		server = server.TrimEnd('/');
		Connection.Url = server + "/api/v2/api.php";
		Connection.TriviaUrl = server + "/api/v2/trivia/Trivia.php";
	}

	/// <summary>
	/// The level's loader: builds the scene and starts it with the version check, the login, then
	/// the trivia.
	/// </summary>
	public static void Begin(string username, string password) {
		Scene.Build();
		var data = ManagerBase<DataManager>.Instance;
		data.Connection.CheckVersion(Version, () => data.Login(username, password, reply => {
			if(reply["error"] != null) {
				MessageBox.Show(reply["error"].Value, Application.Quit);
			}
			else {
				ManagerBase<TriviaManager>.Instance.StartAfterLogin();
			}
		}));
	}

	/// <summary>Presses what the tap names, if it is shown and can be pressed.</summary>
	public static bool Tap(string tap) {
		var trivia = ManagerBase<TriviaManager>.Instance;
		var box = ManagerBase<MessageBox>.Instance;
		var playing = trivia.GamePlayScreen.activeSelf;
		var answers = new[] { trivia.GamePlayAButton, trivia.GamePlayBButton, trivia.GamePlayCButton, trivia.GamePlayDButton };
		var jokers = new[] { trivia.Joker1Button, trivia.Joker2Button, trivia.Joker3Button };
		var number = tap.StartsWith("joker ") ? tap.Substring(6) : tap;
		if(!int.TryParse(number, out var n) || n < 1 || n > (number == tap ? 4 : 3)) {
			n = 0;
		}

		if(tap == "start" && trivia.IntroScreen.activeSelf) {
			trivia.StartGame();
		}
		else if(number == tap && n > 0 && playing && answers[n - 1].interactable) {
			trivia.Answer(n);
		}
		else if(number != tap && n > 0 && playing && jokers[n - 1].interactable) {
			trivia.UseJoker(n);
		}
		else if(tap == "again") {
			trivia.StartAfterLogin();
		}
		else if(tap == "sound") {
			Scene.SoundButton.Click();
		}
		else if(tap == "ok" && box.Panel.activeSelf) {
			box.Ok();
		}
		else if(tap == "quit") {
			Application.Quit();
		}
		else {
			return false;
		}
		return true;
	}

	/// <summary>The active trivia screen with its texts, the bonus panel, an open message and the sound button.</summary>
	public static string Describe() {
		var t = ManagerBase<TriviaManager>.Instance;
		var bonus = ManagerBase<BonusManager>.Instance;
		var box = ManagerBase<MessageBox>.Instance;
		var screen = new[] { t.IntroScreen, t.TimerScreen, t.GamePlayScreen, t.CorrectScreen, t.WrongScreen, t.Wrong2Screen, t.TimeupScreen, t.DoneScreen }
			.FirstOrDefault(s => s.activeSelf);
		var text = "[" + (screen?.name ?? "-") + "]";
		if(screen == t.TimerScreen) {
			text += " " + t.TotalTimerText.text;
		}
		else if(screen == t.GamePlayScreen) {
			text += " " + t.GamePlayQuestionText.text + "  A) " + t.GamePlayAText.text + "  B) " + t.GamePlayBText.text
				+ "  C) " + t.GamePlayCText.text + "  D) " + t.GamePlayDText.text + "  (" + t.TimerText.text + " s)";
		}
		else if(screen == t.CorrectScreen) {
			text += " " + t.CorrectBonusText.text + "  " + t.ContinueBonusText.text;
		}
		else if(screen == t.TimeupScreen) {
			text += " " + t.TimerText.text;
		}
		if(t.Bonus.activeSelf) {
			text += "\n  bonus: " + bonus.BalanceText.text + ", jeton: " + bonus.TokenText.text + ", machine " + (bonus.Machine.activeSelf ? "going" : "held");
		}
		if(box.Panel.activeSelf) {
			text += "\n  message: " + box.MessageText.text + "  (ok)";
		}
		return text + "\n  sound: " + Scene.SoundButton.image.sprite?.name;
	}
}
