using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

using System.Collections;
using System.Threading;

namespace IxtaLia
{
	/// <summary>
	/// The DSSelfMappingNetwork is a self-assembling, decentralized network of users that automatically maintains itself
	/// based on requests from various users throughout the cycle.
	/// 
	/// The network uses a control channel to spread information about users throughout the network, and the can be configured
	/// to meet the needs of a broad spectrum of applications from least dense current user data (can find one other user in a 
	/// network of 5) to a most dense data amount (can find four or five other users in a network of 125)
	/// </summary>
	[Serializable()]
	public class DSSelfMappingNetwork 
	{
		/// <summary>
		/// UpdateUserEventArgs are passed up through the UpdateUserEvents of the DSSelfMappingNetwork
		/// object.
		/// </summary>
		public class UpdateUserEventArgs : EventArgs
		{
			private User m_oUserToUpdate;
			private bool m_bDeleteUser;
			private bool m_bIsAHookin;

			/// <summary>
			/// DeleteUser and IsAHookin are both true only when a hookin connected and was removed.
			/// Every other raise passes false for both.
			/// </summary>
			public UpdateUserEventArgs( User oUserToUpdate, bool bDeleteUser, bool bIsAHookin )
			{
				m_oUserToUpdate = oUserToUpdate;
				m_bDeleteUser = bDeleteUser;
				m_bIsAHookin = bIsAHookin;
			}
			public User UserToUpdate
			{
				get { return m_oUserToUpdate; }
			}
			public bool DeleteUser
			{
				get { return m_bDeleteUser; }
			}
			public bool IsAHookin
			{
				get { return m_bIsAHookin; }
			}
		}

		/// <summary>
		/// UpdateUserEvent is the event we will raise to inform our client of someone new being updated in the User Collection.
		/// As well, if the bDeleteUser flag is TRUE, this means that we have received information that someone needs to be 
		/// deleted form the Collection.
		/// </summary>
		public event EventHandler UpdateUserEvent;

		protected void RaiseUpdateUserEvent( User oUserToUpdate, bool bDeleteUser, bool bIsAHookin )
		{
			UpdateUserEventArgs oArgs = null;

			if( UpdateUserEvent != null )
			{
				oArgs = new UpdateUserEventArgs( oUserToUpdate, bDeleteUser, bIsAHookin );
				// Handlers get null as sender; everything is in the args.
				UpdateUserEvent( null, oArgs );
			}
		}

		/// <summary>
		/// Default cap on user plus hookin attempts in flight. The step-6 call in TieIntoTheNetwork
		/// uses this constant rather than MaxSimultaniousConns.
		/// </summary>
		private const int m_cMAXSIMULCONNECTS = 5;
		private const string m_cUNKNOWN = "<Unknown>";
		private const int m_cDEFAULTPORT = 64134;

		#region constant strings (m_cINI_*)
		private const string m_cINI_HOSTS = "Host";
		private const string m_cINI_HOSTNAME = "Name";
		private const string m_cINI_HOSTIP = "IP";
		private const string m_cINI_HOSTPORT = "Port";
		private const string m_cINI_MYGUID = "GUID";
		private const string m_cINI_MYNAME = "Name";
		private const string m_cINI_MYPORT = "Port";
		private const string m_cINI_MYIP = "IP";
		/// <summary>
		/// Next numeric hookin GUID.
		/// </summary>
		private long m_nNextGUID = 0;
		private Thread m_oUpdateNetworkTieIn = null;
		private bool m_bSavingINI = false;
		private bool m_bDebugMode = false;

		#endregion

		#region Timing (for debugging)
		/// <summary>
		/// Milliseconds for Thread.Sleep and the hookin retry check: 1 s mid-cycle, 10 s after a
		/// completed cycle, 1 s after a failed one, 10 s between tries of the same hookin.
		/// UpdateBuddiesWhoWereToConnectToUs reads the completed-cycle value as seconds.
		/// </summary>
		private int m_nTiming_MidCycleDelay = 1000;
		private int m_nTiming_CompletedCycleDelay = 10000;
		private int m_nTiming_FailedCycleDelay = 1000;
		private int m_nTiming_DelayBetweenHookinTries = 10000;
		#endregion

		private int m_nMaxSimultaniousConns = m_cMAXSIMULCONNECTS;

		private DSSortedList m_oHookinPoints = new DSSortedList();

		private DSINIFile m_oINIFile = new DSINIFile();

		private IdentificationBuoy m_oBuoy = new IdentificationBuoy();

		// stored by user GUID
		private DSSortedList m_oUsersBeingTiedTo = new DSSortedList();

		// stored by user GUID
		private DSSortedList m_oHookinsBeingTiedTo = new DSSortedList();

		private string m_sDebugFileName = "";

		/// <summary>
		/// Default constructor to DSSelfMappingNetwork class.
		/// </summary>
		public DSSelfMappingNetwork()
		{
			m_oBuoy.UpdateUserListEvent += new EventHandler( SomeoneUpdatedOurUserList );
		}

		/// <summary>
		/// Destructor to our network consumer (since we host a ThreadStart).  Be sure to call this function to ensure the 
		/// Network closes down graciously, otherwise a message queue may not be properly filled.
		/// </summary>
		public void Dispose()
		{
			IDBuoyUpdateThread oThreadObject = null;

			WriteDebug( 0, "Close Network" );

			// The tie-in loop is stopped first, so it cannot add attempts while the pending user
			// attempts are disposed.
			if( m_oUpdateNetworkTieIn != null )
			{
				m_oUpdateNetworkTieIn.Abort();
				m_oUpdateNetworkTieIn = null;
			}

			while( m_oUsersBeingTiedTo.Count > 0 )
			{
				oThreadObject = (IDBuoyUpdateThread)m_oUsersBeingTiedTo.GetByIndex( 0 );
				oThreadObject.Dispose();
				m_oUsersBeingTiedTo.RemoveAt( 0 );
			}
		}

		/// <summary>
		/// Given the name,IP address, and Port number for a new user, we make it our own user in the local peer network.
		/// If the Port is zero the default port number is assigned.  The
		/// Peer that was created is returned for your use.
		/// </summary>
		public User CreateNewUserForUs( string sName, string sIP, long nPort )
		{
			// locals
			User oNewUser = null;
			long nRealPort = 0;
			
			// configure
			m_oINIFile.AddKey( m_cINI_MYNAME, sName );
			// The GUID key holds the IP only until SaveSettings below rewrites it from MyUser with
			// the generated GUID.
			m_oINIFile.AddKey( m_cINI_MYGUID, sIP );
			m_oINIFile.AddKey( m_cINI_MYIP, sIP );
			// Port 0 selects the default 64134, for both the settings and the user.
			if( nPort == 0 )
			{
				m_oINIFile.AddKey( m_cINI_MYPORT, ""+m_cDEFAULTPORT );
				nRealPort = m_cDEFAULTPORT;
			}
			else
			{
				m_oINIFile.AddKey( m_cINI_MYPORT, ""+nPort );
				nRealPort = nPort;
			}

			// create
			oNewUser = new User();
			oNewUser.Name = sName;
			oNewUser.IP = sIP;
			oNewUser.Port = nRealPort;
			oNewUser.GUID = System.Guid.NewGuid().ToString();
			oNewUser.Status = enumStatus.Online;
			oNewUser.TimeOfLatestInfo = DateTime.Now;
			oNewUser.TimeILoggedOn = DateTime.Now;

			m_oBuoy.AddUser( oNewUser );
			m_oBuoy.MyUser = oNewUser;

			WriteDebug( 1, "MyBuoy: Created new user Name="+sName+" IP="+sIP+" Port="+nPort );

			// Saved after MyUser is set, so the file gets this user's fields.
			SaveSettings();
			return oNewUser;
		}

		/// <summary>
		/// Once you are through setting things up, (dimensioning arrays, filling GUID stacks,
		/// activating event handlers) call this function.  We launch our listener and
		/// start tying into the network in the background.
		/// </summary>
		public void LaunchNetwork()
		{
			User oClient = null;

			WriteDebug( 0, "Launching Network" );

			// Requires MyUser from CreateNewUserForUs or LoadSettings.
			if( m_oBuoy.MyUser == null )
			{
				throw new Exception("No user has been specified.");
			}

			// The listener starts before any client event, so a launch failure throws before any
			// are raised.
			LaunchIDBuoy();

			// update the client
			for( int i=0; i < m_oBuoy.Users.Count; i++ )
			{
				// check to see if something was deleted in the callback
				// (something really stupid)
				if( i >= m_oBuoy.Users.Count )
					break;

				oClient = (User)m_oBuoy.Users.GetByIndex( i );
				RaiseUpdateUserEvent( oClient, false, false );
			}

			// send off events for each of the clients
			for( int i=0; i < m_oHookinPoints.Count; i++ )
			{
				// check to see if something was deleted in the callback
				// (something really stupid)
				if( i >= m_oHookinPoints.Count )
					break;

				oClient = (User)m_oHookinPoints.GetByIndex( i );
				RaiseUpdateUserEvent( oClient, false, false );
			}

			// launch the master method
			m_oUpdateNetworkTieIn = new Thread( new ThreadStart( TieIntoTheNetwork ) );
			// A background thread, so it does not keep the process alive.
			m_oUpdateNetworkTieIn.IsBackground = true;
			m_oUpdateNetworkTieIn.Start();
		}

		/// <summary>
		/// Used internally to launch the network listener for remote connection 
		/// and Identification requests.
		/// </summary>
		private void LaunchIDBuoy()
		{
			int nThisPort = 0;
			TcpChannel oThisChannel = null;
			BinaryServerFormatterSinkProvider oBinaryServerFormatProvider = null;
			BinaryClientFormatterSinkProvider oBinaryClientFormatProvider = null;
			IDictionary oProperties = null;

			try
			{
				// Configure the Remoting system for remote calls to client (server)
				// => Client is set-up to allow bi-directional remote calls
	
				WriteDebug( 1, "Launching ID Buoy" );

				// Sets the remoting runtime's custom-errors mode to Off through private members,
				// so exceptions from remote calls reach callers with full details. The handler
				// type is tried first, with RemotingConfiguration as the fallback holder of
				// _errorMode. If a type or field is not found, the resulting
				// NullReferenceException lands in the catch below.
				Type oType = null;
				Type oErrorModeType = null;

				// get our handle on the assembly
				System.Reflection.Assembly oRunTimeAssembly 
					= System.Reflection.Assembly.GetAssembly( typeof(System.Runtime.Remoting.RemotingConfiguration) );

				// get the hander (private static class; Mono keeps the field on RemotingConfiguration)
				oErrorModeType = 
					oRunTimeAssembly.GetType( "System.Runtime.Remoting.RemotingConfigHandler" ) ?? typeof( RemotingConfiguration );

				// get the error modes (private enum)
				oType = 
					oRunTimeAssembly.GetType( "System.Runtime.Remoting.CustomErrorsModes" );

				// get the ErrorMode field
				System.Reflection.FieldInfo oErrorModeField
					= oErrorModeType.GetField( "_errorMode", 
											System.Reflection.BindingFlags.NonPublic | 
											System.Reflection.BindingFlags.Static );

				// get the Off mode value
				System.Reflection.FieldInfo oOffField = oType.GetField( "Off" );

				// ok, let's do the deed!
				oErrorModeField.SetValue(
					null, oOffField.GetValue(null) // CustomErrorsMode.Off
					);

				/// Binary Formatter
				oBinaryClientFormatProvider = new BinaryClientFormatterSinkProvider();

				// get the port
				nThisPort = Convert.ToInt32( m_oINIFile.GetValueForKey( m_cINI_MYPORT, ""+m_cDEFAULTPORT ) );

				// create the dictionary
				oProperties = new Hashtable();
				// Port comes from the settings, default 64134. A non-numeric value throws in
				// Convert.ToInt32 and is wrapped below.
				oProperties["port"] = nThisPort;
				// Registration is skipped when a channel with this name already exists; the
				// channel already registered keeps listening on its own port. Marshal then
				// publishes this m_oBuoy instance under IdentificationBuoy, so every remote caller
				// reaches this one object.
				oProperties["name"] = "Primary SMN Buoy Channel";
				WriteDebug( 2, "Port = "+nThisPort );

				/// Binary Formatter
				oBinaryServerFormatProvider = new BinaryServerFormatterSinkProvider();
				// Low keeps the server formatter's restricted deserialization. Passing object
				// references or delegates to the buoy would need Full.
				oBinaryServerFormatProvider.TypeFilterLevel = TypeFilterLevel.Low;

				// launch channel
				oThisChannel = new TcpChannel( 
					oProperties, oBinaryClientFormatProvider, oBinaryServerFormatProvider );

				// check for if the channel was already launched (USE DIFFERENT PORT.. USE DIFFERENT PORT!!!)
				if( !DSMisc.IsChannelRegistered( oThisChannel.ChannelName ) )
				{
					// secured where the runtime can (Mono's TcpChannel cannot)
					ChannelServices.RegisterChannel( oThisChannel, (object)oThisChannel is ISecurableChannel );
				}

				// we're all set to go, open the service (Marshal alone: Mono refuses it for a URI
				// already registered as a type)
				RemotingServices.Marshal( m_oBuoy, "IdentificationBuoy" );
			}
			catch( Exception oBuoyNotLaunchedProperly )
			{
				// Every failure here, reflection steps included, surfaces as a plain Exception
				// carrying only the original message.
				WriteDebug( 2, "Error: "+oBuoyNotLaunchedProperly.Message );
				throw new Exception("Error trying to launch buoy failed ("+oBuoyNotLaunchedProperly.Message+")");
			}
		}

		/// <summary>
		/// Load in all lists of peers into SMN.
		/// </summary>
		public void LoadSettings( string sFileName )
		{
			// Hookins Loader ----------------------------
			string sNotFoundValue = "<UserNotFoundInINIFile>";
			User oBuddy = null;
			DSSortedList oHost = null;
			DSSortedList oHostList = null;

			m_oINIFile.OpenINIFile( sFileName );

			oHostList = m_oINIFile.GetClusterForKey( m_cINI_HOSTS );
			if( oHostList != null )
			{
				for( int i=0; i < oHostList.Count; i++ )
				{
					oHost = (DSSortedList)oHostList.GetByIndex( i );

					oBuddy = new User();
					oBuddy.IP = m_oINIFile.GetValueForKey( oHost, m_cINI_HOSTIP, m_cUNKNOWN );
					oBuddy.Name = m_oINIFile.GetValueForKey( oHost, m_cINI_HOSTNAME, m_cUNKNOWN );
					// A non-numeric port in the file throws here.
					oBuddy.Port = Convert.ToInt32( m_oINIFile.GetValueForKey( oHost, m_cINI_HOSTPORT, ""+m_cDEFAULTPORT ) );

					oBuddy.GUID = m_oINIFile.GetValueForKey( oHost, m_cINI_MYGUID, "");
					// Entries with a GUID are named users. Entries without one are hookins,
					// numbered as strings from m_nNextGUID: 0, 1, 2 and so on.
					if( oBuddy.GUID.Length > 0 )
					{
						// add it to our Users list
						m_oBuoy.AddUser( oBuddy );
					}
					else
					{
						// generate a unique GUID for this Hookin
						oBuddy.GUID = m_nNextGUID.ToString();
						m_nNextGUID++;

						// add it to our Hookins list
						m_oHookinPoints.Add( oBuddy.GUID, oBuddy );
					}
				}
			}
			
			oBuddy = new User();
			// The sentinel tells a missing Name key apart from any stored value. Without that key
			// no own user is loaded, and LaunchNetwork throws.
			if( m_oINIFile.GetValueForKey( m_cINI_MYNAME, sNotFoundValue ) != sNotFoundValue )
			{
				oBuddy.Name = m_oINIFile.GetValueForKey( m_cINI_MYNAME, m_cUNKNOWN );
				oBuddy.IP = m_oINIFile.GetValueForKey( m_cINI_MYIP, m_cUNKNOWN );
				oBuddy.Port = Convert.ToInt32( m_oINIFile.GetValueForKey( m_cINI_MYPORT, ""+m_cDEFAULTPORT ) );

				// Empty when the file has a Name but no GUID key.
				oBuddy.GUID = m_oINIFile.GetValueForKey( m_cINI_MYGUID, "");
				oBuddy.Status = enumStatus.Online;
				oBuddy.TimeOfLatestInfo = DateTime.Now;
				oBuddy.TimeILoggedOn = DateTime.Now;

				m_oBuoy.AddUser( oBuddy );
				m_oBuoy.MyUser = oBuddy;
			}
		}

		/// <summary>
		/// Whenever new users are added (with AddHookin, CreateNewUserForUs, or
		/// as a result of some magical network update) this call saves all 
		/// the users into an INI file.
		/// </summary>
		public void SaveSettings()
		{
			User oUser = null;
			DSSortedList oHost = null;
			DSSortedList oHostList = null;
			long nHookinCount = 0;

			lock( m_oINIFile )
			{
			// lock is reentrant on the same thread, so this flag is what keeps a nested call from
			// rebuilding the file mid-save. A nested call returns without saving.
			if( !m_bSavingINI )
			{
				m_bSavingINI = true;
				try
				{

				// remove Hookin points before saving
				m_oINIFile.RemoveKey( m_cINI_HOSTS );

				// save our info first
				if( m_oBuoy.MyUser != null )
				{
					// Our own user goes into top-level keys. Host entries reuse the same key names
					// (Name, IP, Port, GUID) inside each host cluster.
					m_oINIFile.AddKey( m_cINI_MYNAME, m_oBuoy.MyUser.Name );
					m_oINIFile.AddKey( m_cINI_MYIP, m_oBuoy.MyUser.IP );
					m_oINIFile.AddKey( m_cINI_MYPORT, ""+m_oBuoy.MyUser.Port );
					m_oINIFile.AddKey( m_cINI_MYGUID, m_oBuoy.MyUser.GUID );
				}

				// add the GUIDs
				oHostList = m_oINIFile.AddCluster( m_cINI_HOSTS );
				for( int i=0; i < m_oBuoy.Users.Count; i++ )
				{
					oUser = (User)m_oBuoy.Users.GetByIndex( i );

					// don't add me to it
					if( oUser != m_oBuoy.MyUser )
					{
						// Named users are keyed by GUID and keep their GUID key, so LoadSettings
						// puts them back into Users. Our user is excluded by reference, not by
						// GUID.
						oHost = m_oINIFile.AddCluster( oHostList, oUser.GUID );
						m_oINIFile.AddKey( oHost, m_cINI_HOSTNAME, oUser.Name );
						m_oINIFile.AddKey( oHost, m_cINI_HOSTIP, oUser.IP );
						m_oINIFile.AddKey( oHost, m_cINI_HOSTPORT, ""+oUser.Port );
						m_oINIFile.AddKey( oHost, m_cINI_MYGUID, oUser.GUID );
					}
				}
			
				for( int i=0; i < m_oHookinPoints.Count; i++ )
				{
					oUser = (User)m_oHookinPoints.GetByIndex( i );

					// Hookins get a positional key and no GUID or Name. LoadSettings turns them
					// back into hookins with fresh numeric GUIDs and the <Unknown> name.
					oHost = m_oINIFile.AddCluster( oHostList, "Hookin:"+nHookinCount );
					nHookinCount++;
					m_oINIFile.AddKey( oHost, m_cINI_HOSTIP, oUser.IP );
					m_oINIFile.AddKey( oHost, m_cINI_HOSTPORT, ""+oUser.Port );
				}

				// save to the file
				m_oINIFile.SaveINIFile();
				}
				finally
				{
					// Cleared in finally so one failed save does not block every later one.
					m_bSavingINI = false;
				}
			}
			}
		}

		/// <summary>
		/// Throw in a bunch of magical hookin points for our network file.  Hook-ins are
		/// coded into the network file to allow for new users to tie in without
		/// knowing anyone already on the network.  Then, when they do know someone,
		/// they can use system defaults instead of hookins.  You should only have
		/// at maximum 10% of the total user pool as hook-ins.
		/// </summary>
		/// <returns>New Hookin User Object</returns>
		public User AddHookin( string sIP, long nPort )
		{
			User oUser = null;
			IDBuoyUpdateThread oThreadObject = null;

			// create a new object
			oUser = new User();
			oUser.Name = "<Hookin>";
			oUser.IP = sIP;
			if( nPort == 0 )
			{
				oUser.Port = m_cDEFAULTPORT;
			}
			else
			{
				oUser.Port = nPort;
			}
			// The counter is shared with LoadSettings, so hookin GUIDs are unique within this
			// instance. Being digits only, they never match the Guid strings named users get.
			oUser.GUID = ""+m_nNextGUID;
			m_nNextGUID++;

			// add it to the hookins list orderd by GUID
			m_oHookinPoints.Add( oUser.GUID, oUser );

			// tie into it right away!
			oThreadObject = new IDBuoyUpdateThread( m_oBuoy, oUser );
			// Tracked at once, so GetStatus shows Connecting... for this hookin until
			// ResolvePendingTieInAttempts takes it out.
			m_oHookinsBeingTiedTo.Add( oUser.GUID, oThreadObject );

			// save the list again so we can use it again later on :P
			SaveSettings();

			return oUser;
		}

		#region User Status -- HOOK IN THE NETWORK STATUS>
		/// <summary>
		/// Ascertain the status (Online, Offline) of an object.
		/// </summary>
		/// <param name="oUser">User object.</param>
		/// <returns>Status or Description.</returns>
		public string GetStatus( User oUser )
		{
			string sStatus = "";

			// hunting for this user...
			if( oUser.Status == enumStatus.Offline || oUser.Status == default(enumStatus) )
			{
				// Connecting... replaces only an Offline or unset status, and only while an
				// attempt for that GUID is pending.
				if( m_oUsersBeingTiedTo.Contains( oUser.GUID ) ||
					m_oHookinsBeingTiedTo.Contains( oUser.GUID ) )
				{
					sStatus = "Connecting...";
				}
				else
				{
					sStatus = oUser.Status.ToString();
				}
			}
			else
			{
				sStatus = oUser.Status.ToString();
			}

			return sStatus;
		}

		/// <summary>
		/// Removes the activity with the given GUID from my user, if it exists.
		/// </summary>
		/// <param name="sActivityGUID">Identifies which activity to remove.</param>
		public void ActivityRemove( string sActivityGUID )
		{
			// if it exists remove it!
			if( m_oBuoy.MyUser.UserActivity.ContainsKey( sActivityGUID ) )
				m_oBuoy.MyUser.UserActivity.Remove( sActivityGUID );

		}

		/// <summary>
		/// Updates the current user's latest activity (only the one user can be updated at a time)
		/// with the updated activity information that is specified.
		/// </summary>
		/// <param name="sActivityDesc">Description of what is done, what is happening, where it is going, and what is going on with it.</param>
		/// <param name="sActivityGUID">Identifies which activity to update.</param>
		/// <param name="oActivityData">Any other object that can be passed between the target and destination.  Must be types are serializable.</param>
		public void ActivityUpdate( string sActivityDesc, string sActivityGUID, object oActivityData )
		{
			// locals
			UserActivity oActivity = null;

			// check if this activity exists (update it) and if NOT create a new one
			oActivity = (UserActivity)m_oBuoy.MyUser.UserActivity.GetByKey( sActivityGUID );

			// An existing activity object is reused, so its fields other than Desc, GUID and Data
			// keep their previous values.
			if( oActivity == null )
			{
				oActivity = new UserActivity();
			}
			else
			{
				// remove it so we can place it back on the end
				m_oBuoy.MyUser.UserActivity.Remove( sActivityGUID );
			}

			// update and place back
			oActivity.Desc = sActivityDesc;
			oActivity.GUID = sActivityGUID;
			oActivity.Data = oActivityData;
			// (placed back down here to reflect other machine's interpretations of when the actual data was look at)
			m_oBuoy.MyUser.UserActivity.Add( oActivity.GUID, oActivity );
		}

		/// <summary>
		/// Returns specific activity by GUID, or returns null if no activity by that GUID
		/// is currently being monitored.
		/// </summary>
		/// <param name="sActivityGUID">identifies which message to obtain.</param>
		/// <returns>UserActivity object.</returns>
		public UserActivity ActivityGet( string sActivityGUID )
		{
			return (UserActivity)m_oBuoy.MyUser.UserActivity.GetByKey( sActivityGUID );
		}


		/// <summary>
		/// Updates both the <i>user's</i> status, and the descriptive text, or client objects
		/// to represent the user's current status and activity.  Descriptive text of what is
		/// going on, and even a message or object that someone sent to look at can be updated
		/// simultaneuously.
		/// </summary>
		/// <param name="nStatus">Status.</param>
		/// <param name="sActivityDesc">Description of what is done, what is happening, where it is going, and what is going on with it.</param>
		/// <param name="sActivityGUID">Identifies which activity to update.</param>
		/// <param name="oActivityData">Any other object that can be passed between the target and destination.  Must be types are serializable.</param>
		/// <param name="oClientToUser">If the client you are currently attempting to push through the net, then oClientToUser should have their User GUID passed over (use .User.GUID).  This will tell other users that this user is busy.</param>
		public void UpdateMyStatus( enumStatus nStatus, string sActivityDesc, string sActivityGUID, object oActivityData, User oClientToUser )
		{
			// state information is updated
			m_oBuoy.MyUser.Status = nStatus;

			// get the activity updated
			ActivityUpdate( sActivityDesc, sActivityGUID, oActivityData );

			// get the client pushing through
			if( oClientToUser != null )
			{
				m_oBuoy.MyUser.ClientingToGUID = oClientToUser.GUID;
			}
			else
			{
				// An empty string, not null, means we are not clienting to anyone.
				m_oBuoy.MyUser.ClientingToGUID = "";
			}
			
			// Raised only after status, activity and ClientingToGUID are all set.
			RaiseUpdateUserEvent( m_oBuoy.MyUser, false, false );
		}

		#endregion

		#region Master Network Tie In Methods ------------------------------------------
		private void TieIntoTheNetwork()
		{
			// Starts true so the first completed cycle skips the completed-cycle delay. It is
			// never set back to true, so every later completed cycle waits.
			bool bLastCycleWasAFailure = true;
			int nBuddyLength = 0;
			int nMyLayer = 0;
			int nRndIndex = 0;
			string sUserGUID = "";
			User oUser = null;
			DSSortedList oUnusedUsersThisCycle = new DSSortedList();
			DSSortedList oUnusedHookinsThisCycle = new DSSortedList();
			DSSortedList oGoodConnectsThisCycle = new DSSortedList();
			SortedList[] aListCatigories = null;
			IDBuoyUpdateThread oThreadObject = null;

			// step one, save the list of all users out on the network by thier GUID
			oUnusedUsersThisCycle = m_oBuoy.Users.Clone();

			// Runs until Dispose aborts the thread.
			while( true )
			{
				// step zero, update my information
				m_oBuoy.MyUser.UpdateMyUser();

				// step 1, consolidate the information chunks
				ResolvePendingTieInAttempts( oGoodConnectsThisCycle );
				LaunchNewTieInAttempts( oGoodConnectsThisCycle, oUnusedUsersThisCycle, oUnusedHookinsThisCycle );
				UpdateBuddiesWhoWereToConnectToUs();

				// Keeps cycling on the mid-cycle delay while any attempt is pending or any user or
				// hookin of this cycle is still untried. A new cycle is only set up once all of
				// them are drained.
				if( m_oUsersBeingTiedTo.Count > 0 || 
					oUnusedUsersThisCycle.Count > 0 || 
					oUnusedHookinsThisCycle.Count > 0 ||
					m_oHookinsBeingTiedTo.Count > 0 )
				{
					// let some of the existing Tie-in attempts finish
					Thread.Sleep( m_nTiming_MidCycleDelay );
				}
				else if( oGoodConnectsThisCycle.Count > 0 || oUnusedUsersThisCycle.Count == 0 )
				{
					// step zero, save the lists
					SaveSettings();

					// step 2, wait some time before finding new peers
					if( !bLastCycleWasAFailure )
						Thread.Sleep( m_nTiming_CompletedCycleDelay );
					else
						bLastCycleWasAFailure = false;

					// step 3, reload the list of available users (clone it so that we dont have to interfere with our Buddies!)
					oUnusedUsersThisCycle = m_oBuoy.Users.Clone();
					oUnusedHookinsThisCycle = m_oHookinPoints.Clone();

					// Our own user is dropped so no attempt in this cycle targets it.
					oUnusedUsersThisCycle.Remove( m_oBuoy.MyUser.GUID );

					// step 3.5, find out how many of my buddies are logged in, and take them originally off of the list
					for( int i=0; i < m_oBuoy.MyUser.Buddies.Length; i++ )
					{
						// Previous buddies that are still known and untried get a tie-in at once,
						// before Buddies is replaced below.
						sUserGUID = m_oBuoy.MyUser.Buddies[i];
						if( sUserGUID != null )
						{
							oUser = (User)m_oBuoy.Users.GetByKey( sUserGUID );
							if( oUser != null && oUnusedUsersThisCycle.ContainsKey( oUser.GUID ) )
							{
								// first things first, make sure the buddies are aren't part of the
								// net when they go back online :P
								oUnusedUsersThisCycle.Remove( oUser.GUID );
								oThreadObject = new IDBuoyUpdateThread( m_oBuoy, oUser );
								m_oUsersBeingTiedTo.Add( oUser.GUID, oThreadObject );
								RaiseUpdateUserEvent( oUser, false, false );
							}
						}
					}

					// critical -- need to place these new found buddies in the user
					m_oBuoy.MyUser.Buddies = new string[2];
					// Buddies now has two empty slots, and nBuddyLength is the next one to fill,
					// so at most two GUIDs are stored. If the second draw below hits the same
					// user, that user is already gone from the unused list and only one buddy is
					// set.
					nBuddyLength = 0;

					// step 4, find two new users to keep track of
					if( oGoodConnectsThisCycle.Count > 0 )
					{
						nRndIndex = DSMisc.GetRnd( 0, oGoodConnectsThisCycle.Count - 1 );
						oUser = (User)oGoodConnectsThisCycle.GetByIndex( nRndIndex );
						if( oUser != null && oUnusedUsersThisCycle.ContainsKey( oUser.GUID ) )
						{
							// first things first, make sure the buddies are aren't part of the
							// net when they go back online :P
							oUnusedUsersThisCycle.Remove( oUser.GUID );
							m_oBuoy.MyUser.Buddies[ nBuddyLength ] = oUser.GUID;
							// creates the link we need!
							oThreadObject = new IDBuoyUpdateThread( m_oBuoy, oUser );
							m_oUsersBeingTiedTo.Add( oUser.GUID, oThreadObject );
							RaiseUpdateUserEvent( oUser, false, false );
							nBuddyLength++;
						}
					}

					if( oGoodConnectsThisCycle.Count > 0 )
					{
						nRndIndex = DSMisc.GetRnd( 0, oGoodConnectsThisCycle.Count - 1 );
						oUser = (User)oGoodConnectsThisCycle.GetByIndex( nRndIndex );
						if( oUser != null && oUnusedUsersThisCycle.ContainsKey( oUser.GUID ) )
						{
							// first things first, make sure the buddies are aren't part of the
							// net when they go back online :P
							oUnusedUsersThisCycle.Remove( oUser.GUID );
							m_oBuoy.MyUser.Buddies[ nBuddyLength ] = oUser.GUID;
							// creates the link we need!
							oThreadObject = new IDBuoyUpdateThread( m_oBuoy, oUser );
							m_oUsersBeingTiedTo.Add( oUser.GUID, oThreadObject );
							RaiseUpdateUserEvent( oUser, false, false );
						}
					}
					// Good connects are consumed here; the next cycle collects fresh ones.
					oGoodConnectsThisCycle.Clear();

					// step 5, find a random friend in my layer group to meet with
					aListCatigories = CatigorizeListMasters( out nMyLayer );

					// Picks from the layer just before ours, that is, users online longer than us.
					// Layer 0 and -1 (our user not in the list) skip this step. nMyLayer-1 is
					// always a filled layer.
					if( nMyLayer > 0 )
					{
						nRndIndex = DSMisc.GetRnd( 0, aListCatigories[ nMyLayer - 1 ].Count - 1 );
						oUser = (User)aListCatigories[ nMyLayer - 1 ].GetByIndex( nRndIndex );
						if( oUser != null && oUnusedUsersThisCycle.ContainsKey( oUser.GUID ) )
						{
							oUnusedUsersThisCycle.Remove( oUser.GUID );
							// creates the link we need!
							oThreadObject = new IDBuoyUpdateThread( m_oBuoy, oUser );
							m_oUsersBeingTiedTo.Add( oUser.GUID, oThreadObject );
							RaiseUpdateUserEvent( oUser, false, false );
						}
					}

					// clear out the category stash
					aListCatigories = null;

					// step 6, if we havent found a new peer in step 4-5, grab a few of the oldest users to meet with
					LaunchNewTieInAttemptsForOldestUsers( oUnusedUsersThisCycle, (int)DSMisc.Max( 2, m_cMAXSIMULCONNECTS - m_oUsersBeingTiedTo.Count ) );
				}
				else
				{
					// tell the database system to save its state
					SaveSettings();
					Thread.Sleep( m_nTiming_FailedCycleDelay );
					oGoodConnectsThisCycle.Clear();
				}
				
			}
		}

		/// <summary>
		/// One of the most complex functions in the system, we will want to reform this soon into separate parts.
		/// it changes the state of any active tie-in attempts to Good or Bad states and collates them into the 
		/// appropriate catagories if they were successful, if not it changes the status of the hostIP to BAD.
		/// </summary>
		/// <param name="oGoodConnectsThisCycle">Locally stored array of the users that connected last cycle.</param>
		/// <returns>true if states were changed.</returns>
		public bool ResolvePendingTieInAttempts( DSSortedList oGoodConnectsThisCycle )
		{
			int nUserIndex = 0;
			int nHookinIndex = 0;
			IDBuoyUpdateThread oThreadObject = null;
			bool bGotResults = false;

			WriteDebug( 2, "Resolving Pending Tie-In Attempts" );

			// go through the Hookin Thread List
			if( m_oHookinsBeingTiedTo.Count > 0 )
			{
				for( nHookinIndex = 0; nHookinIndex < m_oHookinsBeingTiedTo.Count; nHookinIndex++ )
				{
					// verify that we didn't mess up the entrire iteration process
					if( nHookinIndex >= m_oHookinsBeingTiedTo.Count )
						break;

					// some expensive debugging code right here as well, it should JUST be for debug
					oThreadObject = (IDBuoyUpdateThread)m_oHookinsBeingTiedTo.GetByIndex( nHookinIndex );
					WriteDebug( 3, "Update update attempt for Hookin="+oThreadObject.ConnectTo.Name+" IP="+oThreadObject.ConnectTo.IP+" Port="+oThreadObject.ConnectTo.Port );

					// resolve the state of this thread
					if( oThreadObject.UpdateDone )
					{
						// if it was successful, connect it into the network for others to be able to
						// get this url as a hookin.
						if( oThreadObject.ConnectedSuccessfully )
						{
							// THIS IS THE DIFFERENCE BETWEEN HOOKINS AND NAMED USERS.
							WriteDebug( 4, "Is done and was successful" );

							// just kill the hookin off!  they are really weak anyway since we don't know them.
							// they should be renegered up each time when reconnecting :P
							m_oHookinPoints.Remove( oThreadObject.ConnectTo.GUID );
							// A hookin that answered is removed from the hookin list and reported
							// with both DeleteUser and IsAHookin set.
							RaiseUpdateUserEvent( oThreadObject.ConnectTo, true, true );
						}
						else
						{
							// just screw up the network, we didn't know you!
							WriteDebug( 4, "Is done and failed: "+oThreadObject.FailureMessage );
							// A failed hookin stays listed. It is stamped with the current time
							// and reported without deletion.
							oThreadObject.ConnectTo.TimeOfLatestInfo = DateTime.Now;
							RaiseUpdateUserEvent( oThreadObject.ConnectTo, false, false );
						}

						m_oHookinsBeingTiedTo.RemoveAt( nHookinIndex );
					}
				}
			}

			// go through the Normal User Thread List
			if( m_oUsersBeingTiedTo.Count > 0 )
			{
				for( nUserIndex = 0; nUserIndex < m_oUsersBeingTiedTo.Count; nUserIndex++ )
				{
					// verify that we didn't mess up the entrire iteration process
					if( nUserIndex >= m_oUsersBeingTiedTo.Count )
						break;

					// some expensive debugging code right here as well, it should JUST be for debug
					oThreadObject = (IDBuoyUpdateThread)m_oUsersBeingTiedTo.GetByIndex( nUserIndex );
					WriteDebug( 3, "Update update attempt for Name="+oThreadObject.ConnectTo.Name+" IP="+oThreadObject.ConnectTo.IP+" Port="+oThreadObject.ConnectTo.Port );

					// resolve the state of this thread
					if( oThreadObject.UpdateDone )
					{
						// remove it
						m_oUsersBeingTiedTo.RemoveAt( nUserIndex );

						// if it was successful, connect it into the network for others to be able to
						// get this url as a hookin.
						if( oThreadObject.ConnectedSuccessfully && !oGoodConnectsThisCycle.Contains( oThreadObject.ConnectTo.GUID ) )
						{
							// Each GUID counts at most once per cycle; a second success for the
							// same user only reaches the failure log line.
							WriteDebug( 4, "Is done and was successful" );
							oGoodConnectsThisCycle.Add( oThreadObject.ConnectTo.GUID, oThreadObject.ConnectTo );
							RaiseUpdateUserEvent( oThreadObject.ConnectTo, false, false );
						}
						else
						{
							// either it failed, or it was successful but someone else already set it up.
							WriteDebug( 4, "Is done and failed: "+oThreadObject.FailureMessage );
						}
					}
				}
			}

			return bGotResults;
		}

		/// <summary>
		/// When choosing people of least importance -- those who have not been updated and who have not tried to connect
		/// to this user -- take the oldest users that need to meet someone else and allow them to.  These are just update 
		/// attempts only and furthermore only a certain subset of update attempts can succede here.
		/// </summary>
		/// <param name="oUnusedUsersThisCycle">The store of unvisitted partners on this cycle.</param>
		/// <param name="nNumPeers">Number to connect to, or number of peers to arrive at.</param>
		public void LaunchNewTieInAttemptsForOldestUsers( DSSortedList oUnusedUsersThisCycle, int nNumPeers )
		{
			// The step-6 caller passes at least 2 even when the cap is already reached. With 4
			// attempts pending, Max(2, 5-4) gives 2. Picks come from the oldest last-try times,
			// and each picked user leaves this cycle's unused list.
			User oReachableUser = null;
			IDBuoyUpdateThread oThreadObject = null;
			ArrayList oAscSortedUserList = null;

			// Place all the presorted users in a presorted ArrayList including empty entries so that we can
			// skip them.
			oAscSortedUserList = GetAscSortedUserList_ByLastConnectTime( oUnusedUsersThisCycle, nNumPeers );

			for( int i=0; i < nNumPeers && i < oAscSortedUserList.Count; i++ )
			{
				// pull out an object from the list
				oReachableUser = (User)oAscSortedUserList[ i ];

				// create the Tie-in thread object
				oThreadObject = new IDBuoyUpdateThread( m_oBuoy, oReachableUser );

				// remove the User from our unused user network list
				oUnusedUsersThisCycle.Remove( oReachableUser.GUID );

				// add the Tie-in thread object to our tracking facility for tie-ins
				m_oUsersBeingTiedTo.Add( oReachableUser.GUID, oThreadObject );

				// send it off
				RaiseUpdateUserEvent( oReachableUser, false, false );
			}
		}

		/// <summary>
		/// Calls the process remote user method until we have used up all our
		/// available tie-in threads.
		/// </summary>
		/// <param name="oGoodConnectsThisCycle">The store of good connections that have been made.</param>
		/// <param name="oUnusedUsersThisCycle">The store of unvisitted partners on this cycle.</param>
		/// <param name="oUnusedHookinsThisCycle">The store of unvisitted hookin partners on this cycle.</param>
		public void LaunchNewTieInAttempts( DSSortedList oGoodConnectsThisCycle, 
											   DSSortedList oUnusedUsersThisCycle,
											   DSSortedList oUnusedHookinsThisCycle )
		{
			int nAttempt = 0;
			TimeSpan oSpan = TimeSpan.Zero;
			User oReachableUser = null;
			IDBuoyUpdateThread oThreadObject = null;
			ArrayList oAscSortedUserList = null;

			// Launch a bunch of new Tie-in attempts, structured to quickly grab a chunk
			// of the network.
			WriteDebug( 1, "Launch new Tie-in attempts" );

			// Sort the Users by thier most active times to keep connecting to the people that didn't
			// die lately.
			oAscSortedUserList = GetAscSortedUserList_ByLastConnectTime( oUnusedUsersThisCycle, oUnusedUsersThisCycle.Count );

			// Runs while untried users remain and user plus hookin attempts stay under the cap.
			// The sorted snapshot was built with the full unused count, and every pass removes one
			// user, so nAttempt stays inside it.
			while( oUnusedUsersThisCycle.Count > 0 && ( m_oUsersBeingTiedTo.Count + m_oHookinsBeingTiedTo.Count ) < m_nMaxSimultaniousConns )
			{
				// pull out an object from the list
				oReachableUser = (User)oAscSortedUserList[ nAttempt ];
				// remove the User from our unused user network list
				oUnusedUsersThisCycle.Remove( oReachableUser.GUID );

				// if no good connections were made this cycle connect to this user no matter what the omens say!
				// work your way through the entire list on the first cycle(s) that fail to make ANY new connections.
				// OR if the user still has the default status
				if( oGoodConnectsThisCycle.Count == 0 || oReachableUser.Status == default(enumStatus) )
				{
					// Don't bother connecting to me in the loop!
					if( oReachableUser != m_oBuoy.MyUser )
					{
						// create the Tie-in thread object
						WriteDebug( 2, "Attempting to connect to "+oReachableUser.Name
							+" at "+oReachableUser.IP+", "+oReachableUser.Port
							+" ("+oReachableUser.GUID+")" );

						oThreadObject = new IDBuoyUpdateThread( m_oBuoy, oReachableUser );

						// remove the User from our unused user network list
						oUnusedUsersThisCycle.Remove( oReachableUser.GUID );

						// add the Tie-in thread object to our tracking facility for tie-ins
						m_oUsersBeingTiedTo.Add( oReachableUser.GUID, oThreadObject );
					}
				}

				// Advances even when no attempt was made. A user skipped because good connections
				// exist, or because it is our own user, is lost for the rest of this cycle. Once
				// any good connection exists, only users with the default status are tried.
				nAttempt++;
			}

			// Then try the hookins we have not tried lately.
			while( oUnusedHookinsThisCycle.Count > 0 && ( m_oUsersBeingTiedTo.Count + m_oHookinsBeingTiedTo.Count ) < m_nMaxSimultaniousConns )
			{
				// grab somone or something from our just created Network Map
				oReachableUser = (User)oUnusedHookinsThisCycle.GetByIndex( 0 );
				// remove the hookin from our unused hookin list
				oUnusedHookinsThisCycle.Remove( oReachableUser.GUID );

				// It's just an old hookin, assume it went down, but let's
				// check it out every once in a while.
				oSpan = DateTime.Now - oReachableUser.TimeILastTriedToConnectedToThem;
				// A hookin tried less than 10000 ms ago is dropped from this cycle's list without
				// an attempt. It comes back at the next reload.
				if( oSpan.TotalMilliseconds >= m_nTiming_DelayBetweenHookinTries )
				{
					// create the Tie-in thread object
					WriteDebug( 2, "Attempting to connect to hookin at "+oReachableUser.IP
						+", "+oReachableUser.Port
						+" ("+oReachableUser.GUID+")" );

					oThreadObject = new IDBuoyUpdateThread( m_oBuoy, oReachableUser );

					// add the Tie-in thread object to our tracking facility for tie-ins
					m_oHookinsBeingTiedTo.Add( oReachableUser.GUID, oThreadObject );
				}
			}
		}
		#endregion

		#region Auxiliary Network Methods for Dividing Up the Load ----------------------
		/// <summary>
		/// Sorts users into thier layers so that we can implement the habit of tyring to connect
		/// only to those in the same layer as us.
		/// </summary>
		/// <param name="nMyLayer">Index of layers electing the one that just I am in.</param>
		/// <returns> A stack with everyone sorted into layers by logged in.</returns>
		public SortedList[] CatigorizeListMasters( out int nMyLayer )
		{
			User oUser = null;
			Stack oSizeStack = new Stack();
			ArrayList oTempList = null;
			SortedList[] oCatagories = null;

			// how many people do we have?
			long nTotalUsers = m_oBuoy.Users.Count;
			long nGuesstimate = 0;
			long nBatches = 0;
			int nBatch = 0;
			int nLoop = 0;

			nMyLayer = -1;
			// Splits the user count into layer sizes. Each pass keeps about a tenth (rounded up)
			// for the next pass and pushes the rest. With 25 users, ceil(2.5)=3 so 22 is pushed;
			// then ceil(0.3)=1 so 2 is pushed; then the last 1 is pushed on its own. Popping gives
			// layers of 1, 2 and 22.
			while( nTotalUsers > 0 )
			{
				// determine how many theoretical batches we can make from this user list
				nGuesstimate = (long)Math.Ceiling( nTotalUsers / 10d );

				// assume quick numbers are multiples of 10 -- fill in all the extra numbers first
				nBatches = nTotalUsers - nGuesstimate;
				// Reached only when a single user remains, since ceil(1/10) is 1. Without it the
				// loop would push 0 and never end.
				if( nBatches == 0 )
				{
					// small app leftover -- push the rest into thier own batch
					nBatches = nTotalUsers;
				}

				// push the batch size into our stack
				oSizeStack.Push( nBatches );

				// and don't forget to place it back afterwards :P
				nTotalUsers -= nBatches;
			}

			// now pop off the stack entries in reverse order and form the sub arrays!
			oTempList = GetAscSortedUserList_ByTimeOnline( m_oBuoy.Users );

			nBatch = 0;
			// Users are taken from the end of the ascending list. So layer 0 holds the users
			// online longest, and later layers hold the more recent ones.
			nLoop = oTempList.Count - 1;
			// Sized by user count, which always covers the number of layers. Entries past the last
			// layer stay null. With no users the array is empty and nMyLayer stays -1.
			oCatagories = new SortedList[ oTempList.Count ];
			while( oSizeStack.Count > 0 )
			{
				nBatches = (long)oSizeStack.Pop();

				oCatagories[ nBatch ] = new SortedList();

				for( int i=0; i < nBatches; i++ )
				{
					oUser = (User)oTempList[ nLoop ];
					nLoop--;

					oCatagories[ nBatch ].Add( oUser.GUID, oUser );

					// keep track of where my layer is
					if( m_oBuoy.MyUser != null && oUser.GUID == m_oBuoy.MyUser.GUID )
					{
						nMyLayer = nBatch;
					}
				}

				nBatch++;
			}

			oTempList.Clear();
			oTempList = null;

			return oCatagories;
		}

		/// <summary>
		/// Pulls the NumToFind users off the out-connexted pool of users and puts them into 
		/// another list before discarding the original list. 
		/// 
		/// We use this to split the load up between connects for users on first pass converstations.
		/// </summary>
		/// <param name="oaUsers">Unmanipulated list of users to clone and sort.</param>
		/// <param name="nNumToFind">The max number of users to pull out of the Users list by time since last talked to.</param>
		/// <returns>Array List in ascending order.</returns>
		public ArrayList GetAscSortedUserList_ByLastConnectTime( DSSortedList oaUsers, int nNumToFind )
		{
			// locals
			DSSortedList oaMyUsers = oaUsers.Clone();
			ArrayList oSortedAscListofUsers = new ArrayList();
			DateTime nCurrentMin = DateTime.MaxValue;
			User oUser = null;
			int nSelectedIndex = -1;

			// Selection sort on a clone, so the caller's list is untouched. Each pass takes the
			// user with the earliest last-try time, keeping the lower index on ties. Returns at
			// most nNumToFind users; zero or less gives an empty list.
			for( int nLoop = nNumToFind; ( oaMyUsers.Count > 0 ) && ( nLoop > 0 ) ; nLoop-- )
			{
				// search the array for the next least since info'ed user since.
				nSelectedIndex = -1;
				for( int i=0; i < oaMyUsers.Count; i++ )
				{
					oUser = (User)oaMyUsers.GetByIndex( i );
					// nSelectedIndex == -1 makes the first user of each pass the starting
					// candidate. This also overrides the minimum left over from the previous pass.
					if( oUser.TimeILastTriedToConnectedToThem < nCurrentMin || nSelectedIndex == -1 )
					{
						nSelectedIndex = i;
						nCurrentMin = oUser.TimeILastTriedToConnectedToThem;
					}
				}

				// we are guarenteed to have 1, because we are checking to see if oaMyUsers.Count > 0
				// so add the best one to the list!
				oSortedAscListofUsers.Add( oaMyUsers.GetByIndex( nSelectedIndex ) );
				// and remove it for the next iteration
				oaMyUsers.RemoveAt( nSelectedIndex );
			}

			return oSortedAscListofUsers;
		}

		/// <summary>
		/// Given a list of users, this function will sort them by time online and return them in 
		/// an ArrayList, the user with the least time online coming first.
		/// </summary>
		/// <param name="oaUsers">All the users in the network that need to be sorted by time online.</param>
		/// <returns>Sorted ArrayList in ascending time online order.</returns>
		public ArrayList GetAscSortedUserList_ByTimeOnline( DSSortedList oaUsers )
		{
			// locals
			DSSortedList oaMyUsers = oaUsers.Clone();
			ArrayList oSortedAscListofUsers = new ArrayList();
			User oUser = null;
			double nCurrentMin = 0d;
			int nSelectedIndex = -1;

			// Same selection sort, by TimeOnline over the whole list, shortest first.
			// CatigorizeListMasters reads it from the end.
			while( oaMyUsers.Count > 0 )
			{
				// search the array for the next least since info'ed user since.
				nSelectedIndex = -1;
				for( int i=0; i < oaMyUsers.Count; i++ )
				{
					oUser = (User)oaMyUsers.GetByIndex( i );
					if( oUser.TimeOnline < nCurrentMin || nSelectedIndex == -1 )
					{
						nSelectedIndex = i;
						nCurrentMin = oUser.TimeOnline;
					}
				}

				// we are guarenteed to have 1, because we are checking to see if oaMyUsers.Count > 0
				// so add the best one to the list!
				oSortedAscListofUsers.Add( oaMyUsers.GetByIndex( nSelectedIndex ) );
				// and remove it for the next iteration
				oaMyUsers.RemoveAt( nSelectedIndex );
			}
			
			return oSortedAscListofUsers;
		}
		#endregion

		#region Code to Maintain Network From Updates   --------------------------------
		/// <summary>
		/// Event to update our peer list.
		/// </summary>
		private void SomeoneUpdatedOurUserList( object sender, EventArgs e )
		{
			User oPendingUser = null;
			User oUser = null;
			ArrayList oUsersToUpdate = new ArrayList();

			WriteDebug( 0, "SomeoneUpdatedOurUserList" );

			// We lock the pending user list and always take the first entry, since each
			// pending user is removed once it has been handled.
			lock( m_oBuoy.PendingUsers )
			{
				// Each pass reads index 0, so RemovePendingUser must drop that entry or this loop
				// never ends.
				while( m_oBuoy.PendingUsers.Count > 0 )
				{
					oPendingUser = (User)m_oBuoy.PendingUsers.GetByIndex( 0 );

					// very odd case -- but we don't want us to be put into the Users list as being online while we are only
					// pushing an object through...
					if( oPendingUser.GUID == MyUser.GUID )
					{
						// Our own GUID is only logged; it still goes through the same merge below.
						WriteDebug( 1, "Someone is updating me!!" );
					}

					// update only appropriate users
					oUser = (User)m_oBuoy.Users.GetByKey( oPendingUser.GUID );
					if( oUser == null )
					{
						// An unknown GUID is added using the pending object itself.
						m_oBuoy.Users.Add( oPendingUser.GUID, oPendingUser );
						oUsersToUpdate.Add( oPendingUser );
					}
					else if( oUser != null && oUser.TimeOfLatestInfo < oPendingUser.TimeOfLatestInfo )
					{
						// Only strictly newer info replaces a known user; equal or older
						// timestamps are discarded.
						oUser.UpdateUserFrom( oPendingUser );
						oUsersToUpdate.Add( oUser );
					}

					// pull out the pending user no matter what
					// (we don't need to see them again)
					m_oBuoy.RemovePendingUser( oPendingUser.GUID );
				}
			}
			
			// send off the updates
			for( int i=0; i<oUsersToUpdate.Count; i++ )
			{
				// Raised after the lock is released, so handlers never run while PendingUsers is
				// held.
				RaiseUpdateUserEvent( (User)oUsersToUpdate[i], false, false );
			}

			// Critical that we save the lists after an update event, otherwise we are SOL on the network!
			if( oUsersToUpdate.Count > 0 )
			{
				// Saved only when something was added or replaced.
				SaveSettings();
			}
		}		

		/// <summary>
		/// If they didn't connect to us this time around, warn them they need to try to find
		/// someone at this time, not later on.  This information is spread VEEERRRY slowly,
		/// because the user can force wait a certain amount of time to 'sprinkle' 'phone' calls
		/// over time instead of all at once.
		/// </summary>
		private void UpdateBuddiesWhoWereToConnectToUs()
		{
			User oUser = null;
			TimeSpan oDiffTime = TimeSpan.MinValue;

			// Index guard, because handlers of the events raised in this loop may shrink Users.
			for( int i=0; i < m_oBuoy.Users.Count; i++ )
			{
				// in case of a deletion
				if( i >= m_oBuoy.Users.Count )
					return;

				// pull a user
				oUser = (User)m_oBuoy.Users.GetByIndex( i );
				if( oUser != null && oUser.Buddies != null )
				{
					// This guy has buddies --- so let's check to see if he IS my buddy....
					for( int j=0; j < oUser.Buddies.Length; j++ )
					{
						if( j >= oUser.Buddies.Length )
							break;

						if( oUser.Buddies[j] == m_oBuoy.MyUser.GUID )
						{
							// if so, and our update was stale over m_nTiming_CompletedCycleDelay seconds, it means this guy
							// must have failed to contact us, and thus may not know that we need to be made "Primary" now.
							// in this case we enforce the issue and let them know.
							oDiffTime = DateTime.Now - oUser.TimeOfLatestInfo;
							// The limit is compared in seconds here. With the default of 10000,
							// info must be older than 10000 s (about 2.8 hours) before the user is
							// marked offline.
							if( oDiffTime.TotalSeconds > m_nTiming_CompletedCycleDelay )
							{
								if( DateTime.Now <= oUser.TimeOfLatestInfo )
								{
									// artificially push him out to show his latest parameters are out of date
									oDiffTime = new TimeSpan( 0, 0, 0, 1, 0 );
									oUser.TimeOfLatestInfo = oUser.TimeOfLatestInfo + oDiffTime;
								}
								else
								{
									// rather than poking, we just compute the difference in time and push that
									// into the future, then update
									oUser.TimeOfLatestInfo = DateTime.Now;
								}

								// mark as gone offline
								oUser.Status = enumStatus.Offline;

								// The user is stamped with the current time and set Offline. So it
								// is reported once, and not again until its info is that stale
								// again.
								RaiseUpdateUserEvent( oUser, false, false );
							}
						}
					}
				}
			}
		}
		#endregion

		#region Debug 'n' Stuff ----------------------------------------------
		/// <summary>
		/// The file name is fixed on first use. hh is the 12-hour hour, so the same clock minute in
		/// the morning and the afternoon gives the same name.
		/// </summary>
		private void WriteDebug( int nTabs, string sMessage )
		{
			// default debug output
			if( m_sDebugFileName.Length == 0 )
			{
				// create a debug output file in the development application path.
				m_sDebugFileName = DSMisc.GetDevelopmentAppPath()
					+"SMNDebug_"
					+DateTime.Now.ToString("yyyyMMdd_hhmm")
					+".log";
			}

			DSBufferDebug.Inst().WriteToDebug( m_sDebugFileName, m_bDebugMode, true, nTabs, sMessage );
		}
		#endregion

		#region Get/Set Properties ------------------------------------------------
		/// <summary>
		/// The buoy's own list, not a copy.
		/// </summary>
		public DSSortedList KnownUsers
		{
			get{ return m_oBuoy.Users; }
		}

		public DSSortedList HookinPoints
		{
			get{ return m_oHookinPoints; }
		}

		/// <summary>
		/// No check on the value. At 0 or below, LaunchNewTieInAttempts launches nothing, while
		/// step 6 still launches up to two.
		/// </summary>
		public int MaxSimultaniousConns
		{
			get{ return m_nMaxSimultaniousConns; }
			set{ m_nMaxSimultaniousConns = value; }
		}

		public User MyUser
		{
			get{ return m_oBuoy.MyUser; }
		}

		public bool DebugMode
		{
			get{ return m_bDebugMode; }
			set{ m_bDebugMode = value; }
		}
		#endregion
	}
}
