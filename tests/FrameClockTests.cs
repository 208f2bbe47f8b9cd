using System;
using System.Diagnostics;
using System.Windows.Forms;
using IxtaLia;
using Xunit;

namespace StellarLanes.Tests
{
    /// <summary>
    /// The engine's clock and font sizing, which call Windows (kernel32, gdi32) through the native stand-in.
    /// </summary>
    public class FrameClockTests
    {
        /// <summary>
        /// The engine looks for its top window among classes derived from Form, as the programs' windows are.
        /// </summary>
        private class GameForm : Form { }

        [Fact]
        public void CappedFramesAddUpToTheTimeThatPassed()
        {
            DSGameEngine oEngine = new DSGameEngine(null);
            int nFrames = 0;
            double dSummed = 0;
            oEngine.MaxFPS = 20;
            oEngine.FrameMove += delegate(object oSender, EventArgs e)
            {
                dSummed += ((DSGameEngineArgs)e).ElapsedTime;
                if (++nFrames == 10)
                {
                    oEngine.Dispose();
                }
            };

            Stopwatch oWatch = Stopwatch.StartNew();
            oEngine.Run();
            oWatch.Stop();

            // Each frame is held to at least 1/20 s, and the frames' times add up to no more than the wall clock saw.
            Assert.InRange(dSummed, 0.45, oWatch.Elapsed.TotalSeconds);
            Assert.Equal(dSummed, oEngine.AppTime, 6);
        }

        [Fact]
        public void FontSizeIsThePointSizeInPixelsAtTheScreensDpi()
        {
            using (GameForm oForm = new GameForm())
            {
                DSGameEngine oEngine = new DSGameEngine(oForm);
                oEngine.Initialize(oForm, false, new Microsoft.DirectX.Vector2(0, 0));
                Assert.Equal(-16, oEngine.GetFontSize(12));
            }
        }
    }
}
