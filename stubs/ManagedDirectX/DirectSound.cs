// Stand-in for Managed DirectX (DirectSound): buffers keep their data, volume and playing status; no audio is output.
namespace Microsoft.DirectX.DirectSound
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    public enum CooperativeLevel
    {
        Normal = 1,
        Priority = 2,
        WritePrimary = 3
    }

    [Flags]
    public enum BufferPlayFlags
    {
        Default = 0,
        Looping = 1
    }

    /// <summary>
    /// Volume bounds in hundredths of a decibel.
    /// </summary>
    public enum Volume
    {
        Min = -10000,
        Max = 0
    }

    public class BufferDescription
    {
        public bool ControlVolume { get; set; }
        public bool ControlPan { get; set; }
        public bool ControlFrequency { get; set; }
        public bool GlobalFocus { get; set; }
    }

    public struct BufferStatus
    {
        public bool Playing { get; set; }
        public bool Looping { get; set; }
    }

    /// <summary>
    /// The sound device; it outputs nothing.
    /// </summary>
    public class Device : IDisposable
    {
        public Device() { }

        public void SetCooperativeLevel(Control oOwner, CooperativeLevel oLevel) { }

        public void Dispose() { }
    }

    /// <summary>
    /// A sound buffer holding the bytes it was made from. A wave file's header gives how long it plays, so Status
    /// shows Playing from Play until that time has gone by (or until Stop; a looping play lasts until Stop).
    /// </summary>
    public class SecondaryBuffer : IDisposable
    {
        #region ====================== Variables

        private byte[] m_baData;
        private double m_nSeconds;
        private int m_nVolume;
        private bool m_bLooping;
        private DateTime m_dtPlayEnds = DateTime.MinValue;

        #endregion


        public SecondaryBuffer(Stream oSource, BufferDescription oDescription, Device oDevice)
        {
            MemoryStream oCopy = new MemoryStream();
            oSource.CopyTo(oCopy);
            m_baData = oCopy.ToArray();
            m_nSeconds = WaveSeconds(m_baData);
        }

        public SecondaryBuffer(Stream oSource, Device oDevice) : this(oSource, new BufferDescription(), oDevice) { }

        public byte[] Data
        {
            get { return m_baData; }
        }

        /// <summary>
        /// Hundredths of a decibel, from Volume.Min (silent) to Volume.Max (full).
        /// </summary>
        public int Volume
        {
            get { return m_nVolume; }
            set { m_nVolume = Math.Max((int)DirectSound.Volume.Min, Math.Min((int)DirectSound.Volume.Max, value)); }
        }

        public BufferStatus Status
        {
            get
            {
                BufferStatus oStatus = new BufferStatus();
                oStatus.Playing = (m_bLooping || DateTime.Now < m_dtPlayEnds);
                oStatus.Looping = (oStatus.Playing && m_bLooping);
                return oStatus;
            }
        }

        public void Play(int nPriority, BufferPlayFlags oFlags)
        {
            m_bLooping = ((oFlags & BufferPlayFlags.Looping) != 0);
            m_dtPlayEnds = DateTime.Now.AddSeconds(m_nSeconds);
        }

        public void Stop()
        {
            m_bLooping = false;
            m_dtPlayEnds = DateTime.MinValue;
        }

        public void SetCurrentPosition(int nPosition) { }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// The playing time of RIFF/WAVE bytes: the data chunk's size over the fmt chunk's bytes per second; 0 for anything else.
        /// </summary>
        private static double WaveSeconds(byte[] baData)
        {
            int nBytesPerSecond = 0;
            int nDataBytes = 0;
            if (baData.Length < 12 || System.Text.Encoding.ASCII.GetString(baData, 8, 4) != "WAVE")
            {
                return 0;
            }
            for (int nPos = 12; nPos + 8 <= baData.Length; )
            {
                string sChunk = System.Text.Encoding.ASCII.GetString(baData, nPos, 4);
                int nSize = BitConverter.ToInt32(baData, nPos + 4);
                if (nSize < 0)
                {
                    break;
                }
                if (sChunk == "fmt " && nPos + 20 <= baData.Length)
                {
                    nBytesPerSecond = BitConverter.ToInt32(baData, nPos + 16);
                }
                else if (sChunk == "data")
                {
                    nDataBytes = nSize;
                }
                nPos += 8 + nSize + (nSize & 1);
            }
            return (nBytesPerSecond > 0 ? (double)nDataBytes / nBytesPerSecond : 0);
        }
    }
}
