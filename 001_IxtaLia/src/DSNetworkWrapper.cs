/*
 * Runs one multiplayer session over either of two transports chosen in Initialize: a DirectPlay
 * Peer for TCP, or a hand-built UDP star in which the host relays every packet. For UDP, HostGame
 * binds a server socket and JoinGame connects a client socket and sends a guaranteed join request;
 * both then start a receive thread, an ACK and liveness thread, and a ping thread. Each incoming
 * datagram goes from ThreadBlockedUDPDataReceive into UDPInternalDataReceived. That method handles
 * system messages, drops repeats and obsolete packets, raises DataReceived, relays on the host and
 * ACKs guaranteed packets. Outgoing packets pass through the private SendMsg, which numbers them
 * and records guaranteed ones for the ACK thread to resend. The player list and the un-ACKed and
 * ACKed lists are shared between these threads and locked on the collections themselves, and
 * Initialize must run before HostGame, JoinGame or QuitGame.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using System.Timers;
using Microsoft.DirectX.DirectPlay;
namespace IxtaLia
{
	public class DSNetworkWrapper
	{
		/// <summary>
		/// How long, in seconds, an ACK record is kept: the ACK thread prunes an entry once its
		/// TimeLastSent is older than this, after which a late resend of that MessageID would be
		/// processed again as new.
		/// </summary>
		private const double m_cSECONDS_SINCE_ACK_WITHNO_FURTHER_REQUESTS = 40d;
		/// <summary>
		/// Size of the single receive buffer; SendMsg refuses any packet over 60000 bytes, so every
		/// outgoing packet fits.
		/// </summary>
		private static int m_cMAX_UDPMESSAGESIZE = 65500;

		/// <summary>
		/// Our own entry in m_oPlayerList. It stays null until AddPlayer or PlayerJoined adds a
		/// player flagged IsMe, and RemovePlayer sets it back to null; many checks below read null
		/// here as "no socket ID assigned yet".
		/// </summary>
		private DSNetworkPlayer m_oUs;
		private DSNetworkPlayer m_oPlayerWhoIsHost;
		private Thread m_oPingThread;
		private bool m_bConnected;
		/// <summary>
		/// Set by HostGame and JoinGame; SendMsg uses it to choose between sending to each remote
		/// endpoint and sending to the host's endpoint, and the receive thread uses it to skip the
		/// history duplicate check.
		/// </summary>
		private bool m_bIAmTheHost;
		private bool m_bInitialized;
		private DSBufferDebug m_oDebug;
		private Address m_oOurAddress;
		/// <summary>
		/// Address of the host being searched for; SearchForGames disposes the previous one before
		/// building a new one.
		/// </summary>
		private Address m_oSearchingHostAddress;
		private ApplicationDescription m_oAppDesc;
		/// <summary>
		/// DirectPlay async operation handle for the game search; zero means no search pending, and
		/// GameSearchCompletedTCPIP sets it back to zero.
		/// </summary>
		private int m_nFindHostHandle;
		/// <summary>
		/// DirectPlay handle of the pending connect; QuitGame and CancelGameJoin read zero as
		/// nothing to cancel.
		/// </summary>
		private int m_nConnectHandle;
		private bool m_bSearchingForGames;
		/// <summary>
		/// Polls every 100 ms after a TCP join and stops itself once m_bConnected becomes true.
		/// </summary>
		private System.Timers.Timer m_oTCPIPConnectingTimer;
		private Peer m_oPeerObject;
		/// <summary>
		/// Set only on the UDP host; the receive thread reads from it in preference to
		/// m_oUDPClient.
		/// </summary>
		private Socket m_oUDPServer;
		/// <summary>
		/// Set only on a UDP client, connected to the host's endpoint.
		/// </summary>
		private Socket m_oUDPClient;
		/// <summary>
		/// On the host this is the local bind endpoint; on a client it is the host's address, and
		/// every client send goes to it.
		/// </summary>
		private IPEndPoint m_oIEndPoint;
		private Thread m_oBlockedUDPDataReceiving;
		private Thread m_oUDP_ACKCheck;
		private CallbackPlayerJoined m_odDelegate_PlayerJoined;
		private CallbackPlayerQuit m_odDelegate_PlayerQuit;
		private CallbackHostMigrated m_odDelegate_HostMigrated;
		private CallbackDataReceived m_odDelegate_DataReceived;
		private CallbackSessionTerminated m_odDelegate_SessionTerminated;
		private CallbackConnection m_odDelegate_Connection;
		private CallbackGameListUpdate m_odDelegate_GameListUpdate;
		private CallbackCanceledGameSearch m_odDelegate_CanceledGameSearch;
		private CallbackError m_odDelegate_Error;
		/// <summary>
		/// Message types registered through StopObsoletePackets; for these, a non-system packet
		/// older than one already recorded from the same sender is dropped.
		/// </summary>
		private List<long> m_oPacketsToIgnoreIfObsolete = new List<long>();
		/// <summary>
		/// Our player name, held from JoinGame until the join reply arrives with our socket ID and
		/// our own player entry can be created.
		/// </summary>
		private string m_sTempMyPlayerName = "";
		private int m_nDefaultPort = 2502;
		/// <summary>
		/// Seconds of silence after which the ACK thread treats a player as gone: measured from the
		/// last message once a ping reply has been seen, otherwise from the join time.
		/// </summary>
		private int m_nLivelenessTimoutTimeInSeconds = 60;
		/// <summary>
		/// Host-side map from a joining client's join GUID string to the socket ID allocated for
		/// it, so a resent join request is matched to the same ID.
		/// </summary>
		private DSSortedList m_oJoiningGUIDToSocketID = new DSSortedList();
		/// <summary>
		/// Sleep between pings in PingLoop; 0 is treated as 15 seconds.
		/// </summary>
		private double m_nSecondsBetweenPings = 3d;
		private ProtocolType m_oProtocolType = ProtocolType.Unknown;
		private Guid m_oAppGUID = Guid.Empty;
		private DSSortedList m_oPlayerList = new DSSortedList();
		/// <summary>
		/// Random GUID sent in our join request; the join reply echoes it, which lets us ACK that
		/// reply before m_oUs exists.
		/// </summary>
		private string m_sMyGUIDForJoining = "";
		/// <summary>
		/// Reused for every datagram by the receive thread, so each packet must be parsed before
		/// the next ReceiveFrom.
		/// </summary>
		private byte[] m_oaUDPMessageReceiveBuffer = new byte[m_cMAX_UDPMESSAGESIZE];
		/// <summary>
		/// Next socket ID the UDP host hands out. It starts at 1 and the host takes 1 for itself in
		/// HostGame, so the first joiner gets 2; 0 is kept free because SocketIDToSendTo uses 0 for
		/// "everyone".
		/// </summary>
		private long m_nUDPNextUnusedSocketID = 1L;
		/// <summary>
		/// Source of MessageIDs. It starts at 1 because SendMsg reads 0 as "not numbered yet" and
		/// the receive side reads 0 as "no sequence".
		/// </summary>
		private long m_nUDPNextUniqueGuarenteedMessageID = 1L;
		/// <summary>
		/// Keyed by MessageID; each value is a DSNetworkGuarenteedPacket that the ACK thread
		/// resends until its ACKs arrive or the players it waits on are removed.
		/// </summary>
		private DSSortedList m_oUDPUnACKedGuarenteedPackets = new DSSortedList();
		/// <summary>
		/// Keyed by the sender's socket ID; each value is a DSSortedList from MessageID to
		/// DSNetworkGuarenteedPacketACKsSent, so a resent guaranteed packet is recognised and ACKed
		/// again without being handled twice.
		/// </summary>
		private DSSortedList m_oUDPACKedGuarenteedPackets = new DSSortedList();
		/// <summary>
		/// Per-sender history the receive thread checks on clients to drop duplicate datagrams; old
		/// entries are purged after each datagram.
		/// </summary>
		private DSNetworkPacketHistorys m_oUDPMessageHistory = new DSNetworkPacketHistorys();

		/// <summary>
		/// Callback signatures the game registers through the RegisterDelegate_ methods;
		/// registration uses +=, so several handlers can be attached to each.
		/// </summary>
		public delegate void CallbackCanceledGameSearch();
		public delegate void CallbackConnection(ResultCode oCode, string sDescription, bool bConnectionSuccessful);
		public delegate void CallbackDataReceived(DSNetworkPlayer oSendingPlayer, DSNetworkPacket oPacket);
		public delegate void CallbackError(Exception oError);
		public delegate void CallbackGameListUpdate(FindHostsResponseInformation dpGameInfo);
		public delegate void CallbackHostMigrated(DSNetworkPlayer oNewHost);
		public delegate void CallbackPlayerJoined(DSNetworkPlayer oPlayerJoined, bool bUs);
		public delegate void CallbackPlayerQuit(DSNetworkPlayer oPlayerQuit);
		public delegate void CallbackSessionTerminated(ResultCode nReason);
		private delegate void PeerCloseCallback();

		/// <summary>
		/// Creates the debug log in the development app path, named with the current hour, minute
		/// and second; DebugMode is left at DSBufferDebug's default.
		/// </summary>
		public DSNetworkWrapper()
		{
			m_oDebug = new DSBufferDebug();
			m_oDebug.DebugPath = DSMisc.GetDevelopmentAppPath() + "DSNetworkWrapper_DebugFile_" +
				DateTime.Now.ToString("yyyy-MM-dd hh") + "h" +
				DateTime.Now.ToString("mm") + "m" +
				DateTime.Now.ToString("ss") + "s.OUT";
		}
		/// <summary>
		/// Uses a caller-given debug log path and sets the debug mode directly.
		/// </summary>
		public DSNetworkWrapper(string sDebugPath, bool bDebugMode)
		{
			m_oDebug = new DSBufferDebug();
			m_oDebug.DebugPath = sDebugPath;
			m_oDebug.DebugMode = bDebugMode;
		}
		/// <summary>
		/// Records the protocol and application GUID and sets the initialized flag that HostGame,
		/// JoinGame and QuitGame check. Only TCP creates the DirectPlay Peer and hooks its player,
		/// migration, receive and termination events; UDP creates nothing until HostGame or
		/// JoinGame.
		/// </summary>
		public void Initialize(Guid oAppGuid, ProtocolType oProtocolType)
		{
			m_bInitialized = true;
			m_oProtocolType = oProtocolType;
			m_oAppGUID = oAppGuid;

			if (oProtocolType == ProtocolType.Tcp)
			{
				m_oPeerObject = new Peer();
				m_oPeerObject.PlayerCreated += new PlayerCreatedEventHandler(PlayerJoined);
				m_oPeerObject.PlayerDestroyed += new PlayerDestroyedEventHandler(PlayerQuit);
				m_oPeerObject.HostMigrated += new HostMigratedEventHandler(HostMigrated);
				m_oPeerObject.Receive += new ReceiveEventHandler(TCPIPDataReceived);
				m_oPeerObject.SessionTerminated += new SessionTerminatedEventHandler(SessionTerminated);
			}
		}
		/// <summary>
		/// Releases the DirectPlay peer and forgets all players; UDP threads and sockets are closed
		/// by QuitGame, not here.
		/// </summary>
		public void Dispose()
		{
			if (m_oPeerObject != null)
			{
				m_oPeerObject.Dispose();
			}
			m_oPeerObject = null;
			m_oPlayerList.Clear();
		}
		/// <summary>
		/// Hosts a DirectPlay session on the given service provider and port. Our player entry
		/// arrives through the PlayerCreated event, not from here, and m_bConnected is set as soon
		/// as Host returns.
		/// </summary>
		public virtual void HostGame(ServiceProviderInformation oServiceProvider, string sSessionName, string sMyPlayerName, int nPort)
		{
			if (!m_bInitialized)
			{
				throw new Exception("Network must first be initialized.");
			}
			if (m_oProtocolType == ProtocolType.Udp)
			{
				throw new Exception("ServiceProviderInformation is not a valid paramater for UDP.");
			}
			if (m_oProtocolType == ProtocolType.Tcp)
			{
				PlayerInformation oPlayerInfo = new PlayerInformation();

				m_bIAmTheHost = true;

				// The ping thread starts before the session exists; PingAllPlayers does nothing
				// until m_oUs is set, so early ticks are harmless.
				m_oPingThread = new Thread(new ThreadStart(PingLoop));
				m_oPingThread.IsBackground = true;
				m_oPingThread.Start();

				m_oOurAddress = new Address();
				m_oOurAddress.ServiceProvider = oServiceProvider.Guid;

				m_oAppDesc = new ApplicationDescription();
				m_oAppDesc.GuidApplication = m_oAppGUID;
				m_oAppDesc.SessionName = sSessionName;
				m_oAppDesc.Flags = 0;
				// MigrateHost lets DirectPlay choose a new host when the host leaves, which
				// arrives here as the HostMigrated event.
				m_oAppDesc.Flags |= SessionFlags.MigrateHost;
				m_oAppDesc.Flags |= SessionFlags.FastSigned;
				m_oAppDesc.Flags |= SessionFlags.NoDpnServer;

				m_oOurAddress.AddComponent(Address.KeyPort, nPort);

				oPlayerInfo.Name = sMyPlayerName;
				m_oPeerObject.SetPeerInformation(oPlayerInfo, SyncFlags.PeerInformation);
				m_oPeerObject.Host(m_oAppDesc, m_oOurAddress, HostFlags.OkToQueryForAddressing);
				m_bConnected = true;
			}
		}
		/// <summary>
		/// Starts an asynchronous DirectPlay host enumeration at sIP and nPort. Each response
		/// arrives through FindHostResponseMessageTCPIP and GameListUpdate, and the end of the
		/// search arrives through GameSearchCompletedTCPIP.
		/// </summary>
		public void SearchForGames(ServiceProviderInformation oServiceProvider, string sIP, int nPort)
		{
			FindHostsFlags oFlags = 0;

			if (!m_bInitialized)
			{
				throw new Exception("Network must first be initialized.");
			}
			if (m_oProtocolType == ProtocolType.Udp)
			{
				throw new Exception("ServiceProviderInformation is not a valid paramater for UDP.");
			}
			if (m_oProtocolType == ProtocolType.Tcp)
			{
				// Handlers are removed before being added, so repeated searches keep one
				// subscription each; removing a handler that is not attached does nothing.
				m_oPeerObject.FindHostResponse -= new FindHostResponseEventHandler(FindHostResponseMessageTCPIP);
				m_oPeerObject.ConnectComplete -= new ConnectCompleteEventHandler(ConnectResult);
				m_oPeerObject.AsyncOperationComplete -= new AsyncOperationCompleteEventHandler(GameSearchCompletedTCPIP);
				m_oPeerObject.FindHostResponse += new FindHostResponseEventHandler(FindHostResponseMessageTCPIP);
				m_oPeerObject.ConnectComplete += new ConnectCompleteEventHandler(ConnectResult);
				m_oPeerObject.AsyncOperationComplete += new AsyncOperationCompleteEventHandler(GameSearchCompletedTCPIP);

				m_oOurAddress = new Address();
				m_oOurAddress.ServiceProvider = oServiceProvider.Guid;

				if (m_oSearchingHostAddress != null)
				{
					m_oSearchingHostAddress.Dispose();
				}
				m_oSearchingHostAddress = new Address();
				m_oSearchingHostAddress.ServiceProvider = oServiceProvider.Guid;
				m_oSearchingHostAddress.AddComponent(Address.KeyHostname, sIP);
				m_oSearchingHostAddress.AddComponent(Address.KeyPort, nPort);

				m_oAppDesc = new ApplicationDescription();
				m_oAppDesc.GuidApplication = m_oAppGUID;

				// The operation handle is stored so CancelGameSearch can cancel it and
				// GameSearchCompletedTCPIP can recognise its completion.
				m_oPeerObject.FindHosts(m_oAppDesc, m_oSearchingHostAddress, m_oOurAddress, null, -1, 0, -1, oFlags, out m_nFindHostHandle);
				m_bSearchingForGames = true;
			}
		}
		/// <summary>
		/// Starts an asynchronous DirectPlay connect to a host found by SearchForGames. The result
		/// arrives later in ConnectResult, which sets m_bConnected and raises the Connection
		/// callback.
		/// </summary>
		public virtual void JoinGame(FindHostsResponseInformation oGame, string sMyPlayerName)
		{
			if (!m_bInitialized)
			{
				throw new Exception("Network must first be initialized.");
			}
			if (m_oProtocolType == ProtocolType.Udp)
			{
				throw new Exception("FindHostsResponseInformation is not a valid paramater for UDP.");
			}
			if (m_oProtocolType == ProtocolType.Tcp)
			{
				PlayerInformation oPlayerInfo = new PlayerInformation();

				m_bIAmTheHost = false;

				oPlayerInfo.Name = sMyPlayerName;
				m_oPeerObject.SetPeerInformation(oPlayerInfo, SyncFlags.PeerInformation);
				m_oPeerObject.Connect(oGame.ApplicationDesc, oGame.sender, oGame.device, null, out m_nConnectHandle, ConnectFlags.OkToQueryForAddressing);

				m_oPingThread = new Thread(new ThreadStart(PingLoop));
				m_oPingThread.IsBackground = true;
				m_oPingThread.Start();

				// The polling timer only watches for m_bConnected and has no timeout of its own.
				m_oTCPIPConnectingTimer = new System.Timers.Timer(100d);
				m_oTCPIPConnectingTimer.Elapsed += new ElapsedEventHandler(TCPIPConnectingTimer);
				m_oTCPIPConnectingTimer.Start();
			}
		}
		/// <summary>
		/// Runs on a timer thread every 100 ms and does nothing until the connection is made, then
		/// stops and drops the timer.
		/// </summary>
		private void TCPIPConnectingTimer(object sender, ElapsedEventArgs e)
		{
			if (m_oTCPIPConnectingTimer != null && m_bConnected)
			{
				m_oTCPIPConnectingTimer.Stop();
				m_oTCPIPConnectingTimer = null;
			}
		}
		/// <summary>
		/// Builds a DSNetworkPacket from the DirectPlay receive event and feeds it to the same
		/// handler as UDP with no endpoint, so TCP packets go through the same ID, duplicate and
		/// dispatch logic; the DirectPlay receive buffer is disposed only after that handler
		/// returns.
		/// </summary>
		private void TCPIPDataReceived(object sender, ReceiveEventArgs e)
		{
			DSNetworkPacket oPacket = null;

			oPacket = new DSNetworkPacket(e);
			UDPInternalDataReceived(e.Message.SenderID, oPacket, null);
			e.Message.ReceiveData.Dispose();
		}
		public ServiceProviderInformation[] GetServiceProviders()
		{
			if (m_oProtocolType != ProtocolType.Tcp)
			{
				throw new Exception("GetServiceProviders is only valid for TCPIP.");
			}
			return m_oPeerObject.GetServiceProviders(false);
		}
		/// <summary>
		/// Matches on the GUID's string form, so sGUID must be in the same lower-case hyphenated
		/// form Guid.ToString produces. When nothing matches it returns a newly constructed
		/// ServiceProviderInformation rather than null.
		/// </summary>
		public ServiceProviderInformation FindServiceProvider(string sGUID)
		{
			ServiceProviderInformation oFound = new ServiceProviderInformation();

			if (m_oProtocolType != ProtocolType.Tcp)
			{
				throw new Exception("FindServiceProvider is only valid for TCPIP.");
			}
			foreach (ServiceProviderInformation oProvider in GetServiceProviders())
			{
				if (oProvider.Guid.ToString().CompareTo(sGUID) == 0)
				{
					oFound = oProvider;
					break;
				}
			}

			return oFound;
		}
		/// <summary>
		/// Serial, modem and Bluetooth providers return false; every other provider GUID, TCP/IP
		/// included, returns true.
		/// </summary>
		public bool ProviderRequiresPort(Guid provider)
		{
			if (m_oProtocolType != ProtocolType.Tcp)
			{
				throw new Exception("ProviderRequiresPort is only valid for TCPIP.");
			}
			return provider != Address.ServiceProviderSerial &&
				provider != Address.ServiceProviderModem &&
				provider != Address.ServiceProviderBlueTooth;
		}
		/// <summary>
		/// Copies one DirectPlay host response into a FindHostsResponseInformation and stamps it
		/// with Environment.TickCount, so the game can age entries in its list.
		/// </summary>
		private void FindHostResponseMessageTCPIP(object sender, FindHostResponseEventArgs dpMessage)
		{
			FindHostsResponseInformation oGameInfo = new FindHostsResponseInformation();

			oGameInfo.ApplicationDesc = dpMessage.Message.ApplicationDescription;
			oGameInfo.device = dpMessage.Message.AddressDevice;
			oGameInfo.sender = dpMessage.Message.AddressSender;
			oGameInfo.RoundTripLatencyMs = dpMessage.Message.RoundTripLatencyMs;
			oGameInfo.LastFoundTime = Environment.TickCount;

			GameListUpdate(oGameInfo);
		}
		/// <summary>
		/// AsyncOperationComplete fires for every DirectPlay async operation; only the search
		/// handle ends the search. It fires both when the search runs out and after
		/// CancelGameSearch.
		/// </summary>
		private void GameSearchCompletedTCPIP(object sender, AsyncOperationCompleteEventArgs e)
		{
			if (e.Message.AsyncOperationHandle == m_nFindHostHandle)
			{
				m_bSearchingForGames = false;
				m_nFindHostHandle = 0;
				CanceledGameSearch();
			}
		}
		/// <summary>
		/// Sets IAmHost on the one player whose socket ID matches and clears it on all others, then
		/// remembers that player as host.
		/// </summary>
		private void UpdateTCPIPHostAfterMigration(long nSocketID)
		{
			try
			{
				foreach (DSNetworkPlayer oPlayer in m_oPlayerList.GetValueList())
				{
					oPlayer.IAmHost = (oPlayer.SocketID == nSocketID);
					if (oPlayer.IAmHost)
					{
						m_oPlayerWhoIsHost = oPlayer;
					}
				}
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Network.UpdateTCPIPHostAfterMigration Failed.", oEx);
			}
		}
		/// <summary>
		/// Turns a DirectPlay ResultCode into its name for the Connection callback's description;
		/// codes not listed give an empty string.
		/// </summary>
		private static string MSDXPlayResultCodeToString(ResultCode oCode)
		{
			string sResult = "";

			switch (oCode)
			{
				case ResultCode.ConnectionLost: sResult = "ConnectionLost"; break;
				case ResultCode.UserCancel: sResult = "UserCancel"; break;
				case ResultCode.TimedOut: sResult = "TimedOut"; break;
				case ResultCode.SessionFull: sResult = "SessionFull"; break;
				case ResultCode.PlayerNotReachable: sResult = "PlayerNotReachable"; break;
				case ResultCode.PlayerNotInGroup: sResult = "PlayerNotInGroup"; break;
				case ResultCode.PlayerLost: sResult = "PlayerLost"; break;
				case ResultCode.PlayerAlreadyInGroup: sResult = "PlayerAlreadyInGroup"; break;
				case ResultCode.NotReady: sResult = "NotReady"; break;
				case ResultCode.NotHost: sResult = "NotHost"; break;
				case ResultCode.NotAllowed: sResult = "NotAllowed"; break;
				case ResultCode.NoResponse: sResult = "NoResponse"; break;
				case ResultCode.NoHostPlayer: sResult = "NoHostPlayer"; break;
				case ResultCode.NoConnection: sResult = "NoConnection"; break;
				case ResultCode.HostTerminatedSession: sResult = "HostTerminatedSession"; break;
				case ResultCode.HostRejectedConnection: sResult = "HostRejectedConnection"; break;
				case ResultCode.DoesNotExist: sResult = "DoesNotExist"; break;
				case ResultCode.CannotCreatePlayer: sResult = "CannotCreatePlayer"; break;
				case ResultCode.CannotCreateGroup: sResult = "CannotCreateGroup"; break;
				case ResultCode.CannotCancel: sResult = "CannotCancel"; break;
				case ResultCode.Aborted: sResult = "Aborted"; break;
				case ResultCode.Success: sResult = "Success"; break;
			}

			return sResult;
		}
		/// <summary>
		/// Hosts a UDP game on nPort from any local address. The host becomes player 1, flagged
		/// host and IsMe, so m_oUs is set before the three threads start.
		/// </summary>
		public virtual void HostGame(string sSessionName, string sMyPlayerName, int nPort)
		{
			if (!m_bInitialized)
			{
				throw new Exception("Network must first be initialized.");
			}
			if (m_oProtocolType == ProtocolType.Udp)
			{
				m_bIAmTheHost = true;

				m_oUDPServer = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				m_oIEndPoint = new IPEndPoint(IPAddress.Any, nPort);
				m_oUDPServer.Bind(m_oIEndPoint);

				//SIO_UDP_CONNRESET (Windows only): don't report ICMP port unreachable as a connection reset
				byte[] oaInValue = new byte[4];
				// The four-byte input of zeros passed to IOControl switches the behaviour off.
				byte[] oaOutValue = new byte[4];
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					m_oUDPServer.IOControl(-1744830452, oaInValue, oaOutValue);
				}

				// Post-increment: the host takes the current counter value, 1 on a fresh wrapper,
				// and the next joiner gets the following one.
				AddPlayer(m_nUDPNextUnusedSocketID++, sMyPlayerName, true, true);

				StartUDPThreads();
				m_bConnected = true;
				return;
			}
			if (m_oProtocolType == ProtocolType.Tcp)
			{
				throw new Exception("ServiceProviderInformation is a required paramater for TCPIP.");
			}
		}
		/// <summary>
		/// Joins a UDP game at sIP:nPort. m_bConnected is set first because SendMsg refuses to send
		/// otherwise, though the join is only confirmed when the type 3 reply arrives.
		/// </summary>
		public virtual void JoinGame(string sMyPlayerName, string sIP, int nPort)
		{
			if (!m_bInitialized)
			{
				throw new Exception("Network must first be initialized.");
			}
			if (m_oProtocolType == ProtocolType.Udp)
			{
				DSNetworkPacket oPacket;

				m_bIAmTheHost = false;
				m_bConnected = true;
				m_sTempMyPlayerName = sMyPlayerName;

				m_oUDPClient = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				m_oIEndPoint = new IPEndPoint(IPAddress.Parse(sIP), nPort);
				// Connecting the UDP socket makes later sends default to the host and limits
				// receives to datagrams from the host.
				m_oUDPClient.Connect(m_oIEndPoint);

				//SIO_UDP_CONNRESET (Windows only): don't report ICMP port unreachable as a connection reset
				byte[] oaInValue = new byte[4];
				byte[] oaOutValue = new byte[4];
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					m_oUDPClient.IOControl(-1744830452, oaInValue, oaOutValue);
				}

				StartUDPThreads();

				// Our join GUID is created fresh on each join so the host can tell repeated
				// requests from this client apart from a new join.
				m_sMyGUIDForJoining = DSMisc.GetGUID();
				// Join request, type 2, carrying parameters 0 the app GUID, 1 our name and 2 the
				// join GUID, which the host reads in that order.
				oPacket = new DSNetworkPacket(2L, m_oAppGUID.ToString(), m_sTempMyPlayerName, m_sMyGUIDForJoining);
				oPacket.SystemMessage = true;
				// Being guaranteed, the request is resent by the ACK thread every second until the
				// host ACKs it; SendMsg allows this system message even though m_oUs is still
				// null.
				oPacket.GuarenteedDelivery = true;
				SendMsg(oPacket);
				return;
			}
			if (m_oProtocolType == ProtocolType.Tcp)
			{
				throw new Exception("FindHostsResponseInformation is a required paramater for TCPIP.");
			}
		}
		/// <summary>
		/// Aborts any earlier receive, ACK and ping threads before starting new ones, so a repeated
		/// host or join call does not leave two readers on the shared buffer. All three are
		/// background threads and do not keep the process alive.
		/// </summary>
		private void StartUDPThreads()
		{
			if (m_oBlockedUDPDataReceiving != null)
			{
				m_oBlockedUDPDataReceiving.Abort();
				m_oBlockedUDPDataReceiving = null;
			}
			m_oBlockedUDPDataReceiving = new Thread(new ThreadStart(ThreadBlockedUDPDataReceive));
			m_oBlockedUDPDataReceiving.IsBackground = true;
			m_oBlockedUDPDataReceiving.Start();

			if (m_oUDP_ACKCheck != null)
			{
				m_oUDP_ACKCheck.Abort();
				m_oUDP_ACKCheck = null;
			}
			m_oUDP_ACKCheck = new Thread(new ThreadStart(ThreadUDP_ACKAndLivelenessCheck));
			m_oUDP_ACKCheck.IsBackground = true;
			m_oUDP_ACKCheck.Start();

			if (m_oPingThread != null)
			{
				m_oPingThread.Abort();
				m_oPingThread = null;
			}
			m_oPingThread = new Thread(new ThreadStart(PingLoop));
			m_oPingThread.IsBackground = true;
			m_oPingThread.Start();
		}
		/// <summary>
		/// Registers a message type once; packets of registered types are then checked against the
		/// sender's ObsoletePacketTracker in UDPInternalDataReceived. System messages are never
		/// checked.
		/// </summary>
		public void StopObsoletePackets(long nMessageTypeToStopFor)
		{
			if (!m_oPacketsToIgnoreIfObsolete.Contains(nMessageTypeToStopFor))
			{
				m_oPacketsToIgnoreIfObsolete.Add(nMessageTypeToStopFor);
			}
		}
		/// <summary>
		/// Blocking receive loop that never exits by itself and ends only through Thread.Abort in
		/// QuitGame or StartUDPThreads. Each datagram is parsed, attributed to a sender, filtered
		/// for repeats and passed to UDPInternalDataReceived.
		/// </summary>
		private void ThreadBlockedUDPDataReceive()
		{
			DSNetworkPacket oPacket = null;
			EndPoint oRemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
			long nSenderSocketID = 0L;

			while (true)
			{
				try
				{
					// Reset before each receive because ReceiveFrom overwrites the endpoint
					// through ref with the datagram's source.
					oRemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
					if (m_oUDPServer != null)
					{
						m_oUDPServer.ReceiveFrom(m_oaUDPMessageReceiveBuffer, ref oRemoteEndPoint);
					}
					else if (m_oUDPClient != null)
					{
						m_oUDPClient.ReceiveFrom(m_oaUDPMessageReceiveBuffer, ref oRemoteEndPoint);
					}

					try
					{
						oPacket = new DSNetworkPacket();
						oPacket.ParsePacket(m_oaUDPMessageReceiveBuffer);
						nSenderSocketID = oPacket.SocketIDSentFrom;

						// On the host, every packet except a join request is attributed by its
						// source endpoint, not by the SocketIDSentFrom the sender wrote. Join
						// requests are exempt because the joiner has no endpoint record yet.
						if (m_oUDPServer != null && !(oPacket.SystemMessage && oPacket.MsgType == 2L))
						{
							DSNetworkPlayer oEndPointPlayer = GetPlayerByEndPoint(oRemoteEndPoint);
							if (oEndPointPlayer == null)
							{
								m_oDebug.WriteToDebug(2L, "Ignoring message of type " + oPacket.MsgType.ToString() + " from unknown end point");
								// Packets from endpoints that are not registered players are
								// dropped here, before the duplicate check and before history
								// cleanup.
								continue;
							}
							nSenderSocketID = oEndPointPlayer.SocketID;
							oPacket.SocketIDSentFrom = nSenderSocketID;
						}

						m_oDebug.WriteToDebug(1L, "Check for dupe message: " + oPacket.MsgType.ToString() + ", " + oPacket.MessageID.ToString());
						// The host skips the history check and relies on the ACKed lists in
						// UDPInternalDataReceived; a MessageID of 0 carries no sequence and always
						// passes.
						if (m_bIAmTheHost || oPacket.MessageID == 0L || !m_oUDPMessageHistory.IsMessageADupe(nSenderSocketID, oPacket.MsgType, oPacket.MessageID))
						{
							m_oDebug.WriteToDebug(2L, "Msg is not a dupe");
							UDPInternalDataReceived(nSenderSocketID, oPacket, oRemoteEndPoint);
						}
						else
						{
							m_oDebug.WriteToDebug(2L, "Msg is a dupe");
						}
						// Old history entries are purged after each parsed datagram.
						m_oUDPMessageHistory.CleanOutOldMessages();
					}
					catch (Exception oParseEx)
					{
						m_oDebug.WriteToDebug(1L, "Error in DSInputWrapper Initialize... " + oParseEx.Message);
					}
				}
				catch (SocketException oSocketEx)
				{
					// Socket errors other than the 10054 code and refused connections go to the
					// error callback, or to DSMisc.ShowErrors when none is registered; those two
					// are otherwise not reported.
					if (oSocketEx.ErrorCode != 10054 && oSocketEx.SocketErrorCode != SocketError.ConnectionRefused)
					{
						if (m_odDelegate_Error == null)
						{
							DSMisc.ShowErrors(new Exception("ThreadBlockedUDPDataReceive Failed.", oSocketEx));
						}
						else
						{
							m_odDelegate_Error(new Exception("ThreadBlockedUDPDataReceive Failed.", oSocketEx));
						}
					}
					else if (m_oUs == null && m_oUDPClient != null && m_bConnected)
					{
						// Outside Windows a refused join comes back here: the connect has failed.
						m_bConnected = false;
						// Only reached on a client with no socket ID yet and still marked
						// connected, so the join has failed; clearing the un-ACKed list stops the
						// ACK thread resending the join request.
						lock (m_oUDPUnACKedGuarenteedPackets)
						{
							m_oUDPUnACKedGuarenteedPackets.Clear();
						}
						Connection(ResultCode.NoConnection, "The server refused the connection", false);
					}
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception oEx)
				{
					if (m_odDelegate_Error == null)
					{
						DSMisc.ShowErrors(new Exception("ThreadBlockedUDPDataReceive Failed.", oEx));
					}
					else
					{
						m_odDelegate_Error(new Exception("ThreadBlockedUDPDataReceive Failed.", oEx));
					}
				}
			}
		}
		/// <summary>
		/// Linear scan under the player-list lock that skips our own entry and compares with
		/// EndPoint.Equals, which for IPEndPoint matches address and port; unknown endpoints return
		/// null.
		/// </summary>
		private DSNetworkPlayer GetPlayerByEndPoint(EndPoint oEndPoint)
		{
			lock (m_oPlayerList)
			{
				for (int nIndex = 0; nIndex < m_oPlayerList.Count; nIndex++)
				{
					DSNetworkPlayer oPlayer = (DSNetworkPlayer)m_oPlayerList.GetByIndex(nIndex);
					if (!oPlayer.IsMe && oPlayer.UDPEndPoint != null && oPlayer.UDPEndPoint.Equals(oEndPoint))
					{
						return oPlayer;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Runs every 250 ms with three passes: resend un-ACKed packets, prune old ACK records, and
		/// time out silent players. With a performance frequency of 10,000,000 counts per second, a
		/// packet is resent when more than 10,000,000 counts (one second) have passed since its
		/// last send, and an ACK record is pruned after more than 400,000,000 counts (40 seconds).
		/// </summary>
		private void ThreadUDP_ACKAndLivelenessCheck()
		{
			double nCurrentCounter = 0d;
			double nFrequency = DSMisc.GetQueryPerformanceFrequency();
			double nSecondsSinceLastMsg = 0d;
			double nSecondsSinceJoin = 0d;
			DSSortedList oACKsSentList = null;
			DSSortedList oPlayersCopy = null;
			DSNetworkGuarenteedPacket oUnACKedPacket = null;
			DSNetworkGuarenteedPacketACKsSent oACKSent = null;
			DSNetworkPlayer oPlayer = null;
			DSNetworkPacket oQuitPacket = null;

			while (true)
			{
				nCurrentCounter = DSMisc.GetQueryPerformanceCounter();

				lock (m_oUDPUnACKedGuarenteedPackets)
				{
					for (int nIndex = 0; nIndex < m_oUDPUnACKedGuarenteedPackets.Count; nIndex++)
					{
						oUnACKedPacket = (DSNetworkGuarenteedPacket)m_oUDPUnACKedGuarenteedPackets.GetByIndex(nIndex);
						// The counter is read once per pass; after a resend TimeLastSent is reset,
						// so each later resend waits another full second.
						if (oUnACKedPacket != null && nCurrentCounter - oUnACKedPacket.TimeLastSent > nFrequency)
						{
							m_oDebug.WriteToDebug(2L, "Resend message " + oUnACKedPacket.Packet.MessageID.ToString() +
								" of type " + oUnACKedPacket.Packet.MsgType.ToString() + " due to no ACK");
							// ReSendMsg keeps the packet's MessageID, so the receiver's ACKed list
							// recognises the copy and ACKs it again instead of handling it twice.
							ReSendMsg(oUnACKedPacket.Packet);
							oUnACKedPacket.TimeLastSent = DSMisc.GetQueryPerformanceCounter();
						}
					}
				}

				lock (m_oUDPACKedGuarenteedPackets)
				{
					for (int nSocketIndex = 0; nSocketIndex < m_oUDPACKedGuarenteedPackets.Count; nSocketIndex++)
					{
						oACKsSentList = (DSSortedList)m_oUDPACKedGuarenteedPackets.GetByIndex(nSocketIndex);
						// Sender lists left empty by pruning are removed; stepping the index back
						// keeps the entry shifted into this slot from being skipped.
						if (oACKsSentList.Count == 0)
						{
							m_oUDPACKedGuarenteedPackets.RemoveAt(nSocketIndex);
							nSocketIndex--;
						}
						else
						{
							for (int nMsgIndex = 0; nMsgIndex < oACKsSentList.Count; nMsgIndex++)
							{
								oACKSent = (DSNetworkGuarenteedPacketACKsSent)oACKsSentList.GetByIndex(nMsgIndex);
								if (oACKSent != null && nCurrentCounter - oACKSent.TimeLastSent > nFrequency * m_cSECONDS_SINCE_ACK_WITHNO_FURTHER_REQUESTS)
								{
									m_oDebug.WriteToDebug(2L, "Removing message " + oACKSent.MessageID.ToString() + " from the list of obsolete messages");
									// Same index step-back as above, for the inner list.
									oACKsSentList.RemoveAt(nMsgIndex);
									nMsgIndex--;
								}
							}
						}
					}
				}

				lock (m_oPlayerList)
				{
					// Works on a copy so RemovePlayer, which locks and changes the real list and
					// calls back into the game, runs without this loop holding the lock.
					oPlayersCopy = m_oPlayerList.Clone();
				}
				for (int nPlayer = 0; nPlayer < oPlayersCopy.Count; nPlayer++)
				{
					oPlayer = (DSNetworkPlayer)oPlayersCopy.GetByIndex(nPlayer);
					// Both ages are in seconds. With a 60-second timeout, a player whose ping
					// reply has been seen is dropped after more than 60 seconds without any
					// message; a player never seen replying is dropped 60 seconds after joining.
					nSecondsSinceLastMsg = (DSMisc.GetQueryPerformanceCounter() - oPlayer.LastMsgTime) / DSMisc.GetQueryPerformanceFrequency();
					nSecondsSinceJoin = (DSMisc.GetQueryPerformanceCounter() - oPlayer.JoinTime) / DSMisc.GetQueryPerformanceFrequency();

					if ((oPlayer.LastPingTime != 0L && nSecondsSinceLastMsg > m_nLivelenessTimoutTimeInSeconds) ||
						(oPlayer.LastPingTime == 0L && nSecondsSinceJoin > m_nLivelenessTimoutTimeInSeconds))
					{
						// Only the host removes timed-out remote players, and it first broadcasts
						// a guaranteed type 5 notice because clients act on quit notices only from
						// the host.
						if (m_oUs != null && m_oUs.IAmHost && !oPlayer.IsMe)
						{
							oQuitPacket = new DSNetworkPacket(5L, oPlayer.SocketID);
							oQuitPacket.SystemMessage = true;
							oQuitPacket.GuarenteedDelivery = true;
							SendMsg(oQuitPacket);

							m_oDebug.WriteToDebug(2L, "Removing player " + oPlayer.Name + " from the list due to ping failures");
							RemovePlayer(oPlayer.SocketID);
						}
						else if (m_oUs != null && !m_oUs.IAmHost && oPlayer.IAmHost)
						{
							// A client that loses the host reports a lost connection; removing the
							// host then makes RemovePlayer remove every player.
							if (m_odDelegate_Connection != null)
							{
								m_odDelegate_Connection(ResultCode.ConnectionLost, "Connection to host has been lost", false);
							}
							RemovePlayer(oPlayer.SocketID);
							nPlayer--;
						}
					}
				}

				Thread.Sleep(250);
			}
		}
		/// <summary>
		/// Central handler for packets from both transports. Packets carrying our own socket ID are
		/// ignored. Otherwise the method checks the ACKed list for a repeat, dispatches system
		/// messages by type or sends user packets through the obsolete check to DataReceived,
		/// relays on the host, and finally ACKs guaranteed packets. The ACK step also runs for
		/// repeats, so an ACK that was lost is replaced.
		/// </summary>
		private void UDPInternalDataReceived(long nSenderSocketID, DSNetworkPacket oPacket, EndPoint oUDPEndPt)
		{
			byte[] oaPacketBytes = null;
			bool bForwardMessage = false;
			bool bIsObsolete = false;
			DSNetworkPlayer oSender = null;
			DSNetworkPacket oReply = null;
			DSNetworkPlayer oPlayer = null;
			DSNetworkPacket oACKPacket = null;
			DSSortedList oACKedList = null;
			DSNetworkGuarenteedPacketACKsSent oACKSent = null;
			DSNetworkGuarenteedPacket oUnACKedPacket = null;
			DSSortedList oPlayersCopy = null;
			int nDebugStep = 0;

			// nDebugStep records how far handling got, so the error report in the catch block can
			// show the stage that failed.
			if (oPacket.MsgType == 11L)
			{
				nDebugStep = 1;
			}

			try
			{
				m_oDebug.WriteToDebug(1L, "Received message of type (" + oPacket.MsgType.ToString() +
					"), ID (" + oPacket.MessageID.ToString() +
					") System Msg(" + oPacket.SystemMessage +
					") FromSocketID(" + oPacket.SocketIDSentFrom.ToString() + ")");

				// Our own packets relayed back to us, or echoed by the transport, are ignored
				// here.
				if (m_oUs == null || nSenderSocketID != m_oUs.SocketID)
				{
					if (oPacket.MessageID != 0L)
					{
						lock (m_oUDPACKedGuarenteedPackets)
						{
							// A client resending its join request still has no socket ID, so its
							// join GUID is mapped back to the ID already allocated, letting the
							// ACKed list below find the earlier copy.
							if (oPacket.MsgType == 2L &&
								(string)oPacket.GetParamater(0L) == m_oAppGUID.ToString() &&
								m_oJoiningGUIDToSocketID.ContainsKey((string)oPacket.GetParamater(2L)))
							{
								oPacket.SocketIDSentFrom = (long)m_oJoiningGUIDToSocketID.GetByKey((string)oPacket.GetParamater(2L));
							}
							oACKedList = (DSSortedList)m_oUDPACKedGuarenteedPackets.GetByKey(oPacket.SocketIDSentFrom);
						}
					}

					// A guaranteed message already handled only refreshes the sender's
					// LastMsgTime; it still falls through to the ACK block below and is ACKed
					// again.
					if (oPacket.MessageID != 0L && oACKedList != null && oACKedList.ContainsKey(oPacket.MessageID))
					{
						m_oDebug.WriteToDebug(1L, "MessageID " + oPacket.MessageID.ToString() + " has already been processed, ignoring.");
						oSender = GetPlayer(nSenderSocketID);
						if (oSender != null)
						{
							oSender.LastMsgTime = DSMisc.GetQueryPerformanceCounter();
						}
					}
					else
					{
						oSender = GetPlayer(nSenderSocketID);
						if (oSender != null)
						{
							oSender.LastMsgTime = DSMisc.GetQueryPerformanceCounter();
							oSender.NumberOfMessagesRecieved += 1L;
							// The sender's highest MessageID seen only grows; an older packet
							// arriving late leaves it unchanged.
							oSender.HighestMessageIDReceived = Math.Max(oSender.HighestMessageIDReceived, oPacket.MessageID);
						}

						nDebugStep = 1;
						if (oPacket.SystemMessage)
						{
							nDebugStep = 11;
							// Type 6 is an ACK; its parameter 0 is the MessageID being
							// acknowledged.
							if (oPacket.MsgType == 6L)
							{
								m_oDebug.WriteToDebug(3L, "Message is system ACK for MessageID " + oPacket.GetParamater(0L));
								nDebugStep = 12;

								// Only ACKs addressed to us or to everyone are applied, and only
								// once we have a socket ID.
								if (m_oUs != null && (oPacket.SocketIDToSendTo == 0L || oPacket.SocketIDToSendTo == m_oUs.SocketID))
								{
									nDebugStep = 5;
									lock (m_oUDPUnACKedGuarenteedPackets)
									{
										if (m_oUDPUnACKedGuarenteedPackets.ContainsKey((long)oPacket.GetParamater(0L)))
										{
											m_oDebug.WriteToDebug(2L, "Received ACK for " + oPacket.GetParamater(0L));
											// A host's broadcast stays until every player it went to has ACKed it
											oUnACKedPacket = (DSNetworkGuarenteedPacket)m_oUDPUnACKedGuarenteedPackets.GetByKey((long)oPacket.GetParamater(0L));
											// Example: a host broadcast waiting on players 2 and 3
											// keeps being resent after player 2's ACK leaves {3};
											// player 3's ACK empties the set and drops the packet.
											oUnACKedPacket.SocketIDsToACK.Remove(nSenderSocketID);
											if (oUnACKedPacket.SocketIDsToACK.Count == 0)
											{
												m_oUDPUnACKedGuarenteedPackets.Remove((long)oPacket.GetParamater(0L));
											}
										}
										else
										{
											m_oDebug.WriteToDebug(3L, "MessageID " + oPacket.GetParamater(0L) + " is not in m_oUDPUnACKedGuarenteedPackets list.");
										}
									}
								}
								else
								{
									m_oDebug.WriteToDebug(3L, "Ignoring ACK1: USIsNull(" + (m_oUs == null).ToString() +
										") SendSckID:(" + oPacket.SocketIDToSendTo.ToString() + ")");
								}
							}
							else if (oPacket.MsgType == 2L)
							{
								// Type 2 join request, handled where it arrives; parameters are 0
								// the app GUID, 1 the player name and 2 the join GUID.
								m_oDebug.WriteToDebug(3L, "Message is system UDP Join Request");
								nDebugStep = 13;

								if ((string)oPacket.GetParamater(0L) == m_oAppGUID.ToString())
								{
									DSNetworkPlayer oJoiningPlayer;
									string sJoiningGUID = (string)oPacket.GetParamater(2L);

									// A request repeated by the same client keeps its mapped
									// socket ID; a new join GUID is mapped to the next unused ID.
									if (m_oJoiningGUIDToSocketID.ContainsKey(sJoiningGUID))
									{
										oPacket.SocketIDSentFrom = (long)m_oJoiningGUIDToSocketID.GetByKey(sJoiningGUID);
									}
									else
									{
										m_oJoiningGUIDToSocketID.Add(sJoiningGUID, m_nUDPNextUnusedSocketID);
										oPacket.SocketIDSentFrom = m_nUDPNextUnusedSocketID;
									}

									// The new player's endpoint is recorded so the host's sends
									// and endpoint lookups reach it from now on.
									oJoiningPlayer = AddPlayer(m_nUDPNextUnusedSocketID, (string)oPacket.GetParamater(1L), false, false);
									oJoiningPlayer.UDPEndPoint = oUDPEndPt;

									// Type 3 reply carrying 0 the accepted flag, 1 the assigned
									// socket ID and 2 the echoed join GUID, which the client needs
									// to ACK the reply before it has an identity.
									oReply = new DSNetworkPacket(3L, true, m_nUDPNextUnusedSocketID, sJoiningGUID);
									oReply.SystemMessage = true;
									oReply.GuarenteedDelivery = true;
									SendMsg(oJoiningPlayer, oReply);

									lock (m_oPlayerList)
									{
										oPlayersCopy = m_oPlayerList.Clone();
									}
									// Introduces every existing player, the host included, to the
									// newcomer with a type 4 notice of ID, name and host flag, and
									// the newcomer to each other remote player; the host does not
									// send to itself because it is IsMe.
									for (int nIndex = 0; nIndex < oPlayersCopy.Count; nIndex++)
									{
										oPlayer = (DSNetworkPlayer)oPlayersCopy.GetByIndex(nIndex);
										if (oPlayer.SocketID != oJoiningPlayer.SocketID)
										{
											oReply = new DSNetworkPacket(4L, oPlayer.SocketID, oPlayer.Name, oPlayer.IAmHost);
											oReply.SystemMessage = true;
											oReply.GuarenteedDelivery = true;
											SendMsg(oJoiningPlayer, oReply);

											if (!oPlayer.IsMe)
											{
												oReply = new DSNetworkPacket(4L, oJoiningPlayer.SocketID, oJoiningPlayer.Name, oJoiningPlayer.IAmHost);
												oReply.SystemMessage = true;
												oReply.GuarenteedDelivery = true;
												SendMsg(oPlayer, oReply);
											}
										}
									}

									// The counter advances only after a request for our app GUID,
									// so the next joiner gets the following ID.
									m_nUDPNextUnusedSocketID++;
								}
								else
								{
									m_oDebug.WriteToDebug(3L, "Join request is for GUID " + (string)oPacket.GetParamater(0L) + " not our GUID of " + m_oAppGUID.ToString());
								}
								m_oDebug.WriteToDebug(4L, "Done with player join request");
							}
							else if (oPacket.MsgType == 3L)
							{
								// Type 3 join reply on the client.
								DSNetworkPlayer oMe = null;
								int nMySocketID = -1;

								m_oDebug.WriteToDebug(3L, "Message is system Player Join Reply");
								nDebugStep = 14;

								// Parameter 1 is our assigned socket ID; adding ourselves with
								// IsMe sets m_oUs, after which we can send non-system packets.
								nMySocketID = (int)(long)oPacket.GetParamater(1L);
								oMe = AddPlayer(nMySocketID, m_sTempMyPlayerName, false, true);

								// A repeated reply finds our ID already present, so AddPlayer
								// returns null and no second Connection callback is raised.
								if ((bool)oPacket.GetParamater(0L) && oMe != null)
								{
									Connection(ResultCode.Success, "", true);
								}
								else if (!(bool)oPacket.GetParamater(0L) && oMe != null)
								{
									Connection(ResultCode.HostRejectedConnection, "", false);
								}
							}
							else if (oPacket.MsgType == 4L)
							{
								// Type 4 notice of another player; AddPlayer ignores a socket ID
								// it already holds.
								m_oDebug.WriteToDebug(3L, "Message is system player (" + (string)oPacket.GetParamater(1L) + ") has Joined - SocketID: " + ((long)oPacket.GetParamater(0L)).ToString());
								nDebugStep = 16;
								AddPlayer((long)oPacket.GetParamater(0L), (string)oPacket.GetParamater(1L), (bool)oPacket.GetParamater(2L), false);
							}
							else if (oPacket.MsgType == 5L)
							{
								// Type 5 notice that a player has left.
								m_oDebug.WriteToDebug(3L, "Message is system Player has quit - SocketID: " + ((long)oPacket.GetParamater(0L)).ToString());
								nDebugStep = 17;
								oSender = GetPlayer(nSenderSocketID);
								// Quit notices count only when the sender is the host, so a client
								// cannot remove other players.
								if (oSender != null && oSender.IAmHost)
								{
									bForwardMessage = true;
									RemovePlayer((long)oPacket.GetParamater(0L));
								}
								else
								{
									m_oDebug.WriteToDebug(3L, "Ignoring player quit notice not sent by the host");
								}
							}
							else if (oPacket.MsgType == 0L)
							{
								// Type 0 ping request.
								m_oDebug.WriteToDebug(3L, "Message is system Ping Request");
								nDebugStep = 18;

								// The reply echoes the requester's ID string and is not
								// guaranteed; a client's reply goes to the host, and the host's
								// reply goes to every remote player.
								oReply = new DSNetworkPacket(1L, oPacket.GetParamater(0L));
								oReply.SystemMessage = true;
								SendMsg(oReply);
							}
							else if (oPacket.MsgType == 1L)
							{
								// Type 1 ping reply; only replies echoing our own socket ID are
								// timed.
								m_oDebug.WriteToDebug(3L, "Message is system Ping Reply from " + oPacket.GetParamater(0L));
								nDebugStep = 19;

								// Convert.ToInt32 is needed because PingAllPlayers sends the ID as
								// a string.
								if (Convert.ToInt32(oPacket.GetParamater(0L)) == m_oUs.SocketID)
								{
									oSender = GetPlayer(nSenderSocketID);
									if (oSender != null)
									{
										oSender.PingStopCounter = DSMisc.GetQueryPerformanceCounter();
										oSender.LastPingTime = DSMisc.GetQueryPerformanceCounter();
										// Example: start 1,000,000, stop 1,500,000 and frequency
										// 10,000,000 give 0.05 seconds. LastPingTime becoming
										// non-zero switches the liveness rule to time since the
										// last message.
										oSender.LastPingInSeconds = (double)(oSender.PingStopCounter - oSender.PingStartCounter) / (double)DSMisc.GetQueryPerformanceFrequency();
									}
								}
							}
							else if (oPacket.MsgType == 7L)
							{
								// Type 7, sent by a player about itself from QuitGame.
								long nQuitSocketID;
								DSNetworkPlayer oQuitPlayer;

								m_oDebug.WriteToDebug(3L, "Message is system Player Quit");
								nDebugStep = 20;

								nQuitSocketID = (long)oPacket.GetParamater(0L);
								oQuitPlayer = null;

								// Accepted only when the quitting ID equals the sender's ID, which
								// on the host comes from the endpoint, so a player can remove only
								// itself.
								if (nQuitSocketID == nSenderSocketID)
								{
									// Passes the quit on as a guaranteed type 5 notice so other
									// players remove the player too.
									oReply = new DSNetworkPacket(5L, nQuitSocketID);
									oReply.SystemMessage = true;
									oReply.GuarenteedDelivery = true;
									SendMsg(oReply);

									if (m_odDelegate_PlayerQuit != null)
									{
										lock (m_oPlayerList)
										{
											oQuitPlayer = (DSNetworkPlayer)m_oPlayerList.GetByKey(nQuitSocketID);
										}
										m_odDelegate_PlayerQuit(oQuitPlayer);
									}
									lock (m_oPlayerList)
									{
										m_oPlayerList.Remove(nQuitSocketID);
									}
									// The leaver's ACK records are dropped together with its
									// player entry.
									m_oUDPACKedGuarenteedPackets.Remove(oPacket.SocketIDSentFrom);
								}
								else
								{
									m_oDebug.WriteToDebug(3L, "Ignoring player quit for SocketID " + nQuitSocketID.ToString() + " sent by SocketID " + nSenderSocketID.ToString());
								}
							}

							nDebugStep = 15;
						}
						else
						{
							m_oDebug.WriteToDebug(3L, "Message is not a system message");
							nDebugStep = 7;

							// The obsolete check applies only to types registered through
							// StopObsoletePackets, and only for known senders.
							if (oSender != null && m_oPacketsToIgnoreIfObsolete.Contains(oPacket.MsgType))
							{
								bIsObsolete = oSender.ObsoletePacketTracker.IsPacketObsolete(oPacket.MsgType, oPacket.MessageID);
							}
							nDebugStep = 8;

							if (!bIsObsolete)
							{
								// User packets are delivered when broadcast (0) or addressed to
								// our socket ID.
								if (oPacket.SocketIDToSendTo == 0L || (m_oUs != null && oPacket.SocketIDToSendTo == m_oUs.SocketID))
								{
									oSender = GetPlayer(nSenderSocketID);
									if (oSender != null)
									{
										// The packet is recorded before delivery, so a
										// later-arriving packet of this type with a lower ID from
										// this sender counts as obsolete.
										oSender.ObsoletePacketTracker.RecordPacket(oPacket.MsgType, oPacket.MessageID);
										try
										{
											// Exceptions from the game's handler are logged and do
											// not stop the ACK below.
											DataReceived(oSender, oPacket);
										}
										catch (Exception oDataEx)
										{
											m_oDebug.WriteToDebug(1L, "UDPInternalDataReceived Error: " + oDataEx.Message);
										}
									}
									else
									{
										// Packets from senders without a player entry are neither
										// delivered nor relayed.
										bForwardMessage = false;
										m_oDebug.WriteToDebug(2L, "Rejecting packet of type " + oPacket.MsgType.ToString() +
											" (" + ((int)oPacket.MsgType).ToString() + ") because sender doesn't exist yet.");
									}
								}
								else if (m_oUs == null)
								{
									m_oDebug.WriteToDebug(3L, "Packet is not for us: SendTo(" + oPacket.SocketIDToSendTo.ToString() + ") MySocketID(Null) ");
								}
								else
								{
									m_oDebug.WriteToDebug(3L, "Packet is not for us: SendTo(" + oPacket.SocketIDToSendTo.ToString() +
										") MySocketID(" + m_oUs.SocketID.ToString() + ") ");
								}

								nDebugStep = 9;
								// Marks UDP packets from a known sender that are broadcast or
								// meant for another player for relaying; the relay itself runs
								// only on the host.
								if (oSender != null && m_oProtocolType == ProtocolType.Udp &&
									(oPacket.SocketIDToSendTo == 0L || (m_oUs != null && oPacket.SocketIDToSendTo != m_oUs.SocketID)))
								{
									bForwardMessage = true;
								}
							}
							else
							{
								m_oDebug.WriteToDebug(3L, "Packet is obsolete");
							}
						}

						// Host relay: the packet is rebuilt with the sender's MessageID and the
						// endpoint-derived SocketIDSentFrom and sent straight to each remote
						// player other than the sender, all of them or only the addressee. Relayed
						// copies bypass SendMsg and are not added to the un-ACKed list.
						if (bForwardMessage && m_oUs != null && m_oUs.IAmHost)
						{
							m_oDebug.WriteToDebug(4L, "Send the message on");
							oaPacketBytes = oPacket.GetPacketByteArray();

							for (int nIndex = 0; nIndex < m_oPlayerList.Count; nIndex++)
							{
								oPlayer = (DSNetworkPlayer)m_oPlayerList.GetByIndex(nIndex);
								if (nSenderSocketID != oPlayer.SocketID && oPlayer.SocketID != m_oUs.SocketID)
								{
									if (oPacket.SocketIDToSendTo == 0L || oPacket.SocketIDToSendTo == oPlayer.SocketID)
									{
										m_oUDPServer.SendTo(oaPacketBytes, oaPacketBytes.Length, SocketFlags.None, oPlayer.UDPEndPoint);
									}
								}
							}
						}
					}

					nDebugStep = 10;
					// ACK when the packet is guaranteed and addressed to us or to everyone once we
					// have an identity, or when it is a join reply carrying our own join GUID
					// before we have one.
					if ((oPacket.GuarenteedDelivery && m_oUs != null && (oPacket.SocketIDToSendTo == 0L || oPacket.SocketIDToSendTo == m_oUs.SocketID)) ||
						(m_oUs == null && oPacket.MsgType == 3L && m_sMyGUIDForJoining == (string)oPacket.GetParamater(2L)))
					{
						m_oDebug.WriteToDebug(2L, "Sending guarenteed message ACK for type (" + oPacket.MsgType.ToString() +
							") needing an ACK from player " + nSenderSocketID.ToString() +
							" with a MessageID of message " + oPacket.MessageID.ToString());

						// Type 6 ACK with the MessageID, addressed back to the sender; it is not
						// guaranteed, so ACKs are never ACKed themselves.
						oACKPacket = new DSNetworkPacket(6L, oPacket.MessageID);
						oACKPacket.SocketIDToSendTo = oPacket.SocketIDSentFrom;
						oACKPacket.SystemMessage = true;
						SendMsg(oACKPacket);

						nDebugStep = 2;
						// The sender's ACKed list is created on first use; recording the MessageID
						// with its time lets the check near the top recognise resends until the
						// ACK thread prunes it after 40 seconds.
						oACKedList = (DSSortedList)m_oUDPACKedGuarenteedPackets.GetByKey(oPacket.SocketIDSentFrom);
						if (oACKedList == null)
						{
							oACKedList = new DSSortedList();
							m_oUDPACKedGuarenteedPackets.Add(oPacket.SocketIDSentFrom, oACKedList);
							m_oDebug.WriteToDebug(3L, "Creating SocketID storage list for " + oPacket.SocketIDSentFrom.ToString());
						}

						nDebugStep = 3;
						if (!oACKedList.ContainsKey(oPacket.MessageID))
						{
							oACKSent = new DSNetworkGuarenteedPacketACKsSent();
							oACKSent.MessageID = oPacket.MessageID;
							oACKSent.TimeLastSent = DSMisc.GetQueryPerformanceCounter();
							oACKedList.Add(oPacket.MessageID, oACKSent);
							m_oDebug.WriteToDebug(3L, "Adding message ID to socket list");
						}
						else
						{
							m_oDebug.WriteToDebug(3L, "Message ID was already in the list");
						}
					}
					else
					{
						m_oDebug.WriteToDebug(2L, "Message is not guarenteed Type(" + oPacket.MsgType.ToString() +
							") Guarented(" + oPacket.GuarenteedDelivery.ToString() +
							") UsIsNull(" + (m_oUs == null).ToString() +
							") SendToSocketID(" + oPacket.SocketIDToSendTo.ToString() + ") ");
					}
				}
				else
				{
					bool bUsIsNull = (m_oUs == null);
					if (m_oUs == null)
					{
						m_oDebug.WriteToDebug(2L, "Ignoring Message: Us(" + bUsIsNull.ToString() +
							") SenderSocketID(" + nSenderSocketID.ToString() + ") MySocketID(Null)");
					}
					else
					{
						m_oDebug.WriteToDebug(2L, "Ignoring Message: Us(" + bUsIsNull.ToString() +
							") SenderSocketID(" + nSenderSocketID.ToString() +
							") MySocketID(" + m_oUs.SocketID.ToString() + ")");
					}
				}
			}
			catch (Exception oEx)
			{
				// Message type reported with the error; -1 when no packet is available.
				long nMsgType;

				// QuitGame aborts this thread, perhaps in the middle of a packet: that is no error.
				if ((Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) != 0)
				{
					// Leaves quietly when the thread is being aborted, without a log entry or
					// callback.
					return;
				}
				// Any other failure is logged with its stage, shown in a message box with the
				// stack trace, and reported through the error callback or DSMisc.ShowErrors.
				m_oDebug.WriteToDebug(2L, "Error: " + oEx.Message + " (Robin's special box - " + nDebugStep.ToString() + ")");
				System.Windows.Forms.MessageBox.Show(oEx.StackTrace, "Robin's special box - " + nDebugStep.ToString());

				nMsgType = -1L;
				if (oPacket != null)
				{
					nMsgType = oPacket.MsgType;
				}

				if (m_odDelegate_Error == null)
				{
					DSMisc.ShowErrors(new Exception("IxtaLia.Network.UDPInternalDataReceived Failed on packet type " + nMsgType.ToString() + ".", oEx));
				}
				else
				{
					m_odDelegate_Error(new Exception("IxtaLia.Network.UDPInternalDataReceived Failed on packet type " + nMsgType.ToString() + ".", oEx));
				}
			}
		}
		/// <summary>
		/// Leaves the session. TCP stops pinging, cancels a pending search or connect and
		/// terminates the DirectPlay session. UDP announces the quit, aborts its three threads and
		/// closes its socket.
		/// </summary>
		public virtual void QuitGame()
		{
			if (!m_bInitialized)
			{
				throw new Exception("Network must first be initialized.");
			}
			if (m_oProtocolType == ProtocolType.Tcp)
			{
				// The TCP path leaves m_bConnected unchanged; ConnectResult and SessionTerminated
				// report the outcome.
				if (m_oPingThread != null)
				{
					m_oPingThread.Abort();
					m_oPingThread = null;
				}
				if (m_bSearchingForGames)
				{
					CancelGameSearch();
				}
				if (m_nConnectHandle != 0)
				{
					CancelGameJoin();
				}
				m_oPeerObject.TerminateSession(null);
				return;
			}
			if (m_oProtocolType == ProtocolType.Udp)
			{
				// The type 7 notice goes first, while m_bConnected and the socket are still in
				// place for SendMsg; it is not guaranteed, since the ACK thread is stopped right
				// after.
				if (m_oUs != null)
				{
					DSNetworkPacket oPacket = new DSNetworkPacket(7L, m_oUs.SocketID);
					oPacket.SystemMessage = true;
					SendMsg(oPacket);
				}

				if (m_oBlockedUDPDataReceiving != null)
				{
					m_oBlockedUDPDataReceiving.Abort();
					m_oBlockedUDPDataReceiving = null;
				}
				if (m_oUDP_ACKCheck != null)
				{
					m_oUDP_ACKCheck.Abort();
					m_oUDP_ACKCheck = null;
				}
				if (m_oPingThread != null)
				{
					m_oPingThread.Abort();
					m_oPingThread = null;
				}

				// m_bConnected is cleared before the sockets close, so later SendMsg calls throw
				// instead of using a closed socket; the player list is kept.
				m_bConnected = false;
				if (m_oUDPClient != null)
				{
					m_oUDPClient.Close();
					m_oUDPClient = null;
				}
				if (m_oUDPServer != null)
				{
					m_oUDPServer.Close();
					m_oUDPServer = null;
				}
				m_oIEndPoint = null;
			}
		}
		/// <summary>
		/// Throws when no search is running; on UDP it only clears the flag.
		/// </summary>
		public void CancelGameSearch()
		{
			if (!m_bSearchingForGames)
			{
				throw new Exception("No game search currently in progress.");
			}
			if (m_oProtocolType == ProtocolType.Tcp && m_nFindHostHandle != 0)
			{
				m_oPeerObject.CancelAsyncOperation(m_nFindHostHandle);
			}
			m_bSearchingForGames = false;
		}
		/// <summary>
		/// Does nothing when no connect handle is held; the handle is not cleared here.
		/// </summary>
		public void CancelGameJoin()
		{
			if (m_nConnectHandle != 0)
			{
				m_oPeerObject.CancelAsyncOperation(m_nConnectHandle);
			}
		}
		/// <summary>
		/// Stamps the same start counter on every player, ourselves included, then sends one type 0
		/// request carrying our socket ID as a string; each reply computes its own round trip from
		/// that start. Does nothing before we have an identity.
		/// </summary>
		public void PingAllPlayers()
		{
			DSNetworkPacket oPacket = null;
			DSNetworkPlayer oPlayer = null;
			long nStartCounter = 0L;

			if (m_oUs != null && m_oPlayerList != null)
			{
				nStartCounter = DSMisc.GetQueryPerformanceCounter();
				for (int nIndex = 0; nIndex < m_oPlayerList.Count; nIndex++)
				{
					oPlayer = (DSNetworkPlayer)m_oPlayerList.GetByIndex(nIndex);
					oPlayer.PingStartCounter = nStartCounter;
					oPlayer.PingStopCounter = 0L;
				}

				oPacket = new DSNetworkPacket(0L, m_oUs.SocketID.ToString());
				oPacket.SystemMessage = true;
				SendMsg(oPacket);

				m_oDebug.WriteToDebug(2L, "Sending ping request to all");
			}
		}
		/// <summary>
		/// Sleeps before each ping, so the first goes out one interval after the thread starts. The
		/// interval is read on each pass: 3 gives 3000 ms, 0.5 gives 500 ms, and 0 gives 15000 ms.
		/// Runs until the thread is aborted.
		/// </summary>
		public void PingLoop()
		{
			while (true)
			{
				if (m_nSecondsBetweenPings == 0d)
				{
					Thread.Sleep(15000);
				}
				else
				{
					Thread.Sleep((int)(m_nSecondsBetweenPings * 1000d));
				}

				m_oDebug.WriteToDebug(2L, "PingAllPlayers");
				PingAllPlayers();
			}
		}
		private void ConnectResult(object sender, ConnectCompleteEventArgs e)
		{
			// Connected only on Success; the description is the code's name from
			// MSDXPlayResultCodeToString.
			m_bConnected = (e.Message.ResultCode == ResultCode.Success);
			Connection(e.Message.ResultCode, MSDXPlayResultCodeToString(e.Message.ResultCode), m_bConnected);
		}
		public DSNetworkPlayer GetPlayer(long nSocketID)
		{
			DSNetworkPlayer oPlayer = null;

			try
			{
				// Callers treat a null result as an unknown player.
				oPlayer = (DSNetworkPlayer)m_oPlayerList.GetByKey(nSocketID);
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Network.GetPlayer Failed.", oEx);
			}

			return oPlayer;
		}
		/// <summary>
		/// Adds a player under the list lock, so two threads adding the same socket ID create one
		/// entry. A duplicate returns null and raises no callback; a new entry is filled in,
		/// recorded as us or as host, and announced after the lock is released.
		/// </summary>
		private DSNetworkPlayer AddPlayer(long nSocketID, string sPlayerName, bool bIsHost, bool bIsMe)
		{
			bool bAdded = false;
			DSNetworkPlayer oPlayer = null;

			lock (m_oPlayerList)
			{
				if (!m_oPlayerList.ContainsKey(nSocketID))
				{
					oPlayer = new DSNetworkPlayer();
					m_oPlayerList.Add(nSocketID, oPlayer);
					bAdded = true;
				}
			}

			if (bAdded)
			{
				oPlayer.JoinTime = DSMisc.GetQueryPerformanceCounter();
				oPlayer.SocketID = nSocketID;
				oPlayer.Name = sPlayerName;
				oPlayer.IAmHost = bIsHost;
				oPlayer.IsMe = bIsMe;

				if (oPlayer.IsMe)
				{
					m_oUs = oPlayer;
				}
				if (m_odDelegate_PlayerJoined != null)
				{
					m_odDelegate_PlayerJoined(oPlayer, oPlayer.IsMe);
				}
				if (oPlayer.IAmHost)
				{
					m_oPlayerWhoIsHost = oPlayer;
				}
			}

			return oPlayer;
		}
		/// <summary>
		/// Removes a player and raises PlayerQuit. If the player was us or the host, the session is
		/// over and every remaining player is removed too. Example: with host 1, us 2 and player 3,
		/// removing 1 clears the host, then removing 2 clears m_oUs and removes 3; later calls for
		/// keys already gone find no player and stop.
		/// </summary>
		private void RemovePlayer(long nSocketID)
		{
			DSNetworkPlayer oPlayer = null;
			DSNetworkGuarenteedPacket oUnACKedPacket = null;
			DSSortedList oPlayersCopy = null;
			bool bRemoveEveryone = false;

			lock (m_oPlayerList)
			{
				oPlayer = (DSNetworkPlayer)m_oPlayerList.GetByKey(nSocketID);
				m_oPlayerList.Remove(nSocketID);
			}
			// A broadcast waits no longer on a player who has left
			lock (m_oUDPUnACKedGuarenteedPackets)
			{
				// Un-ACKed packets waiting on the leaver stop waiting for it, and a packet waiting
				// on no one else is dropped.
				for (int nIndex = 0; nIndex < m_oUDPUnACKedGuarenteedPackets.Count; nIndex++)
				{
					oUnACKedPacket = (DSNetworkGuarenteedPacket)m_oUDPUnACKedGuarenteedPackets.GetByIndex(nIndex);
					if (oUnACKedPacket.SocketIDsToACK.Contains(nSocketID))
					{
						oUnACKedPacket.SocketIDsToACK.Remove(nSocketID);
						if (oUnACKedPacket.SocketIDsToACK.Count == 0)
						{
							// Post-decrement steps back so the entry shifted into this slot is
							// still examined.
							m_oUDPUnACKedGuarenteedPackets.RemoveAt(nIndex--);
						}
					}
				}
			}

			if (oPlayer != null)
			{
				if (m_oUs != null && m_oUs.SocketID == nSocketID)
				{
					m_oUs = null;
					bRemoveEveryone = true;
				}
				if (m_oPlayerWhoIsHost != null && m_oPlayerWhoIsHost.SocketID == nSocketID)
				{
					m_oPlayerWhoIsHost = null;
					bRemoveEveryone = true;
				}

				if (m_odDelegate_PlayerQuit != null)
				{
					m_odDelegate_PlayerQuit(oPlayer);
				}

				if (bRemoveEveryone)
				{
					lock (m_oPlayerList)
					{
						oPlayersCopy = m_oPlayerList.Clone();
					}
					for (int nIndex = 0; nIndex < oPlayersCopy.Count; nIndex++)
					{
						RemovePlayer((long)oPlayersCopy.GetKey(nIndex));
					}
				}
			}
		}
		/// <summary>
		/// Throws unless initialized and connected. TCP terminates the DirectPlay session; UDP only
		/// clears m_bConnected, so later sends throw while threads and sockets stay until QuitGame.
		/// </summary>
		public void CloseNetwork()
		{
			if (!m_bInitialized)
			{
				throw new Exception("Network must first be initialized to be closed.");
			}
			if (!m_bConnected)
			{
				throw new Exception("Network must first be connected to be closed.");
			}
			if (m_oProtocolType == ProtocolType.Tcp)
			{
				m_oPeerObject.TerminateSession(null);
			}
			m_bConnected = false;
		}
		/// <summary>
		/// Passes false so the packet keeps its MessageID and the receiver can recognise the copy.
		/// </summary>
		private void ReSendMsg(DSNetworkPacket oPacket)
		{
			SendMsg(false, null, oPacket);
		}
		/// <summary>
		/// Core send for both transports. It numbers the packet, addresses it and records it for
		/// resending when guaranteed, then sends it: the host to each remote endpoint or one
		/// target, a client to the host's endpoint, TCP through the DirectPlay peer. All failures
		/// are rethrown wrapped.
		/// </summary>
		private void SendMsg(bool bAlwaysAssignID, DSNetworkPlayer oTargetPlayer, DSNetworkPacket oPacket)
		{
			byte[] oaPacketBytes = null;
			int nResult = 0;
			DSSortedList oPlayersCopy = null;
			DSNetworkPlayer oPlayer = null;
			DSNetworkGuarenteedPacket oGuarenteedPacket = null;

			try
			{
				// Example: with the counter at 5, a new packet gets ID 5 and the counter becomes
				// 6; a resend of it keeps 5.
				if (oPacket.MessageID == 0L || bAlwaysAssignID)
				{
					oPacket.MessageID = m_nUDPNextUniqueGuarenteedMessageID++;
				}

				m_oDebug.WriteToDebug(2L, "SendMsg: Type(" + oPacket.MsgType +
					") ID(" + oPacket.MessageID.ToString() +
					", Only if guarenteed, Guarentted = " + oPacket.GuarenteedDelivery.ToString() +
					") System Msg(" + oPacket.SystemMessage +
					") SendTo:" + oPacket.SocketIDToSendTo.ToString());

				if (m_bConnected)
				{
					if (m_oProtocolType == ProtocolType.Udp)
					{
						// Stamps our socket ID; before we have one, only system messages such as
						// the join request may be sent.
						if (m_oUs != null)
						{
							oPacket.SocketIDSentFrom = m_oUs.SocketID;
						}
						else if (!oPacket.SystemMessage)
						{
							m_oDebug.WriteToDebug(4L, "Unable to send message of type " + oPacket.MsgType.ToString() + " because we have no self identifier.");
							throw new Exception("Unable to send message of type " + oPacket.MsgType.ToString() + " because we have no self identifier.");
						}

						// An explicit target sets the packet's address; otherwise an address
						// already in the packet, as in an ACK, is resolved to a player.
						if (oTargetPlayer != null)
						{
							m_oDebug.WriteToDebug(3L, "The target player(2) is " + oTargetPlayer.Name);
							oPacket.SocketIDToSendTo = oTargetPlayer.SocketID;
						}
						else if (oPacket.SocketIDToSendTo != 0L)
						{
							oTargetPlayer = (DSNetworkPlayer)m_oPlayerList.GetByKey(oPacket.SocketIDToSendTo);
							if (oTargetPlayer == null)
							{
								m_oDebug.WriteToDebug(3L, "The target player(2) is SocketID " + oPacket.SocketIDToSendTo.ToString());
								// On the host, a packet addressed to a player who has left is
								// dropped and its un-ACKed record removed, which stops resends to
								// that player; a client still sends it to the host.
								if (m_bIAmTheHost)
								{
									lock (m_oUDPUnACKedGuarenteedPackets)
									{
										m_oUDPUnACKedGuarenteedPackets.Remove(oPacket.MessageID);
									}
									return;
								}
							}
							else
							{
								m_oDebug.WriteToDebug(3L, "The target player(2) is " + oTargetPlayer.Name);
							}
						}
						else
						{
							m_oDebug.WriteToDebug(3L, "The target player is null");
							if (oPacket.MsgType == 6L)
							{
								m_oDebug.WriteToDebug(3L, "Can't ACK!!");
							}
						}

						// Guaranteed packets are recorded for the ACK thread, including the join
						// request sent before we have an identity.
						if (oPacket.GuarenteedDelivery && (m_oUs == null || oPacket.SocketIDSentFrom == m_oUs.SocketID))
						{
							m_oDebug.WriteToDebug(3L, "Add MessageID " + m_nUDPNextUniqueGuarenteedMessageID.ToString() + " ACK request since this is a guarenteed packet");
							oGuarenteedPacket = new DSNetworkGuarenteedPacket();
							oGuarenteedPacket.Packet = oPacket;
							oGuarenteedPacket.TimeLastSent = DSMisc.GetQueryPerformanceCounter();
							// A host broadcast waits for an ACK from each remote player that has
							// an endpoint.
							if (m_bIAmTheHost && oTargetPlayer == null)
							{
								lock (m_oPlayerList)
								{
									for (int nIndex = 0; nIndex < m_oPlayerList.Count; nIndex++)
									{
										oPlayer = (DSNetworkPlayer)m_oPlayerList.GetByIndex(nIndex);
										if (!oPlayer.IsMe && oPlayer.UDPEndPoint != null)
										{
											oGuarenteedPacket.SocketIDsToACK.Add(oPlayer.SocketID);
										}
									}
								}
							}
							// The ACK thread resends and the receiving thread removes from this list under its lock
							lock (m_oUDPUnACKedGuarenteedPackets)
							{
								// A resend reuses its MessageID, so it finds its record already
								// present and keeps that record's pending ACK set.
								if (!m_oUDPUnACKedGuarenteedPackets.ContainsKey(oPacket.MessageID))
								{
									m_oUDPUnACKedGuarenteedPackets.Add(oPacket.MessageID, oGuarenteedPacket);
								}
							}
						}
						else
						{
							m_oDebug.WriteToDebug(3L, "Message not guarenteed: Guarenteed(" + oPacket.GuarenteedDelivery.ToString() +
								") CrntMsgID(" + oPacket.MessageID.ToString() +
								") UsIsNull(" + (m_oUs == null).ToString() +
								") ScktIDFrm(" + oPacket.SocketIDSentFrom.ToString() + ")");
						}

						oaPacketBytes = oPacket.GetPacketByteArray();
						// The 60000-byte limit keeps every packet within the 65500-byte receive
						// buffer.
						if (oaPacketBytes.Length > 60000)
						{
							m_oDebug.WriteToDebug(3L, "Error, stream to big!");
							throw new Exception("Error, stream to big!");
						}

						// The host sends a separate datagram to each remote endpoint, or only to
						// the target; a client's packets go to the host, whose receive path relays
						// them.
						if (m_bIAmTheHost)
						{
							m_oDebug.WriteToDebug(3L, "Sending from host");
							lock (m_oPlayerList)
							{
								oPlayersCopy = m_oPlayerList.Clone();
							}
							for (int nIndex = 0; nIndex < oPlayersCopy.Count; nIndex++)
							{
								oPlayer = (DSNetworkPlayer)oPlayersCopy.GetByIndex(nIndex);
								if (!oPlayer.IsMe && oPlayer.UDPEndPoint != null &&
									(oTargetPlayer == null || oTargetPlayer.SocketID == oPlayer.SocketID))
								{
									nResult = m_oUDPServer.SendTo(oaPacketBytes, oaPacketBytes.Length, SocketFlags.None, oPlayer.UDPEndPoint);
									m_oDebug.WriteToDebug(4L, "Sent to " + oPlayer.Name + " with error code of " + nResult.ToString());
								}
								else
								{
									m_oDebug.WriteToDebug(4L, "Did not send to " + oPlayer.Name +
										".  IsMe:" + oPlayer.IsMe.ToString() +
										" PlrSocketID:" + oPlayer.SocketID.ToString());
									if (oPlayer.UDPEndPoint == null)
									{
										m_oDebug.WriteToDebug(5L, "UDP End Point is null");
									}
									if (oTargetPlayer == null)
									{
										m_oDebug.WriteToDebug(5L, "Target Player End Point is null");
									}
									else
									{
										m_oDebug.WriteToDebug(5L, "Target Player SocketID:" + oTargetPlayer.SocketID.ToString());
									}
								}
							}
						}
						else
						{
							m_oDebug.WriteToDebug(3L, "Sending from client");
							nResult = m_oUDPClient.SendTo(oaPacketBytes, oaPacketBytes.Length, SocketFlags.None, m_oIEndPoint);
							m_oDebug.WriteToDebug(3L, "Done Sending, nError = " + nResult.ToString());
						}
					}
					else if (m_oProtocolType == ProtocolType.Tcp)
					{
						try
						{
							if (!IsInitialized)
							{
								throw new Exception("No network connections were found.  Peer object is closed.");
							}

							// Target 0 sends to all players in the DirectPlay session; errors on
							// this path are shown with DSMisc.ShowErrors and not rethrown.
							if (oTargetPlayer == null)
							{
								m_oPeerObject.SendTo(0, oPacket.GetPacketDX(), 0, SendFlags.Guaranteed);
							}
							else
							{
								m_oPeerObject.SendTo((int)oTargetPlayer.SocketID, oPacket.GetPacketDX(), 0, SendFlags.Guaranteed);
							}
						}
						catch (Exception oTCPEx)
						{
							DSMisc.ShowErrors(oTCPEx);
						}
					}
				}
				else
				{
					m_oDebug.WriteToDebug(3L, "Unable to send a message before the connection is established.");
					throw new Exception("Unable to send a message before the connection is established.");
				}
			}
			catch (Exception oEx)
			{
				// Every failure, including sending before connecting, reaches the caller wrapped
				// in one exception.
				throw new Exception("IxtaLia.Network.SendMsg Failed.", oEx);
			}
		}
		/// <summary>
		/// Public overloads always assign a new MessageID, so a packet object sent twice goes out
		/// as two separate messages.
		/// </summary>
		public void SendMsg(DSNetworkPlayer oTargetPlayer, DSNetworkPacket oPacket)
		{
			SendMsg(true, oTargetPlayer, oPacket);
		}
		public void SendMsg(DSNetworkPacket oPacket)
		{
			SendMsg(true, null, oPacket);
		}
		/// <summary>
		/// Convenience overloads build a packet from a message type and up to five parameters and
		/// send it to everyone.
		/// </summary>
		public void SendMsg(long nMsgType)
		{
			DSNetworkPacket oPacket = null;

			try
			{
				oPacket = new DSNetworkPacket(nMsgType);
				SendMsg(oPacket);
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Network.SendMsg Failed.", oEx);
			}
		}
		public void SendMsg(long nMsgType, object oParam1)
		{
			DSNetworkPacket oPacket = null;

			try
			{
				oPacket = new DSNetworkPacket(nMsgType, oParam1);
				SendMsg(oPacket);
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Network.SendMsg Failed.", oEx);
			}
		}
		public void SendMsg(long nMsgType, object oParam1, object oParam2)
		{
			DSNetworkPacket oPacket = null;

			try
			{
				oPacket = new DSNetworkPacket(nMsgType, oParam1, oParam2);
				SendMsg(oPacket);
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Network.SendMsg Failed.", oEx);
			}
		}
		public void SendMsg(long nMsgType, object oParam1, object oParam2, object oParam3)
		{
			DSNetworkPacket oPacket = null;

			try
			{
				oPacket = new DSNetworkPacket(nMsgType, oParam1, oParam2, oParam3);
				SendMsg(oPacket);
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Network.SendMsg Failed.", oEx);
			}
		}
		public void SendMsg(long nMsgType, object oParam1, object oParam2, object oParam3, object oParam4)
		{
			DSNetworkPacket oPacket = null;

			try
			{
				oPacket = new DSNetworkPacket(nMsgType, oParam1, oParam2, oParam3, oParam4);
				SendMsg(oPacket);
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Network.SendMsg Failed.", oEx);
			}
		}
		public void SendMsg(long nMsgType, object oParam1, object oParam2, object oParam3, object oParam4, object oParam5)
		{
			DSNetworkPacket oPacket = null;

			try
			{
				oPacket = new DSNetworkPacket(nMsgType, oParam1, oParam2, oParam3, oParam4, oParam5);
				SendMsg(oPacket);
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Network.SendMsg Failed.", oEx);
			}
		}
		/// <summary>
		/// The same overloads, addressed to one player.
		/// </summary>
		public void SendMsg(DSNetworkPlayer oTargetPlayer, long nMsgType)
		{
			DSNetworkPacket oPacket = null;

			try
			{
				oPacket = new DSNetworkPacket(nMsgType);
				SendMsg(oTargetPlayer, oPacket);
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Network.SendMsg Failed.", oEx);
			}
		}
		public void SendMsg(DSNetworkPlayer oTargetPlayer, long nMsgType, object oParam1)
		{
			DSNetworkPacket oPacket = null;

			try
			{
				oPacket = new DSNetworkPacket(nMsgType, oParam1);
				SendMsg(oTargetPlayer, oPacket);
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Network.SendMsg Failed.", oEx);
			}
		}
		public void SendMsg(DSNetworkPlayer oTargetPlayer, long nMsgType, object oParam1, object oParam2)
		{
			DSNetworkPacket oPacket = null;

			try
			{
				oPacket = new DSNetworkPacket(nMsgType, oParam1, oParam2);
				SendMsg(oTargetPlayer, oPacket);
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Network.SendMsg Failed.", oEx);
			}
		}
		public void SendMsg(DSNetworkPlayer oTargetPlayer, long nMsgType, object oParam1, object oParam2, object oParam3)
		{
			DSNetworkPacket oPacket = null;

			try
			{
				oPacket = new DSNetworkPacket(nMsgType, oParam1, oParam2, oParam3);
				SendMsg(oTargetPlayer, oPacket);
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Network.SendMsg Failed.", oEx);
			}
		}
		public void SendMsg(DSNetworkPlayer oTargetPlayer, long nMsgType, object oParam1, object oParam2, object oParam3, object oParam4)
		{
			DSNetworkPacket oPacket = null;

			try
			{
				oPacket = new DSNetworkPacket(nMsgType, oParam1, oParam2, oParam3, oParam4);
				SendMsg(oTargetPlayer, oPacket);
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Network.SendMsg Failed.", oEx);
			}
		}
		public void SendMsg(DSNetworkPlayer oTargetPlayer, long nMsgType, object oParam1, object oParam2, object oParam3, object oParam4, object oParam5)
		{
			DSNetworkPacket oPacket = null;

			try
			{
				oPacket = new DSNetworkPacket(nMsgType, oParam1, oParam2, oParam3, oParam4, oParam5);
				SendMsg(oTargetPlayer, oPacket);
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Network.SendMsg Failed.", oEx);
			}
		}
		/// <summary>
		/// DirectPlay PlayerCreated handler: builds our player entry from DirectPlay's peer
		/// information, sets m_oUs for the local player and the host reference for the host, and
		/// raises PlayerJoined. Errors go to the error callback or ShowErrors instead of being
		/// thrown.
		/// </summary>
		public virtual void PlayerJoined(object sender, PlayerCreatedEventArgs e)
		{
			PlayerInformation oPlayerInfo;
			DSNetworkPlayer oPlayer = null;

			try
			{
				oPlayerInfo = m_oPeerObject.GetPeerInformation(e.Message.PlayerID);

				oPlayer = new DSNetworkPlayer();
				oPlayer.SocketID = e.Message.PlayerID;
				oPlayer.Name = oPlayerInfo.Name;
				oPlayer.IAmHost = oPlayerInfo.Host;
				oPlayer.IsMe = oPlayerInfo.Local;

				lock (m_oPlayerList)
				{
					m_oPlayerList.Add(oPlayer.SocketID, oPlayer);
				}

				if (oPlayerInfo.Local)
				{
					m_oUs = oPlayer;
				}
				if (m_odDelegate_PlayerJoined != null)
				{
					m_odDelegate_PlayerJoined(oPlayer, oPlayerInfo.Local);
				}
				if (oPlayer.IAmHost)
				{
					m_oPlayerWhoIsHost = oPlayer;
				}
			}
			catch (Exception oEx)
			{
				if (m_odDelegate_Error == null)
				{
					DSMisc.ShowErrors(new Exception("IxtaLia.Network.PlayerJoined Failed.", oEx));
				}
				else
				{
					m_odDelegate_Error(new Exception("IxtaLia.Network.PlayerJoined Failed.", oEx));
				}
			}
		}
		/// <summary>
		/// DirectPlay PlayerDestroyed handler: removes the entry under the list lock and raises
		/// PlayerQuit; errors are reported rather than thrown.
		/// </summary>
		public virtual void PlayerQuit(object sender, PlayerDestroyedEventArgs e)
		{
			DSNetworkPlayer oPlayer = null;

			try
			{
				lock (m_oPlayerList)
				{
					oPlayer = GetPlayer(e.Message.PlayerID);
					m_oPlayerList.Remove(oPlayer.SocketID);
				}

				if (m_odDelegate_PlayerQuit != null)
				{
					m_odDelegate_PlayerQuit(oPlayer);
				}
			}
			catch (Exception oEx)
			{
				if (m_odDelegate_Error == null)
				{
					DSMisc.ShowErrors(new Exception("IxtaLia.Network.PlayerQuit Failed.", oEx));
				}
				else
				{
					m_odDelegate_Error(new Exception("IxtaLia.Network.PlayerQuit Failed.", oEx));
				}
			}
		}
		/// <summary>
		/// DirectPlay HostMigrated handler: updates host flags on every player, then passes the new
		/// host's entry to the callback.
		/// </summary>
		public virtual void HostMigrated(object sender, HostMigratedEventArgs e)
		{
			DSNetworkPlayer oNewHost = null;

			try
			{
				UpdateTCPIPHostAfterMigration(e.Message.NewHostID);
				oNewHost = GetPlayer(e.Message.NewHostID);

				if (m_odDelegate_HostMigrated != null)
				{
					m_odDelegate_HostMigrated(oNewHost);
				}
			}
			catch (Exception oEx)
			{
				if (m_odDelegate_Error == null)
				{
					DSMisc.ShowErrors(new Exception("IxtaLia.Network.HostMigrated Failed.", oEx));
				}
				else
				{
					m_odDelegate_Error(new Exception("IxtaLia.Network.HostMigrated Failed.", oEx));
				}
			}
		}
		/// <summary>
		/// Passes a packet to the game unless it came from our own socket ID; the sender's entry
		/// may be null for an unknown ID.
		/// </summary>
		public virtual void DataReceived(long nSenderSocketID, DSNetworkPacket oPacket)
		{
			DSNetworkPlayer oSendingPlayer = null;

			try
			{
				if (m_oUs == null || nSenderSocketID != m_oUs.SocketID)
				{
					oSendingPlayer = GetPlayer(nSenderSocketID);
					if (m_odDelegate_DataReceived != null)
					{
						m_odDelegate_DataReceived(oSendingPlayer, oPacket);
					}
				}
			}
			catch (Exception oEx)
			{
				if (m_odDelegate_Error == null)
				{
					DSMisc.ShowErrors(new Exception("IxtaLia.Network.DataReceived Failed.", oEx));
				}
				else
				{
					m_odDelegate_Error(new Exception("IxtaLia.Network.DataReceived Failed.", oEx));
				}
			}
		}
		/// <summary>
		/// Overload used by UDPInternalDataReceived, which has already resolved and checked the
		/// sender.
		/// </summary>
		public virtual void DataReceived(DSNetworkPlayer oSendingPlayer, DSNetworkPacket oPacket)
		{
			if (m_odDelegate_DataReceived != null)
			{
				m_odDelegate_DataReceived(oSendingPlayer, oPacket);
			}
		}
		/// <summary>
		/// Passes DirectPlay's termination code to the game; handler errors are reported rather
		/// than thrown.
		/// </summary>
		public virtual void SessionTerminated(object sender, SessionTerminatedEventArgs e)
		{
			try
			{
				if (m_odDelegate_SessionTerminated != null)
				{
					m_odDelegate_SessionTerminated(e.Message.ResultCode);
				}
			}
			catch (Exception oEx)
			{
				if (m_odDelegate_Error == null)
				{
					DSMisc.ShowErrors(new Exception("IxtaLia.Network.SessionTerminated Failed.", oEx));
				}
				else
				{
					m_odDelegate_Error(new Exception("IxtaLia.Network.SessionTerminated Failed.", oEx));
				}
			}
		}
		/// <summary>
		/// Overridable hooks that raise the registered callback when one exists.
		/// </summary>
		public virtual void Connection(ResultCode oCode, string sDescription, bool bConnectionSuccessful)
		{
			if (m_odDelegate_Connection != null)
			{
				m_odDelegate_Connection(oCode, sDescription, bConnectionSuccessful);
			}
		}
		public virtual void GameListUpdate(FindHostsResponseInformation oGameInfo)
		{
			if (m_odDelegate_GameListUpdate != null)
			{
				m_odDelegate_GameListUpdate(oGameInfo);
			}
		}
		public virtual void CanceledGameSearch()
		{
			if (m_odDelegate_CanceledGameSearch != null)
			{
				m_odDelegate_CanceledGameSearch();
			}
		}
		/// <summary>
		/// Registration adds with +=, so registering the same handler twice makes it run twice.
		/// </summary>
		public void RegisterDelegate_PlayerJoined(CallbackPlayerJoined odPlayerJoined)
		{
			try
			{
				m_odDelegate_PlayerJoined += odPlayerJoined;
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.GameEngine.RegisterDelegate_PlayerJoined Failed.", oEx);
			}
		}
		public void RegisterDelegate_PlayerQuit(CallbackPlayerQuit odPlayerQuit)
		{
			try
			{
				m_odDelegate_PlayerQuit += odPlayerQuit;
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.GameEngine.RegisterDelegate_PlayerQuit Failed.", oEx);
			}
		}
		public void RegisterDelegate_HostMigrated(CallbackHostMigrated odHostMigrated)
		{
			try
			{
				m_odDelegate_HostMigrated += odHostMigrated;
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.GameEngine.RegisterDelegate_HostMigrated Failed.", oEx);
			}
		}
		public void RegisterDelegate_DataReceived(CallbackDataReceived odDataReceived)
		{
			try
			{
				m_odDelegate_DataReceived += odDataReceived;
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.GameEngine.RegisterDelegate_DataReceived Failed.", oEx);
			}
		}
		public void RegisterDelegate_SessionTerminated(CallbackSessionTerminated odSessionTerminated)
		{
			try
			{
				m_odDelegate_SessionTerminated += odSessionTerminated;
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.GameEngine.RegisterDelegate_SessionTerminated Failed.", oEx);
			}
		}
		public void RegisterDelegate_Connection(CallbackConnection odConnection)
		{
			m_odDelegate_Connection += odConnection;
		}
		public void RegisterDelegate_Error(CallbackError odError)
		{
			try
			{
				m_odDelegate_Error += odError;
			}
			catch (Exception oEx)
			{
				throw new Exception("IxtaLia.Input.RegisterDelegate_Error Failed.", oEx);
			}
		}
		public void RegisterDelegate_GameListUpdate(CallbackGameListUpdate odGameListUpdate)
		{
			m_odDelegate_GameListUpdate += odGameListUpdate;
		}
		public void RegisterDelegate_CanceledGameSearch(CallbackCanceledGameSearch odCanceledGameSearch)
		{
			m_odDelegate_CanceledGameSearch += odCanceledGameSearch;
		}


		public int DefaultPort
		{
			get { return m_nDefaultPort; }
			set { m_nDefaultPort = value; }
		}
		/// <summary>
		/// True only while a DirectPlay peer exists, so always false on UDP; the TCP branch of
		/// SendMsg checks it before sending.
		/// </summary>
		public bool IsInitialized
		{
			get { return m_oPeerObject != null; }
		}
		public DSSortedList Players
		{
			get { return m_oPlayerList; }
		}
		/// <summary>
		/// Reads m_oUs, so it needs a local player and fails before one is assigned.
		/// </summary>
		public virtual bool IAmTheHost
		{
			get { return m_oUs.IAmHost; }
		}
		/// <summary>
		/// Also needs m_oUs to be set.
		/// </summary>
		public long LocalSocketID
		{
			get { return m_oUs.SocketID; }
		}
		public DSNetworkPlayer Me
		{
			get { return m_oUs; }
		}
		public Address Address
		{
			get { return m_oOurAddress; }
		}
		public bool SearchingForGames
		{
			get { return m_bSearchingForGames; }
		}
		public double SecondsBetweenPings
		{
			get { return m_nSecondsBetweenPings; }
			set { m_nSecondsBetweenPings = value; }
		}
		public DSNetworkPlayer PlayerWhoIsHost
		{
			get { return m_oPlayerWhoIsHost; }
		}
		public bool Connected
		{
			get { return m_bConnected; }
		}
		public bool DebugMode
		{
			get { return m_oDebug.DebugMode; }
			set
			{
				// The log header is written only when debug mode switches from off to on.
				if (!m_oDebug.DebugMode && value)
				{
					m_oDebug.WriteToDebug(value, 0L, "\r\n\r\nStarting Debug Log File For DSNetworkWrapper\r\n--------------------------------------------");
				}
				m_oDebug.DebugMode = value;
			}
		}
		public string DebugPath
		{
			get { return m_oDebug.DebugPath; }
			set
			{
				// While debugging, switching off and on again writes the header into the newly
				// chosen file.
				m_oDebug.DebugPath = value;
				if (m_oDebug.DebugMode)
				{
					DebugMode = false;
					DebugMode = true;
				}
			}
		}
		/// <summary>
		/// Smallest last round trip among remote players that have a measured ping, or -1 when none
		/// has; for example, pings of 0.08 and 0.05 seconds give 0.05.
		/// </summary>
		public double Latency
		{
			get
			{
				DSNetworkPlayer oPlayer = null;
				DSSortedList oPlayersCopy = null;
				double nLatency = -1d;

				lock (m_oPlayerList)
				{
					oPlayersCopy = m_oPlayerList.Clone();
				}
				for (int nIndex = 0; nIndex < oPlayersCopy.Count; nIndex++)
				{
					oPlayer = (DSNetworkPlayer)oPlayersCopy.GetByIndex(nIndex);
					if (!oPlayer.IsMe && oPlayer.LastPingInSeconds > 0d)
					{
						if (nLatency == -1d)
						{
							nLatency = oPlayer.LastPingInSeconds;
						}
						else
						{
							nLatency = Math.Min(oPlayer.LastPingInSeconds, nLatency);
						}
					}
				}

				return nLatency;
			}
		}
	}
}
