// Stand-in for the game's server: answers api/v2/api.php and api/v2/trivia/Trivia.php as
// src/Connection.cs calls them, keeping accounts and trivia rounds in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class GameServer
{
	class Account
	{
		public string Password, Session, City = "", Town = "", Address = "";
		public int Balance = 100, Token = 5;
		public DateTime NextRound;
	}

	class Round
	{
		public string Username;
		public int Number, Right;
		public DateTime Sent;
		public bool Pending, Over;
		public List<int> Jokers = new List<int>(), Removed = new List<int>();
	}

	const int Questions = 15, TokenPrice = 10;
	const double Grace = 1;
	static readonly Dictionary<string, string[]> Cities = new Dictionary<string, string[]>
	{
		["Ankara"] = new[] { "Çankaya", "Keçiören", "Yenimahalle" },
		["İstanbul"] = new[] { "Kadıköy", "Beşiktaş", "Üsküdar" },
		["İzmir"] = new[] { "Konak", "Karşıyaka", "Bornova" },
	};

	readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
	readonly Dictionary<string, Round> rounds = new Dictionary<string, Round>();
	readonly Random random = new Random();
	readonly int version;
	readonly double answerSeconds, waitSeconds;

	/// <summary>Arguments: port, username, password, version[, seconds for an answer[, seconds between rounds]].</summary>
	public static void Main(string[] args)
	{
		double Setting(int i, double value) => args.Length > i ? double.Parse(args[i], CultureInfo.InvariantCulture) : value;
		var app = Start(int.Parse(args[0]), args[1], args[2], int.Parse(args[3]), Setting(4, 20), Setting(5, 24 * 3600));
		Console.WriteLine("Listening on " + app.Urls.First());
		app.WaitForShutdown();
	}

	/// <summary>Listens on 127.0.0.1 at the port (0 takes a free one) with one account to start with.</summary>
	public static WebApplication Start(int port, string username, string password, int version, double answerSeconds = 20, double waitSeconds = 24 * 3600)
	{
		var server = new GameServer(version, answerSeconds, waitSeconds);
		server.accounts[username] = new Account { Password = password };
		var builder = WebApplication.CreateBuilder();
		builder.Logging.ClearProviders();
		var app = builder.Build();
		app.Urls.Add("http://127.0.0.1:" + port);
		app.MapPost("/api/v2/api.php", c => server.Reply(c, f => server.Api(f)));
		app.MapPost("/api/v2/trivia/Trivia.php", c => server.Reply(c, f => server.Trivia(c, f)));
		app.Start();
		return app;
	}

	GameServer(int version, double answerSeconds, double waitSeconds)
	{
		this.version = version;
		this.answerSeconds = answerSeconds;
		this.waitSeconds = waitSeconds;
	}

	async Task Reply(HttpContext c, Func<Func<string, string>, object> handler)
	{
		var form = await c.Request.ReadFormAsync();
		object reply;
		lock (accounts)
			reply = handler(key => form[key].ToString());
		await c.Response.WriteAsJsonAsync(reply);
	}

	static object Error(string text) => new { error = text };

	Account Player(Func<string, string> f) =>
		accounts.TryGetValue(f("username"), out var account) && account.Session != null && account.Session == f("session") ? account : null;

	object Api(Func<string, string> f)
	{
		accounts.TryGetValue(f("username"), out var known);
		switch (f("method"))
		{
			case "version":
				return new { version };
			case "register":
				if (new[] { "username", "password", "name", "surname", "telcode", "tel" }.Any(k => f(k) == ""))
					return Error("Lütfen bütün alanları doldurun");
				if (known != null)
					return Error("Bu kullanıcı adı alınmış");
				accounts[f("username")] = new Account { Password = f("password") };
				return new { status = "ok" };
			case "login":
				if (known == null || known.Password != f("password"))
					return Error("Kullanıcı adı veya şifre yanlış");
				known.Session = Guid.NewGuid().ToString("N");
				return new { session = known.Session };
			case "lostpassword":
				return known != null ? new { status = "ok" } : Error("Kullanıcı bulunamadı");
			case "citiesandtowns":
				return new { cities = Cities.Select(c => new { name = c.Key, towns = c.Value }) };
		}
		var player = Player(f);
		if (player == null)
			return Error("Oturumunuz geçersiz");
		switch (f("method"))
		{
			case "play":
				if (f("game") != "slot" && f("game") != "wheel")
					return Error("Böyle bir oyun yok");
				if (player.Token < 1)
					return Error("Jetonunuz kalmadı");
				var win = random.Next(0, 51);
				player.Token--;
				player.Balance += win;
				return new { game = f("game"), win, balance = player.Balance, token = player.Token };
			case "setaddress":
				if (f("city") == "" || f("town") == "" || f("address") == "")
					return Error("Lütfen bütün alanları doldurun");
				player.City = f("city");
				player.Town = f("town");
				player.Address = f("address");
				return new { status = "ok" };
			case "getaddress":
				return new { city = player.City, town = player.Town, address = player.Address };
			case "bonus2token":
				if (!int.TryParse(f("count"), out var count) || count < 1)
					return Error("Geçersiz jeton sayısı");
				if (count * TokenPrice > player.Balance)
					return Error("Bonusunuz yetmiyor");
				player.Balance -= count * TokenPrice;
				player.Token += count;
				return new { balance = player.Balance, token = player.Token };
		}
		return Error("Bilinmeyen istek");
	}

	object Trivia(HttpContext c, Func<string, string> f)
	{
		var player = Player(f);
		if (player == null)
			return Error("Oturumunuz geçersiz");
		var wait = Math.Max(0, (int)Math.Ceiling((player.NextRound - DateTime.Now).TotalSeconds));
		if (f("getbalance") == "true")
			return new { time = wait };
		if (f("start") == "true")
		{
			if (wait > 0)
				return Error("Yeni tur için beklemelisin");
			var id = Guid.NewGuid().ToString("N");
			rounds[id] = new Round { Username = f("username") };
			c.Response.Headers.SetCookie = "round=" + id;
			return Ask(rounds[id]);
		}
		if (!rounds.TryGetValue(c.Request.Cookies["round"] ?? "", out var round) || round.Username != f("username") || round.Over)
			return Error("Süren bir tur yok");
		if (f("next") == "true")
			return round.Pending ? Error("Soru henüz cevaplanmadı") : Ask(round);
		if (!round.Pending)
			return Error("Cevaplanacak soru yok");
		if (int.TryParse(f("bonus"), out var joker))
		{
			if (joker < 1 || joker > 3 || round.Jokers.Contains(joker))
				return Error("Bu joker kullanılamaz");
			round.Jokers.Add(joker);
			if (joker == 3)
				return Answer(round, player, true, false);
			var remove = Enumerable.Range(0, 4).Where(i => i != round.Right && !round.Removed.Contains(i))
				.OrderBy(i => random.Next()).Take(joker == 1 ? 2 : 1).ToList();
			round.Removed.AddRange(remove);
			return new { remove };
		}
		if (int.TryParse(f("answer"), out var answer) && answer >= 1 && answer <= 4)
			return Answer(round, player, answer - 1 == round.Right, (DateTime.Now - round.Sent).TotalSeconds > answerSeconds + Grace);
		return Error("Bilinmeyen istek");
	}

	/// <summary>The round's next question: a sum whose right choice stands at a random place.</summary>
	object Ask(Round round)
	{
		round.Number++;
		round.Pending = true;
		round.Sent = DateTime.Now;
		round.Removed.Clear();
		round.Right = random.Next(4);
		int x = random.Next(1, 100), y = random.Next(1, 100);
		var choices = Enumerable.Range(0, 4).Select(i => (x + y + i - round.Right).ToString()).ToArray();
		return new { question = x + " + " + y + " kaçtır?", a = choices[0], b = choices[1], c = choices[2], d = choices[3] };
	}

	/// <summary>Right adds the question's number in tokens; wrong, late or the last one ends the round.</summary>
	object Answer(Round round, Account player, bool correct, bool timeup)
	{
		round.Pending = false;
		correct &= !timeup;
		var gain = correct ? round.Number : 0;
		player.Token += gain;
		round.Over = !correct || round.Number == Questions;
		if (round.Over)
			player.NextRound = DateTime.Now.AddSeconds(waitSeconds);
		var time = round.Over ? (int)waitSeconds : 0;
		return new { correct, timeup, gain, balance = player.Balance, token = player.Token, time };
	}
}
