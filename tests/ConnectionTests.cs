using System.Linq;
using Xunit;

public class ConnectionTests {
	static Connection Connection => Game.Data.Connection;

	[Fact]
	public void AccountRegistersLogsInAndAsksForItsPassword() {
		using var game = new Game();
		Assert.Equal("ok", Game.Reply(c => Connection.Register("yeni", "parola", "Ayşe", "Yılmaz", "90", "5551234567", c))["status"].Value);
		// Registering the same username again fails, whatever the other fields are.
		Assert.NotNull(Game.Reply(c => Connection.Register("yeni", "başka", "Ali", "Kaya", "90", "5557654321", c))["error"]);
		Assert.NotEmpty(Game.Reply(c => Connection.Login("yeni", "parola", c))["session"].Value);
		var wrong = Game.Reply(c => Connection.Login("yeni", "yanlış", c));
		Assert.Null(wrong["session"]);
		Assert.NotNull(wrong["error"]);
		Assert.Equal("ok", Game.Reply(c => Connection.LostPassword("yeni", c))["status"].Value);
		Assert.NotNull(Game.Reply(c => Connection.LostPassword("kimse", c))["error"]);
	}

	[Fact]
	public void GamesTakeATokenAndGiveTheWin() {
		using var game = new Game();
		Game.Login();
		var slot = Game.Reply(c => Connection.PlaySlot(Game.Username, Game.Data.Session, c));
		Assert.Equal("slot", slot["game"].Value);
		Assert.Equal(4, slot["token"].AsInt);
		// Accounts start with a balance of 100 and 5 tokens. Each play costs one token and adds
		// its win to the balance, so the slot leaves 4 tokens and a balance of 100 plus the win.
		Assert.Equal(100 + slot["win"].AsInt, slot["balance"].AsInt);
		var wheel = Game.Reply(c => Connection.PlayWheel(Game.Username, Game.Data.Session, c));
		Assert.Equal("wheel", wheel["game"].Value);
		Assert.Equal(3, wheel["token"].AsInt);
		Assert.Equal(slot["balance"].AsInt + wheel["win"].AsInt, wheel["balance"].AsInt);
		// A session other than the one that login returned is refused.
		Assert.NotNull(Game.Reply(c => Connection.PlaySlot(Game.Username, "eski", c))["error"]);
	}

	[Fact]
	public void AddressIsChosenFromTheCitiesAndKept() {
		using var game = new Game();
		Game.Login();
		var city = Game.Reply(c => Connection.CityAndTowns(c))["cities"][1];
		var town = city["towns"][2].Value;
		Assert.Equal("ok", Game.Reply(c => Connection.SetAddress(Game.Username, Game.Data.Session, city["name"].Value, town, "Çiçek Sok. 3/5", c))["status"].Value);
		var address = Game.Reply(c => Connection.GetAddress(Game.Username, Game.Data.Session, c));
		Assert.Equal(city["name"].Value, address["city"].Value);
		Assert.Equal(town, address["town"].Value);
		Assert.Equal("Çiçek Sok. 3/5", address["address"].Value);
	}

	[Fact]
	public void TokensAreBoughtWithBonus() {
		using var game = new Game();
		Game.Login();
		// Two tokens cost 2 × 10 = 20 of the starting 100, leaving a balance of 80 and 5 + 2 = 7
		// tokens; nine tokens would cost 90, more than the 80 that is left.
		var bought = Game.Reply(c => Connection.BuyToken(Game.Username, Game.Data.Session, 2, c));
		Assert.Equal(80, bought["balance"].AsInt);
		Assert.Equal(7, bought["token"].AsInt);
		Assert.NotNull(Game.Reply(c => Connection.BuyToken(Game.Username, Game.Data.Session, 9, c))["error"]);
	}
}
