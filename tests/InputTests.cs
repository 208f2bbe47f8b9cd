using System;
using System.Collections.Concurrent;
using System.Windows.Forms;
using IxtaLia;
using Microsoft.DirectX.DirectInput;
using Xunit;

namespace StellarLanes.Tests
{
    /// <summary>
    /// The engine's input wrapper on a window: what is pressed there reaches its callbacks through the devices.
    /// </summary>
    public class InputTests
    {
        /// <summary>
        /// A window whose activation, keys and mouse the test can raise.
        /// </summary>
        private class InputForm : Form
        {
            public void RaiseActivated() { OnActivated(EventArgs.Empty); }
            public void RaiseKeyDown(Keys nKey) { OnKeyDown(new KeyEventArgs(nKey)); }
            public void RaiseKeyUp(Keys nKey) { OnKeyUp(new KeyEventArgs(nKey)); }
            public void RaiseMouseMove(int nX, int nY, MouseButtons nHeld = MouseButtons.None) { OnMouseMove(new MouseEventArgs(nHeld, 0, nX, nY, 0)); }
            public void RaiseMouseDown(int nX, int nY) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, nX, nY, 0)); }
        }

        [Fact]
        public void KeysAndMouseOnTheWindowReachTheCallbacksOnceItIsActive()
        {
            BlockingCollection<string> oSeen = new BlockingCollection<string>();
            string sSeen;
            using (InputForm oForm = new InputForm())
            {
                oForm.Show();
                DSInputWrapper oInput = new DSInputWrapper();
                oInput.UseAbsoluteMouseCoordinates = false;
                oInput.RegisterDelegate_KeyboardKeyDown(delegate(Key oKey, bool[] baState) { oSeen.Add("down " + oKey + " " + baState[(int)Key.A]); return false; });
                oInput.RegisterDelegate_KeyboardKeyUp(delegate(Key oKey, bool[] baState) { oSeen.Add("up " + oKey + " " + baState[(int)Key.A]); return false; });
                oInput.RegisterDelegate_MouseMoved(delegate(Microsoft.DirectX.Vector2 vPos, MouseState oState, bool[] baButtons) { oSeen.Add("moved " + oState.X + "," + oState.Y + " " + baButtons[0]); return false; });
                oInput.RegisterDelegate_MouseDown(delegate(Microsoft.DirectX.Vector2 vPos, long nButton) { oSeen.Add("mouse down " + nButton); return false; });
                oInput.RegisterDelegate_MouseUp(delegate(Microsoft.DirectX.Vector2 vPos, long nButton) { oSeen.Add("mouse up " + nButton); return false; });
                oInput.Initialize(oForm);

                // Before the window is active the devices are not acquired, so nothing comes through.
                oForm.RaiseKeyDown(Keys.B);
                Assert.False(oSeen.TryTake(out sSeen, 300));

                oForm.RaiseActivated();
                oForm.RaiseKeyDown(Keys.A);
                Assert.True(oSeen.TryTake(out sSeen, 2000));
                Assert.Equal("down A True", sSeen);
                oForm.RaiseKeyUp(Keys.A);
                Assert.True(oSeen.TryTake(out sSeen, 2000));
                Assert.Equal("up A False", sSeen);
                // The main keyboard's = / + key is DirectInput's Equals.
                oForm.RaiseKeyDown(Keys.Oemplus);
                Assert.True(oSeen.TryTake(out sSeen, 2000));
                Assert.Equal("down Equals False", sSeen);

                // The first move only sets where the mouse is; the second moves it by 5,2.
                oForm.RaiseMouseMove(10, 10);
                oForm.RaiseMouseMove(15, 12);
                Assert.True(oSeen.TryTake(out sSeen, 2000));
                Assert.Equal("moved 5,2 False", sSeen);
                oForm.RaiseMouseDown(15, 12);
                Assert.True(oSeen.TryTake(out sSeen, 2000));
                Assert.Equal("mouse down 0", sSeen);

                // A drag: moved with the button held, it stays held and no mouse up comes.
                oForm.RaiseMouseMove(18, 12, MouseButtons.Left);
                Assert.True(oSeen.TryTake(out sSeen, 2000));
                Assert.Equal("moved 3,0 True", sSeen);
                Assert.False(oSeen.TryTake(out sSeen, 300));

                oInput.Dispose();
            }
        }
    }
}
