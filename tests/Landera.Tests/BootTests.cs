using Xunit;

[Collection("game")]
public class BootTests
{
	readonly Game _game;

	public BootTests(Game game) { _game = game; }

	[Fact]
	public void Boot_reaches_the_lobby_with_the_players_data_from_the_server()
	{
		Assert.Equal(new[] { "Logo", "loader", "title", "loader", "UI_Home" }, Scenes.Loaded.GetRange(0, 5).ToArray());
		Assert.NotNull(LobbyUIManager.Shared);
		Assert.True(LSHSPController.Shared.IsLogin);
		// The service config names the game server's host; the game's requests go to it over https.
		Assert.Equal("https://game.example/game/action/", Config.ServerUrl);
		Assert.Equal("Guest", PlayerInfo.Shared.NickName);
		Assert.Equal(1000, PlayerInfo.Shared.Golds);
		Assert.DoesNotContain("Exception:", _game.BootLog);
	}
}
