/*
 * Runs the game client's window as a frame-driven state machine held in m_nGameState. The program
 * goes from the intro, through a background load of the game's gob file, and fades into the main
 * menu. From there it moves through profile choice, server connection and the chat lobby into a
 * running Session. The engine calls back into this class for device setup, per-frame Advance and
 * RenderBeforeForms, DirectInput events and DirectPlay events, and DataReceived turns each packet
 * into changes to the lobby lists or to m_oSession. Menu forms come from the gob file: most StartX
 * methods wire a form's events once when passed true and refresh its contents when passed false,
 * and SwitchMenus hides one form and shows another.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Net.Sockets;
using IxtaLia;
using BribeBex.StellarLanes.SharedDLL;
using System.Threading;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectPlay;
using System.Diagnostics;

namespace BribeBex.StellarLanes.Client
{
	public class frmMain : DSWinForm
	{
		/// <summary>
		/// Set in PlayerJoined when our own player arrives; together with m_bHostHasJoined it holds
		/// back the first requests to the host until both join events have come, in either order.
		/// </summary>
		private bool					m_bIHaveJoined = false;
		private bool					m_bHostHasJoined = false;
		/// <summary>
		/// Maps a player's socket ID, as a long, to the GUID of the session they joined;
		/// join-session packets fill it, quit-session packets clear it, and PlayerQuit reads it to
		/// tell whether a leaving player was in our session.
		/// </summary>
		private DSSortedList			m_oPlayerSocketIDToSessionGUIDLookup = new DSSortedList();
		/// <summary>
		/// Seconds since our ship last went out as a full entity update; Advance resets it once it
		/// passes one second.
		/// </summary>
		private double					m_nTimeSinceLastFullUpdate = 0d;
		private DSGameEngine            m_oGameEngine = null;
		private FileDownloader			m_oFileDownloader = null;
		/// <summary>
		/// Read by both Advance and RenderBeforeForms; it starts at LoadingApp so that the first
		/// frame loads the intro.
		/// </summary>
		private enumStates				m_nGameState = enumStates.LoadingApp;
		private BribeBexIntro			m_oDSIntro = null;
		/// <summary>
		/// Worker that runs LoadingGOBThread; Advance starts it once and then polls IsAlive.
		/// </summary>
		private Thread					m_oLoadingThread = null;
		/// <summary>
		/// Fade value for the full-screen black rectangle drawn during the two fades; Advance keeps
		/// it between 0 and 1.
		/// </summary>
		private double					m_nFadeAmount = 1d;
		/// <summary>
		/// Written by the loading thread and read by the frame loop; only LoadingGOBThread sets it
		/// to 1, after the forms are loaded and the menus are wired.
		/// </summary>
		private double					m_nGobLoadingProgress = 0d;
		/// <summary>
		/// Start of the current loading-text period; the dots after "Loading" count whole seconds
		/// since this time, and the period restarts after six seconds.
		/// </summary>
		private DateTime				m_dtLoadingScreenPeriodStartTime = DateTime.MinValue;
		private DateTime				m_dtTimeSinceLastSessionUpdate = DateTime.MinValue;
		private Profile					m_oProfile = null;
		private Session					m_oSession = null;
		/// <summary>
		/// GUIDs of entities the server has removed, kept for the whole run so that a late full
		/// update cannot bring a removed entity back.
		/// </summary>
		private DSSortedList			m_oEntitysRemoved = new DSSortedList();
		private bool					m_bMuted = false;
		/// <summary>
		/// Shared by the mute box and the volume slider to limit their feedback sound to one per
		/// 0.1 seconds.
		/// </summary>
		private DateTime				m_dtTimeSinceLastVolumeChangeClick = DateTime.Now;
		/// <summary>
		/// INI volume, used on the slider's 80 to 100 scale; SetupSound divides it by 100, so 93
		/// gives a DirectSound volume of 0.93.
		/// </summary>
		private int						m_nVolume = 100; 
		/// <summary>
		/// m_bFullscreen is the mode read from the INI and applied by SetupVideo;
		/// m_bFullscreenSettingToSave follows the options checkbox and is the value SaveINIFile
		/// writes.
		/// </summary>
		private bool					m_bFullscreen = false;
		private bool					m_bFullscreenSettingToSave = false;
		/// <summary>
		/// Resolution written as WIDTHxHEIGHT, in the same form as the options combo item data, for
		/// example 800x600.
		/// </summary>
		private string					m_sResolution = string.Empty;
		private string					m_sLastUsedIP = string.Empty;
		/// <summary>
		/// Tells the options menu's Save and Cancel buttons whether to return to the in-game resume
		/// menu or to the main menu.
		/// </summary>
		private bool					m_bStartedOptionsFromInGameResumeMenu = false;
		/// <summary>
		/// While true, choosing a profile connects straight to the server named in the settings
		/// table; cmdJoinGame_Click clears it so that choosing a profile leads to the IP entry menu
		/// instead.
		/// </summary>
		private bool					m_bStartedProfileSelectFromConnectMenu = true;
		private Starscape				m_oStarscape = null;
		/// <summary>
		/// Direction and speed of the starscape drift, chosen once when the starscape is created.
		/// </summary>
		private double					m_nStarMotionAngle = 0d;
		private double					m_nStarMotionMagnitude = 0d;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        public frmMain()
		{
			InitializeComponent();
		}

        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
			this.SuspendLayout();
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(1016, 741);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmMain";
			this.Text = "Stellar Lanes Client";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
        [STAThread]
        static void Main()
        {
			try
			{
				using (frmMain oFrmMain = new frmMain())
				{
					// The engine is stored before anything else, because every handler in the
					// class reaches it through m_oGameEngine; the three setup handlers are
					// attached before Run.
					oFrmMain.DSGameEngine = new DSGameEngine(oFrmMain, "", true);
                    oFrmMain.DSGameEngine.OneTimeSceneInitialization +=
                        new EventHandler(oFrmMain.OneTimeSceneInitialization);
                    oFrmMain.DSGameEngine.SetDeviceSettings +=
                        new EventHandler(oFrmMain.SetDeviceSettings);
                    oFrmMain.DSGameEngine.SetRenderStates +=
                        new EventHandler(oFrmMain.SetRenderStates);
					
					oFrmMain.DSGameEngine.Run();
				}
            }
            catch (Exception eErr)
            {
                DSMisc.ShowErrors(eErr);
            }
		}

		private void frmMain_Load(object sender, EventArgs e)
		{
			// Starts with a generator seeded from the Empty key; PlayerJoined replaces it with one
			// seeded by our socket ID once we join a server.
			Globals.Inst().PrimaryKey = new DSNetPrimaryKeyGenerator(DSNetPrimaryKeyGenerator.Empty);
			// DirectPlay is initialised for UDP under the application's GUID here, before any join
			// or connect call uses it.
			this.m_oGameEngine.DirectPlay.Initialize(MiscConstants.m_cAPPGUID, ProtocolType.Udp);
		}
		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// On closing, the INI settings and the current profile are saved, downloaded
			// executables are swapped in if a patch finished, and any network game is left.
			SaveINIFile();
			if (Globals.Inst().Profile != null)
			{
				Globals.Inst().Profile.SaveToFile(true);
			}
			// cmdPostDownloadRestart_Click nulls m_oFileDownloader after its own
			// ReplaceExecutables(true), so this branch runs only for a successful download that
			// the player did not restart for.
			if (m_oFileDownloader != null && m_oFileDownloader.DownloadingSuccessful)
			{
				m_oFileDownloader.ReplaceExecutables(false);
				m_oFileDownloader = null;
			}
			if (m_oGameEngine.DirectPlay.Connected)
			{
				m_oGameEngine.DirectPlay.QuitGame();
			}
		}		

		public void OneTimeSceneInitialization(object sender, EventArgs e)
		{
			Microsoft.DirectX.Direct3D.Font		fFont = null; 
			DSBufferDebug			oDebug = DSBufferDebug.Inst();

			// Each run writes its debug output to a new file named with the start date, hour,
			// minute and second; the hh pattern gives the hour on a 12-hour clock.
			oDebug.DebugPath = DSMisc.GetDevelopmentAppPath() +
				"DSGameEngine_DebugFile_" + DateTime.Now.ToString("yyyy-MM-dd hh") + "h" +
				DateTime.Now.ToString("mm") + "m" + DateTime.Now.ToString("ss") + "s.OUT";

			// Per-frame drawing goes to RenderBeforeForms, per-frame logic goes to Advance, and
			// window resizes re-centre the menus.
			this.m_oGameEngine.RenderBeforeForms += new EventHandler(this.RenderBeforeForms);
            this.m_oGameEngine.FrameMove += new EventHandler(Advance);
            Resize += new EventHandler(this.StellarLanes_Resize);
			
			// Register the callbacks
			this.m_oGameEngine.DirectPlay.RegisterDelegate_DataReceived(
				new DSNetworkWrapper.CallbackDataReceived(DataReceived));
			this.m_oGameEngine.DirectPlay.RegisterDelegate_PlayerJoined(
				new DSNetworkWrapper.CallbackPlayerJoined(PlayerJoined));
			this.m_oGameEngine.DirectPlay.RegisterDelegate_PlayerQuit(
				new DSNetworkWrapper.CallbackPlayerQuit(PlayerQuit));
			this.m_oGameEngine.DirectPlay.RegisterDelegate_GameListUpdate(
				new DSNetworkWrapper.CallbackGameListUpdate(GameListUpdate));
			this.m_oGameEngine.DirectPlay.RegisterDelegate_Connection(
				new DSNetworkWrapper.CallbackConnection(Connection));
			// The input callbacks return whether they used the event, and all of them return false
			// outside the InGame state.
			this.m_oGameEngine.DirectInput.RegisterDelegate_MouseMoved(
				new DSInputWrapper.CallbackMouseMoved(DIMouseMoved));
			this.m_oGameEngine.DirectInput.RegisterDelegate_MouseDown(
				new DSInputWrapper.CallbackMouseDown(DIMouseDown));
			this.m_oGameEngine.DirectInput.RegisterDelegate_MouseUp(
				new DSInputWrapper.CallbackMouseUp(DIMouseUp));
			this.m_oGameEngine.DirectInput.RegisterDelegate_KeyboardKeyDown(
				new DSInputWrapper.CallbackKeyboardKeyDown(DIKeyboardKeyDown));
			this.m_oGameEngine.DirectInput.RegisterDelegate_KeyboardKeyUp(
				new DSInputWrapper.CallbackKeyboardKeyUp(DIKeyboardKeyUp));
			
			// Setup our fonts
			fFont = new Microsoft.DirectX.Direct3D.Font(this.m_oGameEngine.Direct3DDevice, 14, 0, FontWeight.Normal, 1, false,
				CharacterSet.Default, Precision.Default, FontQuality.Default, PitchAndFamily.DefaultPitch, "Aetherfox");
			// Both fonts go into the global resource manager under m_cSLFONT and m_cSLFONTBIG;
			// RenderBeforeForms fetches the small one each frame.
			DSResourceManager.GetGlobalInstance().AddFont(GraphicConstants.m_cSLFONT, fFont);
			fFont = new Microsoft.DirectX.Direct3D.Font(this.m_oGameEngine.Direct3DDevice, 50, 0, FontWeight.Normal, 1, false,
				CharacterSet.Default, Precision.Default, FontQuality.Default, PitchAndFamily.DefaultPitch, "Aetherfox");
			DSResourceManager.GetGlobalInstance().AddFont(GraphicConstants.m_cSLFONTBIG, fFont);

			// Stop obsolete packets
			NetMsg.StopObsoletePackets(this.m_oGameEngine.DirectPlay);
			
			// The frame rate stays at 30 while the intro plays and the gob loads, and
			// LoadingGOBThread raises it to 50 when it finishes.
			this.m_oGameEngine.MaxFPS = 30;
			// SetupSound and SetupVideo apply the volume, mute, resolution and full-screen fields
			// that LoadINIFile fills.
			SetupSound();
			SetupVideo();            
		}

		/// <summary>
		/// Runs on m_oLoadingThread, so the frame loop keeps drawing the loading screen while the
		/// gob file loads; progress reaches the screen through GobFile_LoadingProgress.
		/// </summary>
		private void LoadingGOBThread()
		{
			string			sGobPath = string.Empty;
			DSGobFile		oGobFile = null;

			oGobFile = new DSGobFile();
			oGobFile.LoadProgress += new EventHandler(GobFile_LoadingProgress);

			// Two paths depending on whether we are debugging or not.
			if (Debugger.IsAttached)
			{
				// Under a debugger the gob is looked for one folder above the application path;
				// otherwise it is looked for beside the application.
				sGobPath = DSMisc.GetDevelopmentAppPath() + @"..\StellarLanes.gob";
			}
			else
			{
				sGobPath = DSMisc.GetDevelopmentAppPath() + @"StellarLanes.gob";
			}

			// If the gob file is missing, an error message is shown and the form is closed.
			if (File.Exists(sGobPath) == false)
			{
				MessageBox.Show(@"The file <" + sGobPath + @"> does not exist.  This file is" +
					" required to play the game.", "Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Close();
			}
			else
			{
				oGobFile.LoadGobFile(sGobPath, GobConstants.m_cGOBNAME);
			}
	
			// The menu forms come out of the gob's forms table, so they exist only from here on;
			// InitMenuEvents then wires their events a single time.
			this.m_oGameEngine.Forms.LoadFromStream(oGobFile.GetTable(GobConstants.m_cTABLE_FORMS).File);
			InitMenuEvents();

			this.m_oGameEngine.MaxFPS = 50;
			// This is set last, after the forms and events are ready; Advance moves on only when
			// this value is 1 and the thread has ended.
			m_nGobLoadingProgress = 1d;
		}
		
		private void GobFile_LoadingProgress(object sender, EventArgs e)
		{
			DSLoadProgressEventArgs		oArgs = (DSLoadProgressEventArgs)e;

			// Reports of 1 or more are ignored, so the loading screen shows at most 99% (0.999
			// truncates to 99) until LoadingGOBThread sets 1 after the forms are loaded too.
			if (oArgs.Progress < 1d)
			{
				m_nGobLoadingProgress = oArgs.Progress;
			}
		}

		/// <summary>
		/// Chooses full-screen or windowed mode and the size from the INI. A resolution counts as
		/// invalid when either side is not a number or its width-to-height ratio is more than 0.1
		/// away from 1.3; an invalid one is replaced by the default size.
		/// </summary>
		public void SetDeviceSettings(object sender, EventArgs e)
		{
			DSINIFile	oINI = null;
			string		sResolution = "";
			string[]	saResSplit = null;
			long		nResWidth = 0;
			long		nResHeight = 0;
			bool		bInvalidResolution = false;

			// LoadINIFile also fills the option fields that SetupSound, SetupVideo and the options
			// menu read later.
			LoadINIFile();
			oINI = new DSINIFile();
			oINI.OpenINIFile(DSMisc.GetDevelopmentAppPath() + INIFileConstants.m_cINIFILENAME, false);

			this.m_oGameEngine.FullScreen = Convert.ToBoolean(
				oINI.GetValueForKey(INIFileConstants.m_cFULLSCREEN, "False"));

			sResolution = oINI.GetValueForKey(INIFileConstants.m_cRESOLUTION,
				INIFileConstants.m_cRES_DEFAULT_WIDTH.ToString() + "x" +
				INIFileConstants.m_cRES_DEFAULT_HEIGHT.ToString());
			saResSplit = DSMisc.Split(sResolution, "x");
			if (!DSMisc.IsNumericLong(saResSplit[0]) || !DSMisc.IsNumericLong(saResSplit[1]))
			{
				bInvalidResolution = true;
			}
			else
			{
				nResWidth = Convert.ToInt32(saResSplit[0]);
				nResHeight = Convert.ToInt32(saResSplit[1]);
				// Only ratios near 4:3 pass. 1024/768 is 1.333, which is 0.033 off, and 1280/1024
				// is 1.25, which is 0.05 off, so both are kept; 1280/720 is 1.778, which is 0.478
				// off, so it falls back to the default.
				if (Math.Abs(1.3d - nResWidth / (double)nResHeight) > 0.1d)
				{
					bInvalidResolution = true;
				}
			}

			if (this.m_oGameEngine.FullScreen)
			{
				if (bInvalidResolution)
				{
					this.m_oGameEngine.FullScreenResolution = new Vector2((float)INIFileConstants.m_cRES_DEFAULT_WIDTH,
						(float)INIFileConstants.m_cRES_DEFAULT_HEIGHT);
				}
				else
				{
					this.m_oGameEngine.FullScreenResolution =
						new Vector2((float)nResWidth, (float)nResHeight);
				}
			}
			else
			{
				if (bInvalidResolution)
				{
					// Width and Height include the border, so the border size (Width minus
					// ClientSize.Width) is added to reach the wanted client size. For a 1024
					// target with a 1016-wide client in a 1024-wide window, Width becomes 1024 -
					// (1016 - 1024) = 1032.
					Width = (int)(INIFileConstants.m_cRES_DEFAULT_WIDTH) - (ClientSize.Width - Width);
					Height = (int)(INIFileConstants.m_cRES_DEFAULT_HEIGHT) - (ClientSize.Height - Height);
				}
				else
				{
					Width = (int)(nResWidth) - (ClientSize.Width - Width);
					Height = (int)(nResHeight) - (ClientSize.Height - Height);
				}
			}
		}

		private void RestoreDeviceVertexBuffers()
		{
		}
		
		/// <summary>
		/// Turns lighting off, multiplies each texel by the vertex diffuse colour, and uses linear
		/// filtering when textures are scaled.
		/// </summary>
		public void SetRenderStates(object sender, EventArgs e)
		{
			RestoreDeviceVertexBuffers();
			this.m_oGameEngine.Direct3DDevice.RenderState.Lighting = false;
			this.m_oGameEngine.Direct3DDevice.TextureState[0].ColorArgument1 = TextureArgument.Diffuse;
			this.m_oGameEngine.Direct3DDevice.TextureState[0].ColorArgument2 = TextureArgument.TextureColor;
			this.m_oGameEngine.Direct3DDevice.TextureState[0].ColorOperation = TextureOperation.Modulate;
			this.m_oGameEngine.Direct3DDevice.SamplerState[0].MinFilter = TextureFilter.Linear;
			this.m_oGameEngine.Direct3DDevice.SamplerState[0].MagFilter = TextureFilter.Linear;
		}

		/// <summary>
		/// Re-centres every visible menu except the main one in the new client size, then stretches
		/// the chat lobby to fill the window.
		/// </summary>
		private void StellarLanes_Resize(object sender, EventArgs e)
		{
			DSForm		oForm = null;

			for (int i = 0; i < m_oGameEngine.Forms.Count; i++)
			{
				oForm = m_oGameEngine.Forms.GetForm(i);
				if (oForm.Visible && oForm.Name != MenuConstants.m_cMENU_MAIN)
				{
					CenterWindow(oForm);
				}
			}
			ChatLobbyResize();
		}

		/// <summary>
		/// Moves a form back inside the screen. A form past the right or bottom edge is moved back
		/// by the overhang; if that would push it past the left or top, it is pinned at 0 and
		/// shrunk to the screen size on that axis. On an 800-wide screen, a 300-wide form at Left
		/// 600 has Right 900 and an overhang of 100, so it moves to Left 500.
		/// </summary>
		private void MakeSureWindowIsOnScreen(DSForm oForm)
		{
			int		nAdjust = 0;

			if (oForm.Left < 0)
			{
				oForm.Left = 0;
			}
			if (oForm.Top < 0)
			{
				oForm.Top = 0;
			}
			if (oForm.Right > this.m_oGameEngine.ScreenWidth)
			{
				nAdjust = oForm.Right - this.m_oGameEngine.ScreenWidth;
				if (oForm.Left - nAdjust < 0)
				{
					oForm.Left = 0;
					oForm.Size = new Vector2(this.m_oGameEngine.ScreenWidth, oForm.Size.Y);
				}
				else
				{
					oForm.Left -= nAdjust;
				}
			}
			if (oForm.Bottom > this.m_oGameEngine.ScreenHeight)
			{
				nAdjust = oForm.Bottom - this.m_oGameEngine.ScreenHeight;
				if (oForm.Top - nAdjust < 0)
				{
					oForm.Top = 0;
					oForm.Size = new Vector2(oForm.Size.X, this.m_oGameEngine.ScreenHeight);
				}
				else
				{
					oForm.Top -= nAdjust;
				}
			}
		}

		private void CenterWindow(DSForm oForm)
		{
			// Integer centring: a 300-wide form on an 800-wide screen gets Left = 400 - 150 = 250.
			oForm.Left = (int)(this.m_oGameEngine.ScreenWidth / 2d - oForm.Size.X / 2d);
			oForm.Top = (int)(this.m_oGameEngine.ScreenHeight / 2d - oForm.Size.Y / 2d);
		}

		/// <summary>
		/// Draws the background layer for the current state beneath the engine's forms. This covers
		/// the starscape and title in the menu states, the intro, the loading text, the session,
		/// and last the black fade rectangle on top.
		/// </summary>
		private void RenderBeforeForms(object sender, EventArgs e)
		{
			TimeSpan			tsElapsed = TimeSpan.MinValue;
			Rectangle			rDrawHere = Rectangle.Empty;
			Microsoft.DirectX.Direct3D.Font		fFont = null;
			int					nLoadPerc = 0;

			fFont = DSResourceManager.GetGlobalInstance().GetFont(GraphicConstants.m_cSLFONT);
			if (m_nGameState == enumStates.MainMenu ||
				m_nGameState == enumStates.FadingInMainMenu)
			{
				// The starscape is created on first use and kept for the rest of the run, so it is
				// still there after returning from a game.
				if (m_oStarscape == null)
				{
					m_oStarscape = new Starscape(this.m_oGameEngine);
					m_nStarMotionAngle = DSMisc.GetRnd() * Math.PI * 2d;
					m_nStarMotionMagnitude = DSMisc.GetRnd(30, 45);
				}
				m_oStarscape.RenderStarScape();

				// The title image fills the middle 80% of the width, in a band from 10% to 30% of
				// the screen height.
				rDrawHere = new Rectangle((int)(this.m_oGameEngine.ScreenWidth * 0.1),
					(int)(this.m_oGameEngine.ScreenHeight * 0.1),
					(int)(this.m_oGameEngine.ScreenWidth * 0.8),
					(int)(this.m_oGameEngine.ScreenHeight * 0.2));
				this.m_oGameEngine.RenderTexture2D(GraphicConstants.m_cMENU_TITLE, Rectangle.Empty, rDrawHere,
					Vector2.Empty, 0d, 0d, false, Color.White.ToArgb());
			}
			if (m_nGameState == enumStates.SplashScreen)
			{
				m_oDSIntro.Render2DAfterForms();
			}
			else if (m_nGameState == enumStates.LoadingGobs ||
				m_nGameState == enumStates.FadingLoadingScreen)
			{
				// The cast truncates, so a progress of 0.457 shows as 45%.
				nLoadPerc = (int)(m_nGobLoadingProgress * 100d);
				tsElapsed = DateTime.Now - m_dtLoadingScreenPeriodStartTime;
				// The dot count is the whole number of seconds since the period began, so it grows
				// from none to six dots before the period restarts.
				if (tsElapsed.TotalSeconds > 6d)
				{
					m_dtLoadingScreenPeriodStartTime = DateTime.Now;
				}
				fFont.DrawText(null, "Loading" + DSMisc.Repeat(".", (int)tsElapsed.TotalSeconds),
					new Rectangle(40, this.m_oGameEngine.ScreenHeight - 50, 0, 0),
					DrawTextFormat.NoClip,
					Color.FromArgb(71, 94, 116).ToArgb());
				fFont.DrawText(null, nLoadPerc.ToString() + "%",
					new Rectangle(150, this.m_oGameEngine.ScreenHeight - 50, 0, 0),
					DrawTextFormat.NoClip,
					Color.FromArgb(71, 94, 116).ToArgb());
			}
			else if (m_nGameState == enumStates.InGame)
			{
				this.m_oSession.Render2DAfterForms();
			}
			else if (m_nGameState == enumStates.MainMenu)
			{
				// The version text shows only once the menu has settled in the MainMenu state, not
				// during the fade-in.
				fFont.DrawText(null, "v" + Application.ProductVersion,
					new Rectangle(this.m_oGameEngine.ScreenWidth - 110,
					this.m_oGameEngine.ScreenHeight - 20, 0, 0),
					DrawTextFormat.NoClip,
					Color.FromArgb(71, 94, 116).ToArgb());
			}

			// Draw our black screen over, while fading.
			if (m_nGameState == enumStates.FadingLoadingScreen ||
				m_nGameState == enumStates.FadingInMainMenu)
			{
				// Covers the whole screen in black, passing m_nFadeAmount as the rectangle's fade
				// value.
				this.m_oGameEngine.RenderRect2D(new Rectangle(0, 0, this.m_oGameEngine.ScreenWidth, this.m_oGameEngine.ScreenHeight),
					Color.Black.ToArgb(), m_nFadeAmount);
			}
		}

		/// <summary>
		/// The client's frame loop (FrameMove): the intro, the loading of the gob file, the fades
		/// into the main menu, the starscape behind it and, in game, the session.
		/// </summary>
		private void Advance(object sender, EventArgs e)
		{
			double			nElapsedTime = ((DSGameEngineArgs)e).ElapsedTime;
			DSGobFile		oGobFile = null;
			string			sGobPath = string.Empty;

			if (m_nGameState == enumStates.LoadingApp)
			{
				// The intro draws from its own gob file.
				if (Debugger.IsAttached)
				{
					sGobPath = DSMisc.GetDevelopmentAppPath() + @"..\DSIntro.gob";
				}
				else
				{
					sGobPath = DSMisc.GetDevelopmentAppPath() + @"DSIntro.gob";
				}
				// The intro's gob is loaded into a local DSGobFile just before the intro object is
				// created; the next frame starts advancing the intro.
				oGobFile = new DSGobFile();
				oGobFile.LoadGobFile(sGobPath);
				m_oDSIntro = new BribeBexIntro(this.m_oGameEngine);
				m_nGameState = enumStates.SplashScreen;
			}
			else if (m_nGameState == enumStates.SplashScreen)
			{
				m_oDSIntro.Advance(nElapsedTime);
				if (m_oDSIntro.DoneWithIntro)
				{
					m_nGameState = enumStates.LoadingGobs;
				}
			}
			else if (m_nGameState == enumStates.LoadingGobs)
			{
				// The loading thread is started on the first LoadingGobs frame only, and later
				// frames just poll it.
				if (m_oLoadingThread == null)
				{
					m_dtLoadingScreenPeriodStartTime = DateTime.Now;
					m_oLoadingThread = new Thread(new ThreadStart(LoadingGOBThread));
					m_oLoadingThread.Start();
				}
				else if (!m_oLoadingThread.IsAlive && m_nGobLoadingProgress >= 1d)
				{
					// A finished thread and a progress of 1 are both required; the fade then
					// starts from 1.
					m_nFadeAmount = 1d;
					m_nGameState = enumStates.FadingLoadingScreen;
				}
			}
			else if (m_nGameState == enumStates.FadingLoadingScreen)
			{
				// The black drawn over the loading screen goes from transparent to solid...
				m_nFadeAmount -= nElapsedTime;
				// With elapsed time in seconds, each fade lasts about a second; at 30 frames per
				// second, each frame changes it by about 0.033.
				if (m_nFadeAmount <= 0d)
				{
					m_nFadeAmount = 0d;
					m_nGameState = enumStates.FadingInMainMenu;
					// The main menu is shown at the fade's midpoint, while the black is drawn at
					// 0, so it is already there when the fade-in starts.
					StartMainForm(false);
				}
			}
			else if (m_nGameState == enumStates.FadingInMainMenu)
			{
				// ...and back to transparent over the main menu.
				m_nFadeAmount += nElapsedTime;
				if (m_nFadeAmount >= 1d)
				{
					m_nFadeAmount = 1d;
					m_nGameState = enumStates.MainMenu;
				}
			}
			else if (m_nGameState == enumStates.InGame)
			{
				// The session advances first, so the full update sent below carries this frame's
				// state.
				m_oSession.Advance(nElapsedTime);

				// Every second our ship goes out in full, between the session's lite updates.
				m_nTimeSinceLastFullUpdate += nElapsedTime;
				// While we have no ship the timer keeps counting past one second, so the next full
				// update goes out on the first frame a ship exists.
				if (m_nTimeSinceLastFullUpdate > 1d && Globals.Inst().OurShip != null)
				{
					m_nTimeSinceLastFullUpdate = 0d;
					NetMsg.Send_EntityUpdate(this.m_oGameEngine.DirectPlay,
						this.m_oGameEngine.DirectPlay.PlayerWhoIsHost, m_oSession, Globals.Inst().OurShip);
				}
			}

			// The stars drift behind the main menu.
			if (m_oStarscape != null && (m_nGameState == enumStates.MainMenu ||
				m_nGameState == enumStates.FadingInMainMenu))
			{
				// The step per frame is speed times elapsed time, split by the angle; a speed of
				// 40 at angle 0 over 0.02 seconds gives (0.8, 0).
				m_oStarscape.AdvanceStarScape(1d, new Vector2(
					(float)(Math.Cos(m_nStarMotionAngle) * m_nStarMotionMagnitude * nElapsedTime),
					(float)(Math.Sin(m_nStarMotionAngle) * m_nStarMotionMagnitude * nElapsedTime)));
			}
		}

		#region Novice Methods
		/// <summary>
		/// Reads the settings into fields, with defaults for missing keys: windowed, the default
		/// resolution, volume 93, not muted and an empty last IP. The full-screen choice to save
		/// starts out equal to the mode that is applied.
		/// </summary>
		private void LoadINIFile()
		{
			DSINIFile	oINI = null;

			oINI = new DSINIFile();
			oINI.OpenINIFile(DSMisc.GetDevelopmentAppPath() + INIFileConstants.m_cINIFILENAME, false);

			m_bFullscreen = Convert.ToBoolean(
				oINI.GetValueForKey(INIFileConstants.m_cFULLSCREEN, "False"));
			m_bFullscreenSettingToSave = m_bFullscreen;
			m_sResolution = oINI.GetValueForKey(INIFileConstants.m_cRESOLUTION,
				INIFileConstants.m_cRES_DEFAULT_WIDTH.ToString() + "x" +
				INIFileConstants.m_cRES_DEFAULT_HEIGHT.ToString());

			// The default of 93 on the 80 to 100 scale shows as 65% in the options menu.
			m_nVolume = Convert.ToInt32(oINI.GetValueForKey(INIFileConstants.m_cVOLUME, "93"));
			m_bMuted = Convert.ToBoolean(
				oINI.GetValueForKey(INIFileConstants.m_cMUTED, "False"));

			m_sLastUsedIP = oINI.GetValueForKey(INIFileConstants.m_cLASTIPUSED, "");
		}

		/// <summary>
		/// Writes the pending full-screen choice, not the mode in use, along with the resolution,
		/// volume, mute state and last IP.
		/// </summary>
		private void SaveINIFile()
		{
			DSINIFile	oINI = null;

			oINI = new DSINIFile();
			oINI.OpenINIFile(DSMisc.GetDevelopmentAppPath() + INIFileConstants.m_cINIFILENAME, false);

			oINI.AddKey(INIFileConstants.m_cFULLSCREEN, m_bFullscreenSettingToSave.ToString());
			oINI.AddKey(INIFileConstants.m_cRESOLUTION, m_sResolution);
			oINI.AddKey(INIFileConstants.m_cVOLUME, m_nVolume.ToString());
			oINI.AddKey(INIFileConstants.m_cMUTED, m_bMuted.ToString());
			oINI.AddKey(INIFileConstants.m_cLASTIPUSED, m_sLastUsedIP);

			oINI.SaveINIFile();
		}

		private void SetupSound()
		{
			this.m_oGameEngine.DirectSound.Muted = m_bMuted;
			this.m_oGameEngine.DirectSound.Volume = m_nVolume / 100d;
		}

		/// <summary>
		/// Applies m_sResolution under the same rules as SetDeviceSettings, falling back to the
		/// default size when the value is invalid. It then sets either the windowed size or the
		/// full-screen resolution, and finally the full-screen flag from m_bFullscreen.
		/// </summary>
		private void SetupVideo()
		{
			string[]			saResolution = null;
			long				nResTemp1 = 0;
			long				nResTemp2 = 0;

			saResolution = DSMisc.Split(m_sResolution, "x");
			if (!DSMisc.IsNumericLong(saResolution[0]) || !DSMisc.IsNumericLong(saResolution[1]))
			{
				nResTemp1 = INIFileConstants.m_cRES_DEFAULT_WIDTH;
				nResTemp2 = INIFileConstants.m_cRES_DEFAULT_HEIGHT;
			}
			else
			{
				nResTemp1 = Convert.ToInt32(saResolution[0]);
				nResTemp2 = Convert.ToInt32(saResolution[1]);
				if (Math.Abs(1.3d - nResTemp1 / (double)nResTemp2) > 0.1d)
				{
					nResTemp1 = INIFileConstants.m_cRES_DEFAULT_WIDTH;
					nResTemp2 = INIFileConstants.m_cRES_DEFAULT_HEIGHT;
				}
			}
			if (m_bFullscreen)
			{
				this.m_oGameEngine.FullScreenResolution =
					new Vector2((float)nResTemp1, (float)nResTemp2);
			}
			else
			{
				this.Width = (int)(nResTemp1) - (ClientSize.Width - Width);
				this.Height = (int)(nResTemp2) - (ClientSize.Height - Height);
			}
			this.m_oGameEngine.FullScreen = m_bFullscreen;
		}
		#endregion

		#region Menu Handling
		/// <summary>
		/// Called once from the loading thread after the forms load. The StartX calls with true add
		/// handlers, so calling this again would attach every handler twice.
		/// </summary>
		private void InitMenuEvents()
		{
			StartMainForm(true);
			StartSelectProfile(true);
			StartNewProfile(true);
			StartWaitingToConnect(true);
			StartChatLobby(true);
			StartOptions(true);
			StartResumeGame(true);
			StartSelectIP(true);
		}

		/// <summary>
		/// An empty name skips that side, so SwitchMenus("", name) only shows a form over whatever
		/// is visible and SwitchMenus(name, "") only hides one.
		/// </summary>
		private void SwitchMenus(string sCurrentMenuName, string sNewMenuName)
		{
			DSForm		oForm = null;

			if (sCurrentMenuName.Length > 0)
			{
				oForm = this.m_oGameEngine.Forms.GetForm(sCurrentMenuName);
				oForm.Visible = false;
			}
			if (sNewMenuName.Length > 0)
			{
				oForm = this.m_oGameEngine.Forms.GetForm(sNewMenuName);
				oForm.Visible = true;
			}
		}

		#region Main
		/// <summary>
		/// With true, wires the main menu buttons; the Connect button is labelled Offline and
		/// disabled, so play goes through Join Game. With false, shows the menu if it is hidden,
		/// moving it down by a tenth of the screen height and then clamping it on screen.
		/// </summary>
		private void StartMainForm(bool bInitEvents)
		{
			DSForm			oForm = null;
			DSButton		oCmd = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_MAIN);
			if (bInitEvents)
			{
				oCmd = (DSButton)oForm.GetControl("cmdExit");
				oCmd.Click += new EventHandler(cmdExit_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);

				oCmd = (DSButton)oForm.GetControl("cmdConnect");
				oCmd.Label = "Offline";
				oCmd.Enabled = false;

				oCmd = (DSButton)oForm.GetControl("cmdOptions");
				oCmd.Click += new EventHandler(cmdOptions_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);

				oCmd = (DSButton)oForm.GetControl("cmdJoinGame");
				oCmd.Click += new EventHandler(cmdJoinGame_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);
			}
			else
			{
				// The move happens only when the form was hidden. Callers that show it through
				// SwitchMenus first, such as the options buttons, skip the move, while
				// cmdEnterIPCancel_Click, cmdQuit_Click and cmdExitToMenu_Click call this first
				// and get it.
				if (!oForm.Visible)
				{
					oForm.Visible = true;
					oForm.Top += (int)(m_oGameEngine.ScreenHeight * 0.1);
					MakeSureWindowIsOnScreen(oForm);
				}
			}
		}
		
		/// <summary>
		/// Options opened from here return to the main menu on Save or Cancel.
		/// </summary>
		private void cmdOptions_Click(object sender, EventArgs e)
		{
			m_bStartedOptionsFromInGameResumeMenu = false;
			StartOptions(false);
			SwitchMenus(MenuConstants.m_cMENU_MAIN, MenuConstants.m_cMENU_OPTIONS);
		}

		private void cmdConnect_Click(object sender, EventArgs e)
		{
			StartSelectProfile(false);
			m_bStartedProfileSelectFromConnectMenu = true;
			SwitchMenus(MenuConstants.m_cMENU_MAIN, MenuConstants.m_cMENU_SELPROFILE);
		}

		private void cmdExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Join Game routes profile selection on to the IP entry menu.
		/// </summary>
		private void cmdJoinGame_Click(object sender, EventArgs e)
		{
			StartSelectProfile(false);
			m_bStartedProfileSelectFromConnectMenu = false;
			SwitchMenus(MenuConstants.m_cMENU_MAIN, MenuConstants.m_cMENU_SELPROFILE);
		}
		#endregion

		#region Enter IP
		/// <summary>
		/// Fills the address box with the last IP used. On refresh, Connect is enabled only when
		/// that text is not empty.
		/// </summary>
		private void StartSelectIP(bool bInitEvents)
		{
			DSForm				oForm = null;
			DSButton			oCmd = null;
			DSEditBox			oTxt = null;

			oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_ENTERIP);
			if (bInitEvents)
			{
				oCmd = (DSButton)oForm.GetControl("cmdCancel");
				oCmd.Click += new EventHandler(cmdEnterIPCancel_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);

				oCmd = (DSButton)oForm.GetControl("cmdConnect");
				oCmd.Click += new EventHandler(cmdEnterIPConnect_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);
				oCmd.Enabled = false;

				oTxt = (DSEditBox)oForm.GetControl("txtIP");
				oTxt.Changed += new EventHandler(this.txtIP_Changed);
				oTxt.KeyDown += new EventHandler(txtAll_KeyDown);
				oTxt.MouseEnter += new EventHandler(cmdAll_MouseEnter);
				oTxt.Text = m_sLastUsedIP;
			}
			else
			{
				oTxt = (DSEditBox)oForm.GetControl("txtIP");
				oTxt.Text = m_sLastUsedIP;

				oCmd = (DSButton)oForm.GetControl("cmdConnect");
				oCmd.Enabled = (oTxt.Text.Length > 0);
			}
		}

		/// <summary>
		/// The typed address becomes the last IP and is connected to on the port from the settings
		/// table; the IP menu is hidden, and ConnectToServer shows the waiting form.
		/// </summary>
		private void cmdEnterIPConnect_Click(object sender, EventArgs e)
		{
			string			sIP = string.Empty;
			int				nPort = 0;
			DSForm			oForm = null;
			DSEditBox		oTxt = null;
			DSButton		oCmd = null;

			oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_ENTERIP);
			oTxt = (DSEditBox)oForm.GetControl("txtIP");
			oCmd = (DSButton)oForm.GetControl("cmdConnect");

			m_sLastUsedIP = oTxt.Text;
			SwitchMenus(MenuConstants.m_cMENU_ENTERIP, "");
			GetServerIP(out sIP, out nPort);
			ConnectToServer(m_sLastUsedIP, nPort);
		}

		private void txtIP_Changed(object sender, EventArgs e)
		{
			DSForm				oForm = null;
			DSButton			oCmd = null;
			DSEditBox			oTxt = null;

			oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_ENTERIP);
			oTxt = (DSEditBox)oForm.GetControl("txtIP");
			oCmd = (DSButton)oForm.GetControl("cmdConnect");

			if (oTxt.Text.Length > 0)
			{
				oCmd.Enabled = true;
			}
			else
			{
				oCmd.Enabled = false;
			}
		}

		private void cmdEnterIPCancel_Click(object sender, EventArgs e)
		{
			StartMainForm(false);
			SwitchMenus(MenuConstants.m_cMENU_ENTERIP, MenuConstants.m_cMENU_MAIN);
		}
		#endregion

		#region Options
		/// <summary>
		/// The false branch copies the current settings into the controls. The full-screen box gets
		/// the pending choice, the mute box gets DirectSound's state, the resolution is selected by
		/// combo data, and the volume goes on a slider limited to 80 to 100.
		/// </summary>
		private void StartOptions(bool bInitEvents)
		{
			DSCheckBox		oChk = null;
			DSSlider		oSld = null;
			DSForm			oForm = null;
			DSButton		oCmd = null;
			DSComboBox		oCmb = null;
			DSLabel			oLbl = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_OPTIONS);
			if (bInitEvents)
			{
				oSld = (DSSlider)oForm.GetControl("sldVolume");
				oSld.ValueChanged += new EventHandler(sldSlider_ValueChanged);

				oChk = (DSCheckBox)oForm.GetControl("chkMute");
				oChk.Changed += new EventHandler(cmdAll_MouseEnter);
				oChk.Changed += new EventHandler(chkOptionsMute_Checked);

				oCmb = (DSComboBox)oForm.GetControl("cmbResolution");
				oCmb.Changed += new EventHandler(cmdAll_MouseEnter);
				oCmb.Changed += new EventHandler(cmbResolution_Change);
				oCmb.AddItem("1024 x 768", "1024x768");
				oCmb.AddItem("800 x 600", "800x600");
				oCmb.AddItem("640 x 480", "640x480");

				oChk = (DSCheckBox)oForm.GetControl("chkFullScreen");
				oChk.Changed += new EventHandler(cmdAll_MouseEnter);
				oChk.Changed += new EventHandler(chkOptionsFullscreen_Checked);

				oCmd = (DSButton)oForm.GetControl("cmdSave");
				oCmd.Click += new EventHandler(cmdOptionsApply_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);
			
				oCmd = (DSButton)oForm.GetControl("cmdCancel");
				oCmd.Click += new EventHandler(cmdOptionsCancel_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);
			}
			else
			{
				oChk = (DSCheckBox)oForm.GetControl("chkFullScreen");
				oChk.IsChecked = m_bFullscreenSettingToSave;
				oChk = (DSCheckBox)oForm.GetControl("chkMute");
				oChk.IsChecked = this.m_oGameEngine.DirectSound.Muted;

				oCmb = (DSComboBox)oForm.GetControl("cmbResolution");
				oCmb.SetSelectedByData(m_sResolution);

				oSld = (DSSlider)oForm.GetControl("sldVolume");
				oSld.Value = 0;
				oSld.SetRange(80, 100);
				// The stored volume is set after SetRange, so it lands inside 80 to 100.
				oSld.Value = m_nVolume;

				oLbl = (DSLabel)oForm.GetControl("lblVolumeNumber");
				oLbl.Label = INIVolToPercent(m_nVolume).ToString() + "%";
			}
		}

		/// <summary>
		/// Only records the chosen resolution; SetupVideo applies it when Save is pressed.
		/// </summary>
		private void cmbResolution_Change(object sender, EventArgs e)
		{
			DSForm			oForm = null;
			DSComboBox		oCmb = null;

			oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_OPTIONS);
			oCmb = (DSComboBox)oForm.GetControl("cmbResolution");
			m_sResolution = (string)oCmb.GetSelectedData();
		}

		/// <summary>
		/// Cancel reloads the INI to drop unsaved volume, mute, resolution and full-screen changes.
		/// It reapplies sound because the slider and mute box change DirectSound as soon as they
		/// move.
		/// </summary>
		private void cmdOptionsCancel_Click(object sender, EventArgs e)
		{
			this.LoadINIFile();
			this.SetupSound();
			if (!m_bStartedOptionsFromInGameResumeMenu)
			{
				SwitchMenus(MenuConstants.m_cMENU_OPTIONS, MenuConstants.m_cMENU_MAIN);
				StartMainForm(false);
			}
			else
			{
				SwitchMenus(MenuConstants.m_cMENU_OPTIONS, MenuConstants.m_cMENU_RESUME);
			}
		}

		/// <summary>
		/// Saves the INI and reapplies video. SetupVideo reads m_bFullscreen, which only
		/// LoadINIFile sets, so a full-screen toggle is saved here but applied the next time
		/// LoadINIFile runs; a new resolution applies at once.
		/// </summary>
		private void cmdOptionsApply_Click(object sender, EventArgs e)
		{
			// Write to INI
			SaveINIFile();
			// Restart the directx device
			SetupVideo();
			// Go Back
			if (!m_bStartedOptionsFromInGameResumeMenu)
			{
				SwitchMenus(MenuConstants.m_cMENU_OPTIONS, MenuConstants.m_cMENU_MAIN);
				StartMainForm(false);
			}
			else
			{
				SwitchMenus(MenuConstants.m_cMENU_OPTIONS, MenuConstants.m_cMENU_RESUME);
			}
		}
		
		/// <summary>
		/// A change within 0.1 seconds of the last mute or volume change is ignored. Otherwise mute
		/// is applied at once, and the volume label and slider are disabled while muted.
		/// </summary>
		private void chkOptionsMute_Checked(object sender, EventArgs e)
		{
			DSCheckBox		oChk = null;
			DSLabel			oLbl = null;
			TimeSpan		tsElapsed = TimeSpan.MinValue;
			DSSlider		oSld = null;
			DSForm			oForm = null;

			tsElapsed = DateTime.Now - m_dtTimeSinceLastVolumeChangeClick;
			if (tsElapsed.TotalSeconds > 0.1d)
			{
				m_dtTimeSinceLastVolumeChangeClick = DateTime.Now;
				oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_OPTIONS);
				oChk = (DSCheckBox)oForm.GetControl("chkMute");
				m_bMuted = oChk.IsChecked;
				this.m_oGameEngine.DirectSound.Muted = m_bMuted;
				
				oLbl = (DSLabel)oForm.GetControl("lblVolumeNumber");
				oLbl.Enabled = !m_bMuted;
				oSld = (DSSlider)oForm.GetControl("sldVolume");
				oSld.Enabled = !m_bMuted;

				cmdAll_MouseEnter(null, null);
			}
		}

		private void chkOptionsFullscreen_Checked(object sender, EventArgs e)
		{
			DSCheckBox		oChk = null;
			DSForm			oForm = null;

			oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_OPTIONS);
			oChk = (DSCheckBox)oForm.GetControl("chkFullScreen");
			m_bFullscreenSettingToSave = oChk.IsChecked;

			cmdAll_MouseEnter(null, null);
		}
		
		/// <summary>
		/// Every slider change updates DirectSound, m_nVolume and the label; only the feedback
		/// sound is limited. A value of 90 gives a volume of 0.9 and a label of 50%.
		/// </summary>
		private void sldSlider_ValueChanged(object sender, EventArgs e)
		{
			DSLabel			oLbl = null;
			TimeSpan		tsElapsed = TimeSpan.MinValue;
			DSSlider		oSld = null;
			DSForm			oForm = null;

			oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_OPTIONS);
			oSld = (DSSlider)oForm.GetControl("sldVolume");
			this.m_oGameEngine.DirectSound.Volume = oSld.Value / 100d;
			oLbl = (DSLabel)oForm.GetControl("lblVolumeNumber");

			m_nVolume = oSld.Value;
			oLbl.Label = INIVolToPercent(m_nVolume).ToString() + "%";
			tsElapsed = DateTime.Now - m_dtTimeSinceLastVolumeChangeClick;
			if (tsElapsed.TotalSeconds > 0.1d)
			{
				m_dtTimeSinceLastVolumeChangeClick = DateTime.Now;
				cmdAll_MouseEnter(null, null);
			}
		}

		/// <summary>
		/// Maps the 80 to 100 INI scale onto 0 to 100: 80 gives 0, 90 gives 50, and 93 gives 13 /
		/// 20 x 100 = 65.
		/// </summary>
		private int INIVolToPercent(int nINIVol)
		{
			int				nAnswer = 0;
			double			nPercent = 0d;

			nPercent = (nINIVol - 80) / 20d;
			nAnswer = (int)(nPercent * 100);
			return nAnswer;
		}
		#endregion

		#region In-Game Angle Gate
		/// <summary>
		/// Only wires the resume menu's buttons; with false there is nothing to refresh.
		/// </summary>
		private void StartResumeGame(bool bInitEvents)
		{
			DSForm			oForm = null;
			DSButton		oCmd = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_RESUME);
			if (bInitEvents)
			{
				oCmd = (DSButton)oForm.GetControl("cmdExitToMenu");
				oCmd.Click += new EventHandler(cmdExitToMenu_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);
			
				oCmd = (DSButton)oForm.GetControl("cmdOptionsInGame");
				oCmd.Click += new EventHandler(cmdOptionsInGame_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);

				oCmd = (DSButton)oForm.GetControl("cmdExitGame");
				oCmd.Click += new EventHandler(cmdExitGameFromResumeMenu_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);
			
				oCmd = (DSButton)oForm.GetControl("cmdResumeGame");
				oCmd.Click += new EventHandler(cmdResumeGame_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);
			}
		}

		/// <summary>
		/// Leaves the network game and returns to the main menu; m_oSession is left set here, and
		/// ConnectToServer clears it on the next connect.
		/// </summary>
		private void cmdExitToMenu_Click(object sender, EventArgs e)
		{
			if (m_oGameEngine.DirectPlay.Connected == true)
			{
				m_oGameEngine.DirectPlay.QuitGame();
			}
			this.m_nGameState = enumStates.MainMenu;
			StartMainForm(false);
			SwitchMenus(MenuConstants.m_cMENU_RESUME, MenuConstants.m_cMENU_MAIN);
		}
		
		private void cmdOptionsInGame_Click(object sender, EventArgs e)
		{
			m_bStartedOptionsFromInGameResumeMenu = true;
			StartOptions(false);
			SwitchMenus(MenuConstants.m_cMENU_RESUME, MenuConstants.m_cMENU_OPTIONS);
		}

		private void cmdResumeGame_Click(object sender, EventArgs e)
		{
			SwitchMenus(MenuConstants.m_cMENU_RESUME, "");
		}

		private void cmdExitGameFromResumeMenu_Click(object sender, EventArgs e)
		{
			cmdExit_Click(null, null);
		}
		#endregion

		#region Select Profile
		/// <summary>
		/// Refreshing rebuilds the profile list and disables Select until a row is picked.
		/// </summary>
		private void StartSelectProfile(bool bInitEvents)
		{
			DSForm				oForm = null;
			DSButton			oCmd = null;
			DSListBox			oLst = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_SELPROFILE);
			if (bInitEvents)
			{
				oLst = (DSListBox)oForm.GetControl("lstProfiles");
				oLst.Selection += new EventHandler(this.SelProfileLstProfiles_Selection);
				oLst.Selection += new EventHandler(cmdAll_Click);
				oLst.MouseEnter += new EventHandler(cmdAll_MouseEnter);
			
				oCmd = (DSButton)oForm.GetControl("cmdCreateNew");
				oCmd.Click += new EventHandler(CreateNewProfile_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);

				oCmd = (DSButton)oForm.GetControl("cmdSelect");
				oCmd.Click += new EventHandler(cmdSelectProfile_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);
				oCmd.Enabled = false;

				oCmd = (DSButton)oForm.GetControl("cmdCancel");
				oCmd.Click += new EventHandler(cmdCancelProfile_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);
			}
			else
			{
				ListProfiles();

				oCmd = (DSButton)oForm.GetControl("cmdSelect");
				oCmd.Enabled = false;
			}
		}

		/// <summary>
		/// Lists every *.DAT file in the application path that loads as a Profile with a non-empty
		/// name; a file that throws while loading is skipped.
		/// </summary>
		private void ListProfiles()
		{
			string[]			saFiles = null;
			Profile				oProfile = null;
			DSForm				oForm = null;
			DSButton			oCmd = null;
			DSListBox			oLst = null;
			bool				bThereWasAnIOProblem = false;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_SELPROFILE);
			oLst = (DSListBox)oForm.GetControl("lstProfiles");
			oLst.Clear();
			saFiles = Directory.GetFiles(DSMisc.GetDevelopmentAppPath(), "*.DAT");
			foreach (string sFile in saFiles)
			{
				oProfile = new Profile();
				try
				{
					oProfile.LoadFromFile(sFile);
					// Reset for each file, so one bad profile does not hide the ones after it.
					bThereWasAnIOProblem = false;
				}
				catch (Exception)
				{
					bThereWasAnIOProblem = true;
				}
				if (oProfile.Name.Length > 0 && !bThereWasAnIOProblem)
				{
					oLst.AddItem(oProfile.Name, oProfile);
				}
			}
			oCmd = (DSButton)oForm.GetControl("cmdSelect");
			oCmd.Enabled = false;
		}

		private void CreateNewProfile_Click(object sender, EventArgs e)
		{
			// The new-profile form is modal and is shown over the selection list without hiding
			// it.
			StartNewProfile(false);
			SwitchMenus("", MenuConstants.m_cMENU_NEWPROFILE);
		}

		/// <summary>
		/// Select is enabled only while a row is picked, so an item is present here. The profile
		/// stored in m_oProfile supplies our player's name when joining and our ship when the game
		/// starts.
		/// </summary>
		private void cmdSelectProfile_Click(object sender, EventArgs e)
		{
			string			sIP = string.Empty;
			int				nPort = 0;
			DSForm			oForm = null;
			DSListBox		oLst = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_SELPROFILE);
			oLst = (DSListBox)oForm.GetControl("lstProfiles");

			ListBoxItem		oItem = oLst.GetSelectedItem();
			m_oProfile = (Profile)oItem.ItemData;

			if (m_bStartedProfileSelectFromConnectMenu)
			{
				GetServerIP(out sIP, out nPort);
				ConnectToServer(sIP, nPort);
			}
			else
			{
				StartSelectIP(false);
				SwitchMenus(MenuConstants.m_cMENU_SELPROFILE, MenuConstants.m_cMENU_ENTERIP);
			}
		}

		private void cmdCancelProfile_Click(object sender, EventArgs e)
		{
			SwitchMenus(MenuConstants.m_cMENU_SELPROFILE, MenuConstants.m_cMENU_MAIN);
		}

		private void SelProfileLstProfiles_Selection(object sender, EventArgs e)
		{
			DSForm			oForm = null;
			DSButton		oCmd = null;
			DSListBox		oLst = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_SELPROFILE);
			oLst = (DSListBox)oForm.GetControl("lstProfiles");
			oCmd = (DSButton)oForm.GetControl("cmdSelect");
			oCmd.Enabled = (oLst.GetSelectedIndex() != -1);
		}
		#endregion

		#region New Profile
		/// <summary>
		/// Create starts disabled and is enabled only while the name box has text.
		/// </summary>
		private void StartNewProfile(bool bInitEvents)
		{
			DSForm			oForm = null;
			DSButton		oCmd = null;
			DSEditBox		oTxt = null;

			oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_NEWPROFILE);
			oForm.IsModal = true;
			if (bInitEvents)
			{
				oTxt = (DSEditBox)oForm.GetControl("txtProfileName");
				oTxt.Changed += new EventHandler(this.txtProfileName_Changed);
				oTxt.KeyDown += new EventHandler(txtAll_KeyDown);
				oTxt.MouseEnter += new EventHandler(cmdAll_MouseEnter);

				oCmd = (DSButton)oForm.GetControl("cmdCancel");
				oCmd.Click += new EventHandler(cmdCancelNewProfile_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);
			
				oCmd = (DSButton)oForm.GetControl("cmdCreate");
				oCmd.Click += new EventHandler(this.cmdDoneCreatingProfile_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);
				oCmd.Enabled = false;
			}
			else
			{
				oTxt = (DSEditBox)oForm.GetControl("txtProfileName");
				oTxt.Text = "";
				oCmd = (DSButton)oForm.GetControl("cmdCreate");
				oCmd.Enabled = false;
			}
		}

		private void txtProfileName_Changed(object sender, EventArgs e)
		{
			DSForm				oForm = null;
			DSButton			oCmd = null;
			DSEditBox			oTxt = null;

			oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_NEWPROFILE);

			oTxt = (DSEditBox)oForm.GetControl("txtProfileName");
			oCmd = (DSButton)oForm.GetControl("cmdCreate");

			if (oTxt.Text.Length > 0)
			{
				oCmd.Enabled = true;
			}
			else
			{
				oCmd.Enabled = false;
			}
		}
		
		private void cmdCancelNewProfile_Click(object sender, EventArgs e)
		{
			SwitchMenus(MenuConstants.m_cMENU_NEWPROFILE, "");
		}

		/// <summary>
		/// Saves a new profile under the typed name, rebuilds the list so it appears, and closes
		/// the form.
		/// </summary>
		private void cmdDoneCreatingProfile_Click(object sender, EventArgs e)
		{
			DSForm				oForm = null;
			DSEditBox			oTxt = null;
			Profile				oProfile = null;

			oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_NEWPROFILE);
			
			oTxt = (DSEditBox)oForm.GetControl("txtProfileName");

			oProfile = new Profile();
			oProfile.Name = oTxt.Text;
			oProfile.SaveToFile(true);

			this.ListProfiles();
			SwitchMenus(MenuConstants.m_cMENU_NEWPROFILE, "");
		}
		#endregion

		#region Waiting To Connect
		/// <summary>
		/// Shows CONNECTING in a non-modal waiting form; StartWaitingToJoin reuses the same form as
		/// a modal progress display.
		/// </summary>
		private void StartWaitingToConnect(bool bInitEvents)
		{
			DSForm			oForm = null;
			DSLabel			oLbl = null;

			oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_WAITTOCONNECT);
			oForm.IsModal = false;
			if (bInitEvents)
			{
			}
			else
			{
				oLbl = (DSLabel)oForm.GetControl("lblMessage");
				oLbl.Label = "CONNECTING";
			}
		}

		#endregion

		#region Chat Lobby
		/// <summary>
		/// Wiring hides the session list and the file download fields until the patch check allows
		/// full access, and hides the restart controls until a download succeeds. Join starts
		/// disabled until a session is picked.
		/// </summary>
		private void StartChatLobby(bool bInitEvents)
		{
			DSForm				oForm = null;
			DSLabel				oLbl = null;
			DSButton			oCmd = null;
			DSEditBox			oTxt = null;
			DSListBox			oLst = null;

			oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			if (bInitEvents)
			{
				oTxt = (DSEditBox)oForm.GetControl("txtMessage");
				oTxt.Changed += new EventHandler(this.txtChatLobbyMessage_Changed);
				oTxt.Enter += new EventHandler(this.txtMessage_Enter);
				oTxt.KeyDown += new EventHandler(txtAll_KeyDown);
				oTxt.MouseEnter += new EventHandler(cmdAll_MouseEnter);
			
				oLst = (DSListBox)oForm.GetControl("lstSessions");
				oLst.Selection += new EventHandler(this.LobbySessions_Selection);
				oLst.Selection += new EventHandler(cmdAll_Click);
				oLst.MouseEnter += new EventHandler(cmdAll_MouseEnter);
				oLst.Visible = false;

				oLst = (DSListBox)oForm.GetControl("lstLobbyChat");
				oLst.Style = ListBoxStyle.AutoScroll;
				oLst.MouseEnter += new EventHandler(cmdAll_MouseEnter);

				oLst = (DSListBox)oForm.GetControl("lstUsers");
				oLst.MouseEnter += new EventHandler(cmdAll_MouseEnter);

				oCmd = (DSButton)oForm.GetControl("cmdSend");
				oCmd.Click += new EventHandler(cmdSend_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);
			
				oCmd = (DSButton)oForm.GetControl("cmdJoin");
				oCmd.Click += new EventHandler(cmdJoin_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);
				oCmd.Enabled = false;

				oCmd = (DSButton)oForm.GetControl("cmdPostDownloadRestart");
				oCmd.Click += new EventHandler(cmdPostDownloadRestart_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);

				oCmd = (DSButton)oForm.GetControl("cmdQuit");
				oCmd.Click += new EventHandler(cmdQuit_Click);
				oCmd.Click += new EventHandler(cmdAll_Click);
				oCmd.MouseEnter += new EventHandler(cmdAll_MouseEnter);
				oCmd.Enabled = false;

				HideShowChatRoomFileDownloadingFields(false);

				oCmd = (DSButton)oForm.GetControl("cmdPostDownloadRestart");
				oCmd.Visible = false;
				oLbl = (DSLabel)oForm.GetControl("lblPostDownloadMessage");
				oLbl.Visible = false;
			}
			else
			{
				ChatLobbyResize();
				oCmd = (DSButton)oForm.GetControl("cmdSend");
				oCmd.Enabled = false;
				oCmd = (DSButton)oForm.GetControl("cmdJoin");
				oCmd.Enabled = false;
			}
		}

		/// <summary>
		/// Stretches the lobby to the screen size less a 20-pixel margin on each side. It also runs
		/// on every resize, so it checks that the form exists first.
		/// </summary>
		private void ChatLobbyResize()
		{
			DSForm			oForm = null;

			oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			if (oForm != null)
			{
				oForm.Left = 20;
				oForm.Top = 20;
				oForm.Size = new Vector2(m_oGameEngine.ScreenWidth - 40, m_oGameEngine.ScreenHeight - 40);
			}
		}

		/// <summary>
		/// Pressing Enter in the message box sends the message as the Send button would.
		/// </summary>
		private void txtMessage_Enter(object sender, EventArgs e)
		{
			cmdSend_Click(null, null);
		}

		private void txtChatLobbyMessage_Changed(object sender, EventArgs e)
		{
			DSForm				oForm = null;
			DSButton			oCmd = null;
			DSEditBox			oTxt = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oTxt = (DSEditBox)oForm.GetControl("txtMessage");
			oCmd = (DSButton)oForm.GetControl("cmdSend");

			if (oTxt.Text.Length > 0)
			{
				oCmd.Enabled = true;
			}
			else
			{
				oCmd.Enabled = false;
			}
		}

		/// <summary>
		/// Sends the text to the host, adds it to our own chat list under our name, and empties the
		/// box.
		/// </summary>
		private void cmdSend_Click(object sender, EventArgs e)
		{
			DSForm				oForm = null;
			DSButton			oCmd = null;
			DSEditBox			oTxt = null;
			
			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oTxt = (DSEditBox)oForm.GetControl("txtMessage");
			oCmd = (DSButton)oForm.GetControl("cmdSend");
			NetMsg.Send_LobbyChat(this.m_oGameEngine.DirectPlay,
				this.m_oGameEngine.DirectPlay.Me, this.m_oGameEngine.DirectPlay.PlayerWhoIsHost,
				oTxt.Text);
			AddChatLobbyTextMessage(this.m_oGameEngine.DirectPlay.Me.Name, oTxt.Text);
			oCmd.Enabled = false;
			oTxt.Text = "";
		}

		/// <summary>
		/// Asks the host to join the selected session by GUID and shows the modal waiting form;
		/// DataReceived completes the join once the session and all zones have arrived.
		/// </summary>
		private void cmdJoin_Click(object sender, EventArgs e)
		{
			DSForm				oForm = null;
			DSListBox			oLst = null;
			string				sSessionGUID = "";
			
			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oLst = (DSListBox)oForm.GetControl("lstSessions");
			sSessionGUID = (string)oLst.GetSelectedItem().ItemData;

			NetMsg.Send_JoinSession(this.m_oGameEngine.DirectPlay,
				this.m_oGameEngine.DirectPlay.PlayerWhoIsHost, this.m_oGameEngine.DirectPlay.Me, sSessionGUID);
			m_nGameState = enumStates.LobbyWaitingForSessionToStart;
			StartWaitingToJoin(false);
			SwitchMenus("", MenuConstants.m_cMENU_WAITTOCONNECT);
		}
		
		private void cmdQuit_Click(object sender, EventArgs e)
		{
			m_oGameEngine.DirectPlay.CloseNetwork();
			StartMainForm(false);
			SwitchMenus(MenuConstants.m_cMENU_CHATLOBBY, MenuConstants.m_cMENU_MAIN);
		}

		private void LobbySessions_Selection(object sender, EventArgs e)
		{
			DSForm				oForm = null;
			DSButton			oCmd = null;
			DSListBox			oLst = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oLst = (DSListBox)oForm.GetControl("lstSessions");
			oCmd = (DSButton)oForm.GetControl("cmdJoin");
			oCmd.Enabled = (oLst.GetSelectedIndex() != -1);
		}

		/// <summary>
		/// Selecting the new row keeps the latest message in view; every message, our own included,
		/// plays the new-message sound.
		/// </summary>
		private void AddChatLobbyTextMessage(string sPlayerName, string sMessage)
		{
			DSForm				oForm = null;
			DSListBox			oLst = null;
			int					nNewItemIndex = -1;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oLst = (DSListBox)oForm.GetControl("lstLobbyChat");
			nNewItemIndex = oLst.AddItem(sPlayerName + ": " + sMessage, null);
			oLst.SelectItem(nNewItemIndex);

			m_oGameEngine.DirectSound.PlaySound(SoundConstants.m_cNEWMSG);
		}

		/// <summary>
		/// A session is not added again if its GUID is already listed, so repeated session lists
		/// leave no duplicates.
		/// </summary>
		private void AddChatLobbySession(string sSessionName, string sGUID)
		{
			DSForm				oForm = null;
			DSListBox			oLst = null;

			if (!IsSessionInSessionListYet(sGUID))
			{
				oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
				oLst = (DSListBox)oForm.GetControl("lstSessions");
				oLst.AddItem(sSessionName, sGUID);
			}
		}

		private bool IsSessionInSessionListYet(string sSessionGUID)
		{
			DSForm				oForm = null;
			DSListBox			oLst = null;
			ListBoxItem			oItem = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oLst = (DSListBox)oForm.GetControl("lstSessions");

			for (int i = 0; i < oLst.NumberItems; i++)
			{
				oItem = oLst.GetByIndex(i);
				// The type check skips rows whose data is not a string.
				if (oItem.ItemData.GetType() == typeof(string))
				{
					if ((string)oItem.ItemData == sSessionGUID)
					{
						return true;
					}
				}
			}
			return false;
		}

		private void DelChatLobbySession(string sGUID)
		{
			DSForm				oForm = null;
			DSListBox			oLst = null;
			ListBoxItem			oItem = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oLst = (DSListBox)oForm.GetControl("lstSessions");

			// Removes only the first matching row.
			for (int i = 0; i < oLst.GetItemCount(); i++)
			{
				oItem = oLst.GetByIndex(i);
				if ((string)oItem.ItemData == sGUID)
				{
					oLst.RemoveAt(i);
					return;
				}
			}
		}
		
		private void AddChatLobbyUser(DSNetworkPlayer oNewPlayer)
		{
			DSForm				oForm = null;
			DSListBox			oLst = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oLst = (DSListBox)oForm.GetControl("lstUsers");
			oLst.AddItem(oNewPlayer.Name, oNewPlayer);
		}

		/// <summary>
		/// Rewrites a user's row from their name: a non-empty session GUID adds " (In Game)", and
		/// an empty one restores the plain name.
		/// </summary>
		private void UpdateChatLobbyUser(int nSocketID, string sSessionGUID)
		{
			DSForm					oForm = null;
			DSListBox				oLst = null;
			ListBoxItem				oItem = null;
			DSNetworkPlayer			oPlayer = null;
			string					sInGameNote = "";

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			if (sSessionGUID.Length > 0)
			{
				sInGameNote = " (In Game)";
			}

			oLst = (DSListBox)oForm.GetControl("lstUsers");
			oLst = (DSListBox)oForm.GetControl("lstUsers");
			for (int i = 0; i < oLst.GetItemCount(); i++)
			{
				oItem = oLst.GetByIndex(i);
				oPlayer = (DSNetworkPlayer)oItem.ItemData;
				if (oPlayer.SocketID == nSocketID)
				{
					oItem.ItemText = oPlayer.Name + sInGameNote;
					return;
				}
			}
		}

		private void DelChatLobbyUser(DSNetworkPlayer oPlayer)
		{
			DSForm				oForm = null;
			DSListBox			oLst = null;
			ListBoxItem			oItem = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oLst = (DSListBox)oForm.GetControl("lstUsers");

			for (int i = 0; i < oLst.GetItemCount(); i++)
			{
				oItem = oLst.GetByIndex(i);
				if (((DSNetworkPlayer)oItem.ItemData).SocketID == oPlayer.SocketID)
				{
					oLst.RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// Hides the session message, clears the progress labels, shows the download fields with a
		/// contacting message, and starts the download. Progress and completion come back through
		/// the downloader's two events.
		/// </summary>
		private void StartFileDownloading(string[] saFilesNeedingUpdates)
		{
			DSForm				oForm = null;
			DSLabel				oLbl = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oLbl = (DSLabel)oForm.GetControl("lblSessionMessage");
			oLbl.Visible = false;

			// Null arguments take the empty-label branch for each label.
			FileDownloader_ProgressUpdate(null, null);
			HideShowChatRoomFileDownloadingFields(true);
			ShowContactingFileServerMessage();

			m_oFileDownloader = new FileDownloader();
			m_oFileDownloader.FileTransferProgress += new EventHandler(FileDownloader_ProgressUpdate);
			m_oFileDownloader.FileTransferComplete += new EventHandler(FileDownloader_Complete);
			m_oFileDownloader.DownloadFiles(saFilesNeedingUpdates);
		}

		private void StartFullChatRoomAccess()
		{
			DSForm				oForm = null;
			DSListBox			oLst = null;
			DSLabel				oLbl = null;

			HideShowChatRoomFileDownloadingFields(false);
			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oLbl = (DSLabel)oForm.GetControl("lblSessionMessage");
			oLbl.Visible = true;
			oLst = (DSListBox)oForm.GetControl("lstSessions");
			oLst.Visible = true;
		}

		private void HideShowChatRoomFileDownloadingFields(bool bVisible)
		{
			DSForm				oForm = null;
			DSLabel				oLbl = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oLbl = (DSLabel)oForm.GetControl("lblFileDownloading_CurFileNumber");
			oLbl.Visible = bVisible;
			oLbl = (DSLabel)oForm.GetControl("lblFileDownloading_Name");
			oLbl.Visible = bVisible;
			oLbl = (DSLabel)oForm.GetControl("lblFileDownloading_FileProgress");
			oLbl.Visible = bVisible;
			oLbl = (DSLabel)oForm.GetControl("lblFileDownloading_TotalProgress");
			oLbl.Visible = bVisible;
			oLbl = (DSLabel)oForm.GetControl("lblFileDownloadingMessage");
			oLbl.Visible = bVisible;
		}

		private void ShowContactingFileServerMessage()
		{
			DSForm				oForm = null;
			DSLabel				oLbl = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oLbl = (DSLabel)oForm.GetControl("lblFileDownloading_CurFileNumber");
			oLbl.Label = "Contacting      ";
			oLbl.Visible = true;
			oLbl = (DSLabel)oForm.GetControl("lblFileDownloading_Name");
			oLbl.Label = "Patch Server...";
			oLbl.Visible = true;
		}

		/// <summary>
		/// Reports the failure in the lobby labels and in a message box, and writes it to the debug
		/// file.
		/// </summary>
		private void ShowFileServerUnavailableMessage(Exception oError)
		{
			DSForm				oForm = null;
			DSLabel				oLbl = null;

			oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oLbl = (DSLabel)oForm.GetControl("lblFileDownloading_CurFileNumber");
			oLbl.Label = "Patch Server";
			oLbl.Visible = true;
			oLbl = (DSLabel)oForm.GetControl("lblFileDownloading_Name");
			oLbl.Label = "Unavilable";
			oLbl.Visible = true;

			MessageBox.Show("Error Patching: " + oError.Message + "\n" + oError.StackTrace);
			m_oGameEngine.WriteToDebug(0, "Failed to download patch: " + oError.Message + "\n" + oError.StackTrace);
		}

		/// <summary>
		/// Progress fractions are shown as three-digit percentages: 0.457 becomes 45.7, which
		/// formats as 046.
		/// </summary>
		private void FileDownloader_ProgressUpdate(object sender, EventArgs e)
		{
			DSFileDownloadProgresEventArgs	    oArgs = (DSFileDownloadProgresEventArgs)e;
			DSForm				                oForm = null;
            DSLabel                             oLbl = null;


            oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
			oLbl = (DSLabel)oForm.GetControl("lblFileDownloading_Name");
			if (oArgs != null)
			{
				oLbl.Label = System.IO.Path.GetFileName(oArgs.CurFile);
			}
			else
			{
				oLbl.Label = "";
			}
			oLbl = (DSLabel)oForm.GetControl("lblFileDownloading_FileProgress");
			if (oArgs != null)
			{
				oLbl.Label = "File: " + (oArgs.FileProgress * 100d).ToString("000") + "%";
			}
			else
			{
				oLbl.Label = "";
			}
			oLbl = (DSLabel)oForm.GetControl("lblFileDownloading_TotalProgress");
			if (oArgs != null)
			{
				oLbl.Label = "Total: " + (oArgs.TotalProgress * 100d).ToString("000") + "%";
			}
			else
			{
				oLbl.Label = "";
			}
			oLbl = (DSLabel)oForm.GetControl("lblFileDownloading_CurFileNumber");
			if (oArgs != null)
			{
				oLbl.Label = "File " + oArgs.FileIndex.ToString() + " of " + oArgs.NumberOfFiles.ToString();
			}
			else
			{
				oLbl.Label = "";
			}
		}

		/// <summary>
		/// On success the restart button and message appear, and the downloader stays set so
		/// frmMain_Closing can still install the files.
		/// </summary>
		private void FileDownloader_Complete(object sender, EventArgs e)
		{
			DSFileDownloadCompletedEventArgs	oArgs = (DSFileDownloadCompletedEventArgs)e;
			DSForm								oForm = null;
			DSLabel								oLbl = null;
			DSButton							oCmd = null;

			HideShowChatRoomFileDownloadingFields(false);
			if (oArgs.Successful == true)
			{
				oForm = m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_CHATLOBBY);
				oCmd = (DSButton)oForm.GetControl("cmdPostDownloadRestart");
				oCmd.Visible = true;
				oLbl = (DSLabel)oForm.GetControl("lblPostDownloadMessage");
				oLbl.Visible = true;
			}
			else
			{
				ShowFileServerUnavailableMessage(oArgs.Error);
			}
		}

		/// <summary>
		/// Installs the downloaded files with ReplaceExecutables(true) and clears the downloader so
		/// frmMain_Closing does not install them again, then closes the program.
		/// </summary>
		private void cmdPostDownloadRestart_Click(object sender, EventArgs e)
		{
			m_oFileDownloader.ReplaceExecutables(true);
			m_oFileDownloader = null;
			cmdExit_Click(null, null);
		}

		/// <summary>
		/// With false, relabels the waiting form to DOWNLOADING... at 0%; UpdateWaitingToJoinPerc
		/// updates the figure as zones arrive.
		/// </summary>
		private void StartWaitingToJoin(bool bInitEvents)
		{
			DSForm				oForm = null;
			DSLabel				oLbl = null;

			oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_WAITTOCONNECT);
			oForm.IsModal = true;
			if (bInitEvents)
			{
				return;
			}
			else
			{
				oLbl = (DSLabel)oForm.GetControl("lblMessage");
				oLbl.Label = "DOWNLOADING...";
				oLbl = (DSLabel)oForm.GetControl("lblPercent");
				oLbl.Label = "0%";
			}
		}

		/// <summary>
		/// Shows a fraction from 0 to 1 as a whole percentage: 0.75 gives 75%.
		/// </summary>
		private void UpdateWaitingToJoinPerc(double nPerc)
		{
			double			nPercInt = 0d;
			DSForm			oForm = null;
			DSLabel			oLbl = null;

			nPercInt = nPerc * 100d;
			
			oForm = this.m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_WAITTOCONNECT);
			oForm.IsModal = true;
			oLbl = (DSLabel)oForm.GetControl("lblPercent");
			oLbl.Label = nPercInt.ToString("0") + "%";
		}
		#endregion
		/// <summary>
		/// Every wired button plays this click sound along with the MouseEnter sound.
		/// </summary>
		private void cmdAll_Click(object sender, EventArgs e)
		{
			m_oGameEngine.DirectSound.PlaySound(SoundConstants.m_cMENUCLICK);
		}

		private void cmdAll_MouseEnter(object sender, EventArgs e)
		{
			m_oGameEngine.DirectSound.PlaySound(SoundConstants.m_cMENUENTER);
		}

		/// <summary>
		/// The typing sound plays only for keys that DSMisc.IsAlphaKey accepts.
		/// </summary>
		private void txtAll_KeyDown(object sender, EventArgs e)
		{
			DSKeyEventArgs		oArgs = (DSKeyEventArgs)e;
			if (DSMisc.IsAlphaKey(oArgs.Key))
			{
				m_oGameEngine.DirectSound.PlaySound(SoundConstants.m_cTYPING);
			}
		}

		#endregion

		#region In Game
		/// <summary>
		/// Input reaches the session only while in game; in every other state the event is reported
		/// as unused.
		/// </summary>
		private bool DIMouseMoved(Vector2 vCurPos, MouseState oMouseStateData, bool[] baButtons)
		{
			if (m_nGameState == enumStates.InGame)
			{
				return m_oSession.DIMouseMoved(vCurPos, oMouseStateData, baButtons);
			}
			return false;
		}

		private bool DIMouseDown(Vector2 vCurPos, long nButton)
		{
			if (m_nGameState == enumStates.InGame)
			{
				return m_oSession.DIMouseDown(vCurPos, nButton);
			}
			return false;
		}

		private bool DIMouseUp(Vector2 vCurPos, long nButton)
		{
			if (m_nGameState == enumStates.InGame)
			{
				return m_oSession.DIMouseUp(vCurPos, nButton);
			}
			return false;
		}

		private bool DIKeyboardKeyDown(Microsoft.DirectX.DirectInput.Key oKey, bool[] oState)
		{
			bool			bProcessed = false;

			if (m_nGameState == enumStates.InGame)
			{
				// Escape opens the resume menu over the game and is not passed on to the session.
				if (oKey == Key.Escape)
				{
					StartResumeGame(false);
					SwitchMenus("", MenuConstants.m_cMENU_RESUME);
					bProcessed = true;
				}
				else
				{
					bProcessed = m_oSession.DIKeyboardKeyDown(oKey, oState);
				}
			}
			else
			{
				bProcessed = false;
			}
			return bProcessed;
		}

		private bool DIKeyboardKeyUp(Microsoft.DirectX.DirectInput.Key oKey, bool[] oState)
		{
			if (m_nGameState == enumStates.InGame)
			{
				return m_oSession.DIKeyboardKeyUp(oKey, oState);
			}
			return false;
		}

		/// <summary>
		/// Attached to the session's LaunchResumeMenu event when the session is created.
		/// </summary>
		public void LaunchResumeMenu(object sender, EventArgs e)
		{
			StartResumeGame(false);
			SwitchMenus("", MenuConstants.m_cMENU_RESUME);
		}
		#endregion

		#region Connection Handling
		/// <summary>
		/// Dispatches each server packet by its message type. Lobby messages update the patch
		/// state, session list, user list and chat, while session and zone messages build
		/// m_oSession. Entity messages are applied only while SessionIsActive, and any exception is
		/// logged and shown before the method returns.
		/// </summary>
		private void DataReceived(DSNetworkPlayer oSendingPlayer, DSNetworkPacket oPacket)
		{
			int					nCount = 0;
			
			try
			{
				this.m_oGameEngine.WriteToDebug(1, "Network Message DataReceived: " + oPacket.MsgType.ToString()
					+ ", LEN: " + oPacket.m_nPacketLength);
				// Reply to the patch check: an empty list opens full lobby access; otherwise a
				// download starts unless a downloader already exists.
				if (oPacket.MsgType == 3)
				{
					string[]			saFilesNeedingUpdates = null;

					NetMsg.Rcv_PatchAvailabilityResponse(oPacket, out saFilesNeedingUpdates);
					if (saFilesNeedingUpdates.Length == 0)
					{
						StartFullChatRoomAccess();
					}
					else if (m_oFileDownloader == null)
					{
						StartFileDownloading(saFilesNeedingUpdates);
					}
				}
				else if (oPacket.MsgType == 4)
				{
					string				sSessionName = "";
					string				sSessionGUID = "";

					NetMsg.Rcv_AddSession(oPacket, out sSessionName, out sSessionGUID);
					AddChatLobbySession(sSessionName, sSessionGUID);
				}
				else if (oPacket.MsgType == 5)
				{
					string				sSessionGUID = "";
					
					NetMsg.Rcv_DelSession(oPacket, out sSessionGUID);
					DelChatLobbySession(sSessionGUID);
				}
				else if (oPacket.MsgType == 6)
				{
					long				nSocketID = 0L;
					string				sMessage = "";
					DSNetworkPlayer		oPlayer = null;

					NetMsg.Rcv_LobbyChat(oPacket, out nSocketID, out sMessage);
					oPlayer = this.m_oGameEngine.DirectPlay.GetPlayer(nSocketID);
					if (oPlayer != null)
					{
						AddChatLobbyTextMessage(oPlayer.Name, sMessage);
					}
					else
					{
						AddChatLobbyTextMessage("Unknown", sMessage);
					}
				}
				else if (oPacket.MsgType == 7)
				{
					int				    nSocketID = 0;
					string				sSessionGUID = "";
	
					NetMsg.Rcv_JoinSession(oPacket, out sSessionGUID, out nSocketID);
					// Records which session each player is in so PlayerQuit can check it later;
					// the player's row gets the in-game note.
					m_oPlayerSocketIDToSessionGUIDLookup[(long)nSocketID] = sSessionGUID;
					UpdateChatLobbyUser(nSocketID, sSessionGUID);
				}
				else if (oPacket.MsgType == 8)
				{
					int					nSocketID = 0;
					string				sSessionGUID = "";
	
					NetMsg.Rcv_QuitSession(oPacket, out sSessionGUID, out nSocketID);
					m_oPlayerSocketIDToSessionGUIDLookup.Remove((long)nSocketID);
					UpdateChatLobbyUser(nSocketID, "");
				}
				else if (oPacket.MsgType == 24)
				{
					Zone				oZone = null;
					int					nZoneCount = 0;
					int					nZoneIndex = 0;
					string				sSerializedZone = string.Empty;

					// Zones arrive one per packet, each carrying its index and the total zone
					// count.
					NetMsg.Rcv_ZonesUpdate(oPacket, out nZoneIndex, out nZoneCount, out sSerializedZone);
					Globals.Inst().GameEngine = this.m_oGameEngine;
					Globals.Inst().Profile = this.m_oProfile;

					// Whichever arrives first, a zone or the session packet, creates the session
					// and publishes it through Globals.
					if (this.m_oSession == null)
					{
						this.m_oGameEngine.WriteToDebug(1, "Receiving Zone - Making a new session");
						m_oSession = new Session();
						Globals.Inst().Session = m_oSession;
						Globals.Inst().Session.LaunchResumeMenu += new EventHandler(LaunchResumeMenu);
					}

					// The first zone sizes ReceivingZones to the count with null slots; a null
					// slot means that zone has not arrived yet.
					if (m_oSession.ReceivingZones.Count == 0)
					{
						for (int i = 0; i < nZoneCount; i++)
						{
							m_oSession.ReceivingZones.Add(null);
						}
					}
					
					// An index outside the count or outside the slots is logged and the packet is
					// dropped.
					if (nZoneIndex < 0 || nZoneIndex >= nZoneCount
						|| nZoneIndex >= m_oSession.ReceivingZones.Count)
					{
						this.m_oGameEngine.WriteToDebug(1, "Receiving Zone - Index " + nZoneIndex.ToString()
							+ " outside of zone count " + m_oSession.ReceivingZones.Count.ToString());
						return;
					}

					oZone = new Zone();
					oZone.DeSerialize(m_oSession, sSerializedZone);
					// A repeat of an index already received is ignored, so Zones never gets the
					// same slot twice.
					if (m_oSession.ReceivingZones[nZoneIndex] == null)
					{
						m_oSession.ReceivingZones[nZoneIndex] = oZone;
						m_oSession.Zones.Add(oZone);
						if (m_nGameState == enumStates.LobbyWaitingForSessionToStart)
						{
							// While waiting to join, each new zone reruns the readiness check,
							// which also updates the progress figure.
							CheckIfCanJoinSessionNow();
						}
					}
				}
				else if (oPacket.MsgType == 15)
				{
					string					sSessionGUID = "";
					string					sSerializedSession = "";

					this.m_oGameEngine.WriteToDebug(1, "Receiving Session Update Packet: Param0("
						+ oPacket.GetParamater(0) + ") Param1(" + oPacket.GetParamater(1) + ")");
					m_dtTimeSinceLastSessionUpdate = DateTime.Now;
					this.m_oGameEngine.WriteToDebug(1, "Receiving Session - NetMsg.Rcv_SessionUpdate");
					NetMsg.Rcv_SessionUpdate(oPacket, out sSessionGUID, out sSerializedSession);
					this.m_oGameEngine.WriteToDebug(1, "Receiving Session - NetMsg.Rcv_SessionUpdate Done");
					this.m_oGameEngine.WriteToDebug(1, "Receiving Session - Searching for session");
					Globals.Inst().GameEngine = this.m_oGameEngine;
					Globals.Inst().Profile = this.m_oProfile;
					
					if (this.m_oSession == null)
					{
						this.m_oGameEngine.WriteToDebug(1, "Receiving Session - Making a new session");
						m_oSession = new Session();
						Globals.Inst().Session = m_oSession;
						Globals.Inst().Session.LaunchResumeMenu += new EventHandler(LaunchResumeMenu);
					}
					// Marks the session as received; SessionIsActive needs this flag as well as
					// every zone.
					m_oSession.HaveReceivedSession = true;
					this.m_oGameEngine.WriteToDebug(1, "Receiving Session - Deserializing the session");
					m_oSession.DeSerialize(sSerializedSession);
					this.m_oGameEngine.WriteToDebug(1, "Receiving Session - Done Deserializing the session");

					if (m_nGameState == enumStates.LobbyWaitingForSessionToStart)
					{
						CheckIfCanJoinSessionNow();
					}
					this.m_oGameEngine.WriteToDebug(1, "Receiving Session - Done.");
				}
				else if (oPacket.MsgType == 11)
				{
					string					sSerializedEntity = string.Empty;
					DSSerialize				oSerialize = null;
					Entity					oReceivedEntity = null;
					Entity					oLocalEntity = null;
					Location				oCurLocation = null;
					string					sEntityGUID = "";

					if (SessionIsActive())
					{
						NetMsg.Rcv_EntityUpdate(oPacket, out sEntityGUID, out oReceivedEntity,
							out sSerializedEntity);
						oLocalEntity = this.m_oSession.GetEntity(sEntityGUID);
						if (oLocalEntity == null)
						{
							// An unknown entity is built from the packet unless the server has
							// already removed it.
							if (!m_oEntitysRemoved.ContainsKey(sEntityGUID))
							{
								oSerialize = new DSSerialize(sSerializedEntity);
								oReceivedEntity.DeSerialize(m_oSession, oSerialize);
								this.m_oSession.AddEntity(oReceivedEntity, false);
							}
						}
						else
						{
							// Full updates for entities owned by our ship's socket are ignored;
							// this client moves those itself.
							if (oLocalEntity.OwnerSocketID != Globals.Inst().OurShip.OwnerSocketID)
							{
								// The server state is applied and its position saved in
								// LastServerLocation. The local position is then restored, so the
								// entity keeps drawing where it was instead of jumping.
								oCurLocation = new Location(oLocalEntity.Location);
								oSerialize = new DSSerialize(sSerializedEntity);
								oLocalEntity.DeSerialize(m_oSession, oSerialize);
								oLocalEntity.LastServerLocation = new Location(oLocalEntity.Location);
								oLocalEntity.Location = new Location(oCurLocation);
								this.m_oSession.ChangeZone(oLocalEntity);
							}
						}
					}
				}
				else if (oPacket.MsgType == 13)
				{
					Entity					oEntity = null;
					Location				oLocation = null;
					string					sEntityPKey = "";

					if (SessionIsActive())
					{
						NetMsg.Rcv_EntityLiteUpdate(oPacket, out sEntityPKey, out oLocation);
						oEntity = this.m_oSession.GetEntity(sEntityPKey);
						if (oEntity != null && oEntity.OwnerSocketID != Globals.Inst().OurShip.OwnerSocketID)
						{
							// Lite updates carry only a location, and the entity is snapped to it,
							// with all three locations set to the same value.
							oEntity.ServerLocation = new Location(oLocation);
							oEntity.LastServerLocation = new Location(oLocation);
							oEntity.Location = new Location(oLocation);
							this.m_oSession.ChangeZone(oEntity);
						}
					}
				}
				else if (oPacket.MsgType == 14)
				{
					Entity				oEntity = null;
					Key					oKey = Key.Escape;
					string				sEntityGUID = "";
					bool				bDown = false;

					if (SessionIsActive())
					{
						NetMsg.Rcv_EntityKeyPress(oPacket, out sEntityGUID, out oKey, out bDown);
						oEntity = this.m_oSession.GetEntity(sEntityGUID);
						if (oEntity != null)
						{
							oEntity.KeyProcess(m_oSession, oKey, bDown);
							// After the key is applied, the entity is advanced by half the
							// sender's ping, as an estimate of one-way delay; a 0.2-second ping
							// advances it 0.1 seconds.
							oEntity.Advance(m_oSession, oSendingPlayer.LastPingInSeconds / 2d);
						}
					}
				}
				else if (oPacket.MsgType == 9)
				{
					// A session's first wave starts as its first player joins, before the zones are in
					if (m_oSession != null)
					{
						m_oSession.WaveManager.DataReceived(oSendingPlayer, oPacket);
					}
				}
				else if (oPacket.MsgType == 16)
				{
					long				nSocketID = 0L;
					ComplexEntity		oNewShip = null;

					if (SessionIsActive())
					{
						NetMsg.Rcv_Respawn(oPacket, out nSocketID);
						if (nSocketID == this.m_oGameEngine.DirectPlay.Me.SocketID)
						{
							// Clears our socket from the dead ship, adds a starter ship, makes it
							// ours in Globals and in the profile, and sends it to the host.
							Globals.Inst().OurShip.OwnerSocketID = MiscConstants.m_cNOSOCKETIDASSIGNED;
							oNewShip = m_oSession.GetStarterShip();
							m_oSession.AddEntity(oNewShip, true);
							Globals.Inst().OurShip = oNewShip;
							Globals.Inst().Profile.OurShip = oNewShip;
							NetMsg.Send_EntityUpdate(this.m_oGameEngine.DirectPlay,
								this.m_oGameEngine.DirectPlay.PlayerWhoIsHost, m_oSession, oNewShip);
							m_oSession.AddChatMsg(null, "You have died!  Respawning.");
						}
					}
				}
				else if (oPacket.MsgType == 17)
				{
					long				nSocketID = 0L;
					string				sMessage = "";
					DSNetworkPlayer		oSender = null;

					if (SessionIsActive())
					{
						NetMsg.Rcv_GameChat(oPacket, out nSocketID, out sMessage);
						oSender = this.m_oGameEngine.DirectPlay.GetPlayer(nSocketID);
						m_oSession.AddChatMsg(oSender, sMessage);
					}
				}
				else if (oPacket.MsgType == 22)
				{
					Entity				oReceiver = null;
					string				sReceiverGUID = "";
					long				nAmount = 0L;

					if (SessionIsActive())
					{
						NetMsg.Rcv_EntityReceivesEXP(oPacket, out sReceiverGUID, out nAmount);
						oReceiver = m_oSession.GetEntity(sReceiverGUID);
						if (oReceiver != null)
						{
							m_oSession.GiveExpToEntity(oReceiver, nAmount);
						}
					}
				}
				else if (oPacket.MsgType == 18)
				{
					Skin				oSkin = null;
					Item				oItem = null;
					Chassis				oChassis = null;
					Module				oModule = null;
					int					nInvPage = 0;
					long				nReceiver = 0L;

					if (SessionIsActive())
					{
						NetMsg.Rcv_EntityReceivesLoot(oPacket, m_oSession, out nReceiver, out oItem);
						// Loot is kept only by the named receiver, and not while our ship is dead.
						if ((nReceiver == this.m_oGameEngine.DirectPlay.Me.SocketID)
							&& (Globals.Inst().OurShip == null || !Globals.Inst().OurShip.IsDead))
						{
							if (Globals.ObjectIsModule(oItem))
							{
								oModule = (Module)oItem;
								if (!Globals.Inst().Profile.UnassignedModules.ContainsKey(oModule.PKey))
								{
									// A new module goes on the first open module inventory page,
									// offset 6 per page, while chassis below use 12 per page; keys
									// already held are not added twice.
									nInvPage = Globals.Inst().Profile.FindOpenModuleInventoryPage();
									oModule.XOffset = nInvPage * 6;
									Globals.Inst().Profile.UnassignedModules.Add(oModule.PKey, oModule);
								}
							}
							else if (Globals.ObjectIsChassis(oItem))
							{
								oChassis = (Chassis)oItem;
								if (!Globals.Inst().Profile.UnassignedChassis.ContainsKey(oChassis.PKey))
								{
									nInvPage = Globals.Inst().Profile.FindOpenChassisInventoryPage();
									oChassis.XOffset = nInvPage * 12;
									Globals.Inst().Profile.UnassignedChassis.Add(oChassis.PKey, oChassis);
								}
							}
							else if (oItem.GetType() == typeof(Skin))
							{
								oSkin = (Skin)oItem;
								if (!Globals.Inst().Profile.UnassignedSkins.ContainsKey(oSkin.PKey))
								{
									Globals.Inst().Profile.UnassignedSkins.Add(oSkin.PKey, oSkin);
								}
							}
							else
							{
								// An unknown loot type ends the packet through the catch below,
								// before any loot text or sound.
								throw new Exception("Unknown loot type received.");
							}
							Globals.Inst().Session.AddRollingText(Globals.Inst().OurShip.Pos,
								Globals.Inst().OurShip.Vel,
								"+1 Loot (" + oItem.Name + ")", Color.Green);
							Globals.PlaySound(SoundConstants.m_cPICKEDUPLOOT, Globals.Inst().OurShip.Location);
						}
					}
				}
				else if (oPacket.MsgType == 19)
				{
					ComplexEntity		oEntity = null;
					Chassis				oChassis = null;
					string				sEntityPKey = "";
					string				sChassisPKey = "";

					if (SessionIsActive())
					{
						NetMsg.Rcv_EntityRemoveChassis(oPacket, out sEntityPKey, out sChassisPKey);
						oEntity = (ComplexEntity)m_oSession.GetEntity(sEntityPKey);
						if (oEntity != null)
						{
							oChassis = (Chassis)oEntity.Chasses.GetByKey(sChassisPKey);
							if (oChassis != null)
							{
								// The removed chassis goes into the session's unassigned chassis
								// unless its key is already there.
								oEntity.RemoveChassis(oChassis);
								if (!m_oSession.UnassignedChassis.ContainsKey(oChassis.PKey))
								{
									m_oSession.UnassignedChassis.Add(oChassis.PKey, oChassis);
								}
							}
						}
					}
				}
				else if (oPacket.MsgType == 20)
				{
					bool				bNewInPlayStatus = false;
					string				sEntityPKey = "";
					Entity				oEntity = null;

					if (SessionIsActive())
					{
						NetMsg.Rcv_SetEntityInPlayStatus(oPacket, out sEntityPKey, out bNewInPlayStatus);
						oEntity = this.m_oSession.GetEntity(sEntityPKey);
						if (oEntity != null)
						{
							oEntity.IsInPlay = bNewInPlayStatus;
						}
					}
				}
				else if (oPacket.MsgType == 21)
				{
					string				sSenderEntityPKey = "";
					string				sMessage = "";
					long				nMessageID = 0L;
					Entity				oEntity = null;

					if (SessionIsActive())
					{
						NetMsg.Rcv_EntityMessage(oPacket, out sSenderEntityPKey, out nMessageID, out sMessage);
						oEntity = this.m_oSession.GetEntity(sSenderEntityPKey);
						if (oEntity != null)
						{
							oEntity.NetworkMessageReceived(m_oSession, nMessageID, sMessage);
						}
					}
				}
				else if (oPacket.MsgType == 12)
				{
					string				sEntityGUID = "";
					Entity				oEntity = null;

					if (SessionIsActive())
					{
						NetMsg.Rcv_RemoveEntity(oPacket, out sEntityGUID);
						// The GUID is recorded before removal, so later full updates for it are
						// not turned into new entities.
						if (!m_oEntitysRemoved.ContainsKey(sEntityGUID))
						{
							m_oEntitysRemoved.Add(sEntityGUID, null);
						}
						oEntity = this.m_oSession.GetEntity(sEntityGUID);
						if (oEntity != null)
						{
							Globals.Inst().Session.RemoveEntity(oEntity);
						}
					}
				}
			}
			catch (Exception eErr)
			{
				// The error is logged with its message and stack trace, then shown.
				this.m_oGameEngine.WriteToDebug(1, "Error On DataReceive(" + nCount.ToString() + "): " + eErr.Message +
					"\n[" + eErr.StackTrace + "]");
				DSMisc.ShowErrors(eErr);
			}
		}

		/// <summary>
		/// Waits until both the host and our own player have joined, in either order, then asks the
		/// host for a patch check, the session list and the player list. The host is not added to
		/// the lobby user list.
		/// </summary>
		private void PlayerJoined(DSNetworkPlayer oNewPlayer, bool bUs)
		{
			this.m_oGameEngine.WriteToDebug(1, "Player " + oNewPlayer.Name + " joined.");
			if (oNewPlayer.IAmHost)
			{
				//Host joined.
				this.m_bHostHasJoined = true;
			}
			else
			{
				//Regular player joined.
				AddChatLobbyUser(oNewPlayer);
				if (bUs)
				{
					// Our socket ID now seeds new primary keys, and the profile's keys are updated
					// with it.
					Globals.Inst().PrimaryKey = new DSNetPrimaryKeyGenerator(oNewPlayer.SocketID);
					m_oProfile.UpdateProfilePKeyWithSocketID(oNewPlayer.SocketID);
					this.m_bIHaveJoined = true;
				}
			}
			if (this.m_bHostHasJoined && this.m_bIHaveJoined)
			{
				m_oGameEngine.WriteToDebug(2, "Sytem - Both I and host have joined");
				// We have both joined. Continue onwards.
				NetMsg.Send_IsPatchAvailable(this.m_oGameEngine.DirectPlay,
					Application.ProductVersion);
				NetMsg.Send_RequestingSessionList(this.m_oGameEngine.DirectPlay,
					this.m_oGameEngine.DirectPlay.PlayerWhoIsHost);
				NetMsg.Send_RequestingPlayerList(this.m_oGameEngine.DirectPlay,
					this.m_oGameEngine.DirectPlay.PlayerWhoIsHost);
			}
			else
			{
				if (!m_bHostHasJoined)
				{
					m_oGameEngine.WriteToDebug(2, "System - Still waiting for host to join");
				}
				if (!m_bIHaveJoined)
				{
					m_oGameEngine.WriteToDebug(2, "System - Still waiting for me to join");
				}
			}
		}
		private void PlayerQuit(DSNetworkPlayer oLeavingPlayer)
		{
			this.m_oGameEngine.WriteToDebug(1, "Player " + oLeavingPlayer.Name + " quit.");

			// Only a player in our own session has anything in it to remove
			if (m_oSession != null && (string)m_oPlayerSocketIDToSessionGUIDLookup.GetByKey(oLeavingPlayer.SocketID) == m_oSession.GUID)
			{
				m_oSession.RemovePlayer(oLeavingPlayer);
			}
			// Every leaving player is removed from the lobby user list, whatever session they were
			// in.
			DelChatLobbyUser(oLeavingPlayer);
		}
		/// <summary>
		/// On success, moves from the waiting form to the lobby. A failure while in game drops the
		/// session and returns to the main menu; any other failure reports the failed connect.
		/// </summary>
		private void Connection(ResultCode oCode, string sDescription, bool bConnectionSuccessful)
		{
			if (bConnectionSuccessful)
			{
				StartChatLobby(false);
				SwitchMenus(MenuConstants.m_cMENU_WAITTOCONNECT, MenuConstants.m_cMENU_CHATLOBBY);
			}
			else
			{
				if (m_nGameState == enumStates.InGame)
				{
					MessageBox.Show("Connection to server lost: " + sDescription);
					m_oSession = null;
					m_nGameState = enumStates.MainMenu;
					StartMainForm(false);
					SwitchMenus("", MenuConstants.m_cMENU_MAIN);
				}
				else
				{
					MessageBox.Show("Connect failed: " + sDescription);
					StartMainForm(false);
					SwitchMenus(MenuConstants.m_cMENU_WAITTOCONNECT, MenuConstants.m_cMENU_MAIN);
				}
			}
		}

		/// <summary>
		/// Joins the first host reported, under the profile's name, and stops the search.
		/// </summary>
		private void GameListUpdate(FindHostsResponseInformation dpGameInfo)
		{
			this.m_oGameEngine.DirectPlay.CancelGameSearch();
			this.m_oGameEngine.DirectPlay.JoinGame(dpGameInfo, m_oProfile.Name);
		}

		/// <summary>
		/// Active means the session packet has arrived and ReceivingZones has at least one slot,
		/// with none of them still null.
		/// </summary>
		private bool SessionIsActive()
		{
			int				nMissing = 0;

			// The server's broadcasts (loot, experience, respawns) reach players in the lobby too
			if (m_oSession == null)
			{
				return false;
			}
			foreach (Zone oZone in m_oSession.ReceivingZones)
			{
				if (oZone == null)
				{
					nMissing++;
				}
			}
			
			if (m_oSession.HaveReceivedSession
				&& m_oSession.ReceivingZones.Count > 0 && nMissing == 0)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Enters the game once SessionIsActive is true; until then it shows how many zones have
		/// arrived. With 4 slots and 1 still null, the figure is 1 - 1/4 = 75%.
		/// </summary>
		private void CheckIfCanJoinSessionNow()
		{
			int					nMissing = 0;
			double				nPerc = 0d;
			ComplexEntity		oShip = null;

			// Do a final check to make sure EVERYTHING is ready to go!
			if (SessionIsActive())
			{
				// Make a new game object for us.
				if (m_oProfile.OurShip == null)
				{
					// The profile's ship is reused when it has one; otherwise a starter ship is
					// made and stored in the profile.
					oShip = m_oSession.GetStarterShip();
				}
				else
				{
					oShip = m_oProfile.OurShip;
				}
				m_oProfile.OurShip = oShip;
				// Motion is reset and the ship is placed at a random point within half the
				// session's width and height of the centre, then added to the first zone.
				oShip.AngularMomentum = 0;
				oShip.Angle = 0;
				oShip.OwnerSocketID = this.m_oGameEngine.DirectPlay.Me.SocketID;
				oShip.Vel = new Vector2(0,0);
				oShip.Pos = new Vector2((float)DSMisc.GetRnd(-Globals.Inst().Session.Width / 2d, Globals.Inst().Session.Width / 2d),
					(float)DSMisc.GetRnd(-Globals.Inst().Session.Height / 2d, Globals.Inst().Session.Height / 2d));
				m_oSession.Zones.Values[0].AddEntity(m_oSession, oShip, false);
				Globals.Inst().OurShip = oShip;
		
				// The waiting and lobby forms are hidden before the state becomes InGame, and then
				// the ship goes to the host as a full update.
				m_oGameEngine.Forms.GetForm(MenuConstants.m_cMENU_WAITTOCONNECT).Visible = false;
				SwitchMenus(MenuConstants.m_cMENU_CHATLOBBY, "");
				m_nGameState = enumStates.InGame;
				NetMsg.Send_EntityUpdate(this.m_oGameEngine.DirectPlay,
					this.m_oGameEngine.DirectPlay.PlayerWhoIsHost, m_oSession, oShip);
			}
			else
			{
				foreach (Zone oZone in m_oSession.ReceivingZones)
				{
					if (oZone == null)
					{
						nMissing++;
					}
				}
				if (m_oSession.ReceivingZones.Count > 0)
				{
					nPerc = 1d - (nMissing / (double)m_oSession.ReceivingZones.Count);
				}
				else
				{
					nPerc = 0d;
				}
				// Need more time to transfer.
				UpdateWaitingToJoinPerc(nPerc);
			}
		}
		/// <summary>
		/// Reads the server address and port from row 0 of the settings gob table; the casts
		/// require a string and an int in those cells.
		/// </summary>
		private void GetServerIP(out string sIP, out int nPort)
		{
			DSGobTable			oSettings = null;

			oSettings = DSResourceManager.GetGlobalInstance().GetGobTable(GobConstants.m_cTABLE_SETTINGS);
			sIP = (string)oSettings.FindValue(0, GobConstants.m_cSETTING_SERVERIP);
			nPort = (int)oSettings.FindValue(0, GobConstants.m_cSETTING_SERVERPORT);
		}

		private void ConnectToServer(string sIP, int nPort)
		{
			// A session left by exiting to the menu is not joined again
			m_oSession = null;
			// Joins using the profile's name as the player name.
			this.m_oGameEngine.DirectPlay.JoinGame(m_oProfile.Name, sIP, nPort);
			
			StartWaitingToConnect(false);
			SwitchMenus(MenuConstants.m_cMENU_SELPROFILE, MenuConstants.m_cMENU_WAITTOCONNECT);
		}
		#endregion
		
		/// <summary>
		/// Set in Main before Run; every handler reaches the engine through it.
		/// </summary>
		public DSGameEngine DSGameEngine
		{
			get
			{
				return m_oGameEngine;
			}
			set
			{
				m_oGameEngine = value;
			}
		}
	}
}
