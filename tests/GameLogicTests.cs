using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using BribeBex.StellarLanes.SharedDLL;
using IxtaLia;
using Microsoft.DirectX.DirectInput;
using Xunit;

namespace StellarLanes.Tests
{
    /// <summary>
    /// The game's logic as the programs join it: NetMsg packets between the server (host) and a
    /// client (joiner) on loopback, read back by the matching Rcv methods. Runs with the game data
    /// tests: it shares their globals and spawns universes.
    /// </summary>
    [Collection("Game data")]
    public class GameLogicTests : IDisposable
    {
        private const int m_cPORT = 46471;
        private readonly DSNetworkBuffered m_oHost = new DSNetworkBuffered();
        private readonly DSNetworkBuffered m_oClient = new DSNetworkBuffered();
        private readonly List<DSNetworkPacket> m_oToHost = new List<DSNetworkPacket>();
        private readonly List<DSNetworkPacket> m_oToClient = new List<DSNetworkPacket>();

        public GameLogicTests()
        {
            Guid oAppGuid = Guid.NewGuid();

            // The server's globals and game data: a new Session spawns its universe of zones.
            Assert.NotNull(GameDataTests.ShippedGob);
            Globals.Inst().IAmTheServer = true;
            Globals.Inst().PrimaryKey = new DSNetPrimaryKeyGenerator(1);
            m_oHost.Initialize(oAppGuid, ProtocolType.Udp);
            m_oHost.RegisterDelegate_DataReceived((oSender, oPacket) => m_oToHost.Add(oPacket));
            m_oHost.HostGame("Test", "App Server", m_cPORT);
            m_oClient.Initialize(oAppGuid, ProtocolType.Udp);
            m_oClient.RegisterDelegate_DataReceived((oSender, oPacket) => m_oToClient.Add(oPacket));
            m_oClient.JoinGame("Pilot", "127.0.0.1", m_cPORT);
            WaitFor(() => m_oClient.PlayerWhoIsHost != null && m_oHost.Players.Count == 2);
        }

        public void Dispose()
        {
            m_oClient.QuitGame();
            m_oHost.QuitGame();
        }

        [Fact]
        public void SessionZonesAndShipSentByTheServerAreReadBackEqualByTheClient()
        {
            Session oSession = new Session();
            ComplexEntity oShip = NewShip(oSession);
            DSNetworkPlayer oClient = m_oHost.GetPlayer(m_oClient.Me.SocketID);
            List<DSNetworkPacket> oLargePackets = new List<DSNetworkPacket>();

            oSession.SessionName = "Session 1";
            NetMsg.Send_SessionUpdate(m_oHost, oClient, oSession);
            NetMsg.Send_ZonesUpdate(m_oHost, oClient, oSession, oLargePackets);
            foreach (DSNetworkPacket oPacket in oLargePackets)
            {
                m_oHost.SendMsg(oPacket); // as the server's Advance sends its queue
            }
            NetMsg.Send_EntityUpdate(m_oHost, oClient, oSession, oShip);
            WaitFor(() => Got(m_oToClient, 11) != null && m_oToClient.FindAll(o => o.MsgType == 24).Count == oSession.Zones.Count);

            string sGUID, sSerialized;
            Session oCopy = new Session();
            NetMsg.Rcv_SessionUpdate(Got(m_oToClient, 15), out sGUID, out sSerialized);
            oCopy.DeSerialize(sSerialized);
            Assert.Equal(new[] { oSession.GUID, oSession.Serialize() }, new[] { sGUID, oCopy.Serialize() });

            // DSSerialize keeps five decimals, so the zones' drifting rocks are compared by key and class.
            foreach (DSNetworkPacket oPacket in m_oToClient.FindAll(o => o.MsgType == 24))
            {
                int nIndex, nCount;
                Zone oZone = new Zone();
                NetMsg.Rcv_ZonesUpdate(oPacket, out nIndex, out nCount, out sSerialized);
                oZone.DeSerialize(oCopy, sSerialized);
                Zone oSent = oSession.Zones.Values[nIndex];
                Assert.Equal(new object[] { oSession.Zones.Count, oSent.PKey, oSent.Name }, new object[] { nCount, oZone.PKey, oZone.Name });
                Assert.Equal(oSent.X, oZone.X, 0.0001);
                Assert.Equal(oSent.Y, oZone.Y, 0.0001);
                Assert.Equal(oSent.Entitys.Keys, oZone.Entitys.Keys);
                Assert.Equal(oSent.Entitys.Values.Select(o => o.GetType()), oZone.Entitys.Values.Select(o => o.GetType()));
            }

            Entity oShipCopy;
            NetMsg.Rcv_EntityUpdate(Got(m_oToClient, 11), out sGUID, out oShipCopy, out sSerialized);
            oShipCopy.DeSerialize(oCopy, new DSSerialize(sSerialized));
            Assert.IsType<ComplexEntity>(oShipCopy);
            Assert.Equal(new[] { oShip.PKey, oShip.Serialize(oSession).Serialize() },
                new[] { sGUID, oShipCopy.Serialize(oCopy).Serialize() });
        }

        [Fact]
        public void LobbyMessagesAreReadBackAsTheyWereSent()
        {
            Session oSession = new Session();
            DSNetworkPlayer oClient = m_oHost.GetPlayer(m_oClient.Me.SocketID);
            long nSocketID;
            int nPlayer;
            string sText, sGUID;
            string[] saFiles;

            oSession.SessionName = "Lobby 1";
            NetMsg.Send_LobbyChat(m_oClient, m_oClient.Me, m_oClient.PlayerWhoIsHost, "hello all");
            NetMsg.Send_JoinSession(m_oClient, m_oClient.PlayerWhoIsHost, m_oClient.Me, oSession.GUID);
            NetMsg.Send_QuitSession(m_oClient, m_oClient.PlayerWhoIsHost, m_oClient.Me, oSession.GUID);
            NetMsg.Send_AddSession(m_oHost, oClient, oSession);
            m_oHost.SendMsg(oClient, NetMsg.Pckt_DelSession(oSession));
            // The server's list of files to update has an empty slot for each current file.
            NetMsg.Send_PatchAvailabilityResponse(m_oHost, oClient, new string[] { null, "StellarLanes.gob", null });
            WaitFor(() => m_oToHost.Count >= 3 && m_oToClient.Count >= 3);

            NetMsg.Rcv_LobbyChat(Got(m_oToHost, 6), out nSocketID, out sText);
            Assert.Equal(new object[] { m_oClient.Me.SocketID, "hello all" }, new object[] { nSocketID, sText });
            NetMsg.Rcv_JoinSession(Got(m_oToHost, 7), out sGUID, out nPlayer);
            Assert.Equal(new object[] { oSession.GUID, (int)m_oClient.Me.SocketID }, new object[] { sGUID, nPlayer });
            NetMsg.Rcv_QuitSession(Got(m_oToHost, 8), out sGUID, out nPlayer);
            Assert.Equal(new object[] { oSession.GUID, (int)m_oClient.Me.SocketID }, new object[] { sGUID, nPlayer });
            NetMsg.Rcv_AddSession(Got(m_oToClient, 4), out sText, out sGUID);
            Assert.Equal(new[] { "Lobby 1", oSession.GUID }, new[] { sText, sGUID });
            NetMsg.Rcv_DelSession(Got(m_oToClient, 5), out sGUID);
            Assert.Equal(oSession.GUID, sGUID);
            NetMsg.Rcv_PatchAvailabilityResponse(Got(m_oToClient, 3), out saFiles);
            Assert.Equal(new[] { "StellarLanes.gob" }, saFiles);
        }

        [Fact]
        public void KeyPressChangesTheServersShipAsItChangedTheClientsShip()
        {
            Session oSession = new Session();
            ComplexEntity oShip = NewShip(oSession);
            Session oClientSession = new Session();
            string sBefore = oShip.Serialize(oSession).Serialize();
            string sGUID, sSerialized;
            Entity oClientShip;
            Key oKey;
            bool bDown;

            NetMsg.Rcv_EntityUpdate(NetMsg.Pckt_EntityUpdate(oSession, oShip), out sGUID, out oClientShip, out sSerialized);
            oClientShip.DeSerialize(oClientSession, new DSSerialize(sSerialized));
            Globals.Inst().OurShip = (ComplexEntity)oClientShip;
            Globals.Inst().Network = m_oClient;

            // C toggles the cloaking device; the client applies it and tells the server.
            oClientSession.DIKeyboardKeyDown(Key.C, new bool[256]);
            WaitFor(() => Got(m_oToHost, 14) != null);
            NetMsg.Rcv_EntityKeyPress(Got(m_oToHost, 14), out sGUID, out oKey, out bDown);
            oSession.GetEntity(sGUID).KeyProcess(oSession, oKey, bDown);

            Assert.NotEqual(sBefore, oShip.Serialize(oSession).Serialize());
            Assert.Equal(oClientShip.Serialize(oClientSession).Serialize(), oShip.Serialize(oSession).Serialize());
            Globals.Inst().OurShip = null;
            Globals.Inst().Network = null;
        }

        /// <summary>
        /// A ship of one chassis carrying a cloaking device, placed in the session's first zone.
        /// </summary>
        private static ComplexEntity NewShip(Session oSession)
        {
            ComplexEntity oShip = new ComplexEntity();
            Chassis oChassis = new Chassis(oShip);

            oShip.OwnerSocketID = 2;
            oShip.Pos = new Microsoft.DirectX.Vector2(100.5f, -250.25f);
            oShip.AddChassis(oChassis);
            oChassis.AddModule(new CloakingDevice(oShip));
            oSession.Zones.Values[0].AddEntity(oSession, oShip, false);
            return oShip;
        }

        private static DSNetworkPacket Got(List<DSNetworkPacket> oPackets, long nMsgType)
        {
            return oPackets.Find(o => o.MsgType == nMsgType);
        }

        /// <summary>
        /// Runs both peers' buffered events, as the engine does each frame, until bDone or 10 seconds.
        /// </summary>
        private void WaitFor(Func<bool> bDone)
        {
            DateTime dtStart = DateTime.Now;

            do
            {
                m_oHost.ProccessBufferedEvents();
                m_oClient.ProccessBufferedEvents();
                Thread.Sleep(20);
            }
            while (!bDone() && (DateTime.Now - dtStart).TotalSeconds < 10d);
        }
    }
}
