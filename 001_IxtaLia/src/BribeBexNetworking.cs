using System;
using System.Net;

using Microsoft.DirectX.DirectPlay;
namespace IxtaLia {
	/// <summary>
	/// Holds one found session, for listing in a session browser.
	/// </summary>
	public struct FindHostsResponseInformation {
		public int LastFoundTime;
		public Microsoft.DirectX.DirectPlay.ApplicationDescription ApplicationDesc;
		public Microsoft.DirectX.DirectPlay.Address sender;
		public Microsoft.DirectX.DirectPlay.Address device;
		public int RoundTripLatencyMs;

		public override string ToString() {
			// A MaxPlayers of 0 means no player cap, so only the current count is shown.
			if (ApplicationDesc.MaxPlayers > 0) {
				//Full
				return ApplicationDesc.SessionName + " (" + ApplicationDesc.CurrentPlayers + "/" + ApplicationDesc.MaxPlayers + ") (" + RoundTripLatencyMs + "ms)";
			} //End if
			//Open
			return ApplicationDesc.SessionName + " (" + ApplicationDesc.CurrentPlayers + ") (" + RoundTripLatencyMs + "ms)";
		} //End ToString
	} //End FindHostsResponseInformation

	public class DSNetworkPlayer {
		private string	m_sName = "";
		/// <summary>
		/// -1 means no socket has been assigned yet.
		/// </summary>
		private long	m_nSocketID = -1;
		private bool	m_bIAmHost = false;
		private bool	m_bIsMe = false;
		private double	m_nLastPingInSeconds = 0;
		private long	m_nLastPingTime = 0;
		/// <summary>
		/// This is recorded locally, so it can differ from the join time the player reports.
		/// </summary>
		private long    m_nJoinTime = 0; //This is the time that the pinger determined that this person joined the room, which is different from what the person will tell you...
		private long	m_nLastMsgTime = 0;
		/// <summary>
		/// Start and stop are tick counts. Their difference gives the round trip of the last ping.
		/// </summary>
		private long	m_nPingStartCounter = 0;	//Represents the time in Ticks that we last sent a ping
		private long	m_nPingStopCounter = 0; //Represents the time in Ticks that the sent ping things we're responding to us is...
		private System.Net.EndPoint m_oUDPEndPoint;
		
		//Our Obsolete Packet Tracker, to make sure we don't take too many messages out of order
		private DSNetworkObsoletePacketTracker m_oObsoletePacketTracker = new DSNetworkObsoletePacketTracker();
		/// <summary>
		/// Per the comment above, 0 marks this user as a server, so a client's first real message
		/// ID has to be above 0.
		/// </summary>
		private long	m_nHighestMessageIDReceived = 0; //0 designates this user is a SERVER
		private long	m_nNumberOfMessagesRecieved = 0; //This includes ACKs and PINGs and LOGONs and REQUESTs, pretty much anything from a user


		public DSNetworkPlayer() {
		} //End DSNetworkPlayer

		#region Properties...
		public string Name {
			get {
				return m_sName;
			}
			set {
				m_sName = value;
			}
		} //End Name

		public long SocketID {
			get {
				return m_nSocketID;
			}
			set {
				m_nSocketID = value;
			}
		} //End SocketID

		public bool IAmHost {
			get {
				return m_bIAmHost;
			}
			set {
				m_bIAmHost = value;
			}
		} //End IAmHost

		public bool IsMe {
			get {
				return m_bIsMe;
			}
			set {
				m_bIsMe = value;
			}
		} //End IsMe

		public double LastPingInSeconds {
			get {
				return m_nLastPingInSeconds;
			}
			set {
				m_nLastPingInSeconds = value;
			}
		} //End LastPingInSeconds

		public long LastPingTime {
			get {
				return m_nLastPingTime;
			}
			set {
				m_nLastPingTime = value;
			}
		} //End LastPingTime

		public long JoinTime {
			get {
				return m_nJoinTime;
			}
			set {
				m_nJoinTime = value;
			}
		} //End JoinTime

		public long LastMsgTime {
			get {
				return m_nLastMsgTime;
			}
			set {
				m_nLastMsgTime = value;
			}
		} //End LastMsgTime

		public long PingStartCounter {
			get {
				return m_nPingStartCounter;
			}

			set {
				m_nPingStartCounter = value;
			}
		} //End PingStartCounter

		public long PingStopCounter {
			get {
				return m_nPingStopCounter;
			}

			set {
				m_nPingStopCounter = value;
			}
		} //End PingStopCounter
		
		public System.Net.EndPoint UDPEndPoint {
			get {
				return m_oUDPEndPoint;
			}

			set {
				m_oUDPEndPoint = value;
			}
		} //UDPEndPoint

		public long HighestMessageIDReceived {
			get {
				return m_nHighestMessageIDReceived;
			}

			set {
				m_nHighestMessageIDReceived = value;
			}
		} //End HighestMessageIDReceived

		public long NumberOfMessagesRecieved {
			get {
				return m_nNumberOfMessagesRecieved;
			}

			set {
				m_nNumberOfMessagesRecieved = value;
			}
		} //End NumberOfMessagesRecieved

		public DSNetworkObsoletePacketTracker ObsoletePacketTracker {
			get {
				return m_oObsoletePacketTracker;
			}

			set {
				m_oObsoletePacketTracker = value;
			}
		} //End ObsoletePacketTracker
		#endregion
	} //End DSNetworkPlayer

	/// <summary>
	/// Remembers which message an ACK was sent for and when, so that it can be re-sent later.
	/// </summary>
	class DSNetworkGuarenteedPacketACKsSent {
		private long	m_nMessageID; //Which message to send a ACK for...
		private double	m_nTimeLastSent;
		
		#region Properties...
		public long MessageID {
			get {
				return m_nMessageID;
			}
			set {
				m_nMessageID = value;
			}
		} //End MessageID

		public double TimeLastSent {
			get {
				return m_nTimeLastSent;
			}

			set {
				m_nTimeLastSent = value;
			}
		} //End TimeLastSent
		#endregion
	} //End DSNetworkGuarenteedPacketACKsSent

	/// <summary>
	/// A packet awaiting acknowledgement, with its last send time and the time its first ACK was
	/// sent.
	/// </summary>
	class DSNetworkGuarenteedPacket {
		private DSNetworkPacket m_oPacketSent; //The packet we sent
		private double	m_nTimeLastSent;
		private double	m_nTimeFirstACKSent;
		private System.Collections.ArrayList m_oSocketIDsToACK = new System.Collections.ArrayList(); //The players a host's broadcast still waits on
		
		#region Properties...
		public System.Collections.ArrayList SocketIDsToACK {
			get {
				return m_oSocketIDsToACK;
			}
		} //End SocketIDsToACK

		public DSNetworkPacket Packet {
			get {
				return m_oPacketSent;
			}
			set {
				m_oPacketSent = value;
			}
		} //End Packet

		public double TimeLastSent {
			get {
				return m_nTimeLastSent;
			}

			set {
				m_nTimeLastSent = value;
			}
		} //End TimeLastSent

		public double TimeFirstACKSent {
			get {
				return m_nTimeFirstACKSent;
			}

			set {
				m_nTimeFirstACKSent = value;
			}
		} //End TimeFirstACKSent
		#endregion
	} //End DSNetworkGuarenteedPacket

	/// <summary>
	/// Tracks the last message ID and time for one packet message type, so older packets of that
	/// type can be told apart.
	/// </summary>
	class DSNetworkExcludeOldPackets {
		//Private vars..
		private long	m_nPacketMessageType = -1; //This allows us to manage multiple packets flowing from a player instead of a packet data type
		private double	m_nTimeLastMessageReceived;
		/// <summary>
		/// -1 means no packet of this type has been seen yet.
		/// </summary>
		private long	m_nMessageIDOfLastPacket = -1;

		public long PacketMessageType {
			get {
				return m_nPacketMessageType;
			}
			set {
				m_nPacketMessageType = value;
			}
		} //End PacketMessageType

		public double TimeLastMessageReceived {
			get {
				return m_nTimeLastMessageReceived;
			}
			set {
				m_nTimeLastMessageReceived = value;
			}
		} //End TimeLastMessageReceived

		public long MessageIDOfLastPacket {
			get {
				return m_nMessageIDOfLastPacket;
			}
			set {
				m_nMessageIDOfLastPacket = value;
			}
		} //End MessageIDOfLastPacket
	} //End DSNetworkExcludeOldPackets
} //End IxtaLia
