using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BribeBex.StellarLanes.Server;
using IxtaLia;
using Xunit;
using SD = BribeBex.StellarLanes.SharedDLL;

namespace StellarLanes.Tests
{
    /// <summary>
    /// The server's window (frmMain) hosting on loopback, with two client peers in its lobby.
    /// </summary>
    [Collection("Game data")]
    public class ServerTests : IDisposable
    {
        private const int m_cPORT = 46481;
        private readonly frmMain m_oServer = new frmMain();
        private readonly DSGameEngine m_oEngine = new DSGameEngine(null, "", false);
        private readonly DSNetworkBuffered m_oPilot1 = new DSNetworkBuffered();
        private readonly DSNetworkBuffered m_oPilot2 = new DSNetworkBuffered();
        private readonly List<DSNetworkPacket> m_oToPilot1 = new List<DSNetworkPacket>();
        private readonly List<DSNetworkPacket> m_oToPilot2 = new List<DSNetworkPacket>();

        /// <summary>
        /// Does what the server's OneTimeSceneInitialization does (the game data loaded once per
        /// run), but on a port of our own and without the file server's fixed port.
        /// </summary>
        public ServerTests()
        {
            DSNetworkBuffered oNetwork;

            Assert.NotNull(GameDataTests.ShippedGob);
            m_oServer.DSGameEngine = m_oEngine;
            m_oServer.Show();
            typeof(DSGameEngine).GetMethod("InitializeDevices", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_oEngine, null);
            oNetwork = m_oEngine.DirectPlay;
            oNetwork.Initialize(SD.MiscConstants.m_cAPPGUID, ProtocolType.Udp);
            oNetwork.RegisterDelegate_DataReceived((DSNetworkWrapper.CallbackDataReceived)Handler(typeof(DSNetworkWrapper.CallbackDataReceived), "DataReceived"));
            oNetwork.RegisterDelegate_PlayerJoined((DSNetworkWrapper.CallbackPlayerJoined)Handler(typeof(DSNetworkWrapper.CallbackPlayerJoined), "PlayerJoined"));
            SD.NetMsg.StopObsoletePackets(oNetwork);
            oNetwork.HostGame("Test", "App Server", m_cPORT);
            typeof(frmMain).GetField("m_oFileServerUpdater", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_oServer, new FileServerUpdater());

            Join(m_oPilot1, "Pilot1", m_oToPilot1);
            Join(m_oPilot2, "Pilot2", m_oToPilot2);
            WaitFor(() => oNetwork.Players.Count == 3);
        }

        public void Dispose()
        {
            m_oPilot1.QuitGame();
            m_oPilot2.QuitGame();
            m_oEngine.DirectPlay.QuitGame();
            m_oServer.Dispose();
        }

        [Fact]
        public void StartSessionSendsTheNewSessionToTheLobby()
        {
            System.Windows.Forms.Timer oAnswer = new System.Windows.Forms.Timer();
            ListView oSessions = Control<ListView>("lvwSessions");
            string sName, sGUID;

            // The operator answers the session dialog with OK.
            oAnswer.Interval = 200;
            oAnswer.Tick += (o, e) =>
            {
                frmStartSession oDialog = Application.OpenForms.OfType<frmStartSession>().FirstOrDefault();
                if (oDialog != null)
                    oDialog.AcceptButton.PerformClick();
            };
            oAnswer.Start();
            Control<Button>("cmdStartSession").PerformClick();
            oAnswer.Stop();
            WaitFor(() => Got(m_oToPilot1, 4) != null);

            SD.NetMsg.Rcv_AddSession(Got(m_oToPilot1, 4), out sName, out sGUID);
            Assert.Equal(new[] { "Test Lab 1", (string)oSessions.Items[0].Tag }, new[] { sName, sGUID });
            Assert.Equal("Test Lab 1", oSessions.Items[0].Text);
        }

        [Fact]
        public void StopSessionWithAPlayerInItDeletesItWithNoErrorAndAJoinedSessionIsListedOnce()
        {
            System.Windows.Forms.Timer oAnswer = new System.Windows.Forms.Timer();
            ListView oSessions = Control<ListView>("lvwSessions");
            bool bErrorShown = false;
            string sName, sGUID;

            // The operator answers the session dialog with OK; any other box is an error, closed.
            oAnswer.Interval = 200;
            oAnswer.Tick += (o, e) =>
            {
                foreach (Form oForm in Application.OpenForms.Cast<Form>().Where(oOpen => oOpen != m_oServer).ToList())
                {
                    if (oForm is frmStartSession)
                        oForm.AcceptButton.PerformClick();
                    else
                    {
                        bErrorShown = true;
                        oForm.Close();
                    }
                }
            };
            oAnswer.Start();
            Control<Button>("cmdStartSession").PerformClick();
            WaitFor(() => Got(m_oToPilot2, 4) != null);
            SD.NetMsg.Rcv_AddSession(Got(m_oToPilot2, 4), out sName, out sGUID);
            SD.NetMsg.Send_JoinSession(m_oPilot1, m_oPilot1.PlayerWhoIsHost, m_oPilot1.Me, sGUID);
            WaitFor(() => Got(m_oToPilot1, 15) != null);
            m_oToPilot2.Clear();
            SD.NetMsg.Send_RequestingSessionList(m_oPilot2, m_oPilot2.PlayerWhoIsHost);
            WaitFor(() => Got(m_oToPilot2, 4) != null);
            DateTime dtListed = DateTime.Now;
            WaitFor(() => (DateTime.Now - dtListed).TotalSeconds > 1d);
            Assert.Single(m_oToPilot2.FindAll(o => o.MsgType == 4));

            oSessions.Items[0].Selected = true;
            Application.DoEvents();
            Control<Button>("cmdStopSession").PerformClick();
            WaitFor(() => Got(m_oToPilot2, 5) != null);
            oAnswer.Stop();
            Assert.False(bErrorShown);
            Assert.NotNull(Got(m_oToPilot2, 5));
            Assert.Empty(oSessions.Items);
        }

        [Fact]
        public void LobbyChatIsRelayedToTheOtherPlayersOnlyWhenItNamesItsSender()
        {
            long nSocketID;
            string sChat;

            // A chat naming another player is dropped; a true one goes to everyone else.
            SD.NetMsg.Send_LobbyChat(m_oPilot1, m_oPilot2.Me, m_oPilot1.PlayerWhoIsHost, "forged");
            SD.NetMsg.Send_LobbyChat(m_oPilot1, m_oPilot1.Me, m_oPilot1.PlayerWhoIsHost, "hello all");
            WaitFor(() => Got(m_oToPilot2, 6) != null);

            Assert.Single(m_oToPilot2.FindAll(o => o.MsgType == 6));
            SD.NetMsg.Rcv_LobbyChat(Got(m_oToPilot2, 6), out nSocketID, out sChat);
            Assert.Equal(new object[] { m_oPilot1.Me.SocketID, "hello all" }, new object[] { nSocketID, sChat });
            Assert.Null(Got(m_oToPilot1, 6));
            Assert.Contains("Pilot1: hello all", Control<ListBox>("lstLog").Items.Cast<string>());
        }

        [Fact]
        public void PatchQuestionIsAnsweredWithTheFilesNeedingUpdate()
        {
            string[] saOld, saCurrent;
            string[] saExpected = new FileServerUpdater().GetFilesNeedingUpdateFrom("1.0.49");

            SD.NetMsg.Send_IsPatchAvailable(m_oPilot1, "1.0.49");
            WaitFor(() => Got(m_oToPilot1, 3) != null);
            SD.NetMsg.Rcv_PatchAvailabilityResponse(Got(m_oToPilot1, 3), out saOld);
            m_oToPilot1.Clear();
            SD.NetMsg.Send_IsPatchAvailable(m_oPilot1, "1.0.50.0");
            WaitFor(() => Got(m_oToPilot1, 3) != null);
            SD.NetMsg.Rcv_PatchAvailabilityResponse(Got(m_oToPilot1, 3), out saCurrent);

            Assert.Equal(saExpected, saOld);
            Assert.Empty(saCurrent);
        }

        private Delegate Handler(Type oType, string sMethod)
        {
            return Delegate.CreateDelegate(oType, m_oServer, typeof(frmMain).GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Instance));
        }

        private T Control<T>(string sName)
        {
            return (T)typeof(frmMain).GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_oServer);
        }

        private void Join(DSNetworkBuffered oPilot, string sName, List<DSNetworkPacket> oReceived)
        {
            oPilot.Initialize(SD.MiscConstants.m_cAPPGUID, ProtocolType.Udp);
            oPilot.RegisterDelegate_DataReceived((oSender, oPacket) => oReceived.Add(oPacket));
            oPilot.JoinGame(sName, "127.0.0.1", m_cPORT);
        }

        private static DSNetworkPacket Got(List<DSNetworkPacket> oPackets, long nMsgType)
        {
            return oPackets.Find(o => o.MsgType == nMsgType);
        }

        /// <summary>
        /// Runs the buffered network events of the server (as its engine does each frame) and of
        /// both pilots until bDone or 10 seconds.
        /// </summary>
        private void WaitFor(Func<bool> bDone)
        {
            DateTime dtStart = DateTime.Now;

            do
            {
                m_oEngine.DirectPlay.ProccessBufferedEvents();
                m_oPilot1.ProccessBufferedEvents();
                m_oPilot2.ProccessBufferedEvents();
                Application.DoEvents();
                Thread.Sleep(20);
            }
            while (!bDone() && (DateTime.Now - dtStart).TotalSeconds < 10d);
        }
    }
}
