namespace IxtaLia
{
//*************************** NAMESPACES *****************************************
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
	
    /// <summary>
    /// Wraps DirectInput mouse and keyboard devices for one control. Each device gets a background
    /// thread that blocks on an AutoResetEvent that DirectInput signals. That thread compares the
    /// new state with the last one and raises the registered callbacks. Callbacks therefore run on
    /// those worker threads, not on the UI thread.
    /// </summary>
    public class DSInputWrapper
    {
        #region ====================== Variables

        private Thread	                  m_oMouseThreadData;
        private AutoResetEvent            m_oMouseEventFire;
		private Device                    m_oMouseDevice;
        private Thread                    m_oMouseAquireThread;

        private bool m_bCapsLockToggled;
        private bool m_bNumLockToggled;
        private bool m_bMouseInExclusiveMode;
        
        private Device                    m_oKeyboardDevice;
        private Thread			          m_oKBThreadData;
        private AutoResetEvent            m_oKBEventFire;
        private Thread                    m_oKeyboardAquireThread;

        /// <summary>
        /// Indexed by DirectInput Key value, with 238 slots so that index 237 is valid; slot 0 is
        /// never read or written. Each keyboard event replaces the whole array rather than changing
        /// it in place.
        /// </summary>
        private bool[]                    m_baLastKeyboardState;
        /// <summary>
        /// Stays null until the first mouse event inside the client area. That first event only
        /// records the state and raises no button up or down.
        /// </summary>
        private bool[]                    m_baLastMouseButtonState;
		
		/// <summary>
		/// In relative mode this point moves by the summed deltas. In absolute mode it is
		/// overwritten with the Windows cursor position in client coordinates.
		/// </summary>
		private Vector2		              m_oMouseCursorLocation      = new Vector2(0.0f, 0.0f);
		private bool                      m_bFormHasFocus             = true;
        /// <summary>
        /// True means the cursor comes from the Windows cursor position. False means it is built
        /// from DirectInput deltas and clamped to the client size.
        /// </summary>
        private bool                      m_bUseCLRMouseImput         = true;
        
        // Error delegates 
        public delegate void              CallbackError               (System.Exception oError);
        /// <summary>
        /// The bool return values of all callbacks are ignored by the wrapper.
        /// </summary>
        public delegate bool              CallbackMouseUp             (Vector2 vCurPos, long nButton);
		public delegate bool              CallbackMouseDown           (Vector2 vCurPos, long nButton);
        public delegate bool              CallbackMouseWheelMove      (long nDirection);
        public delegate bool              CallbackMouseMoved          (Vector2 vCurPos, Microsoft.DirectX.DirectInput.MouseState oMouseStateData, bool[] baButtons);

        public delegate bool              CallbackKeyboardKeyDown     (Microsoft.DirectX.DirectInput.Key oKey, bool[] oState);
        public delegate bool              CallbackKeyboardKeyUp       (Microsoft.DirectX.DirectInput.Key oKey, bool[] oState);
        
        private CallbackMouseUp           m_odDelegate_MouseUp;
        private CallbackMouseDown         m_odDelegate_MouseDown;

        private CallbackMouseWheelMove    m_odDelegate_MouseWheelMove;	
        private CallbackMouseMoved        m_odDelegate_MouseMoved;

        private CallbackKeyboardKeyDown   m_odDelegate_KeyboardKeyDown;
        private CallbackKeyboardKeyUp     m_odDelegate_KeyboardKeyUp;
        private CallbackError             m_odDelegate_Error;
        
        private System.Windows.Forms.Control                 m_oForm;
        private System.Windows.Forms.Form                    m_oTopmostForm;
        private DSBufferDebug             m_oDebug;
	
        #endregion




        #region ======================== Initialize

        /// <summary>
        /// Names the debug file after the current time using the pattern yyyy-MM-dd hh, then "h",
        /// minutes, "m", seconds and "s.OUT". The hour is in 12-hour form, so a morning run and an
        /// afternoon run can produce the same name.
        /// </summary>
        public DSInputWrapper()
        {
            m_oDebug = new DSBufferDebug();
            m_oDebug.DebugPath = 
                DSMisc.GetDevelopmentAppPath() + "DSInputWrapper_DebugFile_" +
                    DateTime.Now.ToString("yyyy-MM-dd hh") + "h" +
                    DateTime.Now.ToString("mm") + "m" +
                    DateTime.Now.ToString("ss") + "s.OUT";
        } // End constructor


        public DSInputWrapper(string sDebugPath, bool bDebugMode)
        {
            m_oDebug = new DSBufferDebug();
            m_oDebug.DebugPath = sDebugPath;
            m_oDebug.DebugMode = bDebugMode;
        } // End constructor



        /// <summary>
        /// Call this once the control exists. The hooks go on the top-level form, because
        /// activation, deactivation and load are form events; they also decide focus and when the
        /// devices are built. If the form is not created yet, InitMouse and InitKeyboard do nothing
        /// here, and the Load handler builds the devices later.
        /// </summary>
        public void Initialize(System.Windows.Forms.Control oForm)
        {
            this.m_oDebug.WriteToDebug(1, "DSInputWrapper Initialize...");

            // Set ref
            m_oForm = oForm;
			
            // TopmostForm walks up from oForm, so m_oForm must be set before this line.
            TopmostForm.Activated  += new EventHandler(this.frmSource_Activated);
			TopmostForm.Deactivate += new EventHandler(this.frmSource_Deactivated);
			TopmostForm.Load       += new EventHandler(this.frmSource_Load);
            // Mono's X11 forms raise Activated only under a window manager; taking the focus
            // acquires the devices too.
            TopmostForm.GotFocus   += new EventHandler(this.frmSource_Activated);

            // Buffer
            m_baLastKeyboardState = new bool[238];

            // Form has focus
            m_bFormHasFocus = true;


            // Event objects
            InitMouse();
            // Each Init call creates its device only while the device field is null, so a second
            // call from the Load handler does nothing.
            InitKeyboard();
            
            this.m_oDebug.WriteToDebug(1, "...DSInputWrapper Initialize(" + Form.Created.ToString() + ")");
        } // End Initialize



        // Dispose
        public virtual void Dispose()
        {
            this.m_oDebug.WriteToDebug(1, "Dispose...");

            // Release DirectInput Event object
            if (null != m_oMouseEventFire)
            {
                // Setting the event wakes the thread blocked in WaitOne. Nulling the field
                // afterwards makes its while condition fail on the next check, so the loop ends.
                m_oMouseEventFire.Set();
                m_oMouseEventFire = null;
            } // End if
            if (null !=m_oKBEventFire)
            {
                m_oKBEventFire.Set();
                m_oKBEventFire = null;
            } // End if

            // Release thread
            if (null != m_oMouseThreadData)
            {
                // Only a thread in the Running state is aborted. A thread blocked in WaitOne is in
                // WaitSleepJoin, so it is left to leave its loop on its own.
                if (ThreadState.Running == m_oMouseThreadData.ThreadState)
                {
                    m_oMouseThreadData.Abort();
                } // Endif
            } // End if
            m_oMouseThreadData = null;

            if (null != m_oKBThreadData)
            {
                if (ThreadState.Running == m_oKBThreadData.ThreadState)
                {
                    m_oKBThreadData.Abort();
                } // Endif
            } // End if
            m_oKBThreadData = null;

            // Release thread
            if (null != m_oMouseAquireThread)
            {
                m_oMouseAquireThread.Abort();
            }
            else
            {
                // Release DirectInput uDevice object
                if (null != m_oMouseDevice)
                {
                    m_oMouseDevice.Unacquire();
                    m_oMouseDevice.Dispose();
                    m_oMouseDevice = null;
                } // End if
            } // End if
            m_oMouseAquireThread = null;

            // Release thread
            if (null != m_oKeyboardAquireThread)
            {
                m_oKeyboardAquireThread.Abort();
            }
            else if (null != m_oKeyboardDevice)
            {
                // Takes the same lock as GetKeyboardStateFromDevice, so the device is not disposed
                // in the middle of a state read.
                lock (m_oKeyboardDevice)
                {
                    // Release DirectInput uDevice object
                    if (null != m_oKeyboardDevice)
                    {
                        m_oKeyboardDevice.Unacquire();
                        m_oKeyboardDevice.Dispose();
                        m_oKeyboardDevice = null;
                    } // End if
                } // End lock
            } // End if
            m_oKeyboardAquireThread = null;
            
			m_oDebug.FlushBuffer();
            this.m_oDebug.WriteToDebug(1, "...Dispose");
        } // End dispose()


        #endregion


        #region ================ Functions

        /// <summary>
        /// Clearing the flag makes both event threads drop their events until the form is activated
        /// again.
        /// </summary>
        private void frmSource_Deactivated(object sender, EventArgs e) 
        {

            this.m_oDebug.WriteToDebug(1, "frmSource_Deactivated...");
            // Assume that we don't have focus
            m_bFormHasFocus = false;
            
            this.m_oDebug.WriteToDebug(1, "...frmSource_Deactivated");
            
        } // End frmSource_Deactivated



        /// <summary>
        /// Form.Created is false while the application is shutting down. Acquiring then would touch
        /// a closing window, so the handler skips it. Both acquire calls run on the UI thread here,
        /// not on separate threads.
        /// </summary>
        private void frmSource_Activated(object sender, EventArgs e) 
        {
            this.m_oDebug.WriteToDebug(1, "frmSource_Activated...(" + Form.Created.ToString() + ")");
            
            // Process only if created, ignore on close of child (sender/e both state that the child is closing the app)
            if (Form.Created)
            {
                // Have focus
                m_bFormHasFocus = true;

                ThreadBasedTryToAquireMouse();
                ThreadBasedTryToAquireKeyboard();
            } // End if

            this.m_oDebug.WriteToDebug(1, "...frmSource_Activated(" + Form.Created.ToString() + ")");
        } // End frmSource_Activated



        /// <summary>
        /// Builds the devices once the window handle exists. This covers the case where Initialize
        /// ran before the form was created.
        /// </summary>
        private void frmSource_Load(object sender, EventArgs e) 
        {
            this.m_oDebug.WriteToDebug(1, "frmSource_Load...(" + Form.Created.ToString() + ")");
            InitMouse();
            InitKeyboard();

            this.m_oDebug.WriteToDebug(1, "...frmSource_Load(" + Form.Created.ToString() + ")");
        } // End frmSource_Load
    
        #endregion


        #region =============== Initialization

        delegate void DelegateInitDevices();

		// INITIALIZE MOUSE
        private void InitMouse()
		{

            // DirectInput devices and the cooperative level are bound to the window. Creation is
            // therefore marshalled to the UI thread, and the call blocks until that thread has run
            // it.
            if (this.Form.InvokeRequired)
            {
		        DelegateInitDevices odDelegate = new DelegateInitDevices(this.InitMouse);
                Form.Invoke(odDelegate);
                return;
            } // End if

            System.Boolean bFormIsCreated = Form.Created;
            this.m_oDebug.WriteToDebug(2, "InitMouse...(" + bFormIsCreated.ToString() + ")");

            // Process only if created
            if (bFormIsCreated)
            {
			    // Create the mouse device
                if (null == m_oMouseDevice)
                {

                    // Seeds the cursor from the real Windows position, so relative mode starts
                    // where the pointer actually is.
                    m_oMouseCursorLocation = ConvertWinMousePointToOurMousePoint();
                    
                    m_oMouseEventFire = new AutoResetEvent(false);
				    // The wait thread is started before the device exists. It only blocks on the
				    // event until SetEventNotification links that event to the device.
				    m_oMouseThreadData = new Thread(new ThreadStart(this.MouseEvent));
				    m_oMouseThreadData.IsBackground = true;
            
				    // Go
				    m_oMouseThreadData.Start();

			        // When creation fails, a message box is shown and InitMouse returns
			        // without setting a cooperative level or notification.
			        try
			        {
				        // This may throw an InputException
				        m_oMouseDevice = new Device(SystemGuid.Mouse);
				        m_oMouseDevice.SetDataFormat(DeviceDataFormat.Mouse);
				
                        this.m_oDebug.WriteToDebug(3, "Device created");
			        } // End Try
			        catch (InputException)
			        {
                        this.m_oDebug.WriteToDebug(3, "Failed to create device, 'Unable to create device.  App will now exit'");
                        MessageBox.Show("Unable to create device.  App will now exit.");
                        return;
			        } // End catch

			        // Set Exclusive mode
			        if (m_bMouseInExclusiveMode)
			        {
				        // In exclusive mode, other applications get no mouse input while this
				        // window is in the foreground.
				        m_oMouseDevice.SetCooperativeLevel(TopmostForm, CooperativeLevelFlags.Exclusive | CooperativeLevelFlags.Foreground);
			        }
			        else 
			        {
				        m_oMouseDevice.SetCooperativeLevel(TopmostForm, CooperativeLevelFlags.Foreground | CooperativeLevelFlags.NonExclusive);
			        } // End if
				

			        // Set notification
				    m_oMouseDevice.SetEventNotification(m_oMouseEventFire);
			    }
                else
                {
                    this.m_oDebug.WriteToDebug(3, "Mouse Already Inited, not doing it again");
                } // End if
            }
            else
            {
                this.m_oDebug.WriteToDebug(3, "Form not created, not initing mouse");            
            } // End if
            this.m_oDebug.WriteToDebug(2, "...InitMouse");
		} // End InitMouse()



		// INITIALIZE KEYBOARD
		private void InitKeyboard()
		{

            if (this.Form.InvokeRequired)
            {
                DelegateInitDevices odDelegate = new DelegateInitDevices(this.InitKeyboard);
                Form.Invoke(odDelegate);
                return;
            } // End if

            System.Boolean bFormIsCreated = Form.Created;

            this.m_oDebug.WriteToDebug(2, "InitKeyboard...(" + bFormIsCreated.ToString() + ")");
            // Process only if created
            if (bFormIsCreated)
            {

			    // Create the keyboard device
                if (null == m_oKeyboardDevice)
                {

                    // Same order as for the mouse: the event and the wait thread come first, then
                    // the device that will signal the event.
                    m_oKBEventFire = new AutoResetEvent(false);
				    m_oKBThreadData = new Thread(new ThreadStart(this.KeyboardEvent));
				    m_oKBThreadData.IsBackground = true;

				    // Go
				    m_oKBThreadData.Start();

				    CooperativeLevelFlags ctFlags = CooperativeLevelFlags.NonExclusive;
				    ctFlags |= CooperativeLevelFlags.Foreground;

			        try
			        {
				        // This may throw an InputException
				        m_oKeyboardDevice = new Device(SystemGuid.Keyboard);
				        m_oKeyboardDevice.SetDataFormat(DeviceDataFormat.Keyboard);
				
                        this.m_oDebug.WriteToDebug(3, "Device created");
			        } // End Try
			        catch (InputException)
			        {
                        this.m_oDebug.WriteToDebug(3, "Failed to create device, 'Unable to create device.  App will now exit'");
				        // As on the mouse path, a failed keyboard creation returns before any
				        // cooperative level or notification is set.
				        return;
			        } // End catch

			        // Set Exclusive mode
				    m_oKeyboardDevice.SetCooperativeLevel(TopmostForm, ctFlags);
                    // DirectInput buffer size of 8 entries. State is read with
                    // GetCurrentKeyboardState, so the buffer is not drained here.
                    m_oKeyboardDevice.Properties.BufferSize = 8;
				    m_oKeyboardDevice.SetEventNotification(m_oKBEventFire);
			    }
                else
                {
                    this.m_oDebug.WriteToDebug(3, "Keyboard Already Inited, not doing it again");
                } // End if
            }
            else
            {
                this.m_oDebug.WriteToDebug(3, "Form not created, not initing keyboard");            
            } // End if
            this.m_oDebug.WriteToDebug(2, "...InitKeyboard");
		} // End InitKeyboard


        #endregion


        #region ================ Aquisition

		// LAUNCH THREAD THAT WAITS FOR WINDOW CREATION BEFORE TRYING TO ENABLE DEVICES
    	private void LaunchThreadWaitForWindowCreation()
		{
			// Loop variable
            bool    bLoopLeave = true;
            bool    bError = false;
            TimeSpan    tpsBailOut  = TimeSpan.MinValue;
            DateTime        dtsBailOut  = System.DateTime.Now; 
            
			this.m_oDebug.WriteToDebug(1, "LaunchThreadWaitForWindowCreation...");

			this.m_oDebug.WriteToDebug(1, "LaunchThreadWaitForWindowCreation: Sleep over");
		    while (bLoopLeave)
			{
				Thread.Sleep(100);
				if (Form.Created)
				{
        	        this.m_oDebug.WriteToDebug(2, "Launching thread aquisition");
					LaunchThreadBasedAttemptToAquireMouse();
					LaunchThreadBasedAttemptToAquireKeyboard();
					bLoopLeave = false;
				} // End if

				tpsBailOut = System.DateTime.Now - dtsBailOut;
                if (tpsBailOut.TotalSeconds > 10)
                {
                    this.m_oDebug.WriteToDebug(2, "10 seconds and no window creation, bailing");
					bLoopLeave = false;
                    bError = true;
                } // End if
				
			}
            if (bError)
            {
                this.m_oDebug.WriteToDebug(2, "LaunchThreadWaitForWindowCreation failed to register window creation");
                // Called without a null check, so an error callback must be registered before this
                // path runs.
                m_odDelegate_Error(new Exception("Failed to register window creation for DirectInput."));
            } // End if

			this.m_oDebug.WriteToDebug(1, "...LaunchThreadWaitForWindowCreation");
       } // End fn



		// LAUNCH THREAD TO ATTEMPT AQUISITION
		private void LaunchThreadBasedAttemptToAquireMouse()
		{
            // Only one acquire thread per device at a time. The thread clears this field itself
            // when it finishes, which allows a later launch.
            if (null == m_oMouseAquireThread)
            {
                this.m_oDebug.WriteToDebug(2, "Launch thread based attempt to aquire mouse");
                m_oMouseAquireThread = new Thread(new ThreadStart(this.ThreadBasedTryToAquireMouse));
                m_oMouseAquireThread.IsBackground = true;
                m_oMouseAquireThread.Start();
            }
            else
            {
                this.m_oDebug.WriteToDebug(2, "Cannot launch thread based attempt to aquire mouse");
                if (null != m_oMouseAquireThread)
                {
                    this.m_oDebug.WriteToDebug(3, "Aquire thread is already busy");
                } // End if
            } // End if
		} // End LaunchThreadBasedAttemptToAquire fn



        // THREAD BASED TRY TO AQUIRE
        private void ThreadBasedTryToAquireMouse()
        {
            int     nLoopCount = 0;
            bool    bDeviceAquired = false;
			
            this.m_oDebug.WriteToDebug(3, "ThreadBasedTryToAquireMouse...(" + Form.Created.ToString() + ")");
            this.m_oDebug.WriteToDebug(3, "Mouse Inited(" + Form.Created.ToString() + ")");
            
            try
            {
                nLoopCount++;
                try
                {
    			    m_oMouseDevice.Acquire();
                
    			    bDeviceAquired = true;
                    this.m_oDebug.WriteToDebug(4, "Mouse aquired!");            
                } // End try
                catch (System.Exception e)
                {
    			    this.m_oDebug.WriteToDebug(4, "Failed on attempt1 " + nLoopCount.ToString() + " to aquire the mouse: " + e.Message);
                } // End catch
            } // End try
            catch (System.Exception e)
            {
    			this.m_oDebug.WriteToDebug(4, "Failed on attempt2 " + nLoopCount.ToString() + " to aquire the mouse: " + e.Message);
            } // End catch

            this.m_oDebug.WriteToDebug(3, "...ThreadBasedTryToAquireMouse(" + bDeviceAquired.ToString() + ")");
            // Releases the slot that LaunchThreadBasedAttemptToAquireMouse checks.
            m_oMouseAquireThread = null;
   		} // End fn



		// LAUNCH THREAD TO ATTEMPT AQUISITION
		private void LaunchThreadBasedAttemptToAquireKeyboard()
		{
            if (null == m_oKeyboardAquireThread)
            {
                this.m_oDebug.WriteToDebug(2, "Launch thread based attempt to aquire Keyboard");
                m_oKeyboardAquireThread = new Thread(new ThreadStart(this.ThreadBasedTryToAquireKeyboard));
                m_oKeyboardAquireThread.IsBackground = true;
                m_oKeyboardAquireThread.Start();
            }
            else
            {
                this.m_oDebug.WriteToDebug(2, "Cannot launch thread based attempt to aquire Keyboard");
                if (null != m_oKeyboardAquireThread)
                {
                    this.m_oDebug.WriteToDebug(3, "Aquire thread is already busy");
                } // End if
            } // End if
		} // End LaunchThreadBasedAttemptToAquire fn



        // THREAD BASED TRY TO AQUIRE
        private void ThreadBasedTryToAquireKeyboard()
        {
            int     nLoopCount = 0;
			
            this.m_oDebug.WriteToDebug(3, "ThreadBasedTryToAquireKeyboard...(" + Form.Created.ToString() + ")");
            this.m_oDebug.WriteToDebug(3, "Keyboard Inited(" + Form.Created.ToString() + ")");
            
            nLoopCount++;
            try
            {
                m_oKeyboardDevice.Acquire();
                this.m_oDebug.WriteToDebug(4, "Keyboard aquired!");
            } // End try
            catch (System.Exception e)
            {
    			this.m_oDebug.WriteToDebug(4, "Failed on attempt " + nLoopCount.ToString() + " to aquire the Keyboard (" + e.Message + ").");
            } // End catsh

            this.m_oDebug.WriteToDebug(3, "...ThreadBasedTryToAquireKeyboard");
            // Releases the slot that LaunchThreadBasedAttemptToAquireKeyboard checks.
            m_oKeyboardAquireThread = null;
   		} // End fn


        #endregion


        #region ================= Event Processing



		// MOUSE EVENT
		private void MouseEvent()
		{
			MouseState mouseData;
			bool bProcess           = false;
			byte[] baMouseButtons   = null;
			bool[] baNewButtonState = null;

            while (m_oMouseEventFire != null)
			{
                // Note: this line has changed slightly since the sample code uses the
                //		 new WaitOne method.
				m_oMouseEventFire.WaitOne(-1, false);
        	    m_oDebug.WriteToDebug(1, "Input: Mouse Event.");
		
				// Get info
				try
				{
                	m_oMouseDevice.Poll();
        	        m_oDebug.WriteToDebug(2, "Succeded on mouse poll");
				} // End try
				catch (Exception ex)
				{
        	        m_oDebug.WriteToDebug(2, "Failed to poll mouse - " + ex.Message);
					continue;
				} // End catch

				// Process only in focus
				if (m_bFormHasFocus == false)
					continue;
				else
				{
					try
					{
                        // From the sample code in the sdk                    
                        // We want to get the mouse state as quickly as possible
                        // so do the loop here
                        mouseData = m_oMouseDevice.CurrentMouseState;
                        // One byte per button. Any non-zero value counts as pressed.
                        baMouseButtons = mouseData.GetMouseButtons();
                        baNewButtonState = new bool[baMouseButtons.Length];
			
                    	for(int n=0; n < baMouseButtons.Length; n++)
                    	{
                        	baNewButtonState[n] = (baMouseButtons[n] != 0) ;
                        	bProcess = (bProcess || baNewButtonState[n]); 
                    	} // Next

                        // Only move the cursor if need be
                        if ((mouseData.X | mouseData.Y | mouseData.Z) != 0 || bProcess)
                        {
                            // Check to see if this is the jump from above
                            if ( mouseData.X > -1000 && mouseData.X < 1000 && mouseData.Y > -1000 && mouseData.Y < 1000 )
				            {
					            // Only move the cursor if this was a decent legthed move, rather than the jump
				            	// Update cursor location
                                if (false == m_bUseCLRMouseImput)
                                {
				            	    // Example: X = 790 with a delta of +25 in an 800-wide client
				            	    // area clamps to 800.
				            	    this.m_oMouseCursorLocation.X += (float)mouseData.X;
				            	    this.m_oMouseCursorLocation.Y += (float)mouseData.Y;
    					
                                    // Hard limit to client rect bounds
                                    this.m_oMouseCursorLocation.X = System.Math.Max (this.m_oMouseCursorLocation.X, 0);
				                    this.m_oMouseCursorLocation.X = System.Math.Min (this.m_oMouseCursorLocation.X, Form.ClientSize.Width);
                                    this.m_oMouseCursorLocation.Y = System.Math.Max (this.m_oMouseCursorLocation.Y, 0);
                                    this.m_oMouseCursorLocation.Y = System.Math.Min (this.m_oMouseCursorLocation.Y, Form.ClientSize.Height);
                                }
                                else
                                {
                                    this.m_oMouseCursorLocation = ConvertWinMousePointToOurMousePoint();
                                } // End if
				            	// If the mouse is outside our client area, throw out the whole event (mouse went off the area 
				            	// and came onto the client area
				            	if ( this.m_oMouseCursorLocation.X >= 0 && this.m_oMouseCursorLocation.X <= this.Form.Width && this.m_oMouseCursorLocation.Y >= 0 && this.m_oMouseCursorLocation.Y <= this.Form.Height )
				            	{
				            		// If the mouse position has changed, call the applicable function
				            		if (mouseData.X != 0 || mouseData.Y != 0)
				            		{
				            			this.MouseMoved(this.m_oMouseCursorLocation, mouseData, baNewButtonState);
				            		} // End if
        	    
				            		// If the wheel position has changed, call the applicable function
				            		if (mouseData.Z != 0)
				            		{
				            			// Z is the raw wheel delta; its sign gives the direction.
				            			this.MouseWheelMove(mouseData.Z);
				            		} // End if

				            		// Handle Mouse Up and Down events
				            		if (null == m_baLastMouseButtonState)
				            		{
				            			m_baLastMouseButtonState = baNewButtonState;
				            		}
				            		else
				            		{
				            			// Compares each button with its value in the previous
				            			// event. A change from false to true raises MouseDown and
				            			// a change from true to false raises MouseUp. Buttons that
				            			// stay down raise nothing.
				            			for (int nButton = 0; nButton < baNewButtonState.Length; nButton++)
				            			{
				            				// if mouse down
				            				if (baNewButtonState[nButton] == true && m_baLastMouseButtonState[nButton] == false)
				            					this.MouseDown(this.m_oMouseCursorLocation, nButton);
				            				// else if mouse up
				            				else if (baNewButtonState[nButton] == false && m_baLastMouseButtonState[nButton] == true)
				            					this.MouseUp(this.m_oMouseCursorLocation, nButton);
				            			} // Next
				            		} // End if


				            		// backup last mouse button state
				            		m_baLastMouseButtonState = baNewButtonState;

				            	} // End if
				            }
                        } // End if
					} // End try
                    catch (Exception ex)
                    {
        	            m_oDebug.WriteToDebug(2, "Failed to process mouse event - " + ex.Message);
                    } // End catch
				} // End if
			} // End Do			
		} // End MouseEvent



		// KEYBOARD EVENT
		private void KeyboardEvent()
		{
            bool[]                  bKeys              = null;

			while (m_oKBEventFire != null)
			{
				m_oKBEventFire.WaitOne(-1, false);
        	    m_oDebug.WriteToDebug(1, "Input: Keyboard Event.");

				// Get info
                try
                {
                	m_oKeyboardDevice.Poll();
    	            m_oDebug.WriteToDebug(2, "Succeded on keyboard poll");
                } // End try
                catch (Exception ex)
                {
    	            m_oDebug.WriteToDebug(2, "Failed to poll keyboard - " + ex.Message);
					continue;
                } // End catch

				// Process only in focus
				if (false == m_bFormHasFocus)
				{
					m_oDebug.WriteToDebug(2, "Form does not have focus, ignore this event");
					continue;
				} // End if

				// Throws if the keyboard device is null. Nothing catches that here, so the thread
				// would end.
				GetKeyboardStateFromDevice(ref bKeys);
                
                // We need to compare each key to it's previous state here
				if (null != m_baLastKeyboardState && null != bKeys)
				{
					// Walks Key values from Escape through 237. A key that is down now and was up
					// before raises a down; the reverse raises an up.
					for (Key nKey = Key.Escape; (int)nKey <= 237; nKey++)
					{
						if (true == bKeys[(int)nKey])
						{
							if (false == m_baLastKeyboardState[(int)nKey])
							{
								// The lock-key toggles are updated before the callback, so a
								// handler that reads CapsLockToggled or NumLockToggled sees the
								// new value.
								ManditoryKeyboardKeyDownProcessing(nKey, bKeys);
								this.KeyboardKeyDown(nKey, bKeys);
							} // End if
						}
						else
						{
							if (m_baLastKeyboardState[(int)nKey])
							{
								this.KeyboardKeyUp(nKey, bKeys);
							} // End if
						} // End if
					}
				} // End if

				// Back up the last keyboard state
				if (null != bKeys)
				{
					// A copy is stored, so later reads into bKeys cannot change the saved state.
					m_baLastKeyboardState = CopyKeyboardState(bKeys);
				} // End if
			} // End while
		} // End KeyboardEvent
        
        
        #endregion




        
        #region ================ Keyboard/mouse Suppliment Functions
        

        // Get mouse/keyboard state
        public bool[] GetMouseButtonState()
        {
            // Copies the first three buttons. Before the first mouse event the state is null, so
            // this throws.
            bool[] baRetVal = new bool[3];
            baRetVal[0] = m_baLastMouseButtonState[0];
            baRetVal[1] = m_baLastMouseButtonState[1];
            baRetVal[2] = m_baLastMouseButtonState[2];
            return baRetVal;
        } // End fn



        /// <summary>
        /// Reads the keyboard under a lock on the device. A failed read returns false with a null
        /// state. A read that fails the plausibility test triggers one Acquire and one retry; if
        /// the retry also fails, the state is null.
        /// </summary>
        private bool GetKeyboardStateFromDevice(ref bool[] oState)
        {		
            bool     bRetVal      = false;
            // Get the buffer data
		    if (null == m_oKeyboardDevice)
            {
                throw new Exception("Unable to retreive Keyboard state, no Keyboard device found.");
            } // End if

            
		    // threadsafe for disposal
		    lock(m_oKeyboardDevice)
		    {
                KeyboardState  oKeyboardState;
                try
                {
                    oKeyboardState = m_oKeyboardDevice.GetCurrentKeyboardState();
                    oState = CopyKeyboardState(oKeyboardState);
                    oKeyboardState = null;
                    bRetVal = true;
                } // End try
                catch 
                {
				    oState = null;
				    bRetVal = false;
				} // End catch

                // Insecurity check
				if (null != oState)
				{
					// Empericial test
					bRetVal = PerformEmpericalKeyboardTest(oState);
                    if (false == bRetVal)
                    {
						// A reading with too many keys down is taken to mean the device is out of
						// step. Reacquiring and reading once more is meant to give a usable state;
						// if that fails (focus lost), the read fails as the first one would.
                        try
                        {
                            m_oKeyboardDevice.Acquire();
                            oKeyboardState = m_oKeyboardDevice.GetCurrentKeyboardState();
                            oState = CopyKeyboardState(oKeyboardState);
                        } // End try
                        catch
                        {
                            oState = null;
                            return false;
                        } // End catch
					
                        // Empericial test
					    bRetVal = PerformEmpericalKeyboardTest(oState);
					
					    if (false == bRetVal)
					    {
						    oState = null;
					    } // End if
                    } // End if
				} // End if
		    } // End lock
            return bRetVal;
        } // End GetKeyboardStateFromDevice()


        
        /// <summary>
        /// Returns the array stored by the last keyboard event, not a copy. Because that array is
        /// replaced rather than changed, the caller holds a fixed snapshot. It is null before any
        /// keyboard event.
        /// </summary>
        public bool GetKeyboardState(ref bool[] oState)
        {		
            bool     bRetVal      = true;
            oState = m_baLastKeyboardState;
            return bRetVal;
        } // End GetKeyboardState()


        /// <summary>
        /// Builds a comma-separated list of the names of pressed keys, in Key order, for example
        /// "A, LeftShift". Returns an empty string when no key is down. oState must hold at least
        /// 238 entries.
        /// </summary>
        public string GetKeyboardTextList(bool[] oState)
        {		
            string   sRetVal      = "";
            
            // List pressed keys
            for (Key okeyIndex = Key.Escape; (int)okeyIndex <= 237; okeyIndex++)
    		{        
			    if (true == oState[(int)okeyIndex])
			    {
                    if (sRetVal.Length > 0)
                    {
                        sRetVal += ", ";
                    } // End if

                    sRetVal +=  okeyIndex.ToString();
			    } // End if
            } // End for

            return sRetVal;
        } // End GetKeyboardTextList()

        #endregion
        

        #region =============== Suppliment Functions

		// PERFORM EMPERICAL KEYBOARD TEST
		private bool PerformEmpericalKeyboardTest(bool[] oState)
		{
			bool bRetVal = false;
			long nCounter = 0;
			
			// Count the number of pressed keys (valid keys
			// are between 1 and 237
			for (Key okeyIndex = Key.Escape; (int)okeyIndex <= 237; okeyIndex++)
			{        
				if (true == oState[(int)okeyIndex])
				{
					nCounter++;
				} // End if
			} // End for

			// The number of keys is usually less than 20
			bRetVal = (nCounter < 20);
			
			return bRetVal;
		} // End PerformEmpericalKeyboardTest
		
		

		// WRITE KEYBOARD STATE
		
		public bool[] CopyKeyboardState(KeyboardState oState)
		{
			bool[] oReturn = null;

			if (null == oState)
			{
				throw new System.Exception("Keyboard state passed in was invalid.");
			} // End if
			
			// Make valid array
			oReturn = new bool[238];
			for (Key okeyIndex = Key.Escape; 
				(int)okeyIndex <= 237;
				okeyIndex = okeyIndex + 1)
			{
				oReturn[(int)okeyIndex] = oState[okeyIndex];
			} // End for

			return oReturn;
		} // End CopyKeyboardState(KeyboardState oState)
		
		

		// WRITE KEYBOARD STATE
		
		public bool[] CopyKeyboardState(bool[] baState)
		{
			bool[] oReturn = null;

			if (null == baState)
			{
				throw new System.Exception("Keyboard state passed in was invalid.");
			} // End if
		
			// Make valid array
			oReturn = new bool[238];
			for (Key okeyIndex = Key.Escape; 
				(int)okeyIndex <= 237;
				okeyIndex = okeyIndex + 1)
			{
				oReturn[(int)okeyIndex] = baState[(int)okeyIndex];
			} // End for

			return oReturn;
		} // End CopyKeyboardState(KeyboardState oState)
		
		

		// ConvertMouseAbsoluteLocation
		public delegate Vector2 DelegateConvertMouse();

		/// <summary>
		/// Must read the control on the UI thread, so calls from other threads are marshalled with
		/// Invoke. On any failure it returns Vector2.Empty.
		/// </summary>
		private Vector2 ConvertWinMousePointToOurMousePoint()
		{
			Vector2 vRetVal = Vector2.Empty;
			string	sError  = string.Empty;
			try
			{
                // Without a window handle (closed) .NET reports no InvokeRequired, Mono does.
                if (this.Form.InvokeRequired && this.Form.IsHandleCreated)
                {
    				DelegateConvertMouse oDelegate = new DelegateConvertMouse(this.ConvertWinMousePointToOurMousePoint);
    				vRetVal = (Vector2)Form.Invoke(oDelegate);
    				return vRetVal;
                } // End if


				Point	oPoint;
        
				oPoint = this.Form.PointToClient(
					new Point(
						Control.MousePosition.X,
						Control.MousePosition.Y));
                        
				vRetVal = new Vector2(
					(float)oPoint.X,
					(float)oPoint.Y);

			
			} // End try
			catch (System.ObjectDisposedException exException)
			{
				sError = "Bad Window Handle(" + exException.Message + ").";
			}
            catch (System.Exception e)
            {
                DSMisc.ShowErrors(e);
            } // End catch
			
			return vRetVal;
		} // End ConvertMouseAbsoluteLocation


        #endregion



        #region ================= Modifiers

        /// <summary>
        /// Before the device exists, this only stores the flag, which InitMouse reads when it
        /// creates the device. Afterwards a change unacquires the device and calls InitMouse again.
        /// </summary>
        public bool MouseInExclusiveMode
        {			
            get
            {
                return this.m_bMouseInExclusiveMode;
            } // End get

            set
            {
                if (this.m_oMouseDevice == null)
                {
                    this.m_bMouseInExclusiveMode = value;
                    return;
                } // End if

                if (this.m_bMouseInExclusiveMode != value)
                {
                    this.m_bMouseInExclusiveMode = value;

                    // Reset device, sequence is important
                    this.m_oMouseDevice.Unacquire();
                    this.InitMouse();                    
                } // End if
            } // End set
        } // End MouseInExclusiveMode property scope



        public System.Windows.Forms.Control Form
		{
			get
			{
				return m_oForm;
			}
		} // End Form property

        

        /// <summary>
        /// Found on first use and cached. It climbs the parents until the base type is Form or
        /// DSWinForm. A control with no parent is cast to Form directly, so it must itself be a
        /// Form.
        /// </summary>
        public System.Windows.Forms.Form TopmostForm
		{
			get
			{
                if (null == m_oTopmostForm)
                {
                    System.Windows.Forms.Control oControl = this.Form;
                    
                    if (Form.Parent != null)
                    {
                        oControl = Form.Parent;

                        // Stops at the first parent that is a Form of any derived type.
                        while (!(oControl is System.Windows.Forms.Form) &&
                               oControl.GetType().BaseType != typeof(DSWinForm))
                        {
                            oControl = oControl.Parent;
                        } // End while
                    } // End if parent != null
                    this.m_oTopmostForm = (System.Windows.Forms.Form)oControl;
                } // End if
				return m_oTopmostForm;
			}
		} // End TopmostForm property

        

        public Vector2 MouseCursor
        {
            get
            {
                return this.m_oMouseCursorLocation;
            } // End get

            set
            {
                this.m_oMouseCursorLocation = value;
            }// End set
        } // End MouseCursor property scope

        
        
        public bool[] MouseButtonState
        {
            get
            {
                return this.GetMouseButtonState();
            } // End get
        } // End MouseButtonState property scope

        #endregion


        #region ================== Debug Capabilities

        public bool DebugMode
        {
            get
            {
                return m_oDebug.DebugMode;
            } // End get
            set
            {
                // Writes the log header only when switching from off to on.
                if (false==m_oDebug.DebugMode)
                {
                    if (true == value)
                    {
                        m_oDebug.WriteToDebug(true==value, 0, "\r\n\r\nStarting Debug Log File For DSInputWrapper\r\n--------------------------------------------");
                    } // End if
                } // End if
                m_oDebug.DebugMode = value;
            } // End set
        } // End DebugMode



        public string DebugPath
        {
            get
            {
                return m_oDebug.DebugPath;
            } // End get
            set
            {
                m_oDebug.DebugPath = value;
                if (m_oDebug.DebugMode)
                {
                    // Switching off and back on writes the header into the new file.
                    DebugMode = false;
                    DebugMode = true;
                } // End if
            } // End set
        } // End debug path

        #endregion





        #region ================== Modifiers

        /// <summary>
        /// True when reading the current state does not throw. This is how acquisition is checked;
        /// an unacquired or null device returns false.
        /// </summary>
        public bool MouseAquired
        {
            get
            {
                bool bRetVal = false;
                
                try
                {
                    MouseState mouseData = this.m_oMouseDevice.CurrentMouseState;
                    bRetVal = true;
                } // End try
                catch
                {
                } // End catch
                
                return bRetVal;
            } // End get
        } // End Mouseaquired

        
		
        /// <summary>
        /// True uses the Windows cursor position; false uses DirectInput deltas.
        /// </summary>
        public bool UseAbsoluteMouseCoordinates
        {
            get
            {
                return this.m_bUseCLRMouseImput;
            } // End get
            set
            {
                this.m_bUseCLRMouseImput = value;                
            } // End set
        } // End usemouseabsolutecoords property

        #endregion


        
        #region ================== Delegate Callbacks



        // MOUSE UP
		public virtual bool MouseUp(Vector2 vCurPos, long nButton)
		{       
            if (null != this.m_odDelegate_MouseUp)
            {
                this.m_odDelegate_MouseUp(vCurPos, nButton);
	        } // End if

            return false;
		} // End MouseUp




		// MOUSE DOWN
		public virtual bool MouseDown(Vector2 vCurPos, long nButton)
		{       
        	if (null != this.m_odDelegate_MouseDown)
            {
                this.m_odDelegate_MouseDown(vCurPos, nButton);
            } // End if
		    
            return false;
		} // End MouseDown



        // MOUSE WHEEL
		public virtual bool MouseWheelMove(long nDirection)
		{       
	        if (null != this.m_odDelegate_MouseWheelMove)
            {
                this.m_odDelegate_MouseWheelMove(nDirection);
            } // End if
		    
            return false;
		} // End MouseWheelMove



		// MOUSE MOVE
		public virtual bool MouseMoved(Vector2 vCurPos, Microsoft.DirectX.DirectInput.MouseState oMouseStateData, bool[] baButtons)
		{       
        	if (null != this.m_odDelegate_MouseMoved)
            {
                this.m_odDelegate_MouseMoved(this.m_oMouseCursorLocation, oMouseStateData, baButtons);
            } // End if
		    
			return false;
       	} // End MouseMoved



		// MANDITORY KEYBOARD KEY DOWN PROCESSING
		private void ManditoryKeyboardKeyDownProcessing(Key oKey, bool[] oState)
		{
			if (Key.Numlock == oKey)
			{
				m_bNumLockToggled = !m_bNumLockToggled;
			}
			else if (Key.CapsLock == oKey)
			{
				m_bCapsLockToggled = !m_bCapsLockToggled;
			} // End if
		}



        // KEYBOARD KEY DOWN (OBJECT BASED DELEGATE CALLBACK)
		public virtual void WinEventKeyboardKeyDown(object sender, EventArgs e)
		{       
            System.Windows.Forms.KeyEventArgs ke = (System.Windows.Forms.KeyEventArgs)e;

            if (null != m_odDelegate_KeyboardKeyDown)
            {
                bool[] baState = null;
                this.GetKeyboardState(ref baState);
		        m_odDelegate_KeyboardKeyDown(DSMisc.ConvertSysKeyToDXKey(ke.KeyCode), baState);
            } // End if
		} // End WinEventKeyboardKeyDown



        // KEYBOARD KEY UP (OBJECT BASED DELEGATE CALLBACK)
		public virtual void WinEventKeyboardKeyUp(object sender, EventArgs e)
		{       
            System.Windows.Forms.KeyEventArgs ke = (System.Windows.Forms.KeyEventArgs)e;
            
			if (null != m_odDelegate_KeyboardKeyUp)
            {
                bool[] baState = null;
                GetKeyboardState(ref baState);
                Microsoft.DirectX.DirectInput.Key okey = DSMisc.ConvertSysKeyToDXKey(ke.KeyCode);
                this.m_odDelegate_KeyboardKeyUp(okey, baState);
            } // End if
		} // End WinEventKeyboardKeyUp




		// KEYBOARD KEY DOWN
		public virtual bool KeyboardKeyDown(Microsoft.DirectX.DirectInput.Key oKey, bool[] oState)
		{       
			if (this.m_odDelegate_KeyboardKeyDown != null)
            {
                this.m_odDelegate_KeyboardKeyDown(oKey, oState);
            } // End if
		    
			return false;
		} // End KeyboardKeyDown



        // KEYBOARD KEY UP
		public virtual bool KeyboardKeyUp(Microsoft.DirectX.DirectInput.Key oKey, bool[] oState)
		{       
			if (null != this.m_odDelegate_KeyboardKeyUp)
            {
                this.m_odDelegate_KeyboardKeyUp(oKey, oState);
            } // End if

			return false;
		} // End KeyboardKeyUp


        /// <summary>
        /// Falls back to DSMisc.ShowErrors when no error callback is registered.
        /// </summary>
        public virtual void Error(System.Exception oError)
        {
            if (null == m_odDelegate_Error)
            {
                DSMisc.ShowErrors(oError);
                return;
            } // End if
            this.m_odDelegate_Error(oError);
        } // End error

        #endregion



        #region ================= Callback registration
        
        /// <summary>
        /// Registration uses delegate combining, so registering the same handler twice makes it run
        /// twice. Unregistering removes one instance.
        /// </summary>
        public void RegisterDelegate_MouseUp(CallbackMouseUp odMouseUp)
        {
            this.m_odDelegate_MouseUp += odMouseUp;
        } // End RegisterDelegate_MouseUp

        
        public void RegisterDelegate_MouseDown(CallbackMouseDown odMouseDown)
        {
            this.m_odDelegate_MouseDown += odMouseDown;
        } // End RegisterDelegate_MouseDown

        
        public void RegisterDelegate_MouseWheelMove(CallbackMouseWheelMove odMouseWheelMove)
        {
            this.m_odDelegate_MouseWheelMove += odMouseWheelMove;
        } // End RegisterDelegate_MouseWheelMove

        
        public void RegisterDelegate_MouseMoved(CallbackMouseMoved odMouseMoved)
        {
            this.m_odDelegate_MouseMoved += odMouseMoved;
        } // End RegisterDelegate_MouseMoved

        
        public void RegisterDelegate_KeyboardKeyDown(CallbackKeyboardKeyDown odKeyboardKeyDown)
        {
            this.m_odDelegate_KeyboardKeyDown += odKeyboardKeyDown;
        } // End RegisterDelegate_KeyboardKeyDown

        
        public void RegisterDelegate_KeyboardKeyUp(CallbackKeyboardKeyUp odKeyboardKeyUp)
        {
            this.m_odDelegate_KeyboardKeyUp += odKeyboardKeyUp;
        } // End RegisterDelegate_KeyboardKeyUp


        
		public void RegisterDelegate_Error(CallbackError odError)
        {
            this.m_odDelegate_Error += odError;
        } // End RegisterDelegate_Error




        // UNREGISTER
        public void UnRegisterDelegate_MouseUp(CallbackMouseUp odMouseUp)
        {
            this.m_odDelegate_MouseUp -= odMouseUp;
        } // End UnRegisterDelegate_MouseUp

        
        public void UnRegisterDelegate_MouseDown(CallbackMouseDown odMouseDown)
        {
            this.m_odDelegate_MouseDown -= odMouseDown;
        } // End UnRegisterDelegate_MouseDown

        
        public void UnRegisterDelegate_MouseWheelMove(CallbackMouseWheelMove odMouseWheelMove)
        {
            this.m_odDelegate_MouseWheelMove -= odMouseWheelMove;
        } // End UnRegisterDelegate_MouseWheelMove

        
        public void UnRegisterDelegate_MouseMoved(CallbackMouseMoved odMouseMoved)
        {
            this.m_odDelegate_MouseMoved -= odMouseMoved;
        } // End UnRegisterDelegate_MouseMoved

        
        public void UnRegisterDelegate_KeyboardKeyDown(CallbackKeyboardKeyDown odKeyboardKeyDown)
        {
            this.m_odDelegate_KeyboardKeyDown -= odKeyboardKeyDown;
        } // End UnRegisterDelegate_KeyboardKeyDown

        
        public void UnRegisterDelegate_KeyboardKeyUp(CallbackKeyboardKeyUp odKeyboardKeyUp)
        {
            this.m_odDelegate_KeyboardKeyUp -= odKeyboardKeyUp;
        } // End UnRegisterDelegate_KeyboardKeyUp


		public void UnRegisterDelegate_Error(CallbackError odError)
        {
            m_odDelegate_Error -= odError;
        } // End UnRegisterDelegate_Error




        // Get Device specific info
        public System.Boolean CapsLockToggled
        {
			get
			{
				return m_bCapsLockToggled;
			}
        } // End fn



        public System.Boolean NumLockToggled
        {
            get
            {
                return m_bNumLockToggled;
            } // End get
        } // End prop

        /// <summary>
        /// Returns the stored array itself, not a copy, and it is null before the first mouse
        /// event. A later event replaces the array instead of changing it.
        /// </summary>
        public System.Boolean[] CurrentMouseButtonState
        {
            get
            {
                return this.m_baLastMouseButtonState;
            } // End
        } // End proper scope
        #endregion



    } // End DSDirectInputWrapper class
} // End namespace
