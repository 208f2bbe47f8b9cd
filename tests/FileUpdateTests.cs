using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using BribeBex.StellarLanes.Client;
using BribeBex.StellarLanes.Server;
using BribeBex.StellarLanes.SharedDLL;
using IxtaLia;
using Xunit;

namespace StellarLanes.Tests
{
    /// <summary>
    /// Client updates: the server's patch answer (FileServerUpdater) and its file server (DSFileServer),
    /// fetched from on loopback by the client's FileDownloader through DSFileClient.
    /// </summary>
    public class FileUpdateTests
    {
        private const int m_cFILESERVERPORT = 48701;

        [Fact]
        public void ACurrentClientNeedsNoFileAnOutdatedOneEveryListedFile()
        {
            // What Application.ProductVersion gives the client
            string sClientVersion = typeof(FileDownloader).Assembly
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
            FileServerUpdater oUpdater = new FileServerUpdater();
            List<string> oNames = new List<string>();

            Assert.All(oUpdater.GetFilesNeedingUpdateFrom(sClientVersion), sFile => Assert.Null(sFile));
            foreach (string sFile in oUpdater.GetFilesNeedingUpdateFrom("1.0.49.0"))
            {
                oNames.Add(sFile.Substring(sFile.LastIndexOfAny(new char[] { '/', '\\' }) + 1));
            }
            Assert.Equal(new[] { "StellarLanesClient.exe", "IxtaLia.dll", "StellarLanes.dll", "DSIntro.gob",
                "StellarLanes.gob", "Recoil.exe", "StellarLanesServer.exe", "ShipBuilder.exe" }, oNames);
        }

        [Fact]
        public void ServedFilesArriveIntactWithProgressRecoilPutsThemInPlaceAnUnservedOneFails()
        {
            // the server shares files of its current folder only
            string sServed = Path.Combine(Environment.CurrentDirectory, "FileUpdateTests");
            string sOutside = Path.Combine(Path.GetTempPath(), "FileUpdateTests.bin");
            byte[] oaBig = new byte[200000];
            byte[] oaSmall = { 1, 2, 3 };
            DSGobFile oGob = new DSGobFile();
            DSGobTable oSettings = new DSGobTable();
            // The server's file server runs in a domain of its own, as in its own program: each side
            // registers a tcp channel.
            AppDomain oServerDomain = AppDomain.CreateDomain("FileServer", null, AppDomain.CurrentDomain.SetupInformation);

            new Random(5).NextBytes(oaBig);
            Directory.CreateDirectory(sServed);
            File.WriteAllBytes(Path.Combine(sServed, "Big.bin"), oaBig);
            File.WriteAllBytes(Path.Combine(sServed, "Small.bin"), oaSmall);
            File.WriteAllBytes(sOutside, oaSmall);
            oSettings.TableName = GobConstants.m_cTABLE_SETTINGS;
            oSettings.TableType = enumTableType.DataTable; // not a texture for the resource manager to load
            oSettings.AddColumn(GobConstants.m_cSETTING_FILESERVERIP);
            oSettings.AddColumn(GobConstants.m_cSETTING_FILESERVERPORT, typeof(long));
            oSettings.AddRow();
            oSettings.SetData(GobConstants.m_cSETTING_FILESERVERIP, 0, "127.0.0.1");
            oSettings.SetData(GobConstants.m_cSETTING_FILESERVERPORT, 0, (long)m_cFILESERVERPORT);
            // sorts before the shipped gob another test may have loaded, so these settings are found first
            oGob.FileName = "!FileUpdateTests.gob";
            oGob.AddTable(oSettings);
            DSResourceManager.GetGlobalInstance().LoadGob(oGob);
            try
            {
                DSFileServer oServer = (DSFileServer)oServerDomain.CreateInstanceAndUnwrap(
                    typeof(DSFileServer).Assembly.FullName, typeof(DSFileServer).FullName);
                oServer.StartFileServer(m_cFILESERVERPORT);
                oServer.HostFile(Path.Combine(sServed, "Big.bin"), "Big.bin", "Big binary for Stellar Lanes.");
                oServer.HostFile(Path.Combine(sServed, "Small.bin"), "Small.bin", "Small binary for Stellar Lanes.");
                Assert.ThrowsAny<Exception>(() => oServer.HostFile(sOutside, "Outside.bin", ""));

                // the server answers with its own paths; the client fetches by file name
                HashSet<string> oProgress = new HashSet<string>();
                FileDownloader oDownloader = new FileDownloader();
                DSFileDownloadCompletedEventArgs oDone = Download(oDownloader,
                    new[] { Path.Combine(sServed, "Big.bin"), Path.Combine(sServed, "Small.bin") }, oProgress);
                Assert.True(oDone.Successful, oDone.Error?.ToString());
                Assert.Equal(oaBig, File.ReadAllBytes(Environment.CurrentDirectory + "\\Big.bin.dwnlded"));
                Assert.Equal(oaSmall, File.ReadAllBytes(Environment.CurrentDirectory + "\\Small.bin.dwnlded"));
                Assert.Contains("Big.bin 1 of 2 part way", oProgress);
                Assert.Contains("Small.bin 2 of 2", oProgress);

                // as on exit: Recoil puts the downloads in place of the files
                string sFile = Environment.CurrentDirectory + "\\Big.bin";
                File.WriteAllText(sFile, "old");
                oDownloader.ReplaceExecutables(false);
                for (int i = 0; i < 100 && File.Exists(sFile + ".dwnlded"); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(oaBig, File.ReadAllBytes(sFile));

                oDone = Download(new FileDownloader(), new[] { Path.Combine(sServed, "Missing.bin") }, oProgress);
                Assert.False(oDone.Successful);
                Assert.Contains("Missing.bin", oDone.Error.Message);

                // a download whose file can't be written (a full disk) fails
                sFile = Environment.CurrentDirectory + "/Small.bin.dwnlded";
                File.Delete(sFile);
                System.Diagnostics.Process.Start("ln", "-s /dev/full " + sFile).WaitForExit();
                oDone = Download(new FileDownloader(), new[] { Path.Combine(sServed, "Small.bin") }, oProgress);
                Assert.False(oDone.Successful);
                Assert.Contains("Disk full", oDone.Error.Message);
            }
            finally
            {
                File.Delete(Environment.CurrentDirectory + "/Small.bin.dwnlded");
                File.Delete(sOutside);
                DSResourceManager.GetGlobalInstance().RemoveGob(oGob.FileName);
                AppDomain.Unload(oServerDomain);
            }
        }

        /// <summary>
        /// Downloads as the client's lobby does, noting "file n of m" for each progress event
        /// (with "part way" while the file is partly in).
        /// </summary>
        private static DSFileDownloadCompletedEventArgs Download(FileDownloader oDownloader, string[] saFiles,
            HashSet<string> oProgress)
        {
            DSFileDownloadCompletedEventArgs oDone = null;
            ManualResetEvent oFinished = new ManualResetEvent(false);

            oDownloader.FileTransferProgress += (oSender, e) =>
            {
                DSFileDownloadProgresEventArgs oArgs = (DSFileDownloadProgresEventArgs)e;
                lock (oProgress)
                {
                    oProgress.Add(Path.GetFileName(oArgs.CurFile) + " " + oArgs.FileIndex + " of "
                        + oArgs.NumberOfFiles + (oArgs.FileProgress > 0 && oArgs.FileProgress < 1 ? " part way" : ""));
                }
            };
            oDownloader.FileTransferComplete += (oSender, e) =>
            {
                oDone = (DSFileDownloadCompletedEventArgs)e;
                oFinished.Set();
            };
            oDownloader.DownloadFiles(saFiles);
            Assert.True(oFinished.WaitOne(30000), "download timed out");
            Assert.Equal(oDone.Successful, oDownloader.DownloadingSuccessful);
            return oDone;
        }
    }
}
