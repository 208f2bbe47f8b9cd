/*
 * Runs a DirectX game loop on top of the graphics wrapper it extends. Run first raises
 * SetDeviceSettings, creates the Direct3D, sound, input, form-system, particle and network
 * objects, then raises SetRenderStates and OneTimeSceneInitialization. It loops until Dispose is
 * called or the top-most form is gone. Each pass times the frame with the performance counter, may
 * sleep to honor MaxFPS, updates FPS and polygon counts, rethrows queued network errors, renders,
 * and then moves the scene. Named state blocks are kept in one shared list that is emptied
 * whenever the device is reset or the window is resized; without a form only the timing and
 * network parts run.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectSound;
using Microsoft.DirectX.DirectPlay;
using Microsoft.Win32;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
namespace IxtaLia
{
    public class DSGameEngine : DSGraphicsWrapper
    {
        /// <summary>
        /// GDI device-capability index passed to GetDeviceCaps in GetFontSize to read the vertical
        /// dots per logical inch.
        /// </summary>
        private const int    m_cLOGPIXELSY                = 90;
        private const string m_cPARTICLESYSTEM_STATEBLOCKKEY = "Particle System State Block Key";
        private const string m_cMOUSECURSOR_VERTEXBUFFERKEY = "SYS_MouseCursor_VertexBuffer";

        /// <summary>
        /// Prefix that marks a texture key as a mouse cursor; LoadEmbededResourcesFromProject loads
        /// such keys with an extra Color.Black argument.
        /// </summary>
        public    const string m_cMOUSECURSORNAME       = "System_MouseCursor_";

        public event System.EventHandler OneTimeSceneInitialization;
        public event System.EventHandler SetDeviceSettings;
        public event System.EventHandler SetRenderStates;
        public event System.EventHandler FrameMove;
        public event System.EventHandler RenderBeforeForms;
        public event System.EventHandler RenderAfterForms;
        public event System.EventHandler DeviceRestored;


        /// <summary>
        /// Appended verbatim to the end of FrameStats, so it needs its own leading newline to
        /// appear on a separate line.
        /// </summary>
        private string       m_sUserFrameStats       = "";
        /// <summary>
        /// Rendering time and move time of the most recent frame, in seconds, measured in Run from
        /// performance-counter deltas.
        /// </summary>
        private double       m_nSecondsSpentRendering = 0;
        private double       m_nSecondsSpentMoving    = 0;
        /// <summary>
        /// Frames counted by m_nFramesSinceLastFPSCalc divided by the seconds they took; recomputed
        /// only when at least one second has accumulated.
        /// </summary>
        private double       m_dFPS                   = 0;
        private long         m_nFramesSinceLastFPSCalc = 0;

        /// <summary>
        /// Total seconds since the loop began, including any MaxFPS sleep time.
        /// </summary>
        private double       m_dAppTime               = 0;
        /// <summary>
        /// Seconds since the previous frame; Run resets it to 0 after the frame-move step, so it is
        /// nonzero only while that frame is rendered and moved.
        /// </summary>
        private double       m_dElapsedTime           = 0;
        private double       m_dElapsedTimeSinceLastFPSCalc = 0;
        private double       m_dLastFrameTime         = 0;

        /// <summary>
        /// Performance-counter value from the previous loop pass; converted to seconds with
        /// m_nTicksPerSecond.
        /// </summary>
        private long         m_nLastCounterQuery      = 0;
        private long         m_nTicksPerSecond        = 0;
        private long         m_nPolygonsRenderedLastFPSCalc = 0;
        private long         m_nPolygonsRenderedForCurrentFPSCalc = 0;
        private long         m_nPolygonsRenderedSinceLastFrame = 0;
        /// <summary>
        /// Polygons drawn between two consecutive loop starts; because it is computed at the top of
        /// Run's loop, it reports the previous frame.
        /// </summary>
        private long         m_nPolygonsRenderedPerFrame = 0;

        /// <summary>
        /// Frame-rate cap; 0 turns the cap off.
        /// </summary>
        private double         m_nMaxFPS                = 0;

        /// <summary>
        /// State blocks keyed by caller-chosen strings, created by CaptureStateBlock and disposed
        /// and dropped in OnRender and OnResize before any device reset.
        /// </summary>
        private DSSortedList     m_oLoadedStateBlocks     = new DSSortedList();
        private DSParticleSystem m_oParticleSystem        = null;
        private Microsoft.DirectX.Vector2 m_cMOUSECURSORSIZE = new Vector2(14, 14);
        private Microsoft.DirectX.Vector2 m_vFullScreenResolution = new Vector2(0, 0);
        private DSForms          m_oForms                 = null;
        private bool             m_bPaused                = false;
        private bool             m_bDisposed              = false;
        private DSSoundWrapper   m_oSound                 = null;
        private DSGameEngineInput m_oInput                = null;
        private Color            m_oBackgroundClearColor  = Color.Black;

        private LoadedTexture    m_oMouseCursor_Texture   = null;

        private DSNetworkBuffered m_oNetwork              = null;
        /// <summary>
        /// Pending network error, set by the NetworkError callback and taken and rethrown once per
        /// frame by CheckForNetworkErrors.
        /// </summary>
        private System.Exception m_oDirectPlayError       = null;
        private System.Windows.Forms.Control m_oForm      = null;
        private bool             m_bFullScreen            = false;
        private DSBufferDebug    m_oDebug;

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int cap);

        public DSGameEngine(System.Windows.Forms.Control oForm)
        {
            Constructor(oForm, "", false);
        }

        public DSGameEngine(System.Windows.Forms.Control oForm, string sDebugPath, bool bDebugMode)
        {
            Constructor(oForm, sDebugPath, bDebugMode);
        }

        private void Constructor(System.Windows.Forms.Control oForm, string sDebugPath, bool bDebugMode)
        {
            // The debug writer is created before anything else so every later step can log; an
            // empty sDebugPath selects a time-stamped file under the development application path.
            m_oDebug     = new DSBufferDebug();
            if(sDebugPath.Length > 0)
                m_oDebug.DebugPath = sDebugPath;
            else
                m_oDebug.DebugPath = DSMisc.GetDevelopmentAppPath() + 
                                    @"DSGameEngine_DebugFile_" + 
                                    System.DateTime.Now.ToString("yyyy-MM-dd hh") + "h" +
                                    System.DateTime.Now.ToString("mm") + "m" +
                                    System.DateTime.Now.ToString("ss") + "s.OUT";
            m_oDebug.DebugMode = bDebugMode;
            m_oForm      = oForm;
        }

        /// <summary>
        /// Called once from Run, after SetDeviceSettings handlers have had the chance to set
        /// FullScreen and FullScreenResolution, which Initialize reads here.
        /// </summary>
        private void InitializeDevices()
        {
            // Get ticks per second.
            m_nTicksPerSecond = DSMisc.GetQueryPerformanceFrequency();
            // The tick frequency is read first because Run divides every counter delta by it.
            DSMisc.GetQueryPerformanceCounter();

            // Initialize DirectPlay.
            m_oNetwork = new DSNetworkBuffered();
            // The network object is created even without a form, so a form-less engine can still
            // run its loop for networking alone.
            m_oNetwork.DebugMode = m_oDebug.DebugMode;

            // Initialize the graphics, sound and input devices only if we were passed a Form to use.
            if (m_oForm != null)
            {
                // This initializes Direct3D
                Initialize(m_oForm, m_bFullScreen, m_vFullScreenResolution);

                m_oSound = new DSSoundWrapper(m_oForm);  // This will throw an exception if
                                                         // Directx Sound is not installed.
                
                // Initialize the engine's objects.
                DSResourceManager.GetGlobalInstance().OnCreateDevice(Direct3DDevice);

                LoadEmbededResourcesFromProject();

                m_oInput  = new DSGameEngineInput();
                m_oInput.DebugMode = m_oDebug.DebugMode;
                m_oInput.Initialize(this.Form);
            
                m_oForms = new DSForms(m_oInput, this);
                m_oInput.Forms = m_oForms;      // Set the forms after creation because 
                                                // m_oInput must be created before m_oForms.

                m_oParticleSystem = new DSParticleSystem(this.Direct3DDevice);

                
                // Resizing triggers a device reset in windowed mode; see OnResize.
                Form.Resize += new System.EventHandler(OnResize);

                // Only a form whose immediate base type is DSWinForm gets the message hook and
                // hardware cursor; DSWinForm itself or a deeper subclass does not match this test.
                if(m_oForm.GetType().BaseType == typeof(DSWinForm))
                {
                    ((DSWinForm)m_oForm).MessageReceived += new System.EventHandler(OnWndProcMsg);
                    SetupTheMouse();
                }
            }

            // Delegate DirectPlay errors
            
            m_oNetwork.RegisterDelegate_Error(new DSNetworkWrapper.CallbackError(this.NetworkError));
        }

        /// <summary>
        /// Loads every manifest resource whose name starts with the graphics prefix as a texture,
        /// so embedded images are available by key right after the device exists.
        /// </summary>
        private void LoadEmbededResourcesFromProject()
        {
            System.Reflection.Assembly oAssembly    = null;
            string[]                   oResources   = null;
            string                     sKey         = "";
            string                     sName        = "";
            string                     sPrefix      = "IxtaLia.Graphics.";

            oAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            oResources = oAssembly.GetManifestResourceNames();

            foreach(string sResource in oResources)
            {
                sName = sResource;

                // Check if this is a texture stored in the graphics folder.
                if( sName.Length >= sPrefix.Length &&
                    sName.Substring(0, sPrefix.Length).Equals(sPrefix))
                {
                    // Example: "IxtaLia.Graphics.Arrow.png" becomes the key "System_Arrow". The
                    // last 4 characters are dropped, so the code assumes a dot and a three-letter
                    // extension.
                    sKey = sName.Substring(sPrefix.Length);
                    sKey = "System_" + sKey.Substring(0, sKey.Length - 4);

                    // Keys that begin with the cursor prefix are loaded with Color.Black as an
                    // extra argument; all other textures use the shorter overload.
                    if(DSMisc.Left(sKey, m_cMOUSECURSORNAME.Length).Equals(m_cMOUSECURSORNAME))
                        DSResourceManager.GetGlobalInstance().LoadTexture(sKey, sName, System.Drawing.Color.Black, true);
                    else
                        DSResourceManager.GetGlobalInstance().LoadTexture(sKey, sName, true);
                }
            }
        }

		/// <summary>
		/// Only raises the flag that ends Run's loop; Run then disposes the input and network
		/// objects itself.
		/// </summary>
		public void Dispose()
		{
            m_bDisposed = true;
        }

		/// <summary>
		/// Blocks until the loop ends. The order is fixed: device settings, device creation, render
		/// states, one-time scene setup, then showing the top-most form.
		/// </summary>
		public void Run()
		{
            double dPause                  = 0;
            long   nCounterCurrent         = 0;
            long   nCounterBeforeRendering = 0;
            long   nCounterAfterRendering  = 0;
            long   nCounterAfterFrameMove  = 0;
            double dStoppingLength         = 0;

            // Setup Devices, Call Callbacks, Show Window
            RaiseSetDeviceSettingsEvent();
            InitializeDevices();
            RaiseSetRenderStatesEvent();
            RaiseOneTimeSceneInitializationEvent();
            if(Form != null) TopmostForm.Show();

            // With no form, only Dispose can end the loop; with a form, the loop also ends once
            // the top-most form is closed.
            while(!m_bDisposed && (Form == null || (TopmostForm != null && TopmostForm.Created)))	  // The user has not requested an exit
			{
                m_oDebug.WriteToDebug(0, "Start Frame Advancement...");
                m_nLastCounterQuery = nCounterCurrent;
                nCounterCurrent = DSMisc.GetQueryPerformanceCounter();
                // On the first pass there is no previous counter value, so the last value is taken
                // as the current one and the first frame gets zero elapsed time.
                if(m_nLastCounterQuery == 0)
                    m_nLastCounterQuery = nCounterCurrent;
                dStoppingLength = (double)(nCounterCurrent - m_nLastCounterQuery) / (double)m_nTicksPerSecond;
                m_dElapsedTime           += dStoppingLength;
                m_dElapsedTimeSinceLastFPSCalc += dStoppingLength;

                if(m_nLastCounterQuery != 0)
                    m_dAppTime               += dStoppingLength;

                // Frame cap example: MaxFPS 60 gives 1/60 ≈ 0.01667 s; if 0.005 s has passed, the
                // pause is (0.01667 − 0.005) × 1000 ≈ 11.67 ms, truncated to 11 by the int cast.
                if( m_dElapsedTime < (1 / m_nMaxFPS) && 
                    m_nMaxFPS != 0)
                {
                    dPause = ((1 / m_nMaxFPS) - m_dElapsedTime) * 1000;

                    // The short interval is removed from every accumulator and replaced after the
                    // sleep by a fresh measurement from the same starting counter, so the time is
                    // counted once and the sleep is included.
                    m_dElapsedTime           = 0;
                    m_dElapsedTimeSinceLastFPSCalc -= dStoppingLength;
                    m_dAppTime               -= dStoppingLength;

                    m_oDebug.WriteToDebug(1, "Too Fast To Render, ElapsedTime:" + 
                        m_dElapsedTime.ToString() + " Sleep:" + dPause.ToString());
                    System.Threading.Thread.Sleep((int)dPause);

                    nCounterCurrent = DSMisc.GetQueryPerformanceCounter();
                    dStoppingLength = (double)(nCounterCurrent - m_nLastCounterQuery) / (double)m_nTicksPerSecond;

                    m_oDebug.WriteToDebug(1, "...Finished Sleeping, Time passed:" + dStoppingLength.ToString());

                    m_dElapsedTime += dStoppingLength;
                    m_dElapsedTimeSinceLastFPSCalc += dStoppingLength;
                    m_dAppTime               += dStoppingLength;
                }

                m_dLastFrameTime             = m_dAppTime;
                m_nPolygonsRenderedPerFrame = this.PolygonsRendered - m_nPolygonsRenderedSinceLastFrame;
                m_nPolygonsRenderedSinceLastFrame = this.PolygonsRendered;
                // Calculate FPS per second.
                if(m_dElapsedTimeSinceLastFPSCalc >= 1)
                {
                    m_nPolygonsRenderedForCurrentFPSCalc = this.PolygonsRendered - m_nPolygonsRenderedLastFPSCalc;
                    m_nPolygonsRenderedLastFPSCalc = this.PolygonsRendered;

                    m_dFPS = m_nFramesSinceLastFPSCalc / m_dElapsedTimeSinceLastFPSCalc;                    
                    m_dElapsedTimeSinceLastFPSCalc = 0;
                    m_nFramesSinceLastFPSCalc = 0;
                }

                // Check for DirectPlay errors
                CheckForNetworkErrors();
                
                // Record the clock time before we start rendering.
                nCounterBeforeRendering = DSMisc.GetQueryPerformanceCounter();

                // Render if there is no chance of crashing.
                if(Form != null && TopmostForm.WindowState != FormWindowState.Minimized)
                    OnRender();

                m_nFramesSinceLastFPSCalc++;

                // Record the clock time after we finish rendering.
                nCounterAfterRendering = DSMisc.GetQueryPerformanceCounter();

                // Move the scene
                RaiseFrameMoveEvent(m_dElapsedTime, m_dAppTime);
                this.OnFrameMove(m_dElapsedTime, m_dAppTime);
                
                // Record the clock time after we finish moving.
                nCounterAfterFrameMove = DSMisc.GetQueryPerformanceCounter();
                m_dElapsedTime = 0;

                // A minimized window sleeps 100 ms per pass, and an unfocused or inactive one
                // sleeps 10 ms, so the loop yields the CPU when it is not in front.
                if(Form != null && TopmostForm.WindowState == FormWindowState.Minimized)
                    System.Threading.Thread.Sleep(100);
                else if(Form != null)
                {
                    if(!HasFocus || TopmostForm != System.Windows.Forms.Form.ActiveForm)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }

                // Lets Windows Forms process pending messages; the window and its events depend on
                // this call because the loop never returns to a message pump.
                System.Windows.Forms.Application.DoEvents();
                
                // Process the time of frame performance.
                m_nSecondsSpentRendering = ((double)nCounterAfterRendering - (double)nCounterBeforeRendering) / m_nTicksPerSecond;
                m_nSecondsSpentMoving    = ((double)nCounterAfterFrameMove - (double)nCounterAfterRendering) / m_nTicksPerSecond;

                m_oDebug.WriteToDebug(1, this.FrameStats.ToString());
            }

            // Cleanup
            if(m_oInput != null)
                m_oInput.Dispose();

            if(m_oNetwork != null)
                m_oNetwork.Dispose();
        }

        /// <summary>
        /// Draws one frame when the device reports it is usable, and otherwise handles device loss.
        /// A lost device sleeps 500 ms. A device needing reset has its state blocks dropped, is
        /// reset with its current presentation parameters, has resources restored, and then raises
        /// DeviceRestored and SetRenderStates.
        /// </summary>
        private void OnRender()
        {
            m_oDebug.WriteToDebug(2, "Starting Render3DEnvironment( Time:" + 
                m_dAppTime.ToString() + " Elapsed:" + m_dElapsedTime.ToString() + " )");

            int nCooperativeLevel = 0;
            // If the device is missing, nCooperativeLevel stays 0 and neither recovery branch
            // below runs.
            if(this.Direct3DDevice != null && this.Direct3DDevice.CheckCooperativeLevel(out nCooperativeLevel))
            {
                try
                {
                    // Clear the backbuffer and the zbuffer
                    Direct3DDevice.Clear(ClearFlags.Target | ClearFlags.ZBuffer, m_oBackgroundClearColor, 1.0f, 0);

                    // Begin the scene.  All rendering functions must occur within a BeginScene()
                    // EndScene() block.
                    Direct3DDevice.BeginScene();

                    // Render the particle system
                    this.m_oParticleSystem.Render(this.WorldViewUpperLeft);

                    // Setup the render states for sprite rendering.

                    this.SpriteEngine.Begin(SpriteFlags.AlphaBlend);
                    RaiseRenderBeforeFormsEvent(m_dElapsedTime, m_dAppTime);
                    m_oForms.Render();
                    RaiseRenderAfterFormsEvent(m_dElapsedTime, m_dAppTime);
                    SpriteEngine.End();

                    // Present the results to users
                    m_oDebug.WriteToDebug(2, "Starting Direct3DDevice.Present");
                    Direct3DDevice.EndScene();
                    Direct3DDevice.Present();
                }
                catch(Microsoft.DirectX.Direct3D.DeviceLostException)
                {
                    // The cooperative level is queried again so the branches after the try block
                    // can see why the frame failed and act on it.
                    Direct3DDevice.CheckCooperativeLevel(out nCooperativeLevel);
                }
                catch(Microsoft.DirectX.Direct3D.DeviceNotResetException)
                {
                    Direct3DDevice.CheckCooperativeLevel(out nCooperativeLevel);
                }
            }
            if(nCooperativeLevel == (int)Microsoft.DirectX.Direct3D.ResultCode.DeviceLost)
            {
                System.Threading.Thread.Sleep(500);
            }
            else if(nCooperativeLevel == (int)Microsoft.DirectX.Direct3D.ResultCode.DeviceNotReset)
            {
                // State blocks are disposed before Reset; later calls to CaptureStateBlock create
                // fresh ones because the list is empty.
                for(int nI = 0; nI < m_oLoadedStateBlocks.Count; ++nI)
                    ((Microsoft.DirectX.Direct3D.StateBlock)m_oLoadedStateBlocks.GetByIndex(nI)).Dispose();
                m_oLoadedStateBlocks = new DSSortedList();
                Direct3DDevice.Reset(new PresentParameters[] { Direct3DDevice.PresentationParameters });
                DSResourceManager.GetGlobalInstance().OnRestore3DDeviceObjects();
                RaiseDeviceRestoredEvent();
                // Render states are raised after the restore so handlers can apply them to the
                // reset device.
                RaiseSetRenderStatesEvent();
            }

            m_oDebug.WriteToDebug(2, "...Starting Direct3DDevice.Present");
        }

        /// <summary>
        /// Discards all state blocks on every resize, but resets and restores the device only in
        /// windowed mode.
        /// </summary>
        private void OnResize(object sender, System.EventArgs e)
        {
            Microsoft.DirectX.Direct3D.StateBlock oState = null;
            for(int nI = 0; nI < m_oLoadedStateBlocks.Count; ++nI)
            {
                oState = (Microsoft.DirectX.Direct3D.StateBlock)m_oLoadedStateBlocks.GetByIndex(nI);
                oState.Dispose();
                oState = null;
            }
            m_oLoadedStateBlocks = new DSSortedList();
            
            if(!FullScreen)
            {
                Direct3DDevice.Reset(new PresentParameters[] { Direct3DDevice.PresentationParameters });
                DSResourceManager.GetGlobalInstance().OnRestore3DDeviceObjects();
                RaiseDeviceRestoredEvent();
                RaiseSetRenderStatesEvent();
            }
        }

        /// <summary>
        /// Chooses the hardware cursor image: the forms' cursor key for the current mouse position
        /// first, then the texture set through MouseTextureKey, and otherwise none, which leaves
        /// the cursor unchanged.
        /// </summary>
        private void SetupTheMouse()
        {
            string              sCursorName = "";
            string              sTextureKey = "";
            Microsoft.DirectX.Direct3D.Surface oMyCursor = null;
            LoadedTexture       oMyTexture  = null;

            sCursorName = m_oForms.GetCurrentCursorTextureKey(DirectInput.MouseCursor);
            
            // An empty key from the forms is treated like no key, so it falls through to the
            // configured cursor texture.
            if(sCursorName != null && sCursorName.Length == 0)
                sCursorName = null;

            if(sCursorName != null)
            {
                sTextureKey = sCursorName;
            }
            else if(m_oMouseCursor_Texture != null)
            {
                sTextureKey = m_oMouseCursor_Texture.sFileName;
            }
            else
            {
                sTextureKey = "";
            }

            if(sTextureKey.Length > 0)
            {
                oMyTexture  = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sTextureKey);
                // A surface is built from the stored texture stream only to pass to
                // SetCursorProperties with a hotspot of (0, 0); it is disposed right after.
                oMyCursor = Surface.FromStream(Direct3DDevice, oMyTexture.oStream, Pool.Default);

                Direct3DDevice.SetCursorProperties(0, 0, oMyCursor);

                Direct3DDevice.ShowCursor(true);

                oMyCursor.ReleaseGraphics();
                oMyCursor.Dispose();
            }
        }

        /// <summary>
        /// Hooked in InitializeDevices to the form's message event; mouse-move and set-cursor
        /// messages keep the hardware cursor visible.
        /// </summary>
        public void OnWndProcMsg(object sender, System.EventArgs e)
        {
            DSMessageArgs oArgs = (DSMessageArgs)e;
            if(oArgs.Msg == DSNativeMethods.WindowMessage.MouseMove ||
               oArgs.Msg == DSNativeMethods.WindowMessage.SetCursor)
            {
                this.Direct3DDevice.ShowCursor(true);
            }
        }

        /// <summary>
        /// Advances engine-owned state for one frame, in this order: buffered input, buffered
        /// network events, particles (only when not paused), and then forms with the same time
        /// values.
        /// </summary>
        private void OnFrameMove(double dElapsedTime, double dAppTime)
        {
            m_oDebug.WriteToDebug(1, "Starting FrameMove( Time:" + 
                dAppTime.ToString() + " Elapsed:" + dElapsedTime.ToString() + " )");

            if(m_oInput != null)
            {
                m_oDebug.WriteToDebug(2, "Starting m_oInput.ProccessBufferedEvents");
                m_oInput.ProccessBufferedEvents();
            }

            m_oNetwork.ProccessBufferedEvents();

            if(!Paused && m_oParticleSystem != null)
            {
                m_oDebug.WriteToDebug(2, "Starting m_oParticleSystem.Advance");
                m_oParticleSystem.Advance(dElapsedTime);
            }

            m_oDebug.WriteToDebug(2, "Starting m_odDelegate_FrameMove");
            if(m_oForms != null)
            {
                m_oForms.FrameMove(dElapsedTime, dAppTime);
            }

            m_oDebug.WriteToDebug(1, "...Stopping FrameMove");
        }

        /// <summary>
        /// Looks up the block by key, creates one that records all device state if it is missing,
        /// and captures the device's current state into it on every call, overwriting earlier
        /// captures.
        /// </summary>
        public Microsoft.DirectX.Direct3D.StateBlock CaptureStateBlock(string sKey)
        {
            Microsoft.DirectX.Direct3D.StateBlock oState = null;

            oState = (Microsoft.DirectX.Direct3D.StateBlock)m_oLoadedStateBlocks.GetByKey(sKey);
            if(oState == null)
            {
                oState = new Microsoft.DirectX.Direct3D.StateBlock(Direct3DDevice, 
                               Microsoft.DirectX.Direct3D.StateBlockType.All);
                m_oLoadedStateBlocks.Add(sKey, oState);
            }

            oState.Capture();
            return oState;
        }

        /// <summary>
        /// Throws if the key was never captured, or if the blocks were cleared by a reset or resize
        /// since the last capture.
        /// </summary>
        public void ApplyStateBlock(string sKey)
        {
            Microsoft.DirectX.Direct3D.StateBlock oState = null;

            oState = (Microsoft.DirectX.Direct3D.StateBlock)m_oLoadedStateBlocks.GetByKey(sKey);
            if(oState == null)
                throw new System.Exception("StateBlock with key of <" + sKey + "> not found.");

            oState.Apply();
        }

        /// <summary>
        /// Registered as the network error callback; repeated errors are merged into one pending
        /// error until the loop takes it.
        /// </summary>
        private void NetworkError(System.Exception oError)
        {
            m_oDirectPlayError = DSMisc.MergeErrors(oError, m_oDirectPlayError);
        }

        private void CheckForNetworkErrors()
        {
            System.Exception oError = null;
            if(m_oDirectPlayError != null)
            {
                // The pending error is swapped out under a lock, so one error is taken and cleared
                // in a single step before it is thrown.
                lock(m_oDirectPlayError)
                {
                    oError = m_oDirectPlayError;
                    m_oDirectPlayError = null;
                }

                if(oError != null)
                    throw new System.Exception("DirectPlay Threw an error", oError);
            }
        }

        /// <summary>
        /// Converts a point size to the negative pixel height used by GDI fonts; for example 12 pt
        /// at 96 dots per inch gives −(12 × 96 / 72) = −16. Integer division truncates, so 10 pt
        /// gives −13. If the form is disposed, the dots-per-inch value stays 0 and the result is 0.
        /// </summary>
        public int GetFontSize(int nFontSize)
        {
            int    nRes             = 0;
            int    nLogPixelsY = 0;
            IntPtr hDC             = System.IntPtr.Zero;
            System.Drawing.Graphics oG = null;

            if(!this.Form.IsDisposed)
            {
                oG = Form.CreateGraphics();
                hDC = oG.GetHdc();
                nLogPixelsY = GetDeviceCaps(hDC, m_cLOGPIXELSY);            
                oG.ReleaseHdc(hDC);
            }

            nRes = -((nFontSize * nLogPixelsY) / 72);
            return nRes;
        }

        protected void RaiseOneTimeSceneInitializationEvent()
        {
            System.EventArgs oE = new System.EventArgs();
            if(OneTimeSceneInitialization != null)
                OneTimeSceneInitialization(this, oE);
        }
        protected void RaiseSetRenderStatesEvent()
        {
            System.EventArgs oE = new System.EventArgs();
            if(SetRenderStates != null)
                SetRenderStates(this, oE);
        }
        protected void RaiseSetDeviceSettingsEvent()
        {
            System.EventArgs oE = new System.EventArgs();
            if(SetDeviceSettings != null)
                SetDeviceSettings(this, oE);
        }
        /// <summary>
        /// Raised from Run before OnFrameMove; the arguments carry that frame's elapsed seconds and
        /// total application seconds.
        /// </summary>
        protected void RaiseFrameMoveEvent(double dElapsedTime, double dAppTime)
        {
            DSGameEngineArgs oE = null;
            if(FrameMove != null)
            {
                oE = new DSGameEngineArgs(dElapsedTime, dAppTime);
                FrameMove(this, oE);
            }
        }
        protected void RaiseRenderBeforeFormsEvent(double dElapsedTime, double dAppTime)
        {
            DSGameEngineArgs oE = null;
            if(RenderBeforeForms != null)
            {
                oE = new DSGameEngineArgs(dElapsedTime, dAppTime);
                RenderBeforeForms(this, oE);
            }
        }
        protected void RaiseRenderAfterFormsEvent(double dElapsedTime, double dAppTime)
        {
            DSGameEngineArgs oE = null;
            if(RenderAfterForms != null)
            {
                oE = new DSGameEngineArgs(dElapsedTime, dAppTime);
                RenderAfterForms(this, oE);
            }
        }
        /// <summary>
        /// Raised after a device reset and resource restore, before SetRenderStates is raised
        /// again.
        /// </summary>
        protected void RaiseDeviceRestoredEvent()
        {
            System.EventArgs oE = null;
            if(DeviceRestored != null)
            {
                oE = new System.EventArgs();
                DeviceRestored(this, oE);
            }
        }

        public void WriteToDebug(int nLevel, string sMessage)
        {
            m_oDebug.WriteToDebug(nLevel, sMessage);
        }

        public DSParticleSystem ParticleSystem
        {
            get { return m_oParticleSystem; }
        }

        /// <summary>
        /// Setting exclusive mode also switches the input to relative mouse coordinates, and
        /// clearing it switches back to absolute ones.
        /// </summary>
        public bool MouseInExclusiveMode
        {
            get { return m_oInput.MouseInExclusiveMode; }
            set
            {
                m_oInput.MouseInExclusiveMode         = value;
                m_oInput.UseAbsoluteMouseCoordinates  = !m_oInput.MouseInExclusiveMode;
            }
        }
        public DSForms Forms
        {
            get { return m_oForms; }
        }
        public Microsoft.DirectX.Vector2 MouseCursor
        {
            get { return m_oInput.MouseCursor; }
            set
            {
                m_oInput.MouseCursor = value;
            }
        }
        public bool[] MouseButtonState
        {
            get { return m_oInput.MouseButtonState; }
        }
        public DSGameEngineInput DirectInput
        {
            get { return m_oInput; }
        }
        /// <summary>
        /// Replacing this object after Run has started means the loop and FrameStats use the new
        /// instance from then on.
        /// </summary>
        public DSNetworkBuffered DirectPlay
        {
            get { return m_oNetwork; }
            set { m_oNetwork = value; }
        }
        public System.Drawing.Color BackgroundClearColor
        {
            get { return m_oBackgroundClearColor; }
            set { m_oBackgroundClearColor = value; }
        }
        public bool DebugMode
        {
            get { return m_oDebug.DebugMode; }
            set
            {
                // A header line is written only on a change from off to on.
                if(!m_oDebug.DebugMode && value == true)
                {
                    DSBufferDebug.Inst().WriteToDebug(value, 0, 
                        "\r\n\r\nStarting Debug Log File For DSGameEngine\r\n--------------------------------------------");
                }

                m_oDebug.DebugMode = value;
            }
        }
        public string DebugPath
        {
            get { return m_oDebug.DebugPath; }
            set
            {
                m_oDebug.DebugPath = value;
                // Switching debug mode off and on again writes the start header for the new path.
                if(m_oDebug.DebugMode == true)
                {
                    this.DebugMode = false;
                    this.DebugMode = true;
                }
            }
        }
        /// <summary>
        /// Frames per second to cap the loop at; 0 removes the cap.
        /// </summary>
        public double MaxFPS
        {
            get { return m_nMaxFPS; }
            set { m_nMaxFPS = value; }
        }
        /// <summary>
        /// Setting a key looks up the loaded texture and reapplies the hardware cursor at once; the
        /// getter reads the stored texture's file name.
        /// </summary>
        public string MouseTextureKey
        {
            get { return m_oMouseCursor_Texture.sFileName; }
            set
            {
                m_oMouseCursor_Texture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(value);
                SetupTheMouse();
            }
        }
        public bool Paused
        {
            get { return m_bPaused; }
            set { m_bPaused = value; }
        }
        public string FrameStats
        {
            get
            {
                string sRes = "";
                double dMS = 0;

                // Latency is converted from seconds to whole milliseconds; for example 0.045
                // becomes "45ms".
                dMS = (m_oNetwork.Latency * 1000);
                sRes = "FPS: " + m_dFPS.ToString("f2") +
                       "\nResolution: " + this.BackBufferSize +
                       "\nPolygons per Frame: " + m_nPolygonsRenderedPerFrame.ToString() + 
                       "\nRender Time: " + m_nSecondsSpentRendering.ToString("f4") + "s" +
                       "\nMove Time: "   + m_nSecondsSpentMoving.ToString("f4") + "s"  +
                       "\nLatency: " + dMS.ToString("0") + "ms" +
                       m_sUserFrameStats;

                return sRes;
            }
        }
        public string UserFrameStats
        {
            get { return m_sUserFrameStats; }
            set { m_sUserFrameStats = value; }
        }
        public double AppTime
        {
            get { return m_dAppTime; }
        }
        /// <summary>
        /// Nonzero only between the start of a loop pass and the end of its frame-move step; it
        /// reads 0 from code that runs during DoEvents.
        /// </summary>
        public double ElapsedTime
        {
            get { return m_dElapsedTime; }
        }
        public long  PolygonsRenderedPerFrame
        {
            get { return m_nPolygonsRenderedPerFrame; }
        }
        /// <summary>
        /// Polygons drawn during the last completed FPS interval of at least one second.
        /// </summary>
        public long PolygonsRenderedPerSecond
        {
            get { return m_nPolygonsRenderedForCurrentFPSCalc; }
        }
        public DSSoundWrapper DirectSound
        {
            get { return m_oSound; }
        }
        public Vector2 FullScreenResolution
        {
            get { return m_vFullScreenResolution; }
            set { m_vFullScreenResolution = value; }
        }
        /// <summary>
        /// Read once when the devices are created in Run, and on each resize to decide whether to
        /// reset the device.
        /// </summary>
        public bool FullScreen
        {
            get { return m_bFullScreen; }
            set { m_bFullScreen = value; }
        }
    }
}
