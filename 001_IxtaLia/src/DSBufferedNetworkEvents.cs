// Buffered Event
namespace IxtaLia 
{
	/// <summary>
	/// Member of the BufferedNetworkEvent class
	/// </summary>
	public enum BufferedNetworkEventTypes 
	{
		ClientJoin,
		MemberRegister,
		ServerConnection,
		PlayerDeath,
		PlayerRespawn,
		SendDamage,
		UpdateWeapons,
		StartRoundTimer,
		StopRoundTimer,
		ResetPlayers,
		ChangeRounds,
		SoundEffect,
		GameOver,
		GameRestart,
		NewServer
	}

	/// <summary>
	/// Determines the type of event and the variables that accompany it
	/// </summary>
	public class BufferedNetworkEvent 
	{
		public BufferedNetworkEventTypes		nEvent;
		public object[]							oVariables;

		public BufferedNetworkEvent() { }
	}
}
