/*
 * Holds the per-run game state for one client or for the server, and drives it each frame. Advance
 * steps the zones, waves, alerts, starscape, floating text, menu slide and periodic profile saves,
 * and Render2DAfterForms draws the space view, the HUD, the menu and, when open, the character
 * sheet or ship editor. On the server the constructor builds a random universe of linked zones; on
 * a client it creates the alert manager and starscape that drawing and zooming rely on. Entities
 * queued through TransmitEntity are sent once per Advance, full updates before lite ones, and
 * removed entities are remembered so late adds for them are ignored. The editor shares drag fields
 * between DIMouseDown, RenderEditor and DIMouseUp: a press lifts a chassis, module or skin,
 * rendering follows the cursor, and the release places it or returns it to the inventory.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// Tracks the data that goes on during one copy of the game.  A single player
	/// game has one session, where as a multi-player game has multiple sessions
	/// distributed across the players
	/// </summary>
	public class Session
	{
		/// <summary>
		/// List of zones exposed through the ReceivingZones property; the zone logic in this class
		/// works on m_oZones instead.
		/// </summary>
		private List<Zone> m_oaZones = new List<Zone>();
		public DateTime m_dtLastServerProcess = DateTime.MinValue;

		/// <summary>
		/// Seconds a chassis flashes red after the player tries to lift a chassis that others
		/// depend on. DIMouseDown copies it into each RedChassis, and RenderEditor fades the tint
		/// from red to white over this span.
		/// </summary>
		private const double m_cCHASSIS_REDFLASH_TIME = 2.0;
		/// <summary>
		/// A 50-pixel measure reused for layout: the slot size of a wounded-chassis icon, the size
		/// of a dragged skin, and text offsets on the character sheet.
		/// </summary>
		private const int m_cEDITOR_PAGE_WIDTH = 50;
		private const double m_cDEFAULT_ZOOM = 0.5;
		/// <summary>
		/// Columns per page of the module inventory. Page p shows modules whose XOffset lies in
		/// [p*6, (p+1)*6), and the unassigned-grid helpers add p*6 to the column under the mouse.
		/// </summary>
		public const int m_cEDITOR_GRID_WIDTH_MODULE = 6;
		/// <summary>
		/// Columns per page of the chassis inventory, used the same way. On page 1 the chassis with
		/// XOffset 12 to 23 are drawn, and a dropped chassis that cannot be placed returns to
		/// column page*12.
		/// </summary>
		public const int m_cEDITOR_GRID_WIDTH_CHASSIS = 12;

		private const long m_cWAVE_NORMAL = 2;
		private const long m_cWAVE_ADVANCED = 4;

		/// <summary>
		/// Only tab indexes below this are drawn and can be clicked. With 2, the chassis and module
		/// tabs appear, and the skins view is reached by cycling with the U key.
		/// </summary>
		private const int m_cNUMBEROFTABS = 2;

		private bool m_bHaveReceivedSession;

		/// <summary>
		/// Seconds counted by Advance toward the next profile autosave check; reset only when a
		/// save actually happens.
		/// </summary>
		private double m_nTimeSinceLastProfileSave = 0;

		#region Variable Declarations
		/// <summary>
		/// Toggled whenever a menu command or the menu button is clicked; Advance slides m_nMenuTop
		/// toward the open or closed position based on it.
		/// </summary>
		private bool m_bMenuIsOpen;
		/// <summary>
		/// Pixels the menu items have risen above the menu button. Grows or shrinks by about 1000
		/// per second, and the three items are drawn only while it is above zero.
		/// </summary>
		private int m_nMenuTop;
		/// <summary>
		/// Copy of the HUD RenderSettings taken at the start of each Render2DAfterForms, kept so
		/// later HUD drawing can use the same window and zoom.
		/// </summary>
		private RenderSettings m_oLastRenderSettingsUsed = null;
		/// <summary>
		/// Drag state for the editor. DIMouseDown fills one of these three, RenderEditor draws it
		/// under the cursor, and DIMouseUp places or returns it and then clears the field.
		/// </summary>
		private Chassis m_oDraggingChassis = null;
		private Module m_oDraggingModule = null;
		/// <summary>
		/// Ship-grid spots where the dragged module could go, written by the background thread
		/// started in DIMouseDown. Null until that thread finishes, and RenderEditor skips the
		/// green hints while it is null.
		/// </summary>
		private ArrayList m_oaDraggingModulePlacableLocs = null;
		/// <summary>
		/// The thread computing m_oaDraggingModulePlacableLocs; a new module drag aborts the
		/// previous one before starting another.
		/// </summary>
		private Thread m_oDraggingModulePlacableLocsCalculation = null;
		private Skin m_oDraggingSkin = null;
		/// <summary>
		/// Grid cell where the current drag began; for a chassis taken from the inventory, X is set
		/// to -11.
		/// </summary>
		private int m_nDraggingStartX = 0;
		private int m_nDraggingStartY = 0;
		/// <summary>
		/// Which screen is showing; the editor and the character sheet are entered only from
		/// InSpace.
		/// </summary>
		private enumGameScreen m_nCurrentScreen = enumGameScreen.InSpace;
		/// <summary>
		/// Which editor tab is active. DIMouseDown casts a clicked tab index straight to this enum,
		/// so tab 0 and tab 1 must line up with Chassis and Modules.
		/// </summary>
		private enumEditorObject m_nCurrentInEditorDisplay = enumEditorObject.Chassis;
		/// <summary>
		/// Zoom used for all drawing, kept between 0.1 and 4 by AdjustZoomLevel and
		/// UpdateOurZoomLevel; the S key resets it to m_cDEFAULT_ZOOM.
		/// </summary>
		private double m_nCurrentZoom = m_cDEFAULT_ZOOM;
		private Zones m_oZones = new Zones();
		private string m_sSessionName = "";
		/// <summary>
		/// Set from DSMisc.GetGUID in the constructor and replaced by DeSerialize when the
		/// serialized string carries one.
		/// </summary>
		private string m_sGUID = "";
		/// <summary>
		/// Connected players keyed by socket id. Each access in this class locks the list, and
		/// broadcasting works on a clone taken under the lock.
		/// </summary>
		private DSSortedList m_oNetworkPlayers = new DSSortedList();
		/// <summary>
		/// Entities removed from play, keyed by PKey, with TotalElapsedTime reused as the time
		/// since removal. AddEntity refuses any key still here, and Advance drops unowned entries
		/// after 60 seconds.
		/// </summary>
		private DSSortedList m_oRemovedEntitys = new DSSortedList();
		/// <summary>
		/// Entities queued by TransmitEntity for a full update; flushed and cleared once per
		/// Advance.
		/// </summary>
		private Entitys m_oEntitiesNeedingToBeSent_Full = new Entitys();
		/// <summary>
		/// Entities queued for a lite update. This list is flushed after the full list, so an
		/// entity queued in both gets both messages.
		/// </summary>
		private Entitys m_oEntitiesNeedingToBeSent_Lite = new Entitys();
		/// <summary>
		/// View state handed out through properties. On clients, Advance rewrites these every
		/// frame: the whole screen, centered on our ship, with no offset and zoom 1.
		/// </summary>
		private Rectangle m_oAreaToDrawAt = Rectangle.Empty;
		private Entity m_oEntityCenteredOn = null;
		private Vector2 m_vEntityOffset = Vector2.Empty;
		/// <summary>
		/// Separate from m_nCurrentZoom. This value is exposed through ZoomLevel, while the drawing
		/// code in this class passes m_nCurrentZoom.
		/// </summary>
		private double m_nZoomLevel = 1;
		/// <summary>
		/// Debug switches flipped by chat commands in CheckForCheatCodes; Pause is also carried
		/// through Serialize and DeSerialize.
		/// </summary>
		private bool m_bDebug_Debug;
		private bool m_bDebug_FPS;
		private bool m_bDebug_Collide;
		private bool m_bDebug_NoAI;
		private bool m_bDebug_Locs;
		private bool m_bDebug_Pause;
		/// <summary>
		/// Shows alert and chat text. Created only on clients, so it stays null on the server.
		/// </summary>
		private AlertManager m_oAlertManager = null;
		/// <summary>
		/// While true, keystrokes go into m_sTypingText instead of game controls, and the zoom keys
		/// are ignored.
		/// </summary>
		private bool m_bTyping = false;
		private string m_sTypingText = "";
		/// <summary>
		/// AppTime of the last mouse move or click in the editor. A hover begins once 0.4 seconds
		/// pass after it with the cursor on a part.
		/// </summary>
		private double m_nAppTimeOfLastMouseMove;
		/// <summary>
		/// Set when HoverStart has been called for the current hover part, so it is called once per
		/// hover; DIMouseMoved clears it whenever the part changes.
		/// </summary>
		private bool m_bHaveStartedHovering;
		private Vector2 m_vMouseHoverPoint = Vector2.Empty;
		/// <summary>
		/// The Module or Chassis currently under the mouse in the editor, or null. The type is
		/// checked with Globals.ObjectIsModule and ObjectIsChassis before casting.
		/// </summary>
		private object m_oCurrentMouseHoverPart = null;
		/// <summary>
		/// Floating RollingText labels in world coordinates; each is removed three seconds after
		/// AddRollingText stamps it.
		/// </summary>
		private ArrayList m_oRollingTexts = new ArrayList();
		/// <summary>
		/// RedChassis entries keyed by chassis PKey; RenderEditor removes an entry once its flash
		/// time is used up.
		/// </summary>
		private DSSortedList m_oRedChasses = new DSSortedList();
		/// <summary>
		/// Current inventory page for each tab. The arrows and keys keep them at zero or above,
		/// with no upper bound.
		/// </summary>
		private int m_nChassisPage = 0;
		private int m_nModulePage = 0;
		private int m_nSkinPage = 0;
		/// <summary>
		/// Background stars, created only on clients; Advance, Render2DAfterForms and zoom changes
		/// all use it.
		/// </summary>
		private Starscape m_oStarscape;
		private WaveManager m_oWaveManager = new WaveManager();
		#endregion Variable Declarations

		/// <summary>
		/// Raised when the first menu item is clicked.
		/// </summary>
		public event EventHandler LaunchResumeMenu;

		#region Constructors
		/// <summary>
		/// Takes a fresh GUID and gives the wave manager the shared game engine, so Globals must
		/// already hold the engine and the server flag. Clients build the alert manager and
		/// starscape they draw with; the server draws nothing and instead builds the whole universe
		/// at once.
		/// </summary>
		public Session()
		{
			m_sGUID = DSMisc.GetGUID();
			m_oWaveManager.GameEngine = Globals.Inst().GameEngine;
			if (!Globals.Inst().IAmTheServer) {
				m_oAlertManager = new AlertManager(Globals.Inst().GameEngine);
				m_oStarscape = new Starscape(Globals.Inst().GameEngine);
			} else {
				SpawnNewUniverse();
			}
		} // Fn: Session
		#endregion Constructors

		#region Logical and Process Methods
		/// <summary>
		/// Per-frame update, and the order matters. The ship position is sampled before zones move
		/// entities, so the starscape shift reflects this frame. Zones and waves run before the
		/// queued entity updates are sent, so those sends include this frame's changes. Any
		/// exception is shown through DSMisc.ShowErrors, and the rest of the frame is skipped.
		/// </summary>
		public void Advance(double nElapsedTime)
		{
			Entity oTempCollide = null;
			Vector2 vOldShipPos = Vector2.Empty;

			try {
				// Store our old pos for updating background objects
				if (Globals.Inst().OurShip != null) {
					// If there is no ship this stays Vector2.Empty, which later skips the
					// starscape shift.
					vOldShipPos = Globals.Inst().OurShip.Pos;
				}

				// Determine which part of the editor, if any, the mouse should be hovering
				if (!Globals.Inst().IAmTheServer && m_nCurrentInEditorDisplay != enumEditorObject.Skins) {
					// The hover tooltip opens only in the editor, outside the skins tab, while
					// nothing is being dragged, and after the mouse has rested over a part for
					// more than 0.4 seconds. Setting the flag first keeps HoverStart from firing
					// again on the next frame.
					if (m_nCurrentScreen == enumGameScreen.Editor && !m_bHaveStartedHovering &&
							m_oCurrentMouseHoverPart != null && m_oDraggingChassis == null &&
							m_oDraggingModule == null && m_oDraggingSkin == null &&
							Globals.Inst().GameEngine.AppTime - m_nAppTimeOfLastMouseMove > 0.4) {
						m_bHaveStartedHovering = true;
						if (Globals.ObjectIsModule(m_oCurrentMouseHoverPart)) {
							((Module)m_oCurrentMouseHoverPart).HoverStart();
						} else if (Globals.ObjectIsChassis(m_oCurrentMouseHoverPart)) {
							((Chassis)m_oCurrentMouseHoverPart).HoverStart();
						}
					}
				}

				// Clients always render the full screen centered on their own ship; this runs
				// every frame, so a resize or a new ship is picked up at once.
				if (!Globals.Inst().IAmTheServer) {
					m_oAreaToDrawAt = new Rectangle(0, 0, Globals.Inst().GameEngine.ScreenWidth, Globals.Inst().GameEngine.ScreenHeight);
					m_oEntityCenteredOn = Globals.Inst().OurShip;
					m_vEntityOffset = new Vector2();
					m_nZoomLevel = 1;
				}

				UpdateOurZoomLevel(nElapsedTime);

				// Count up the time on the removed ones (60 seconds before we forget about one)
				for (int nRemove = 0; nRemove < m_oRemovedEntitys.Count - 1; nRemove++) {
					// After RemoveAt the index steps back so the entry that shifts into this slot
					// is still checked; this bound check guards the loop after removals.
					if (nRemove >= m_oRemovedEntitys.Count) {
						break;
					}
					oTempCollide = (Entity)m_oRemovedEntitys.GetByIndex(nRemove);
					oTempCollide.TotalElapsedTime += nElapsedTime;

					// Only remove it if it is not owned by a player - Particularly for singleplayer, we never want
					// the player to not have their own ship
					if (oTempCollide.TotalElapsedTime > 60 && oTempCollide.OwnerSocketID == MiscConstants.m_cNOSOCKETIDASSIGNED) {
						m_oRemovedEntitys.RemoveAt(nRemove);
						nRemove--;
					}
				}

				// Zones advances all the entities, etc.
				m_oZones.Advance(this, nElapsedTime);

				// The server starts the waves, the clients show them
				m_oWaveManager.Advance(this, nElapsedTime);

				// Transmit all the entitys that need to go out
				TransmitEntitysNeedingToBeTransmitted_ServerOnly();

				// Update how far the alert messages have to go
				if (m_oAlertManager != null) {
					m_oAlertManager.Advance(nElapsedTime);
				}

				// Advance the star map (background stars move opposite the direction your ship moves).  Only do this if the ship moved
				if (vOldShipPos != Vector2.Empty) {
					// The starscape receives the zoom and this frame's ship displacement; a ship
					// that did not exist at the start of the frame skips the shift.
					m_oStarscape.AdvanceStarScape(m_nCurrentZoom, (Globals.Inst().OurShip.Pos - vOldShipPos));
				}

				// Advance the RollingTexts
				AdvanceRollingText(nElapsedTime);

				// Advance the menu
				if (m_bMenuIsOpen && m_nMenuTop < GraphicConstants.m_cINGAME_MENUMAXRISE) {
					// The menu slides at 1000 pixels per second, about 16 pixels a frame at 60
					// frames per second. The limit is tested before adding, so the rise can pass
					// m_cINGAME_MENUMAXRISE by up to one step, and closing can end slightly below
					// zero.
					m_nMenuTop += (int)(nElapsedTime * 1000);
				} else if (!m_bMenuIsOpen && m_nMenuTop > 0) {
					m_nMenuTop -= (int)(nElapsedTime * 1000);
				}

				// Every so often, check our profile file to see if it needs to be saved
				m_nTimeSinceLastProfileSave += nElapsedTime;
				// Saves at most every 240 seconds and only when the profile is dirty. The timer
				// keeps growing while nothing is dirty, so once it is past 240 the next change is
				// saved on the following frame.
				if (!Globals.Inst().IAmTheServer && m_nTimeSinceLastProfileSave > 240 && Globals.Inst().Profile.IsDirty == true) {
					m_nTimeSinceLastProfileSave = 0;
					Globals.Inst().Profile.SaveToFile(false);
				}
			} catch (Exception err) {
				DSMisc.ShowErrors(err);
			}
		} // Advance

		/// <summary>
		/// Runs on both sides despite its name. A client sends each queued entity to the host,
		/// while the server builds one packet per entity and sends it to every player in the
		/// session. Full updates go first. Our own ship is then queued for a lite update if more
		/// than 0.1 seconds passed since its last one, aiming at ten a second, and then the lite
		/// list is sent.
		/// </summary>
		private void TransmitEntitysNeedingToBeTransmitted_ServerOnly()
		{
			DSNetworkPacket oSend = null;

			// Transmit the ones that were in the Full Pkt list
			foreach (Entity oEntity in m_oEntitiesNeedingToBeSent_Full.Values) {
				// If you are the server pass it onto the client.  Otherwise, send it to the server
				if (!Globals.Inst().IAmTheServer) {
					NetMsg.Send_EntityUpdate(Globals.Inst().Network, Globals.Inst().Network.PlayerWhoIsHost, this, oEntity);
				} else {
					oSend = NetMsg.Pckt_EntityUpdate(this, oEntity);
					SendMsgOnToAllPlayersInSession(oSend);
				}
				// Either way, due to the full send so reset to 0
				oEntity.TimeSinceLastLiteSend = 0;
			}
			// Cleared after the loop rather than during it, since the foreach is still reading the
			// list.
			m_oEntitiesNeedingToBeSent_Full.Clear();
			// Make sure our information is updated as frequently as we can 10 times
			// a second is our goal
			if (Globals.Inst().OurShip != null && Globals.Inst().OurShip.TimeSinceLastLiteSend > 0.1) {
				// Queued here so it is flushed by the lite loop just below, in this same call.
				TransmitEntity(Globals.Inst().OurShip, false);
			}
			// Transmit the ones that were in the Lite Pkt list
			foreach (Entity oEntity in m_oEntitiesNeedingToBeSent_Lite.Values) {
				if (!Globals.Inst().IAmTheServer) {
					NetMsg.Send_EntityLiteUpdate(Globals.Inst().Network, Globals.Inst().Network.PlayerWhoIsHost, oEntity);
				} else {
					oSend = NetMsg.Pckt_EntityLiteUpdate(oEntity);
					SendMsgOnToAllPlayersInSession(oSend);
				}
				// Every send, full or lite, restarts the entity's lite timer used by the
				// 0.1-second check above.
				oEntity.TimeSinceLastLiteSend = 0;
			}
			m_oEntitiesNeedingToBeSent_Lite.Clear();
		} // TransmitEntitysNeedingToBeTransmitted_ServerOnly

		/// <summary>
		/// Drops labels older than three seconds and moves the rest by a fixed drift plus their own
		/// velocity: each second X gains 10 + Vel.X and Y gains 60 + Vel.Y. With Vel (0, -15) and
		/// 0.5 seconds elapsed, X moves 5 and Y moves 22.5. That draws downward on screen, because
		/// world-to-screen conversion keeps the direction of Y.
		/// </summary>
		private void AdvanceRollingText(double nElapsedTime)
		{
			RollingText oText = null;
			double nAppTime = Globals.Inst().GameEngine.AppTime;

			for (int i = 0; i < m_oRollingTexts.Count; i++) {
				if (i >= m_oRollingTexts.Count) {
					return;
				}
				oText = (RollingText)m_oRollingTexts[i];
				if (nAppTime - oText.AppTimeTextStarted > 3) {
					m_oRollingTexts.RemoveAt(i);
					// Stepping back keeps the element that slid into slot i from being skipped.
					i--;
				} else {
					oText.Pos = new Vector2((float)(oText.Pos.X + nElapsedTime * 10 + oText.Vel.X * nElapsedTime), (float)(oText.Pos.Y + nElapsedTime * 60 + oText.Vel.Y * nElapsedTime));
				}
			}
		} // AdvanceRollingText
		#endregion Logical and Process Methods

		#region Rendering Methods
		// Render2DAfterForms is a way to force 2D information to render after
		// the Windows Forms have been displayed.  You cannot lock the Direct3D device
		// if you call these methods from another Thread.  You must call from the same thread that the
		// Device was created on.
		public void Render2DAfterForms()
		{
			// Draws one frame of 2D content in order: stars; then, in space or on the character
			// sheet, every in-play entity layer by layer, the entity HUDs, debug circles and
			// floating text; then damaged-part icons, the menu, and the energy, structure and
			// shield gauges; then the character sheet or editor, the typing prompt, alerts, wave
			// text, the zone name and debug text. Later draws cover earlier ones, so moving a
			// block changes what sits on top. It uses m_oStarscape, which only clients create.
			Vector2 vBoardUpperLeft = Vector2.Empty;
			Vector2 vBoardUpperLeftScreenPt = Vector2.Empty;
			Vector2 vBoardLowerRight = Vector2.Empty;
			Vector2 vBoardLowerRightScreenPt = Vector2.Empty;
			Color oColor = Color.White;
			double nValue = 0;
			double nValue2 = 0;
			string sTextureKey = "";
			int nValue3 = 0;
			LoadedTexture oLoadedTexture = null;
			Rectangle oDetailsRect = Rectangle.Empty;
			Rectangle oAreaRect = new Rectangle();
			Rectangle oRect = new Rectangle();
			Rectangle oDrawRect = new Rectangle();
			RenderSettings oRenderSettings = null;
			Zone oZone = null;
			string sZoneName = string.Empty;
			Microsoft.DirectX.Direct3D.Font oFont = null;

			try {
				oZone = Globals.Inst().MyZone;

				// HUD settings for the frame. A copy is stored as LastRenderSettingsUsed right
				// away, before the layer passes replace oRenderSettings.
				oRenderSettings = new RenderSettings(m_oAreaToDrawAt, Globals.Inst().OurShip, new Vector2(), m_nCurrentZoom,
					enumRenderType.HUD, m_nCurrentInEditorDisplay, m_nCurrentScreen, 0, Color.White);
				// Save the RenderSettings for our ship for the RenderHUD calls later (if we don't do this, they might draw outside of the window)
				m_oLastRenderSettingsUsed = new RenderSettings(oRenderSettings);

				// Determine the area to Draw the Stars
				vBoardUpperLeft = new Vector2((float)(int)(- (double)Width / 2d), (float)(int)(- (double)Height / 2d));
				// The world board runs from -Width/2 to Width/2, which is -3000 to 3000 with the
				// fixed 6000. On an 800x600 screen at zoom 0.5, centered on a ship at the origin,
				// the upper-left corner maps to (400 - 1500, 300 - 1500) = (-1100, -1200), and the
				// rectangle is 3000 pixels across.
				vBoardUpperLeftScreenPt = ConvertWorldPtToScreenPt(oRenderSettings, vBoardUpperLeft);
				vBoardLowerRight = new Vector2((float)(int)((double)Width / 2d), (float)(int)((double)Height / 2d));
				vBoardLowerRightScreenPt = ConvertWorldPtToScreenPt(oRenderSettings, vBoardLowerRight);
				oAreaRect = new Rectangle((int)vBoardUpperLeftScreenPt.X, (int)vBoardUpperLeftScreenPt.Y, (int)(vBoardLowerRightScreenPt.X - vBoardUpperLeftScreenPt.X),
					(int)(vBoardLowerRightScreenPt.Y - vBoardUpperLeftScreenPt.Y));
				m_oStarscape.RenderStarScape(oAreaRect);

				if ((int)m_nCurrentScreen == (int)enumGameScreen.InSpace || m_nCurrentScreen == enumGameScreen.CharSheet) {
					// Draw each render layer separately for all entitys, then the HUD
					enumRenderType[] aeAllPossibleTypes = new enumRenderType[] {enumRenderType.Terrain, enumRenderType.Modules, enumRenderType.Topside, enumRenderType.AboveShip};
					for (int i = 0; i < aeAllPossibleTypes.Length; i++) {
						m_oLastRenderSettingsUsed.RenderType = oRenderSettings.RenderType;
						oRenderSettings = new RenderSettings(m_oLastRenderSettingsUsed);

						foreach (Entity oTemp in oZone.Entitys.Values) {
							if (oTemp.IsInPlay) {
								// Each entity gets its own fresh settings object for
								// PreRenderRenderSettingsChange and Render, so whatever one entity
								// does to it does not carry over to the next.
								oRenderSettings = new RenderSettings(m_oAreaToDrawAt, Globals.Inst().OurShip, new Vector2(), m_nCurrentZoom,
									aeAllPossibleTypes[i], m_nCurrentInEditorDisplay, m_nCurrentScreen, 0, Color.White);
								oTemp.PreRenderRenderSettingsChange(oRenderSettings);
								oTemp.Render(oRenderSettings);
								// Debug ghost. Our ship is swapped for a still, temporary entity
								// at the same spot so the view stays centered. The entity is then
								// drawn half transparent at its ServerLocation in blue and at its
								// LastServerLocation in green.
								if (m_bDebug_Debug && oTemp.ServerLocation != null && oTemp.LastServerLocation != null) {
									// Add a temporary entity
									ComplexEntity oTempPC = new ComplexEntity();
									oTempPC.Vel = new Vector2(0, 0);
									oTempPC.Pos = new Vector2(Globals.Inst().OurShip.Pos.X, Globals.Inst().OurShip.Pos.Y);
									oZone.Entitys.Add("TempOnly", oTempPC);
									ComplexEntity oTempShip = Globals.Inst().OurShip;
									Globals.Inst().OurShip = oTempPC;

									// Render it
									RenderSettings oRenderSettings2 = new RenderSettings(m_oAreaToDrawAt, Globals.Inst().OurShip, new Vector2(), m_nCurrentZoom,
										aeAllPossibleTypes[i], m_nCurrentInEditorDisplay, m_nCurrentScreen, 0.5, Color.Blue);
									// The real location is saved first and put back after both
									// ghost draws, before the ship swap is undone.
									Location oDestinationLoc = oTemp.Location;
									oTemp.Location = oTemp.ServerLocation;
									oTemp.Render(oRenderSettings2);
									oRenderSettings2.BaseDrawColor = Color.Green;
									oTemp.Location = oTemp.LastServerLocation;
									oTemp.Render(oRenderSettings2);
									oTemp.Location = oDestinationLoc;

									// Restore Some things
									Globals.Inst().OurShip = oTempShip;
									// The temporary key is removed right after drawing, so it is
									// gone before the next entity's pass.
									oZone.Entitys.Remove("TempOnly");
								}
							}
						}
					}

					// Before drawing any text, draw the HUD of the ships
					foreach (Entity oTemp in oZone.Entitys.Values)
					{
						// The HUD pass covers every entity in the zone, in play or not, and comes
						// after all layers so HUD drawing sits above every ship's layers.
						oRenderSettings = new RenderSettings(m_oAreaToDrawAt, Globals.Inst().OurShip, new Vector2(), m_nCurrentZoom,
							enumRenderType.HUD, m_nCurrentInEditorDisplay, m_nCurrentScreen, 0, Color.White);
						oTemp.Render(oRenderSettings);
					}

					// Draw Region Circles
					if (m_bDebug_Collide) {
						// For each collision region, the circle's world-space bounding square is
						// converted corner by corner to screen space, and a texture is stretched
						// over the result.
						foreach (Entity oTemp in oZone.Entitys.Values) {
							ArrayList oaRegions = oTemp.GetRegions();
							for (int i = 0; i < oaRegions.Count; i++) {
								RegionCircle oRegion = (RegionCircle)oaRegions[i];
								ConvertWorldPtToScreenPt(oRenderSettings, oRegion.Center);
								Vector2 vRegionUpperLeft = new Vector2((oRegion.Center.X - oRegion.Radius), (oRegion.Center.Y - oRegion.Radius));
								Vector2 vRegionLowerRight = new Vector2((oRegion.Center.X + oRegion.Radius), (oRegion.Center.Y + oRegion.Radius));
								Vector2 vRegionUpperLeftScreen = ConvertWorldPtToScreenPt(oRenderSettings, vRegionUpperLeft);
								Vector2 vRegionLowerRightScreen = ConvertWorldPtToScreenPt(oRenderSettings, vRegionLowerRight);
								Rectangle oRegionRect = new Rectangle((int)vRegionUpperLeftScreen.X, (int)vRegionUpperLeftScreen.Y,
									(int)(vRegionLowerRightScreen.X - vRegionUpperLeftScreen.X), (int)(vRegionLowerRightScreen.Y - vRegionUpperLeftScreen.Y));
								Globals.Inst().GameEngine.RenderTexture2D("Earth_0", Rectangle.Empty, oRegionRect,
									Vector2.Empty, 0, 0.7, false, Color.White.ToArgb());
							}
						}
					} // end if Debug_Collide

					// Back RenderSettings
					oRenderSettings = new RenderSettings(m_oAreaToDrawAt, Globals.Inst().OurShip, new Vector2(), m_nCurrentZoom,
						enumRenderType.HUD, m_nCurrentInEditorDisplay, m_nCurrentScreen, 0, Color.White);

					// Render all the RollingTexts
					RenderRollingText(oRenderSettings);
				}

				// Render damaged ship parts
				if (Globals.Inst().OurShip != null && !Globals.Inst().OurShip.IsDead) {
					RenderWoundedParts(Globals.Inst().OurShip);
				}

				// Render the menu
				oRect = GetMenuButtonRect();
				// The menu button sits at the bottom center, and its label switches to a highlight
				// colour while the mouse is over it.
				Globals.Inst().GameEngine.RenderTexture2D(GraphicConstants.m_cINGAME_MENU, Rectangle.Empty, oRect, Rectangle.Empty, Vector2.Empty, 0, 0, true, Color.White.ToArgb());
				oColor = GraphicConstants.m_cBASICCOLOR;
				if (oRect.Contains((int)Globals.Inst().GameEngine.MouseCursor.X, (int)Globals.Inst().GameEngine.MouseCursor.Y)) {
					oColor = Color.FromArgb(192, 201, 113);
				}
				Globals.Inst().GameEngine.RenderText(DSResourceManager.GetGlobalInstance().GetFont(GraphicConstants.m_cSLFONT), oRect.X + 27, oRect.Y + 27, oColor, "MENU");
				// The three items appear only while the menu has risen. Their rectangles depend on
				// m_nMenuTop, so they slide with it, and hovering either the bullet or the text
				// highlights the item.
				if (m_nMenuTop > 0) {
					oColor = GraphicConstants.m_cBASICCOLOR;
					string[] asNames = new string[] {"MENU", "EDITOR", "CHARACTER"};
					for (int i = 0; i < 3; i++) {
						oRect = GetMenuSubButtonRect(i);
						oDetailsRect = GetMenuSubButtonTextRect(i);
						Globals.Inst().GameEngine.RenderTexture2D(GraphicConstants.m_cINGAME_MENUBULLET, Rectangle.Empty, oRect, Rectangle.Empty, Vector2.Empty, 0, 0, true, Color.White.ToArgb());
						oColor = GraphicConstants.m_cBASICCOLOR;
						if (oRect.Contains((int)Globals.Inst().GameEngine.MouseCursor.X, (int)Globals.Inst().GameEngine.MouseCursor.Y) ||
								oDetailsRect.Contains((int)Globals.Inst().GameEngine.MouseCursor.X, (int)Globals.Inst().GameEngine.MouseCursor.Y)) {
							oColor = Color.FromArgb(192, 201, 113);
						}
						Globals.Inst().GameEngine.RenderText(DSResourceManager.GetGlobalInstance().GetFont(GraphicConstants.m_cSLFONT), oDetailsRect.X, oDetailsRect.Y, oColor,
							asNames[i]);
					}
				} // end if Drawing the menu text rather than just the button

				if (Globals.Inst().OurShip != null && !Globals.Inst().OurShip.IsDead) {
					// HUD
					oLoadedTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(GraphicConstants.m_cINGAME_ENERGYBAR);
					// The energy frame is anchored to the bottom-left corner at its texture size;
					// the bars below are placed by fixed pixel offsets from it.
					oRect = new Rectangle(0, (int)(Globals.Inst().GameEngine.ScreenHeight - oLoadedTexture.Size.Y), (int)oLoadedTexture.Size.X, (int)oLoadedTexture.Size.Y);
					Globals.Inst().GameEngine.RenderTexture2D(GraphicConstants.m_cINGAME_ENERGYBAR, Rectangle.Empty, oRect, Rectangle.Empty, Vector2.Empty, 0, 0, true, Color.White.ToArgb());
					oLoadedTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(GraphicConstants.m_cINGAME_ENERGYBAR_ENERGY);
					oRect.Width = (int)oLoadedTexture.Size.X; oRect.Height = (int)oLoadedTexture.Size.Y;
					oRect.X += 51; oRect.Y += 27;
					oDrawRect = new Rectangle(oRect.X, oRect.Y, oRect.Width, oRect.Height);
					// Fill fraction is current energy over maximum energy, and the bar width is
					// cut to that fraction: 30 of 120 energy on a 200-pixel bar draws 50 pixels.
					nValue = Globals.Inst().OurShip.GetPropertyTotal(enumEntProperties.Energy_CurrentStorage) / Globals.Inst().OurShip.GetPropertyTotal(enumEntProperties.Energy_MaxStorage);
					oDrawRect.Width = (int)(oDrawRect.Width * nValue);
					Globals.Inst().GameEngine.RenderTexture2D(GraphicConstants.m_cINGAME_ENERGYBAR_ENERGY, Rectangle.Empty, oRect, oDrawRect, Vector2.Empty, 0, 0, true, Color.White.ToArgb());
					Globals.Inst().GameEngine.RenderText(oRect.X + 20, oRect.Y, Color.Black, Globals.Inst().OurShip.GetPropertyTotal(enumEntProperties.Energy_CurrentStorage).ToString("0") + " / "
						+ Globals.Inst().OurShip.GetPropertyTotal(enumEntProperties.Energy_MaxStorage).ToString("0"));
					oLoadedTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(GraphicConstants.m_cINGAME_ENERGYBAR_STRUCT);
					oRect.Width = (int)oLoadedTexture.Size.X; oRect.Height = (int)oLoadedTexture.Size.Y;
					// The structure bar sits 16 pixels right of and 33 pixels below the energy
					// bar, and is filled the same way.
					oRect.X += 16; oRect.Y += 33;
					oDrawRect = new Rectangle(oRect.X, oRect.Y, oRect.Width, oRect.Height);
					nValue = Globals.Inst().OurShip.GetPropertyTotal(enumEntProperties.Structure_Current) / Globals.Inst().OurShip.GetPropertyTotal(enumEntProperties.Structure_Max);
					oDrawRect.Width = (int)(oDrawRect.Width * nValue);
					Globals.Inst().GameEngine.RenderTexture2D(GraphicConstants.m_cINGAME_ENERGYBAR_STRUCT, Rectangle.Empty, oRect, oDrawRect, Vector2.Empty, 0, 0, true, Color.White.ToArgb());
					Globals.Inst().GameEngine.RenderText(oRect.X + 20, oRect.Y, Color.Black, Globals.Inst().OurShip.GetPropertyTotal(enumEntProperties.Structure_Current).ToString("0") + " / "
						+ Globals.Inst().OurShip.GetPropertyTotal(enumEntProperties.Structure_Max).ToString("0"));

					// Shield Meter
					nValue2 = Globals.Inst().OurShip.GetPropertyTotal(enumEntProperties.Shield_Max);
					// The meter is drawn only when the ship has shield capacity, which also keeps
					// the division below from dividing by zero.
					if (nValue2 > 0) {
						sTextureKey = "InGameShieldMeter";
						oLoadedTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sTextureKey);
						oRect = new Rectangle((int)(Globals.Inst().GameEngine.ScreenWidth - oLoadedTexture.Size.X),
							(int)(Globals.Inst().GameEngine.ScreenHeight - oLoadedTexture.Size.Y), 0, 0);
						Globals.Inst().GameEngine.RenderTexture2D(sTextureKey, Rectangle.Empty, oRect, Rectangle.Empty, oLoadedTexture.Size, 0, 0, false, Color.White.ToArgb());

						nValue = Globals.Inst().OurShip.GetPropertyTotal(enumEntProperties.Shield_Current) / nValue2;
						// The fill texture is chosen in tenths: 37% gives ShieldMeter_Amount_3,
						// and a full shield gives 10. Any shield above zero but under 10% is
						// bumped to 1, so the zero image appears only when no shield is left.
						nValue3 = (int)(nValue / 0.1);
						if (nValue3 == 0 && nValue > 0) {
							nValue3 = 1;
						}
						sTextureKey = "ShieldMeter_Amount_" + nValue3.ToString();
						oRect = new Rectangle((int)(Globals.Inst().GameEngine.ScreenWidth - oLoadedTexture.Size.X + 19), (int)(Globals.Inst().GameEngine.ScreenHeight - oLoadedTexture.Size.Y + 31), 0, 0);
						Globals.Inst().GameEngine.RenderTexture2D(sTextureKey, Rectangle.Empty, oRect, Rectangle.Empty, Vector2.Empty, 0, 0, false, Color.White.ToArgb());
						// The percentage is padded to three digits, so 0.37 shows as 037%.
						Globals.Inst().GameEngine.RenderText(oRect.X + 20, oRect.Y + 22, Color.Black, (nValue * 100).ToString("000") + "%");
					} // end if has a shield meter
				} // end if we have a ship

				// If they are in the editor render it too
				if (m_nCurrentScreen == enumGameScreen.CharSheet) {
					RenderCharSheet();
				} else if (m_nCurrentScreen == enumGameScreen.Editor) {
					RenderEditor();
				}

				// If you are typing in some text, give them a reminder they are typing and on what so they don't have
				// to remember it
				if (m_bTyping) {
					// Echoes what is being typed near the bottom-left corner.
					Globals.Inst().GameEngine.RenderText(20, Globals.Inst().GameEngine.ScreenHeight - 30, Color.White, "[ Typing: " + m_sTypingText + " ]");
				}

				// Render all the text that comes up in the middle for alerts
				if (m_oAlertManager != null) {
					m_oAlertManager.RenderAfterForms();
				}
				m_oWaveManager.Render2DAfterForms();

				// Print the zone name in the upper right
				oColor = GraphicConstants.m_cBASICCOLOR;
				sZoneName = Globals.Inst().MyZone.Name;
				oFont = DSResourceManager.GetGlobalInstance().GetFont(GraphicConstants.m_cSLFONT);
				// Right-aligned by an estimate of 11 pixels per character: an 8-letter name on an
				// 800-wide screen starts at x = 712.
				Globals.Inst().GameEngine.RenderText(oFont, Globals.Inst().GameEngine.ScreenWidth - sZoneName.Length * 11, 15,
					GraphicConstants.m_cBASICCOLOR, sZoneName);

				// Debug list with one line per entity: an arrow on our ship, the first five
				// characters of its PKey (so PKey must be at least that long), position, angle,
				// zone id, and the class name after the last dot. A full type name ending in
				// .Asteroid prints as Asteroid.
				if (m_bDebug_Locs) {
					int nLastBasePos = 0;
					string sParse = "";
					string sEntityCount = "Entity Count: " + oZone.Entitys.Count.ToString() + "\nLoc:\n";
					foreach (Entity oTemp in oZone.Entitys.Values) {
						sParse = "";
						if (oTemp == Globals.Inst().OurShip) sParse = "=>";
						sParse += oTemp.PKey.Substring(0, 5) + " (" + oTemp.Pos.X.ToString("00.0") + "," + oTemp.Pos.Y.ToString("00.0") + ") A:" + oTemp.Angle.ToString("0.00") +
							" Zone:" + oTemp.Location.ZoneID;
						sEntityCount += sParse;
						sParse = oTemp.GetType().ToString();
						nLastBasePos = sParse.LastIndexOf(".");
						sParse = sParse.Substring(nLastBasePos + 1);
						sEntityCount += sParse + "\n";
					}
					Globals.Inst().GameEngine.RenderText(10,  100, Color.White, sEntityCount);
				}

				if (m_bDebug_FPS) {
					// Frame statistics from the engine, in the top-left corner.
					Globals.Inst().GameEngine.RenderText(0, 0, Color.White, Globals.Inst().GameEngine.FrameStats);
				}
			} catch (Exception err) {
				DSMisc.ShowErrors(err);
			}
		} // Render2DAfterForms

		/// <summary>
		/// Draws a column of warning icons down the left side for each of our ship's chassis and
		/// modules below half structure: yellow under 50%, red under 25%, with the percentage
		/// underneath. A wounded chassis gets a 30-pixel model in a 50-pixel backdrop. Wounded
		/// modules get 20-pixel models in 40-pixel backdrops, stepping to the right. It walks
		/// Globals.Inst().OurShip.
		/// </summary>
		private void RenderWoundedParts(ComplexEntity oShip)
		{
			RenderSettings oRenderSettings = null;

			Chassis oChassis = null;
			Module oModule = null;

			Rectangle oSrcRect = Rectangle.Empty;
			Rectangle oRect = Rectangle.Empty;
			Color oColor = Color.White;
			double nValue = 0;

			int nX = 0;
			// Rows start a quarter of the way down the screen: 150 pixels on a 600-pixel screen.
			int nY = (int)((double)Globals.Inst().GameEngine.ScreenHeight * 0.25);
			int nRectDims = 0;
			int nTestDims = 0;

			bool bX = false;

			for (int i = 0; i < Globals.Inst().OurShip.Chasses.Count; i++) {
				oChassis = (Chassis)Globals.Inst().OurShip.Chasses.GetByIndex(i);
				bX = false;
				nRectDims = 30;
				nTestDims = m_cEDITOR_PAGE_WIDTH;
				// Each chassis starts a new row at the left margin, and its modules continue that
				// row to the right.
				nX = 10;
				// Structure fraction of the chassis itself, compared against 0.5 and 0.25 below.
				nValue = oChassis.GetPropertyTotal(enumEntProperties.Structure_Current, false) / oChassis.GetPropertyTotal(enumEntProperties.Structure_Max, false);
				if (nValue < 0.5) {
					// The backdrop is the part's aspect-fitted rectangle at slot size, centered in
					// the slot. The model rectangle is fitted the same way at the smaller size, so
					// it sits inside the backdrop.
					oSrcRect = GetProportionalImageRect(oChassis.CGridWidth, oChassis.CGridHeight, nTestDims);
					oSrcRect.X += (int)(nX + nTestDims / 2.0 - oSrcRect.Width / 2.0); oSrcRect.Y = (int)(nY + nTestDims / 2.0 - oSrcRect.Height / 2.0);
					oRect = GetProportionalImageRect(oChassis.CGridWidth, oChassis.CGridHeight, nRectDims);
					oRect.X += (int)(nX + nTestDims / 2.0 - oRect.Width / 2.0); oRect.Y = (int)(nY + nTestDims / 2.0 - oRect.Height / 2.0);
					if (nValue < 0.25) {
						oColor = Color.Red;
					} else {
						oColor = Color.Yellow;
					}
					Globals.Inst().GameEngine.RenderTexture2D(GraphicConstants.m_cGOB_TRANSPARENTFADEIN, Rectangle.Empty, oSrcRect,
						Vector2.Empty, 0, 0.5, false, oColor.ToArgb());
					oRenderSettings = GetBasicEditorRenderSettings(enumRenderType.Topside);
					oRenderSettings.InGameScreen = enumGameScreen.InSpace;
					oRenderSettings.PercentTransparent = 0.3;
					oChassis.RenderForEditor3D(oRect, oRenderSettings);
					// Shown as a whole percent: 0.2 prints 20%.
					nValue *= 100;
					Globals.Inst().GameEngine.RenderText(nX + nTestDims / 2.0 - 7, nY + nTestDims - 8, oColor, nValue.ToString("0") + "%");
					nY += 5;
					nX += nTestDims;
					bX = true;
				}

				for (int j = 0; j < oChassis.Modules.Count; j++) {
					oModule = (Module)oChassis.Modules.GetByIndex(j);
					nRectDims = 20;
					nTestDims = 40;
					nValue = oModule.GetPropertyTotal(enumEntProperties.Structure_Current, false) / oModule.GetPropertyTotal(enumEntProperties.Structure_Max, false);
					if (nValue < 0.5) {
						oSrcRect = GetProportionalImageRect(oModule.MGridWidth, oModule.MGridHeight, nTestDims);
						oSrcRect.X += (int)(nX + nTestDims / 2.0 - oSrcRect.Width / 2.0); oSrcRect.Y = (int)(nY + nTestDims / 2.0 - oSrcRect.Height / 2.0);
						oRect = GetProportionalImageRect(oModule.MGridWidth, oModule.MGridHeight, nRectDims);
						oRect.X += (int)(nX + nTestDims / 2.0 - oRect.Width / 2.0); oRect.Y = (int)(nY + nTestDims / 2.0 - oRect.Height / 2.0);
						if (nValue < 0.25) {
							oColor = Color.Red;
						} else {
							oColor = Color.Yellow;
						}
						Globals.Inst().GameEngine.RenderTexture2D(GraphicConstants.m_cGOB_TRANSPARENTFADEIN, Rectangle.Empty, oSrcRect,
							Vector2.Empty, 0, 0.5, false, oColor.ToArgb());
						oRenderSettings = GetBasicEditorRenderSettings(enumRenderType.Modules);
						oRenderSettings.InGameScreen = enumGameScreen.Editor;
						oRenderSettings.EditorDisplay = enumEditorObject.Modules;
						oRenderSettings.PercentTransparent = 0.3;
						oModule.RenderForEditor3D(oRect, oRenderSettings);
						nValue *= 100;
						Globals.Inst().GameEngine.RenderText(nX + nTestDims / 2.0 - 5, nY + nTestDims - 6, oColor, nValue.ToString("0") + "%");
						// Each wounded module moves the next one 24 pixels right, so neighbouring
						// 40-pixel backdrops overlap.
						nX += (nRectDims + 4);
						bX = true;
					}
				}

				// Only a chassis that drew something advances to the next row. The step is the
				// last slot size plus 10: 60 if the chassis has no modules, otherwise 50, because
				// the module loop sets the slot size for every module, wounded or not.
				if (bX) {
					nY += (int)(nTestDims * 1 + 10);
				}
			}
		} // RenderWoundedParts

		/// <summary>
		/// Fits a part's grid footprint into a square of nSize pixels with the long side at full
		/// length: 4x2 at 30 gives 30x15, 2x3 at 20 gives 13x20, and a square footprint fills the
		/// square. Position is left at 0,0 for the caller to set.
		/// </summary>
		private Rectangle GetProportionalImageRect(int nNormalWidth, int nNormalHeight, int nSize)
		{
			double nShrink = 0;
			Rectangle oRect = Rectangle.Empty;
			if (nNormalWidth > nNormalHeight) {
				nShrink = (double)nNormalHeight / (double)nNormalWidth;
				oRect = new Rectangle(0, 0, nSize, (int)(nSize * nShrink));
			} else {
				nShrink = (double)nNormalWidth / (double)nNormalHeight;
				oRect = new Rectangle(0, 0, (int)(nSize * nShrink), nSize);
			}
			return oRect;
		} // GetProportionalImageRect

		/// <summary>
		/// Draws each label at its world position converted with the given settings, so labels
		/// follow the camera and zoom.
		/// </summary>
		private void RenderRollingText(RenderSettings oRenderSettings)
		{
			Vector2 vSourceOnScreen = Vector2.Empty;
			RollingText oText = null;

			for (int i = 0; i < m_oRollingTexts.Count; i++) {
				if (i >= m_oRollingTexts.Count) {
					return;
				}
				oText = (RollingText)m_oRollingTexts[i];
				vSourceOnScreen = ConvertWorldPtToScreenPt(oRenderSettings, oText.Pos);
				Globals.Inst().GameEngine.RenderText(vSourceOnScreen.X, vSourceOnScreen.Y, oText.Color, oText.Text);
			}
		} // RenderRollingText

		/// <summary>
		/// Fixed 250-pixel panel at (30, 30) showing the player name, level and EXP, the EXP needed
		/// for the next level, and one line per level trait, 10 pixels apart starting 90 pixels
		/// into the panel. A NextLevelEXP of -1 is how GetLevelInfo reports that no higher level
		/// exists.
		/// </summary>
		private void RenderCharSheet()
		{
			ItemSpecialTrait oTrait = null;
			Entity oShip = Globals.Inst().OurShip;
			Rectangle oRect = Rectangle.Empty;
			oRect = new Rectangle(30, 30, 250, 250);
			Globals.Inst().GameEngine.RenderBorder(oRect, GobConstants.m_cBORDER_GRAY);
			Globals.Inst().GameEngine.RenderText(oRect.X + 30, oRect.Y + 30, Color.White, "Name: " + Globals.Inst().Profile.Name);
			Globals.Inst().GameEngine.RenderText(oRect.X + 30, oRect.Y + m_cEDITOR_PAGE_WIDTH, Color.White, "Level: " + oShip.LevelID + " (" + oShip.EXP + " EXP)");
			if (oShip.NextLevelEXP == -1) {
				Globals.Inst().GameEngine.RenderText(oRect.X + 30, oRect.Y + 70, Color.White, "    (Highest Level Reached)");
			} else {
				Globals.Inst().GameEngine.RenderText(oRect.X + 30, oRect.Y + 70, Color.White, "    (Next Level: " + oShip.NextLevelEXP + ")");
			}
			for (int i = 0; i < oShip.LevelSpecialTraits.Count; i++) {
				oTrait = (ItemSpecialTrait)oShip.LevelSpecialTraits[i];
				Globals.Inst().GameEngine.RenderText(oRect.X + m_cEDITOR_PAGE_WIDTH, oRect.Y + 90 + (10 * i), Color.LightBlue, oTrait.GetTraitDescription() + " " + oTrait.Value);
			}
		} // RenderCharSheet

		/// <summary>
		/// Draws the ship editor: background panels, our ship's chassis by layer, the inventory
		/// page for the active tab, whatever is being dragged with placement hints, a mass and
		/// thrust box, the hover tooltip, and a debug grid readout. It reads the drag fields set by
		/// DIMouseDown and the background placement list, and changes no editor state except
		/// clearing finished red flashes.
		/// </summary>
		private void RenderEditor()
		{
			RenderSettings oRenderSettings = null;

			Rectangle oHilightRect = Rectangle.Empty;
			Rectangle oGridRect = Rectangle.Empty;
			Point oPoint = Point.Empty;
			Rectangle oGridArea = Rectangle.Empty;
			Vector2 vLoc = Vector2.Empty;
			RedChassis oRed = null;

			int nAssignGridX = 0;
			int nAssignGridY = 0;
			int nGridWidth = 0;
			int nGridHeight = 0;
			int nHilightGridX = 0;
			int nHilightGridY = 0;
			int nOtherGridX = 0;
			int nOtherGridY = 0;
			int nMX = 0;
			int nMY = 0;
			int nSkinRow = 0;
			double nElapsed = 0;

			bool bPlaceable = true;
			bool bChassisCX_CY_Determined = false;
			string sString = "";
			ArrayList oaProblemLoc = null;
			enumRenderType[] aeNeededRenderTypes = null;
			Skin oFoundSkin = null;
			Module oFoundModule = null;
			Chassis oFoundChassis = null;
			DSGobTable oTable = null;
			DSSortedList oSkinCounts = null;
			InventoryItems oItems = null;
			double nStatsX = 0, nStatsY = 0, nStatsWidth = 0, nStatsHeight = 0, nBorderX = 0, nBorderY = 0;
			double nMass = 0, nThrust = 0;

			try {
				// Render the generic details
				RenderBasicEditorScreen();
				
				// Set up renderSettings first
				oRenderSettings = GetBasicEditorRenderSettings(enumRenderType.Modules);
				oRenderSettings.EditorDisplay = m_nCurrentInEditorDisplay;
				// Render the chassis
				if (m_nCurrentInEditorDisplay == enumEditorObject.Skins) {
					aeNeededRenderTypes = new enumRenderType[] {enumRenderType.Terrain, enumRenderType.Modules, enumRenderType.Topside, enumRenderType.AboveShip};
					oRenderSettings.BaseDrawColor = Color.White;
				} else {
					if (m_nCurrentInEditorDisplay == enumEditorObject.Chassis) {
						aeNeededRenderTypes = new enumRenderType[] {enumRenderType.Terrain, enumRenderType.Modules, enumRenderType.Topside, enumRenderType.AboveShip};
						oRenderSettings.BaseDrawColor = Color.White;
					} else {
						aeNeededRenderTypes = new enumRenderType[] {enumRenderType.Terrain, enumRenderType.Modules};
						oRenderSettings.BaseDrawColor = Color.FromArgb(100, 100, 100);
					}
				}
				// Layers are the outer loop, so every chassis draws its lower layer before any
				// chassis draws an upper one. The chassis and skins tabs draw all four layers; the
				// modules tab draws only terrain and modules.
				for (int j = 0; j < aeNeededRenderTypes.Length; j++) {
					oRenderSettings.RenderType = aeNeededRenderTypes[j];
					for (int i = 0; i < Globals.Inst().OurShip.Chasses.Count; i++) {
						oFoundChassis = (Chassis)Globals.Inst().OurShip.Chasses.GetByIndex(i);
						oGridRect = GetGridRectForChassis(oFoundChassis.XOffset, oFoundChassis.YOffset);
						oHilightRect = GetGridRectForChassis(oFoundChassis.XOffset + oFoundChassis.CGridWidth, oFoundChassis.YOffset + oFoundChassis.CGridHeight);
						// A chassis's rectangle spans from its origin cell to the cell just past
						// its far corner. Grid Y grows upward on screen, so height is the origin's
						// Top minus the far corner's Top: a 3x2 chassis on 25-pixel tiles gives
						// 75x50.
						oGridRect.Width = oHilightRect.Left - oGridRect.Left; oGridRect.Height = oGridRect.Top - oHilightRect.Top;
						oRenderSettings.BaseDrawColor = Color.White;
						// This is a way to add a red-flash to the ones that will change when the player removed a chassis
						if (oRenderSettings.RenderType == enumRenderType.Topside && m_oRedChasses.ContainsKey(oFoundChassis.PKey)) {
							oRed = (RedChassis)m_oRedChasses.GetByKey(oFoundChassis.PKey);
							// Fraction of the flash used up. Green and blue rise with it, so the
							// tint fades from red to white: half a second into a two-second flash
							// gives 0.25, drawn as (255, 63, 63).
							nElapsed = (Globals.Inst().GameEngine.AppTime - oRed.m_nTimeRedStarted) / oRed.m_nTimeRed;
							if (nElapsed >= 1) {
								m_oRedChasses.Remove(oFoundChassis.PKey);
							} else {
								oRenderSettings.BaseDrawColor = Color.FromArgb(255, (int)(nElapsed * 255), (int)(nElapsed * 255));
							}
						}
						oFoundChassis.RenderForEditor3D(oGridRect, oRenderSettings);
					}
				}
				oSkinCounts = new DSSortedList();
				oItems = null;
				// If they are in the chassis editor, render the unassigned Chassis too
				if (m_nCurrentInEditorDisplay == enumEditorObject.Chassis) {
					for (int i = Globals.Inst().Profile.UnassignedChassis.Count - 1; i >= 0; i--) {
						oFoundChassis = (Chassis)Globals.Inst().Profile.UnassignedChassis.GetByIndex(i);
						// Only active chassis whose XOffset falls on the current page are drawn;
						// the page offset is subtracted again when the cell is turned into pixels.
						if (oFoundChassis.XOffset >= m_nChassisPage * m_cEDITOR_GRID_WIDTH_CHASSIS && oFoundChassis.XOffset < (m_nChassisPage + 1) * m_cEDITOR_GRID_WIDTH_CHASSIS &&
							oFoundChassis.Active) {
							if (oItems == null || oItems.m_nNumItems == 1) {
								oGridRect = GetGridRectForUnassignedChassis(oFoundChassis.XOffset, oFoundChassis.YOffset);
								oHilightRect = GetGridRectForUnassignedChassis(oFoundChassis.XOffset + oFoundChassis.CGridWidth, oFoundChassis.YOffset + oFoundChassis.CGridHeight);
								oGridRect.Width = oHilightRect.Left - oGridRect.Left; oGridRect.Height = oGridRect.Top - oHilightRect.Top;
								// Inventory chassis are drawn twice, underside then topside. The
								// red tint for a level requirement above ours is set between the
								// two draws, so it affects only the topside.
								oRenderSettings = GetBasicEditorRenderSettings(enumRenderType.Underside);
								oRenderSettings.EditorDisplay = enumEditorObject.Unassigned;
								oFoundChassis.RenderForEditor3D(oGridRect, oRenderSettings);
								if (oFoundChassis.MinLevel > Globals.Inst().OurShip.LevelID) {
									oRenderSettings.BaseDrawColor = Color.Red;
								}
								oRenderSettings.RenderType = enumRenderType.Topside;
								oFoundChassis.RenderForEditor3D(oGridRect, oRenderSettings);
							}
						}
					}
				} else if (m_nCurrentInEditorDisplay == enumEditorObject.Modules) {
					// Render Unassigned Modules
					oGridArea = GetInvGridDetails(enumEditorObject.Modules, ref nHilightGridX, ref nHilightGridY,
						ref nGridWidth, ref nGridHeight);
					for (int i = Globals.Inst().Profile.UnassignedModules.Count - 1; i >= 0; i--) {
						oFoundModule = (Module)Globals.Inst().Profile.UnassignedModules.GetByIndex(i);
						if (oFoundModule.XOffset >= m_nModulePage * m_cEDITOR_GRID_WIDTH_MODULE && oFoundModule.XOffset < (m_nModulePage + 1) * m_cEDITOR_GRID_WIDTH_MODULE &&
								oFoundModule.Active) {
							if (oItems == null || oItems.m_nNumItems == 1) {
								oGridRect = GetGridRectForUnassignedModule(oFoundModule.XOffset, oFoundModule.YOffset);
								oHilightRect = GetGridRectForUnassignedModule(oFoundModule.XOffset + oFoundModule.MGridWidth, oFoundModule.YOffset + oFoundModule.MGridHeight);
								oGridRect.Width = oHilightRect.Left - oGridRect.Left; oGridRect.Height = oGridRect.Top - oHilightRect.Top;
								oRenderSettings = GetBasicEditorRenderSettings(enumRenderType.Modules);
								if (oFoundModule.MinLevel > Globals.Inst().OurShip.LevelID) {
									oRenderSettings.BaseDrawColor = Color.Red;
								}
								oRenderSettings.EditorDisplay = enumEditorObject.Unassigned;
								oFoundModule.RenderForEditor3D(oGridRect, oRenderSettings);
							}
						}
					}
				} else if (m_nCurrentInEditorDisplay == enumEditorObject.Skins) {
					// Render Unassigned Skins, stacking skins of the same type into one row
					oGridArea = GetInvGridDetails(enumEditorObject.Skins, ref nHilightGridX, ref nHilightGridY,
						ref nGridWidth, ref nGridHeight);
					// Skins are grouped by DBSkinID. The first skin of each id claims the next
					// row, and later ones only raise its count. Rows are drawn when they fall
					// inside the current page of nHilightGridY rows, and ids of zero or less are
					// skipped. With ids 5, 7, 5 the rows are 5 then 7, with counts 2 and 1.
					nSkinRow = 0;
					for (int i = 0; i < Globals.Inst().Profile.UnassignedSkins.Count; i++) {
						oFoundSkin = (Skin)Globals.Inst().Profile.UnassignedSkins.GetByIndex(i);
						if (oFoundSkin.DBSkinID > 0) {
							oItems = (InventoryItems)oSkinCounts.GetByKey(oFoundSkin.DBSkinID.ToString());
							if (oItems == null) {
								oItems = new InventoryItems();
								oItems.m_nYOffset = nSkinRow;
								oSkinCounts.Add(oFoundSkin.DBSkinID.ToString(), oItems);
							}
							oItems.m_nNumItems++;
							if (oItems.m_nNumItems == 1) {
								if (nSkinRow >= m_nSkinPage * nHilightGridY && nSkinRow < (m_nSkinPage + 1) * nHilightGridY) {
									oTable = DSResourceManager.GetGlobalInstance().GetGobTable(GobConstants.m_cTABLE_SKINS);
									sString = ((string)oTable.FindValue(GobConstants.m_cCLMN_SKINID, oFoundSkin.DBSkinID, GobConstants.m_cCLMN_SKINTEXTURENAME, true));
	
									oGridRect = GetGridRectForUnassignedSkin(nSkinRow);
									Globals.Inst().GameEngine.RenderTexture2D(sString, Rectangle.Empty, oGridRect, Vector2.Empty, 0, 0, false, Color.White.ToArgb());
								}
								nSkinRow++;
							}
						}
					}
					// A second pass prints the x count beside each visible row.
					for (int i = 0; i < oSkinCounts.Count; i++) {
						oItems = (InventoryItems)oSkinCounts.GetByIndex(i);
						if (oItems.m_nNumItems > 0 && oItems.m_nYOffset >= m_nSkinPage * nHilightGridY && oItems.m_nYOffset < (m_nSkinPage + 1) * nHilightGridY) {
							oHilightRect = GetGridRectForUnassignedSkin(oItems.m_nYOffset);
							Globals.Inst().GameEngine.RenderText(oHilightRect.Right + 5, oHilightRect.Bottom - m_cEDITOR_GRID_WIDTH_CHASSIS, Color.White, "x" + oItems.m_nNumItems);
						}
					}
				} // end if rendering unassigned modules/chassis
					
				// Render the Dragging Module
				if (m_oDraggingModule != null) {
					// The dragged module is drawn one of two ways. If CanModuleBePlaced finds a
					// chassis for the cell under the mouse, it snaps to the ship grid. Otherwise
					// it is drawn at the mouse, sized from the inventory tiles over the inventory
					// or from the shipyard tiles elsewhere.
					bPlaceable = false;

					// Determine the position for rendering the module when it is dragging
					nMX = MGetEntityGridX(null, Globals.Inst().GameEngine.MouseCursor);
					nMY = MGetEntityGridY(null, Globals.Inst().GameEngine.MouseCursor);
					if (Globals.Inst().OurShip.CanModuleBePlaced(m_oDraggingModule, nMX, nMY, ref oaProblemLoc, ref oFoundChassis)) {
						bPlaceable = true;			
						// The cell is given relative to the chassis that accepted it, then
						// converted to pixels from that chassis's origin.
						oGridRect = GetGridRectForModule(oFoundChassis.XOffset, oFoundChassis.YOffset, nMX - oFoundChassis.XOffset, nMY - oFoundChassis.YOffset);
						oHilightRect = GetGridRectForModule(oFoundChassis.XOffset, oFoundChassis.YOffset, nMX - oFoundChassis.XOffset + m_oDraggingModule.MGridWidth,
							nMY - oFoundChassis.YOffset + m_oDraggingModule.MGridHeight);
						oGridRect.Width = oHilightRect.Left - oGridRect.Left; oGridRect.Height = oGridRect.Top - oHilightRect.Top;
					}

					// If it can't be over a chassis, render the dragging module at the mouse
					if (!bPlaceable) {
						oGridArea = GetInvGridDetails(enumEditorObject.Modules, ref nHilightGridX, ref nHilightGridY,
							ref nGridWidth, ref nGridHeight);
						oGridRect = new Rectangle((int)Globals.Inst().GameEngine.MouseCursor.X, (int)Globals.Inst().GameEngine.MouseCursor.Y, 0, 0);
						// If the mouse is not over the inventory area, size it like the shipyard grid
						if (!oGridArea.Contains((int)Globals.Inst().GameEngine.MouseCursor.X, (int)Globals.Inst().GameEngine.MouseCursor.Y)) {
							oGridArea = GetShipGridDetails(ref nHilightGridX, ref nHilightGridY,
								ref nGridWidth, ref nGridHeight);
						}
						oGridRect.Width = nGridWidth * m_oDraggingModule.MGridWidth;
						oGridRect.Height = nGridHeight * m_oDraggingModule.MGridHeight;
					}

					oRenderSettings = GetBasicEditorRenderSettings(enumRenderType.Modules);
					oRenderSettings.EditorDisplay = enumEditorObject.Unassigned;
					// Red when the module needs a higher level than our ship has, matching the
					// check DIMouseUp makes before placing.
					if (m_oDraggingModule.MinLevel > Globals.Inst().OurShip.LevelID) {
						oRenderSettings.BaseDrawColor = Color.Red;
					}
					m_oDraggingModule.RenderForEditor3D(oGridRect, oRenderSettings);

					// Render location where the module cannot be placed
					if (bPlaceable) {
						// Only when the placement check accepted the spot are the cells it listed
						// as problems tinted red.
						for (int i = 0; i < oaProblemLoc.Count; i++) {
							oPoint = (Point)oaProblemLoc[i];
							oGridRect = GetGridRectForModule(oFoundChassis.XOffset, oFoundChassis.YOffset, oPoint.X, oPoint.Y);
							Globals.Inst().GameEngine.RenderTexture2D(GraphicConstants.m_cGRID_RED, Rectangle.Empty, oGridRect,
								Vector2.Empty, 0, 0, false, Color.White.ToArgb());							
						}
					}

					// Render possible locations where the module can go
					GetShipGridDetails(ref nHilightGridX, ref nHilightGridY, ref nOtherGridX, ref nOtherGridY);
					if (m_oaDraggingModulePlacableLocs != null) {
						for (int i = 0; i < m_oaDraggingModulePlacableLocs.Count; i++) {
							oPoint = (Point)m_oaDraggingModulePlacableLocs[i];
							for (int x = 0; x < m_oDraggingModule.MGridWidth; x++) {
								for (int y = 0; y < m_oDraggingModule.MGridHeight; y++) {
									// Each spot from the background list is drawn from the
									// ship-grid origin and sized to the module's footprint.
									oGridRect = GetGridRectForModule(0, 0, oPoint.X, oPoint.Y);
									oGridRect.Width = nOtherGridX * m_oDraggingModule.MGridWidth; oGridRect.Height = nOtherGridY * m_oDraggingModule.MGridHeight; 
									Globals.Inst().GameEngine.RenderTexture2D(GraphicConstants.m_cGRID_POTENTIAL, Rectangle.Empty, oGridRect,
										Vector2.Empty, 0, 0, false, Color.Green.ToArgb());
								}
							}
						}
					}
				} // end if render dragging module

				// Render the Dragging Chassis
				if (m_oDraggingChassis != null) {
					// Over the inventory the chassis snaps to the inventory grid. Anywhere else it
					// snaps to the ship grid, and only then is placement checked and problem cells
					// tinted.
					oGridArea = GetInvGridDetails(enumEditorObject.Chassis, ref nHilightGridX, ref nHilightGridY,
						ref nGridWidth, ref nGridHeight);
					if (oGridArea.Contains((int)Globals.Inst().GameEngine.MouseCursor.X, (int)Globals.Inst().GameEngine.MouseCursor.Y)) {
						nAssignGridX = CGetUnassignedGridX(Globals.Inst().GameEngine.MouseCursor);
						nAssignGridY = CGetUnassignedGridY(Globals.Inst().GameEngine.MouseCursor);
						oGridRect = GetGridRectForUnassignedChassis(nAssignGridX, nAssignGridY);
						oHilightRect = GetGridRectForUnassignedChassis(nAssignGridX + m_oDraggingChassis.CGridWidth, nAssignGridY + m_oDraggingChassis.CGridHeight);
						oGridRect.Width = oHilightRect.Left - oGridRect.Left; oGridRect.Height = oGridRect.Top - oHilightRect.Top;
					} else {
						// Marks that nAssignGridX and nAssignGridY are ship-grid cells, which the
						// placement check below needs.
						bChassisCX_CY_Determined = true;
						nAssignGridX = CGetEntityGridX(Globals.Inst().GameEngine.MouseCursor);
						nAssignGridY = CGetEntityGridY(Globals.Inst().GameEngine.MouseCursor);
						oGridRect = GetGridRectForChassis(nAssignGridX, nAssignGridY);
						oHilightRect = GetGridRectForChassis(nAssignGridX + m_oDraggingChassis.CGridWidth, nAssignGridY + m_oDraggingChassis.CGridHeight);
						oGridRect.Width = oHilightRect.Left - oGridRect.Left; oGridRect.Height = oGridRect.Top - oHilightRect.Top;
					}
					oRenderSettings = GetBasicEditorRenderSettings(enumRenderType.Underside);
					if (m_oDraggingChassis.MinLevel > Globals.Inst().OurShip.LevelID) {
						oRenderSettings.BaseDrawColor = Color.Red;
					}
					m_oDraggingChassis.RenderForEditor3D(oGridRect, oRenderSettings);
					oRenderSettings.RenderType = enumRenderType.Topside;
					m_oDraggingChassis.RenderForEditor3D(oGridRect, oRenderSettings);

					// Highlight the grid spaces where the chassis can't be placed
					if (bChassisCX_CY_Determined && !Globals.Inst().OurShip.CanChassisBePlaced(m_oDraggingChassis, nAssignGridX, nAssignGridY, ref oaProblemLoc)) {
						nHilightGridX = 0; nHilightGridY = 0;
						for (int i = 0; i < oaProblemLoc.Count; i++) {
							oPoint = (Point)oaProblemLoc[i];
							// Problem points are relative to the chassis origin, so the drag cell
							// is added to reach ship-grid cells.
							nHilightGridX = oPoint.X + nAssignGridX; nHilightGridY = oPoint.Y + nAssignGridY - 1;
							oGridRect = GetGridRectForChassis(nHilightGridX, nHilightGridY);
							oHilightRect = GetGridRectForChassis(nHilightGridX + 1, nHilightGridY + 1);
							oGridRect.Width = oHilightRect.Left - oGridRect.Left; oGridRect.Height = oHilightRect.Top - oGridRect.Top;
							Globals.Inst().GameEngine.RenderTexture2D(GraphicConstants.m_cGRID_RED, Rectangle.Empty, oGridRect,
								Vector2.Empty, 0, 0.3, false, Color.White.ToArgb());
						}
					}
				} // end if rendering dragging chassis

				// Render the Dragging Skin
				if (m_oDraggingSkin != null) {
					// A dragged skin never snaps. It is always a 50-pixel square at the mouse,
					// textured with the skin table's texture name for its DBSkinID.
					bPlaceable = false;

					if (!bPlaceable) {
						oGridRect = new Rectangle((int)Globals.Inst().GameEngine.MouseCursor.X, (int)Globals.Inst().GameEngine.MouseCursor.Y, m_cEDITOR_PAGE_WIDTH, m_cEDITOR_PAGE_WIDTH);
					}
					oTable = DSResourceManager.GetGlobalInstance().GetGobTable(GobConstants.m_cTABLE_SKINS);
					sString = ((string)oTable.FindValue(GobConstants.m_cCLMN_SKINID, m_oDraggingSkin.DBSkinID, GobConstants.m_cCLMN_SKINTEXTURENAME));

					Globals.Inst().GameEngine.RenderTexture2D(sString, Rectangle.Empty, oGridRect,
						Vector2.Empty, 0, 0, false, Color.White.ToArgb());					
				}

				// Render the ship statistics box in the lower right
				nStatsX = Globals.Inst().GameEngine.ScreenWidth * 0.8;
				nStatsY = Globals.Inst().GameEngine.ScreenHeight * 0.8;
				nStatsWidth = Globals.Inst().GameEngine.ScreenWidth * 0.18;
				nStatsHeight = Globals.Inst().GameEngine.ScreenHeight * 0.1;
				nBorderX = Globals.Inst().GameEngine.ScreenWidth * 0.003;
				nBorderY = Globals.Inst().GameEngine.ScreenHeight * 0.003;
				nMass = 0;
				nThrust = 0;
				Globals.Inst().GameEngine.RenderRect2D(new Rectangle((int)(nStatsX - nBorderX), (int)(nStatsY - nBorderY), (int)(nStatsWidth + nBorderX * 2), (int)(nStatsHeight + nBorderY * 2)),
					Color.Black.ToArgb(), 0.5);
				Globals.Inst().GameEngine.RenderRect2D(new Rectangle((int)nStatsX, (int)nStatsY, (int)nStatsWidth, (int)nStatsHeight), Color.Gray.ToArgb(), 0.7);
				nMass = Globals.Inst().OurShip.GetPropertyTotal(enumEntProperties.Structure_Mass);
				Globals.Inst().GameEngine.RenderText(nStatsX + nStatsWidth * 0.05, nStatsY + nStatsHeight * 0.05, Color.White, "Mass: " + nMass.ToString("0") + " tons");
				nThrust = Globals.Inst().OurShip.GetPropertyTotal(enumEntProperties.Movement_LinearThrust_Max);
				// Thrust per ton: 500 thrust on a 250-ton ship shows 2 per s.
				nThrust /= nMass;
				Globals.Inst().GameEngine.RenderText(nStatsX + nStatsWidth * 0.05, nStatsY + nStatsHeight * 0.05 + 20, Color.White, "Thrust: " + nThrust.ToString("0") + " per s");

				// If they are hovering over a module or chassis render the hover
				if (!Globals.Inst().IAmTheServer && m_bHaveStartedHovering && m_oCurrentMouseHoverPart != null) {
					vLoc = new Vector2((int)m_vMouseHoverPoint.X, (int)m_vMouseHoverPoint.Y);
					if (Globals.ObjectIsModule(m_oCurrentMouseHoverPart)) {
						((Module)m_oCurrentMouseHoverPart).HoverRender3D();
					} else if (Globals.ObjectIsChassis(m_oCurrentMouseHoverPart)) {
						((Chassis)m_oCurrentMouseHoverPart).HoverRender3D();
					}
				}

				if (m_bDebug_Debug) {
					// Debug readout of the cell under the mouse for the active tab. On the chassis
					// and module tabs, an X below -11 is treated as off the ship grid and replaced
					// by inventory coordinates; the skins tab shows only the inventory row.
					nMX = 0; nMY = 0;
					if (m_nCurrentInEditorDisplay == enumEditorObject.Chassis) {
						nMX = CGetEntityGridX(Globals.Inst().GameEngine.MouseCursor);
						nMY = CGetEntityGridY(Globals.Inst().GameEngine.MouseCursor);
						if (nMX < -11) {
							nMX = CGetUnassignedGridX(Globals.Inst().GameEngine.MouseCursor);
							nMY = CGetUnassignedGridY(Globals.Inst().GameEngine.MouseCursor);
						}
					} else if (m_nCurrentInEditorDisplay == enumEditorObject.Modules) {
						nMX = MGetEntityGridX(null, Globals.Inst().GameEngine.MouseCursor);
						nMY = MGetEntityGridY(null, Globals.Inst().GameEngine.MouseCursor);
						if (nMX < -11) {
							nMX = MGetUnassignedGridX(Globals.Inst().GameEngine.MouseCursor);
							nMY = MGetUnassignedGridY(Globals.Inst().GameEngine.MouseCursor);
						}
					} else if (m_nCurrentInEditorDisplay == enumEditorObject.Skins) {
						nMX = 0; nMY = SGetUnassignedGridY(Globals.Inst().GameEngine.MouseCursor);
					}
					Globals.Inst().GameEngine.RenderText(0, 100, Color.White, "Grid: (" + nMX + "," + nMY + ")");
				}
			} catch (Exception err) {
				DSMisc.ShowErrors(err);
			}
		} // RenderEditor

		/// <summary>
		/// Draws the fixed editor frame: tab headers, a bordered shipyard with its grid, the
		/// bordered inventory box with its grid (none on the skins tab), four page arrows, and the
		/// current page number. The rectangles come from the same helpers DIMouseDown uses for hit
		/// tests, so what is drawn and what is clickable stay aligned.
		/// </summary>
		private void RenderBasicEditorScreen()
		{
			Rectangle oRect = Rectangle.Empty;
			Rectangle oBorderRect = Rectangle.Empty;
			Rectangle oInvRect = Rectangle.Empty;
			Rectangle oTextArea = Rectangle.Empty;
			Color oColor = Color.White;
			int nCurPage = 0;
			int nBaseY = 8;
			int nCutOut = 0;
			int nSpacer = 0;
			int nInvGridWidth = 0, nInvGridHeight = 0, nTemp3 = 0, nTemp4 = 0;
			int nShipWidth = 0, nShipHeight = 0;
			string sGraphicKey = "";
			string sTabName = "";

			// Background will have already been rendered
			
			// Draw the extra information
			oInvRect = GetInvGridDetails(m_nCurrentInEditorDisplay, ref nInvGridWidth, ref nInvGridHeight, ref nTemp3, ref nTemp4);
			nCutOut = oInvRect.Right - GobConstants.m_cBORDER_GRAY_RIGHTSIZE;
			// Returns the shipyard rectangle and fills in tile counts and tile size; the tile size
			// is what RenderGrid needs below.
			oTextArea = GetShipGridDetails(ref nInvGridWidth, ref nInvGridHeight, ref nShipWidth, ref nShipHeight);

			// Render the tabs
			for (int i = 0; i < m_cNUMBEROFTABS; i++) {
				oRect = GetTabRect(i, ref sTabName);
				Globals.Inst().GameEngine.RenderTexture2D(GobConstants.m_cEDITOR_TAB, Rectangle.Empty, oRect,
					Rectangle.Empty, Vector2.Empty, 0, 0, false, Color.White.ToArgb());
				Globals.Inst().GameEngine.RenderText(oRect.X + 32, oRect.Y + 5, Color.Black, sTabName);
			}

			// Draw the Shipyard
			oBorderRect = new Rectangle(oTextArea.X - GobConstants.m_cBORDER_GRAY_LEFTSIZE, oTextArea.Y - GobConstants.m_cBORDER_GRAY_TOPSIZE,
				oTextArea.Width + GobConstants.m_cBORDER_GRAY_LEFTSIZE + GobConstants.m_cBORDER_GRAY_RIGHTSIZE, oTextArea.Height + GobConstants.m_cBORDER_GRAY_TOPSIZE +
				GobConstants.m_cBORDER_GRAY_BOTTOMSIZE);
			Globals.Inst().GameEngine.RenderBorder(oBorderRect, GobConstants.m_cBORDER_GRAY);
			RenderGrid(GraphicConstants.m_cGOB_GRAPHICS_GRID, oTextArea.X, oTextArea.Y, oTextArea.Width, oTextArea.Height, nShipWidth, nShipHeight);

			// Draw the Unassigned Area
			oBorderRect = new Rectangle(oInvRect.X - GobConstants.m_cBORDER_GRAY_LEFTSIZE, oInvRect.Y - GobConstants.m_cBORDER_GRAY_TOPSIZE,
				oInvRect.Width + GobConstants.m_cBORDER_GRAY_LEFTSIZE + GobConstants.m_cBORDER_GRAY_RIGHTSIZE, oInvRect.Height + GobConstants.m_cBORDER_GRAY_TOPSIZE +
				GobConstants.m_cBORDER_GRAY_BOTTOMSIZE);
			Globals.Inst().GameEngine.RenderBorder(oBorderRect, GobConstants.m_cBORDER_GRAY);
			if (m_nCurrentInEditorDisplay != enumEditorObject.Skins) {
				RenderGrid(GraphicConstants.m_cGOB_GRAPHICS_GRID, oInvRect.X, oInvRect.Y, oInvRect.Width, oInvRect.Height, nTemp3, nTemp4);
			}

			// Splits the space left after four arrows into five equal gaps: a 200-pixel box with
			// 32-pixel arrows gives (200 - 128) / 5 = 14.
			nSpacer = (int)((oInvRect.Width - GobConstants.m_cEDITOR_ARROWWIDTH * 4) / 5.0);
			oRect = new Rectangle(nBaseY + GobConstants.m_cBORDER_GRAY_LEFTSIZE + nSpacer, Globals.Inst().GameEngine.ScreenHeight -
				nBaseY - GobConstants.m_cBORDER_GRAY_BOTTOMSIZE - 23 - 5, 0, 0);
			if ((int)m_nCurrentInEditorDisplay == (int)enumEditorObject.Chassis) {
				nCurPage = m_nChassisPage;
			} else if (m_nCurrentInEditorDisplay == enumEditorObject.Modules) {
				nCurPage = m_nModulePage;
			} else if (m_nCurrentInEditorDisplay == enumEditorObject.Skins) {
				nCurPage = m_nSkinPage;
			} else {
				nCurPage = 0;
			}
			for (int i = 0; i < 4; i++) {
				oRect = GetArrowRect(i, ref sGraphicKey);
				if (oRect.Contains((int)Globals.Inst().GameEngine.MouseCursor.X, (int)Globals.Inst().GameEngine.MouseCursor.Y)) {
					oColor = Color.LightBlue;
				} else {
					oColor = Color.White;
				}	
				// On page zero the two back arrows are grayed, because DIMouseDown ignores them
				// there.
				if (nCurPage == 0) {
					if (i == 0 || i == 1) { // The 10 page flipper and 1 page flipper
						oColor = Color.Gray;
						oColor = Color.Gray;
					}
				}
				Globals.Inst().GameEngine.RenderTexture2D(sGraphicKey, Rectangle.Empty, oRect, Rectangle.Empty, Vector2.Empty, 0, 0, false, oColor.ToArgb());
			}
			// Draw the current page
			if (nCurPage > 0) {
				// The page number appears only above page zero.
				Globals.Inst().GameEngine.RenderText(oInvRect.X, oInvRect.Y - 21, Color.White, "Page " + nCurPage);
			}
		} // RenderBasicEditorScreen

		/// <summary>
		/// Lays out the inventory box on the left: inset 8 pixels plus the border, a quarter of the
		/// screen wide, and the full height less margins. Tile size comes from
		/// m_nCurrentInEditorDisplay: 15 for chassis, 30 for modules. The box is then trimmed to
		/// whole tiles, so 200 pixels of 30-pixel tiles become 6 tiles and 180 pixels. For skins it
		/// is one column of 25-pixel rows with 5-pixel gaps, and a 500-pixel box holds (500 - 5) /
		/// 30 = 16 rows.
		/// </summary>
		private Rectangle GetInvGridDetails(enumEditorObject nGridType, ref int nNumTilesWide, ref int nNumTilesHigh, ref int nGridTileSizeX, ref int nGridTileSizeY)
		{
			int nBaseY = 8; // Baseline and XStartPt
			int nGridWidth = (int)(Globals.Inst().GameEngine.ScreenWidth * 0.25f);
			Rectangle oRect = Rectangle.Empty;

			oRect = new Rectangle(nBaseY + GobConstants.m_cBORDER_GRAY_LEFTSIZE, nBaseY + GobConstants.m_cBORDER_GRAY_TOPSIZE, nGridWidth, Globals.Inst().GameEngine.ScreenHeight - nBaseY * 2 -
				GobConstants.m_cBORDER_GRAY_TOPSIZE - GobConstants.m_cBORDER_GRAY_BOTTOMSIZE);
			if ((int)m_nCurrentInEditorDisplay == (int)enumEditorObject.Chassis) {
				nGridTileSizeX = 15;
				nGridTileSizeY = 15;
			} else if (m_nCurrentInEditorDisplay == enumEditorObject.Modules) {
				nGridTileSizeX = 30;
				nGridTileSizeY = 30;
			} else if (m_nCurrentInEditorDisplay == enumEditorObject.Skins) {
				// Skins use 150 for the box width; the X tile size returned to callers is changed
				// to 120 below.
				nGridTileSizeX = 150;
				nGridTileSizeY = 25;
			}
			if (m_nCurrentInEditorDisplay != enumEditorObject.Skins) {
				nNumTilesWide = (int)(oRect.Width / (double)nGridTileSizeX);
				nNumTilesHigh = (int)(oRect.Height / (double)nGridTileSizeY);
				oRect.Width = nNumTilesWide * nGridTileSizeX;
				oRect.Height = nNumTilesHigh * nGridTileSizeY;
			} else {
				int nSpacer = 5; // Used to alter rendering of Skins table, and Skins only
				nNumTilesWide = 1;
				nNumTilesHigh = (oRect.Height - nSpacer) / (nGridTileSizeY + nSpacer);
				oRect.Width = nNumTilesWide * nGridTileSizeX;
				// Set after the box is sized, so callers get 120 as the skin row width while the
				// box stays 150 wide.
				nGridTileSizeX = 120;
			}
			return oRect;
		} // GetInvGridDetails

		/// <summary>
		/// Lays out the shipyard to the right of the inventory box, 58 pixels plus the border from
		/// the top and 30 plus the border from the bottom, with 25-pixel tiles. Tile counts are
		/// forced odd so one tile sits in the middle as cell (0, 0); 16 becomes 15. The rectangle
		/// is trimmed to whole tiles. The inventory call writes the ref outputs first, and they are
		/// overwritten here.
		/// </summary>
		private Rectangle GetShipGridDetails(ref int nNumTilesWide, ref int nNumTilesHigh, ref int nGridTileSizeX, ref int nGridTileSizeY)
		{
			int nBaseY = 8; // Baseline and XStartPt
			int nCutOut = 0;
			int nBaseYForShipyard = nBaseY + 50;
			int nShipyardBottomMargin = nBaseY + 22;

			Rectangle oRect = Rectangle.Empty;
			Rectangle oInvRect = Rectangle.Empty;
			oInvRect = GetInvGridDetails(m_nCurrentInEditorDisplay, ref nNumTilesWide, ref nNumTilesHigh, ref nGridTileSizeX, ref nGridTileSizeY);
			nCutOut = oInvRect.Right - GobConstants.m_cBORDER_GRAY_RIGHTSIZE;

			oRect = new Rectangle(nCutOut + GobConstants.m_cBORDER_GRAY_LEFTSIZE, nBaseYForShipyard + GobConstants.m_cBORDER_GRAY_TOPSIZE, Globals.Inst().GameEngine.ScreenWidth - nBaseY - nCutOut - GobConstants.m_cBORDER_GRAY_LEFTSIZE -
				GobConstants.m_cBORDER_GRAY_RIGHTSIZE, Globals.Inst().GameEngine.ScreenHeight - nBaseYForShipyard - nShipyardBottomMargin - GobConstants.m_cBORDER_GRAY_TOPSIZE - GobConstants.m_cBORDER_GRAY_BOTTOMSIZE);
			nGridTileSizeX = 25;
			nGridTileSizeY = 25;
			nNumTilesWide = (int)(oRect.Width / (double)nGridTileSizeX);
			nNumTilesHigh = (int)(oRect.Height / (double)nGridTileSizeY);
			if (nNumTilesWide % 2 == 0) {
				nNumTilesWide = nNumTilesWide - 1;
			}
			if (nNumTilesHigh % 2 == 0) {
				nNumTilesHigh = nNumTilesHigh - 1;
			}
			oRect.Width = nNumTilesWide * nGridTileSizeX;
			oRect.Height = nNumTilesHigh * nGridTileSizeY;

			return oRect;
		} // GetShipGridDetails

		/// <summary>
		/// Page arrows 0 to 3 are double-left, left, right and double-right. Each is 32x23 pixels,
		/// on one row near the bottom of the inventory box, spaced by the same five-gap formula as
		/// RenderBasicEditorScreen.
		/// </summary>
		private Rectangle GetArrowRect(int nIndex, ref string sGraphicKey)
		{
			int nBaseY = 8; // Baseline and XStartPt
			int nSpacer = 0;
			int nTemp3 = 0, nTemp4 = 0, nTemp5 = 0, nTemp6 = 0;
			Rectangle oRect = Rectangle.Empty;
			Rectangle oInvRect = Rectangle.Empty;
			oInvRect = GetInvGridDetails(m_nCurrentInEditorDisplay, ref nTemp3, ref nTemp4, ref nTemp5, ref nTemp6);
			nSpacer = (int)((oInvRect.Width - GobConstants.m_cEDITOR_ARROWWIDTH * 4) / 5.0);

			oRect = new Rectangle(nBaseY + GobConstants.m_cBORDER_GRAY_LEFTSIZE + nSpacer + nIndex * (GobConstants.m_cEDITOR_ARROWWIDTH + nSpacer), Globals.Inst().GameEngine.ScreenHeight -
				nBaseY - GobConstants.m_cBORDER_GRAY_BOTTOMSIZE - 23 - 5, 32, 23);
			if (nIndex == 0) { // Dbl Left
				sGraphicKey = GobConstants.m_cEDITOR_ARROW_DBLLEFT;
			} else if (nIndex == 1) { // Left
				sGraphicKey = GobConstants.m_cEDITOR_ARROW_LEFT;
			} else if (nIndex == 2) { // Right
				sGraphicKey = GobConstants.m_cEDITOR_ARROW_RIGHT;
			} else if (nIndex == 3) { // Dbl Right
				sGraphicKey = GobConstants.m_cEDITOR_ARROW_DBLRIGHT;
			}
			return oRect;
		} // GetArrowRect

		/// <summary>
		/// Tabs start 80 pixels right of the inventory box and are 120x42 each. The tab for the
		/// current display sits at y 22 and the others at y 38, so the active tab is raised 16
		/// pixels.
		/// </summary>
		private Rectangle GetTabRect(int nIndex, ref string sText)
		{
			int nBaseMarginY = 22;
			int nSelectedTabY = 38;
			int nYStart = 0;
			int nXStart = 0;
			int nCutOut = 0;
			Rectangle oRect = Rectangle.Empty;
			Rectangle oTemp = Rectangle.Empty;
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0;
			oTemp = GetInvGridDetails(m_nCurrentInEditorDisplay, ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
			nCutOut = oTemp.Right - GobConstants.m_cBORDER_GRAY_RIGHTSIZE;

			nXStart = nCutOut + 80;
			if (((int)m_nCurrentInEditorDisplay == (int)enumEditorObject.Chassis && nIndex == 0) ||
					(m_nCurrentInEditorDisplay == enumEditorObject.Modules && nIndex == 1) ||
					(m_nCurrentInEditorDisplay == enumEditorObject.Skins && nIndex == 2)) {
				nYStart = nBaseMarginY;
			} else {
				nYStart = nSelectedTabY;
			}
			if (nIndex == 0) {
				sText = "CHASSIS";
			} else if (nIndex == 1) {
				sText = "MODULES";
			} else if (nIndex == 2) {
				sText = "   SKINS   ";
			}
			oRect = new Rectangle(nXStart + 120 * nIndex, nYStart, 120, 42);
			return oRect;
		} // GetTabRect

		/// <summary>
		/// Base settings for editor drawing: the current view rectangle and zoom, centered on our
		/// ship, with the Editor screen and the Chassis display. Callers change the fields they
		/// need afterwards.
		/// </summary>
		private RenderSettings GetBasicEditorRenderSettings(enumRenderType oRenderType)
		{
			RenderSettings oRenderSettings = new RenderSettings(m_oAreaToDrawAt, Globals.Inst().OurShip, new Vector2(), m_nCurrentZoom,
				oRenderType, enumEditorObject.Chassis, enumGameScreen.Editor, 0, Color.White);
			return oRenderSettings;
		} // GetBasicEditorRenderSettings

		/// <summary>
		/// Tiles a grid texture that covers three by three tiles, at 50 texture pixels per tile,
		/// over the area. Full blocks use the texture minus a 2-pixel edge. The last column block
		/// crops from the left to the tiles still needed: with 7 columns, the block at 6 has one
		/// tile left, so its source starts at (3 - 1) * 50 - 1 = 99 and its target is one tile
		/// wide. The first row block is always full height; a later last block crops from the top
		/// the same way.
		/// </summary>
		private void RenderGrid(string sTextureKey, double nXStart, double nYStart, double nWidth, double nHeight, long nGridWidth, long nGridHeight)
		{
			Rectangle oActualRect = new Rectangle(0, 0, 0, 0);
			Rectangle oBlitOnRect = new Rectangle(0, 0, 0, 0);
			LoadedTexture oLoadedTexture = null;
			int nPitchX, nPitchY, nBX, nBY, nCountX, nCountY;
			oLoadedTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sTextureKey);

			nBX = (int)(nXStart); nBY = (int)(nYStart);
			nPitchX = (int)(nGridWidth); nPitchY = (int)(nGridHeight);
			nCountX = (int)((double)nWidth / nGridWidth); nCountY = (int)((double)nHeight / nGridHeight);
			for (long nCurCountX = 0; nCurCountX < nCountX; nCurCountX += 3) { // Each grid texture covers three tiles
				if (nCurCountX + 3 >= nCountX) {
					oActualRect.X = (int)((3 - (nCountX - nCurCountX)) * 50d) - 1;
					oActualRect.Width = (int)(oLoadedTexture.Size.X - oActualRect.Left) + 1;
					oBlitOnRect.X = (int)(nBX + nCurCountX * nPitchX);
					oBlitOnRect.Width = (int)((nCountX - nCurCountX) * nPitchX);
				} else {
					if (nCurCountX == 0) {
						oActualRect.X = 0;
						oActualRect.Width = (int)(oLoadedTexture.Size.X - 2);
						oBlitOnRect.X = (int)(nBX);
						oBlitOnRect.Width = (int)((double)nPitchX * 3);
					} else {
						oActualRect.X = 0;
						oActualRect.Width = (int)oLoadedTexture.Size.X - 2;
						oBlitOnRect.X = (int)(nBX + nCurCountX * nPitchX);
						oBlitOnRect.Width = (int)((double)nPitchX * 3);
					}
				}
				for (long nCurCountY = 0; nCurCountY < nCountY; nCurCountY += 3) { // Lasagna, Number of Layers
					if (nCurCountY == 0) {
						oActualRect.Y = 0;
						oActualRect.Height = (int)(oLoadedTexture.Size.Y - (double)2);
						oBlitOnRect.Y = (nBY);
						oBlitOnRect.Height = (int)((double)nPitchY * 3);
					} else if (nCurCountY + 3 >= nCountY) {
						oActualRect.Y = (int)((3 - (nCountY - nCurCountY)) * 50d);
						oActualRect.Height = (int)(oLoadedTexture.Size.Y - oActualRect.Top);
						oBlitOnRect.Y = (int)(nBY + nCurCountY * nPitchY);
						oBlitOnRect.Height = (int)((nCountY - nCurCountY) * nPitchY);
					} else {
						oActualRect.Y = 0;
						oActualRect.Height = (int)oLoadedTexture.Size.Y - 2;
						oBlitOnRect.Y = (int)(nBY + nCurCountY * nPitchY);
						oBlitOnRect.Height = (int)((double)nPitchY * 3);
					}
					Globals.Inst().GameEngine.RenderTexture2D(GraphicConstants.m_cGOB_GRAPHICS_GRID, oActualRect, oBlitOnRect, new Vector2(), 0, 0, false, Color.White.ToArgb());
				}
			}
		} // RenderGrid
		#endregion Rendering Methods

		#region Add/Remove Entity Methods
		/// <summary>
		/// Creates nNumToAdd entities of the given type through Activator, so the type needs a
		/// public parameterless constructor. Each axis of velocity is GetRnd() * 100 - 50, the
		/// position falls anywhere on the board, and the entity is added to the zone flagged to be
		/// sent.
		/// </summary>
		private void SpawnNewEntitys(Zone oZone, long nNumToAdd, Type oNewType)
		{
			double nMaxVel = 100;
			Entity oNew = null;
			for (int i = 0; i < nNumToAdd; i++) {
				oNew = (Entity)Activator.CreateInstance(oNewType);
				oNew.Vel = new Vector2((float)(DSMisc.GetRnd() * nMaxVel - nMaxVel / 2.0), (float)(DSMisc.GetRnd() * nMaxVel - nMaxVel / 2.0));
				oNew.Pos = new Vector2((float)(DSMisc.GetRnd() * Width - Width / 2.0), (float)(DSMisc.GetRnd() * Height - Height / 2.0));
				oZone.AddEntity(this, oNew, true);
			}
		} // SpawnNewEntitys

		/// <summary>
		/// Late adds for an entity that is still remembered in m_oRemovedEntitys are ignored, so a
		/// stale message cannot bring it back.
		/// </summary>
		public void AddEntity(Entity oNewEntity, bool bNewEntityNeedsToBeResent)
		{
			if (!m_oRemovedEntitys.ContainsKey(oNewEntity.PKey)) {
				m_oZones.AddEntity(this, oNewEntity, bNewEntityNeedsToBeResent);
			}
		} // AddEntity

		/// <summary>
		/// Takes the entity out of the zone named by its MostUpToDateLoc, records it in the removed
		/// list, drops any pending updates for it, and announces the removal: the server to every
		/// player, a client to the host. The zone must exist in m_oZones.
		/// </summary>
		public void RemoveEntity(Entity oDelEntity)
		{
			DSNetworkPacket oPacket = null;
			Zone oZone = null;

			// For single player games, this should never happen.  RemoveEntity should never be called on your own ship
			if (oDelEntity == Globals.Inst().OurShip) {
				oZone = null;
			}

			// Remove the entity from the zone it is in
			oZone = m_oZones[oDelEntity.MostUpToDateLoc.ZoneID.ToString()];
			oZone.RemoveEntity(this, oDelEntity);
			// Restarts the age Advance uses to forget removed entities after 60 seconds.
			oDelEntity.TotalElapsedTime = 0;

			// Add it to the hidden list so we know not to process it again.  This is needed because objects might have been hit by this as well after it was 
			// already sent to someone else.  For example, missiles, when striking a ship they are deleted but other missles might still be striking it after this is deleted.  Then,
			// these other Removes will get called again (on the clients and everything) even after it is removed.  By having these in a free floating list it will check their existance
			if (!m_oRemovedEntitys.ContainsKey(oDelEntity.PKey)) {
				// Only the first removal adds an entry, so repeated removes keep the original
				// entry.
				m_oRemovedEntitys.Add(oDelEntity.PKey, oDelEntity);
			}

			// Double-make sure it is totally removed if it was a supermass
			if (oDelEntity.SuperMass) {
				oZone.RemoveEntity(this, oDelEntity);
			}

			// Pending updates are discarded, so a removed entity is not sent again after its
			// removal message.
			if (m_oEntitiesNeedingToBeSent_Full.ContainsKey(oDelEntity.PKey)) {
				m_oEntitiesNeedingToBeSent_Full.Remove(oDelEntity.PKey);
			}
			if (m_oEntitiesNeedingToBeSent_Lite.ContainsKey(oDelEntity.PKey)) {
				m_oEntitiesNeedingToBeSent_Lite.Remove(oDelEntity.PKey);
			}

			// Alert the net-component that this has been removed.  If you are the server, then just pass it on as is
			if (Globals.Inst().IAmTheServer) {
				oPacket = NetMsg.Pckt_RemoveEntity(oDelEntity);
				SendMsgOnToAllPlayersInSession(oPacket);
			} else {
				NetMsg.Send_RemoveEntity(Globals.Inst().Network, Globals.Inst().Network.PlayerWhoIsHost, oDelEntity);
			}
		} // RemoveEntity
		#endregion Add/Remove Entity Methods

		#region Communications Methods
		/// <summary>
		/// Looks the guid up across every zone through the Zones collection.
		/// </summary>
		public Entity GetEntity(string sEntityGuid)
		{
			return m_oZones.GetEntity(sEntityGuid);
		} // GetEntity

		/// <summary>
		/// Zones are keyed by ZoneID as a string, and the entity's MostUpToDateLoc chooses the
		/// zone.
		/// </summary>
		public Entitys GetEntitysInMyZone(Entity oEntity)
		{
			return this.Zones[oEntity.MostUpToDateLoc.ZoneID.ToString()].Entitys;
		} // GetEntitysInMyZone

		/// <summary>
		/// Queues an entity for the next flush in Advance. A key already queued in that list is
		/// skipped, so an entity goes out at most once per list per flush; full and lite updates
		/// use separate lists.
		/// </summary>
		public void TransmitEntity(Entity oEntity, bool bFullUpdate)
		{
			if (bFullUpdate) {
				if (!m_oEntitiesNeedingToBeSent_Full.ContainsKey(oEntity.PKey)) {
					m_oEntitiesNeedingToBeSent_Full.Add(this, oEntity, false);
				}
			} else {
				if (!m_oEntitiesNeedingToBeSent_Lite.ContainsKey(oEntity.PKey)) {
					m_oEntitiesNeedingToBeSent_Lite.Add(this, oEntity, false);
				}
			}
		} // TransmitEntity

		/// <summary>
		/// Zone moves are handled entirely by the Zones collection.
		/// </summary>
		public void ChangeZone(Entity oEntity)
		{
			m_oZones.ChangeZone(this, oEntity);
		} // ChangeZone

		/// <summary>
		/// Adds under the same lock that SendMsgOnToAllPlayersInSession uses for its clone, so a
		/// broadcast snapshot is taken either before or after the add.
		/// </summary>
		public void AddPlayer(DSNetworkPlayer oNewPlayer)
		{
			if (m_oAlertManager != null) {
				m_oAlertManager.AddMessage("Player " + oNewPlayer.Name + " has joined the game.");
			}

			lock (m_oNetworkPlayers) {
				m_oNetworkPlayers.Add(oNewPlayer.SocketID, oNewPlayer);
			}
		} // AddPlayer

		/// <summary>
		/// Takes every entity owned by the leaving socket out of every zone, then drops the player.
		/// Entities are removed straight from their zone, not through RemoveEntity, so no removal
		/// message is sent and nothing is added to the removed list.
		/// </summary>
		public void RemovePlayer(DSNetworkPlayer oPlayerToRemove)
		{
			Entity oEntity = null;
			
			if (m_oAlertManager != null) {
				m_oAlertManager.AddMessage("Player " + oPlayerToRemove.Name + " has left the game.");
			}

			// Remove all the entitys belonging to them - Search all zones
			foreach (Zone oZone in Zones.Values) {
				// After a removal the index steps back so the entity that moves into slot i is
				// not skipped.
				for (int i = 0; i < oZone.Entitys.Count; i++)
				{
					oEntity = oZone.Entitys.Values[i];
					if (oEntity.OwnerSocketID == oPlayerToRemove.SocketID) {
						oZone.RemoveEntity(this, oEntity);
						i--;
					}
				}
			}
			
			// Remove the player
			lock(m_oNetworkPlayers) {
				m_oNetworkPlayers.Remove(oPlayerToRemove.SocketID);
			}
		} // RemovePlayer

		/// <summary>
		/// Returns an empty string when the engine does not know the socket id.
		/// </summary>
		public string GetPlayerName(long nSocketID)
		{
			DSNetworkPlayer oPlayer = null;
			string sClientName = "";
			oPlayer = Globals.Inst().GameEngine.DirectPlay.GetPlayer(nSocketID);
			if (oPlayer != null) {
				sClientName = oPlayer.Name;
			}

			return sClientName;
		} // GetPlayerName
		#endregion Communications Methods

		#region Session Creation and En/De-Code Methods
		/// <summary>
		/// Builds a new ship, owned by our socket when there is a local player, with each
		/// coordinate between -2000 and 2000, in the first zone (so at least one zone must exist).
		/// One of two fixed designs is chosen by DSMisc.GetRnd(0, 1). Each design is made of
		/// chassis placed with Globals.AddChassis and modules given either as a number or as a
		/// module type.
		/// </summary>
		public ComplexEntity GetStarterShip()
		{
			ComplexEntity oNewShip = null;
			int nStarterShip = 0;

			oNewShip = new ComplexEntity();
			if (Globals.Inst().GameEngine.DirectPlay.Me != null) {
				oNewShip.OwnerSocketID = Globals.Inst().GameEngine.DirectPlay.Me.SocketID;
			}
			oNewShip.Pos = new Vector2(DSMisc.GetRnd(-2000, 2000), DSMisc.GetRnd(-2000, 2000));
			oNewShip.Location.ZoneID = Zones.Values[0].ZoneID;

			nStarterShip = DSMisc.GetRnd(0, 1);
			if (nStarterShip == 0) { // Basic Fighter
				Chassis oWing1 = null, oBody1 = null, oWing2 = null, oTail = null, oTopFloater = null;
				oWing1 = Globals.AddChassis(oNewShip, 1, -1, 1);
				Globals.AddModule(oNewShip, oWing1, 0, 1, -1);
				Globals.AddModule(oNewShip, oWing1, typeof(Radar), 1, 0); 
				oBody1 = Globals.AddChassis(oNewShip, 0, -2, 5);
				Globals.AddModule(oNewShip, oBody1, typeof(UrquanPlasmaLauncher), 1, 1);
				Globals.AddModule(oNewShip, oBody1, typeof(XMissileLauncher), 4, 0);
				oWing2 = Globals.AddChassis(oNewShip, 2, -1, -2);
				Globals.AddModule(oNewShip, oWing2, 1, 1, -1);
				oTail = Globals.AddChassis(oNewShip, 3, -4, 3);
				Globals.AddModule(oNewShip, oTail, 2, 1, -1);
				Globals.AddModule(oNewShip, oTail, 4, 1, -6);
				oTopFloater = Globals.AddChassis(oNewShip, 4, 2, 3);
				Globals.AddModule(oNewShip, oTopFloater, 2, 1, -1);
				Globals.AddModule(oNewShip, oTopFloater, 4, 1, -6);
			} else if (nStarterShip == 1) { // Advanced Fighter
				Chassis oTopFloater = null, oTopFloaterExt = null, oNose = null, oNoseWeapon = null;
				oTopFloater = Globals.AddChassis(oNewShip, 6, 0, 0);
				Globals.AddModule(oNewShip, oTopFloater, typeof(SpathiBUTTLauncher), 0, -1);
				Globals.AddModule(oNewShip, oTopFloater, typeof(SpathiPlasmaPelletLauncher), 0, 1);
				oTopFloaterExt = Globals.AddChassis(oNewShip, 7, -2, 2);
				Globals.AddModule(oNewShip, oTopFloaterExt, 3, 1, -1);
				Globals.AddChassis(oNewShip, 8, 1, 1);
				oNose = Globals.AddChassis(oNewShip, 9, 1, -1);
				Globals.AddModule(oNewShip, oNose, typeof(Radar), 1, -1);
				oNoseWeapon = Globals.AddChassis(oNewShip, 10, -1, -1);
				Globals.AddModule(oNewShip, oNoseWeapon, 0, 0, -1);
				oTopFloater = Globals.AddChassis(oNewShip, 11, 0, -1);
				Globals.AddModule(oNewShip, oTopFloater, 5, 0, -2);
			}

			return oNewShip;
		} // GetStarterShip

		/// <summary>
		/// Server-side universe setup. A zone count from DSMisc.GetRnd(5, 20) is laid out on a map
		/// around the origin. Each zone is seeded with five Asteroid, five RedAsteroid and one
		/// Shagot, plus, on some rolls, five more Vux or Shagot. Zones are then linked in two
		/// passes so that every zone ends with at least one portal.
		/// </summary>
		public void SpawnNewUniverse()
		{
			Zones oNearestZones = null;
			Zone oTemp = null;
			double nTheta = 0;
			double nDist = 0;
			int nLinkWith = 0;
			int nNumOfZones = DSMisc.GetRnd(5, 20);
			for (int i = 1; i <= nNumOfZones; i++) {
				oTemp = new Zone();
				nTheta = DSMisc.GetRnd() * Math.PI * 2;
				nDist = DSMisc.GetRnd() * 300;
				// Zone map position comes from a random angle and a distance of up to 300.
				oTemp.X = Math.Cos(nTheta) * nDist;
				oTemp.Y = Math.Sin(nTheta) * nDist;
				oTemp.Name = "Zone 1-" + i;
				SpawnNewEntitys(oTemp, 5, typeof(Asteroid));
				SpawnNewEntitys(oTemp, 5, typeof(RedAsteroid));						
				// A roll of 0 adds five Vux, 1 adds five Shagot, and any other value adds none.
				nLinkWith = DSMisc.GetRnd(0, 4);
				if (nLinkWith == 0) {
					SpawnNewEntitys(oTemp, 5, typeof(Vux));
				} else if (nLinkWith == 1) {
					SpawnNewEntitys(oTemp, 5, typeof(Shagot));
				}
				SpawnNewEntitys(oTemp, 1, typeof(Shagot));
				m_oZones.Add(oTemp);
			}
			// Link Zones Together, some at random
			foreach (Zone oTemp1 in m_oZones.Values) {
				// First pass: each zone, on a coin flip, links to its single nearest zone. A link
				// puts a portal in both zones, so later zones may already have one.
				if (DSMisc.GetRnd(0, 1) == 1) {
					oNearestZones = m_oZones.GetClosestZones(oTemp1, 1);
					foreach (Zone oTemp3 in oNearestZones.Values) {
						LinkTwoZones(oTemp1, oTemp3);
					}
				}
			}
			// Then make sure every zone has at least one portal
			foreach (Zone oTemp1 in m_oZones.Values) {
				// Second pass: any zone still without a portal links to one to three of its
				// nearest zones.
				if (oTemp1.GetPortalCount() == 0) {
					nLinkWith = DSMisc.GetRnd(1, 3); oNearestZones = m_oZones.GetClosestZones(oTemp1, nLinkWith);
					foreach (Zone oTemp3 in oNearestZones.Values) {
						LinkTwoZones(oTemp1, oTemp3);
					}
				}
			}
		} // SpawnNewUniverse

		/// <summary>
		/// Creates a linked pair of portals, each at a random spot on the board in its own zone and
		/// pointing at the other's PKeyObject, so travel works in both directions. They are added
		/// without the resend flag.
		/// </summary>
		private void LinkTwoZones(Zone oZone1, Zone oZone2)
		{
			Portal oPortal1 = null;
			Portal oPortal2 = null;
			oPortal1 = new Portal();
			oPortal1.Location = new Location();
			oPortal1.Location.Pos = new Vector2((float)DSMisc.GetRnd(-Width / 2.0, Width / 2.0), (float)DSMisc.GetRnd(-Height / 2.0, Height / 2.0));
			oPortal2 = new Portal();
			oPortal2.Location = new Location();
			oPortal2.Location.Pos = new Vector2((float)DSMisc.GetRnd(-Width / 2.0, Width / 2.0), (float)DSMisc.GetRnd(-Height / 2.0, Height / 2.0));
			oPortal1.LinkedPortalEntityID = oPortal2.PKeyObject;
			oPortal2.LinkedPortalEntityID = oPortal1.PKeyObject;
			oZone1.AddEntity(this, oPortal1, false);
			oZone2.AddEntity(this, oPortal2, false);
		} // LinkTwoZones

		/// <summary>
		/// Places markers around the edge of the board 400 units apart (6000 / 15): 16 along the
		/// top and bottom including the corners, and 14 along each side without them. Width and
		/// Height are both 6000, so the four edges meet at the corners.
		/// </summary>
		private void AddBecons(Zone oZone)
		{
			Becon oNew = null;
			int nNumOfBecons = 15;
			float nDiffWidth = (float)Width / nNumOfBecons;
			float nDiffHeight = (float)Height / nNumOfBecons;
			for (int i = 0; i <= nNumOfBecons; i++) {
				oNew = new Becon();
				oNew.Pos = new Vector2((float)-Width / 2f + i * nDiffWidth, (float)-Width / 2f);
				oZone.AddEntity(this, oNew, false);
				oNew = new Becon();
				oNew.Pos = new Vector2((float)-Width / 2f + i * nDiffWidth, (float)Width / 2f);
				oZone.AddEntity(this, oNew, false);
			}
			for (int i = 1; i < nNumOfBecons; i++) {
				oNew = new Becon();
				oNew.Pos = new Vector2((float)-Height / 2f, (float)-Height / 2f + i * nDiffHeight);
				oZone.AddEntity(this, oNew, false);
				oNew = new Becon();
				oNew.Pos = new Vector2((float)Height / 2f, (float)-Height / 2f + i * nDiffHeight);
				oZone.AddEntity(this, oNew, false);
			}
		} // AddBecons

		/// <summary>
		/// Writes the session name, pause flag and GUID into slots 0, 2 and 4. DeSerialize reads
		/// the same slots, so the numbers must stay paired.
		/// </summary>
		public string Serialize()
		{
			string sString = "";
			DSSerialize oSerial = new DSSerialize();
			oSerial.Set(0, m_sSessionName);
			oSerial.Set(2, m_bDebug_Pause); 
			oSerial.Set(4, m_sGUID);
			sString = oSerial.Serialize(1);

			return sString;
		} // Serialize

		/// <summary>
		/// Restores the name and pause flag. The GUID is read only when the reported extent is at
		/// least 1, so a shorter string keeps the GUID made by the constructor.
		/// </summary>
		public void DeSerialize(string sSession)
		{
			DSSerialize oSerial = new DSSerialize();
			int nExtent = 0;
			oSerial.DeSerialize(sSession, ref nExtent);
			m_sSessionName = oSerial.GetString(0);
			m_bDebug_Pause = oSerial.GetBool(2);
			// Older versions might not have the rest of it
			if (nExtent >= 1) {
				m_sGUID = oSerial.GetString(4);
			}
		} // DeSerialize
		#endregion Session Creation and En/De-Code Methods

		#region Support Methods
		/// <summary>
		/// Screen point = center of the draw area + (world point - (centered entity + offset)) *
		/// zoom, with no Y flip. With an 800x600 area at (0, 0), the entity at (100, 50) and zoom
		/// 0.5, world (300, 50) maps to (400 + 100, 300 + 0) = (500, 300).
		/// </summary>
		public Vector2 ConvertWorldPtToScreenPt(RenderSettings oRenderSettings, Vector2 vWorldPt)
		{
			Vector2 vReturn = Vector2.Empty;
			Vector2 vCenterPlusOffset, vCenterScreenPt;
			
			vCenterPlusOffset = new Vector2((float)(oRenderSettings.EntityToCenterOn.Pos.X + oRenderSettings.EntityOffset.X),
				(float)(oRenderSettings.EntityToCenterOn.Pos.Y + oRenderSettings.EntityOffset.Y));
			Rectangle oEntireScreen = oRenderSettings.AreaToDrawAt;
			vCenterScreenPt = new Vector2(oEntireScreen.Left + oRenderSettings.AreaToDrawAt.Width / 2f,
				oRenderSettings.AreaToDrawAt.Top + oRenderSettings.AreaToDrawAt.Height / 2f);
			vReturn = new Vector2((float)(vCenterScreenPt.X + (vWorldPt.X - vCenterPlusOffset.X) * oRenderSettings.ZoomLevel),
				(float)(vCenterScreenPt.Y + (vWorldPt.Y - vCenterPlusOffset.Y) * oRenderSettings.ZoomLevel));
			return vReturn;
		} // ConvertWorldPtToScreenPt

		/// <summary>
		/// Maps a screen point back to world space. Unlike ConvertWorldPtToScreenPt, it shifts the
		/// screen center up and left by half of m_cGRID_WIDTH and m_cGRID_HEIGHT and flips Y, so
		/// moving up the screen raises world Y.
		/// </summary>
		public Vector2 ConvertScreenPtToWorldPt(Rectangle oAreaToDrawAt, Entity oEntityToCenterOn, Vector2 vEntityOffset, Vector2 vScreenPt, double nZoomLevel)
		{
			Vector2 vReturn = Vector2.Empty;
			Vector2 vCenterPlusOffset, vCenterScreenPt;

			vCenterPlusOffset = new Vector2((float)(oEntityToCenterOn.Pos.X + vEntityOffset.X),
				(float)(oEntityToCenterOn.Pos.Y + vEntityOffset.Y));
			vCenterScreenPt = new Vector2(oAreaToDrawAt.Left + oAreaToDrawAt.Width / 2f - GraphicConstants.m_cGRID_WIDTH / 2f,
				oAreaToDrawAt.Top + oAreaToDrawAt.Height / 2f - GraphicConstants.m_cGRID_HEIGHT / 2f);

			vReturn = new Vector2((float)((vScreenPt.X - vCenterScreenPt.X) / nZoomLevel + vCenterPlusOffset.X),
				(float)((vCenterScreenPt.Y - vScreenPt.Y) / nZoomLevel + vCenterPlusOffset.Y));
			return vReturn;
		} // ConvertScreenPtToWorldPt

		/// <summary>
		/// Runs the cheat-code check first, then shows the message locally whether or not a code
		/// consumed it. The return value is the code check's verdict, which DIKeyboardKeyDown uses
		/// to decide whether to send the text to the host. A sound plays only when there is a
		/// sending player.
		/// </summary>
		public bool AddChatMsg(DSNetworkPlayer oSendingPlayer, string sMessage)
		{
			bool bValid = true;
			bValid = CheckForCheatCodes(sMessage);

			if (m_oAlertManager != null) {
				// Play a sound when someone else is talking to you
				if (oSendingPlayer != null) {
					m_oAlertManager.AddMessage(oSendingPlayer.Name + ": " + sMessage);
					Globals.PlaySound(SoundConstants.m_cNEWMSG, null);
				} else {
					m_oAlertManager.AddMessage(sMessage);
				}
			}
			return bValid;
		} // AddChatMsg

		/// <summary>
		/// Sends the packet to every player in a snapshot of the list. Cloning under the lock stops
		/// add and remove calls from changing the list mid-loop, without holding the lock during
		/// the network sends.
		/// </summary>
		public void SendMsgOnToAllPlayersInSession(DSNetworkPacket oPacket)
		{
			DSNetworkPlayer oPlayer = null;
			DSSortedList oNetworkPlayers = null;

			lock (m_oNetworkPlayers) {
				oNetworkPlayers = m_oNetworkPlayers.Clone();
			}
			for (int i = 0; i < oNetworkPlayers.Count; i++) {
				oPlayer = (DSNetworkPlayer)oNetworkPlayers.GetByIndex(i);
				Globals.Inst().GameEngine.DirectPlay.SendMsg(oPlayer, oPacket);
			}			
		} // SendMsgOnToAllPlayersInSession

		/// <summary>
		/// Handles chat commands by exact, case-sensitive match; commands with arguments need the
		/// space after the name. The result says whether the text should still go to the host. It
		/// is false for local-only commands such as +Debug, +FPS, +Respawn or +Loot, and true for
		/// ones such as +Pause, +KillAll or +WaveOn. For +AddAst and +AddRed it is true only when
		/// the count is accepted. Spawning commands act only on the server.
		/// </summary>
		public bool CheckForCheatCodes(string sMessage)
		{
			ComplexEntity oNewShip = null;
			bool bValid = true;

			if (sMessage == "+Debug") {
				bValid = false;
				m_bDebug_Debug = !m_bDebug_Debug;
			} else if (sMessage == "+FPS") {
				bValid = false;
				m_bDebug_FPS = !m_bDebug_FPS;
			} else if (sMessage == "+Locs") {
				bValid = false;
				m_bDebug_Locs = !m_bDebug_Locs;
			} else if (sMessage == "+Collide") {
				bValid = false;
				m_bDebug_Collide = !m_bDebug_Collide;
			} else if (sMessage == "+NoAI") {
				bValid = true;
				m_bDebug_NoAI = !m_bDebug_NoAI;
			} else if (sMessage == "+Pause") {
				bValid = true;
				m_bDebug_Pause = !m_bDebug_Pause;
			} else if (sMessage == "+Respawn") {
				bValid = false;
				// Respawn: the old ship is released to no owner, so Advance may later forget it
				// once removed; it stops picking up items and fades out. Its state is sent to the
				// host, then a new starter ship is added, made ours in Globals and the profile,
				// and sent as well.
				Globals.Inst().OurShip.OwnerSocketID = MiscConstants.m_cNOSOCKETIDASSIGNED;
				Globals.Inst().OurShip.CanPickUpItems = false;
				Globals.Inst().OurShip.StartFadeout(3);

				// Send Down the Dead Ship Information
				NetMsg.Send_EntityUpdate(Globals.Inst().GameEngine.DirectPlay, Globals.Inst().GameEngine.DirectPlay.PlayerWhoIsHost, this, Globals.Inst().OurShip);

				// Create the Ship and Send its data
				oNewShip = GetStarterShip();
				Globals.Inst().MyZone.AddEntity(this, oNewShip, true);
				Globals.Inst().OurShip = oNewShip;
				Globals.Inst().Profile.OurShip = oNewShip;
				NetMsg.Send_EntityUpdate(Globals.Inst().GameEngine.DirectPlay, Globals.Inst().GameEngine.DirectPlay.PlayerWhoIsHost, this, oNewShip);

				AddChatMsg(null, "You have died!  Respawning.");

			} else if (sMessage.Length >= 8 && sMessage.Substring(0, 8) == "+AddExp ") {
				bValid = false;
				// A value of zero does nothing; otherwise the EXP is granted locally and reported
				// over the network.
				long nValue = DSMisc.TypeUtils.GetSafeLng(sMessage.Substring(8));
				if (nValue != 0) {
					GiveExpToEntity(Globals.Inst().OurShip, nValue);
					NetMsg.Send_EntityReceivesEXP(Globals.Inst().GameEngine.DirectPlay, Globals.Inst().OurShip, nValue);
				}
			} else if (sMessage.Length >= 5 && sMessage.Substring(0, 5) == "+HUD ") {
				bValid = false;
				long nValue = 0;
				string sTextNum = "";
				sTextNum = sMessage.Substring(5);
				// Sets the ship's base HUD level; anything that is not a number is reported back
				// in chat.
				if (DSMisc.IsNumber(sTextNum)) {
					nValue = Convert.ToInt32(sTextNum);
					Globals.Inst().OurShip.BaseHUDLevel = (int)nValue;
				} else {
					AddChatMsg(null, "<" + sTextNum + "> is not a valid number.");
				}
			} else if (sMessage.Length >= 11 && sMessage.Substring(0, 11) == "+AddShagot ") {
				long nValue = 0;
				string sTextNum = "";
				bValid = true;
				if (Globals.Inst().IAmTheServer) {
					sTextNum = sMessage.Substring(11);
					if (DSMisc.IsNumber(sTextNum)) {
						nValue = Convert.ToInt32(sTextNum);
						// Accepts 1 to 10, spawned into the first zone.
						if (nValue >= 1 && nValue <= 10) {
							SpawnNewEntitys(Zones.Values[0], nValue, typeof(Shagot));
						} else {
							AddChatMsg(null, "You can only add between 1 and 10 AIs.  You enetered <" + nValue + ">");
						}
					} else {
						AddChatMsg(null, "<" + sTextNum + "> is not a valid number.");
					}
				}
			} else if (sMessage.Length >= 8 && sMessage.Substring(0, 8) == "+AddVux ") {
				long nValue = 0;
				string sTextNum = "";
				bValid = true;
				if (Globals.Inst().IAmTheServer) {
					sTextNum = sMessage.Substring(8);
					if (DSMisc.IsNumber(sTextNum)) {
						nValue = Convert.ToInt32(sTextNum);
						if (nValue >= 1 && nValue <= 10) {
							SpawnNewEntitys(Zones.Values[0], nValue, typeof(Vux));
						} else {
							AddChatMsg(null, "You can only add between 1 and 10 AIs.  You enetered <" + nValue + ">");
						}
					} else {
						AddChatMsg(null, "<" + sTextNum + "> is not a valid number.");
					}
				}
			} else if (sMessage.Length >= 8 && sMessage.Substring(0, 8) == "+AddAst ") {
				long nValue = 0;
				string sTextNum = "";
				bValid = false;
				sTextNum = sMessage.Substring(8);
				if (DSMisc.IsNumber(sTextNum)) {
					nValue = Convert.ToInt32(sTextNum);
					// Accepts 1 to 400. bValid is true only for an accepted count, so a rejected
					// one is not passed on.
					if (nValue >= 1 && nValue <= 400) {
						bValid = true;
						if (Globals.Inst().IAmTheServer) {
							SpawnNewEntitys(Zones.Values[0], nValue, typeof(Asteroid));
						}
					} else {
						AddChatMsg(null, "You can only add between 1 and 400 Asteroids.  You enetered <" + nValue + ">");
					}
				} else {
					AddChatMsg(null, "<" + sTextNum + "> is not a valid number.");
				}
			} else if (sMessage.Length >= 8 && sMessage.Substring(0, 8) == "+AddRed ") {
				long nValue = 0;
				string sTextNum = "";
				bValid = false;
				sTextNum = sMessage.Substring(8);
				if (DSMisc.IsNumber(sTextNum)) {
					nValue = Convert.ToInt32(sTextNum);
					if (nValue >= 1 && nValue <= 400) {
						bValid = true;
						if (Globals.Inst().IAmTheServer) {
							SpawnNewEntitys(Zones.Values[0], nValue, typeof(RedAsteroid));
						}
					} else {
						AddChatMsg(null, "You can only add between 1 and 400 RedAsteroids.  You enetered <" + nValue + ">");
					}
				} else {
					AddChatMsg(null, "<" + sTextNum + "> is not a valid number.");
				}
			} else if (sMessage == "+Loot") {
				double nTheta, nDist;
				bValid = false;
				for (int i = 0; i < 10; i++) {
					nTheta = DSMisc.GetRnd() * Math.PI * 2;
					// Ten drops in a ring 300 to 400 units from our ship (100 * rnd - 50 + 350),
					// each using LootConstants.m_cALWAYSGETLOOT.
					nDist = DSMisc.GetRnd() * 100 - 50 + 350;
					CreateFloatingLoot(Globals.Inst().MyZone.ZoneID.ToString(), new Vector2((float)(Globals.Inst().OurShip.Pos.X + Math.Cos(nTheta) * nDist),
						(float)(Globals.Inst().OurShip.Pos.Y + Math.Sin(nTheta) * nDist)), LootConstants.m_cALWAYSGETLOOT);
				}
			} else if (sMessage == "+Loot2") {
				bValid = false;
				ArrayList oaItems = null;
				// Ten rolls whose items go straight into the profile instead of into space.
				for (int i = 0; i < 10; i++) {
					oaItems = GenerateItem(LootConstants.m_cALWAYSGETLOOT);
					foreach (Item oItem in oaItems) {
						Globals.Inst().Profile.AddItem(oItem);
					}
				}
			} else if (sMessage == "+IWin") {
				bValid = true;
			} else if (sMessage.Length >= 10 && sMessage.Substring(0, 10) == "+DamageMe ") {
				bValid = false;
				Chassis oChassis = null;
				// Applies the given damage to every chassis of our ship.
				double nDamage = DSMisc.TypeUtils.GetSafeDbl(sMessage.Substring(10));
				for (int i = 0; i < Globals.Inst().OurShip.Chasses.Count; i++) {
					oChassis = (Chassis)Globals.Inst().OurShip.Chasses.GetByIndex(i);
					oChassis.DealDamage(this, nDamage, new Region());
				}
			} else if (sMessage == "+KillAll") {
				bValid = true;
				foreach (Zone oZone in m_oZones.Values) {
					foreach (Entity oEntity in oZone.Entitys.Values) {
						// Kills and fades every unowned entity in every zone, except supermasses
						// and portals. Entities are only flagged, not removed, so the loops are
						// not disturbed.
						if (oEntity.OwnerSocketID == MiscConstants.m_cNOSOCKETIDASSIGNED && !oEntity.SuperMass && !(oEntity.GetType() == typeof(Portal))) {
							oEntity.IsDead = true;
							oEntity.StartFadeout(2);
						}
					}
				}
			} else if (sMessage == "+WaveOff") {
				bValid = true;
				m_oWaveManager.Active = false;
			} else if (sMessage == "+WaveOn") {
				bValid = true;
				m_oWaveManager.Active = true;
			} else if (sMessage == "+StopAll") {
				bValid = true;
				foreach (Zone oZone in m_oZones.Values) {
					foreach (Entity oEntity in oZone.Entitys.Values) {
						// Zeroes the velocity of every entity in every zone.
						oEntity.Vel = new Vector2();
					}
				}
			} else if (sMessage == "+WipeMeOut") {
				bValid = false;
				// Empties the unassigned chassis and modules; skins are left alone.
				Globals.Inst().Profile.UnassignedModules.Clear();
				Globals.Inst().Profile.UnassignedChassis.Clear();
			}

			return bValid;
		} // CheckForCheatCodes

		/// <summary>
		/// Generates items for the loot id and drops each one as a separate FloatingLoot at the
		/// same position in the zone keyed by sZoneID, flagged to be sent.
		/// </summary>
		public void CreateFloatingLoot(string sZoneID, Vector2 vPos, int nLootID)
		{
			Zone oZone = null;
			ArrayList oaItems = null;
			FloatingLoot oFloatingLoot = null;
			oZone = m_oZones[sZoneID];
			oaItems = GenerateItem(nLootID);
			foreach (Item oItem in oaItems) {
				oFloatingLoot = new FloatingLoot();
				oFloatingLoot.ItemToBeReceived = oItem;
				oFloatingLoot.Pos = new Vector2(vPos.X, vPos.Y);
				oZone.AddEntity(this, oFloatingLoot, true);
			}
		} // CreateFloatingLoot

		/// <summary>
		/// Rolls items from one row of the loot table. Each round, a roll below the chassis
		/// fraction gives a random chassis, a roll below the chassis plus module fraction gives a
		/// module, and anything else ends generation. Each item then gets a class, traits if it is
		/// not routine, and a call to CreatedAsNewItem. Another round follows while a roll stays
		/// below the more-loot fraction. On an exception the error is shown and the items made so
		/// far are returned.
		/// </summary>
		public ArrayList GenerateItem(int nLootID)
		{
			DSGobTable oTable = null;
			DSGobTable oModuleTable = null;
			DSGobTable oLootTable = null;
			DSGobTable oTraitsTable = null;
			ArrayList oaItems = new ArrayList();
			Item oNewItem = null;
			ItemSpecialTrait oNewTrait = null;
			GenericChassis oNewChassis = null;
			GenericModule oNewModule = null;

			bool bHasTraitBeenAdded = false;
			int nRow = 0;
			long nSelectedGobID = 0;
			double nValue = 0, nValue2 = 0, nChassisPrcnt = 0, nModPrcnt = 0, nSkinPrcnt = 0, nLegacy = 0, nSuperCharged = 0, nCharged = 0, nMoreLootPrcnt = 0;
			try {
				oLootTable = DSResourceManager.GetGlobalInstance().GetGobTable(GobConstants.m_cTABLE_LOOT);

				nRow = oLootTable.FindRow(GobConstants.m_cTABLE_LOOTID, nLootID);
				nMoreLootPrcnt = (double)oLootTable.GetData(GobConstants.m_cTABLE_PRCNT_MORELOOT, nRow);

				do {
					nChassisPrcnt = (double)oLootTable.GetData(GobConstants.m_cTABLE_PRCNT_CHASSIS, nRow);
					nModPrcnt = (double)oLootTable.GetData(GobConstants.m_cTABLE_PRCNT_MODULE, nRow);
					nSkinPrcnt = (double)oLootTable.GetData(GobConstants.m_cTABLE_PRCNT_SKIN, nRow);

					oNewItem = null;
					// Pick the type of item: Chassis or Module
					nValue = DSMisc.GetRnd();
					if (nValue < nChassisPrcnt) { // Give Them the Chassis
						oTable = DSResourceManager.GetGlobalInstance().GetGobTable(GobConstants.m_cTABLE_CHASSIS);
						// Row index chosen across the whole chassis table.
						nSelectedGobID = DSMisc.GetRnd(0, oTable.RowCount - 1);
						oNewChassis = new GenericChassis(Globals.Inst().OurShip, (int)nSelectedGobID);
						oNewItem = oNewChassis;
					} else if (nValue >= nChassisPrcnt && nValue < nModPrcnt + nChassisPrcnt) { // Give them the Module
						// Coin flip between a random row of the module table and one of eleven
						// fixed module types.
						nSelectedGobID = DSMisc.GetRnd(0, 1);
						if (nSelectedGobID == 0) {
							oModuleTable = DSResourceManager.GetGlobalInstance().GetGobTable(GobConstants.m_cTABLE_MODULE);
							nSelectedGobID = DSMisc.GetRnd(0, oModuleTable.RowCount - 1);
							oNewModule = new GenericModule(Globals.Inst().OurShip, (int)nSelectedGobID);
							oNewItem = oNewModule;
						} else {
							nSelectedGobID = DSMisc.GetRnd(0, 10);
							if (nSelectedGobID == 0) {
								oNewItem = new XMissileLauncher(Globals.Inst().OurShip);
							} else if (nSelectedGobID == 1) {
								oNewItem = new UrquanPlasmaLauncher(Globals.Inst().OurShip);
							} else if (nSelectedGobID == 2) {
								oNewItem = new Radar(Globals.Inst().OurShip);
							} else if (nSelectedGobID == 3) {
								oNewItem = new CloakingDevice(Globals.Inst().OurShip);
							} else if (nSelectedGobID == 4) {
								oNewItem = new EntrophyShield(Globals.Inst().OurShip);
							} else if (nSelectedGobID == 5) {
								oNewItem = new PointDefensePlasma(Globals.Inst().OurShip);
							} else if (nSelectedGobID == 6) {
								oNewItem = new EtherialFin(Globals.Inst().OurShip);
							} else if (nSelectedGobID == 7) {
								oNewItem = new LimpitLauncher(Globals.Inst().OurShip);
							} else if (nSelectedGobID == 8) {
								oNewItem = new VuxLazer(Globals.Inst().OurShip);
							} else if (nSelectedGobID == 9) {
								oNewItem = new SpathiPlasmaPelletLauncher(Globals.Inst().OurShip);
							} else if (nSelectedGobID == 10) {
								oNewItem = new SpathiBUTTLauncher(Globals.Inst().OurShip);
							} else {
								throw new Exception("Unable to find module to create.");
							}
						}
					} else {
						// Nothing was rolled, stop generating loot
						break;
					}
					nLegacy = (double)oLootTable.GetData(GobConstants.m_cTABLE_PRCNT_LEGACY, nRow);
					nSuperCharged = (double)oLootTable.GetData(GobConstants.m_cTABLE_PRCNT_SUPERCHARGED, nRow);
					nCharged = (double)oLootTable.GetData(GobConstants.m_cTABLE_PRCNT_CHARGED, nRow);

					// Class bands are cumulative. With legacy 0.05, supercharged 0.1 and charged
					// 0.2, a roll of 0.03 is Legacy, 0.12 is SuperCharged, 0.25 is Charged and 0.4
					// is Routine. A roll landing exactly on a band edge falls through to Routine.
					nValue = DSMisc.GetRnd();
					if (nValue < nLegacy) {
						oNewItem.ItemClass = enumItemClass.Legacy;
					} else if (nValue > nLegacy && nValue < nLegacy + nSuperCharged) {
						oNewItem.ItemClass = enumItemClass.SuperCharged;
					} else if (nValue > nLegacy + nSuperCharged && nValue < nLegacy + nSuperCharged + nCharged) {
						oNewItem.ItemClass = enumItemClass.Charged;
					} else {
						oNewItem.ItemClass = enumItemClass.Routine;
					}

					oNewItem.ItemLevel = enumItemLevel.Normal;

					// Generate the special traits it has
					if (oNewItem.GetType() != typeof(Skin) && oNewItem.ItemClass != enumItemClass.Routine) {
						oTraitsTable = DSResourceManager.GetGlobalInstance().GetGobTable(GobConstants.m_cTABLE_SPECIALTRAITS);
						do {
							nSelectedGobID = DSMisc.GetRnd(0, oTraitsTable.RowCount - 1);
							oNewTrait = new ItemSpecialTrait();
							oNewTrait.SpecialTraitID = (int)nSelectedGobID;
							oNewTrait.SpecialTraitEnum = (enumEntProperties)(int)oTraitsTable.GetData(GobConstants.m_cCLMN_ENUMERATIONID, nSelectedGobID);
							nValue = (double)oTraitsTable.GetData(GobConstants.m_cCLMN_MINVALUE, nSelectedGobID);
							nValue2 = (double)oTraitsTable.GetData(GobConstants.m_cCLMN_MAXVALUE, nSelectedGobID);
							// The trait value is drawn between the table's minimum and maximum for
							// that trait.
							oNewTrait.Value = DSMisc.GetRnd(nValue, nValue2);
							bHasTraitBeenAdded = false;
							foreach (ItemSpecialTrait oTrait in oNewItem.SpecialTraits) {
								if (oTrait.SpecialTraitID == oNewTrait.SpecialTraitID) {
									bHasTraitBeenAdded = true;
									break;
								}
							}
							if (!bHasTraitBeenAdded) {
								oNewItem.SpecialTraits.Add(oNewTrait);
							}
						} while (DSMisc.GetRnd() < 0.2);
					}

					oNewItem.CreatedAsNewItem();
					oaItems.Add(oNewItem);
				} while (DSMisc.GetRnd() < nMoreLootPrcnt);
			} catch (Exception err) {
				DSMisc.ShowErrors(err);
			}

			return oaItems;
		} // GenerateItem

		/// <summary>
		/// Adds EXP, recomputes the level and floats a blue +N Exp label. On clients a level change
		/// also floats Level up!, plays a sound, calls LevelUp and starts the effect. If the entity
		/// belongs to our socket, the profile is marked dirty and Advance saves it on its
		/// 240-second cycle.
		/// </summary>
		public void GiveExpToEntity(Entity oEntity, long nAmountOfEXP)
		{
			long nNextLevelEXP = 0, nOldLevelID = 0, nNewLevelID = 0;
			ArrayList oaSpecialTraits = null;

			nOldLevelID = oEntity.LevelID;
			oEntity.EXP += nAmountOfEXP;
			// Only the new level id is used here; the next-level EXP and the traits are discarded.
			GetLevelInfo(oEntity.EXP, ref nNewLevelID, ref nNextLevelEXP, ref oaSpecialTraits);
			AddRollingText(oEntity.Pos, new Vector2(oEntity.Vel.X, oEntity.Vel.Y - (float)DSMisc.GetRnd() * 15), "+" + nAmountOfEXP + " Exp", Color.Blue);
			if (nOldLevelID != nNewLevelID && !Globals.Inst().IAmTheServer) {
				AddRollingText(oEntity.Pos, new Vector2(oEntity.Vel.X * 0.9f, oEntity.Vel.Y * 0.9f - (float)DSMisc.GetRnd() * 15), "Level up!", Color.Yellow);
				Globals.PlaySound(SoundConstants.m_cLEVELUP, oEntity.Location);
				oEntity.LevelUp();
				SLEntityEffect.StartLevelupEffect(oEntity);
			}

			// If this was our ship that gained experience, save our information
			if (oEntity.OwnerSocketID == Globals.Inst().GameEngine.DirectPlay.Me.SocketID) {
				Globals.Inst().Profile.IsDirty = true;
			}
		} // GiveExpToEntity

		/// <summary>
		/// Scans the level table once. The level is the row whose start-to-stop range holds the
		/// EXP, and a later matching row wins. The next-level EXP is the smallest start above the
		/// EXP, or -1 when none exists. nLevelID is left untouched when no row matches.
		/// </summary>
		public static void GetLevelInfo(long nExpValue, ref long nLevelID, ref long nNextLevelEXP, ref ArrayList oSpecialTraits)
		{
			bool bHasTrait = false;
			long nID = 0, nStartingEXP = 0, nStoppingExp = 0, nEnumerationID = 0;
			string oText = "";
			string[] asDetails = null;
			object oTemp = null;
			ItemSpecialTrait oNewTrait = null, oOldTrait = null;
			ArrayList oaSpecialTraits = new ArrayList();
			ArrayList oaUnsortedTraits = new ArrayList();
			DSGobTable oLevelTable = null;
			DSGobTable oTraitsTable = null;

			// The caller gets a new list; whatever it passed in is replaced, not added to.
			oSpecialTraits = new ArrayList();
			oLevelTable = DSResourceManager.GetGlobalInstance().GetGobTable(GobConstants.m_cTABLE_LEVELS);
			oTraitsTable = DSResourceManager.GetGlobalInstance().GetGobTable(GobConstants.m_cTABLE_SPECIALTRAITS);
			nNextLevelEXP = -1;
			for (int i = 0; i < oLevelTable.RowCount; i++) {
				nID = (int)oLevelTable.GetData(GobConstants.m_cCLMN_LEVELID, i);
				nStartingEXP = (int)oLevelTable.GetData(GobConstants.m_cCLMN_STARTINGEXP, i);
				nStoppingExp = (int)oLevelTable.GetData(GobConstants.m_cCLMN_STOPPINGEXP, i);
				oTemp = oLevelTable.GetData(GobConstants.m_cCLMN_BENEFIT, i);
				oText = oTemp.ToString();
				if (nExpValue >= nStartingEXP && nExpValue <= nStoppingExp) {
					nLevelID = nID;
				} else if (nStartingEXP > nExpValue) {
					if (nNextLevelEXP == -1 || nNextLevelEXP > nStartingEXP) {
						nNextLevelEXP = nStartingEXP;
					}
				}
				// Benefits are pairs of trait ID and value, e.g. 0:1:1:2
				if (nExpValue >= nStartingEXP && oText.Length > 0) {
					oaUnsortedTraits.Add(oText);
				}
			}
			for (int i = 0; i < oaUnsortedTraits.Count; i++) {
				asDetails = DSMisc.Split((string)oaUnsortedTraits[i], ":");
				// Stepping by two and stopping at Length - 1 ignores an unpaired last entry.
				for (int j = 0; j < asDetails.Length - 1; j += 2) {
					oNewTrait = new ItemSpecialTrait();
					oNewTrait.SpecialTraitID = Convert.ToInt32(asDetails[j]);
					oNewTrait.Value = Convert.ToDouble(asDetails[j + 1]);
					nEnumerationID = ((long)(int)oTraitsTable.FindValue(GobConstants.m_cCLMN_SPECIALTRAITID, oNewTrait.SpecialTraitID, GobConstants.m_cCLMN_ENUMERATIONID, true));
					oNewTrait.SpecialTraitEnum = (enumEntProperties)(int)nEnumerationID;

					// We only need to add the best one for the resulting level - Identify if this one is better
					bHasTrait = false;
					// An equal or weaker trait of the same kind is removed so the new one replaces
					// it, while a stronger existing one blocks the add. Levels giving 5 and then 8
					// for the same kind leave 8.
					for (int k = 0; k < oaSpecialTraits.Count; k++) {
						if (k >= oaSpecialTraits.Count) break;
						oOldTrait = (ItemSpecialTrait)oaSpecialTraits[k];
						if (oOldTrait.SpecialTraitEnum == oNewTrait.SpecialTraitEnum) {
							if (oOldTrait.Value <= oNewTrait.Value) {
								oaSpecialTraits.RemoveAt(k);
								k--;
							} else {
								bHasTrait = true;
							}
						}
					}
					// Only add it, if it was not in the list
					if (!bHasTrait) {
						oaSpecialTraits.Add(oNewTrait);
					}
				}
			}			
			for (int i = 0; i < oaSpecialTraits.Count; i++) {
				oOldTrait = (ItemSpecialTrait)oaSpecialTraits[i];
				oSpecialTraits.Add(oOldTrait);
			}			
		} // GetLevelInfo
		#endregion Support Methods

		#region Support Class Methods
		/// <summary>
		/// Queues a floating label; the AppTime stamp drives the three-second lifetime in
		/// AdvanceRollingText.
		/// </summary>
		public void AddRollingText(Vector2 vPos, Vector2 vVel, string sText, Color oColor)
		{
			RollingText oRollingText = null;
			oRollingText = new RollingText();
			oRollingText.Pos = vPos;
			oRollingText.Vel = vVel;
			oRollingText.Text = sText;
			oRollingText.Color = oColor;
			oRollingText.AppTimeTextStarted = Globals.Inst().GameEngine.AppTime;
			m_oRollingTexts.Add(oRollingText);
		} // AddRollingText
		#endregion Support Class Methods

		#region Support Editor Methods
		// "C" stands for Chassis Editor
		private int CGetEntityGridX(Vector2 vMousePos)
		{
			// Converts a mouse X to a ship-grid column, where column 0 is the middle tile.
			// Truncation rounds toward zero, so one is subtracted left of the middle tile to floor
			// negatives. With the middle tile's left edge at 500 and 25-pixel tiles, x 530 gives
			// 1, and x 490 gives -1 rather than 0.
			Rectangle oRect = Rectangle.Empty;
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0, nValue = 0;

			oRect = GetShipGridDetails(ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
			nValue = (int)((vMousePos.X - (oRect.Left + oRect.Width / 2.0 - nGridTileSizeX / 2.0)) / nGridTileSizeX);
			if (vMousePos.X < oRect.Left + oRect.Width / 2.0 - nGridTileSizeX / 2.0) {
				nValue--;
			}
			return nValue;
		} // CGetEntityGridX

		/// <summary>
		/// Same for rows, dividing by a negative tile size so rows count up the screen. With the
		/// middle tile's top at 300, y 340 gives -1, and y 290 gives (int)0.4 = 0 plus one, which
		/// is 1.
		/// </summary>
		private int CGetEntityGridY(Vector2 vMousePos)
		{
			Rectangle oRect = Rectangle.Empty;
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0, nValue = 0;

			oRect = GetShipGridDetails(ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
			nValue = (int)((vMousePos.Y - (oRect.Top + oRect.Height / 2.0f - nGridTileSizeY / 2.0)) / -nGridTileSizeY);
			if (vMousePos.Y < oRect.Top + oRect.Height / 2.0f - nGridTileSizeY / 2.0) {
				nValue++;
			}
			return nValue;
		} // CGetEntityGridY

		/// <summary>
		/// Inventory column under the mouse plus the page offset: column 3 on page 1 is 3 + 12 =
		/// 15.
		/// </summary>
		private int CGetUnassignedGridX(Vector2 vMousePos)
		{
			Rectangle oRect = Rectangle.Empty;
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0, nValue = 0;

			oRect = GetInvGridDetails(enumEditorObject.Chassis, ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
			nValue = (int)((vMousePos.X - oRect.Left) / nGridTileSizeX) + m_nChassisPage * m_cEDITOR_GRID_WIDTH_CHASSIS;
			return nValue;
		} // CGetUnassignedGridX

		/// <summary>
		/// Inventory rows count downward as negatives: 40 pixels below the top on the chassis tab's
		/// 15-pixel tiles is -2.
		/// </summary>
		private int CGetUnassignedGridY(Vector2 vMousePos)
		{
			Rectangle oRect = Rectangle.Empty;
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0, nValue = 0;

			oRect = GetInvGridDetails(enumEditorObject.Chassis, ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
			nValue = -(int)((vMousePos.Y - oRect.Top) / nGridTileSizeY);
			return nValue;
		} // CGetUnassignedGridY

		// "M" stands for Module Editor
		private int MGetEntityGridX(Chassis oChassis, Vector2 vMousePos)
		{
			// With no chassis this is the ship-grid column, the same as CGetEntityGridX. With a
			// chassis, the column is measured from that chassis's origin cell and simply
			// truncated, without the floor step.
			Rectangle oRect = Rectangle.Empty;
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0, nValue = 0;

			oRect = GetShipGridDetails(ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
			if (oChassis == null) {
				nValue = (int)((vMousePos.X - (oRect.Left + oRect.Width / 2.0 - nGridTileSizeX / 2.0)) / nGridTileSizeX);
				if (vMousePos.X < oRect.Left + oRect.Width / 2.0 - nGridTileSizeX / 2.0) {
					nValue--;
				}
			} else {
				nValue = (int)(oRect.Left + oRect.Width / 2.0 - nGridTileSizeX / 2.0 + oChassis.XOffset * nGridTileSizeX);
				nValue = (int)((vMousePos.X - nValue) / nGridTileSizeX);
			}

			return nValue;
		} // MGetEntityGridX

		/// <summary>
		/// With a chassis, rows are measured from its origin cell, which sits YOffset tiles above
		/// the middle tile on screen.
		/// </summary>
		private int MGetEntityGridY(Chassis oChassis, Vector2 vMousePos)
		{
			Rectangle oRect = Rectangle.Empty;
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0, nValue = 0;

			oRect = GetShipGridDetails(ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
			// Divide by a negative because the grid Y runs opposite the screen Y
			if (oChassis == null) {
				nValue = (int)((vMousePos.Y - (oRect.Top + oRect.Height / 2.0f - nGridTileSizeY / 2.0)) / -nGridTileSizeY);
				if (vMousePos.Y < oRect.Top + oRect.Height / 2.0f - nGridTileSizeY / 2.0) {
					nValue++;
				}
			} else {
				nValue = (int)(oRect.Top + oRect.Height / 2.0f - nGridTileSizeY / 2.0 - oChassis.YOffset * nGridTileSizeY);
				nValue = (int)((vMousePos.Y - nValue) / -nGridTileSizeY);
			}

			return nValue;
		} // MGetEntityGridY

		/// <summary>
		/// Module inventory column plus the page offset of six per page.
		/// </summary>
		private int MGetUnassignedGridX(Vector2 vMousePos)
		{
			Rectangle oRect = Rectangle.Empty;
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0, nValue = 0;

			oRect = GetInvGridDetails(enumEditorObject.Modules, ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
			nValue = (int)((vMousePos.X - oRect.Left) / nGridTileSizeX) + m_nModulePage * m_cEDITOR_GRID_WIDTH_MODULE;

			return nValue;
		} // MGetUnassignedGridX

		/// <summary>
		/// Module inventory rows count downward as negatives.
		/// </summary>
		private int MGetUnassignedGridY(Vector2 vMousePos)
		{
			Rectangle oRect = Rectangle.Empty;
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0, nValue = 0;

			oRect = GetInvGridDetails(enumEditorObject.Modules, ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
			nValue = -(int)((vMousePos.Y - oRect.Top) / nGridTileSizeY);

			return nValue;
		} // MGetUnassignedGridY

		// "S" Stands for Skins
		private int SGetEntityGridY(Vector2 vMousePos)
		{
			// Rows are 9% of the screen height, centered on the middle of the screen and counted
			// upward; the +1 floors rows above the middle, as in CGetEntityGridY.
			int nGridTileSizeY = (int)(0.09 * (double)Globals.Inst().GameEngine.ScreenHeight);
			int nValue = 0;
			// The origin is right in the middle of the screen.  We want to find out which grid spaces these fall on
			nValue = (int)((vMousePos.Y - (Globals.Inst().GameEngine.ScreenHeight / 2.0 - nGridTileSizeY / 2.0)) / -nGridTileSizeY);
			if (vMousePos.Y < Globals.Inst().GameEngine.ScreenHeight / 2.0 - nGridTileSizeY / 2.0) {
				nValue++;
			}
			return nValue;
		} // SGetEntityGridY
		
		/// <summary>
		/// On the skins tab, rows are 25 pixels with 5-pixel gaps starting 5 pixels below the top,
		/// counted downward as negatives, with the page's rows subtracted. On page 1 with 16 rows
		/// per page, the first visible row is -16. GetSkinAtCursor negates the result to match its
		/// row counter.
		/// </summary>
		private int SGetUnassignedGridY(Vector2 vMousePos)
		{
			int nSpacer = 5;
			int nTemp1 = 0, nTemp2 = 0, nTemp3 = 0, nTemp4 = 0;
			int nValue = 0;
			Rectangle oInvRect = Rectangle.Empty;
			oInvRect = GetInvGridDetails(enumEditorObject.Skins, ref nTemp1, ref nTemp2, ref nTemp3, ref nTemp4);
			nValue = -(int)((vMousePos.Y - oInvRect.Top - nSpacer) / (nTemp4 + nSpacer)) - m_nSkinPage * nTemp2;
			return nValue;
		} // SGetUnassignedGridY

		// And the methods that go from Loc->Grid
		private Rectangle GetGridRectForChassis(int nCXOffset, int nCYOffset)
		{
			// Top-left pixel of a ship-grid cell, where cell (0, 0) is the middle tile and Y rises
			// up the screen; the size is left at 0 for callers to fill. With the shipyard at (300,
			// 100), 375 pixels square with 25-pixel tiles, cell (0, 0) is at (475, 275) and cell
			// (2, 1) is at (525, 250).
			Rectangle oRect = Rectangle.Empty;
			Rectangle oGridRect = Rectangle.Empty;
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0;

			oRect = GetShipGridDetails(ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
			oGridRect = new Rectangle((int)(oRect.Left + oRect.Width / 2.0f + nCXOffset * nGridTileSizeX - nGridTileSizeX / 2.0), 
				(int)(oRect.Top + oRect.Height / 2.0f - nCYOffset * nGridTileSizeY - nGridTileSizeY / 2.0), 0, 0);
			return oGridRect;
		} // GetGridRectForChassis

		/// <summary>
		/// Top-left pixel of an inventory chassis cell. The page is subtracted from X, and the
		/// zero-or-negative Y offsets move the cell downward, so XOffset 14 on page 1 lands in
		/// column 2.
		/// </summary>
		private Rectangle GetGridRectForUnassignedChassis(int nCXOffset, int nCYOffset)
		{
			Rectangle oUnassignedRect = Rectangle.Empty;
			Rectangle oGridRect = Rectangle.Empty;
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0;

			oUnassignedRect = GetInvGridDetails(enumEditorObject.Chassis, ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
			oGridRect = new Rectangle(oUnassignedRect.Left + (nCXOffset - m_nChassisPage * m_cEDITOR_GRID_WIDTH_CHASSIS) * nGridTileSizeX, oUnassignedRect.Top - nCYOffset * nGridTileSizeY, 0, 0);
			return oGridRect;
		} // GetGridRectForUnassignedChassis

		/// <summary>
		/// Starts from the chassis origin cell and steps the module offset in tiles, X to the right
		/// and Y upward. The first call only supplies the tile size.
		/// </summary>
		private Rectangle GetGridRectForModule(int nCXOffset, int nCYOffset, int nMXOffset, int nMYOffset)
		{
			Rectangle oGridRect = Rectangle.Empty;
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0;

			GetShipGridDetails(ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
			oGridRect = GetGridRectForChassis(nCXOffset, nCYOffset);
			oGridRect.X += (int)(nMXOffset * nGridTileSizeX); oGridRect.Y -= (int)(nMYOffset * nGridTileSizeY);
			return oGridRect;
		} // GetGridRectForModule

		/// <summary>
		/// Module inventory cell in pixels, with the page removed from X as for chassis.
		/// </summary>
		private Rectangle GetGridRectForUnassignedModule(int nMXOffset, int nMYOffset)
		{
			Rectangle oUnassignedRect = Rectangle.Empty;
			Rectangle oGridRect = Rectangle.Empty;
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0;
			oUnassignedRect = GetInvGridDetails(enumEditorObject.Modules, ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
			oGridRect = new Rectangle((int)(oUnassignedRect.Left + (nMXOffset - m_nModulePage * m_cEDITOR_GRID_WIDTH_MODULE) * nGridTileSizeX), oUnassignedRect.Top - nMYOffset * nGridTileSizeY, 0, 0);
			return oGridRect;
		} // GetGridRectForUnassignedModule

		/// <summary>
		/// Skin row rectangle: 120x25, inset 5 pixels, rows 30 pixels apart, with the page's rows
		/// removed first.
		/// </summary>
		private Rectangle GetGridRectForUnassignedSkin(int nYOffset)
		{
			int nSpacer = 5;
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0;
			Rectangle oUnassignedRect = Rectangle.Empty;
			Rectangle oGridRect = Rectangle.Empty;
			oUnassignedRect = GetInvGridDetails(enumEditorObject.Skins, ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
			oGridRect = new Rectangle(oUnassignedRect.Left + nSpacer, oUnassignedRect.Top + nSpacer + (nYOffset - m_nSkinPage * nGridHeight) * (nGridTileSizeY + nSpacer), 
				nGridTileSizeX, nGridTileSizeY);
			return oGridRect;
		} // GetGridRectForUnassignedSkin

		/// <summary>
		/// Menu button at the bottom center, sized to its texture.
		/// </summary>
		private Rectangle GetMenuButtonRect()
		{
			LoadedTexture oLoadedTexture = null;
			Rectangle oRect = Rectangle.Empty;
			oLoadedTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(GraphicConstants.m_cINGAME_MENU);
			oRect = new Rectangle((int)(Globals.Inst().GameEngine.ScreenWidth / 2.0 - oLoadedTexture.Size.X / 2.0), 
				(int)(Globals.Inst().GameEngine.ScreenHeight - oLoadedTexture.Size.Y), (int)oLoadedTexture.Size.X, (int)oLoadedTexture.Size.Y);
			return oRect;
		} // GetMenuButtonRect

		/// <summary>
		/// Text box for menu item nIndex: 100x30, placed 20 pixels right of and 3 pixels below its
		/// bullet.
		/// </summary>
		private Rectangle GetMenuSubButtonTextRect(int nIndex)
		{
			LoadedTexture oLoadedTexture = null;
			Rectangle oRect = Rectangle.Empty;
			oLoadedTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(GraphicConstants.m_cINGAME_MENU);
			oRect = new Rectangle((int)(Globals.Inst().GameEngine.ScreenWidth / 2.0 - oLoadedTexture.Size.X / 2.0 + 20), 
				(int)(Globals.Inst().GameEngine.ScreenHeight - oLoadedTexture.Size.Y - m_nMenuTop + nIndex * 30 + 3), 100, 30);
			return oRect;
		} // GetMenuSubButtonTextRect

		/// <summary>
		/// Bullet for menu item nIndex. Items are 30 pixels apart and rise with m_nMenuTop: at 90,
		/// item 0 sits 90 pixels above the button's top and item 2 sits 30 above it.
		/// </summary>
		private Rectangle GetMenuSubButtonRect(int nIndex)
		{
			LoadedTexture oLoadedTexture = null;
			Rectangle oRect = Rectangle.Empty;
			oLoadedTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(GraphicConstants.m_cINGAME_MENU);
			oRect = new Rectangle((int)(Globals.Inst().GameEngine.ScreenWidth / 2.0 - oLoadedTexture.Size.X / 2.0), 
				(int)(Globals.Inst().GameEngine.ScreenHeight - oLoadedTexture.Size.Y - m_nMenuTop + nIndex * 30), 30, 30);
			return oRect;
		} // GetMenuSubButtonRect
		
		/// <summary>
		/// Finds the module under the cursor in the editor; elsewhere it returns null without
		/// touching the ref outputs. Outside the inventory rectangle, it finds our ship's chassis
		/// at that ship-grid cell and asks it for the module at the chassis-relative cell. Inside
		/// the rectangle, and only on the modules tab, it scans unassigned modules for one whose
		/// footprint covers the cell. oChassisAssignedTo is set whenever the ship is searched.
		/// </summary>
		public Module GetModuleAtCursor(Vector2 vCurPos, ref bool bUnassigned, ref Chassis oChassisAssignedTo, ref int nMX, ref int nMY)
		{
			Rectangle oTextRect = Rectangle.Empty;
			int nWidth = 0, nHeight = 0, nGridTileWidth = 0, nGridTileHeight = 0;
			int nCX = 0;
			int nCY = 0;
			Module oSelected = null, oModule = null;

			if (m_nCurrentScreen != enumGameScreen.Editor) {
				oSelected = null;
			} else {
				oTextRect = GetInvGridDetails(enumEditorObject.Chassis, ref nWidth, ref nHeight, ref nGridTileWidth, ref nGridTileHeight);
				nMX = MGetEntityGridX(null, vCurPos);
				nMY = MGetEntityGridY(null, vCurPos);
				if (!oTextRect.Contains((int)vCurPos.X, (int)vCurPos.Y)) {
					nCX = CGetEntityGridX(vCurPos); nCY = CGetEntityGridY(vCurPos);

					// Search the ship for an assigned part that will go over
					oChassisAssignedTo = Globals.Inst().OurShip.GetChassisAtCGridLoc(nCX, nCY);
					if (oChassisAssignedTo != null) {
						nMX = MGetEntityGridX(oChassisAssignedTo, vCurPos);
						nMY = MGetEntityGridY(oChassisAssignedTo, vCurPos);
						oSelected = oChassisAssignedTo.GetModuleAtMGridLoc(nMX, nMY);
						bUnassigned = false;
					}
				} else if (m_nCurrentInEditorDisplay == enumEditorObject.Modules) {
					// Search Unassigned modules
					nMX = MGetUnassignedGridX(vCurPos);
					nMY = MGetUnassignedGridY(vCurPos);
					for (int i = 0; i < Globals.Inst().Profile.UnassignedModules.Count; i++) {
						oModule = (Module)Globals.Inst().Profile.UnassignedModules.GetByIndex(i);
						if (oModule.MGridIsInUse(nMX - oModule.XOffset, nMY - oModule.YOffset)) {
							oSelected = oModule;
							bUnassigned = true;
							break;
						}
					}
				}
			}

			return oSelected;
		} // GetModuleAtCursor

		/// <summary>
		/// Same idea for chassis. Outside the inventory rectangle it returns the ship's chassis at
		/// the cell and sets bUnassigned false even when no chassis is there. Inside it, on the
		/// chassis tab, it scans unassigned chassis for one whose footprint covers the cell.
		/// </summary>
		public Chassis GetChassisAtCursor(Vector2 vCurPos, ref bool bUnassigned, ref int nCX, ref int nCY)
		{
			Rectangle oRect = Rectangle.Empty;
			Chassis oSelected = null, oChassis = null;
			int nWidth = 0, nHeight = 0, nTileWidth = 0, nTileHeight = 0;

			if (m_nCurrentScreen != enumGameScreen.Editor) {
				oSelected = null;
			} else {
				oRect = GetInvGridDetails(enumEditorObject.Chassis, ref nWidth, ref nHeight, ref nTileWidth, ref nTileHeight);
				if (!oRect.Contains((int)vCurPos.X, (int)vCurPos.Y)) {
					nCX = CGetEntityGridX(vCurPos);
					nCY = CGetEntityGridY(vCurPos);
					oSelected = Globals.Inst().OurShip.GetChassisAtCGridLoc(nCX, nCY);
					bUnassigned = false;
				} else if (m_nCurrentInEditorDisplay == enumEditorObject.Chassis) {
					nCX = CGetUnassignedGridX(vCurPos); nCY = CGetUnassignedGridY(vCurPos);
					// Loop the Unassigned Chassis
					for (int i = 0; i < Globals.Inst().Profile.UnassignedChassis.Count; i++) {
						oChassis = (Chassis)Globals.Inst().Profile.UnassignedChassis.GetByIndex(i);
						if (oChassis.CGridIsInUse(nCX - oChassis.XOffset, nCY - oChassis.YOffset)) {
							oSelected = oChassis;
							bUnassigned = true;
							break;
						}
					}
				}
			}
			return oSelected;
		} // GetChassisAtCursor

		/// <summary>
		/// Finds the skin under the cursor. Over the shipyard it returns a new Skin carrying the
		/// chassis's DBSkinID rather than an inventory object, and null for an unskinned chassis.
		/// In the inventory it walks skins in the same order as RenderEditor, counting a row at the
		/// first skin of each positive id, and returns the skin whose row equals -nSY.
		/// </summary>
		public Skin GetSkinAtCursor(Vector2 vCurPos, ref bool bUnassigned, ref Chassis oChassis, ref int nSY)
		{
			int nGridWidth = 0, nGridHeight = 0, nGridTileSizeX = 0, nGridTileSizeY = 0;
			int nCX = 0, nCY = 0;
			int nRowCounter = 0;
			Rectangle oRect = Rectangle.Empty;
			Skin oLocalSkin = null, oSelected = null;
			InventoryItems oItems = null;
			DSSortedList oTypes = new DSSortedList();

			if (m_nCurrentScreen != enumGameScreen.Editor) {
				oSelected = null;
			} else {
				oRect = GetInvGridDetails(enumEditorObject.Skins, ref nGridWidth, ref nGridHeight, ref nGridTileSizeX, ref nGridTileSizeY);
				// Not over the inventory, so look at the ShipYard
				if (!oRect.Contains((int)vCurPos.X, (int)vCurPos.Y)) {
					nCX = CGetEntityGridX(vCurPos);
					nCY = CGetEntityGridY(vCurPos);
					oChassis = Globals.Inst().OurShip.GetChassisAtCGridLoc(nCX, nCY);
					if (oChassis != null && oChassis.DBSkinID != 0) {
						oSelected = new Skin(oChassis.ParentEntity);
						oSelected.DBSkinID = oChassis.DBSkinID;
					}
					bUnassigned = false;
				} else if (m_nCurrentInEditorDisplay == enumEditorObject.Skins) {
					nSY = SGetUnassignedGridY(vCurPos);
					nRowCounter = 0;
					for (int i = 0; i < Globals.Inst().Profile.UnassignedSkins.Count; i++) {
						oLocalSkin = (Skin)Globals.Inst().Profile.UnassignedSkins.GetByIndex(i);
						oItems = (InventoryItems)oTypes.GetByKey(oLocalSkin.DBSkinID.ToString());
						if (oItems == null) {
							oItems = new InventoryItems();
							oItems.m_nYOffset = i;
							oTypes.Add(oLocalSkin.DBSkinID.ToString(), oItems);
						}
						// Skins of the same type are stacked into one row
						oItems.m_nNumItems++;
						if (oItems.m_nNumItems == 1 && oLocalSkin.DBSkinID > 0) {
							if (-nSY == nRowCounter) {
								oSelected = oLocalSkin;
								bUnassigned = true;
								break;
							}
							nRowCounter++;
						}
					}
				}
			}
			return oSelected;
		} // GetSkinAtCursor

		/// <summary>
		/// Tracks which part the mouse is over in the editor so Advance can open a hover after a
		/// pause. The hover point, flag and timer are reset, and the old part gets HoverStop, when
		/// a different module comes under the mouse on the modules tab, a chassis comes under it on
		/// the chassis tab, or the mouse leaves all parts. The chassis test also passes whenever
		/// the current part is already a chassis, so every move over a chassis restarts the wait.
		/// Outside the editor it only updates the timer. Always returns false.
		/// </summary>
		public bool DIMouseMoved(Vector2 vCurPos, Microsoft.DirectX.DirectInput.MouseState oMouseStateData, bool[] baButtons)
		{
			bool bChassisUnassigned = false, bModuleUnassigned = false, bPerformReset = false;
			Chassis oChassis = null;
			Module oModule = null;
			object oOldHoverPart = null;
			int nMX = 0, nMY = 0, nCY = 0, nCX = 0;

			// Assume this is for the editor and store what it finds
			// If there is something in it, and they haven't finished hovering, reset the count
			if (m_nCurrentScreen == enumGameScreen.Editor) {
				oOldHoverPart = m_oCurrentMouseHoverPart;
				oModule = GetModuleAtCursor(vCurPos, ref bModuleUnassigned, ref oChassis, ref nMX, ref nMY);
				oChassis = GetChassisAtCursor(vCurPos, ref bChassisUnassigned, ref nCX, ref nCY);
				if (oModule != null && m_nCurrentInEditorDisplay == enumEditorObject.Modules && 
						(m_oCurrentMouseHoverPart == null || m_oCurrentMouseHoverPart.GetType().BaseType != typeof(Module) || (Globals.ObjectIsModule(m_oCurrentMouseHoverPart) &&
						((Module)m_oCurrentMouseHoverPart).PKey != oModule.PKey))) {
					m_vMouseHoverPoint = vCurPos;
					m_bHaveStartedHovering = false;
					m_nAppTimeOfLastMouseMove = Globals.Inst().GameEngine.AppTime;
					m_oCurrentMouseHoverPart = oModule;
					bPerformReset = true;
				} else if (oChassis != null && m_nCurrentInEditorDisplay == enumEditorObject.Chassis && (m_oCurrentMouseHoverPart == null ||
						Globals.ObjectIsChassis(m_oCurrentMouseHoverPart) || (m_oCurrentMouseHoverPart.GetType().BaseType == typeof(Chassis) && 
						((Chassis)m_oCurrentMouseHoverPart).PKey != oChassis.PKey))) {
					m_vMouseHoverPoint = vCurPos;
					m_bHaveStartedHovering = false;
					m_nAppTimeOfLastMouseMove = Globals.Inst().GameEngine.AppTime;
					m_oCurrentMouseHoverPart = oChassis;
					bPerformReset = true;
				} else if (oModule == null && oChassis == null && m_oCurrentMouseHoverPart != null) {
					m_bHaveStartedHovering = false;
					m_nAppTimeOfLastMouseMove = Globals.Inst().GameEngine.AppTime;
					m_oCurrentMouseHoverPart = null;
					bPerformReset = true;
				}
				if (bPerformReset && oOldHoverPart != null) {
					if (Globals.ObjectIsModule(oOldHoverPart)) {
						((Module)oOldHoverPart).HoverStop();
					} else if (Globals.ObjectIsChassis(oOldHoverPart)) {
						((Chassis)oOldHoverPart).HoverStop();
					}
				}
			} else {
				m_nAppTimeOfLastMouseMove = Globals.Inst().GameEngine.AppTime;
			}
			return false;
		} // DIMouseMoved

		/// <summary>
		/// Handles a click. Menu items are tested only while the menu is open. The menu button
		/// calls LaunchEditor(false) and LaunchCharSheet(false), which save the profile and queue a
		/// full ship update even when already in space. Any menu command toggles the menu. In the
		/// editor the click then tries the page arrows, then the tabs, and finally picks up a part
		/// of the active tab's kind. Always returns false.
		/// </summary>
		public bool DIMouseDown(Vector2 vCurPos, long nButton)
		{
			int nCX = 0, nCY = 0;
			int nTab = -1, nPage = 0, nMX = 0, nMY = 0, nSX = 0, nSY = 0;
			bool bUnassigned = false;
			bool bPerformedACommand = false;
			string sString = "", sTabText = "";
			DSSortedList oaProbSpots = null;
			Chassis oChassis = null;
			Module oModule = null;
			Skin oSkin = null;
			RedChassis oRed = null;
			Rectangle oSelectionRect = Rectangle.Empty, oDescRect = Rectangle.Empty, oInvRect = Rectangle.Empty, oArrowRecMenuButtont = Rectangle.Empty;

			// Reset the hover counter if one existed
			CloseHoverWindow();
			// Check if they clicked on the menu button
			if (m_bMenuIsOpen) {
				for (int i = 0; i < 3; i++) {
					oSelectionRect = GetMenuSubButtonRect(i);
					oDescRect = GetMenuSubButtonTextRect(i);
					if (oSelectionRect.Contains((int)Globals.Inst().GameEngine.MouseCursor.X, (int)Globals.Inst().GameEngine.MouseCursor.Y) ||
							oDescRect.Contains((int)Globals.Inst().GameEngine.MouseCursor.X, (int)Globals.Inst().GameEngine.MouseCursor.Y)) {
						if (i == 0) {
							// Resume
							LaunchResumeMenu(this, new EventArgs());
							bPerformedACommand = true;
						} else if (i == 1) {
							// Editor
							LaunchEditor(true);
							bPerformedACommand = true;
						} else if (i == 2) {
							// CharSheet
							LaunchCharSheet(true);
							bPerformedACommand = true;
						}
					}
				}
			}
			oArrowRecMenuButtont = GetMenuButtonRect();
			if (oArrowRecMenuButtont.Contains((int)Globals.Inst().GameEngine.MouseCursor.X, (int)Globals.Inst().GameEngine.MouseCursor.Y)) {
				bPerformedACommand = true;
				LaunchEditor(false);
				LaunchCharSheet(false);
			}
			if (bPerformedACommand) {
				m_bMenuIsOpen = !m_bMenuIsOpen;
				Globals.PlaySound(SoundConstants.m_cMENUCLICK, null);
			}

			if (m_nCurrentScreen == enumGameScreen.Editor) {
				// Don't show the hovers for awhile after this because the player will move from clicking the button
				// for flipping pages.
				m_nAppTimeOfLastMouseMove = Globals.Inst().GameEngine.AppTime;

				// Check for the arrows (which can flip a page)
				for (int i = 0; i < 4; i++) {
					oArrowRecMenuButtont = GetArrowRect(i, ref sString);			
					if (oArrowRecMenuButtont.Contains((int)vCurPos.X, (int)vCurPos.Y)) {
						if ((int)m_nCurrentInEditorDisplay == (int)enumEditorObject.Chassis) {
							nPage = m_nChassisPage;
						} else if (m_nCurrentInEditorDisplay == enumEditorObject.Modules) {
							nPage = m_nModulePage;
						} else if (m_nCurrentInEditorDisplay == enumEditorObject.Skins) {
							nPage = m_nSkinPage;
						}
						// Back arrows do nothing on page 0 and clamp at 0 otherwise, so page 4
						// minus 10 gives 0. Forward arrows have no upper limit.
						if (i == 0 && nPage > 0) {
							nPage = DSMisc.Max(nPage - 10, 0);
						} else if (i == 1 && nPage > 0) {
							nPage = DSMisc.Max(nPage - 1, 0);
						} else if (i == 2) {
							nPage++;
						} else if (i == 3) {
							nPage += 10;
						}
						Globals.PlaySound(SoundConstants.m_cMENUCLICK, null);
						if ((int)m_nCurrentInEditorDisplay == (int)enumEditorObject.Chassis) {
							m_nChassisPage = nPage;
						} else if (m_nCurrentInEditorDisplay == enumEditorObject.Modules) {
							m_nModulePage = nPage;
						} else if (m_nCurrentInEditorDisplay == enumEditorObject.Skins) {
							m_nSkinPage = nPage;
						}
						break;
					}
				}

				// Check for tabs being clicked
				for (int i = 0; i < m_cNUMBEROFTABS; i++) {
					oInvRect = GetTabRect(i, ref sTabText);			
					if (oInvRect.Contains((int)vCurPos.X, (int)vCurPos.Y)) {
						nTab = i;
					}
				}
				// A tab click switches the display and skips picking up a part on the same click.
				if (nTab != -1) {
					m_nCurrentInEditorDisplay = (enumEditorObject)nTab;
					Globals.PlaySound(SoundConstants.m_cMENUCLICK, null);
				} else if ((int)m_nCurrentInEditorDisplay == (int)enumEditorObject.Chassis) {
					oChassis = GetChassisAtCursor(vCurPos, ref bUnassigned, ref nCX, ref nCY);

					// Drag a Chassis from the Assigned
					if (oChassis != null && !bUnassigned) {
						// Chassis that depend on the clicked one are checked first. If any exist,
						// the clicked chassis stays put and each dependent flashes red for two
						// seconds, restarting any flash already running.
						oaProbSpots = Globals.Inst().OurShip.GetDependentChildrenOfChassis(oChassis);

						// If other chassis depend on this one, flash them red instead of removing it
						if (oaProbSpots.Count > 0) {
							for (int i = 0; i < oaProbSpots.Count; i++) {
								oChassis = (Chassis)oaProbSpots.GetByIndex(i);
								if (m_oRedChasses.ContainsKey(oChassis.PKey)) {
									oRed = (RedChassis)m_oRedChasses.GetByKey(oChassis.PKey);
								} else {
									oRed = new RedChassis();
									oRed.m_oChassis = oChassis;
									m_oRedChasses.Add(oChassis.PKey, oRed);
								}
								oRed.m_nTimeRed = m_cCHASSIS_REDFLASH_TIME;
								oRed.m_nTimeRedStarted = Globals.Inst().GameEngine.AppTime;
							}
						} else {
							// Assigned one
							Globals.Inst().OurShip.RemoveChassis(oChassis);
							// Lifted off the ship; the start cell is the ship-grid cell under the
							// mouse.
							m_oDraggingChassis = oChassis;
							m_oDraggingChassis.UnAssign();
							m_nDraggingStartX = nCX;
							m_nDraggingStartY = nCY;
						}
					// Drag a Chassis from the Unassigned Box
					} else if (oChassis != null) {
						if (bUnassigned) {
							m_oDraggingChassis = oChassis;
							// -11 marks a drag that began in the inventory.
							m_nDraggingStartX = -11;
							m_nDraggingStartY = nCY;

							// Remove it because we will be re-adding it when its' button is released (keeps things remaining synched)
							Globals.Inst().Profile.UnassignedChassis.Remove(m_oDraggingChassis.PKey);
						}
					}
				} else if (m_nCurrentInEditorDisplay == enumEditorObject.Modules) {
					// Drag a Module
					oModule = GetModuleAtCursor(vCurPos, ref bUnassigned, ref oChassis, ref nMX, ref nMY);
					if (oModule != null) {
						if (!bUnassigned) {
							// Remove It from the Chassis
							oChassis.DelModule(oModule);
						} else if (bUnassigned) {
							// Remove it because we will be re-adding it when its' button is released (keeps things remaining synched)
							Globals.Inst().Profile.UnassignedModules.Remove(oModule.PKey);
						}
						// The module has already been taken out of its chassis or the inventory,
						// so while dragging it belongs to neither until DIMouseUp puts it
						// somewhere.
						m_oDraggingModule = oModule;
						m_oDraggingModule.UnAssign();
						m_nDraggingStartX = nMX;
						m_nDraggingStartY = nMY;

						// Calculate the placable locations in the background
						if (m_oDraggingModulePlacableLocsCalculation != null) {
							// A running calculation from an earlier drag is aborted and the old
							// list cleared, so hints from that drag are not shown for this one.
							m_oDraggingModulePlacableLocsCalculation.Abort();
							m_oDraggingModulePlacableLocsCalculation = null;
						}
						m_oaDraggingModulePlacableLocs = null;

						// A low-priority background thread keeps the search off the frame;
						// IsBackground keeps it from holding the process open.
						m_oDraggingModulePlacableLocsCalculation = new Thread(new ThreadStart(CalculateModulePlacableLocsThreadingly));
						m_oDraggingModulePlacableLocsCalculation.IsBackground = true;
						m_oDraggingModulePlacableLocsCalculation.Priority = ThreadPriority.BelowNormal;
						m_oDraggingModulePlacableLocsCalculation.Start();
					}
				} else if (m_nCurrentInEditorDisplay == enumEditorObject.Skins) {
					// Drag a Skin
					oSkin = GetSkinAtCursor(vCurPos, ref bUnassigned, ref oChassis, ref nSY);
					
					// Only skins with a positive id can be picked up; one taken from a chassis
					// clears that chassis's skin id.
					if (oSkin != null && oSkin.DBSkinID > 0) {
						if (!bUnassigned) {
							// Remove It from the Chassis
							oChassis.DBSkinID = 0;
						} else if (bUnassigned) {
							// Remove it because we will be re-adding it when its' button is released (keeps things remaining synched)
							Globals.Inst().Profile.UnassignedSkins.Remove(oSkin.PKey);
						}
						m_oDraggingSkin = oSkin;
						m_nDraggingStartX = nSX;
						m_nDraggingStartY = nSY;
					}
				}
			}

			return false;
		} // DIMouseDown

		/// <summary>
		/// Drops whatever is being dragged. A chassis or module that needs a higher level than ours
		/// returns to the inventory with an alert. Otherwise a placeable spot on the ship takes it,
		/// and a failed ship drop or a drop in the inventory returns it to the inventory. A skin
		/// dropped on a chassis replaces that chassis's skin. The drag field is cleared in every
		/// case. Always returns false.
		/// </summary>
		public bool DIMouseUp(Vector2 vCurPos, long nButton)
		{
			string sString = "";
			Rectangle oInvRect = Rectangle.Empty, oUnassignedTextArea = Rectangle.Empty;
			int nCX = 0, nCY = 0, nMX = 0, nMY = 0;
			int nUnusedWidth = 0, nUnusedHeight = 0, nUnusedTileWidth = 0, nUnusedTileHeight = 0;
			ArrayList oaProbLoc = null;
			Skin oNewSkin = null;
			Chassis oChassis = null, oFoundChassis = null;
			bool bUnassigned = false, bHandled = false;

			if (m_oDraggingChassis != null) {
				oUnassignedTextArea = GetInvGridDetails(enumEditorObject.Chassis, ref nUnusedWidth, ref nUnusedHeight, ref nUnusedTileWidth, ref nUnusedTileHeight);
				nCX = CGetEntityGridX(vCurPos);
				nCY = CGetEntityGridY(vCurPos);
				if (!oUnassignedTextArea.Contains((int)vCurPos.X, (int)vCurPos.Y)) {
					if (m_oDraggingChassis.MinLevel > Globals.Inst().OurShip.LevelID) {
						Globals.Inst().Profile.AddChassis(m_oDraggingChassis);
						m_oAlertManager.AddMessage("Item requires level " + m_oDraggingChassis.MinLevel + " but you are only level " + Globals.Inst().OurShip.LevelID);
						m_oDraggingChassis = null;
					} else if (Globals.Inst().OurShip.CanChassisBePlaced(m_oDraggingChassis, nCX, nCY, ref oaProbLoc)) {
						// If the ship has no chassis on it yet, center this one at "0,0"
						if (Globals.Inst().OurShip.Chasses.Count == 0) {
							// The first chassis is centered on the origin: a 3x2 chassis gets
							// offsets (-1, 1).
							m_oDraggingChassis.XOffset = (int)(-(m_oDraggingChassis.CGridWidth / 2.0));
							m_oDraggingChassis.YOffset = (int)(m_oDraggingChassis.CGridHeight / 2.0);
						} else {
							m_oDraggingChassis.XOffset = nCX;
							m_oDraggingChassis.YOffset = nCY;
						}
						m_oDraggingChassis.Assign();
						Globals.Inst().OurShip.AddChassis(m_oDraggingChassis);
					} else {
						// Can't be placed, so return it to the unassigned box
						Globals.Inst().Profile.AddChassis(m_oDraggingChassis);
						// Back to the first column of the current inventory page, row 0.
						m_oDraggingChassis.XOffset = m_nChassisPage * m_cEDITOR_GRID_WIDTH_CHASSIS;
						m_oDraggingChassis.YOffset = 0;
					}
				} else {
					if (oUnassignedTextArea.Contains((int)vCurPos.X, (int)vCurPos.Y)) {
						// The chassis keeps the inventory cell it was dropped on, page included.
						nCX = CGetUnassignedGridX(vCurPos);
						nCY = CGetUnassignedGridY(vCurPos);
					} else {
						nCX = 0;
						nCY = 0;
					}
					Globals.Inst().Profile.AddChassis(m_oDraggingChassis);
					m_oDraggingChassis.XOffset = nCX;
					m_oDraggingChassis.YOffset = nCY;
				}
				m_oDraggingChassis = null;
			// Module
			} else if (m_oDraggingModule != null) {
				oUnassignedTextArea = GetInvGridDetails(enumEditorObject.Modules, ref nUnusedWidth, ref nUnusedHeight, ref nUnusedTileWidth, ref nUnusedTileHeight);
				bHandled = false;
				if (!oUnassignedTextArea.Contains((int)vCurPos.X, (int)vCurPos.Y)) {
					if (m_oDraggingModule.MinLevel > Globals.Inst().OurShip.LevelID) {
						Globals.Inst().Profile.AddModule(m_oDraggingModule);
						m_oAlertManager.AddMessage("Item requires level " + m_oDraggingModule.MinLevel + " but you are only level " + Globals.Inst().OurShip.LevelID);
						m_oDraggingModule = null;
						bHandled = true;
					} else {
						// Going into the MGrids
						nMX = MGetEntityGridX(null, vCurPos); nMY = MGetEntityGridY(null, vCurPos);
						if (Globals.Inst().OurShip.CanModuleBePlaced(m_oDraggingModule, nMX, nMY, ref oaProbLoc, ref oFoundChassis)) {
							m_oDraggingModule.Assign();
							oFoundChassis.AddModule(m_oDraggingModule);
							// Module offsets are stored relative to the chassis that accepted it.
							m_oDraggingModule.XOffset = nMX - oFoundChassis.XOffset;
							m_oDraggingModule.YOffset = nMY - oFoundChassis.YOffset;
							bHandled = true;
						}
					}
				} else if (oUnassignedTextArea.Contains((int)vCurPos.X, (int)vCurPos.Y)) {
					oInvRect = GetArrowRect(0, ref sString);

					// Going into the INV spaces
					nMX = MGetUnassignedGridX(vCurPos); nMY = MGetUnassignedGridY(vCurPos);
					// Near the page arrows (within 10 pixels above their top), the module is
					// pushed up by its own height, since inventory rows are negative going down:
					// -14 with height 2 becomes -12.
					if (vCurPos.Y > oInvRect.Top - 10) {
						nMY += m_oDraggingModule.MGridHeight;
					}
					m_oDraggingModule.XOffset = nMX;
					m_oDraggingModule.YOffset = nMY;
				}
				// Every drop not handled above, including a drop on the ship that failed, goes
				// back into the inventory.
				if (!bHandled) {
					Globals.Inst().Profile.AddModule(m_oDraggingModule);
				}

				m_oDraggingModule = null;
			// Skin
			} else if (m_oDraggingSkin != null) {
				oUnassignedTextArea = GetInvGridDetails(enumEditorObject.Skins, ref nUnusedWidth, ref nUnusedHeight, ref nUnusedTileWidth, ref nUnusedTileHeight);
				bHandled = false;
				if (!oUnassignedTextArea.Contains((int)vCurPos.X, (int)vCurPos.Y)) {
					oChassis = GetChassisAtCursor(vCurPos, ref bUnassigned, ref nCX, ref nCY);

					if (oChassis != null) {
						// A chassis's existing skin id is turned into a new inventory skin before
						// it is replaced.
						if (oChassis.DBSkinID != 0) {
							oNewSkin = new Skin();
							oNewSkin.DBSkinID = oChassis.DBSkinID;
							Globals.Inst().Profile.UnassignedSkins.Add(oNewSkin.PKey, oNewSkin);
						}
						oChassis.DBSkinID = m_oDraggingSkin.DBSkinID;
						bHandled = true;
					}
				}
				if (!bHandled) {
					Globals.Inst().Profile.UnassignedSkins.Add(m_oDraggingSkin.PKey, m_oDraggingSkin);
				}
				m_oDraggingSkin = null;
			}

			return false;
		} // DIMouseUp

		public bool DIKeyboardKeyDown(Key oKey, bool[] oState)
		{
			int nAmount = 0;

			// Enter Key
			if (oKey == Key.Return || oKey == Key.NumPadEnter) {
				if (m_bTyping) {
					if (AddChatMsg(Globals.Inst().GameEngine.DirectPlay.Me, m_sTypingText)) {
						NetMsg.Send_GameChat(Globals.Inst().GameEngine.DirectPlay, Globals.Inst().GameEngine.DirectPlay.Me, Globals.Inst().GameEngine.DirectPlay.PlayerWhoIsHost, m_sTypingText);
					}
				} else {
					Globals.PlaySound(SoundConstants.m_cTYPING, null);
				}
				m_bTyping = !m_bTyping;
				m_sTypingText = "";
			} else {
				// If they are typing, add the text and stop processing anything else
				if (m_bTyping) {
					if (oKey == Key.BackSpace) {
						if (m_sTypingText.Length > 0) {
							m_sTypingText = m_sTypingText.Substring(0, m_sTypingText.Length - 1);
						}
					} else {
						// Determine the letter they pressed and add it to the message
						m_sTypingText += DSMisc.KeyToChar(oKey, oState);
					}
					Globals.PlaySound(SoundConstants.m_cTYPING, null);
				} else if (oKey == Key.E) { // Editor
					// From space this opens the editor; from any other screen it returns to space,
					// so E toggles.
					LaunchEditor(true);
				} else if (oKey == Key.I) { // Character Screen
					// Same toggle rule for the character sheet.
					LaunchCharSheet(true);
				} else if (oKey == Key.U) { // Cycle the editor display
					if ((int)m_nCurrentInEditorDisplay == (int)enumEditorObject.Chassis) {
						m_nCurrentInEditorDisplay = enumEditorObject.Modules;
					} else if (m_nCurrentInEditorDisplay == enumEditorObject.Modules) {
						m_nCurrentInEditorDisplay = enumEditorObject.Skins;
					} else if (m_nCurrentInEditorDisplay == enumEditorObject.Skins) {
						m_nCurrentInEditorDisplay = enumEditorObject.Chassis;
					}
				} else if (oKey == Key.S) { // Reset the zoom
					AdjustZoomLevel(m_cDEFAULT_ZOOM);
				} else if (m_nCurrentScreen == enumGameScreen.Editor) {
					int nPage = 0;
					// Flipping Pages
					if ((int)m_nCurrentInEditorDisplay == (int)enumEditorObject.Chassis) {
						nPage = m_nChassisPage;
					} else if (m_nCurrentInEditorDisplay == enumEditorObject.Modules) {
						nPage = m_nModulePage;
					} else if (m_nCurrentInEditorDisplay == enumEditorObject.Skins) {
						nPage = m_nSkinPage;
					}
					if (oKey == Key.LeftArrow) {
						// Left Arrow Key		
						nAmount = -1;
					} else if (oKey == Key.RightArrow) {
						// Right Arrow Key
						nAmount = 1;
					}
					// Shift multiplies the step by 10 and Alt by 100, so both together move 1000
					// pages; keys other than the arrows give a step of 0.
					if (oState[(int)Key.LeftShift] || oState[(int)Key.RightShift]) {
						nAmount *= 10;
					}
					if (oState[(int)Key.LeftAlt] || oState[(int)Key.RightAlt]) {
						nAmount *= 100;
					}
					// Clamped at page 0, with no upper limit.
					nPage = DSMisc.Max(0, nPage + nAmount);

					if ((int)m_nCurrentInEditorDisplay == (int)enumEditorObject.Chassis) {
						m_nChassisPage = nPage;
					} else if (m_nCurrentInEditorDisplay == enumEditorObject.Modules) {
						m_nModulePage = nPage;
					} else if (m_nCurrentInEditorDisplay == enumEditorObject.Skins) {
						m_nSkinPage = nPage;
					}
				} else if (m_nCurrentScreen == enumGameScreen.InSpace || m_nCurrentScreen == enumGameScreen.CharSheet) {
					DSNetworkWrapper oNetworkWrapper = Globals.Inst().Network;
					// Applied locally at once and also forwarded to the host.
					Globals.Inst().OurShip.KeyProcess(this, oKey, true);

					NetMsg.Send_EntityKeyPress(oNetworkWrapper, oNetworkWrapper.PlayerWhoIsHost, Globals.Inst().OurShip, oKey, true);
				} else if (m_oDraggingChassis != null) {
					if (oKey == Key.LeftArrow) {
						// Left Arrow Key
						m_oDraggingChassis.Direction = enumChassisDirection.Left;
					} else if (oKey == Key.RightArrow) {
						// Right Arrow Key
						m_oDraggingChassis.Direction = enumChassisDirection.Right;
					} else if (oKey == Key.UpArrow) {
						// Up Arrow Key
						m_oDraggingChassis.Direction = enumChassisDirection.Up;
					} else if (oKey == Key.DownArrow) {
						// Down Arrow Key
						m_oDraggingChassis.Direction = enumChassisDirection.Down;
					}
				}
			} // typing

			return false;
		} // DIKeyboardKeyDown

		/// <summary>
		/// Key releases in space or on the character sheet go to our ship and the host, matching
		/// the presses.
		/// </summary>
		public bool DIKeyboardKeyUp(Key oKey, bool[] oState)
		{
			if (m_nCurrentScreen == enumGameScreen.InSpace || m_nCurrentScreen == enumGameScreen.CharSheet) {
				DSNetworkWrapper oNetworkWrapper = Globals.Inst().Network;
				Globals.Inst().OurShip.KeyProcess(this, oKey, false);

				NetMsg.Send_EntityKeyPress(oNetworkWrapper, oNetworkWrapper.PlayerWhoIsHost, Globals.Inst().OurShip, oKey, false);
			}
			return false;
		} // DIKeyboardKeyUp

		// This is in its' own method because it runs in its own thread
		private void CalculateModulePlacableLocsThreadingly()
		{
			// Runs on the thread started by DIMouseDown. The result is written to the shared field
			// in one assignment, and RenderEditor sees null until then; if the drag ended before
			// this runs, nothing is computed.
			if (m_oDraggingModule != null) {
				m_oaDraggingModulePlacableLocs = Globals.Inst().OurShip.GetMGridPlacableLocs(m_oDraggingModule);
			}
		} // CalculateModulePlacableLocsThreadingly
		#endregion Support Editor Methods

		#region Support Other Methods
		/// <summary>
		/// Allows the player to zoom in and out
		/// </summary>
		private void UpdateOurZoomLevel(double nElapsedTime) {
			// Z raises the zoom and A lowers it, by a step of the current zoom times the elapsed
			// time, so zoom 1 over 0.1 seconds becomes 1.1 and zoom 0.2 becomes 0.22. Skipped on
			// the server, while typing, or when the keyboard state call returns false.
			double nChange = 0;
			bool[] bBools = null;
			if (!Globals.Inst().IAmTheServer && !m_bTyping && Globals.Inst().GameEngine.DirectInput.GetKeyboardState(ref bBools)) {
				// The change is relative to the current zoom so zooming feels the same at every level
				nChange = m_nCurrentZoom * nElapsedTime;
				if (bBools[(int)Key.Z]) {
					AdjustZoomLevel(m_nCurrentZoom + nChange);
				} else if (bBools[(int)Key.A]) {
					AdjustZoomLevel(m_nCurrentZoom - nChange);
				}
				m_nCurrentZoom = DSMisc.Max(m_nCurrentZoom, 0.1);
				m_nCurrentZoom = DSMisc.Min(m_nCurrentZoom, 4);
			}
		} // UpdateOurZoomLevel

		/// <summary>
		/// Opens the editor only from space. Any other call returns to space, saves the profile,
		/// closes the hover, and queues a full update so others see the new design. Our ship counts
		/// as in play only in space, and that status is sent on every call.
		/// </summary>
		private void LaunchEditor(bool bOpen)
		{
			if ((int)m_nCurrentScreen == (int)enumGameScreen.InSpace && bOpen == true) {
				m_nCurrentScreen = enumGameScreen.Editor;
			} else {
				m_nCurrentScreen = enumGameScreen.InSpace;
				Globals.Inst().Profile.SaveToFile(false);
				CloseHoverWindow();

				// Transmit our new design
				TransmitEntity(Globals.Inst().OurShip, true);
			}
			Globals.Inst().OurShip.IsInPlay = (m_nCurrentScreen == enumGameScreen.InSpace);
			NetMsg.Send_SetEntityInPlayStatus(Globals.Inst().GameEngine.DirectPlay, Globals.Inst().OurShip);
		} // LaunchEditor

		/// <summary>
		/// Tells the hover part to stop without clearing it; DIMouseMoved or a later move replaces
		/// it.
		/// </summary>
		private void CloseHoverWindow()
		{
			if (m_oCurrentMouseHoverPart != null) {
				if (Globals.ObjectIsModule(m_oCurrentMouseHoverPart)) {
					((Module)m_oCurrentMouseHoverPart).HoverStop();
				} else if (Globals.ObjectIsChassis(m_oCurrentMouseHoverPart)) {
					((Chassis)m_oCurrentMouseHoverPart).HoverStop();
				}
			}
		} // CloseHoverWindow

		/// <summary>
		/// Opens the sheet only from space; any other call returns to space.
		/// </summary>
		private void LaunchCharSheet(bool bOpen)
		{
			if ((int)m_nCurrentScreen == (int)enumGameScreen.InSpace && bOpen == true) {
				m_nCurrentScreen = enumGameScreen.CharSheet;
			} else {
				m_nCurrentScreen = enumGameScreen.InSpace;
			}
		} // LaunchCharSheet

		/// <summary>
		/// Used for custom zooms when a new zoom value is known
		/// </summary>
		/// <param name="nNewZoom"></param>
		private void AdjustZoomLevel(double nNewZoom) {
			// Clamps to the range 0.1 to 4 and tells the starscape the ratio of old zoom to new
			// zoom, so going from 0.5 to 1.0 passes 0.5.
			double nNewTrueZoom = 1;
			// Make sure they are in the allowable range
			nNewTrueZoom = DSMisc.Max(nNewZoom, 0.1);
			nNewTrueZoom = DSMisc.Min(nNewTrueZoom, 4);
			double nChange = m_nCurrentZoom / nNewTrueZoom;
			m_oStarscape.AdjustZoomLevel(nChange);
			m_nCurrentZoom = nNewTrueZoom;
		} // AdjustZoomLevel
		#endregion Support Other Methods

		#region Properties
		public string SessionName
		{
			get { return m_sSessionName; }
			set { m_sSessionName = value; }
		}
		public string GUID
		{
			get { return m_sGUID; }
			set { m_sGUID = value; }
		}
		/// <summary>
		/// Reads through to the profile; if that throws, the error is shown and null is returned.
		/// </summary>
		public DSSortedList UnassignedChassis
		{
			get {
				DSSortedList oReturn = null;
				try {
					oReturn = Globals.Inst().Profile.UnassignedChassis;
				} catch (Exception err) {
					DSMisc.ShowErrors(err);
				}
				return oReturn;
			}
			set { Globals.Inst().Profile.UnassignedChassis = value; }
		}
		public DSSortedList UnassignedModules
		{
			get { return Globals.Inst().Profile.UnassignedModules; }
			set { Globals.Inst().Profile.UnassignedModules = value; }
		}
		public Rectangle AreaToDrawAt
		{
			get { return m_oAreaToDrawAt; }
		}
		public Entity EntityCenteredOn
		{
			get { return m_oEntityCenteredOn; }
		}
		public Vector2 EntityOffset
		{
			get { return m_vEntityOffset; }
		}
		/// <summary>
		/// This is m_nZoomLevel, not the drawing zoom; CurrentZoom returns that one.
		/// </summary>
		public double ZoomLevel
		{
			get { return m_nZoomLevel; }
			set { m_nZoomLevel = value; }
		}
		public RenderSettings LastRenderSettingsUsed
		{
			get { return m_oLastRenderSettingsUsed; }
		}
		public Zones Zones
		{
			get { return m_oZones;}
		}
		public WaveManager WaveManager
		{
			get { return m_oWaveManager; }
		}
		/// <summary>
		/// Board width in world units. The board is centered on the origin, spanning -3000 to 3000,
		/// and spawning and the star area both use it.
		/// </summary>
		public double Width
		{
			get { return 6000; }
		}
		public double Height
		{
			get { return 6000; }
		}
		public double CurrentZoom
		{
			get { return m_nCurrentZoom; }
		}
		public bool Debug_NoAI
		{
			get { return m_bDebug_NoAI; }
			set { m_bDebug_NoAI = value; }
		}
		public bool Debug_Pause
		{
			get { return m_bDebug_Pause; }
			set { m_bDebug_Pause = value; }
		}
		public Starscape Starscape
		{
			get { return m_oStarscape; }
			set { m_oStarscape = value; }
		}

		public bool HaveReceivedSession
		{
			get { return m_bHaveReceivedSession; }
			set { m_bHaveReceivedSession = value; }
		}
		
		public List<Zone> ReceivingZones
		{
			get { return m_oaZones; }
			set { m_oaZones = value; }
		}
		#endregion Properties
	} // End Class Session
} // End Namespace
