/*
 * Runs one exchange of user lists with another peer's IdentificationBuoy on a background thread,
 * started by the constructor. It records the outcome for callers to poll through UpdateDone,
 * ConnectedSuccessfully and FailureMessage. The remote buoy is reached through .NET Remoting over
 * TCP at the peer's IP and port. Our users are sent first, then the peer's users are merged into
 * our buoy.
 */
using System;
using System.Threading;

namespace IxtaLia
{
	public class IDBuoyUpdateThread
	{
		private User m_oConnectTo;
		private IdentificationBuoy m_oBuoy;
		private Thread m_oUpdateNetworkTieIn;
		private bool m_bUpdateDone;
		private bool m_bConnectedSuccessfully;
		public string m_sFailureMessage = "";

		public IDBuoyUpdateThread(IdentificationBuoy oBuoy, User oConnectTo)
		{
			m_oConnectTo = oConnectTo;
			m_oBuoy = oBuoy;

			m_oUpdateNetworkTieIn = new Thread(new ThreadStart(UpdateNetworkTieIn));
			m_oUpdateNetworkTieIn.IsBackground = true;
			m_oUpdateNetworkTieIn.Start();
		}

		private void UpdateNetworkTieIn()
		{
			IdentificationBuoy oBuoyToConnectTo = null;

			try
			{
				// Stamped before connecting, so the attempt time is recorded even when the attempt
				// fails.
				m_oConnectTo.TimeILastTriedToConnectedToThem = DateTime.Now;

				// GetObject only builds a proxy; the connection is made by the first remote call
				// below.
				oBuoyToConnectTo = (IdentificationBuoy)Activator.GetObject(typeof(IdentificationBuoy), "tcp://" + m_oConnectTo.IP + ":" + m_oConnectTo.Port + "/IdentificationBuoy");

				oBuoyToConnectTo.UpdateUserList(m_oBuoy.Users, m_oBuoy.MyUser);

				m_oBuoy.UpdateUserList(oBuoyToConnectTo.Users, m_oConnectTo);

				oBuoyToConnectTo = null;
				m_bConnectedSuccessfully = true;
				m_oConnectTo.Status = enumStatus.Online;
			}
			catch(Exception e)
			{
				m_sFailureMessage = e.Message;

				// Only these connection-level messages mark the peer Offline. Any other error
				// leaves its status as it was and ends the update, with the message kept in
				// m_sFailureMessage.
				if(e.Message == "A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond" ||
					 e.Message == "No connection could be made because the target machine actively refused it" ||
					 e.Message == "Connection refused" || // (Mono)
					 e.Message == "Thread was being aborted." ||
					 e.Message == "Underlying socket was closed." ||
					 e.Message == "An existing connection was forcibly closed by the remote host")
				{
					m_oConnectTo.Status = enumStatus.Offline;
					m_oConnectTo.TimeOfLatestInfo = DateTime.Now;
				}
				else
				{
					m_bUpdateDone = true;
					return;
				}
			}
			
			m_bUpdateDone = true;
		}

		public void Dispose()
		{
			// Stops the exchange even in the middle of a remote call; UpdateDone may then never
			// become true.
			m_oUpdateNetworkTieIn.Abort();

			m_oUpdateNetworkTieIn = null;
		}

		public bool UpdateDone
		{
			get { return m_bUpdateDone; }
		}

		public bool ConnectedSuccessfully
		{
			get { return m_bConnectedSuccessfully; }
		}

		public User ConnectTo
		{
			get { return m_oConnectTo; }
		}

		public string FailureMessage
		{
			get { return m_sFailureMessage; }
			set { m_sFailureMessage = value; }
		}
	}
}
