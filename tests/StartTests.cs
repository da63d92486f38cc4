using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Xunit;

public class StartTests {
	[Fact]
	public void StartChecksTheVersionLogsInAndShowsTheTriviaIntro() {
		// Loading through Program.Begin runs the app's own start with these credentials instead of
		// the bare scene build.
		using var game = new Game(loader: () => Program.Begin(Game.Username, Game.Password));
		Game.Until(() => Game.Trivia.IntroScreen.activeSelf);
		Assert.Equal(Game.Username, Game.Data.Username);
		Assert.NotEmpty(Game.Data.Session);
		Assert.False(Game.Box.Panel.activeSelf);
	}

	[Fact]
	public void SoundIsSetByNameAndTheButtonStepsThroughTheStoredModes() {
		// Stored before the scene loads, so the sound button starts in mode 2, off, with a volume
		// of 0.
		PlayerPrefs.SetInt("Muted", 2);
		using var game = new Game();
		var sound = ManagerBase<SoundManager>.Instance;
		var button = Scene.SoundButton;
		Game.Run(0.1f);
		Assert.Equal("Off", button.image.sprite.name);
		Assert.Equal(0, AudioListener.volume);
		// Each tap steps the stored mode through 0, 1 and 2 and then wraps to 0; only mode 0 gives
		// a volume of 1.
		foreach(var (sprite, mode, volume) in new[] { ("On", 0, 1f), ("Vibrate", 1, 0f), ("Off", 2, 0f), ("On", 0, 1f) }) {
			Assert.True(Program.Tap("sound"));
			Assert.Equal(sprite, button.image.sprite.name);
			Assert.Equal(mode, PlayerPrefs.GetInt("Muted"));
			Assert.Equal(volume, AudioListener.volume);
		}

		var correct = sound.Sounds.First(s => s.Name == "Correct").source;
		sound.Play("Correct", 0.5f);
		Assert.True(correct.isPlaying);
		Assert.Equal(0.5f, sound.GetVolume("Correct"));
		Game.Run(0.5f);
		// PlayOneShot on the source that is already playing leaves its time near the 0.5 seconds
		// already played.
		sound.PlayOneShot("Correct");
		Assert.Equal(0.5f, correct.time, 1);
		sound.Volume("Correct", 0.25f);
		Assert.Equal(0.25f, correct.volume);
		sound.Stop("Correct");
		Assert.False(correct.isPlaying);
		// Play and Stop ignore an unknown sound name, and GetVolume gives -1 for it.
		sound.Play("Yok");
		sound.Stop("Yok");
		Assert.Equal(-1, sound.GetVolume("Yok"));
		Assert.DoesNotContain(sound.Sounds, s => s.source.isPlaying);
	}

	[Fact]
	public void ANewerServerVersionAsksForTheUpdate() {
		using var game = new Game(version: Program.Version + 1);
		var ran = false;
		Game.Data.Connection.CheckVersion(Program.Version, () => ran = true);
		Game.Until(() => Game.Box.Panel.activeSelf);
		Assert.StartsWith("Yeni sürüm yayında", Game.Box.MessageText.text);
		Assert.True(Program.Tap("ok"));
		Assert.Equal("market://details?id=com.example.bonusavcisi", Application.OpenedURL);
		Assert.True(Application.HasQuit);
		Assert.False(ran);
	}

	[Fact]
	public void TheSameServerVersionGoesOn() {
		using var game = new Game();
		var ran = false;
		Game.Data.Connection.CheckVersion(Program.Version, () => ran = true);
		Game.Until(() => ran);
		Assert.False(Game.Box.Panel.activeSelf);
	}

	[Fact]
	public void LosingTheServerShowsTheDisconnectionAndOkReloadsTheScene() {
		var game = new Game();
		// Stopping the server at once makes every request fail while the scene stays loaded.
		game.Dispose();
		BusyManager.IsBusy = true;
		var trivia = Game.Trivia;
		var replied = false;
		Game.Data.Connection.LostPassword(Game.Username, r => replied = true);
		Game.Until(() => Game.Box.Panel.activeSelf);
		Assert.False(BusyManager.IsBusy);
		Assert.False(replied);
		Assert.True(ManagerBase<SceneManager>.Instance.Overlay.activeSelf);
		Assert.StartsWith("Sunucu ile bağlantınız kesildi", Game.Box.MessageText.text);
		Assert.True(Program.Tap("ok"));
		// OK reloaded the scene, so the TriviaManager is a new instance.
		Assert.NotSame(trivia, Game.Trivia);
		Assert.False(ManagerBase<SceneManager>.Instance.Overlay.activeSelf);
	}

	[Fact]
	public async Task AReplyThatIsNotJsonIsAskedForAgainButNotForeverAndASpendingCallNotAtAll() {
		using var game = new Game();
		var calls = 0;
		var server = WebApplication.Create();
		server.Urls.Add("http://127.0.0.1:0");
		// Only the second call gets JSON; every other call gets an HTML page.
		server.MapPost("/api/v2/api.php", (HttpRequest r) => ++calls == 2 ? "{\"status\":\"ok\"}" : "<html>503</html>");
		server.Start();
		Program.Connect(server.Urls.First());
		Assert.Equal("ok", Game.Reply(c => Game.Data.Connection.LostPassword(Game.Username, c))["status"].Value);
		Assert.Equal(2, calls);

		// Later replies are all unreadable: a call is sent three more times, a play or a purchase only once.
		foreach(var (sends, call) in new (int, System.Action)[] {
			(4, () => Game.Data.Connection.LostPassword(Game.Username, r => { })),
			(1, () => Game.Data.Connection.BuyToken(Game.Username, "s", 1, r => { })),
			(1, () => Game.Data.Connection.PlaySlot(Game.Username, "s", r => { })),
			(1, () => Game.Data.Connection.PlayWheel(Game.Username, "s", r => { })),
		}) {
			// Reset to 2 so that later calls count 3, 4 and on and never reach the one JSON reply
			// again.
			calls = 2;
			BusyManager.IsBusy = true;
			call();
			Game.Until(() => Game.Box.Panel.activeSelf);
			// A lost-password call goes out four times before it gives up; a purchase or a play is
			// sent once.
			Assert.Equal(2 + sends, calls);
			Assert.False(BusyManager.IsBusy);
			Assert.StartsWith("Sunucu ile bağlantınız kesildi", Game.Box.MessageText.text);
			Assert.True(Program.Tap("ok"));
		}
		await server.StopAsync();
	}
}
