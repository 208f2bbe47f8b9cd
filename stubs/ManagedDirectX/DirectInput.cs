// Stand-in for Managed DirectX (DirectInput): devices fed by the WinForms events of the window given to SetCooperativeLevel.
namespace Microsoft.DirectX.DirectInput
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Forms;

    #region ====================== Enums and ids

    /// <summary>
    /// Keyboard keys, valued as DirectInput scan codes (1 to 237), so a key indexes a 238-slot state array.
    /// </summary>
    public enum Key
    {
        Escape = 0x01, D1 = 0x02, D2 = 0x03, D3 = 0x04, D4 = 0x05, D5 = 0x06, D6 = 0x07, D7 = 0x08, D8 = 0x09,
        D9 = 0x0A, D0 = 0x0B, Minus = 0x0C, Equals = 0x0D, Back = 0x0E, BackSpace = 0x0E, Tab = 0x0F,
        Q = 0x10, W = 0x11, E = 0x12, R = 0x13, T = 0x14, Y = 0x15, U = 0x16, I = 0x17, O = 0x18, P = 0x19,
        LeftBracket = 0x1A, RightBracket = 0x1B, Return = 0x1C, LeftControl = 0x1D,
        A = 0x1E, S = 0x1F, D = 0x20, F = 0x21, G = 0x22, H = 0x23, J = 0x24, K = 0x25, L = 0x26,
        SemiColon = 0x27, Apostrophe = 0x28, Grave = 0x29, LeftShift = 0x2A, BackSlash = 0x2B,
        Z = 0x2C, X = 0x2D, C = 0x2E, V = 0x2F, B = 0x30, N = 0x31, M = 0x32, Comma = 0x33, Period = 0x34,
        Slash = 0x35, RightShift = 0x36, Multiply = 0x37, NumPadStar = 0x37, LeftAlt = 0x38, Space = 0x39,
        Capital = 0x3A, CapsLock = 0x3A, F1 = 0x3B, F2 = 0x3C, F3 = 0x3D, F4 = 0x3E, F5 = 0x3F, F6 = 0x40,
        F7 = 0x41, F8 = 0x42, F9 = 0x43, F10 = 0x44, Numlock = 0x45, Scroll = 0x46,
        NumPad7 = 0x47, NumPad8 = 0x48, NumPad9 = 0x49, Subtract = 0x4A, NumPadMinus = 0x4A,
        NumPad4 = 0x4B, NumPad5 = 0x4C, NumPad6 = 0x4D, Add = 0x4E, NumPadPlus = 0x4E,
        NumPad1 = 0x4F, NumPad2 = 0x50, NumPad3 = 0x51, NumPad0 = 0x52, Decimal = 0x53, OEM102 = 0x56,
        F11 = 0x57, F12 = 0x58, F13 = 0x64, F14 = 0x65, F15 = 0x66, Kana = 0x70, PrevTrack = 0x90,
        Colon = 0x92, Underline = 0x93, Kanji = 0x94, NextTrack = 0x99, NumPadEnter = 0x9C,
        RightControl = 0x9D, Mute = 0xA0, MediaStop = 0xA4, VolumeDown = 0xAE, VolumeUp = 0xB0,
        WebHome = 0xB2, NumPadComma = 0xB3, NumPadSlash = 0xB5, RightAlt = 0xB8, Pause = 0xC5,
        Home = 0xC7, Up = 0xC8, UpArrow = 0xC8, PageUp = 0xC9, Prior = 0xC9, Left = 0xCB, LeftArrow = 0xCB,
        Right = 0xCD, RightArrow = 0xCD, End = 0xCF, Down = 0xD0, DownArrow = 0xD0, Next = 0xD1,
        PageDown = 0xD1, Insert = 0xD2, Delete = 0xD3, Apps = 0xDD, Sleep = 0xDF, WebSearch = 0xE5,
        WebFavorites = 0xE6, WebRefresh = 0xE7, WebStop = 0xE8, WebForward = 0xE9, WebBack = 0xEA,
        Mail = 0xEC, MediaSelect = 0xED
    }

    [Flags]
    public enum CooperativeLevelFlags
    {
        Exclusive = 0x1,
        NonExclusive = 0x2,
        Foreground = 0x4
    }

    public enum DeviceDataFormat
    {
        Mouse,
        Keyboard
    }

    /// <summary>
    /// The ids that name the system mouse and keyboard when a Device is created.
    /// </summary>
    public static class SystemGuid
    {
        public static readonly Guid Mouse = new Guid("6f1d2b60-0001-11cf-bfc7-444553540000");
        public static readonly Guid Keyboard = new Guid("6f1d2b61-0001-11cf-bfc7-444553540000");
    }

    public class InputException : Exception
    {
        public InputException(string sMessage) : base(sMessage) { }
    }

    #endregion


    #region ====================== States

    /// <summary>
    /// Mouse movement since the previous read (X, Y), wheel movement (Z) and the buttons (0 left, 1 right, 2 middle).
    /// </summary>
    public struct MouseState
    {
        private int m_nX;
        private int m_nY;
        private int m_nZ;
        private byte[] m_baButtons;

        public MouseState(int nX, int nY, int nZ, byte[] baButtons)
        {
            m_nX = nX;
            m_nY = nY;
            m_nZ = nZ;
            m_baButtons = baButtons;
        }

        public int X { get { return m_nX; } }
        public int Y { get { return m_nY; } }
        public int Z { get { return m_nZ; } }

        /// <summary>
        /// One byte per button, non-zero (0x80) while it is held.
        /// </summary>
        public byte[] GetMouseButtons()
        {
            return (byte[])(m_baButtons ?? new byte[8]).Clone();
        }
    }

    /// <summary>
    /// A snapshot of the keys held when it was read.
    /// </summary>
    public class KeyboardState
    {
        private bool[] m_baKeys;

        public KeyboardState(bool[] baKeys)
        {
            m_baKeys = baKeys;
        }

        public bool this[Key oKey]
        {
            get { return m_baKeys[(int)oKey]; }
        }
    }

    public class DeviceProperties
    {
        public int BufferSize { get; set; }
    }

    #endregion


    /// <summary>
    /// A mouse or keyboard device. It listens to the window given to SetCooperativeLevel; while it is acquired,
    /// that window's mouse and keyboard events change its state and set the event given to SetEventNotification.
    /// Deactivating the window unacquires it and lets go of every key and button, as a foreground device does.
    /// </summary>
    public class Device : IDisposable
    {
        #region ====================== Variables

        private static Dictionary<Keys, Key> m_oKeyMap;

        private bool m_bIsMouse;
        private bool m_bAcquired;
        private Control m_oWindow;
        private WaitHandle m_oNotification;
        private DeviceProperties m_oProperties = new DeviceProperties();

        private bool[] m_baKeys = new bool[256];
        private byte[] m_baButtons = new byte[8];
        private int m_nDeltaX;
        private int m_nDeltaY;
        private int m_nDeltaZ;
        private System.Drawing.Point m_oLastPoint;
        private bool m_bHaveLastPoint;

        #endregion


        #region ====================== Initialize

        public Device(Guid oDeviceGuid)
        {
            if (oDeviceGuid != SystemGuid.Mouse && oDeviceGuid != SystemGuid.Keyboard)
            {
                throw new InputException("No such input device.");
            }
            m_bIsMouse = (oDeviceGuid == SystemGuid.Mouse);
        }

        public void SetDataFormat(DeviceDataFormat oFormat)
        {
        }

        /// <summary>
        /// Hooks the window whose input feeds this device (a second call moves the hooks to the new window).
        /// </summary>
        public void SetCooperativeLevel(Control oWindow, CooperativeLevelFlags oFlags)
        {
            Unhook();
            m_oWindow = oWindow;
            if (m_bIsMouse)
            {
                oWindow.MouseMove += new MouseEventHandler(Window_MouseMove);
                oWindow.MouseDown += new MouseEventHandler(Window_MouseDown);
                oWindow.MouseUp += new MouseEventHandler(Window_MouseUp);
                oWindow.MouseWheel += new MouseEventHandler(Window_MouseMove);
            }
            else
            {
                oWindow.KeyDown += new KeyEventHandler(Window_KeyDown);
                oWindow.KeyUp += new KeyEventHandler(Window_KeyUp);
            }
            if (oWindow is Form)
            {
                ((Form)oWindow).Deactivate += new EventHandler(Window_Deactivate);
            }
        }

        public void SetEventNotification(WaitHandle oEvent)
        {
            m_oNotification = oEvent;
        }

        public DeviceProperties Properties
        {
            get { return m_oProperties; }
        }

        public void Acquire()
        {
            if (m_oWindow == null)
            {
                throw new InputException("The cooperative level is not set.");
            }
            m_bAcquired = true;
        }

        public void Unacquire()
        {
            lock (this)
            {
                m_bAcquired = false;
                Array.Clear(m_baKeys, 0, m_baKeys.Length);
                Array.Clear(m_baButtons, 0, m_baButtons.Length);
                m_nDeltaX = m_nDeltaY = m_nDeltaZ = 0;
                m_bHaveLastPoint = false;
            }
        }

        public void Dispose()
        {
            Unacquire();
            Unhook();
            m_oNotification = null;
        }

        private void Unhook()
        {
            if (m_oWindow == null)
            {
                return;
            }
            m_oWindow.MouseMove -= new MouseEventHandler(Window_MouseMove);
            m_oWindow.MouseDown -= new MouseEventHandler(Window_MouseDown);
            m_oWindow.MouseUp -= new MouseEventHandler(Window_MouseUp);
            m_oWindow.MouseWheel -= new MouseEventHandler(Window_MouseMove);
            m_oWindow.KeyDown -= new KeyEventHandler(Window_KeyDown);
            m_oWindow.KeyUp -= new KeyEventHandler(Window_KeyUp);
            if (m_oWindow is Form)
            {
                ((Form)m_oWindow).Deactivate -= new EventHandler(Window_Deactivate);
            }
            m_oWindow = null;
        }

        #endregion


        #region ====================== Reading

        /// <summary>
        /// The window's events update the state as they come, so there is nothing to fetch; an unacquired device throws.
        /// </summary>
        public void Poll()
        {
            CheckAcquired();
        }

        /// <summary>
        /// The movement since the last read and the buttons held; reading starts the movement over.
        /// </summary>
        public MouseState CurrentMouseState
        {
            get
            {
                lock (this)
                {
                    CheckAcquired();
                    MouseState oState = new MouseState(m_nDeltaX, m_nDeltaY, m_nDeltaZ, (byte[])m_baButtons.Clone());
                    m_nDeltaX = m_nDeltaY = m_nDeltaZ = 0;
                    return oState;
                }
            }
        }

        public KeyboardState GetCurrentKeyboardState()
        {
            lock (this)
            {
                CheckAcquired();
                return new KeyboardState((bool[])m_baKeys.Clone());
            }
        }

        private void CheckAcquired()
        {
            if (!m_bAcquired)
            {
                throw new InputException("The device is not acquired.");
            }
        }

        #endregion


        #region ====================== Window events

        /// <summary>
        /// A move reports the buttons that are down, so a held button stays held.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            FeedMouse(e, true);
        }

        private void Window_MouseDown(object sender, MouseEventArgs e)
        {
            FeedMouse(e, true);
        }

        private void Window_MouseUp(object sender, MouseEventArgs e)
        {
            FeedMouse(e, false);
        }

        /// <summary>
        /// Adds the event's movement and wheel turn, and sets its button (0 left, 1 right, 2 middle) held or let go.
        /// </summary>
        private void FeedMouse(MouseEventArgs e, bool bDown)
        {
            if (!m_bAcquired)
            {
                return;
            }
            lock (this)
            {
                if (m_bHaveLastPoint)
                {
                    m_nDeltaX += e.X - m_oLastPoint.X;
                    m_nDeltaY += e.Y - m_oLastPoint.Y;
                }
                m_oLastPoint = e.Location;
                m_bHaveLastPoint = true;
                m_nDeltaZ += e.Delta;
                int nButton = (e.Button == MouseButtons.Left ? 0 : e.Button == MouseButtons.Right ? 1 : e.Button == MouseButtons.Middle ? 2 : -1);
                if (nButton >= 0)
                {
                    m_baButtons[nButton] = (byte)(bDown ? 0x80 : 0);
                }
            }
            Notify();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            SetKey(e.KeyCode, true);
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            SetKey(e.KeyCode, false);
        }

        private void Window_Deactivate(object sender, EventArgs e)
        {
            Unacquire();
        }

        private void SetKey(Keys nKeyCode, bool bDown)
        {
            Key oKey;
            if (!m_bAcquired || !KeyMap.TryGetValue(nKeyCode, out oKey))
            {
                return;
            }
            lock (this)
            {
                m_baKeys[(int)oKey] = bDown;
            }
            Notify();
        }

        private void Notify()
        {
            EventWaitHandle oEvent = m_oNotification as EventWaitHandle;
            if (oEvent != null)
            {
                oEvent.Set();
            }
        }

        /// <summary>
        /// WinForms key codes to keys: same names map directly, the rest by the table below.
        /// </summary>
        private static Dictionary<Keys, Key> KeyMap
        {
            get
            {
                if (m_oKeyMap == null)
                {
                    Dictionary<Keys, Key> oMap = new Dictionary<Keys, Key>();
                    Key oKey;
                    foreach (string sName in Enum.GetNames(typeof(Keys)))
                    {
                        if (Enum.TryParse<Key>(sName, out oKey))
                        {
                            oMap[(Keys)Enum.Parse(typeof(Keys), sName)] = oKey;
                        }
                    }
                    oMap[Keys.ShiftKey] = oMap[Keys.LShiftKey] = Key.LeftShift;
                    oMap[Keys.RShiftKey] = Key.RightShift;
                    oMap[Keys.ControlKey] = oMap[Keys.LControlKey] = Key.LeftControl;
                    oMap[Keys.RControlKey] = Key.RightControl;
                    oMap[Keys.Menu] = oMap[Keys.LMenu] = Key.LeftAlt;
                    oMap[Keys.RMenu] = Key.RightAlt;
                    oMap[Keys.NumLock] = Key.Numlock;
                    oMap[Keys.Divide] = Key.NumPadSlash;
                    oMap[Keys.Oemcomma] = Key.Comma;
                    oMap[Keys.OemPeriod] = Key.Period;
                    oMap[Keys.OemMinus] = Key.Minus;
                    oMap[Keys.Oemplus] = Key.Equals;
                    oMap[Keys.OemQuestion] = Key.Slash;
                    oMap[Keys.OemSemicolon] = Key.SemiColon;
                    oMap[Keys.OemQuotes] = Key.Apostrophe;
                    oMap[Keys.OemOpenBrackets] = Key.LeftBracket;
                    oMap[Keys.OemCloseBrackets] = Key.RightBracket;
                    oMap[Keys.OemPipe] = Key.BackSlash;
                    oMap[Keys.Oemtilde] = Key.Grave;
                    oMap[Keys.OemBackslash] = Key.OEM102;
                    m_oKeyMap = oMap;
                }
                return m_oKeyMap;
            }
        }

        #endregion
    }
}
