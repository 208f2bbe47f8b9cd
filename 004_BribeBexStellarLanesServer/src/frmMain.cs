using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IxtaLia;
using DirectX = Microsoft.DirectX;
using DInput = Microsoft.DirectX.DirectInput;
using SD = BribeBex.StellarLanes.SharedDLL;


namespace BribeBex.StellarLanes.Server
{
    /// <summary>
    /// Description of MainForm.
    /// </summary>
    public class frmMain : System.Windows.Forms.Form
    {
        private const int m_cDEFAULTPORT = 5461;

        /// <summary>
        /// Starting at MinValue puts the first queued large packet out on the very next frame,
        /// since its difference to now is far over one second.
        /// </summary>
        private DateTime m_dtLastLargePacketSend = DateTime.MinValue;
        /// <summary>
        /// Filled by Send_ZonesUpdate when a player joins a session and drained by Advance one
        /// packet at a time.
        /// </summary>
        private List<DSNetworkPacket> m_oLargePacketsToSend = new List<DSNetworkPacket>();
        private FileServerUpdater m_oFileServerUpdater = null;

        private DSGameEngine m_oGameEngine = null;
        /// <summary>
        /// Sessions with players are kept here and advanced every frame; sessions are created in
        /// the inactive list and moved across by MoveSessionBetweenStatus.
        /// </summary>
        private DSSortedList m_oActiveSessions = new DSSortedList();
        /// <summary>
        /// Sessions without players; Advance never touches these.
        /// </summary>
        private DSSortedList m_oInActiveSessions = new DSSortedList();
        /// <summary>
        /// Maps a player's SocketID to the GUID of their session. A player with no entry counts as
        /// being in the lobby, and player counts are taken by scanning the values.
        /// </summary>
        private DSSortedList m_oPlayerSocketIDToSessionGUIDLookup = new DSSortedList();
        private string m_sServerName = "";
        private long m_nNextSessionNumberToUse = 1;

        /// <summary>
        /// Constructors for the main class
        /// </summary>
        public frmMain()
            : base()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
        }

        /// <summary>
        /// Disposes a form
        /// </summary>
        /// <param name="disposing">Yep, we'll be getting rid of it</param>
        protected override void Dispose(bool disposing)
        {
            // The designer components are released only on an explicit Dispose, not from a
            // finalizer.
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }

        private System.Windows.Forms.ImageList imgIcons;
        private System.Windows.Forms.GroupBox grpSession;
        private System.Windows.Forms.ListView lvwSessions;
        private System.Windows.Forms.ColumnHeader clmnhName;
        private System.Windows.Forms.ColumnHeader clmnhUserCount;
        private System.Windows.Forms.Button cmdStopSession;
        private System.Windows.Forms.Button cmdStartSession;
        private System.Windows.Forms.ListBox lstLog;
        private System.Windows.Forms.Label lblLog;
        private System.Windows.Forms.Button cmdSendLobbyMsg;
        private System.Windows.Forms.TextBox txtSendMsg;
        private System.Windows.Forms.ListView lvwUsers;
        private System.Windows.Forms.ColumnHeader clmnhUserName;
        private System.Windows.Forms.ColumnHeader clmnhUserStatus;
        private System.ComponentModel.IContainer components;


        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
            this.imgIcons = new System.Windows.Forms.ImageList(this.components);
            this.grpSession = new System.Windows.Forms.GroupBox();
            this.lvwUsers = new System.Windows.Forms.ListView();
            this.clmnhUserName = new System.Windows.Forms.ColumnHeader();
            this.clmnhUserStatus = new System.Windows.Forms.ColumnHeader();
            this.cmdSendLobbyMsg = new System.Windows.Forms.Button();
            this.txtSendMsg = new System.Windows.Forms.TextBox();
            this.lblLog = new System.Windows.Forms.Label();
            this.lstLog = new System.Windows.Forms.ListBox();
            this.cmdStopSession = new System.Windows.Forms.Button();
            this.cmdStartSession = new System.Windows.Forms.Button();
            this.lvwSessions = new System.Windows.Forms.ListView();
            this.clmnhName = new System.Windows.Forms.ColumnHeader();
            this.clmnhUserCount = new System.Windows.Forms.ColumnHeader();
            this.grpSession.SuspendLayout();
            this.SuspendLayout();
            // 
            // imgIcons
            // 
            this.imgIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.imgIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgIcons.ImageStream")));
            this.imgIcons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // grpSession
            // 
            this.grpSession.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpSession.Controls.Add(this.lvwUsers);
            this.grpSession.Controls.Add(this.cmdSendLobbyMsg);
            this.grpSession.Controls.Add(this.txtSendMsg);
            this.grpSession.Controls.Add(this.lblLog);
            this.grpSession.Controls.Add(this.lstLog);
            this.grpSession.Controls.Add(this.cmdStopSession);
            this.grpSession.Controls.Add(this.cmdStartSession);
            this.grpSession.Controls.Add(this.lvwSessions);
            this.grpSession.Location = new System.Drawing.Point(8, 8);
            this.grpSession.Name = "grpSession";
            this.grpSession.Size = new System.Drawing.Size(528, 352);
            this.grpSession.TabIndex = 14;
            this.grpSession.TabStop = false;
            this.grpSession.Text = "Sessions";
            // 
            // lvwUsers
            // 
            this.lvwUsers.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.lvwUsers.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lvwUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clmnhUserName,
            this.clmnhUserStatus});
            this.lvwUsers.FullRowSelect = true;
            this.lvwUsers.Location = new System.Drawing.Point(408, 88);
            this.lvwUsers.Name = "lvwUsers";
            this.lvwUsers.Size = new System.Drawing.Size(112, 160);
            this.lvwUsers.TabIndex = 37;
            this.lvwUsers.View = System.Windows.Forms.View.Details;
            // 
            // clmnhUserName
            // 
            this.clmnhUserName.Text = "User";
            // 
            // clmnhUserStatus
            // 
            this.clmnhUserStatus.Text = "Status";
            this.clmnhUserStatus.Width = 52;
            // 
            // cmdSendLobbyMsg
            // 
            this.cmdSendLobbyMsg.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdSendLobbyMsg.Location = new System.Drawing.Point(472, 320);
            this.cmdSendLobbyMsg.Name = "cmdSendLobbyMsg";
            this.cmdSendLobbyMsg.Size = new System.Drawing.Size(48, 20);
            this.cmdSendLobbyMsg.TabIndex = 35;
            this.cmdSendLobbyMsg.Text = "Send";
            this.cmdSendLobbyMsg.Click += new System.EventHandler(this.cmdSendLobbyMsg_Click);
            // 
            // txtSendMsg
            // 
            this.txtSendMsg.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSendMsg.Location = new System.Drawing.Point(16, 320);
            this.txtSendMsg.Name = "txtSendMsg";
            this.txtSendMsg.Size = new System.Drawing.Size(453, 20);
            this.txtSendMsg.TabIndex = 34;
            this.txtSendMsg.Text = "";
            // 
            // lblLog
            // 
            this.lblLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblLog.Location = new System.Drawing.Point(16, 248);
            this.lblLog.Name = "lblLog";
            this.lblLog.Size = new System.Drawing.Size(128, 16);
            this.lblLog.TabIndex = 18;
            this.lblLog.Text = "Log:";
            // 
            // lstLog
            // 
            this.lstLog.Anchor = (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.lstLog.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lstLog.Location = new System.Drawing.Point(16, 264);
            this.lstLog.Name = "lstLog";
            this.lstLog.Size = new System.Drawing.Size(504, 54);
            this.lstLog.TabIndex = 17;
            // 
            // cmdStopSession
            // 
            this.cmdStopSession.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdStopSession.Enabled = false;
            this.cmdStopSession.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdStopSession.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.cmdStopSession.ImageIndex = 0;
            this.cmdStopSession.ImageList = this.imgIcons;
            this.cmdStopSession.Location = new System.Drawing.Point(408, 56);
            this.cmdStopSession.Name = "cmdStopSession";
            this.cmdStopSession.Size = new System.Drawing.Size(104, 24);
            this.cmdStopSession.TabIndex = 16;
            this.cmdStopSession.Text = "      Stop Session";
            this.cmdStopSession.Click += new System.EventHandler(this.cmdStopSession_Click);
            // 
            // cmdStartSession
            // 
            this.cmdStartSession.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdStartSession.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdStartSession.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cmdStartSession.ImageIndex = 1;
            this.cmdStartSession.ImageList = this.imgIcons;
            this.cmdStartSession.Location = new System.Drawing.Point(408, 24);
            this.cmdStartSession.Name = "cmdStartSession";
            this.cmdStartSession.Size = new System.Drawing.Size(104, 24);
            this.cmdStartSession.TabIndex = 15;
            this.cmdStartSession.Text = "      Start Session";
            this.cmdStartSession.Click += new System.EventHandler(this.cmdStartSession_Click);
            // 
            // lvwSessions
            // 
            this.lvwSessions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvwSessions.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lvwSessions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clmnhName,
            this.clmnhUserCount});
            this.lvwSessions.FullRowSelect = true;
            this.lvwSessions.Location = new System.Drawing.Point(16, 24);
            this.lvwSessions.Name = "lvwSessions";
            this.lvwSessions.Size = new System.Drawing.Size(384, 224);
            this.lvwSessions.TabIndex = 14;
            this.lvwSessions.View = System.Windows.Forms.View.Details;
            this.lvwSessions.SelectedIndexChanged += new System.EventHandler(this.lvwSessions_SelectedIndexChanged);
            // 
            // clmnhName
            // 
            this.clmnhName.Text = "Name";
            this.clmnhName.Width = 260;
            // 
            // clmnhUserCount
            // 
            this.clmnhUserCount.Text = "# Users";
            // 
            // frmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(544, 365);
            this.Controls.Add(this.grpSession);
            this.Name = "frmMain";
            this.Text = "App Server";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
            this.grpSession.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The static main, entry point for the app
        /// </summary>
        [STAThread]
        private static void Main()
        {
            string sTest = "For testing";
            try
            {
                using (frmMain oForm = new frmMain())
                {
                    // The engine must be set before Show and Run, since OneTimeSceneInitialization
                    // and Advance read m_oGameEngine; both handlers are attached before Run is
                    // called.
                    oForm.DSGameEngine = new DSGameEngine(null, sTest, true);
                    oForm.DSGameEngine.FrameMove += new EventHandler(oForm.Advance);
                    oForm.DSGameEngine.OneTimeSceneInitialization += new EventHandler(oForm.OneTimeSceneInitialization);
                    oForm.Show();
                    oForm.DSGameEngine.Run();
                } //eo Using oForm...
            } //eo Try
            catch (Exception oErr)
            {
                // Any exception from startup or the engine loop ends up here, after the using
                // block has disposed the form.
                DSMisc.ShowErrors(oErr);
            } //eo Catch oErr...
        }//eof Main


        #region AppLogic

        /// <summary>
        /// Used to initialize DirectX related stuff. These objects must be re-initialized if the device is ever lost.
        /// This forces us to redo all the files, using references to DirectX. Its just a pain.
        /// </summary>
        public void OneTimeSceneInitialization(object sender, EventArgs e)
        {
            frmStartServer frmStart = new frmStartServer();
            frmPleaseWait oPleaseWait = null;
            DSGobFile oToolBoxGobFile = null;
            string sFilename = "";

            DSBufferDebug.Inst().DebugPath = m_oGameEngine.DebugPath;
            DSBufferDebug.Inst().DebugMode = m_oGameEngine.DebugMode;

            this.m_oGameEngine.MaxFPS = 30;
            // The handlers are registered before HostGame below, so the first joins and packets
            // already have a receiver.
            m_oGameEngine.DirectPlay.Initialize(SD.MiscConstants.m_cAPPGUID, System.Net.Sockets.ProtocolType.Udp);
            m_oGameEngine.DirectPlay.RegisterDelegate_DataReceived(new DSNetworkWrapper.CallbackDataReceived(this.DataReceived));
            m_oGameEngine.DirectPlay.RegisterDelegate_PlayerJoined(new DSNetworkWrapper.CallbackPlayerJoined(PlayerJoined));
            m_oGameEngine.DirectPlay.RegisterDelegate_PlayerQuit(new DSNetworkWrapper.CallbackPlayerQuit(PlayerQuit));

            SD.NetMsg.StopObsoletePackets(m_oGameEngine.DirectPlay);

            //We need to load our app's gob file so that we have access to our templates 
            //(all the ships and everything else we might want to use).
            oToolBoxGobFile = new DSGobFile();

            // Under a debugger the gob file is read from the parent of the app path, otherwise
            // from the app path itself.
            if (System.Diagnostics.Debugger.IsAttached == true)
                sFilename = DSMisc.GetDevelopmentAppPath() + @"..\StellarLanes.gob";
            else
                sFilename = DSMisc.GetDevelopmentAppPath() + "StellarLanes.gob";

            oToolBoxGobFile.LoadGobFile(sFilename, SD.GobConstants.m_cGOBNAME);

            //Temporarily hard coded to the New World Order
            frmStart.ServerName = "New World Order";
            // frmStart is never shown; its ServerName becomes the hosted name, while HostGame
            // takes the constant port directly.
            frmStart.Port = m_cDEFAULTPORT;
            oPleaseWait = new frmPleaseWait();
            oPleaseWait.Show();
            // Refresh paints the wait form now, because the calls that follow run on this thread
            // before it can handle paint messages.
            oPleaseWait.Refresh();

            m_sServerName = frmStart.ServerName;
            m_oGameEngine.DirectPlay.HostGame(m_sServerName, "App Server", m_cDEFAULTPORT);

            m_oFileServerUpdater = new FileServerUpdater();
            m_oFileServerUpdater.HostFileVersionServer();

            // Closed only after both the game host and the file version server have been started.
            oPleaseWait.Close();
        }//eof oOneTimeSceneInitialization

        #region Main form events

        /// <summary>
        /// Cleans up all our objects we've created
        /// </summary>
        private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Anything that uses m_oGameEngine after closing would touch a disposed engine.
            m_oGameEngine.Dispose();
        }//eof frmMain_Closing

        /// <summary>
        /// Starts a new session up
        /// </summary>
        private void cmdStartSession_Click(object sender, EventArgs e)
        {
            SD.Planet oStartPlanet = null;
            DSNetworkPacket oPckt = null;
            SD.Session oNewSession = null;

            //Create the new session
            frmStartSession frmStart = new frmStartSession();
            // The counter advances even when the dialog is not accepted, so "Test Lab 1" then a
            // cancel offers "Test Lab 2" next.
            frmStart.SessionName = "Test Lab " + m_nNextSessionNumberToUse.ToString();
            m_nNextSessionNumberToUse++;
            // Only a Yes result creates a session.
            if (frmStart.ShowDialog() == DialogResult.Yes)
            {
                //INITIALIZE THE CURRENT OBJECT
                SD.Globals.Inst().IAmTheServer = true;
                // The key generator is seeded with the server's own socket ID when a session is
                // created.
                SD.Globals.Inst().PrimaryKey = new DSNetPrimaryKeyGenerator(m_oGameEngine.DirectPlay.Me.SocketID);

                //Create the session
                oNewSession = new SD.Session();
                oNewSession.SessionName = frmStart.SessionName;
                SD.Globals.Inst().GameEngine = m_oGameEngine;
                SD.Globals.Inst().Network = m_oGameEngine.DirectPlay;

                //Create the start planet at a random position.
                oStartPlanet = new SD.Planet();
                oStartPlanet.Pos = new DirectX.Vector2((float)(DSMisc.GetRnd() * Width - (Width / 2d)),
                                           (float)(DSMisc.GetRnd() * Height - (Height / 2d)));
                // The position spans the session's own size, centred on zero; a Width of 1000 and
                // a random value of 0.25 give 250 - 500 = -250.
                oStartPlanet.Pos = new DirectX.Vector2((float)(DSMisc.GetRnd() * oNewSession.Width - (oNewSession.Width / 2d)),
                                           (float)(DSMisc.GetRnd() * oNewSession.Height - (oNewSession.Height / 2d)));
                // A new session has no players yet, so it starts in the inactive list and moves to
                // the active one on the first join.
                lock (m_oInActiveSessions)
                    m_oInActiveSessions.Add(oNewSession.GUID, oNewSession);

                //Update GUI.
                UpdateGUISessionList();

                //Add it to the local system, and then send it off to the clients.
                oPckt = SD.NetMsg.Pckt_AddSession(oNewSession);
                // Sent as from the server itself, so every lobby player except the server receives
                // it; players already in a session do not.
                SendMsgOnToAllPlayersInLobby(m_oGameEngine.DirectPlay.Me, oPckt);
            } //eo if frmStart.ShowDialog == DialogResult.Yes...
        }//eof cmdStartSession_Click

        /// <summary>
        /// Stops a session - disconnecting all the players on it
        /// </summary>
        private void cmdStopSession_Click(object sender, EventArgs e)
        {
            DSNetworkPlayer oPlayer = null;
            DSNetworkPacket oPckt = null;
            SD.Session oSession = null;
            int nIndex;
            string sSessionGUID = "";

            // The Stop button is enabled only while lvwSessions has a selection (see
            // UpdateEnabledStatus), so there is a first selected item; its Tag holds the session
            // GUID.
            sSessionGUID = (string)lvwSessions.SelectedItems[0].Tag;

            //Any player on that session gets removed from it.
            for (nIndex = 0; nIndex < m_oGameEngine.DirectPlay.Players.Count; nIndex++)
            {
                if (nIndex > m_oGameEngine.DirectPlay.Players.Count)
                    break;
                oPlayer = (DSNetworkPlayer)m_oGameEngine.DirectPlay.Players.GetByIndex(nIndex);
                // Players are taken out of the session before it leaves the lists, because
                // RemovePlayerFromSession looks the session up in the active list.
                if (oPlayer.IsMe == false)
                {
                    if (m_oPlayerSocketIDToSessionGUIDLookup.ContainsKey(oPlayer.SocketID) == true)
                        if ((string)m_oPlayerSocketIDToSessionGUIDLookup.GetByKey(oPlayer.SocketID) == sSessionGUID)
                            RemovePlayerFromSession(oPlayer);
                } //eo if oPlayer.IsMe == false
            } //eo for nIndex = 0...

            //Remove it from the referenced lists, because we're deleting it for real.
            lock (m_oActiveSessions)
                if (m_oActiveSessions.ContainsKey(sSessionGUID) == true)
                {
                    oSession = (SD.Session)m_oActiveSessions.GetByKey(sSessionGUID);
                    m_oActiveSessions.Remove(sSessionGUID);
                } //if m_oActiveSessions.ContainsKey...

            // After the last player has left, RemovePlayerFromSession has already moved the
            // session to the inactive list, so it is normally found here.
            lock (m_oInActiveSessions)
                if (m_oInActiveSessions.ContainsKey(sSessionGUID) == true)
                {
                    oSession = (SD.Session)m_oInActiveSessions.GetByKey(sSessionGUID);
                    m_oInActiveSessions.Remove(sSessionGUID);
                } //if m_oInActiveSessions.ContainsKey...

            //Update GUI.
            UpdateGUISessionList();

            //Send out the requests
            oPckt = SD.NetMsg.Pckt_DelSession(oSession);
            // Only lobby players are told of the deletion.
            SendMsgOnToAllPlayersInLobby(m_oGameEngine.DirectPlay.Me, oPckt);
        }//eof cmdStopSession_Click

        /// <summary>
        /// Sends a chat message to all players
        /// </summary>
        private void cmdSendLobbyMsg_Click(object sender, EventArgs e)
        {
            DSNetworkPacket oPckt = null;

            // The packet is built from the text before the box is cleared.
            oPckt = SD.NetMsg.Pckt_LobbyChat(m_oGameEngine.DirectPlay.Me, txtSendMsg.Text);
            txtSendMsg.Text = "";
            SendMsgOnToAllPlayersInLobby(m_oGameEngine.DirectPlay.Me, oPckt);
        }//eof cmdSendLobbyMsg_Click
        #endregion


        /// <summary>
        /// Advance, this is the main change over time event for the form. We use this to send queued
        /// large packets and to advance every active session.
        /// </summary>
        public void Advance(object sender, EventArgs e)
        {
            // The cast expects the engine to pass DSGameEngineArgs; any other EventArgs throws
            // InvalidCastException.
            double dInFrameMove = ((DSGameEngineArgs)e).ElapsedTime;
            DSNetworkPacket oPckt = null;
            TimeSpan oDiff = TimeSpan.MinValue;
            DSSortedList oSessions = null;
            SD.Session oSession = null;

            Text = m_oGameEngine.FrameStats;

            //If we have a lot of packets to send, we can't send them all at once because its too much for the clients
            //to handle. Instead, we limit it to one packet per second.
            oDiff = DateTime.Now - m_dtLastLargePacketSend;
            // The test is strictly more than one second, so at most one queued packet goes out per
            // second; ten queued packets take at least ten seconds to send.
            if (oDiff.TotalSeconds > 1 && m_oLargePacketsToSend.Count > 0)
            {
                oPckt = m_oLargePacketsToSend[0];
                m_oLargePacketsToSend.RemoveAt(0);
                m_oGameEngine.DirectPlay.SendMsg(oPckt);
                m_dtLastLargePacketSend = DateTime.Now;
            } //eo If oDiff.TotalSeconds > 1...

            //for all the sessions
            lock (m_oActiveSessions)
                oSessions = m_oActiveSessions.Clone();

            SD.Globals.Inst().Session = null;
            // Iterates the copy taken under the lock, so a network callback that moves or removes
            // a session during the loop does not change this frame's set.
            for (int nIndex = 0; nIndex < oSessions.Count; nIndex++)
            {
                oSession = (SD.Session)oSessions.GetByIndex(nIndex);
                oSession.Advance(dInFrameMove);
            } //eo for each oSession in SessionList
        }//eof Advance


        #region Logging / UI

        /// <summary>
        /// Inludes a simple event in the eventlog that we have to remember to show
        /// </summary>
        /// <param name="sEvent">The event to show in the event log window</param>
        private void LogEvent(string sEvent)
        {
            string sTimestamp;

            // Marshalled to the UI thread because PlayerQuit calls this directly from the network
            // callback.
            if (lstLog.InvokeRequired == true)
            {
                lstLog.Invoke(new DelegateLogEvent(LogEvent), sEvent);
                return;
            } //eo if this.lstLog.InvokeRequired

            sTimestamp = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss") + ": ";
            lstLog.Items.Add(sTimestamp + sEvent);
            // Selecting the last line keeps the newest entry in view.
            lstLog.SelectedIndex = lstLog.Items.Count - 1;
        }//eof LogEvent

        /// <summary>
        /// Adds a chat message to the log for all to see
        /// </summary>
        /// <param name="oSenderPlayer">The player who made the chat message</param>
        /// <param name="sMessage">The message that was sent</param>
        private void AddChatMsg(DSNetworkPlayer oSenderPlayer, string sMessage)
        {
            // Touches lstLog without an Invoke check, so it must run on the UI thread; a null
            // sender is shown as "Unknown".
            if (oSenderPlayer != null)
                lstLog.Items.Add(oSenderPlayer.Name + ": " + sMessage);
            else
                lstLog.Items.Add("Unknown: " + sMessage);
            lstLog.SelectedIndex = lstLog.Items.Count - 1;
        }//eof AddChatMsg

        /// <summary>
        /// Updates the list of sessions that are possible to GUI
        /// </summary>
        private void UpdateGUISessionList()
        {
            DSSortedList oSessions = null;
            SD.Session oSession = null;
            ListViewItem oLstItem = null;

            // The whole list is rebuilt, which drops the selection, so UpdateEnabledStatus at the
            // end disables the Stop button.
            lvwSessions.Items.Clear();
            lock (m_oActiveSessions)
                oSessions = m_oActiveSessions.Clone();
            for (int nIndex = 0; nIndex < oSessions.Count; nIndex++)
            {
                oSession = (SD.Session)oSessions.GetByIndex(nIndex);
                oLstItem = lvwSessions.Items.Add(oSession.SessionName);
                //Update this tool in addsessiontogui too
                oLstItem.SubItems.Add("0");
                oLstItem.Tag = oSession.GUID;
            } //Eo for each oSession...
            // Inactive sessions are listed after the active ones.
            lock (m_oInActiveSessions)
                oSessions = m_oInActiveSessions.Clone();
            for (int nIndex = 0; nIndex < oSessions.Count; nIndex++)
            {
                oSession = (SD.Session)oSessions.GetByIndex(nIndex);
                oLstItem = lvwSessions.Items.Add(oSession.SessionName);
                //Update this tool in addsessiontogui too
                oLstItem.SubItems.Add("0");
                oLstItem.Tag = oSession.GUID;
            } //Eo for each oSession...

            UpdateEnabledStatus();
        }//eof UpdateSessionList

        private delegate void DelegateLogEvent(string sLogMsg);
        #endregion


        /// <summary>
        /// Adds the session to the GUI
        /// </summary>
        /// <param name="oSessionToAdd">The session to add to the GUI</param>
        private void AddSessionToGUI(SD.Session oSessionToAdd)
        {
            ListViewItem oLstItem = null;

            oLstItem = lvwSessions.Items.Add(oSessionToAdd.SessionName);
            oLstItem.SubItems.Add("0");
            oLstItem.Tag = oSessionToAdd.GUID;
            // The placeholder "0" is replaced at once with the real count; this needs the Tag set
            // first, because the row is found by it.
            UpdateSessionPlayerCountInGUID(oSessionToAdd.GUID);
        }//eof AddSessionToGUI

        /// <summary>
        /// Removes the session from the GUI
        /// </summary>
        /// <param name="oSessionToRemove">The session to remove to the GUI</param>
        private void RemoveSessionFromGUI(SD.Session oSessionToRemove)
        {
            int nIndex;

            nIndex = GetSessionIndexInListView(oSessionToRemove.GUID);
            // A GUID with no row is ignored.
            if (nIndex != -1)
                lvwSessions.Items.RemoveAt(nIndex);
        }//eof RemoveSessionFromGUI


        /// <summary>
        /// Occurs when the selected sesion has changed
        /// </summary>
        private void lvwSessions_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateEnabledStatus();
        }//eof lvwSessions_SelectedIndexChanged

        /// <summary>
        /// Tells the GUI if it should enable/disable certain controls based on the current 
        /// item selected.
        /// </summary>
        private void UpdateEnabledStatus()
        {
            cmdStopSession.Enabled = (lvwSessions.SelectedIndices.Count > 0);
        }//eof UpdateEnabledStatus



        /// <summary>
        /// Retrieves from the player list view the location of a socket id.
        /// </summary>
        private int GetPlayerIndexInListView(long nSocketID)
        {
            ListViewItem oLstItem = null;

            // Both list views belong to this form's thread, so lvwSessions answers the thread
            // question for lvwUsers too.
            if (lvwSessions.InvokeRequired == true)
                return (int)lvwSessions.Invoke(new DelegateGetPlayerIndexInListView(GetPlayerIndexInListView), nSocketID);

            for (int nIndex = 0; nIndex < lvwUsers.Items.Count; nIndex++)
            {
                oLstItem = lvwUsers.Items[nIndex];
                // Unboxing requires each Tag to hold a long.
                if ((long)oLstItem.Tag == nSocketID)
                    return nIndex;
            } //Eo for each oItem In lvwUsers.Items...
            // -1 means the socket ID has no row.
            return -1;
        }//eo GetPlayerIndexInListView
        private delegate int DelegateGetPlayerIndexInListView(long nSocketID);


        /// <summary>
        /// Updates the number of players shown for a session.
        /// </summary>
        private void UpdateSessionPlayerCountInGUID(string sGUID)
        {
            int nIndex;

            nIndex = GetSessionIndexInListView(sGUID);
            if (nIndex != -1)
                lvwSessions.Items[nIndex].SubItems[1].Text = GetPlayerCountForSession(sGUID).ToString();
        }//eof UpdateSessionPlayerCountInGUID

        /// <summary>
        /// Gets the index in the GUI listview box associated with the supplied session
        /// </summary>
        /// <param name="sGUID">The GUID of the session to look for</param>
        private int GetSessionIndexInListView(string sGUID)
        {
            ListViewItem oLstItem = null;

            for (int nIndex = 0; nIndex < lvwSessions.Items.Count; nIndex++)
            {
                oLstItem = lvwSessions.Items[nIndex];
                if ((string)oLstItem.Tag == sGUID)
                    return nIndex;
            } //Eo for each oItem In lvwSessions.Items...
            return -1;
        }//eof GetSessionIndexInGUI

        /// <summary>
        /// Adds the player to a session
        /// </summary>
        private void AddPlayerToSession(DSNetworkPlayer oPlayerToAdd, string sGUID)
        {
            SD.Session oSession = null;

            // Any earlier session membership is dropped first, so a player is never counted in two
            // sessions and the lookup Add below never meets an existing key.
            RemovePlayerFromSession(oPlayerToAdd);

            //Track the player/session relationship
            m_oPlayerSocketIDToSessionGUIDLookup.Add(oPlayerToAdd.SocketID, sGUID);

            //Move it out of the inactive list, and into the active list
            MoveSessionBetweenStatus(sGUID, m_oInActiveSessions, m_oActiveSessions);
            // Runs after the lookup entry is added, so the count shown already includes the
            // joining player.
            UpdateSessionPlayerCountInGUID(sGUID);

            //Get the session we're dealing with
            lock (m_oActiveSessions)
                oSession = (SD.Session)m_oActiveSessions.GetByKey(sGUID);

            //Add the player
            oSession.AddPlayer(oPlayerToAdd);
        }//eof AddPlayerToSession


        /// <summary>
        /// Removes a player from a session, if they are then no longer in a session....
        /// </summary>
        /// <param name="oPlayerToRemove">The player to remove from any session</param>
        private void RemovePlayerFromSession(DSNetworkPlayer oPlayerToRemove)
        {
            SD.Session oSession = null;
            string sGUID = "";

            // Marshalled to the UI thread because it updates the session list view; PlayerQuit and
            // cmdStopSession both reach it.
            if (lvwSessions.InvokeRequired == true)
            {
                lvwSessions.Invoke(new DelegateRemovePlayerFromSession(RemovePlayerFromSession), oPlayerToRemove);
                return;
            } //eo if this.InvokeRequired...

            try
            {
                //Get the session they are joined to
                if (m_oPlayerSocketIDToSessionGUIDLookup.ContainsKey(oPlayerToRemove.SocketID) == true)
                {
                    sGUID = (string)m_oPlayerSocketIDToSessionGUIDLookup.GetByKey(oPlayerToRemove.SocketID);
                    // The lookup entry goes before the count is taken, so the leaving player is
                    // not counted; a count of zero moves the session to the inactive list, and
                    // Advance stops advancing it.
                    m_oPlayerSocketIDToSessionGUIDLookup.Remove(oPlayerToRemove.SocketID);

                    //Remove from the player list
                    lock (m_oActiveSessions)
                        oSession = (SD.Session)m_oActiveSessions.GetByKey(sGUID);
                    oSession.RemovePlayer(oPlayerToRemove);

                    //If the last player left, then move the session into the IN ACTIVE list
                    if (GetPlayerCountForSession(sGUID) == 0)
                        MoveSessionBetweenStatus(sGUID, m_oActiveSessions, m_oInActiveSessions);

                    //Update the user count
                    UpdateSessionPlayerCountInGUID(sGUID);
                } //eo If Me.PlayerSocketIDToSessionGUIDLookup.ContainsKey...
            } //eo Try
            catch (Exception oErr)
            {
                // Errors are shown and not rethrown, so the callers carry on with their own steps.
                DSMisc.ShowErrors(oErr);
            } //eo Catch oErr As Exception...
        }//eof RemovePlayerFromSession
        private delegate void DelegateRemovePlayerFromSession(DSNetworkPlayer oPlayerToRemove);


        /// <summary>
        /// Moves a session that exists in one list into the other. From active to inactive, or the other
        /// direction
        /// </summary>
        /// <param name="sGUID">The session's GUID</param>
        /// <param name="oSourceSessions">The list the session is taken from</param>
        /// <param name="oTargetSessions">The list the session is put into</param>
        private void MoveSessionBetweenStatus(string sGUID, DSSortedList oSourceSessions, DSSortedList oTargetSessions)
        {
            SD.Session oSession = null;

            // The two locks are taken one after the other, never nested, so this move cannot
            // deadlock against code that locks the lists in the other order. Between the two locks
            // the session is in neither list.
            lock (oSourceSessions)
            {
                oSession = (SD.Session)oSourceSessions.GetByKey(sGUID);
                if (oSession != null)
                    oSourceSessions.Remove(sGUID);
            }
            if (oSession != null)
                lock (oTargetSessions)
                {
                    // An existing entry under the same GUID is replaced rather than added twice.
                    if (oTargetSessions.ContainsKey(sGUID) == true)
                        oTargetSessions.Remove(sGUID);
                    oTargetSessions.Add(sGUID, oSession);
                }
        }//eof Private Shared Sub MoveSessionBetweenStatus


        /// <summary>
        /// Gets the number of players in a given session
        /// </summary>
        /// <param name="sGUID">The session we're looking for</param>
        /// <returns>A count of the players</returns>
        private long GetPlayerCountForSession(string sGUID)
        {
            DSSortedList oList = null;
            long nCount = 0;

            // The map is copied under the lock and counted outside it; with {A: g1, B: g1, C: g2}
            // the count for g1 is 2.
            lock (m_oPlayerSocketIDToSessionGUIDLookup)
                oList = m_oPlayerSocketIDToSessionGUIDLookup.Clone();

            for (int nIndex = 0; nIndex < oList.Count; nIndex++)
                if ((string)oList.GetByIndex(nIndex) == sGUID)
                    nCount++;
            return nCount;
        }//eof GetPlayerCountForSession

        /// <summary>
        /// Removes a user from the GUI
        /// </summary>
        /// <param name="nSocketID">The SocketID of the user to remove</param>
        /// <remarks>This isnt an index, we get the index within this function</remarks>
        private void RemoveUser(long nSocketID)
        {
            int nIndex = -1;

            if (lvwUsers.InvokeRequired == true)
            {
                lvwUsers.Invoke(new DelegateRemoveUser(RemoveUser), nSocketID);
                return;
            } //eo if lstPlayers.InvokeRequired

            nIndex = GetPlayerIndexInListView(nSocketID);
            lvwUsers.Items.RemoveAt(nIndex);
        }//eof RemoveUser
        private delegate void DelegateRemoveUser(long nSocketID);


        /// <summary>
        /// We know the player that sent the data, so we can work much better here, we know who sent it!
        /// </summary>
        /// <param name="oSendingPlayer">The player that sent the message</param>
        /// <param name="oPacket">The packet being sent</param>
        private void DataReceived(DSNetworkPlayer oSendingPlayer, DSNetworkPacket oPacket)
        {
            m_oGameEngine.WriteToDebug(0, "Network Message DataReceived: " + oPacket.MsgType.ToString());

            try
            {
                //We handle a few items at the app level
                if (oPacket.MsgType == 2)
                {
                    AddChatMsg(oSendingPlayer, "Asking for patch availability");
                    string sClientVersion = "";
                    string[] sFilesNeedingUpdate = null;
                    SD.NetMsg.Rcv_IsPatchAvailable(oPacket, out sClientVersion);

                    //Get the list of files needing updates
                    sFilesNeedingUpdate = m_oFileServerUpdater.GetFilesNeedingUpdateFrom(sClientVersion);

                    //Send it off to the client
                    SD.NetMsg.Send_PatchAvailabilityResponse(m_oGameEngine.DirectPlay, oSendingPlayer, sFilesNeedingUpdate);
                } //eo if oPacket.MsgType == NetMsg.IS_PATCH_AVAILABLE...


                    #region DirectPlayEvents

                else if (oPacket.MsgType == 6)
                {
                    long nSenderSocketID = 0;
                    string sChat = "";

                    // The socket ID carried in the packet must equal the real sender's, or the
                    // chat is dropped.
                    SD.NetMsg.Rcv_LobbyChat(oPacket, out nSenderSocketID, out sChat);
                    //The chat must come from the player it names
                    if (oSendingPlayer == null || nSenderSocketID != oSendingPlayer.SocketID)
                        return;
                    oSendingPlayer = m_oGameEngine.DirectPlay.GetPlayer(nSenderSocketID);
                    AddChatMsg(oSendingPlayer, sChat);
                    // Relayed unchanged to every lobby player except the sender and the server.
                    SendMsgOnToAllPlayersInLobby(oSendingPlayer, oPacket);
                }//eo if oPacket.MsgType == LOBBY_CHAT

                else if (oPacket.MsgType == 0)
                {
                    SendPlayerTheSessionList(oSendingPlayer);
                }//eo if oPacket.MsgType == SESSION_GETLIST

                else if (oPacket.MsgType == 1)
                {
                    SendPlayerThePlayerList(oSendingPlayer);
                }//eo if oPacket.MsgType == PLAYER_GETLIST

                else if (oPacket.MsgType == 7)
                {
                    int nIndex = -1;
                    int nSocketID = 0;
                    string sSessionGUID = "";
                    SD.Session oSession = null;
                    DSNetworkPlayer oTargetPlayer = null;

                    // Dropped unless the packet names the sender itself and the GUID is in one of
                    // the two session lists.
                    SD.NetMsg.Rcv_JoinSession(oPacket, out sSessionGUID, out nSocketID);
                    //A player can only join a session for themselves
                    if (oSendingPlayer == null || nSocketID != oSendingPlayer.SocketID)
                        return;
                    //A player can only join a session that exists
                    if (m_oActiveSessions.ContainsKey(sSessionGUID) == false && m_oInActiveSessions.ContainsKey(sSessionGUID) == false)
                        return;
                    oTargetPlayer = m_oGameEngine.DirectPlay.GetPlayer(nSocketID);
                    // AddPlayerToSession moves the session into the active list, so the lookup
                    // below normally finds it there.
                    AddPlayerToSession(oTargetPlayer, sSessionGUID);
                    SendMsgOnToAllPlayersInLobby(oSendingPlayer, oPacket);

                    //Update the UI
                    lock (m_oActiveSessions)
                        oSession = (SD.Session)m_oActiveSessions.GetByKey(sSessionGUID);

                    //If we did not find it there, then its aggregation time. Bah!
                    if (oSession == null)
                    {
                        lock (m_oInActiveSessions)
                            oSession = (SD.Session)m_oInActiveSessions.GetByKey(sSessionGUID);

                        if (oSession != null)
                            lock (m_oInActiveSessions)
                                m_oInActiveSessions.Remove(sSessionGUID);
                    } //eo If oSession Is Nothing...

                    // Expects the player to have a row in lvwUsers, added by PlayerJoined.
                    nIndex = GetPlayerIndexInListView(nSocketID);
                    if (oSession != null)
                        lvwUsers.Items[nIndex].SubItems[1].Text = oSession.SessionName;
                    else
                        //Can only occur if they join the old server
                        lvwUsers.Items[nIndex].SubItems[1].Text = "In game";

                    //Send them all the required stuff for that session
                    SD.NetMsg.Send_SessionUpdate(m_oGameEngine.DirectPlay, oSendingPlayer, oSession);
                    // Zone data goes onto the large packet queue, which Advance sends out at one
                    // packet per second.
                    SD.NetMsg.Send_ZonesUpdate(m_oGameEngine.DirectPlay, oSendingPlayer, oSession, m_oLargePacketsToSend);
                }//eo if oPacket.MsgType == SESSION_JOIN

                else if (oPacket.MsgType == 8)
                {
                    int nIndex = -1;
                    int nSocketID = 0;
                    string sSessionGUID = "";
                    DSNetworkPlayer oTargetPlayer = null;

                    // Dropped unless the packet names the sender itself.
                    SD.NetMsg.Rcv_QuitSession(oPacket, out sSessionGUID, out nSocketID);
                    //A player can only quit a session for themselves
                    if (oSendingPlayer == null || nSocketID != oSendingPlayer.SocketID)
                        return;
                    oTargetPlayer = m_oGameEngine.DirectPlay.GetPlayer(nSocketID);
                    RemovePlayerFromSession(oTargetPlayer);
                    SendMsgOnToAllPlayersInLobby(oSendingPlayer, oPacket);

                    //Update the UI
                    nIndex = GetPlayerIndexInListView(nSocketID);
                    lvwUsers.Items[nIndex].SubItems[1].Text = "Lobby";
                }//eo if oPacket.MsgType == SESSION_QUIT


                else if (oPacket.MsgType == 11)
                {
                    SD.Entity oEntity = null;
                    SD.Entity oOldEntity = null;
                    SD.Session oSession = null;
                    string sPackedClasses = "", sSessionGUID = "", sEntityGUID = "";
                    DSSerialize oSerialize = null;

                    // Entity updates are applied only when the sender is in a session that is in
                    // the active list; otherwise the packet is dropped and not relayed.
                    if (m_oPlayerSocketIDToSessionGUIDLookup.ContainsKey(oSendingPlayer.SocketID) == true)
                    {
                        sSessionGUID = (string)m_oPlayerSocketIDToSessionGUIDLookup.GetByKey(oSendingPlayer.SocketID);
                        lock (m_oActiveSessions)
                            oSession = (SD.Session)m_oActiveSessions.GetByKey(sSessionGUID);

                        if (oSession != null)
                        {
                            SD.NetMsg.Rcv_EntityUpdate(oPacket, out sEntityGUID, out oEntity, out sPackedClasses);
                            oOldEntity = oSession.GetEntity(sEntityGUID);
                            if (oOldEntity == null)
                            {
                                //Should happen only when the entity is created
                                oSerialize = new DSSerialize(sPackedClasses);
                                oEntity.DeSerialize(oSession, oSerialize);
                                // A newly created entity is advanced by the full last ping, while
                                // updates to known entities below use half of it; with a ping of
                                // 0.2 s that is 0.2 s here and 0.1 s there.
                                oEntity.Advance(oSession, oSendingPlayer.LastPingInSeconds);
                                oSession.AddEntity(oEntity, false);
                            }
                            else
                            {
                                //The entity isnt new, so we need to unpack it with the data, and then move it since
                                //we know its been updated correctly
                                oSerialize = new DSSerialize(sPackedClasses);
                                oOldEntity.DeSerialize(oSession, oSerialize);
                                //Do some half step advancement to make things work smoother in that transitional phase where network data can't keep up
                                oOldEntity.Advance(oSession, (oSendingPlayer.LastPingInSeconds / 2));
                                oSession.ChangeZone(oOldEntity);
                            }//eo If oOldEntity Is Nothing...
                            // Relayed only to the other players of the same session, never to the
                            // sender or the server.
                            SendMsgOnToAllPlayersInSession(oSendingPlayer, oPacket, sSessionGUID);
                        } //eo If oSession <> Nothing...
                    } //eo If Me.PlayerSocketIDToSessionGUIDLookup.ContainsKey...
                } //eo If oPacket.MsgType = MsgTypes.ENTITY_UPDATE...

                else if (oPacket.MsgType == 13)
                {
                    SD.Entity oEntity = null;
                    SD.Session oSession = null;
                    SD.Location oLocation = null;
                    string sSessionGUID = "", sEntityGUID = "";

                    if (m_oPlayerSocketIDToSessionGUIDLookup.ContainsKey(oSendingPlayer.SocketID) == true)
                    {
                        sSessionGUID = (string)m_oPlayerSocketIDToSessionGUIDLookup.GetByKey(oSendingPlayer.SocketID);
                        lock (m_oActiveSessions)
                            oSession = (SD.Session)m_oActiveSessions.GetByKey(sSessionGUID);

                        if (oSession != null)
                        {
                            SD.NetMsg.Rcv_EntityLiteUpdate(oPacket, out sEntityGUID, out oLocation);
                            oEntity = oSession.GetEntity(sEntityGUID);
                            if (oEntity != null)
                            {
                                //Update its values with the new data
                                oEntity.Location = new SD.Location(oLocation);

                                //Advance it forward by the ping rate. This basically synch's it with where the other client entity thinks its at
                                //If we didnt do this, they would be at different positions
                                oEntity.Advance(oSession, (oSendingPlayer.LastPingInSeconds / 2));
                                oSession.ChangeZone(oEntity);
                            } //eo If oOldEntity Is Nothing...
                        } //eo If oSession <> Nothing...
                    } //eo If Me.PlayerSocketIDToSessionGUIDLookup.ContainsKey...
                } //eo If oPacket.MsgType = MsgTypes.ENTITY_LITE_UPDATE...



                else if (oPacket.MsgType == 14)
                {
                    SD.Entity oEntity = null;
                    SD.Session oSession = null;
                    string sEntityGUID = "", sSessionGUID = "";
                    DInput.Key oKey = DInput.Key.Escape;
                    bool bIsDown = false;

                    SD.NetMsg.Rcv_EntityKeyPress(oPacket, out sEntityGUID, out oKey, out bIsDown);
                    if (oSendingPlayer != null)
                        if (m_oPlayerSocketIDToSessionGUIDLookup.ContainsKey(oSendingPlayer.SocketID) == true)
                        {
                            sSessionGUID = (string)m_oPlayerSocketIDToSessionGUIDLookup.GetByKey(oSendingPlayer.SocketID);
                            lock (m_oActiveSessions)
                                oSession = (SD.Session)m_oActiveSessions.GetByKey(sSessionGUID);

                            if (oSession != null)
                            {
                                oEntity = oSession.GetEntity(sEntityGUID);
                                if (oEntity != null)
                                {
                                    //Update its values with the new data
                                    oEntity.KeyProcess(oSession, oKey, bIsDown);

                                    //Advance it forward by the ping rate. This basically synch's it with where the other client entity thinks its at
                                    //If we didnt do this, they would be at different positions
                                    oEntity.Advance(oSession, (oSendingPlayer.LastPingInSeconds / 2));
                                } //eo If oOldEntity Is Nothing...
                                // Relayed to the rest of the session even when the entity is not
                                // found.
                                SendMsgOnToAllPlayersInSession(oSendingPlayer, oPacket, sSessionGUID);
                            } //eo If oSession <> Nothing...
                        } //eo If Me.PlayerSocketIDToSessionGUIDLookup.ContainsKey...
                } //eo If oPacket.MsgType = Msg_EntityKeyPress...

                else if (oPacket.MsgType == 17)
                {
                    long nSocketID = 0;
                    string sChat = "", sSessionGUID = "";
                    SD.Session oSession = null;

                    // The socket ID carried in the packet must equal the real sender's, or the
                    // chat is dropped.
                    SD.NetMsg.Rcv_GameChat(oPacket, out nSocketID, out sChat);
                    //The chat must come from the player it names
                    if (oSendingPlayer == null || nSocketID != oSendingPlayer.SocketID)
                        return;
                    if (m_oPlayerSocketIDToSessionGUIDLookup.ContainsKey(nSocketID) == true)
                    {
                        sSessionGUID = (string)m_oPlayerSocketIDToSessionGUIDLookup.GetByKey(nSocketID);
                        lock (m_oActiveSessions)
                            oSession = (SD.Session)m_oActiveSessions.GetByKey(sSessionGUID);

                        if (oSession != null)
                        {
                            // Cheat codes are checked before the chat is logged and relayed.
                            oSession.CheckForCheatCodes(sChat);
                            AddChatMsg(oSendingPlayer, "InGameMsg: " + sChat);
                            SendMsgOnToAllPlayersInSession(oSendingPlayer, oPacket, sSessionGUID);
                        } //eo if oSession != null
                    }//eo if m_oPlayerSocketIDToSessionGUIDLookup.ContainsKey...
                }//eo if oPacket.MsgType == ENTITY_GAME_CHAT

                else if (oPacket.MsgType == 20)
                {
                    bool bInPlay = false;
                    string sSessionGUID = "", sEntityGUID = "";
                    SD.Session oSession = null;
                    SD.Entity oEntity = null;

                    sSessionGUID = (string)m_oPlayerSocketIDToSessionGUIDLookup.GetByKey(oSendingPlayer.SocketID);
                    lock (m_oActiveSessions)
                        oSession = (SD.Session)m_oActiveSessions.GetByKey(sSessionGUID);
                    if (oSession != null)
                    {
                        SD.NetMsg.Rcv_SetEntityInPlayStatus(oPacket, out sEntityGUID, out bInPlay);
                        oEntity = oSession.GetEntity(sEntityGUID);
                        if (oEntity != null)
                        {
                            oEntity.IsInPlay = bInPlay;
                            SendMsgOnToAllPlayersInSession(oSendingPlayer, oPacket, sSessionGUID);
                        } //eo If oEntity <> Nothing...
                    }//eo if oSession != null
                }//eo if oPacket.MsgType == ENTITY_SET_INPLAY_STATUS


                else if (oPacket.MsgType == 21)
                {
                    long nSocketID = 0;
                    string sSessionGUID = "", sEntityGUID = "", sMsgDetails = "";
                    SD.Session oSession = null;
                    SD.Entity oEntity = null;

                    sSessionGUID = (string)m_oPlayerSocketIDToSessionGUIDLookup.GetByKey(oSendingPlayer.SocketID);
                    lock (m_oActiveSessions)
                        oSession = (SD.Session)m_oActiveSessions.GetByKey(sSessionGUID);
                    if (oSession != null)
                    {
                        SD.NetMsg.Rcv_EntityMessage(oPacket, out sEntityGUID, out nSocketID, out sMsgDetails);
                        oEntity = oSession.GetEntity(sEntityGUID);
                        if (oEntity != null)
                        {
                            oEntity.NetworkMessageReceived(oSession, nSocketID, sMsgDetails);
                            SendMsgOnToAllPlayersInSession(oSendingPlayer, oPacket, sSessionGUID);
                        }
                    }//eo if oSession != null
                }//eo if oPacket.MsgType == ENTITY_MESSAGE

                else if (oPacket.MsgType == 12)
                {
                    SD.Session oSession = null;
                    SD.Entity oEntity = null;
                    string sSessionGUID = "", sEntityGUID = "";

                    sSessionGUID = (string)m_oPlayerSocketIDToSessionGUIDLookup.GetByKey(oSendingPlayer.SocketID);
                    lock (m_oActiveSessions)
                        oSession = (SD.Session)m_oActiveSessions.GetByKey(sSessionGUID);
                    if (oSession != null)
                    {
                        SD.NetMsg.Rcv_RemoveEntity(oPacket, out sEntityGUID);
                        oEntity = oSession.GetEntity(sEntityGUID);
                        if (oEntity != null)
                        {
                            // Removal is relayed only when the entity existed in the session.
                            oSession.RemoveEntity(oEntity);
                            SendMsgOnToAllPlayersInSession(oSendingPlayer, oPacket, sSessionGUID);
                        }//eo if oEntity != null
                    }//eo if oSession != null
                }//eo if oPacket.MsgType == ENTITY_REMOVE

                #endregion
            } //eo Try
            catch (Exception oErr)
            {
                DSMisc.ShowErrors(oErr);
            } //eo Catch oErr...
        }//eof DataReceived


        /// <summary>
        /// Occurs when a player joins the server
        /// </summary>
        /// <param name="oNewPlayer">The player that joined</param>
        /// <param name="bUs">True if the player that joined is towards us</param>
        private void PlayerJoined(DSNetworkPlayer oNewPlayer, bool bUs)
        {
            ListViewItem oLstItem = null;

            if (lvwUsers.InvokeRequired == true)
            {
                lvwUsers.Invoke(new DelegatePlayerJoined(PlayerJoined), oNewPlayer, bUs);
                return;
            } //eo if lstPlayers.InvokeRequired

            // The server's own join only logs the start and gets no row in the user list.
            if (bUs == true)
            {
                LogEvent("Server started.");
                return;
            } //eo if bYou == true...

            //Update the player list
            LogEvent(oNewPlayer.Name + " joined.");
            oLstItem = lvwUsers.Items.Add(oNewPlayer.Name);
            // GetPlayerIndexInListView finds the row by this Tag, unboxing it as a long.
            oLstItem.Tag = oNewPlayer.SocketID;
            oLstItem.SubItems.Add("Lobby");
        }//eof PlayerJoined
        private delegate void DelegatePlayerJoined(DSNetworkPlayer oNewPlayer, bool bUs);


        /// <summary>
        /// Occurs when a player quits the server
        /// </summary>
        /// <param name="oLeavingPlayer">The player that left</param>
        private void PlayerQuit(DSNetworkPlayer oLeavingPlayer)
        {
            LogEvent(oLeavingPlayer.Name + " quit.");
            // Session membership is cleared before the user row goes, so the session count and its
            // active or inactive status are updated first.
            RemovePlayerFromSession(oLeavingPlayer);
            RemoveUser(oLeavingPlayer.SocketID);
        }//eof PlayerQuit


        /// <summary>
        /// Sends a player the list of sessions currently active
        /// </summary>
        /// <param name="oPlayer">The player to send the data to</param>
        private void SendPlayerTheSessionList(DSNetworkPlayer oPlayer)
        {
            DSSortedList oSessions = null;
            SD.Session oSession = null;

            // Active sessions go first, then inactive ones, one packet per session; empty lists
            // send nothing.
            lock (m_oActiveSessions)
                oSessions = m_oActiveSessions.Clone();
            for (int nIndex = 0; nIndex < oSessions.Count; nIndex++)
            {
                oSession = (SD.Session)oSessions.GetByIndex(nIndex);
                SD.NetMsg.Send_AddSession(m_oGameEngine.DirectPlay, oPlayer, oSession);
            }//eo for each oSession in SessionList

            lock (m_oInActiveSessions)
                oSessions = m_oInActiveSessions.Clone();
            for (int nIndex = 0; nIndex < oSessions.Count; nIndex++)
            {
                oSession = (SD.Session)oSessions.GetByIndex(nIndex);
                SD.NetMsg.Send_AddSession(m_oGameEngine.DirectPlay, oPlayer, oSession);
            } //Eo for each oSession...
        }//eof SendPlayerTheSessionList

        /// <summary>
        /// Sends a player the list of players currently on the server
        /// </summary>
        /// <param name="oPlayer">The player to receive the list of players</param>
        private void SendPlayerThePlayerList(DSNetworkPlayer oPlayer)
        {
            string sSessionGUID = "";
            DSNetworkPlayer oNewPlayer = null;
            DSSortedList oPlayerList = null;

            lock (m_oGameEngine.DirectPlay.Players)
                oPlayerList = m_oGameEngine.DirectPlay.Players.Clone();
            for (int nIndex = 0; nIndex < oPlayerList.Count; nIndex++)
            {
                oNewPlayer = (DSNetworkPlayer)oPlayerList.GetByIndex(nIndex);
                // The server itself and the requesting player are left out; every other player is
                // sent as a quit (lobby, empty GUID) or as a join carrying its session GUID.
                if (oNewPlayer.IsMe == false && oPlayer.SocketID != oNewPlayer.SocketID)
                {
                    //Doesnt have a session, then just send it off to the client
                    if (m_oPlayerSocketIDToSessionGUIDLookup.ContainsKey(oNewPlayer.SocketID) == false)
                        SD.NetMsg.Send_QuitSession(m_oGameEngine.DirectPlay, oPlayer, oNewPlayer, "");
                    else
                    {
                        sSessionGUID = (string)m_oPlayerSocketIDToSessionGUIDLookup.GetByKey(oNewPlayer.SocketID);
                        SD.NetMsg.Send_JoinSession(m_oGameEngine.DirectPlay, oPlayer, oNewPlayer, sSessionGUID);
                    } //eo else
                } //eo if oNewPlayer.IsMe == false && ...
            }//eo for nIndex = 0...
        }//eof SendPlayerThePlayerList


        /// <summary>
        /// Sends a message on to all other players when the person is in the lobby
        /// </summary>
        /// <param name="oSenderPlayer">The player sending the message</param>
        /// <param name="oPacket">Packet being sent</param>
        private void SendMsgOnToAllPlayersInLobby(DSNetworkPlayer oSenderPlayer, DSNetworkPacket oPacket)
        {
            DSNetworkPlayer oNewPlayer = null;
            DSSortedList oPlayerList = null;

            lock (m_oGameEngine.DirectPlay.Players)
                oPlayerList = m_oGameEngine.DirectPlay.Players.Clone();
            for (int nIndex = 0; nIndex < oPlayerList.Count; nIndex++)
            {
                oNewPlayer = (DSNetworkPlayer)oPlayerList.GetByIndex(nIndex);
                // Lobby players are those with no session entry; the server and the sender are
                // skipped, so oSenderPlayer must not be null.
                if (oNewPlayer.IsMe == false && oSenderPlayer.SocketID != oNewPlayer.SocketID && m_oPlayerSocketIDToSessionGUIDLookup.ContainsKey(oNewPlayer.SocketID) == false)
                    m_oGameEngine.DirectPlay.SendMsg(oNewPlayer, oPacket);
            } //Eo for nIndex = 0 To oPlayerList.Count - 1...
        }//eof SendMsgOnToAllPlayersInLobby

        /// <summary>
        /// Sends a packet on to all other players in a session without affecting those not in that session
        /// </summary>
        /// <param name="oSenderPlayer">The player sending the data</param>
        /// <param name="oPacket">The packet to send</param>
        /// <param name="sSessionGUID">The session GUID</param>
        private void SendMsgOnToAllPlayersInSession(DSNetworkPlayer oSenderPlayer, DSNetworkPacket oPacket, string sSessionGUID)
        {
            DSNetworkPlayer oNewPlayer = null;
            DSSortedList oPlayerList = null;

            lock (m_oGameEngine.DirectPlay.Players)
                oPlayerList = m_oGameEngine.DirectPlay.Players.Clone();
            for (int nIndex = 0; nIndex < oPlayerList.Count; nIndex++)
            {
                oNewPlayer = (DSNetworkPlayer)oPlayerList.GetByIndex(nIndex);
                //If this player is not us, is in this session and is not the sending player, then send it off
                if (oNewPlayer.IsMe == false)
                    if (m_oPlayerSocketIDToSessionGUIDLookup.ContainsKey(oNewPlayer.SocketID) == true)
                        if ((string)m_oPlayerSocketIDToSessionGUIDLookup.GetByKey(oNewPlayer.SocketID) == sSessionGUID)
                            //Send it on depending on if its nothing (goes to all) or its just to all but the sender
                            if (oSenderPlayer == null || oSenderPlayer.SocketID != oNewPlayer.SocketID)
                                m_oGameEngine.DirectPlay.SendMsg(oNewPlayer, oPacket);
            } //Eo for nIndex = 0 To oPlayerList.Count - 1...
        }//eof SendMsgOnToAllPlayersInSession
        #endregion


        /// <summary>
        /// Must be set before the engine raises any event, as every handler here reads it.
        /// </summary>
        public DSGameEngine DSGameEngine
        {
            get { return m_oGameEngine; }
            set { m_oGameEngine = value; }
        }
    }//eoc frmMain
}
