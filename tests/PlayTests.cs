using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BribeBex.StellarLanes.SharedDLL;
using IxtaLia;
using Xunit;
using Client = BribeBex.StellarLanes.Client;
using Server = BribeBex.StellarLanes.Server;

namespace StellarLanes.Tests
{
    /// <summary>
    /// The client's window against the server's window on loopback, with a second player (a bare
    /// network peer, Wingman) in the lobby. Each program keeps its own Globals, as it would in its
    /// own process: the singleton is swapped before a program's events and frame are run.
    /// </summary>
    [Collection("Game data")]
    public class PlayTests : IDisposable
    {
        private const BindingFlags m_cMEMBERS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        private static readonly FieldInfo m_oGlobalsField = typeof(Globals).GetField("m_oSingletonInstanceOfMe", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly Globals m_oGlobalsBefore = (Globals)m_oGlobalsField.GetValue(null);
        private readonly Server.frmMain m_oServer = new Server.frmMain();
        private readonly Client.frmMain m_oClient = new Client.frmMain();
        private Globals m_oClientGlobals;
        private readonly DSGameEngine m_oServerEngine = new DSGameEngine(null, "", false);
        private readonly DSNetworkBuffered m_oWingman = new DSNetworkBuffered();
        private readonly List<DSNetworkPacket> m_oToWingman = new List<DSNetworkPacket>();
        private Globals m_oServerGlobals;

        public void Dispose()
        {
            // The server logs each quit through its window, so it runs frames until each is out; one
            // at a time, as it passes a quit on to the players still there.
            Use(m_oClientGlobals);
            Call(m_oClient, "cmdExitToMenu_Click", null, EventArgs.Empty);
            WaitFor(() => m_oServerEngine.DirectPlay.Players.Count == 2);
            m_oWingman.QuitGame();
            WaitFor(() => m_oServerEngine.DirectPlay.Players.Count == 1);
            m_oServerEngine.DirectPlay.QuitGame();
            m_oServer.Dispose();
            m_oClient.Dispose();
            DropEngineTextures();
            Use(m_oGlobalsBefore);
        }

        [Fact]
        public void LobbyChatReachesTheServerAndEveryOtherPlayer()
        {
            long nSocketID;
            string sChat;

            Start(46491);
            Lobby<DSEditBox>("txtMessage").Text = "hello all";
            Call(m_oClient, "cmdSend_Click", null, EventArgs.Empty);
            WaitFor(() => Got(6) != null);
            NetMsg.Rcv_LobbyChat(Got(6), out nSocketID, out sChat);
            Assert.Equal(new object[] { m_oClient.DSGameEngine.DirectPlay.Me.SocketID, "hello all" }, new object[] { nSocketID, sChat });
            Assert.Contains("Pilot: hello all", ServerControl<ListBox>("lstLog").Items.Cast<string>());

            NetMsg.Send_LobbyChat(m_oWingman, m_oWingman.Me, m_oWingman.PlayerWhoIsHost, "hi pilot");
            WaitFor(() => LastChat() == "Wingman: hi pilot");
            Assert.Equal("Wingman: hi pilot", LastChat());

            // The operator's Send
            Use(m_oServerGlobals);
            ServerControl<TextBox>("txtSendMsg").Text = "welcome";
            ServerControl<Button>("cmdSendLobbyMsg").PerformClick();
            WaitFor(() => LastChat() == "App Server: welcome");
            Assert.Equal("App Server: welcome", LastChat());
        }

        [Fact]
        public void SessionsStartedAndStoppedShowInTheLobbyAndJoiningBringsTheZones()
        {
            string sGUID, sStopped;
            SortedSet<string> oPercents = new SortedSet<string>();
            Session oServerSession;

            Start(46492);
            sGUID = StartSession();
            sStopped = StartSession();
            WaitFor(() => LobbySessions().Contains(sStopped));
            Assert.Equal(new[] { sGUID, sStopped }, LobbySessions());

            Use(m_oServerGlobals);
            ServerControl<ListView>("lvwSessions").Items.Cast<ListViewItem>().First(o => (string)o.Tag == sStopped).Selected = true;
            Application.DoEvents();
            ServerControl<Button>("cmdStopSession").PerformClick();
            WaitFor(() => !LobbySessions().Contains(sStopped));
            Assert.Equal(new[] { sGUID }, LobbySessions());

            Join(sGUID, () => oPercents.Add(((DSLabel)m_oClient.DSGameEngine.Forms.GetForm(MenuConstants.m_cMENU_WAITTOCONNECT).GetControl("lblPercent")).Label));
            oServerSession = ServerSession(sGUID);
            Assert.Equal("InGame", ClientField("m_nGameState").ToString());
            Assert.Equal(oServerSession.Zones.Keys, ClientSession().Zones.Keys);
            Assert.Contains(oPercents, s => s != "0%" && s != "100%");
            WaitFor(() => oServerSession.GetEntity(m_oClientGlobals.OurShip.PKey) != null);
            Assert.NotNull(oServerSession.GetEntity(m_oClientGlobals.OurShip.PKey));
            Assert.Equal(oServerSession.SessionName, ServerControl<ListView>("lvwUsers").Items.Cast<ListViewItem>().First(o => o.Text == "Pilot").SubItems[1].Text);
            Assert.NotNull(Got(7));
        }

        [Fact]
        public void EntityUpdatesAndKeyPressesOfOnePlayerReachTheOther()
        {
            string sGUID;
            Session oServerSession;
            ComplexEntity oWingmanShip;

            Start(46493);
            sGUID = StartSession();
            // The wingman joins first, so the pilot sees it join from the lobby.
            NetMsg.Send_JoinSession(m_oWingman, m_oWingman.PlayerWhoIsHost, m_oWingman.Me, sGUID);
            WaitFor(() => LobbyList("lstUsers").Exists(o => o.ItemText == "Wingman (In Game)"));
            Join(sGUID, null);
            WaitFor(() => Got(15) != null);

            // The pilot's ship (sent once a second) and a key the pilot presses reach the wingman.
            WaitFor(() => Got(11, m_oClientGlobals.OurShip.PKey) != null);
            Assert.NotNull(Got(11, m_oClientGlobals.OurShip.PKey));
            Use(m_oClientGlobals);
            ClientSession().DIKeyboardKeyDown(Microsoft.DirectX.DirectInput.Key.UpArrow, new bool[256]);
            WaitFor(() => Got(14, m_oClientGlobals.OurShip.PKey) != null);
            Assert.NotNull(Got(14, m_oClientGlobals.OurShip.PKey));

            // The wingman's ship reaches the pilot.
            Use(m_oServerGlobals);
            oServerSession = ServerSession(sGUID);
            oWingmanShip = oServerSession.GetStarterShip();
            oWingmanShip.OwnerSocketID = m_oWingman.Me.SocketID;
            NetMsg.Send_EntityUpdate(m_oWingman, m_oWingman.PlayerWhoIsHost, oServerSession, oWingmanShip);
            WaitFor(() => ClientSession().GetEntity(oWingmanShip.PKey) != null);
            Assert.Equal(m_oWingman.Me.SocketID, ClientSession().GetEntity(oWingmanShip.PKey).OwnerSocketID);

            // The wingman leaves the game (its quit, as QuitGame sends it): the pilot's session lets it go.
            DSNetworkPacket oQuit = new DSNetworkPacket(7L, m_oWingman.Me.SocketID);
            oQuit.SystemMessage = true;
            m_oWingman.SendMsg(oQuit);
            WaitFor(() => ClientAlerts().Contains("Player Wingman has left the game."));
            Assert.Contains("Player Wingman has left the game.", ClientAlerts());
        }

        [Fact]
        public void TheWaveTheServerStartsReachesTheClient()
        {
            string sGUID;
            WaveManager oServerWaves;

            Start(46494);
            sGUID = StartSession();
            Join(sGUID, null);
            oServerWaves = ServerSession(sGUID).WaveManager;

            // The session's first wave starts as the pilot joins: five red asteroids.
            Assert.Equal(1, oServerWaves.CurrentWave);
            Assert.Equal(5, oServerWaves.EntitysForWave.Count);
            Assert.Equal(1, ClientSession().WaveManager.CurrentWave);
        }

        [Fact]
        public void APilotWhoseShipDiesIsRespawnedInANewOne()
        {
            string sGUID;
            ComplexEntity oDeadShip;

            Start(46495);
            sGUID = StartSession();
            Join(sGUID, null);
            oDeadShip = m_oClientGlobals.OurShip;
            oDeadShip.IsDead = true;

            // The server respawns a pilot six seconds after the ship's death.
            WaitFor(() => m_oClientGlobals.OurShip != oDeadShip, 20);
            Assert.False(m_oClientGlobals.OurShip.IsDead);
            Assert.Equal(m_oClient.DSGameEngine.DirectPlay.Me.SocketID, m_oClientGlobals.OurShip.OwnerSocketID);
        }

        #region The programs
        /// <summary>
        /// The client as its Main and engine start it, with the game data already loaded. The
        /// engine adds its own textures to the resource manager, as in a process of its own:
        /// another client's are dropped before and after.
        /// </summary>
        private void StartClient()
        {
            Client.frmMain oClient = m_oClient;
            DSGobTable oForms = GameDataTests.ShippedGob.GetTable(GobConstants.m_cTABLE_FORMS);

            DropEngineTextures();
            Use(null);
            oClient.DSGameEngine = new DSGameEngine(oClient, "", false);
            oClient.SetDeviceSettings(null, EventArgs.Empty);
            Call(oClient.DSGameEngine, "InitializeDevices");
            oClient.SetRenderStates(null, EventArgs.Empty);
            oClient.OneTimeSceneInitialization(null, EventArgs.Empty);
            oClient.Show();

            // What LoadingGOBThread does after loading the gob, then the main menu
            oClient.DSGameEngine.Forms.LoadFromStream(new System.IO.MemoryStream(oForms.File.ToArray()));
            Call(oClient, "InitMenuEvents");
            typeof(Client.frmMain).GetField("m_nGameState", m_cMEMBERS).SetValue(oClient, Enum.Parse(typeof(Client.frmMain).GetField("m_nGameState", m_cMEMBERS).FieldType, "MainMenu"));
            m_oClientGlobals = Globals.Inst();
        }

        /// <summary>
        /// The server hosting on nPort (as its OneTimeSceneInitialization does, without the file
        /// server's fixed port and with no files to patch), the client and Wingman in its lobby.
        /// </summary>
        private void Start(int nPort)
        {
            DSNetworkBuffered oNetwork;
            Server.FileServerUpdater oNoPatches = new Server.FileServerUpdater();
            FieldInfo oFiles = typeof(Server.FileServerUpdater).GetField("m_oaFiles", m_cMEMBERS);

            StartClient();
            Use(null);
            m_oServer.DSGameEngine = m_oServerEngine;
            m_oServer.Show();
            Call(m_oServerEngine, "InitializeDevices");
            oNetwork = m_oServerEngine.DirectPlay;
            oNetwork.Initialize(MiscConstants.m_cAPPGUID, ProtocolType.Udp);
            oNetwork.RegisterDelegate_DataReceived((DSNetworkWrapper.CallbackDataReceived)ServerHandler(typeof(DSNetworkWrapper.CallbackDataReceived), "DataReceived"));
            oNetwork.RegisterDelegate_PlayerJoined((DSNetworkWrapper.CallbackPlayerJoined)ServerHandler(typeof(DSNetworkWrapper.CallbackPlayerJoined), "PlayerJoined"));
            oNetwork.RegisterDelegate_PlayerQuit((DSNetworkWrapper.CallbackPlayerQuit)ServerHandler(typeof(DSNetworkWrapper.CallbackPlayerQuit), "PlayerQuit"));
            NetMsg.StopObsoletePackets(oNetwork);
            oNetwork.HostGame("Test", "App Server", nPort);
            oFiles.SetValue(oNoPatches, Array.CreateInstance(oFiles.FieldType.GetElementType(), 0));
            typeof(Server.frmMain).GetField("m_oFileServerUpdater", m_cMEMBERS).SetValue(m_oServer, oNoPatches);
            m_oServerGlobals = Globals.Inst();

            Use(m_oClientGlobals);
            typeof(Client.frmMain).GetField("m_oProfile", m_cMEMBERS).SetValue(m_oClient, new Profile() { Name = "Pilot" });
            Call(m_oClient, "ConnectToServer", "127.0.0.1", nPort);
            m_oWingman.Initialize(MiscConstants.m_cAPPGUID, ProtocolType.Udp);
            m_oWingman.RegisterDelegate_DataReceived((oSender, oPacket) => m_oToWingman.Add(oPacket));
            m_oWingman.JoinGame("Wingman", "127.0.0.1", nPort);
            WaitFor(() => oNetwork.Players.Count == 3 && LobbyList("lstUsers").Count == 2 && LobbyControl("lstSessions").Visible);
            Assert.Equal(new[] { "Pilot", "Wingman" }, LobbyList("lstUsers").Select(o => o.ItemText).OrderBy(s => s));
        }

        /// <summary>
        /// The operator starts a session (answering the dialog with OK); gives its GUID.
        /// </summary>
        private string StartSession()
        {
            System.Windows.Forms.Timer oAnswer = new System.Windows.Forms.Timer();
            ListView oSessions = ServerControl<ListView>("lvwSessions");
            string[] saBefore = oSessions.Items.Cast<ListViewItem>().Select(o => (string)o.Tag).ToArray();

            Use(m_oServerGlobals);
            oAnswer.Interval = 200;
            oAnswer.Tick += (o, e) =>
            {
                Server.frmStartSession oDialog = Application.OpenForms.OfType<Server.frmStartSession>().FirstOrDefault();
                if (oDialog != null)
                    oDialog.AcceptButton.PerformClick();
            };
            oAnswer.Start();
            ServerControl<Button>("cmdStartSession").PerformClick();
            oAnswer.Stop();
            return oSessions.Items.Cast<ListViewItem>().Select(o => (string)o.Tag).Except(saBefore).Single();
        }

        /// <summary>
        /// The pilot picks the session in the lobby and joins; waits until it is in the game.
        /// </summary>
        private void Join(string sGUID, Action oWhileWaiting)
        {
            DSListBox oSessions = (DSListBox)LobbyControl("lstSessions");

            WaitFor(() => LobbySessions().Contains(sGUID));
            Use(m_oClientGlobals);
            oSessions.SelectItem(LobbySessions().IndexOf(sGUID));
            Call(m_oClient, "cmdJoin_Click", null, EventArgs.Empty);
            WaitFor(() =>
            {
                if (oWhileWaiting != null)
                    oWhileWaiting();
                return ClientField("m_nGameState").ToString() == "InGame";
            }, 60);
        }

        private static void DropEngineTextures()
        {
            DSSortedList oTextures = (DSSortedList)typeof(DSResourceManager).GetField("m_oLoadedTextures", m_cMEMBERS).GetValue(DSResourceManager.GetGlobalInstance());

            foreach (string sKey in oTextures.Keys.Cast<string>().Where(s => s.StartsWith("System_")).ToList())
                oTextures.Remove(sKey);
        }

        private Session ServerSession(string sGUID)
        {
            return (Session)((DSSortedList)typeof(Server.frmMain).GetField("m_oActiveSessions", m_cMEMBERS).GetValue(m_oServer)).GetByKey(sGUID);
        }

        private Session ClientSession()
        {
            return (Session)ClientField("m_oSession");
        }

        private List<string> ClientAlerts()
        {
            object oAlerts = typeof(AlertManager).GetField("m_oAlerts", m_cMEMBERS).GetValue(typeof(Session).GetField("m_oAlertManager", m_cMEMBERS).GetValue(ClientSession()));

            return ((System.Collections.ArrayList)oAlerts).Cast<Alert>().Select(o => o.Message).ToList();
        }

        private object ClientField(string sName)
        {
            return typeof(Client.frmMain).GetField(sName, m_cMEMBERS).GetValue(m_oClient);
        }

        private T ServerControl<T>(string sName)
        {
            return (T)typeof(Server.frmMain).GetField(sName, m_cMEMBERS).GetValue(m_oServer);
        }

        private Delegate ServerHandler(Type oType, string sMethod)
        {
            return Delegate.CreateDelegate(oType, m_oServer, typeof(Server.frmMain).GetMethod(sMethod, m_cMEMBERS));
        }

        private DSBaseControl LobbyControl(string sName)
        {
            return m_oClient.DSGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY).GetControl(sName);
        }

        private T Lobby<T>(string sName)
        {
            return (T)(object)LobbyControl(sName);
        }

        private List<ListBoxItem> LobbyList(string sName)
        {
            DSListBox oList = (DSListBox)LobbyControl(sName);

            return Enumerable.Range(0, oList.GetItemCount()).Select(i => oList.GetByIndex(i)).ToList();
        }

        private List<string> LobbySessions()
        {
            return LobbyList("lstSessions").Select(o => (string)o.ItemData).ToList();
        }

        private string LastChat()
        {
            return LobbyList("lstLobbyChat").Select(o => o.ItemText).LastOrDefault();
        }

        private DSNetworkPacket Got(long nMsgType, string sFirstParameter = null)
        {
            return m_oToWingman.Find(o => o.MsgType == nMsgType && (sFirstParameter == null || sFirstParameter.Equals(o.GetParamater(0))));
        }

        private static void Use(Globals oGlobals)
        {
            m_oGlobalsField.SetValue(null, oGlobals);
        }

        private static object Call(object oTarget, string sMethod, params object[] aoArgs)
        {
            return oTarget.GetType().GetMethod(sMethod, m_cMEMBERS).Invoke(oTarget, aoArgs);
        }

        /// <summary>
        /// Runs frames of the server, the client (each with its own Globals) and Wingman's network
        /// events until bDone or nSeconds.
        /// </summary>
        private void WaitFor(Func<bool> bDone, int nSeconds = 15)
        {
            DateTime dtStart = DateTime.Now;
            DSGameEngineArgs oFrame = new DSGameEngineArgs(0.03, 0);

            do
            {
                // The server's quits reach its window through Invoke, so its window messages run
                // with its Globals.
                Use(m_oServerGlobals);
                m_oServerEngine.DirectPlay.ProccessBufferedEvents();
                m_oServer.Advance(null, oFrame);
                Application.DoEvents();
                Use(m_oClientGlobals);
                m_oClient.DSGameEngine.DirectPlay.ProccessBufferedEvents();
                Call(m_oClient, "Advance", null, oFrame);
                m_oWingman.ProccessBufferedEvents();
                Thread.Sleep(20);
            }
            while (!bDone() && (DateTime.Now - dtStart).TotalSeconds < nSeconds);
        }
        #endregion
    }
}
