using System.Collections.Generic;

namespace IxtaLia
{
    //
    //##############################################################################
    //                             DSNetworkObsoletePacketTracker class
    //##############################################################################
    //

    public class DSNetworkObsoletePacketTracker
    {
        SortedList<long, long> m_oOldPacketsReceived = new SortedList<long, long>();

        public bool IsPacketObsolete(long nMsgType, long nMessageID)
        {
            long nLastMessageID = 0;
            bool bIsObsolete = false;

            if (m_oOldPacketsReceived.ContainsKey(nMsgType))
            {
                nLastMessageID = m_oOldPacketsReceived[nMsgType];
                if (nMessageID <= nLastMessageID)
                {
                    // a previous packet is arriving!
                    bIsObsolete = true;
                }
            }

            return bIsObsolete;
        }

        public void RecordPacket(long nMsgType, long nMessageID)
        {
            if (m_oOldPacketsReceived.ContainsKey(nMsgType))
                m_oOldPacketsReceived.Remove(nMsgType);

            m_oOldPacketsReceived.Add(nMsgType, nMessageID);
        }
    }
}
