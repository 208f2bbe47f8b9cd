using System;
using System.Windows.Forms;

namespace IxtaLia
{
    /// <summary>
    /// A Form that raises MessageReceived with each message its window procedure gets, before the
    /// form handles it. DSGameEngine hooks it to show the hardware mouse cursor.
    /// </summary>
    public class DSWinForm : System.Windows.Forms.Form
    {
        public event EventHandler MessageReceived;

        public DSWinForm()
        {
            // The game sizes its window in pixels. Mono measures its default font wider than the
            // designer's AutoScaleBaseSize and would widen the window on Load.
            AutoScale = false;
        }

        protected override void WndProc(ref Message oMessage)
        {
            if (MessageReceived != null)
            {
                MessageReceived(this, new DSMessageArgs(oMessage));
            }

            base.WndProc(ref oMessage);
        }
    }

    /// <summary>
    /// Carries a window message to MessageReceived handlers.
    /// </summary>
    public class DSMessageArgs : EventArgs
    {
        private Message m_oMessage;

        public DSMessageArgs(Message oMessage)
        {
            m_oMessage = oMessage;
        }

        public DSNativeMethods.WindowMessage Msg
        {
            get { return (DSNativeMethods.WindowMessage)m_oMessage.Msg; }
        }
    }

    /// <summary>
    /// Win32 values the engine reads.
    /// </summary>
    public static class DSNativeMethods
    {
        /// <summary>
        /// Window message numbers (WM_*).
        /// </summary>
        public enum WindowMessage
        {
            SetCursor = 0x0020,
            MouseMove = 0x0200,
        }
    }
}
