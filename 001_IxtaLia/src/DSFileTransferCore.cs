using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace IxtaLia
{
	// Server -----------------------------------------------------------
	public class DSFileServer : MarshalByRefObject 
	{
		private const int m_cFILESIZECHUNK = 2048;
		private TcpChannel m_oServerChannel;

		public event EventHandler FileTransferStarted;
		public event EventHandler FileTransferUpdate;
		public event EventHandler FileTransferCompleted;
		protected void RaiseFileTransferStartedEvent(long nTransferID,string sUniqueFileName,double nProgress) 
		{
			DSFileTransferEventArgs oEventArgs = null;
			if (FileTransferStarted != null) {
				oEventArgs = new DSFileTransferEventArgs(nTransferID,sUniqueFileName,nProgress);
				FileTransferStarted(null,oEventArgs);
			}
		}
		protected void RaiseFileTransferUpdateEvent(long nTransferID,string sUniqueFileName,double nProgress) 
		{
			DSFileTransferEventArgs oEventArgs = null;
			if (FileTransferUpdate != null) {
				oEventArgs = new DSFileTransferEventArgs(nTransferID,sUniqueFileName,nProgress);
				FileTransferUpdate(null,oEventArgs);
			}
		}
		protected void RaiseFileTransferCompletedEvent(long nTransferID,string sUniqueFileName,double nProgress) 
		{
			DSFileTransferEventArgs oEventArgs = null;
			if (FileTransferCompleted != null) {
				oEventArgs = new DSFileTransferEventArgs(nTransferID,sUniqueFileName,nProgress);
				FileTransferCompleted(null,oEventArgs);
			}
		}

		public ArrayList m_oSharedFiles = new ArrayList();
		private long m_nNextUniqueFileTransferID = 1;

		/// <summary>
		/// Server(single instance for all connecting clients) for Serving Files over a network
		/// </summary>
		public DSFileServer() 
		{
		}

		/// <summary>
		/// This is to continually end the object's lifetime, by
		/// saying that this it has an infinite lifetime
		/// Used when Marshalling
		/// </summary>
		public override object InitializeLifetimeService() 
		{
			return null;
		}

		/// <summary>
		/// Starts the file server
		/// </summary>
		/// <param name="nServerPort">The port to start the listener. This can be any available port number.</param>
		public void StartFileServer(long nServerPort) 
		{
			// Create a new channel that will listen to the specified port
			m_oServerChannel = new TcpChannel((int)nServerPort);

			// Register the new channel with the runtime
			ChannelServices.RegisterChannel(m_oServerChannel,false);

			// Expose this object to other programs
			RemotingServices.Marshal(this,"DSFileServer(" + nServerPort.ToString() + ")");
		}
		
		/// <summary>
		/// Stops the file server that has been previously started
		/// </summary>
		public void StopFileServer() 
		{
			DSSharedFile oSharedFile = null;

			//If the there is an active channel that is open then shut it down.
			if (m_oServerChannel != null) {
				//Give back the channel
				ChannelServices.UnregisterChannel(m_oServerChannel);
				//Set the channel object to nothing
				m_oServerChannel = null;
				//Release all the shared file objects
				while (this.m_oSharedFiles.Count>0) {
					oSharedFile = (DSSharedFile)this.m_oSharedFiles[0];
					oSharedFile.ReleaseFileDetails();
					this.m_oSharedFiles.RemoveAt(0);
				}
			} //  if(m_oServerChannel!=null)
		}
		
		/// <summary>
		/// Share a single file on the network. Any file can be shared no matter what it's type.
		/// This will also try to obtain the specified file as a lock. This lock is obviously shared
		/// so that other programs can still process or read the file but that they to can't lock the file or
		/// even write to it. 
		/// Also, the file must remain in the same spot untill the StopHostingFile()
		/// method is called.
		/// This function can also be called by remote clients, in case you need to share files while the server is running.
		/// </summary>
		/// <param name="sPathToFile">The full path to the file being shared. It must lie inside the current folder,
		/// the folder this server shares.</param>
		/// <param name="sUniqueFileName">This is the alias name other computers will see.
		/// It's suggested that this be a GUID value
		/// </param>
		/// <param name="sFileDescription">Give a description of this file. This is a free form field</param>
		public void HostFile(string sPathToFile,string sUniqueFileName,string sFileDescription) 
		{
			DSSharedFile oSharedFile = null;
			string sFolder = Path.GetFullPath(Environment.CurrentDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

			//Only files inside the shared folder are served (backslashes count as separators, as they do for MONO_IOMAP)
			if (!Path.GetFullPath(sPathToFile.Replace('\\', Path.DirectorySeparatorChar)).StartsWith(sFolder, StringComparison.Ordinal)) {
				throw new Exception("The file <" + sPathToFile + "> is not inside the shared folder <" + sFolder + ">.");
			}

			//Create a Shared File instance
			oSharedFile = new DSSharedFile();
			//Set the properties
			oSharedFile.FilePath = sPathToFile;
			oSharedFile.UniqueFileName = sUniqueFileName;
			oSharedFile.FileDescription = sFileDescription;
			//Get the file details.
			oSharedFile.GetFileDetails();

			//Add the shared file to the list
			this.m_oSharedFiles.Add(oSharedFile);
		}
		
		/// <summary>
		/// Stop sharing a file on the network. Also, this releases the open file handle so that 
		/// it isn't locked anymore. This will also remove the file from the shared list as well.
		/// This function can also be called by remote clients, in case you need to share files while the server is running.
		/// </summary>
		/// <param name="sUniqueFileName">This is the alias name other computers will see.
		/// It's suggested that this be a GUID value</param>
		public void StopHostingFile(string sUniqueFileName)
		{
			DSSharedFile oSharedFile = null;

			//Loop through all of the shared files
			for (int i=0;i<this.m_oSharedFiles.Count;i++) {
				if (i>=this.m_oSharedFiles.Count) {
					return;
				}

				oSharedFile = (DSSharedFile)this.m_oSharedFiles[i];
				//Is this a matching file
				if (oSharedFile.UniqueFileName == sUniqueFileName) {
					//Release the file handle
					oSharedFile.ReleaseFileDetails();
					//Remove it from the list
					this.m_oSharedFiles.RemoveAt(i);
					//Check the item that moved into this slot as well
					i--;
				}
			} // for (int i=0;i<this.m_oSharedFiles.Count;i++)
		}
		
		/// <summary>
		/// A client will call this function to start a transfer.
		/// This creates a unique transfer ID that the client later passes into the
		/// GetFileChunk for every chunk request.
		/// The server uses this ID to determine transfer progress.
		/// This function can also be called by remote clients.
		/// </summary>
		/// <param name="sUniqueFileName">This is the alias name other computers will see.
		/// It's suggested that this be a GUID value</param>
		public long StartFileTransfer(string sUniqueFileName) 
		{
			//First thing to do is create a new unique transfer ID
			RaiseFileTransferStartedEvent(this.m_nNextUniqueFileTransferID,sUniqueFileName,0);
			return this.m_nNextUniqueFileTransferID++;
		}

		//Determines if the file is hosted by the server. Returns null if it isn't
		public DSSharedFile GetSharedFile(string sUniqueFileName) 
		{
			DSSharedFile oHostedFile = null;
			DSSharedFile oList = null;

			//Loop through the hosting files
			for (int i=0;i<this.m_oSharedFiles.Count;i++) 
			{
				//Get this list item
				oList = (DSSharedFile)this.m_oSharedFiles[i];
				//Is this the file we're looking for
				if (oList.UniqueFileName==sUniqueFileName) 
				{
					oHostedFile = oList;
					break;
				}
			}
			//Return the file we found
			return oHostedFile;
		}
		
		/// <summary>
		/// This function gets the next file chunk.
		/// This function can also be called by remote clients.
		/// </summary>
		/// <param name="nUniqueTransferID">A unique ID from the StartFileTransfer() call</param>
		/// <param name="sUniqueFileName">This is the alias name other computers will see.
		/// It's suggested that this be a GUID value</param>
		/// <param name="nCurrentPosition">The file byte that this chunk will start at</param>
		/// <returns>A file byte array. This containes the contents of the file from the current
		/// position of the file using the specified chunk size</returns>
		public byte[] GetFileChunk(long nUniqueTransferID,string sUniqueFileName,int nCurrentPosition) 
		{
			byte[] oaChunk = null;
			double nProgress = 0;
			//Is the file in the shared list
			DSSharedFile oHostedFile = null;

			oHostedFile = GetSharedFile(sUniqueFileName);
			//If the HOsted files is found
			if (oHostedFile!=null) 
			{
				//Get the file chunk
				oaChunk = oHostedFile.GetFileChunk(nCurrentPosition,m_cFILESIZECHUNK);
				//Update the transfer progress
				oHostedFile.UpdateTransferProgress(nUniqueTransferID,nCurrentPosition + oaChunk.Length);

				//Update the progress for the event
				nProgress = ((double)(nCurrentPosition + oaChunk.Length)) / oHostedFile.FileSize;
				//Raise the event
				if (nProgress>=1) 
				{
					RaiseFileTransferCompletedEvent(nUniqueTransferID,sUniqueFileName,nProgress);
				} 
				else {
					RaiseFileTransferUpdateEvent(nUniqueTransferID,sUniqueFileName,nProgress);
				}
			}
			else 
			{
				throw new Exception("A client has requested the file <" + sUniqueFileName + "> but that file is not currently being served.");
			}
			//Return the file chunk
			return oaChunk;
		}

		/// <summary>
		/// This can be called by remote methods to get the current state of the files hosted by
		/// the server
		/// </summary>
		public ArrayList SharedFileList 
		{
			get 
			{
				ArrayList oaSharedFiles = null;
				
				lock(m_oSharedFiles) 
				{
					oaSharedFiles = (ArrayList)m_oSharedFiles.Clone();
				}
				return oaSharedFiles;
			}
		}
	}

	/// <summary>
	/// Keeps track of the files that are currently shared, both the file information and
	/// the transfer information.
	/// </summary>
	[Serializable]
	public class DSSharedFile 
	{
		//File info
		private long m_nFileSize = 0;
		private FileStream m_oFileStream = null;
		private string m_sFilePath = "";
		private string m_sUniqueFileName = "";
		private string m_sFileDescription = "";

		//Transfer info
		//This is a sortedlist that contains unique ID's and transfer record information
		private SortedList m_oTransfersInProgress = new SortedList();

		public DSSharedFile() 
		{
		}
		
		/// <summary>
		/// This will get the file size. It will also attempt
		/// to lock the file object between reads and writes.
		/// </summary>
		public void GetFileDetails()
		{
			FileInfo oFileInfo = null;

			try 
			{
				//Create a new file stream to lock the file
				this.m_oFileStream = new FileStream(this.m_sFilePath,FileMode.Open,FileAccess.Read);
				//Get the file info
				oFileInfo = new FileInfo(this.m_sFilePath);
				//Save the file size
				this.m_nFileSize = oFileInfo.Length; //Returns in bytes
			} 
			catch (FileNotFoundException ex)
			{
				throw new FileNotFoundException("Unable to open file <" + this.m_sFilePath + "> or unable to lock file for the file server.",ex);
			} //try - catch
		}
		
		/// <summary>
		/// When you are no longer going to serve this file then call this function to unlock the file
		/// </summary>
		public void ReleaseFileDetails()
		{
			if (this.m_oFileStream!=null) 
			{
				//Close the file
				this.m_oFileStream.Close();
				//Remove the file object
				this.m_oFileStream = null;
			} //if(this.m_oFileStream!=null)
		}
		
		/// <summary>
		/// Updates the file transfer progress for this specific file. This allows for multiple
		/// transfers of the same file.
		/// </summary>
		/// <param name="nUniqueTransferID">Provide the unique file transfer ID created earlier from a StartFileTransfer call</param>
		/// <param name="nCurrentPosition">The new curent position in the file</param>
		public void UpdateTransferProgress(long nUniqueTransferID,int nCurrentPosition)
		{
			int nIndex = 0;
			DSFileTransfer oCurrentTransfer = null;

			lock(m_oTransfersInProgress) 
			{
				//Determine if this transfer is already in the list
				nIndex = (int)this.m_oTransfersInProgress.IndexOfKey(nUniqueTransferID);

				if (nIndex!=-1) 
				{
					//Already there, get it					
					oCurrentTransfer = (DSFileTransfer)this.m_oTransfersInProgress.GetByIndex(nIndex);
				} 
				else 
				{
					//Doesn't exist, create a new one
					oCurrentTransfer = new DSFileTransfer();
					//Set the unique ID
					oCurrentTransfer.UniqueFileTransferID = nUniqueTransferID;
					//Set the size the transfer ends at
					oCurrentTransfer.EndFileSize = this.m_nFileSize;
					//Add it to the list
					this.m_oTransfersInProgress.Add(nUniqueTransferID,oCurrentTransfer);
				} //if(nIndex!=-1)

				//Update the position
				oCurrentTransfer.CurrentPosition = nCurrentPosition;
				//Determine if the file transfer is complete
				if (oCurrentTransfer.CurrentPosition==oCurrentTransfer.EndFileSize) 
				{
					//remove it from the list
					this.m_oTransfersInProgress.Remove(nUniqueTransferID);
				}
			} // lock (m_oTransfersInProgress)
		}
		
		/// <summary>
		/// Gets the next x amount of bytes from the file. If there is less bytes to be read
		/// then this will return that amount
		/// </summary>
		/// <param name="nCurrentPosition">The file byte that this chunk will start at</param>
		/// <param name="nAmountToGrab">The amount in bytes that you want to receive at a time.</param>
		/// <returns>A file byte array. This containes the contents of the file from the current
		/// position of the file using the specified chunk size</returns>
		public byte[] GetFileChunk(int nCurrentPosition,int nAmountToGrab) 
		{
			int nAmountRead = 0;
			byte[] oaBuffer = new byte[nAmountToGrab];
			byte[] oaReturnedFileChunk = null;

			//Put the stream into the position indicated
			this.m_oFileStream.Seek(nCurrentPosition,SeekOrigin.Begin);

			//Read the file into the buffer array
			nAmountRead = this.m_oFileStream.Read(oaBuffer,0,oaBuffer.Length);
			
			//If the amount read in doesn't fill the entire size then make a new array
			//with the known values.
			if (nAmountRead<nAmountToGrab) 
			{
				//Initialize the exact size
				oaReturnedFileChunk = new byte[nAmountRead];

				//Loop through the array
				for (int i=0;i<nAmountRead;i++) 
				{
					//Copy in the bytes
					oaReturnedFileChunk[i] = oaBuffer[i];
				}
				//Use the exact sized array
				oaBuffer = oaReturnedFileChunk;
			}
		
			//Return the chunk
			return oaBuffer;
		}
		#region Properties
		public long FileSize 
		{
			get 
			{
				return this.m_nFileSize;
			}
			set 
			{
				this.m_nFileSize = value;
			}
		}
		public string FilePath 
		{
			get 
			{
				return this.m_sFilePath;
			}
			set 
			{
				this.m_sFilePath = value;
			}
		}
		public string FileDescription 
		{
			get 
			{
				return this.m_sFileDescription;
			}
			set 
			{
				this.m_sFileDescription = value;
			}
		}
		public string UniqueFileName 
		{
			get 
			{
				return this.m_sUniqueFileName;
			}
			set 
			{
				this.m_sUniqueFileName = value;
			}
		}
		public SortedList TransfersInProgress 
		{
			get 
			{
				SortedList oTransfersInProgress = null;
				
				lock(m_oTransfersInProgress) 
				{
					oTransfersInProgress = (SortedList)m_oTransfersInProgress.Clone();
				}
				return oTransfersInProgress;
			}
		}
		#endregion
	}


	[Serializable]
	public class DSFileTransfer 
	{
		private FileStream m_oFileStream = null;
		//The next position in the file that needs to be read.
		private int m_nCurrentPosition = 0;
		private long m_nEndFileSize = 0;
		//The unique value used for this transfer. This can be anything message dependant.
		private long m_nUniqueFileTransferID = -1;
		private string m_sUniqueFileName = "";
		//The path to the destination file
		private string m_sDestinationPath = "";

		public DSFileTransfer() 
		{
		}

		/// <summary>
		/// Creates a new file as the destination file that files will be written to on the local drive
		/// </summary>
		public void CreateDestinationFile()
		{
			this.m_oFileStream = new FileStream(m_sDestinationPath,FileMode.Create,FileAccess.Write);
		}
		
		/// <summary>
		/// This will write in the file chunk and update the current position
		/// </summary>
		/// <param name="oaBytes">The bytes to write</param>
		public void WriteFileChunk(byte[] oaBytes)
		{
			this.m_oFileStream.Write(oaBytes,0,oaBytes.Length);
			//A chunk that can't be written (a full disk) fails here, not at the close
			this.m_oFileStream.Flush();
			m_nCurrentPosition += oaBytes.Length;
		}
		
		/// <summary>
		/// This closes the file that is being written.
		/// </summary>
		public void FileTransferComplete()
		{
			this.m_oFileStream.Close();
		}
		#region Properties
		public long UniqueFileTransferID 
		{
			get 
			{
				return this.m_nUniqueFileTransferID;
			}
			set 
			{
				this.m_nUniqueFileTransferID = value;
			}
		}
		public int CurrentPosition 
		{
			get 
			{
				return this.m_nCurrentPosition;
			}
			set 
			{
				this.m_nCurrentPosition = value;
			}
		}
		public string UniqueFileName 
		{
			get 
			{
				return this.m_sUniqueFileName;
			}
			set 
			{
				this.m_sUniqueFileName = value;
			}
		}
		public string DestinationPath 
		{
			get 
			{
				return this.m_sDestinationPath;
			}
			set 
			{
				this.m_sDestinationPath = value;
			}
		}
		public long EndFileSize 
		{
			get 
			{
				return this.m_nEndFileSize;
			}
			set 
			{
				this.m_nEndFileSize = value;
			}
		}
		public double Progress 
		{
			get 
			{
				return ((double)this.m_nCurrentPosition) / this.m_nEndFileSize;
			}
		}
		#endregion
	}
}
