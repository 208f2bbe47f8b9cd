/*
 * Queues network callbacks instead of handling them where they arrive, and later replays them
 * through the base class handlers on whichever thread calls ProccessBufferedEvents. Each
 * overridden callback packs its arguments into a BufferedNetworkEvent with a three-slot array and
 * appends it to m_oEvents under a lock. ProccessBufferedEvents takes the whole queue out under
 * that lock, then dispatches each event in arrival order. Handlers therefore run outside the lock,
 * and callbacks that arrive meanwhile wait for the next pass.
 */
using System;
using System.Collections;
using Microsoft.DirectX.DirectPlay;

namespace IxtaLia
{
	public class DSNetworkBuffered : DSNetworkWrapper
	{
		/// <summary>
		/// Pending events in arrival order; every access to this list is made under a lock on it.
		/// </summary>
		private ArrayList m_oEvents = new ArrayList();
		
		public DSNetworkBuffered()
		{
		}

		/// <summary>
		/// Sets the debug settings inherited from the base class.
		/// </summary>
		public DSNetworkBuffered(string sDebugPath, bool bDebugMode)
		{
			DebugPath = sDebugPath;
			DebugMode = bDebugMode;
		}

		public virtual void ProccessBufferedEvents()
		{
			BufferedNetworkEvent oBNE = null;
			ArrayList oEvents = null;

			lock(m_oEvents)
			{
  			// Shallow copy, then clear: the lock is held only for the swap, so incoming callbacks
  			// are not blocked while the handlers run.
  			oEvents = (ArrayList)m_oEvents.Clone();
				m_oEvents.Clear();
			}

			// Taking from the front keeps first-in, first-out order; an event of a type not listed
			// below is dropped with no effect.
			while(oEvents.Count > 0)
			{
				oBNE = (BufferedNetworkEvent)oEvents[0];
				oEvents.RemoveAt(0);

				if(oBNE.nEvent == BufferedNetworkEventTypes.enumPlayerJoined)
				{
					// Replayed with a null sender, because the original sender is not stored.
					base.PlayerJoined(null, (PlayerCreatedEventArgs)oBNE.oVariables[0]);
				}
				else if(oBNE.nEvent == BufferedNetworkEventTypes.enumPlayerQuit)
				{
					base.PlayerQuit(null, (PlayerDestroyedEventArgs)oBNE.oVariables[0]);
				}
				else if(oBNE.nEvent == BufferedNetworkEventTypes.enumHostMigrated)
				{
					base.HostMigrated(null, (HostMigratedEventArgs)oBNE.oVariables[0]);
				}
				else if(oBNE.nEvent == BufferedNetworkEventTypes.enumDataReceived)
				{
					// Slot 0 holds the sender's SocketID rather than the player object, so the
					// base overload that takes that id is used here.
					base.DataReceived((long)oBNE.oVariables[0], (DSNetworkPacket)oBNE.oVariables[1]);
				}
				else if(oBNE.nEvent == BufferedNetworkEventTypes.enumSessionTerminated)
				{
					base.SessionTerminated(null, (SessionTerminatedEventArgs)oBNE.oVariables[0]);
				}
				else if(oBNE.nEvent == BufferedNetworkEventTypes.enumConnection)
				{
					// Slots hold, in order, the code, the description and the success flag, as
					// filled in by Connection below.
					base.Connection((ResultCode)oBNE.oVariables[0], (string)oBNE.oVariables[1], (bool)oBNE.oVariables[2]);
				}
				else if(oBNE.nEvent == BufferedNetworkEventTypes.enumGameListUpdate) 
				{
					base.GameListUpdate((FindHostsResponseInformation)oBNE.oVariables[0]);
				}
				else if(oBNE.nEvent == BufferedNetworkEventTypes.enumCanceledGameSearch) 
				{
					base.CanceledGameSearch();
				}
			}
		}

		public override void PlayerJoined(object sender, PlayerCreatedEventArgs e)
		{
			BufferedNetworkEvent oBNE = null;

			oBNE = GetNewEvent(BufferedNetworkEventTypes.enumPlayerJoined);
			oBNE.oVariables[0] = e;
			AddEvent(oBNE);
		}

		public override void PlayerQuit(object sender, PlayerDestroyedEventArgs e)
		{
			BufferedNetworkEvent oBNE = null;

			oBNE = GetNewEvent(BufferedNetworkEventTypes.enumPlayerQuit);
			oBNE.oVariables[0] = e;
			AddEvent(oBNE);
		}


		public override void HostMigrated(object sender, HostMigratedEventArgs e)
		{
			BufferedNetworkEvent oBNE = null;

			oBNE = GetNewEvent(BufferedNetworkEventTypes.enumHostMigrated);
			oBNE.oVariables[0] = e;
			AddEvent(oBNE);
		}

		public override void DataReceived(DSNetworkPlayer oSendingPlayer, DSNetworkPacket oPacket)
		{
			BufferedNetworkEvent oBNE = null;

			try
			{
				oBNE = GetNewEvent(BufferedNetworkEventTypes.enumDataReceived);
				// Only the id is kept. Any exception here, such as from a null player, is reported
				// through DSMisc.ShowErrors and the packet is not queued.
				oBNE.oVariables[0] = oSendingPlayer.SocketID;
				oBNE.oVariables[1] = oPacket;
				AddEvent(oBNE);
			}
			catch(Exception e)
			{
				DSMisc.ShowErrors(e);
			}
		}

		public override void SessionTerminated(object sender, SessionTerminatedEventArgs e)
		{
			BufferedNetworkEvent oBNE = null;

			oBNE = GetNewEvent(BufferedNetworkEventTypes.enumSessionTerminated);
			oBNE.oVariables[0] = e;
			AddEvent(oBNE);
		}

		public override void Connection(ResultCode oCode, string sDescription, bool bConnectionSuccessful)
		{
			BufferedNetworkEvent oBNE = null;

			oBNE = GetNewEvent(BufferedNetworkEventTypes.enumConnection);
			oBNE.oVariables[0] = oCode;
			oBNE.oVariables[1] = sDescription;
			oBNE.oVariables[2] = bConnectionSuccessful;
			AddEvent(oBNE);
		}

		public override void GameListUpdate(FindHostsResponseInformation oGameInfo)
		{
			BufferedNetworkEvent oBNE = null;
			
			oBNE = GetNewEvent(BufferedNetworkEventTypes.enumGameListUpdate);
			oBNE.oVariables[0] = oGameInfo;
			AddEvent(oBNE);
		}

		public override void CanceledGameSearch()
		{
			BufferedNetworkEvent oBNE = null;

			// Takes no arguments, so all three slots stay null.
			oBNE = GetNewEvent(BufferedNetworkEventTypes.enumCanceledGameSearch);
			AddEvent(oBNE);
		}

		private BufferedNetworkEvent GetNewEvent(BufferedNetworkEventTypes eType)
		{
			BufferedNetworkEvent oBNE = null;

			oBNE = new BufferedNetworkEvent();
			oBNE.nEvent = eType;
			// Three slots is the most any event uses, as Connection does.
			oBNE.oVariables = new Object[3];

			return oBNE;
		}

		private void AddEvent(BufferedNetworkEvent oNewEvent)
		{
			lock(m_oEvents)
			{
				m_oEvents.Add(oNewEvent);
			}
		}

		public override bool IAmTheHost
		{
			get 
			{
				// Passes straight through to the base; this value is not buffered.
				bool retVal = base.IAmTheHost;
				return retVal;
			}
		}

	}
}
