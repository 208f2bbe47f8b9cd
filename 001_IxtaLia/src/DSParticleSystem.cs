using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxtaLia
{
    /// <summary>
    /// Holds the running DSParticleManagers by their GUID and advances and renders them each
    /// frame. A manager that has run down and has no particles left is dropped after its advance.
    /// </summary>
    public class DSParticleSystem
    {
        #region Variables

        /// <summary>
        /// The average advance time starts from one frame of this length, so a manager advanced
        /// before the first frame (or by a first frame of 0 s) still has a step to divide by.
        /// </summary>
        private const double m_cFIRSTADVANCETIME = 1.0 / 30.0;

        private Microsoft.DirectX.Direct3D.Device m_oDevice = null;
        private DSSortedList m_oParticleManagers = new DSSortedList();
        private double m_dTotalAdvanceTime = m_cFIRSTADVANCETIME;
        private long m_nNumberOfAdvances = 1;

        #endregion

        #region Constructor

        public DSParticleSystem(Microsoft.DirectX.Direct3D.Device oDevice)
        {
            m_oDevice = oDevice;
        }

        #endregion

        #region Managers

        /// <summary>
        /// Starts a manager: it is tied to this system, given its vertex buffer on the device and
        /// kept under its GUID.
        /// </summary>
        public void CreateParticleSystem(DSParticleManager oParticleManager)
        {
            oParticleManager.ParticleSystem = this;
            oParticleManager.RestoreDeviceObjects(m_oDevice);
            m_oParticleManagers.Add(oParticleManager.GUID, oParticleManager);
        }

        /// <summary>
        /// The manager kept under sGUID, or null once it is gone.
        /// </summary>
        public DSParticleManager GetParticleManager(string sGUID)
        {
            return (DSParticleManager)m_oParticleManagers.GetByKey(sGUID);
        }

        public void RemoveParticleManager(string sGUID)
        {
            m_oParticleManagers.Remove(sGUID);
        }

        #endregion

        #region Frame

        public void Advance(double dElapsedTime)
        {
            DSParticleManager oParticleManager = null;

            if (dElapsedTime > 0)
            {
                m_dTotalAdvanceTime += dElapsedTime;
                m_nNumberOfAdvances++;
            }

            for (int i = m_oParticleManagers.Count - 1; i >= 0; i--)
            {
                oParticleManager = (DSParticleManager)m_oParticleManagers.GetByIndex(i);
                oParticleManager.Advance(dElapsedTime);

                if (oParticleManager.RunDown && oParticleManager.ParticleCount == 0)
                {
                    m_oParticleManagers.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Draws every manager; vViewUpperLeft is the world point at the screen's upper left.
        /// </summary>
        public void Render(Vector2 vViewUpperLeft)
        {
            for (int i = 0; i < m_oParticleManagers.Count; i++)
            {
                ((DSParticleManager)m_oParticleManagers.GetByIndex(i)).Render(m_oDevice, vViewUpperLeft);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The mean length of the frames advanced so far, in seconds.
        /// </summary>
        public double AverageAdvanceTime
        {
            get { return m_dTotalAdvanceTime / m_nNumberOfAdvances; }
        }

        #endregion
    }
}
