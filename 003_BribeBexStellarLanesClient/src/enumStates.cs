/*
 * Lists the client's application states, each with an explicit integer value from 0 to 8.
 */
namespace BribeBex.StellarLanes.Client
{
	public enum enumStates
	{
		LoadingApp = 0,
		SplashScreen = 1,
		LoadingGobs = 2,
		FadingLoadingScreen = 3,
		FadingInMainMenu = 4,
		MainMenu = 5,
		LobbyWaitingForSessionToStart = 6,
		InGame = 7,
		ResumeMenu = 8
	}
}
