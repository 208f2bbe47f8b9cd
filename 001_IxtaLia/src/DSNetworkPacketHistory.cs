using System;
using System.Collections.Generic;
using System.Collections;


namespace IxtaLia
{
    class DSNetworkPacketHistorys
    {
        // One history for each sender and message type, as each peer numbers its own messages
        private SortedList<Tuple<long, long>, SortedList<long, DSNetworkPacketHistory>> m_oMessageHistorys;

        private DateTime m_dtLastCleanOut = DateTime.MinValue;

        public DSNetworkPacketHistorys()
        {
            m_oMessageHistorys = new SortedList<Tuple<long, long>, SortedList<long, DSNetworkPacketHistory>>();
        }

        public bool IsMessageADupe(long nSenderSocketID, long nMessageType, long nMessageID)
        {
            Tuple<long, long> oKey = Tuple.Create(nSenderSocketID, nMessageType);
            SortedList<long, DSNetworkPacketHistory> oMessageHistory = null;
            DSNetworkPacketHistory oMessage = null;
            bool bIsDupe = false;

            lock (m_oMessageHistorys)
            {
                if (m_oMessageHistorys.ContainsKey(oKey))
                    oMessageHistory = m_oMessageHistorys[oKey];
                else
                {
                    oMessageHistory = new SortedList<long, DSNetworkPacketHistory>();
                    m_oMessageHistorys.Add(oKey, oMessageHistory);
                }
            }

            lock (oMessageHistory)
            {
                if (oMessageHistory.ContainsKey(nMessageID) == true)
                {
                    bIsDupe = true;
                }
                else
                {
                    oMessage = new DSNetworkPacketHistory();
                    oMessage.MessageID = nMessageID;
                    oMessage.MessageArrived = DateTime.Now;

                    oMessageHistory.Add(nMessageID, oMessage);
                }
            }

            return bIsDupe;
        }

        public void CleanOutOldMessages()
        {
            DSNetworkPacketHistory oMessage = null;
            DateTime dtNow = DateTime.Now;
            TimeSpan tsTimeDiff = TimeSpan.MinValue;
            List<SortedList<long, DSNetworkPacketHistory>> oHistoryQueues = new List<SortedList<long, DSNetworkPacketHistory>>();

            tsTimeDiff = dtNow - m_dtLastCleanOut;

            if (tsTimeDiff.TotalSeconds > 15)
            {
                m_dtLastCleanOut = DateTime.Now; 

                lock (m_oMessageHistorys)
                {
                    // copy the queues in the sorted list into a list we can work with off-thread

                    foreach (SortedList<long, DSNetworkPacketHistory> oQueue in m_oMessageHistorys.Values)
                    {
                        oHistoryQueues.Add(oQueue);
                    }
                }

                // clean each queue out

                foreach (SortedList<long, DSNetworkPacketHistory> oQueue in oHistoryQueues)
                {
                    lock (oQueue)
                    {
                        for (int i = 0; i < oQueue.Count; i++)
                        {
                            if (i >= oQueue.Count)
                                break;

                            oMessage = oQueue.Values[i];

                            tsTimeDiff = dtNow - oMessage.MessageArrived;

                            if (tsTimeDiff.TotalSeconds > 15)
                            {
                                // old message! bye bye

                                oQueue.RemoveAt(i);
                            }
                        }
                    }
                }

            }
        }
    }

    class DSNetworkPacketHistory
    {
        private long m_nMessageID = -1;
        private DateTime m_dtMessageArrived = DateTime.MinValue;    // for cleaning out old messages

        public long MessageID { get { return m_nMessageID; } set { m_nMessageID = value; } }
        public DateTime MessageArrived { get { return m_dtMessageArrived; } set { m_dtMessageArrived = value; } }


        public DSNetworkPacketHistory() { }
    }
}
