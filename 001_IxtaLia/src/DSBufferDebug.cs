/*
 * Collects debug lines in memory and appends them to a text file in batches, on a low-priority
 * background thread. Every WriteToDebug overload funnels into the five-argument version. That
 * version formats the line, adds it to m_saMessages under a lock and asks CheckAndWriteToFile
 * whether a write is due. A write starts only when lines are waiting, no writer thread exists and
 * more than five seconds have passed since the last successful write. Until then, lines wait in
 * memory for a later call or for FlushBuffer.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace IxtaLia
{
	public class DSBufferDebug
	{
		/// <summary>
		/// Shared instance handed out by Inst and created on its first call.
		/// </summary>
		private static DSBufferDebug m_oSingletonInstanceOfMe;

		private System.Collections.Generic.List<string> m_saMessages = new List<string>();
		/// <summary>
		/// Time of the last successful file write; MinValue makes the very first check pass the
		/// five-second test.
		/// </summary>
		private DateTime m_dtLastWriteTime = DateTime.MinValue;

		/// <summary>
		/// Non-null while a writer thread runs, and set back to null by that thread under
		/// lock(this), so at most one writer is started at a time.
		/// </summary>
		private Thread m_oWriteThread = null;
		private string m_sDebugPath = string.Empty;
		private bool m_bDebugMode;

		public DSBufferDebug()
		{
			DebugPath = "c:\\Debug.out";
		}

		~DSBufferDebug()
		{
			// Waits for a running writer to finish so the final flush does not compete with it for
			// the buffer and the file.
			while(m_oWriteThread != null)
			{
				Thread.Sleep(10);
			}

			// The last flush writes here: a finalizer run as the runtime shuts down can start no thread.
			if(m_saMessages.Count > 0)
			{
				WriteToFileThread();
			}
		}
		
		public static DSBufferDebug Inst()
		{
			if(m_oSingletonInstanceOfMe == null)
			{
				m_oSingletonInstanceOfMe = new DSBufferDebug();
			}

			return m_oSingletonInstanceOfMe;
		}

		public void WriteToDebug(long nLevel, string sDebugMessage)
		{
			WriteToDebug(m_sDebugPath, m_bDebugMode, true, nLevel, sDebugMessage);
		}

		public void WriteToDebug(string sDebugFileName, bool bWriteToFile, string sDebugMessage)
		{
			WriteToDebug(sDebugFileName, bWriteToFile, true, 0, sDebugMessage);
		}

		public void WriteToDebug(bool bWriteToFile, long nLevel, string sDebugMessage)
		{
			WriteToDebug(m_sDebugPath, bWriteToFile, true, nLevel, sDebugMessage);
		}

		public void WriteToDebug(string sDebugFileName, bool bWriteToFile, long nLevel, string sDebugMessage)
		{
			WriteToDebug(sDebugFileName, bWriteToFile, true, nLevel, sDebugMessage);
		}

		public void WriteToDebug(string sDebugFileName, bool bWriteToFile, bool bAddTimeStamp, long nLevel, string sDebugMessage)
		{
			string sMessage = string.Empty; 
			
			// Every call replaces the stored path, so later calls through the shorter overloads
			// write to the file named here.
			m_sDebugPath = sDebugFileName;

			if(bWriteToFile)
			{
				if(bAddTimeStamp)
				{
					// Twelve-hour clock with seven fractional digits, giving a line such as
					// "03:07:45.1234567 - text".
					sMessage = DateTime.Now.ToString("hh:mm:ss.fffffff") + " - ";
				}

				sMessage += DSMisc.Repeat("   ", nLevel) + sDebugMessage;

				lock(m_saMessages)
				{
					m_saMessages.Add(sMessage);

					// Runs while the buffer lock is held, and CheckAndWriteToFile then takes
					// lock(this), so on this path the buffer is locked before the instance.
					CheckAndWriteToFile();			
				}
			}
		}

		public void FlushBuffer()
		{
			// Resetting the time makes the five-second test pass, so a writer starts now unless
			// one is already running or the buffer is empty.
			m_dtLastWriteTime = DateTime.MinValue;
			CheckAndWriteToFile();
		}

		private void CheckAndWriteToFile()
		{
			TimeSpan tTimeSinceLastFileWrite = TimeSpan.MinValue;

			lock(this)
			{
				tTimeSinceLastFileWrite = DateTime.Now - m_dtLastWriteTime;

				if(m_saMessages.Count > 0 && m_oWriteThread == null && tTimeSinceLastFileWrite.TotalSeconds > 5)
				{
					if(m_sDebugPath.Length == 0)
					{
						throw new Exception("Unable to write debug mesage because the path is blank.");
					}

					m_oWriteThread = new Thread(new ThreadStart(WriteToFileThread));
					m_oWriteThread.Priority = ThreadPriority.Lowest;
					m_oWriteThread.IsBackground = true;
					m_oWriteThread.Start();
				}
			}
		}

		private void WriteToFileThread()
		{
			int nCount;
			string[] saMessages = null;
			StreamWriter oSW = null;

			try
			{
				// Opened in append mode, so batches accumulate in the same file across flushes.
				oSW = new StreamWriter(m_sDebugPath, true);
			}
			catch
			{
				oSW = null;
				Thread.Sleep(100);
			}

			if(oSW != null)
			{
				lock(m_saMessages)
				{
					// Takes a snapshot and empties the buffer under the same lock the writers use,
					// so lines added during the file write wait for the next batch.
					saMessages = m_saMessages.ToArray();
					m_saMessages.Clear();
				}

				for(nCount = 0; nCount < saMessages.Length; nCount++)
				{
					oSW.WriteLine(saMessages[nCount]);
				}

				oSW.Close();

				m_dtLastWriteTime = DateTime.Now;
			}

			lock(this)
			{
				// Cleared last and under lock(this), so CheckAndWriteToFile may then start the
				// next writer.
				m_oWriteThread = null;
			}
		}

		public string DebugPath
		{
			get { return m_sDebugPath; }
			set 
			{ 
				// An empty value selects a time-stamped file name under the development path
				// instead of leaving the path blank.
				if(value.Length == 0)
				{
					m_sDebugPath = DSMisc.GetDevelopmentAppPath() + "DSBufferDebugFile_" + 
													DateTime.Now.ToString("yyyy-MM-dd hh") + "h" + 
							            DateTime.Now.ToString("mm") + "m" + DateTime.Now.ToString("ss") + "s.OUT";
				}
				else
				{
					m_sDebugPath = value; 
				}
			}
		}

		/// <summary>
		/// Read by the two-argument overload to decide whether its lines are kept at all.
		/// </summary>
		public bool DebugMode
		{
			get { return m_bDebugMode; }
			set { m_bDebugMode = value; }
		}
	}
}
