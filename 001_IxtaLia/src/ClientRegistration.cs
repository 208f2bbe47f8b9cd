using System;
using System.Collections;
using System.Runtime.Remoting.Channels;

namespace IxtaLia
{
	public class ClientRegistration : MarshalByRefObject 
	{
		public event EventHandler ClientListUpdate;


		protected void RaiseClientListUpdate( User oUser )
		{
			if( ClientListUpdate != null ) 
			{
				DSClientListUpdate e;

				e = new DSClientListUpdate();

				// Call any handlers on the event
				ClientListUpdate( null, e );
			}
		}

		// Space for holding user instances (multiple connection capability)
		private SortedList m_oUsers = new SortedList();

		#region Local Variables

		// GUID generator
		private long m_nNextGUIDToAssign;

		#endregion

		#region Constructors
		/// <summary>
		/// Initialize remote object retaining state between successive RPC calls
		/// </summary>
		public ClientRegistration()
		{
		}
		
		#endregion

		#region Remote Methods

		/// <summary>
		/// Keys start at 0 and rise by one per call, so Users lists clients in registration order.
		/// </summary>
		public long RegisterUser( string sIP, string sName, long nPort )
		{
			// Create a user
			User user = null;
			user = new User();
			user.Name = sName;
			user.IP = sIP;
			user.Port = nPort;

			// Insert it into the user list
			m_oUsers.Add( m_nNextGUIDToAssign, user );
			
			// Update the GUID so that it is unique to next entry
			m_nNextGUIDToAssign++;

			// Raised after storing, so handlers already see the new entry in Users.
			RaiseClientListUpdate( user );

			return 0;
		}

		#endregion

		#region Properties

		public long NumberOfUsers
		{
			get 
			{ 
				// Get number of users
				return m_oUsers.Count;
			}
		}

		public SortedList Users
		{
			get 
			{ 
				// Get user list
				return m_oUsers; 
			}
			// The key counter is kept, so a list already holding the next key makes RegisterUser
			// throw.
			set 
			{
				// Set user list
				m_oUsers = value; 
			}
		}
		
		#endregion
		
	}
}
