// Stand-in for Managed DirectX (DirectSound): buffers keep their data, volume and playing status; no audio is output.
namespace Microsoft.DirectX.DirectSound
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    public enum CooperativeLevel
    {
        Priority = 2
    }

    [Flags]
    public enum BufferPlayFlags
    {
        Default = 0
    }

    public class BufferDescription
    {
        public bool ControlVolume { get; set; }
    }

    public struct BufferStatus
    {
        public bool Playing { get; set; }
    }

    /// <summary>
    /// The sound device; it outputs nothing.
    /// </summary>
    public class Device
    {
        public void SetCooperativeLevel(Control oOwner, CooperativeLevel oLevel) { }
    }

    /// <summary>
    /// A sound buffer holding the bytes of the sound it was made from. A wave file's header gives how long it plays,
    /// so Status shows Playing from Play until that time has gone by or until Stop.
    /// </summary>
    public class SecondaryBuffer
    {
        #region ====================== Variables

        private byte[] m_baData;
        private double m_nSeconds;
        private int m_nVolume;
        private DateTime m_dtPlayEnds = DateTime.MinValue;

        #endregion


        public SecondaryBuffer(Stream oSource, BufferDescription oDescription, Device oDevice)
        {
            MemoryStream oCopy = new MemoryStream();
            // Every buffer of a sound is made from the sound's one stream, so each reads it from the start.
            if (oSource.CanSeek)
            {
                oSource.Position = 0;
            }
            oSource.CopyTo(oCopy);
            m_baData = oCopy.ToArray();
            m_nSeconds = WaveSeconds(m_baData);
        }

        /// <summary>
        /// Hundredths of a decibel, from -10000 (silent) to 0 (full).
        /// </summary>
        public int Volume
        {
            get { return m_nVolume; }
            set { m_nVolume = Math.Max(-10000, Math.Min(0, value)); }
        }

        public BufferStatus Status
        {
            get
            {
                BufferStatus oStatus = new BufferStatus();
                oStatus.Playing = (DateTime.Now < m_dtPlayEnds);
                return oStatus;
            }
        }

        public void Play(int nPriority, BufferPlayFlags oFlags)
        {
            m_dtPlayEnds = DateTime.Now.AddSeconds(m_nSeconds);
        }

        public void Stop()
        {
            m_dtPlayEnds = DateTime.MinValue;
        }

        public void SetCurrentPosition(int nPosition) { }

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
