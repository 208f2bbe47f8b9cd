/*
 * Downloads a list of files from a file server on a background thread, then swaps them into the
 * working directory. DownloadFiles records the list, hooks the file client's update, completed and
 * failed events, and starts FileDownloadLoop. That loop fetches each file in turn, waiting on the
 * m_bDownloading flag that the three client handlers clear. It reports progress and the final
 * outcome through this class's own events. ReplaceExecutables reads the same list later, so it
 * relies on a prior DownloadFiles call and on the ".dwnlded" copies that call saved.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;

using IxtaLia;
using BribeBex.StellarLanes.SharedDLL;

namespace BribeBex.StellarLanes.Client
{
    /// <summary>
    /// Raised once per download run with the outcome; on failure Error holds the exception caught
    /// by the loop.
    /// </summary>
    [Serializable]
    public class DSFileDownloadCompletedEventArgs : EventArgs
    {
        private bool m_bSuccessful;
        public bool Successful
        {
            get { return m_bSuccessful; }
            set { m_bSuccessful = value; }
        }

        private Exception m_oError;
        public Exception Error
        {
            get { return m_oError; }
            set { m_oError = value; }
        }
		
	  public DSFileDownloadCompletedEventArgs( bool bSuccessful, Exception oError ) : base()
	  {
            m_bSuccessful = bSuccessful;
            m_oError = oError;
	  }
		
    }

    /// <summary>
    /// Progress snapshot: FileIndex is 1-based, and both progress values are fractions with 1
    /// meaning done.
    /// </summary>
    [Serializable]
    public class DSFileDownloadProgresEventArgs : EventArgs
    {
        private string m_sCurFile = "";
        public string CurFile
        {
            get { return m_sCurFile; }
            set { m_sCurFile = value; }
        }

        private int m_nFileIndex;
        public int FileIndex
        {
            get { return m_nFileIndex; }
            set { m_nFileIndex = value; }
        }

        private int m_nNumberOfFiles;
        public int NumberOfFiles
        {
            get { return m_nNumberOfFiles; }
            set { m_nNumberOfFiles = value; }
        }

        private double m_nFileProgress;
        public double FileProgress
        {
            get { return m_nFileProgress; }
            set { m_nFileProgress = value; }
        }

        private double m_nTotalProgress;
        public double TotalProgress
        {
            get { return m_nTotalProgress; }
            set { m_nTotalProgress = value; }
        }

	  public DSFileDownloadProgresEventArgs( string sCurFile, int nFileIndex, int nNumberOfFiles, double nFileProgress, double nTotalProgress ) : base()
	  {
            m_sCurFile = sCurFile;
            m_nFileIndex = nFileIndex;
            m_nNumberOfFiles = nNumberOfFiles;
            m_nFileProgress = nFileProgress;
            m_nTotalProgress = nTotalProgress;
	  }
		
    }

    /// <summary>
    /// Both events are declared as plain EventHandler and raised with a null sender, so handlers
    /// must cast the EventArgs to the matching DS type.
    /// </summary>
    public class FileDownloader
    {
        #region File Download Events
        public event EventHandler FileTransferProgress;
        /// <summary>
        /// The args object is built only when someone subscribes. The loop calls this on every pass
        /// while a file transfers, so subscribers get a rapid stream of events on the download
        /// thread.
        /// </summary>
        protected void RaiseFileTransferProgressEvent( string sCurFile, int nFileIndex, int nNumberOfFiles, double nFileProgress, double nTotalProgress )
        {
            DSFileDownloadProgresEventArgs oArgs = null;

            if ( FileTransferProgress != null )
            {
                oArgs = new DSFileDownloadProgresEventArgs( sCurFile, nFileIndex, nNumberOfFiles, nFileProgress, nTotalProgress );
                FileTransferProgress( null, oArgs );
            }
        }

        public event EventHandler FileTransferComplete;
        /// <summary>
        /// Invoked from the download thread, never from the caller of DownloadFiles.
        /// </summary>
        protected void RaiseFileTransferCompleteEvent( bool bSuccessful, Exception oEx )
        {
            DSFileDownloadCompletedEventArgs oArgs = new DSFileDownloadCompletedEventArgs( bSuccessful, oEx );

            if ( FileTransferComplete != null )
                FileTransferComplete( null, oArgs );
        }
        #endregion

        private bool m_bDownloadingSuccessful;
        public bool DownloadingSuccessful 
        {
            get
            {
                return m_bDownloadingSuccessful;
            }
            set
            {
                m_bDownloadingSuccessful = value;
            }
        }
        private bool m_bDownloading = false;
        private string m_sTransferError = null;
        private double m_nCurrentFileProgress = 0;

        private DSFileClient m_oFileClient;

        private string[] m_saFilesNeedingDownloading;

        private const string m_cDWNLDTEXT = ".dwnlded";

        private Thread m_oDownloadLoop;

		public FileDownloader()
		{
		}

        public void DownloadFiles( string[] saFilesNeedingDownloading )
        {
            m_saFilesNeedingDownloading = saFilesNeedingDownloading;

            // A new client is created on each call, and the handlers below write the shared fields
            // that the loop polls.
            m_oFileClient = new IxtaLia.DSFileClient();
            m_oFileClient.FileTransferUpdate += new EventHandler( TransferUpdate );
            m_oFileClient.FileTransferCompleted += new EventHandler( TransferCompleted );
            m_oFileClient.FileTransferFailed += new EventHandler( TransferFailed );

              m_oDownloadLoop = new Thread( new ThreadStart( FileDownloadLoop ) );
            // As a background thread it does not keep the process alive if the application exits
            // mid-download.
            m_oDownloadLoop.IsBackground = true;
            m_oDownloadLoop.Start();
        }

        private void FileDownloadLoop()
        {
            string sFileServerIP = "";
            string sDownloadLoc;
            long nFileServerPort = 0;
            double nTotalProgress = 0;

            DSGobTable oSettingsTable;

            try
            {
                // Server address and port come from row 0 of the settings table. The port is
                // unboxed as long, so any other stored type throws and ends up in the catch as a
                // failed download.
                oSettingsTable = DSResourceManager.GetGlobalInstance().GetGobTable( GobConstants.m_cTABLE_SETTINGS );
                sFileServerIP = (string)oSettingsTable.FindValue( 0, GobConstants.m_cSETTING_FILESERVERIP );
                nFileServerPort = (long)oSettingsTable.FindValue( 0, GobConstants.m_cSETTING_FILESERVERPORT );

                m_oFileClient.ConnectToFileServer( sFileServerIP, nFileServerPort );

                for ( int i = 0; i < m_saFilesNeedingDownloading.Length; i++ )
                {
                    // The flag is set before the transfer starts, so a completed or failed event
                    // cannot be lost by being cleared before the wait begins.
                    m_bDownloading = true;

                    // Only the file name part is kept, so each file lands in the current directory
                    // with ".dwnlded" appended, e.g. "data/a.dll" becomes "a.dll.dwnlded".
                    sDownloadLoc = System.Environment.CurrentDirectory + "\\" + Path.GetFileName( m_saFilesNeedingDownloading[ i ] ) + m_cDWNLDTEXT;

                    m_oFileClient.StartFileTransfer( Path.GetFileName( m_saFilesNeedingDownloading[ i ] ), sDownloadLoc );

                    while ( m_bDownloading )
                    {
                        // With 4 files, i = 2 and the current file half done: (2 + 0.5) / 4 =
                        // 0.625.
                        nTotalProgress = ( (double)i + m_nCurrentFileProgress ) / (double)m_saFilesNeedingDownloading.Length;

                        RaiseFileTransferProgressEvent( m_saFilesNeedingDownloading[ i ], i + 1, m_saFilesNeedingDownloading.Length, m_nCurrentFileProgress, nTotalProgress );
                    }
                    // A failure recorded by TransferFailed stops the whole run, and the remaining
                    // files are not attempted.
                    if ( m_sTransferError != null )
                        throw new Exception( m_sTransferError );
                }

                // Done with the file server: ends the client's transfer loop, which otherwise polls on
                // and, aborted at exit, rethrows as a fatal error.
                m_oFileClient.Dispose();
                m_bDownloadingSuccessful = true;

                RaiseFileTransferCompleteEvent( true, null );
            }
            catch ( Exception oEx )
            {
                // A failure during connection or any transfer disposes the client and reports
                // false with the exception.
                m_oFileClient.Dispose();
                RaiseFileTransferCompleteEvent( false, oEx );
            }
        }

        public void ReplaceExecutables( bool bLaunchWhenDone )
        {
            string sBinarySwap = "";
            string sCmd = "";
            string sDownloadLoc = string.Empty;
            string sFilePath = string.Empty;

            // The program's path as is: Mono starts no file by a quoted, backslashed or differently cased name.
            sBinarySwap = Path.Combine( System.Environment.CurrentDirectory, "Recoil.exe" );

            // Recoil.exe is copied over in place before it is started below. Every other file is
            // passed to it as a quoted pair, target first and then downloaded copy.
            for ( int i = 0; i < m_saFilesNeedingDownloading.Length; i++ )
            {
                sDownloadLoc = System.Environment.CurrentDirectory + "\\" + Path.GetFileName( m_saFilesNeedingDownloading[ i ] ) + m_cDWNLDTEXT;
                sFilePath = System.Environment.CurrentDirectory + "\\" + Path.GetFileName( m_saFilesNeedingDownloading[ i ] );

                if ( Path.GetFileName( m_saFilesNeedingDownloading[ i ] ).ToUpper() == "RECOIL.EXE" )
                {
                    File.Copy( sDownloadLoc, sFilePath, true );
                    File.Delete( sDownloadLoc );
                }
                else
                {
                    // For "a.dll" this appends "\"<dir>\\a.dll\" \"<dir>\\a.dll.dwnlded\" ".
                    sCmd = sCmd + "\"" + sFilePath + "\" \"" + sDownloadLoc + "\" ";
                }
            }

            // " /d " is always appended. With bLaunchWhenDone, "/l:" plus this process's full
            // command line follows it.
            sCmd += " /d ";

            if ( bLaunchWhenDone )
                sCmd = sCmd + "/l:" + System.Environment.CommandLine + " ";

            Process.Start( sBinarySwap, sCmd );
        }

        private void TransferUpdate( object sender, EventArgs e )
        {
            DSFileTransferEventArgs oFiles = (DSFileTransferEventArgs)e;
            // This is the running fraction of the current file that the polling loop folds into
            // total progress.
            m_nCurrentFileProgress = oFiles.Progress;
        }

        private void TransferCompleted( object sender, EventArgs e )
        {
            DSFileTransferEventArgs oFiles = (DSFileTransferEventArgs)e;
            // Progress is forced to 1 so the final figure for this file counts it as fully done.
            m_nCurrentFileProgress = 1;
            m_bDownloading = false;
        }

        private void TransferFailed( object sender, EventArgs e )
        {
            // Only the error text is kept, and the loop rethrows it as a plain Exception.
            m_sTransferError = ( (DSFileTransferErrorEventArgs)e ).Error;
            m_bDownloading = false;
        }
    }
}
