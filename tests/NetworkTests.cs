using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IxtaLia;
using Microsoft.DirectX.DirectPlay;
using Xunit;

namespace StellarLanes.Tests
{
    /// <summary>
    /// The engine's UDP transport: DSNetworkPacket's bytes, and a host and a joining peer on loopback
    /// going through DSNetworkBuffered as both programs do.
    /// </summary>
    public class NetworkTests
    {
        private const int m_cHOSTPORT = 46461;
        private const int m_cRELAYPORT = 46462;

        [Fact]
        public void PacketBytesGiveBackEveryParameterWithItsTypeAndTheHeader()
        {
            object[] oaValues = { true, 'x', (byte)200, (short)-300, -70000, 1L << 40, 1.5f, -2.25d, 3.75m,
                new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), "héllo", null };

            foreach (object oValue in oaValues)
            {
                DSNetworkPacket oSent = new DSNetworkPacket(9L, oValue, "next");
                oSent.SystemMessage = true;
                oSent.GuarenteedDelivery = true;
                oSent.MessageID = 12;
                oSent.SocketIDSentFrom = 3;
                oSent.SocketIDToSendTo = 4;
                byte[] oaBytes = oSent.GetPacketByteArray();
                // the receive buffer is reused, so stale bytes follow the packet
                byte[] oaBuffer = new byte[oaBytes.Length + 40];
                for (int nIndex = 0; nIndex < oaBuffer.Length; nIndex++)
                {
                    oaBuffer[nIndex] = (nIndex < oaBytes.Length ? oaBytes[nIndex] : (byte)0xEE);
                }

                DSNetworkPacket oRead = new DSNetworkPacket();
                oRead.ParsePacket(oaBuffer);
                Assert.Equal(oValue, oRead.GetParamater(0));
                Assert.Equal(oValue?.GetType(), oRead.GetParamater(0)?.GetType());
                Assert.Equal("next", oRead.GetParamater(1));
                Assert.Null(oRead.GetParamater(2));
                Assert.Equal(new object[] { 9L, true, true, 12L, 3L, 4L, oaBytes.Length },
                    new object[] { oRead.MsgType, oRead.SystemMessage, oRead.GuarenteedDelivery, oRead.MessageID,
                        oRead.SocketIDSentFrom, oRead.SocketIDToSendTo, oRead.m_nPacketLength });

                DSNetworkPacket oFromDX = new DSNetworkPacket(new ReceiveEventArgs(
                    new ReceiveMessage { SenderID = 5, ReceiveData = oSent.GetPacketDX() }));
                Assert.Equal(oValue, oFromDX.GetParamater(0));
                Assert.Equal(5L, oFromDX.SocketIDSentFrom);
            }
            Assert.Throws<Exception>(() => new DSNetworkPacket(1L, new object()).GetPacketByteArray());
        }

        [Fact]
        public void JoinerShowsUpOnTheHostItsGuaranteedMessageArrivesOnceAndItsQuitReachesTheHost()
        {
            List<string> oHostLog = new List<string>();
            List<DSNetworkPacket> oReceived = new List<DSNetworkPacket>();
            bool bConnected = false;
            DSNetworkBuffered oHost = StartHost(oHostLog, oReceived);
            DSNetworkBuffered oJoiner = new DSNetworkBuffered();

            try
            {
                oJoiner.Initialize(m_oAppGuid, ProtocolType.Udp);
                oJoiner.RegisterDelegate_Connection((oCode, sDescription, bSuccess) => bConnected = bSuccess);
                oJoiner.JoinGame("Pilot", "127.0.0.1", m_cHOSTPORT);
                WaitFor(() => bConnected && oJoiner.PlayerWhoIsHost != null, oHost, oJoiner);
                Assert.Equal(new[] { "joined App Server (us)", "joined Pilot" }, oHostLog);
                Assert.Equal("App Server", oJoiner.PlayerWhoIsHost.Name);
                Assert.Equal(2L, oJoiner.Me.SocketID);

                DSNetworkPacket oSent = new DSNetworkPacket(42L, "hello", 7, 1L << 40, 2.5, true);
                oSent.GuarenteedDelivery = true;
                oJoiner.SendMsg(oJoiner.PlayerWhoIsHost, oSent);
                WaitFor(() => oReceived.Count > 0, oHost, oJoiner);
                Thread.Sleep(1500); // past the one-second resend of a packet still un-ACKed
                WaitFor(() => true, oHost, oJoiner);
                DSNetworkPacket oGot = Assert.Single(oReceived);
                Assert.Equal(new object[] { 42L, "hello", 7, 1L << 40, 2.5, true },
                    new object[] { oGot.MsgType, oGot.GetParamater(0), oGot.GetParamater(1), oGot.GetParamater(2),
                        oGot.GetParamater(3), oGot.GetParamater(4) });

                WaitFor(() => oJoiner.Latency > 0d && oHost.Latency > 0d, oHost, oJoiner); // pings every 3 seconds
                Assert.InRange(oJoiner.Latency, 0d, 1d);

                oJoiner.QuitGame();
                WaitFor(() => oHostLog.Contains("quit Pilot"), oHost);
                Assert.Single(oHost.Players);
            }
            finally
            {
                oHost.QuitGame();
            }
        }

        [Fact]
        public void LostGuaranteedPacketIsResentOnceAndAnOlderPacketOfAStoppedTypeIsDropped()
        {
            List<string> oHostLog = new List<string>();
            List<DSNetworkPacket> oReceived = new List<DSNetworkPacket>();
            DSNetworkBuffered oHost = StartHost(oHostLog, oReceived);
            DSNetworkBuffered oJoiner = new DSNetworkBuffered();
            Socket oRelay = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            List<long> oDropped = new List<long>();
            byte[] oaHeld = null;

            // Between joiner and host: drops the first packet of type 42, holds the first of type 43
            // back until the next one has gone by.
            oRelay.Bind(new IPEndPoint(IPAddress.Loopback, m_cRELAYPORT));
            Thread oRelayThread = new Thread(() =>
            {
                EndPoint oHostEndPoint = new IPEndPoint(IPAddress.Loopback, m_cHOSTPORT);
                EndPoint oJoinerEndPoint = null;
                byte[] oaBuffer = new byte[65500];
                while (true)
                {
                    EndPoint oFrom = new IPEndPoint(IPAddress.Any, 0);
                    byte[] oaBytes;
                    try
                    {
                        oaBytes = new byte[oRelay.ReceiveFrom(oaBuffer, ref oFrom)];
                    }
                    catch (Exception)
                    {
                        return; // closed at the end of the test
                    }
                    Array.Copy(oaBuffer, oaBytes, oaBytes.Length);
                    if (oFrom.Equals(oHostEndPoint))
                    {
                        oRelay.SendTo(oaBytes, oJoinerEndPoint);
                        continue;
                    }
                    oJoinerEndPoint = oFrom;
                    DSNetworkPacket oPacket = new DSNetworkPacket();
                    oPacket.ParsePacket(oaBytes);
                    if (!oPacket.SystemMessage && oPacket.MsgType == 42L && oDropped.Count == 0)
                    {
                        oDropped.Add(oPacket.MessageID);
                        continue;
                    }
                    if (!oPacket.SystemMessage && oPacket.MsgType == 43L && oaHeld == null)
                    {
                        oaHeld = oaBytes;
                        continue;
                    }
                    oRelay.SendTo(oaBytes, oHostEndPoint);
                    if (!oPacket.SystemMessage && oPacket.MsgType == 43L)
                    {
                        oRelay.SendTo(oaHeld, oHostEndPoint);
                    }
                }
            });
            oRelayThread.IsBackground = true;
            oRelayThread.Start();

            try
            {
                oHost.StopObsoletePackets(43L);
                oJoiner.Initialize(m_oAppGuid, ProtocolType.Udp);
                oJoiner.JoinGame("Pilot", "127.0.0.1", m_cRELAYPORT);
                WaitFor(() => oJoiner.PlayerWhoIsHost != null && oHost.Players.Count == 2, oHost, oJoiner);

                DSNetworkPacket oSent = new DSNetworkPacket(42L, "again");
                oSent.GuarenteedDelivery = true;
                oJoiner.SendMsg(oJoiner.PlayerWhoIsHost, oSent);
                WaitFor(() => oReceived.Count == 1, oHost, oJoiner);
                oJoiner.SendMsg(oJoiner.PlayerWhoIsHost, 43L, "older");
                oJoiner.SendMsg(oJoiner.PlayerWhoIsHost, 43L, "newer");
                Thread.Sleep(1500);
                WaitFor(() => true, oHost, oJoiner);

                Assert.Equal(new object[] { oDropped[0], "again", "newer" },
                    new object[] { oReceived[0].MessageID, oReceived[0].GetParamater(0), oReceived[1].GetParamater(0) });
                Assert.Equal(2, oReceived.Count);
                oJoiner.QuitGame();
            }
            finally
            {
                oHost.QuitGame();
                oRelay.Close();
            }
        }

        [Fact]
        public void ABroadcastLostOnTheWayToOneJoinerIsResentAndSameNumberedMessagesOfTwoPeersBothArrive()
        {
            List<DSNetworkPacket> oReceived = new List<DSNetworkPacket>();
            DSNetworkBuffered oHost = StartHost(new List<string>(), oReceived);
            DSNetworkBuffered oRelayed = new DSNetworkBuffered();
            DSNetworkBuffered oDirect = new DSNetworkBuffered();
            List<DSNetworkPacket> oToRelayed = new List<DSNetworkPacket>();
            List<DSNetworkPacket> oToDirect = new List<DSNetworkPacket>();
            Socket oRelay = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            bool bDropped = false;

            // Between the relayed joiner and the host: drops the first packet of type 44 on its way to the joiner.
            oRelay.Bind(new IPEndPoint(IPAddress.Loopback, m_cRELAYPORT));
            Thread oRelayThread = new Thread(() =>
            {
                EndPoint oHostEndPoint = new IPEndPoint(IPAddress.Loopback, m_cHOSTPORT);
                EndPoint oJoinerEndPoint = null;
                byte[] oaBuffer = new byte[65500];
                while (true)
                {
                    EndPoint oFrom = new IPEndPoint(IPAddress.Any, 0);
                    DSNetworkPacket oPacket = new DSNetworkPacket();
                    int nLength;
                    try
                    {
                        nLength = oRelay.ReceiveFrom(oaBuffer, ref oFrom);
                    }
                    catch (Exception)
                    {
                        return; // closed at the end of the test
                    }
                    oPacket.ParsePacket(oaBuffer);
                    if (!oFrom.Equals(oHostEndPoint))
                    {
                        oJoinerEndPoint = oFrom;
                        oRelay.SendTo(oaBuffer, nLength, SocketFlags.None, oHostEndPoint);
                    }
                    else if (!oPacket.SystemMessage && oPacket.MsgType == 44L && !bDropped)
                    {
                        bDropped = true;
                    }
                    else
                    {
                        oRelay.SendTo(oaBuffer, nLength, SocketFlags.None, oJoinerEndPoint);
                    }
                }
            });
            oRelayThread.IsBackground = true;
            oRelayThread.Start();

            try
            {
                oRelayed.Initialize(m_oAppGuid, ProtocolType.Udp);
                oRelayed.RegisterDelegate_DataReceived((oSender, oPacket) => oToRelayed.Add(oPacket));
                oRelayed.JoinGame("Relayed", "127.0.0.1", m_cRELAYPORT);
                oDirect.Initialize(m_oAppGuid, ProtocolType.Udp);
                oDirect.RegisterDelegate_DataReceived((oSender, oPacket) => oToDirect.Add(oPacket));
                oDirect.JoinGame("Direct", "127.0.0.1", m_cHOSTPORT);
                WaitFor(() => oHost.Players.Count == 3 && oRelayed.Players.Count == 3 && oDirect.Players.Count == 3, oHost, oRelayed, oDirect);

                // The direct joiner ACKs the host's broadcast; the relayed joiner's copy is lost.
                DSNetworkPacket oBroadcast = new DSNetworkPacket(44L, "all");
                oBroadcast.GuarenteedDelivery = true;
                oHost.SendMsg(oBroadcast);
                WaitFor(() => oToRelayed.Exists(o => o.MsgType == 44L), oHost, oRelayed, oDirect);
                Assert.True(bDropped);
                Assert.Single(oToRelayed, o => o.MsgType == 44L);
                Assert.Single(oToDirect, o => o.MsgType == 44L);

                // The host and the direct joiner number their messages each from one; other messages
                // bring them to the same number, then each sends one to all.
                DSNetworkPacket oFromHost, oFromPeer;
                do
                {
                    long nHostID = 0, nPeerID = 0;
                    while (nHostID == 0 || nHostID != nPeerID)
                    {
                        DSNetworkPacket oOther = new DSNetworkPacket(46L);
                        if (nHostID <= nPeerID)
                        {
                            oHost.SendMsg(oOther);
                            nHostID = oOther.MessageID;
                        }
                        else
                        {
                            oDirect.SendMsg(oDirect.PlayerWhoIsHost, oOther);
                            nPeerID = oOther.MessageID;
                        }
                    }
                    oFromHost = new DSNetworkPacket(45L, "host");
                    oFromPeer = new DSNetworkPacket(45L, "peer");
                    oHost.SendMsg(oFromHost);
                    oDirect.SendMsg(oFromPeer);
                } while (oFromHost.MessageID != oFromPeer.MessageID);
                Func<string, bool> bArrived = sFrom => oToRelayed.Exists(o => o.MsgType == 45L && o.MessageID == oFromHost.MessageID && (string)o.GetParamater(0) == sFrom);
                WaitFor(() => bArrived("host") && bArrived("peer"), oHost, oRelayed, oDirect);
                Assert.True(bArrived("host") && bArrived("peer"));

                oRelayed.QuitGame();
                oDirect.QuitGame();
            }
            finally
            {
                oHost.QuitGame();
                oRelay.Close();
            }
        }

        private static readonly Guid m_oAppGuid = Guid.NewGuid();

        /// <summary>
        /// Hosts as the server does, logging joins and quits and keeping the packets it receives.
        /// </summary>
        private static DSNetworkBuffered StartHost(List<string> oLog, List<DSNetworkPacket> oReceived)
        {
            DSNetworkBuffered oHost = new DSNetworkBuffered();

            oHost.Initialize(m_oAppGuid, ProtocolType.Udp);
            oHost.RegisterDelegate_PlayerJoined((oPlayer, bUs) => { lock (oLog) { oLog.Add("joined " + oPlayer.Name + (bUs ? " (us)" : "")); } });
            oHost.RegisterDelegate_PlayerQuit(oPlayer => { lock (oLog) { oLog.Add("quit " + oPlayer.Name); } });
            oHost.RegisterDelegate_DataReceived((oSender, oPacket) => oReceived.Add(oPacket));
            oHost.HostGame("Test", "App Server", m_cHOSTPORT);

            return oHost;
        }

        /// <summary>
        /// Runs the peers' buffered events, as the engine does each frame, until bDone or 10 seconds.
        /// </summary>
        private static void WaitFor(Func<bool> bDone, params DSNetworkBuffered[] oaPeers)
        {
            DateTime dtStart = DateTime.Now;

            do
            {
                foreach (DSNetworkBuffered oPeer in oaPeers)
                {
                    oPeer.ProccessBufferedEvents();
                }
                Thread.Sleep(20);
            }
            while (!bDone() && (DateTime.Now - dtStart).TotalSeconds < 10d);
        }
    }
}
