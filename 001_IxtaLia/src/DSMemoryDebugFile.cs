/*
 * Keeps the latest debug messages in a fixed-size in-memory ring buffer and appends them to a text
 * file on demand. Three parallel arrays hold each slot's text, indent level and timestamp.
 * m_nNextIndex is the next slot to overwrite, and m_bHaveCycled records that the buffer has
 * wrapped at least once. Every write overload ends up in the four-argument WriteToDebugFile, and
 * DumpToFile reads the slots back oldest first.
 */
using System;
using System.IO;

namespace IxtaLia
{
	[Serializable()]
	public class DSMemoryDebugFile
	{
		/// <summary>
		/// Capacity of the ring; once this many messages are stored, each new one overwrites the
		/// oldest.
		/// </summary>
		private const int	m_cMAXLINES		= 10000;

		private string[]	m_saText;
		private long[]		m_naIndents;
		private DateTime[]	m_daTime;
		private int			m_nNextIndex;
		private bool		m_bHaveCycled;

		public DSMemoryDebugFile()
		{
			Clear();
		}

		public void Clear()
		{
			m_saText	   = new string[m_cMAXLINES];
			m_naIndents	   = new long[m_cMAXLINES];
			m_daTime	   = new DateTime[m_cMAXLINES];
			m_nNextIndex   = 0;
			m_bHaveCycled  = false;
		}

		public void WriteToDebugFile( string sDebugMessage )
		{
			try
			{
				WriteToDebugFile( true, true, 0, sDebugMessage );
			}
			catch( Exception e )
			{
				throw new Exception( "IxtaLia.DSMemoryDebugFile.WriteToDebugFile Failed.", e );
			}
		}

		public void WriteToDebugFile( bool bWriteToFile, string sDebugMessage )
		{
			try
			{
				WriteToDebugFile( bWriteToFile, true, 0, sDebugMessage );
			}
			catch( Exception e )
			{
				throw new Exception( "IxtaLia.DSMemoryDebugFile.WriteToDebugFile Failed.", e );
			}
		}

		public void WriteToDebugFile( bool bWriteToFile, long nLevel, string sDebugMessage )
		{
			try
			{
				WriteToDebugFile( bWriteToFile, true, nLevel, sDebugMessage );
			}
			catch( Exception e )
			{
				throw new Exception( "IxtaLia.DSMemoryDebugFile.WriteToDebugFile Failed.", e );
			}
		}

		public void WriteToDebugFile( bool bWriteToFile, bool bAddTimeStamp, long nLevel, string sDebugMessage )
		{
			try
			{
				if( bWriteToFile == true )
				{
					// The index update and the three array writes happen under one lock, so
					// concurrent writers never share a slot.
					lock( this )
					{
						// DateTime.MinValue marks an entry with no timestamp, and
						// WriteMessageToFile then leaves out the time prefix.
						if( bAddTimeStamp )
							m_daTime[m_nNextIndex] = DateTime.Now;
						else
							m_daTime[m_nNextIndex] = DateTime.MinValue;
						m_naIndents[m_nNextIndex] = nLevel;
						m_saText[m_nNextIndex] = sDebugMessage;
						m_nNextIndex ++;
						// Wrap example: the 10000th write moves the index from 9999 to 10000,
						// which resets it to 0 and sets the cycled flag.
						if( m_nNextIndex >= m_cMAXLINES )
						{
							m_nNextIndex = 0;
							m_bHaveCycled = true;
						}
					}
				}
			}
			catch( Exception e )
			{
				throw new Exception( "IxtaLia.DSMemoryDebugFile.WriteToDebugFile Failed.", e );
			}
		}

		public void DumpToFile( string sFileName )
		{
			StreamWriter oStream = null;


			try
			{
				// The true argument appends to an existing file instead of replacing it.
				oStream = new StreamWriter( sFileName, true );			//Create a file
				// After a wrap, slots from m_nNextIndex to the end are older than slots 0 to
				// m_nNextIndex-1, so they are written first.
				if ( m_bHaveCycled == true )
				{
					for ( int nCount = m_nNextIndex; nCount < m_cMAXLINES; nCount ++)
					{
						WriteMessageToFile( nCount, oStream );
					}
				}
                
				for ( int nCount = 0; nCount < m_nNextIndex; nCount ++)
				{
					WriteMessageToFile( nCount, oStream );
				}
				oStream.Close();
			}
			catch( Exception e )
			{
				throw new Exception( "IxtaLia.DSMemoryDebugFile.DumpToFile Failed.", e );
			}
		}

		private void WriteMessageToFile( int nIndex, StreamWriter oStream )
		{
			string sMessage = "";

			if( m_daTime[nIndex] != System.DateTime.MinValue )
			{
				sMessage += m_daTime[nIndex].ToString("hh:mm:ss.fffffff") + " - ";
			}
			
			// Adds one tab per indent level; a zero or negative level gives no indent.
			if ( m_naIndents[nIndex] > 0 )
			{
				for ( int nInner = 0; nInner < m_naIndents[nIndex]; nInner ++)
				{
					sMessage += "\t";
				}
			}
			sMessage += m_saText[nIndex];
			oStream.WriteLine( sMessage );
		}
	}
}
