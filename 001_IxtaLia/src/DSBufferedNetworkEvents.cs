// Buffered Event
namespace IxtaLia 
{
	/// <summary>
	/// Determines the type of event and the variables that accompany it
	/// </summary>
	public class BufferedNetworkEvent 
	{
		/// <summary>
		/// The number and meaning of the entries in oVariables depend on the value of nEvent.
		/// </summary>
		public BufferedNetworkEventTypes		nEvent;
		public object[]							oVariables;

		public BufferedNetworkEvent() { }
	}
}
