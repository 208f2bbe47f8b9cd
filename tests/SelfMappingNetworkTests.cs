using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IxtaLia;
using StellarLanes.Tests.Peer;
using Xunit;

namespace StellarLanes.Tests
{
    /// <summary>
    /// DSSelfMappingNetwork: node A runs in the peer (TestPeer.exe), node B in the test; both on
    /// 127.0.0.1 with ports and INI files of their own.
    /// </summary>
    public class SelfMappingNetworkTests
    {
        private static int FreePort()
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            int nPort = 0;

            oListener.Start();
            nPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();

            return nPort;
        }

        private static bool WaitFor(Func<bool> oCondition)
        {
            for (int i = 0; i < 150 && oCondition() == false; i++)
                Thread.Sleep(100);

            return oCondition();
        }

        [Fact]
        public void TwoNodesTieInShareUsersAndActivitiesAndSeeOneStop()
        {
            int nPortA = FreePort();
            string sIniA = Path.GetTempFileName();
            string sIniB = Path.GetTempFileName();
            DSSelfMappingNetwork oNodeB = new DSSelfMappingNetwork();
            Process oPeer = null;

            File.WriteAllText(sIniA, "IxtaLia INI v1.1\nName,A\nIP,127.0.0.1\nPort," + nPortA + "\nGUID,guid-a\n");
            // B knows A only as a hookin (no GUID)
            File.WriteAllText(sIniB, "IxtaLia INI v1.1\nName,B\nIP,127.0.0.1\nPort," + FreePort() + "\nGUID,guid-b\n\nHost,[Hookin:0]\n\tIP,127.0.0.1\n\tPort," + nPortA + "\n\n");
            oPeer = PipeTests.StartPeer("node " + sIniA);
            try
            {
                Program.ShortenTimings(oNodeB);
                oNodeB.LoadSettings(sIniB);
                oNodeB.LaunchNetwork();

                Assert.True(WaitFor(() => oNodeB.KnownUsers.ContainsKey("guid-a")));
                Assert.NotNull(PipeTests.WaitForLine(oPeer, "user B Online"));
                Assert.True(WaitFor(() => oNodeB.HookinPoints.Count == 0));

                oNodeB.UpdateMyStatus(enumStatus.Online, "racing", "activity-1", null, null);
                Assert.NotNull(PipeTests.WaitForLine(oPeer, "user B Online racing"));

                oPeer.Kill();
                Assert.True(WaitFor(() => ((User)oNodeB.KnownUsers.GetByKey("guid-a")).Status == enumStatus.Offline));
            }
            finally
            {
                oNodeB.Dispose();
                if (oPeer.HasExited == false)
                    oPeer.Kill();
                File.Delete(sIniA);
                File.Delete(sIniB);
            }
        }

        [Fact]
        public void ClientRegistrationKeepsUsersInOrder()
        {
            ClientRegistration oRegistration = new ClientRegistration();
            int nUpdates = 0;

            oRegistration.ClientListUpdate += delegate { nUpdates++; };
            oRegistration.RegisterUser("127.0.0.1", "first", 1001);
            oRegistration.RegisterUser("127.0.0.2", "second", 1002);

            Assert.Equal(2, nUpdates);
            Assert.Equal(2, oRegistration.NumberOfUsers);
            Assert.Equal("first", ((User)oRegistration.Users[0L]).Name);
            Assert.Equal(1002, ((User)oRegistration.Users[1L]).Port);
        }
    }
}
