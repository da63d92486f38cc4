using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's scene, built in code as the scene file would: every object and every public field
/// the scripts read.
/// </summary>
public static class Scene {
	/// <summary>The sound button, which no manager holds.</summary>
	public static SoundClose SoundButton;

	static T Add<T>(string name) where T : MonoBehaviour, new() {
		return new GameObject(name).AddComponent<T>();
	}

	static GameObject Screen(string name) {
		var screen = new GameObject(name);
		screen.SetActive(false);
		return screen;
	}

	static Sprite Art(string name) {
		return new Sprite { name = name };
	}

	public static void Build() {
		var pressed = Art("Pressed");
		var disabled = Art("Disabled");
		Button AnswerButton() => new Button { spriteState = new SpriteState { pressedSprite = pressed, disabledSprite = disabled } };

		var sound = Add<SoundManager>("SoundManager");
		sound.Sounds = new[] { "Background", "Correct", "Wrong", "TimeUp", "Timer" }
			.Select(name => new GameSound { Name = name, source = new AudioSource() }).ToArray();

		var soundClose = SoundButton = Add<SoundClose>("SoundClose");
		soundClose.image = new Image();
		soundClose.On = Art("On");
		soundClose.Vibrate = Art("Vibrate");
		soundClose.Off = Art("Off");

		Add<DataManager>("DataManager").Connection = Add<Connection>("Connection");
		Add<GameManager>("GameManager").MenuButtons = new[] { new Button(), new Button(), new Button() };

		var bonusPanel = new GameObject("Bonus");
		var bonus = Add<BonusManager>("BonusManager");
		bonus.BalanceText = new Text();
		bonus.TokenText = new Text();
		bonus.Machine = new GameObject("BonusMachine");

		var scene = Add<SceneManager>("SceneManager");
		scene.Overlay = Screen("Overlay");
		scene.Loading = Screen("Loading");

		var box = Add<MessageBox>("MessageBox");
		box.Panel = Screen("MessageBoxPanel");
		box.MessageText = new Text();

		Add<BusyManager>("BusyManager").Sign = Screen("BusySign");
		Add<PushNotification>("PushNotification");

		var trivia = Add<TriviaManager>("TriviaManager");
		trivia.IntroScreen = Screen("Intro");
		trivia.GamePlayScreen = Screen("GamePlay");
		trivia.DoneScreen = Screen("Done");
		trivia.WrongScreen = Screen("Wrong");
		trivia.Wrong2Screen = Screen("WrongFirst");
		trivia.TimeupScreen = Screen("TimeUp");
		trivia.CorrectScreen = Screen("Correct");
		trivia.TimerScreen = Screen("Timer");
		trivia.Bonus = bonusPanel;
		trivia.TimerText = new Text();
		trivia.QuestionIndices = Enumerable.Range(0, 15).Select(i => new Image { color = new Color(1, 1, 1, 0) }).ToArray();
		trivia.GamePlayQuestionText = new Text();
		trivia.GamePlayAText = new Text();
		trivia.GamePlayBText = new Text();
		trivia.GamePlayCText = new Text();
		trivia.GamePlayDText = new Text();
		trivia.GamePlayAButton = AnswerButton();
		trivia.GamePlayBButton = AnswerButton();
		trivia.GamePlayCButton = AnswerButton();
		trivia.GamePlayDButton = AnswerButton();
		trivia.CorrectSprite = Art("Correct");
		trivia.WrongSprite = Art("Wrong");
		trivia.CorrectSprite2 = Art("Correct2");
		trivia.WrongSprite2 = Art("Wrong2");
		trivia.Joker1Button = new Button();
		trivia.Joker2Button = new Button();
		trivia.Joker3Button = new Button();
		trivia.Joker1UsedImage = new Image();
		trivia.Joker2UsedImage = new Image();
		trivia.Joker3UsedImage = new Image();
		trivia.HighlightedImage = new Image();
		trivia.CorrectBonusText = new Text();
		trivia.ContinueBonusText = new Text();
		trivia.TotalTimerText = new Text();
	}
}
