/*
 * Runs a timed multiple-choice round of up to fifteen questions and switches between its screens.
 * StartGame resets the UI and fetches the first question, and Play shows it and starts a 20-second
 * countdown. Answer locks the choice buttons and sends the choice to DataManager; the reply starts
 * a blink animation that Update advances before CorrectAnswer or WrongAnswer picks the next
 * screen. After a correct answer, a 3-second countdown and the fetch of the next question run side
 * by side, and CheckLoaded plays that question only when both have ended. A separate countdown
 * fills the wait before the Intro screen.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// One question's text and its four choices, which Play copies into the GamePlay texts.
/// </summary>
public class Question
{
    public string QuestionText { get; set; }
    public string A { get; set; }
    public string B { get; set; }
    public string C { get; set; }
    public string D { get; set; }
}

/// <summary>
/// Reply to an answer or a joker; IsCorrect is checked before IsTimeUp, and Gain, Balance and Token
/// feed the bonus text and BonusManager.
/// </summary>
public class QuestionAnswer
{
    public bool IsCorrect { get; set; }
    public bool IsTimeUp { get; set; }
    public int Gain { get; set; }
    public int Balance { get;set;}

    public int Token { get; set; }

    public int Time { get; set; }
}

public class TriviaManager : ManagerBase<TriviaManager> {

    public GameObject IntroScreen;
    public GameObject GamePlayScreen;
    public GameObject DoneScreen;
    public GameObject WrongScreen;
    public GameObject Wrong2Screen;
    public GameObject TimeupScreen;
    public GameObject CorrectScreen;
	public GameObject TimerScreen;

    int TempBalance;
    /// <summary>
    /// Balance and token from a correct reply, held until the blink animation ends and Update
    /// passes them to CorrectAnswer.
    /// </summary>
    int NewBalance;
    int NewToken;

    public GameObject Bonus;
    public Text BonusText;

    public Text TimerText;
    /// <summary>
    /// One indicator per question; the CurrentQuestionIndex setter shows only the current one.
    /// </summary>
    public Image[] QuestionIndices;

    public Text GamePlayQuestionText;
    public Text GamePlayAText;
    public Text GamePlayBText;
    public Text GamePlayCText;
    public Text GamePlayDText;


    public Button GamePlayAButton;
    public Button GamePlayBButton;
    public Button GamePlayCButton;
    public Button GamePlayDButton;

    public Sprite CorrectSprite;
    public Sprite WrongSprite;

    public Sprite CorrectSprite2;
    public Sprite WrongSprite2;

    public Button Joker1Button;
    public Button Joker2Button;
    public Button Joker3Button;

    public Image Joker1UsedImage;
    public Image Joker2UsedImage;
    public Image Joker3UsedImage;

    public Image HighlightedImage;

    /// <summary>
    /// Direction of the highlight pulse in Update: true fades the image out, false fades it in.
    /// </summary>
    bool HighlightFlipFlop;

    public Text[] WinTexts;
    public Text CorrectBonusText;
    public Text ContinueBonusText;
    public Text TotalTimerText;

    /// <summary>
    /// Seconds counted down on the Correct screen before the next question may start.
    /// </summary>
    int ContinueTimer = 3;

    /// <summary>
    /// -1 means no question is in play; Play raises it to 0 for the first question.
    /// </summary>
    int currentQuestionIndex = -1;

    /// <summary>
    /// Acts only on a change: turning it on starts GameTimeRoutine and keeps its handle in routine,
    /// and turning it off stops the coroutine held in that handle.
    /// </summary>
    bool TimerEnabled{ get{ return timerenabled; }
        set
        {
            if (value != timerenabled)
            {
                timerenabled = value;
                if (timerenabled)
                    routine = StartCoroutine(GameTimeRoutine());
                else
                {
                    StopCoroutine(routine);
                    routine = null;
                    
                }
            }
           
        }
    }

    /// <summary>
    /// On a change, every indicator is hidden unless the new value is 0, and then the indicator at
    /// the new index is lit unless the value is -1. E.g. -1 → 0 lights the first one, 0 → 1 hides
    /// all and lights the second, and GameDone's move to -1 hides all. The index must stay below
    /// QuestionIndices.Length.
    /// </summary>
    int CurrentQuestionIndex { get { return currentQuestionIndex; }
        set
        {
            if (currentQuestionIndex != value)
            {
                currentQuestionIndex = value;

                if (CurrentQuestionIndex != 0)
                {
                    foreach (var QuestionIndex in QuestionIndices)
                    {
                        QuestionIndex.color = new Color(1, 1, 1, 0);
                    }
                }
                if (CurrentQuestionIndex != -1)
                {
                    QuestionIndices[CurrentQuestionIndex].color = Color.white;
                }
            }
        }
    }

	public void StartGame ()
	{
		ResetGame ();

        // The callback plays the first question and starts the background music at volume 0.15.
        ManagerBase<DataManager>.Instance.StartTrivia(q =>
        {
            Play(q);

            // Music background
            ManagerBase<SoundManager>.Instance.Play("Background",0.15f);
        });
	}

	private void ResetGame()
	{
        ManagerBase<GameManager>.Instance.Lock(true);

        Joker1UsedImage.enabled = false;
        Joker2UsedImage.enabled = false;
        Joker3UsedImage.enabled = false;

        Joker1Button.interactable = true;
        Joker2Button.interactable = true;
        Joker3Button.interactable = true;

        timerenabled = false;

        // A server time-up ends the round without the animation that unlocks the answers.
        WaitLock(false);
    }

	Coroutine routine;
    bool timerenabled;
    public int time = 0;
    public int gameTime = 0;
    /// <summary>
    /// Each frame the highlight's alpha moves by the frame time and reverses direction above 0.95
    /// or below 0.05, so one fade takes about 0.9 s. While an answer animation runs, the chosen
    /// button's disabled sprite swaps between the two correct or the two wrong sprites; the buttons
    /// are locked, so the disabled sprite is the visible one.
    /// </summary>
    void Update()
    {

        float move = Time.deltaTime;

        if (HighlightFlipFlop)
            move = -move;

        HighlightedImage.color = new Color(1, 1, 1, HighlightedImage.color.a + move);
        if ((HighlightFlipFlop && HighlightedImage.color.a < 0.05f) || (!HighlightFlipFlop && HighlightedImage.color.a > 0.95f))
        {
            HighlightFlipFlop = !HighlightFlipFlop;
        }

        if (PlayingCorrectAnimation || PlayingWrongAnimation)
        {
			if (move <= 1) 
			{
				// From here, move holds the seconds since PlayCorrectAnimation or
				// PlayWrongAnimation set TempAnimationTime.
				move = Time.time - TempAnimationTime;

				FlipFlopTime += Time.deltaTime;
				
				// FlipFlopTime starts at 0.25, so the first animation swaps on its first frame;
				// after that, a swap comes every 0.15 s of frame time, roughly every tenth frame
				// at 60 frames per second.
				if (FlipFlopTime > 0.15f) {
					FlipFlopTime = 0;
					FlipFlop = !FlipFlop;
					
					if (FlipFlop) {
						// The button's own sprite state is saved once, before the first swap, so
						// it can be restored when the animation ends.
						if (tempState.disabledSprite == null)
							tempState = AnimationButton.spriteState;
						
						var state = AnimationButton.spriteState;					
						if (PlayingCorrectAnimation) {
							state.disabledSprite = CorrectSprite;
						} else {
							state.disabledSprite = WrongSprite;
						}
						AnimationButton.spriteState = state;						
					} else {
						var state = AnimationButton.spriteState;
						if (PlayingCorrectAnimation) {
							state.disabledSprite = CorrectSprite2;
						} else {
							state.disabledSprite = WrongSprite2;
						}
						AnimationButton.spriteState = state;
					}
				}
			}
            // After 1.5 s the saved sprites return, the outcome screen is chosen and the choice
            // buttons unlock.
            if (move >= 1.5f)
            {
                AnimationButton.spriteState = tempState;
                if (PlayingCorrectAnimation)
                {
                    CorrectAnswer(TempBalance, NewBalance, NewToken);
                    PlayingCorrectAnimation = false;
                }
                else
                {
                    WrongAnswer();
                    PlayingWrongAnimation = false;
                }
                WaitLock(false);
            }

        }

    }

    private bool Locked = false;

    private float TempAnimationTime;

    private bool PlayingCorrectAnimation;
    private bool PlayingWrongAnimation;

    float FlipFlopTime = 0.25f;
    bool FlipFlop;

    Question question;

    bool firsttime = true;

    Button AnimationButton;

    SpriteState tempState;

    public void Answer(int answer)
    {		
		// Taps are ignored from the moment an answer is given until its animation ends, or after a
		// time-up until the next round.
		if (!Locked) 
		{
			WaitLock(true);

            switch (answer)
            {
                case 1:
                    // The chosen button shows its pressed sprite as its disabled sprite, so it
                    // still looks pressed once WaitLock disables it.
                    var tempState = GamePlayAButton.spriteState;
                    tempState.disabledSprite = GamePlayAButton.spriteState.pressedSprite;
                    GamePlayAButton.spriteState = tempState;
                    break;
                case 2:
                    var tempState2 = GamePlayBButton.spriteState;
                    tempState2.disabledSprite = GamePlayBButton.spriteState.pressedSprite;
                    GamePlayBButton.spriteState = tempState2;
                    break;
                case 3:
                    var tempState3 = GamePlayCButton.spriteState;
                    tempState3.disabledSprite = GamePlayCButton.spriteState.pressedSprite;
                    GamePlayCButton.spriteState = tempState3;
                    break;
                case 4:
                    var tempState4 = GamePlayDButton.spriteState;
                    tempState4.disabledSprite = GamePlayDButton.spriteState.pressedSprite;
                    GamePlayDButton.spriteState = tempState4;
                    break;
            }

            // The countdown stops while the reply is awaited.
            TimerEnabled = false;

            ManagerBase<DataManager>.Instance.TriviaAnswer(answer, q =>
            {

                // Sets the chosen button's disabled sprite to its neighbour's: A takes B's, B
                // takes C's, C takes D's and D takes A's.
                switch (answer)
                {
                    case 1:
                        var tempState = GamePlayAButton.spriteState;
                        tempState.disabledSprite = GamePlayBButton.spriteState.disabledSprite;
                        GamePlayAButton.spriteState = tempState;
                        break;
                    case 2:
                        var tempState2 = GamePlayBButton.spriteState;
                        tempState2.disabledSprite = GamePlayCButton.spriteState.disabledSprite;
                        GamePlayBButton.spriteState = tempState2;
                        break;
                    case 3:
                        var tempState3 = GamePlayCButton.spriteState;
                        tempState3.disabledSprite = GamePlayDButton.spriteState.disabledSprite;
                        GamePlayCButton.spriteState = tempState3;
                        break;
                    case 4:
                        var tempState4 = GamePlayDButton.spriteState;
                        tempState4.disabledSprite = GamePlayAButton.spriteState.disabledSprite;
                        GamePlayDButton.spriteState = tempState4;
                        break;
                }

                // A correct reply sets the gain text and keeps balance and token until the
                // animation ends; a time-up reply skips the animation entirely.
                if (q.IsCorrect)
                {
                    CorrectBonusText.text = "+" + q.Gain.ToString() + " JETON KAZANDIN";

                    NewBalance = q.Balance;
                    NewToken = q.Token;

                    PlayCorrectAnimation(answer);
				}
                else if (q.IsTimeUp)
                {
                    TimeUp();
                }
                else
                {
                    PlayWrongAnimation(answer);
                }

                
            });
            
        }
    }

    /// <summary>
    /// Locked and the interactable state of all four choice buttons always change together.
    /// </summary>
    void WaitLock(bool locked)
    {
        Locked = locked;

        GamePlayAButton.interactable = !locked;
        GamePlayBButton.interactable = !locked;
        GamePlayCButton.interactable = !locked;
        GamePlayDButton.interactable = !locked;
    }


    /// <summary>
    /// Only records the button and the start time; Update runs the blink and calls WrongAnswer
    /// after 1.5 s.
    /// </summary>
    void PlayWrongAnimation(int answer)
    {
		// Sound Wrong Answer
		ManagerBase<SoundManager>.Instance.Play("Wrong",1);
		switch (answer)
		{
		case 1:
			AnimationButton = GamePlayAButton;
			break;
		case 2:
			AnimationButton = GamePlayBButton;
			break;
		case 3:
			AnimationButton = GamePlayCButton;
			break;
		case 4:
			AnimationButton = GamePlayDButton;
			break;
		}
		
		TempAnimationTime = Time.time;
		PlayingWrongAnimation = true;
    }

    /// <summary>
    /// Works like PlayWrongAnimation, but Update ends it with CorrectAnswer and the stored balance
    /// and token.
    /// </summary>
    void PlayCorrectAnimation(int answer)
    {
		// Sound Correct Answer
		ManagerBase<SoundManager>.Instance.Play("Correct",1);
		TempAnimationTime = Time.time;
        PlayingCorrectAnimation = true;
        
		switch (answer)
		{
		case 1:
			AnimationButton = GamePlayAButton;
			break;
		case 2:
			AnimationButton = GamePlayBButton;
			break;
		case 3:
			AnimationButton = GamePlayCButton;
			break;
		case 4:
			AnimationButton = GamePlayDButton;
			break;
		}
    }

	/// <summary>
	/// Reached from a time-up reply or when GameTimeRoutine reaches 0; the round ends at once, with
	/// no animation.
	/// </summary>
	private void TimeUp()
	{
		// Sound TimeUp
		ManagerBase<SoundManager>.Instance.Play("TimeUp",1);
		TimerText.text = "--";
        Show(Screens.TimeUp);

        GameDone();
    }

    /// <summary>
    /// Marks the joker used and pauses the countdown during the request. The first callback resumes
    /// the countdown and blanks each removed choice, numbered 0 to 3 for A to D, whereas Answer
    /// numbers them 1 to 4. The second callback settles the question as correct with the reply's
    /// values and no animation.
    /// </summary>
    public void UseJoker (int joker)
    {
        switch (joker)
        {
            case 1:
                Joker1Button.interactable = false;
                Joker1UsedImage.enabled = true;
                break;
            case 2:
                Joker2Button.interactable = false;
                Joker2UsedImage.enabled = true;
                break;
            case 3:
                Joker3Button.interactable = false;
                Joker3UsedImage.enabled = true;
                break;
        }

        TimerEnabled = false;

        ManagerBase<DataManager>.Instance.JokerTrivia(joker, (removed) =>
        {
            TimerEnabled = true;
            foreach (var choice in removed)
            {
                switch (choice)
                {
                    case 0:
                        GamePlayAText.text = string.Empty;
                        break;
                    case 1:
                        GamePlayBText.text = string.Empty;
                        break;
                    case 2:
                        GamePlayCText.text = string.Empty;
                        break;
                    case 3:
                        GamePlayDText.text = string.Empty;
                        break;
                }
            }
        },(q)=> {
            
            CorrectBonusText.text = "+" + q.Gain.ToString() + " JETON KAZANDIN";

            CorrectAnswer(TempBalance, q.Balance, q.Token);
        });
        
    }   

    /// <summary>
    /// Question index 0 means the very first question was missed, which has its own screen.
    /// </summary>
    void WrongAnswer()
    {
        if (CurrentQuestionIndex == 0)
        {
            Show(Screens.WrongFirst);
            GameDone();
        }
        else
        {
            Show(Screens.Wrong);
            GameDone();
        }
    }

    /// <summary>
    /// Ends a round; setting the index to -1 hides every question indicator through its setter.
    /// </summary>
    void GameDone ()
    {
        ManagerBase<GameManager>.Instance.Lock(false);
        CurrentQuestionIndex = -1;
		// Sound Background Stop
		ManagerBase<SoundManager>.Instance.Stop("Background");
        // Start Bonus Machine
        ManagerBase<BonusManager>.Instance.Set(false, true);
    }

    /// <summary>
    /// The parameters shadow the NewBalance and NewToken fields, so BonusManager gets the values
    /// passed in.
    /// </summary>
    void CorrectAnswer(int Balance,int NewBalance,int NewToken)
    {
        // Before GameDone, so that the last answer's values don't hold the bonus machine it starts.
        ManagerBase<BonusManager>.Instance.Set(NewBalance, NewToken, true,5,false);

        // Index 14 is the fifteenth question, so the round is complete.
        if (CurrentQuestionIndex == 14)
        {
            Show(Screens.Done);
            GameDone();
        }
        else
        {
            Show(Screens.Correct);

            // The next question is fetched at once while the 3-second countdown runs, and
            // CheckLoaded waits for both.
            ContinueTimer = 3;
            ContinueTimerEnabled = true;

            Continue();

            StartCoroutine(ContinueTimerRoutine());
        }
    }


    bool pushed;

    void Play(Question q)
    {
        // The check runs before the increment at the end, so the notification is scheduled while
        // the second question is set up, and pushed limits it to once per instance. The delay
        // argument is 24 * 3600 + 2 * 60 + 30 = 86550.
        if (CurrentQuestionIndex == 0 && !pushed)
        {
            var guid = "18a2a788-3846-11e5-ace8-cfe626f9fe0a";

            ManagerBase<PushNotification>.Instance.Push(guid, 24 * 3600 + 2 * 60 + 30);

            pushed = true;
        }

        GamePlayQuestionText.text = q.QuestionText;
        GamePlayAText.text = q.A;
        GamePlayBText.text = q.B;
        GamePlayCText.text = q.C;
        GamePlayDText.text = q.D;

        Show(Screens.GamePlay);
        // gameTime is set before TimerEnabled because GameTimeRoutine shows it at once; if the
        // timer is already on, no new routine starts.
        gameTime = 20;
        TimerEnabled = true;
        CurrentQuestionIndex++;
    }

    /// <summary>
    /// A positive time shows the Timer screen and starts the per-second countdown; zero or less
    /// goes straight to Intro.
    /// </summary>
    public void Timer(int time)
    {
        if (time > 0)
        {
            this.time = time;
            StartCoroutine(TimerRoutine());

            Show(Screens.Timer);
        }
        else
        {
            Show(Screens.Intro);
        }
    }

	/// <summary>
	/// Turns Bonus on and every screen off, then shows the requested screen; only GamePlay hides
	/// Bonus again.
	/// </summary>
	void Show (Screens screen)
	{
		Bonus.SetActive (true);

        IntroScreen.SetActive (false);
		GamePlayScreen.SetActive (false);
		DoneScreen.SetActive (false);
		WrongScreen.SetActive (false);
		TimeupScreen.SetActive (false);
		CorrectScreen.SetActive (false);
		TimerScreen.SetActive (false);
        Wrong2Screen.SetActive(false);

        switch (screen)
		{
		case Screens.Timer:
			TimerScreen.SetActive (true);
			break;
		case Screens.Intro:
			IntroScreen.SetActive (true);
			break;
		case Screens.Correct:
			CorrectScreen.SetActive (true);			
			break;
		case Screens.Done:
			DoneScreen.SetActive (true);
			break;
		case Screens.GamePlay:
			GamePlayScreen.SetActive (true);
            Bonus.SetActive(false);
			break;
		case Screens.TimeUp:
			TimeupScreen.SetActive (true);
			break;
		case Screens.Wrong:
			WrongScreen.SetActive (true);
			break;
            case Screens.WrongFirst:
                Wrong2Screen.SetActive(true);
                break;
        }
	}

    /// <summary>
    /// The first call uses Timer_Time as set on the component; later calls fetch the wait from
    /// DataManager and store it there.
    /// </summary>
    public void StartAfterLogin()
    {
        if(firsttime)
        {
            Timer(Timer_Time);
            firsttime = false;
        }
        else
        {
            ManagerBase<DataManager>.Instance.GetTimeTrivia(t =>
            {
                Timer_Time = t;
                Timer(t);
            });
        }
        
    }

    /// <summary>
    /// Decrements before displaying, so the text shows one second less than the value given. E.g.
    /// time 3725 becomes 3724: 0 days, 1 hour (remainder 124), 2 minutes and 4 seconds, shown as
    /// hours and minutes. Each step waits 1 s and then waits on a fresh copy of itself; when time
    /// reaches 0, the Intro screen returns.
    /// </summary>
    IEnumerator TimerRoutine()
    {
        if (time > 0)
        {
            time--;

            var day = Mathf.FloorToInt(time / (24f * 60f * 60f));
            var diff = time - day * 24 * 60 * 60;
            var hour = Mathf.FloorToInt(diff / (60f * 60));
            diff -= hour * 60 * 60;
            var min = Mathf.FloorToInt(diff / (60f));
            var sec = diff - min * 60;

            if (day > 0)
            {
                TotalTimerText.text = string.Format("{0} gün {1} saat sonra TEKRAR DENE", day, hour);
            }
            else if (hour > 0)
            {
                TotalTimerText.text = string.Format("{0} saat {1} dakika sonra TEKRAR DENE", hour, min);
            }
            else
            {
                TotalTimerText.text = string.Format("{0} dakika {1} saniye sonra TEKRAR DENE", min, sec);
            }

            yield return new WaitForSeconds(1f);

            yield return StartCoroutine(TimerRoutine());
        }
        else
        {
            Show(Screens.Intro);

        }

    }

    /// <summary>
    /// Shows the count, waits 1 s, and counts down again while ContinueTimerEnabled holds. Starting
    /// from 3, it shows 3, 2, 1 and 0, so the flag clears and CheckLoaded runs about 4 s after the
    /// start.
    /// </summary>
    IEnumerator ContinueTimerRoutine()
    {
        ContinueBonusText.text = "SONRAKİ SORU (" + ContinueTimer + ")";
        yield return new WaitForSeconds(1f);
        if (ContinueTimer > 0)
        {
            ContinueTimer--;

            if (ContinueTimerEnabled)
                yield return StartCoroutine(ContinueTimerRoutine());
        }
        else
        {
            ContinueTimerEnabled = false;
            CheckLoaded();
        }
    }


    /// <summary>
    /// True while the Correct-screen countdown runs; CheckLoaded does not play a question while it
    /// is set.
    /// </summary>
    bool ContinueTimerEnabled = false;

    public void Continue ()
    {
        // The fetched question waits in the question field until CheckLoaded can play it.
        ManagerBase<DataManager>.Instance.GetNextTrivia(q=> {  question = q; CheckLoaded(); });
    }

    /// <summary>
    /// Both the fetch and the countdown call this, so whichever ends last plays the question. If
    /// the countdown ends first, question is still null, so the busy state and the SceneManager
    /// display are turned on until the fetch calls again. After playing, question is cleared, so
    /// the next round waits for a fresh fetch.
    /// </summary>
    void CheckLoaded()
    {
        if (question != null)
        {
            if (!ContinueTimerEnabled)
            {
                Play(question);
                question = null;
                BusyManager.IsBusy = false;
                ManagerBase<SceneManager>.Instance.Close();
                ManagerBase<SceneManager>.Instance.DisplayNone(true);
            }
        }
        else
        {
            BusyManager.IsBusy = true;
            ManagerBase<SceneManager>.Instance.Open();
            ManagerBase<SceneManager>.Instance.DisplayNone(false);
        }
    }

    /// <summary>
    /// Shows the seconds left and waits 1 s; from 5 down to 1 it also plays a tick before counting
    /// down. After showing 0 and waiting once more, it calls TimeUp, about 21 s after a start of
    /// 20. Each new step is stored in routine, so turning TimerEnabled off stops the latest one.
    /// </summary>
    IEnumerator GameTimeRoutine()
    {
        TimerText.text = gameTime.ToString();

        yield return new WaitForSeconds(1f);

        if (gameTime > 0)
        {
            if (gameTime <= 5)
            {
				// Sound Timer
				ManagerBase<SoundManager>.Instance.Play("Timer",1);
			}

            gameTime--;

            if (TimerEnabled)
                yield return routine = StartCoroutine(GameTimeRoutine());
        }
        else
        {
            TimeUp();
        }
        
    }

    /// <summary>
    /// The default of -1 sends the first StartAfterLogin straight to the Intro screen unless a
    /// positive value is set.
    /// </summary>
    public int Timer_Time = -1;

    private enum Screens
    {
        Intro,
        GamePlay,
        Done,
        Wrong,
        WrongFirst,
        TimeUp,
        Correct,
        Timer
    }
}
