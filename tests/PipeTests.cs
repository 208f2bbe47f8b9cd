using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using IxtaLia;
using StellarLanes.Tests.Peer;
using Xunit;

namespace StellarLanes.Tests
{
    /// <summary>
    /// DSNamedPipe between two processes: the peer (TestPeer.exe under mono) hosts, the test gets.
    /// </summary>
    public class PipeTests
    {
        /// <summary>
        /// Starts TestPeer.exe with the arguments and waits for its "ready".
        /// </summary>
        internal static Process StartPeer(string sArgs)
        {
            string sExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestPeer.exe");
            ProcessStartInfo oInfo = new ProcessStartInfo("mono", "\"" + sExe + "\" " + sArgs);
            Process oPeer = null;

            oInfo.UseShellExecute = false;
            oInfo.RedirectStandardInput = true;
            oInfo.RedirectStandardOutput = true;
            oPeer = Process.Start(oInfo);
            Assert.NotNull(WaitForLine(oPeer, "ready"));

            return oPeer;
        }

        /// <summary>
        /// Reads the peer's output up to a line starting with sStart (null if none comes within 15 s).
        /// </summary>
        internal static string WaitForLine(Process oPeer, string sStart)
        {
            Task<string> oRead = Task.Run(() =>
            {
                string sLine = oPeer.StandardOutput.ReadLine();

                while (sLine != null && sLine.StartsWith(sStart) == false)
                    sLine = oPeer.StandardOutput.ReadLine();
                return sLine;
            });

            return oRead.Wait(15000) ? oRead.Result : null;
        }

        [Fact]
        public void GetPipeReachesWhatAnotherProcessSet()
        {
            string sPipeName = "PipeTests" + Guid.NewGuid().ToString("N");
            DSNamedPipe oPipe = new DSNamedPipe();
            Process oPeer = StartPeer("pipe " + sPipeName);

            try
            {
                PeerObject oObject = (PeerObject)oPipe.GetPipe(sPipeName, typeof(PeerObject));
                PeerData oData = (PeerData)oPipe.GetPipe(sPipeName + "Data", typeof(PeerData));

                Assert.Equal(oPeer.Id, oObject.GetProcessID());
                Assert.Equal("host data", oData.m_sName);
                Assert.Equal(42, oData.m_nValue);
                Assert.Null(oPipe.GetPipe(sPipeName + "None", typeof(PeerData)));
            }
            finally
            {
                oPeer.Kill();
                // the IPC channel's sockets under Mono
                foreach (string sFile in Directory.GetFiles(Path.GetTempPath(), sPipeName + "*"))
                    File.Delete(sFile);
            }
        }
    }
}
