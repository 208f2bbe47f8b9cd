using System;

namespace IxtaLia
{
    /// <summary>
    /// What a DSSelfMappingNetwork node publishes (tcp://ip:port/IdentificationBuoy) and what the
    /// nodes call on each other: its users, and a way to hand it users to take in.
    /// </summary>
    public class IdentificationBuoy : MarshalByRefObject
    {
        /// <summary>
        /// Raised (sender: the user the list came from) when users were handed in; they wait in
        /// PendingUsers until the handler removes them.
        /// </summary>
        public event EventHandler UpdateUserListEvent;

        private User m_oMyUser = null;
        // stored by user GUID
        private DSSortedList m_oUsers = new DSSortedList();
        // stored by user GUID
        private DSSortedList m_oPendingUsers = new DSSortedList();

        public void AddUser(User oUser)
        {
            m_oUsers[oUser.GUID] = oUser;
        }

        public void RemovePendingUser(string sGUID)
        {
            lock (m_oPendingUsers)
            {
                m_oPendingUsers.Remove(sGUID);
            }
        }

        /// <summary>
        /// Takes in the users another node knows, the newest info on each user winning.
        /// </summary>
        public void UpdateUserList(DSSortedList oUsers, User oFromUser)
        {
            User oPending = null;

            lock (m_oPendingUsers)
            {
                foreach (User oUser in oUsers.Values)
                {
                    oPending = (User)m_oPendingUsers.GetByKey(oUser.GUID);
                    if (oPending == null || oPending.TimeOfLatestInfo < oUser.TimeOfLatestInfo)
                        m_oPendingUsers[oUser.GUID] = oUser;
                }
            }

            if (UpdateUserListEvent != null)
                UpdateUserListEvent(oFromUser, EventArgs.Empty);
        }

        /// <summary>
        /// Published for as long as the node runs, not for a remoting lease.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #region Properties
        public User MyUser { get { return m_oMyUser; } set { m_oMyUser = value; } }
        public DSSortedList Users { get { return m_oUsers; } }
        public DSSortedList PendingUsers { get { return m_oPendingUsers; } }
        #endregion
    }
}
