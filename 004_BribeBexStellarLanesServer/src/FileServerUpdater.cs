/*
 * Keeps a fixed list of eight client and server files from the working directory, hosts the ones
 * that exist through a file server on a fixed port, and tells callers which files a client should
 * download based on the version string it reports. The constructor builds the list, first copying
 * build outputs from relative folders when a debugger is attached. HostFileVersionServer should
 * run before GetFilesNeedingUpdateFrom, because it clears the path of any missing file, and those
 * nulls then pass through to callers.
 */
using System;
using System.IO;
using System.Windows.Forms;
using IxtaLia;

namespace BribeBex.StellarLanes.Server
{
    public class FileServerUpdater
    {
        /// <summary>
        /// Port handed to StartFileServer when hosting begins.
        /// </summary>
        private const Int64 m_cFILESERVERPORT = 8701;
        private const String m_cDISTROTEXT = ".distrib";

        private DSFileServer m_oFileServer;
        /// <summary>
        /// One slot per file; a Path is null after hosting if that file was not found.
        /// </summary>
        private structFile[] m_oaFiles;

        public FileServerUpdater()
        {
            String sWorkingDir = Environment.CurrentDirectory + "\\";

            // The slot count is fixed, so the index assignments below must stay within 0 to 7.
            m_oaFiles = new structFile[8];

            //Ensure things are the latest version
            if (System.Diagnostics.Debugger.IsAttached) //Only when debugging
            {
                // Each copy overwrites the destination; a missing source makes File.Copy throw,
                // which aborts construction.
                System.IO.File.Copy(sWorkingDir + "..\\..\\..\\ClientEXE\\bin\\Debug\\StellarLanesClient.exe",  sWorkingDir + "StellarLanesClient.exe", true);
                System.IO.File.Copy(sWorkingDir + "..\\\\..\\\\..\\\\DSIntro.gob", sWorkingDir + "DSIntro.gob", true);
                System.IO.File.Copy(sWorkingDir + "..\\\\..\\\\..\\\\StellarLanes.gob", sWorkingDir + "StellarLanes.gob",true);
                System.IO.File.Copy(sWorkingDir + "..\\..\\..\\ClientEXE\\bin\\Debug\\Recoil.exe", sWorkingDir + "Recoil.exe",true);
                System.IO.File.Copy(sWorkingDir + "..\\..\\..\\ShipBuilder\\bin\\Debug\\ShipBuilder.exe", sWorkingDir + "ShipBuilder.exe",true);
            }

            //Prep the update file list
            m_oaFiles[0].Path = sWorkingDir + "StellarLanesClient.exe";
            m_oaFiles[1].Path = sWorkingDir + "IxtaLia.dll";
            m_oaFiles[2].Path = sWorkingDir + "StellarLanes.dll";
            m_oaFiles[3].Path = sWorkingDir + "DSIntro.gob";
            m_oaFiles[4].Path = sWorkingDir + "StellarLanes.gob";
            m_oaFiles[5].Path = sWorkingDir + "Recoil.exe";
            m_oaFiles[6].Path = sWorkingDir + "StellarLanesServer.exe";
            m_oaFiles[7].Path = sWorkingDir + "ShipBuilder.exe";
        }



        public void HostFileVersionServer()
        {
            m_oFileServer = new DSFileServer();
            m_oFileServer.StartFileServer(m_cFILESERVERPORT);

            for (Int32 x = 0; x < m_oaFiles.Length; x++)
            {
                // A missing file is not hosted, nor offered to outdated clients (whose download would fail on it).
                if (!File.Exists(m_oaFiles[x].Path))
                {
                    m_oaFiles[x].Path = null;
                    continue;
                }
                // Each file is hosted under its bare name, described for example as "Recoil binary
                // for Stellar Lanes."
                m_oFileServer.HostFile(m_oaFiles[x].Path, Path.GetFileName(m_oaFiles[x].Path), Path.GetFileNameWithoutExtension(m_oaFiles[x].Path) + " binary for Stellar Lanes.");
            }
        }



        public String[] GetFilesNeedingUpdateFrom(String sVersionToCheck)
        {
            // The result always has one slot per file. A current client gets all nulls, an
            // outdated one gets the path of every hosted file.
            String[] saRetVal = new String[m_oaFiles.Length];
            String sLatestVersion = "1.0.50"; //The most recent server version that noted file changes.

            if (!sVersionToCheck.StartsWith(sLatestVersion, StringComparison.Ordinal))
                for (Int32 x = 0; x < m_oaFiles.Length; x++)
                    saRetVal[x] = m_oaFiles[x].Path;

            return saRetVal;
        }
        


        #region ------ Structs ------

        /// <summary>
        /// Holds one file's full path, which is read when hosting it and when building update
        /// lists.
        /// </summary>
        private struct structFile
        {
            private String m_sPath;
            private String m_sVersionLastChanged;

            public String Path { get { return m_sPath; } set { m_sPath = value; } }
            public String VersionLastChanged { get { return m_sVersionLastChanged; } set { m_sVersionLastChanged = value; } }
        }

        #endregion


    }
}
