using System;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using System.Threading;
using System.Diagnostics;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The example's scene, loaded as the start loads it, against the server stand-in on a free
/// loopback port; frames run on a simulated clock.
/// </summary>
public sealed class Game : IDisposable {
	public const string Username = "oyuncu", Password = "sifre";
	readonly WebApplication server;

	public Game(double answerSeconds = 20, double waitSeconds = 24 * 3600, int version = Program.Version, Action loader = null) {
		server = GameServer.Start(0, Username, Password, version, answerSeconds, waitSeconds);
		Program.Connect(server.Urls.First());
		Application.Loader = loader ?? Scene.Build;
		Application.LoadLevel(Application.loadedLevel);
	}

	public void Dispose() {
		server.StopAsync().Wait();
	}

	public static DataManager Data => ManagerBase<DataManager>.Instance;
	public static TriviaManager Trivia => ManagerBase<TriviaManager>.Instance;
	public static MessageBox Box => ManagerBase<MessageBox>.Instance;

	/// <summary>Runs frames until done, giving the server a moment between them.</summary>
	public static void Until(Func<bool> done, float delta = 0.02f) {
		var clock = Stopwatch.StartNew();
		while(!done()) {
			Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out");
			Engine.Frame(delta);
			Thread.Sleep(1);
		}
	}

	/// <summary>Runs simulated seconds of frames at once.</summary>
	public static void Run(float seconds, float delta = 0.02f) {
		for(var frames = Math.Ceiling(seconds / delta); frames > 0; frames--) {
			Engine.Frame(delta);
		}
	}

	/// <summary>Makes a call that answers with a reply, and waits for the reply.</summary>
	public static JSONNode Reply(Action<Action<JSONNode>> call) {
		JSONNode reply = null;
		call(r => reply = r);
		Until(() => reply != null);
		return reply;
	}

	public static void Login() {
		Assert.NotNull(Reply(c => Data.Login(Username, Password, c))["session"]);
	}
}
