/*
 * Carries one 64-bit user GUID as event data, and is marked serializable so it can be serialized
 * with its value.
 */
using System;
using Microsoft.DirectX.DirectPlay;

namespace IxtaLia
{

	[Serializable]
	public class DSClientListUpdate : EventArgs
	{
		public DSClientListUpdate()
		{
		}
		

		private long m_nGUIDForUser;

		public long GUIDForUser 
		{
			get 
			{
				return m_nGUIDForUser;
			}
			set 
			{
                m_nGUIDForUser = value;
			}
		}
	}	
}
