using System;

namespace IxtaLia
{
    /// <summary>
    /// A user of the DSSelfMappingNetwork, passed between the nodes by value.
    /// </summary>
    [Serializable]
    public class User
    {
        private string m_sGUID = "";
        private string m_sName = "";
        private string m_sIP = "";
        private long m_nPort = 0;
        private enumStatus m_nStatus = enumStatus.Unknown;
        private string[] m_saBuddies = new string[2];
        private DSSortedList m_oUserActivity = new DSSortedList();
        private string m_sClientingToGUID = "";
        private DateTime m_dtTimeILoggedOn = DateTime.MinValue;
        private double m_nTimeOnline = 0;
        private DateTime m_dtTimeOfLatestInfo = DateTime.MinValue;
        private DateTime m_dtTimeILastTriedToConnectedToThem = DateTime.MinValue;

        /// <summary>
        /// Takes on what another node knows of this user (all but when we last tried to reach them).
        /// </summary>
        public void UpdateUserFrom(User oUser)
        {
            m_sName = oUser.Name;
            m_sIP = oUser.IP;
            m_nPort = oUser.Port;
            m_nStatus = oUser.Status;
            m_saBuddies = oUser.Buddies;
            m_oUserActivity = oUser.UserActivity;
            m_sClientingToGUID = oUser.ClientingToGUID;
            m_dtTimeILoggedOn = oUser.TimeILoggedOn;
            m_nTimeOnline = oUser.TimeOnline;
            m_dtTimeOfLatestInfo = oUser.TimeOfLatestInfo;
        }

        /// <summary>
        /// Called on our own user each network cycle: what we publish is the latest info.
        /// </summary>
        public void UpdateMyUser()
        {
            m_dtTimeOfLatestInfo = DateTime.Now;
            m_nTimeOnline = (m_dtTimeOfLatestInfo - m_dtTimeILoggedOn).TotalSeconds;
        }

        #region Properties
        public string GUID { get { return m_sGUID; } set { m_sGUID = value; } }
        public string Name { get { return m_sName; } set { m_sName = value; } }
        public string IP { get { return m_sIP; } set { m_sIP = value; } }
        public long Port { get { return m_nPort; } set { m_nPort = value; } }
        public enumStatus Status { get { return m_nStatus; } set { m_nStatus = value; } }
        /// <summary>GUIDs of the users we keep in touch with (empty entries are null).</summary>
        public string[] Buddies { get { return m_saBuddies; } set { m_saBuddies = value; } }
        /// <summary>UserActivity objects by their GUID.</summary>
        public DSSortedList UserActivity { get { return m_oUserActivity; } set { m_oUserActivity = value; } }
        public string ClientingToGUID { get { return m_sClientingToGUID; } set { m_sClientingToGUID = value; } }
        public DateTime TimeILoggedOn { get { return m_dtTimeILoggedOn; } set { m_dtTimeILoggedOn = value; } }
        /// <summary>Seconds online, as of the latest info.</summary>
        public double TimeOnline { get { return m_nTimeOnline; } set { m_nTimeOnline = value; } }
        public DateTime TimeOfLatestInfo { get { return m_dtTimeOfLatestInfo; } set { m_dtTimeOfLatestInfo = value; } }
        public DateTime TimeILastTriedToConnectedToThem { get { return m_dtTimeILastTriedToConnectedToThem; } set { m_dtTimeILastTriedToConnectedToThem = value; } }
        #endregion
    }

    /// <summary>
    /// Something a user is doing, published with the user.
    /// </summary>
    [Serializable]
    public class UserActivity
    {
        private string m_sGUID = "";
        private string m_sDesc = "";
        private object m_oData = null;

        public string GUID { get { return m_sGUID; } set { m_sGUID = value; } }
        public string Desc { get { return m_sDesc; } set { m_sDesc = value; } }
        /// <summary>Any serializable object.</summary>
        public object Data { get { return m_oData; } set { m_oData = value; } }
    }
}
