using System;
using System.Collections;
using System.Threading;
using System.IO;
using System.Runtime.Remoting;

namespace IxtaLia
{
	/// <summary>
	/// Client that downloads shared files from a DSFileServer.
	/// </summary>
	public class DSFileClient
	{
		#region Class Members
		/// <summary>
		/// Occurs when a file transfer has started. (mostly for diagnostic purposes).
		/// </summary>
		public event System.EventHandler FileTransferStarted;

		/// <summary>
		/// Occurs during a file transfer. (mostly for diagnostic purposes).
		/// </summary>
		public event System.EventHandler FileTransferUpdate;

		/// <summary>
		/// Occurs when a file transfer is completed.
		/// </summary>
		public event System.EventHandler FileTransferCompleted;

		/// <summary>
		/// Occurs when a file transfer has failed.
		/// </summary>
		public event System.EventHandler FileTransferFailed;

		/// <summary>
		/// Event Hanlder to raise a DSFileClient.FileTransferStarted event.
		/// </summary>
		protected void RaiseFileTransferStartedEvent(long nTransferID, string sUniqueFileName, double nProgress)
		{
			DSFileTransferEventArgs oEventArgs = null;

			if (this.FileTransferStarted != null)
			{
				oEventArgs = new DSFileTransferEventArgs(nTransferID, sUniqueFileName, nProgress);
				this.FileTransferStarted(null, oEventArgs);					
			}
		}

		/// <summary>
		/// Event Hanlder to raise a DSFileClient.FileTransferUpdate event.
		/// </summary>
		protected void RaiseFileTransferUpdateEvent(long nTransferID, string sUniqueFileName, double nProgress)
		{
			DSFileTransferEventArgs oEventArgs = null;

			if (this.FileTransferUpdate != null)
			{
				oEventArgs = new DSFileTransferEventArgs(nTransferID, sUniqueFileName, nProgress);
				this.FileTransferUpdate(null, oEventArgs);					
			}
		}

		/// <summary>
		/// Event Hanlder to raise a DSFileClient.FileTransferCompleted event.
		/// </summary>
		protected void RaiseFileTransferCompletedEvent(long nTransferID, string sUniqueFileName, double nProgress)
		{
			DSFileTransferEventArgs oEventArgs = null;

			if (this.FileTransferCompleted != null)
			{
				oEventArgs = new DSFileTransferEventArgs(nTransferID, sUniqueFileName, nProgress);
				this.FileTransferCompleted(null, oEventArgs);					
			}
		}

		/// <summary>
		/// Event Hanlder to raise a DSFileClient.FileTransferFailed event.
		/// </summary>
		protected void RaiseFileTransferFailedEvent(long nTransferID, string sUniqueFileName, double nProgress, string sFailureMessage)
		{
			DSFileTransferErrorEventArgs oEventArgs = null;

			if (this.FileTransferFailed != null)
			{
				oEventArgs = new DSFileTransferErrorEventArgs(nTransferID, sUniqueFileName, nProgress, sFailureMessage);
				this.FileTransferFailed(null, oEventArgs);					
			}
		}



		private bool				m_bShuttingDown;
		private Thread				m_oFileTransferThread;
		private ArrayList			m_oFileTransfersInProgress = new ArrayList();
		private DSFileServer		m_oFileServer;

		private System.Runtime.Remoting.Channels.Tcp.TcpChannel		m_oClientChannel;				
		
		#endregion

		#region class Constructor/Destructor


		/// <summary>
		/// Constructor
		/// </summary>
		public DSFileClient()
		{
			m_oFileTransferThread = new Thread(new ThreadStart(this.FileTransferLoop));
			m_oFileTransferThread.IsBackground = true;
			m_oFileTransferThread.Start();
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~DSFileClient()
		{
			this.Dispose();
		}

		/// <summary>
		/// Stops the transfer loop and releases the client channel.
		/// </summary>
		public void Dispose()
		{
			m_bShuttingDown = true;

			if (this.m_oFileTransferThread != null)
			{
				m_oFileTransferThread = null;
			}

			if (m_oClientChannel != null)
			{
				try
				{
					System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(m_oClientChannel);
				}
				catch
				{}


				this.m_oFileTransferThread = null;
			}
		}
		#endregion

		#region class Methods

		/// <summary>
		/// Thread method that handles file transfers.
		/// </summary>
		private void FileTransferLoop()
		{
			bool					bFileTransferError;
			double					nProgress;
			byte[]					oFileChunk = null;
			ArrayList				oFileTransferClone = null;
			DSFileTransfer			oFileTransfer = null;


			try
			{
				while (!this.m_bShuttingDown)
				{
					if (this.m_oFileTransfersInProgress.Count == 0)
					{
						Thread.Sleep(1000);
						continue;
					}
				
					lock(this.m_oFileTransfersInProgress)
					{
						//Obtain a copy to play with.
						oFileTransferClone = (ArrayList)this.m_oFileTransfersInProgress.Clone();
					}

					for(int i = 0; i < oFileTransferClone.Count && !this.m_bShuttingDown; i++)
					{
						//The file transfer list may have changed
						if(i >= oFileTransferClone.Count)
							break;

						oFileTransfer =  (DSFileTransfer)oFileTransferClone[i];

						//Reset the error status
						bFileTransferError = false;
						try
						{
							oFileChunk = this.m_oFileServer.GetFileChunk(oFileTransfer.UniqueFileTransferID, 
								oFileTransfer.UniqueFileName, 
								oFileTransfer.CurrentPosition);
							//A chunk that can't be written (a full disk) fails this transfer too
							oFileTransfer.WriteFileChunk(oFileChunk);
						}
						catch(Exception oException)
						{
							bFileTransferError = true;
							try
							{
								//The close throws again if the failed chunk is still waiting to be written
								oFileTransfer.FileTransferComplete();
							}
							catch
							{}
							this.RaiseFileTransferFailedEvent(oFileTransfer.UniqueFileTransferID,
															  oFileTransfer.UniqueFileName,
															  oFileTransfer.Progress,
															  oException.Message);
							lock(this.m_oFileTransfersInProgress)
							{
								this.m_oFileTransfersInProgress.Remove(oFileTransfer);
							}

						}

						if(!bFileTransferError)
						{
							nProgress = oFileTransfer.Progress;
							//Is it Complete
							if(nProgress >= 1)
							{
								oFileTransfer.FileTransferComplete();
								this.RaiseFileTransferCompletedEvent(oFileTransfer.UniqueFileTransferID,
																	 oFileTransfer.UniqueFileName,
																	 1);
								lock(this.m_oFileTransfersInProgress)
								{
									this.m_oFileTransfersInProgress.Remove(oFileTransfer);
								}
							}
							else
							{
								this.RaiseFileTransferUpdateEvent(oFileTransfer.UniqueFileTransferID,
																  oFileTransfer.UniqueFileName,
																  nProgress);
							}
						}
					}
					oFileTransferClone = null;
				}

			}
			catch(Exception oException)
			{
				throw new Exception("File server Error.", oException);
			}			
		}

	

		/// <summary>
		/// Connects to the file server
		/// </summary>
		public void ConnectToFileServer(string sServerIP, long nServerPort)
		{

			this.m_oClientChannel = new System.Runtime.Remoting.Channels.Tcp.TcpChannel();
			System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(this.m_oClientChannel, false);

			m_oFileServer = (DSFileServer) Activator.GetObject(
				typeof(DSFileServer),
				"tcp://" + sServerIP +":" + nServerPort.ToString() + "/DSFileServer(" + nServerPort.ToString() + ")");
		}

		/// <summary>
		/// Gets a list of files that are being serviced by the server.
		/// </summary>
		public ArrayList GetFileList()
		{
			if(this.m_oFileServer == null)
				throw new Exception("There is not currently a file server connection.");

			return (this.m_oFileServer.SharedFileList);
		}



		/// <summary>
		/// Starts a file transfer.
		/// </summary>
		public void StartFileTransfer(string sUniqueFileName, string sDestinationPath)
		{
			DSSharedFile			oSharedFile = null;
			DSFileTransfer			oFileTransfer = null;

			if(this.m_oFileServer == null)
				throw new Exception("There is not currently a file server connection.");
			
			oFileTransfer = new DSFileTransfer();
			oFileTransfer.UniqueFileName = sUniqueFileName;
			oFileTransfer.DestinationPath = sDestinationPath;

			//We need to get the source file size in order for a destination file to be created.
			oSharedFile = this.m_oFileServer.GetSharedFile(Path.GetFileName(sUniqueFileName));

			if(oSharedFile == null)
				throw new Exception("DSFileServer.StartFileTransfer Error:  Unable to find file <" + sUniqueFileName + ">.");

			oFileTransfer.EndFileSize = oSharedFile.FileSize;
			oFileTransfer.CreateDestinationFile();
			//Get a unique id for the transfer.
			oFileTransfer.UniqueFileTransferID = this.m_oFileServer.StartFileTransfer(sUniqueFileName);

			//Ok. We can go transfer it.
			lock(this.m_oFileTransfersInProgress)
			{
				this.m_oFileTransfersInProgress.Add(oFileTransfer);
			}
			this.RaiseFileTransferStartedEvent(oFileTransfer.UniqueFileTransferID, sUniqueFileName, 0);
		}

		/// <summary>
		/// Gets the current list of file transfers for the client.
		/// </summary>
		public ArrayList FileTransfersInprogress
		{
			get { return this.m_oFileTransfersInProgress; }
		}

		/// <summary>
		/// Returns true if there are file transfers in transit, false otherwise.
		/// </summary>
		public bool IsAFileTransfersInProgress
		{
			get
			{
				DSFileTransfer oFileTransfer = null;

				if (this.m_oFileTransfersInProgress.Count == 0)
				{
					return false;
				}
				else if (this.m_oFileTransfersInProgress.Count == 1)
				{
					oFileTransfer = (DSFileTransfer)this.m_oFileTransfersInProgress[0];							
					//Is it fully transfered?
					return (oFileTransfer.Progress < 1);
				}
				else
				{
					return true;
				}

			}
		}
		
		#endregion

	}//End class Definition
}//End namespace Definition
