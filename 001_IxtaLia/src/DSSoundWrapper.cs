using System;
using System.Windows.Forms;
using Microsoft.DirectX.DirectSound;

namespace IxtaLia
{
    /// <summary>
    /// Plays the sounds DSResourceManager has loaded, by key, through DirectSound. Each play uses
    /// a buffer of the sound that is not playing, or makes a new one; once a sound has its
    /// MaxSoundBuffers playing (when that is above 0), buffer 0 is restarted instead. PlaySound
    /// returns the index of the buffer used, which SoundIsStillPlaying and StopPlayingSound take,
    /// or -1 when nothing was played.
    /// </summary>
    public class DSSoundWrapper
    {
        #region Variables

        private Microsoft.DirectX.DirectSound.Device m_oDevice = null;
        private bool m_bMuted = false;
        private double m_nVolume = 1.0;

        #endregion

        #region Constructor

        /// <summary>
        /// Opens the sound device for the window; this throws when DirectSound is not there.
        /// </summary>
        public DSSoundWrapper(Control oForm)
        {
            m_oDevice = new Microsoft.DirectX.DirectSound.Device();
            m_oDevice.SetCooperativeLevel(oForm, CooperativeLevel.Priority);
            DSResourceManager.GetGlobalInstance().OnCreateDevice(m_oDevice);
        }

        #endregion

        #region Playing

        /// <summary>
        /// Plays the sound loaded under sKey. Nothing plays (and -1 comes back) while muted, for a
        /// key that is not loaded, or within the sound's SecondsBetweenPlays of its last play.
        /// </summary>
        public int PlaySound(string sKey)
        {
            LoadedSound oSound = DSResourceManager.GetGlobalInstance().GetLoadedSound(sKey);
            SecondaryBuffer oBuffer = null;
            BufferDescription oDescription = null;
            int nIndex = -1;

            if (m_bMuted || oSound == null ||
                (DateTime.Now - oSound.dtLastPlayed).TotalSeconds < oSound.nSecondsBetweenPlays)
            {
                return -1;
            }
            oSound.dtLastPlayed = DateTime.Now;

            for (int i = 0; i < oSound.m_oSoundInstances.Count && nIndex == -1; i++)
            {
                if (!((SecondaryBuffer)oSound.m_oSoundInstances[i]).Status.Playing)
                {
                    nIndex = i;
                }
            }
            if (nIndex == -1)
            {
                if (oSound.nMaxSoundBuffers <= 0 || oSound.m_oSoundInstances.Count < oSound.nMaxSoundBuffers)
                {
                    oDescription = new BufferDescription();
                    oDescription.ControlVolume = true;
                    oSound.oStream.Position = 0;
                    nIndex = oSound.m_oSoundInstances.Add(new SecondaryBuffer(oSound.oStream, oDescription, m_oDevice));
                }
                else
                {
                    nIndex = 0;
                }
            }

            oBuffer = (SecondaryBuffer)oSound.m_oSoundInstances[nIndex];
            oBuffer.Stop();
            oBuffer.SetCurrentPosition(0);
            // Volume runs from 0 to 1 over the buffer's hundredths of a decibel, 1 being full
            // volume and each 0.01 below it 1 dB quieter: the client's slider range of 0.8 to 1
            // spans -20 dB to 0 dB.
            oBuffer.Volume = (int)((m_nVolume - 1.0) * 10000);
            oBuffer.Play(0, BufferPlayFlags.Default);

            return nIndex;
        }

        public bool SoundIsStillPlaying(string sKey, int nIndex)
        {
            SecondaryBuffer oBuffer = DSResourceManager.GetGlobalInstance().GetSoundBuffer(sKey, nIndex);

            return (oBuffer != null && oBuffer.Status.Playing);
        }

        public void StopPlayingSound(string sKey, int nIndex)
        {
            SecondaryBuffer oBuffer = DSResourceManager.GetGlobalInstance().GetSoundBuffer(sKey, nIndex);

            if (oBuffer != null)
            {
                oBuffer.Stop();
            }
        }

        #endregion

        #region Properties

        public bool Muted
        {
            get { return m_bMuted; }
            set { m_bMuted = value; }
        }

        /// <summary>
        /// 0 to 1; used by the sounds played after it is set.
        /// </summary>
        public double Volume
        {
            get { return m_nVolume; }
            set { m_nVolume = value; }
        }

        #endregion
    }
}
