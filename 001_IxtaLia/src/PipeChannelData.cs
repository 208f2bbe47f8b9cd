using System;
using System.Runtime.Remoting.Messaging;


namespace IxtaLia
{
    // To make a serializable class that contains the information needed to create a channel.
		[Serializable]
		internal class PipeChannelData
		{
			// PipeName
			private string m_pipeName;

			// Constructor
			internal PipeChannelData(PipeServerChannel chan)
			{
				// Only the name is kept, so serializing this carries a string, not the channel
				// itself.
				m_pipeName = chan.PipeName;
			}

			// Gets PipeName
			internal string PipeName { get { return m_pipeName; } }
		}
}
