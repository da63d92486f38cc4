using System;
using System.Linq;
using UnityEngine;
using System.Threading;
using Xunit;

public class TriviaTests {
	static TriviaManager T => Game.Trivia;

	static AudioSource Sound(string name) {
		return ManagerBase<SoundManager>.Instance.Sounds.First(s => s.Name == name).source;
	}

	static void StartRound() {
		T.StartAfterLogin();
		Game.Until(() => T.IntroScreen.activeSelf);
		Assert.True(Program.Tap("start"));
		Game.Until(() => T.GamePlayScreen.activeSelf);
	}

	/// <summary>The choice (1–4) that holds the sum the server asks for.</summary>
	static int Right() {
		// A question reads like "12 + 30 kaçtır?", so words 0 and 2 are the addends. The sum 42 is
		// looked up among the four texts, and +1 turns its place into the choice number, or into 0
		// if no text holds it.
		var parts = T.GamePlayQuestionText.text.Split(' ');
		var sum = (int.Parse(parts[0]) + int.Parse(parts[2])).ToString();
		return Array.IndexOf(new[] { T.GamePlayAText.text, T.GamePlayBText.text, T.GamePlayCText.text, T.GamePlayDText.text }, sum) + 1;
	}

	static void Answer(int choice, GameObject screen) {
		Assert.True(Program.Tap(choice.ToString()));
		Game.Until(() => screen.activeSelf);
	}

	static void AssertRoundEnded() {
		// An ended round gives back the menu buttons, stops the background music and shows the
		// bonus machine.
		Assert.All(ManagerBase<GameManager>.Instance.MenuButtons, b => Assert.True(b.interactable));
		Assert.False(Sound("Background").isPlaying);
		Assert.True(ManagerBase<BonusManager>.Instance.Machine.activeSelf);
	}

	[Fact]
	public void AWaitCountsDownToTheIntroAndAfterARoundTheServerGivesIt() {
		using var game = new Game(waitSeconds: 100);
		Game.Login();
		T.StartAfterLogin();
		Assert.True(T.IntroScreen.activeSelf);

		// 90061 seconds is 86400 + 3600 + 61, shown as one day and one hour. After 90060
		// one-second frames the text reads zero, and 1.5 more seconds bring the intro back.
		T.Timer(90061);
		Assert.True(T.TimerScreen.activeSelf);
		Assert.Equal("1 gün 1 saat sonra TEKRAR DENE", T.TotalTimerText.text);
		Game.Run(90060, 1);
		Assert.Equal("0 dakika 0 saniye sonra TEKRAR DENE", T.TotalTimerText.text);
		Game.Run(1.5f, 1);
		Assert.True(T.IntroScreen.activeSelf);

		StartRound();
		// Right() % 4 + 1 moves to another choice, for example 4 to 1 or 2 to 3. The four choices
		// all differ, so this choice is always wrong.
		Answer(Right() % 4 + 1, T.Wrong2Screen);
		T.StartAfterLogin();
		Game.Until(() => T.TimerScreen.activeSelf);
		// The 100 seconds of wait, less the real time the calls took.
		Assert.Matches("^1 dakika 3[89] saniye sonra TEKRAR DENE$", T.TotalTimerText.text);

		// The server refuses a round before the wait is over: the error is shown, not sent again.
		T.StartGame();
		Game.Until(() => Game.Box.Panel.activeSelf);
		Assert.Equal("Yeni tur için beklemelisin", Game.Box.MessageText.text);
		Assert.True(Program.Tap("ok"));
		Assert.All(ManagerBase<GameManager>.Instance.MenuButtons, b => Assert.True(b.interactable));
	}

	[Fact]
	public void FifteenRightAnswersWinTheRound() {
		using var game = new Game();
		Game.Login();
		StartRound();
		Assert.Equal("20", T.TimerText.text);
		Assert.Equal(new[] { 1f, 0f }, T.QuestionIndices.Take(2).Select(i => i.color.a));
		Assert.True(Sound("Background").isPlaying);
		Assert.All(ManagerBase<GameManager>.Instance.MenuButtons, b => Assert.False(b.interactable));

		Assert.True(Program.Tap(Right().ToString()));
		Game.Until(() => Sound("Correct").isPlaying);
		var animated = Time.time;
		Game.Until(() => T.CorrectScreen.activeSelf);
		Assert.InRange(Time.time - animated, 1.5f, 1.6f);
		Assert.Equal("+1 JETON KAZANDIN", T.CorrectBonusText.text);
		Assert.Equal("6", ManagerBase<BonusManager>.Instance.TokenText.text);
		foreach(var count in new[] { 3, 2, 1, 0 }) {
			Assert.Equal("SONRAKİ SORU (" + count + ")", T.ContinueBonusText.text);
			Game.Run(1.001f);
		}
		Game.Until(() => T.GamePlayScreen.activeSelf);
		Assert.Equal(new[] { 0f, 1f }, T.QuestionIndices.Take(2).Select(i => i.color.a));
		var due = ManagerBase<PushNotification>.Instance.Reminders["18a2a788-3846-11e5-ace8-cfe626f9fe0a"];
		Assert.InRange((due - DateTime.Now).TotalSeconds, 86540, 86550);

		for(var question = 2; question < 15; question++) {
			Answer(Right(), T.CorrectScreen);
			Assert.Equal("+" + question + " JETON KAZANDIN", T.CorrectBonusText.text);
			Assert.False(ManagerBase<BonusManager>.Instance.Machine.activeSelf);
			Game.Until(() => T.GamePlayScreen.activeSelf);
		}
		Answer(Right(), T.DoneScreen);
		// The 5 starting tokens plus 1 + 2 + … + 15 = 15 × 16 / 2 = 120 give 125.
		Assert.Equal((5 + 15 * 16 / 2).ToString(), ManagerBase<BonusManager>.Instance.TokenText.text);
		AssertRoundEnded();
	}

	[Fact]
	public void AWrongAnswerEndsTheRound() {
		using var game = new Game(waitSeconds: 0);
		Game.Login();
		StartRound();
		// A wrong first answer leads to Wrong2Screen; a wrong later answer leads to WrongScreen.
		Answer(Right() % 4 + 1, T.Wrong2Screen);
		AssertRoundEnded();

		StartRound();
		Answer(Right(), T.CorrectScreen);
		Game.Until(() => T.GamePlayScreen.activeSelf);
		Answer(Right() % 4 + 1, T.WrongScreen);
		AssertRoundEnded();
	}

	[Fact]
	public void TheCountdownRunsOutWithTheTimerSound() {
		using var game = new Game();
		Game.Login();
		StartRound();
		// After 15.5 of the 20 seconds, 5 are left. The timer sound starts within the next second,
		// and time is up by 21.5 seconds.
		Game.Run(15.5f);
		Assert.Equal("5", T.TimerText.text);
		Assert.False(Sound("Timer").isPlaying);
		Game.Run(1);
		Assert.True(Sound("Timer").isPlaying);
		Game.Run(5);
		Assert.True(T.TimeupScreen.activeSelf);
		Assert.Equal("--", T.TimerText.text);
		AssertRoundEnded();
	}

	[Fact]
	public void ALateAnswerIsTimeUpAndTheNextRoundTakesAnswers() {
		// With 0 answer seconds and the server's 1 second of grace, an answer after 1.1 real
		// seconds is late even when it is right. A wait of 0 lets a new round start at once.
		using var game = new Game(answerSeconds: 0, waitSeconds: 0);
		Game.Login();
		StartRound();
		Thread.Sleep(1100);
		Answer(Right(), T.TimeupScreen);
		Assert.Equal("--", T.TimerText.text);
		AssertRoundEnded();

		StartRound();
		Answer(Right(), T.CorrectScreen);
	}

	[Fact]
	public void JokersBlankWrongChoicesOrWinTheQuestionOnceARound() {
		using var game = new Game(waitSeconds: 0);
		Game.Login();
		StartRound();
		var choices = new[] { T.GamePlayAText, T.GamePlayBText, T.GamePlayCText, T.GamePlayDText };
		var right = choices[Right() - 1];
		Game.Run(2.5f);
		// Joker 1 blanks two wrong choices, joker 2 blanks one more, and joker 3 wins the question
		// for +1. None of them can be tapped twice in a round.
		Assert.True(Program.Tap("joker 1"));
		Game.Until(() => choices.Count(c => c.text == "") == 2);
		Assert.NotEqual("", right.text);
		Assert.False(Program.Tap("joker 1"));
		// 17.5 seconds left shows as 18, and 16.5 seconds left shows as 17.
		Assert.Equal("18", T.TimerText.text);
		Game.Run(1.001f);
		Assert.Equal("17", T.TimerText.text);

		Assert.True(Program.Tap("joker 2"));
		Game.Until(() => choices.Count(c => c.text == "") == 3);
		Assert.NotEqual("", right.text);

		Assert.True(Program.Tap("joker 3"));
		Game.Until(() => T.CorrectScreen.activeSelf);
		Assert.Equal("+1 JETON KAZANDIN", T.CorrectBonusText.text);
		Game.Until(() => T.GamePlayScreen.activeSelf);
		Assert.All(new[] { "joker 1", "joker 2", "joker 3" }, j => Assert.False(Program.Tap(j)));

		Answer(Right() % 4 + 1, T.WrongScreen);
		StartRound();
		Assert.True(Program.Tap("joker 3"));
	}
}
