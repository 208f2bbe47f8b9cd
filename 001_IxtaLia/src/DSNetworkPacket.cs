using System;
using System.IO;
using Microsoft.DirectX.DirectPlay;

namespace IxtaLia
{
    /// <summary>
    /// One network message: its type, up to five parameters, and the header DSNetworkWrapper
    /// routes, acknowledges and orders it by.  GetPacketByteArray and ParsePacket turn it into the
    /// bytes sent over UDP and back, each parameter keeping its type and value.
    /// </summary>
    public class DSNetworkPacket
    {
        #region Member Variables
        private long m_nMsgType = 0;
        private bool m_bSystemMessage = false;
        private bool m_bGuarenteedDelivery = false;
        private long m_nMessageID = 0;
        private long m_nSocketIDSentFrom = 0;
        private long m_nSocketIDToSendTo = 0;
        private object[] m_oaParamaters = new object[0];
        /// <summary>
        /// Length in bytes of the packet, set when it is turned into bytes or parsed from them.
        /// </summary>
        public int m_nPacketLength = 0;
        #endregion

        #region Constructors
        /// <summary>
        /// An empty packet, to be filled by ParsePacket.
        /// </summary>
        public DSNetworkPacket()
        {
        }
        /// <summary>
        /// A packet received through DirectPlay (the TCPIP path).
        /// </summary>
        public DSNetworkPacket(ReceiveEventArgs e)
        {
            ParsePacket(e.Message.ReceiveData.ToArray());
            m_nSocketIDSentFrom = e.Message.SenderID;
        }
        public DSNetworkPacket(long nMsgType) : this(nMsgType, new object[0])
        {
        }
        public DSNetworkPacket(long nMsgType, object oParam1) : this(nMsgType, new object[] { oParam1 })
        {
        }
        public DSNetworkPacket(long nMsgType, object oParam1, object oParam2)
            : this(nMsgType, new object[] { oParam1, oParam2 })
        {
        }
        public DSNetworkPacket(long nMsgType, object oParam1, object oParam2, object oParam3)
            : this(nMsgType, new object[] { oParam1, oParam2, oParam3 })
        {
        }
        public DSNetworkPacket(long nMsgType, object oParam1, object oParam2, object oParam3, object oParam4)
            : this(nMsgType, new object[] { oParam1, oParam2, oParam3, oParam4 })
        {
        }
        public DSNetworkPacket(long nMsgType, object oParam1, object oParam2, object oParam3, object oParam4, object oParam5)
            : this(nMsgType, new object[] { oParam1, oParam2, oParam3, oParam4, oParam5 })
        {
        }
        private DSNetworkPacket(long nMsgType, object[] oaParamaters)
        {
            m_nMsgType = nMsgType;
            m_oaParamaters = oaParamaters;
        }
        #endregion

        #region Bytes
        /// <summary>
        /// The packet as bytes: the header, the parameter count, then each parameter as its
        /// TypeCode and value.
        /// </summary>
        public byte[] GetPacketByteArray()
        {
            MemoryStream oStream = new MemoryStream();
            BinaryWriter oWriter = new BinaryWriter(oStream);

            oWriter.Write(m_nMsgType);
            oWriter.Write(m_bSystemMessage);
            oWriter.Write(m_bGuarenteedDelivery);
            oWriter.Write(m_nMessageID);
            oWriter.Write(m_nSocketIDSentFrom);
            oWriter.Write(m_nSocketIDToSendTo);
            oWriter.Write((byte)m_oaParamaters.Length);
            foreach (object oParam in m_oaParamaters)
            {
                TypeCode nType = (oParam == null ? TypeCode.Empty : Type.GetTypeCode(oParam.GetType()));

                oWriter.Write((byte)nType);
                switch (nType)
                {
                    case TypeCode.Empty: break;
                    case TypeCode.Boolean: oWriter.Write((bool)oParam); break;
                    case TypeCode.Char: oWriter.Write((char)oParam); break;
                    case TypeCode.Byte: oWriter.Write(Convert.ToByte(oParam)); break;
                    case TypeCode.Int16: oWriter.Write(Convert.ToInt16(oParam)); break;
                    case TypeCode.Int32: oWriter.Write(Convert.ToInt32(oParam)); break;
                    case TypeCode.Int64: oWriter.Write(Convert.ToInt64(oParam)); break;
                    case TypeCode.Single: oWriter.Write((float)oParam); break;
                    case TypeCode.Double: oWriter.Write((double)oParam); break;
                    case TypeCode.Decimal: oWriter.Write((decimal)oParam); break;
                    case TypeCode.DateTime: oWriter.Write(((DateTime)oParam).ToBinary()); break;
                    case TypeCode.String: oWriter.Write((string)oParam); break;
                    default:
                        throw new Exception("IxtaLia.DSNetworkPacket can't send a parameter of type " + oParam.GetType().Name + ".");
                }
            }
            oWriter.Flush();
            m_nPacketLength = (int)oStream.Length;

            return oStream.ToArray();
        }
        /// <summary>
        /// Fills this packet from bytes made by GetPacketByteArray; bytes past the packet's end
        /// (a reused receive buffer) are left unread.
        /// </summary>
        public void ParsePacket(byte[] oaBytes)
        {
            BinaryReader oReader = new BinaryReader(new MemoryStream(oaBytes));

            m_nMsgType = oReader.ReadInt64();
            m_bSystemMessage = oReader.ReadBoolean();
            m_bGuarenteedDelivery = oReader.ReadBoolean();
            m_nMessageID = oReader.ReadInt64();
            m_nSocketIDSentFrom = oReader.ReadInt64();
            m_nSocketIDToSendTo = oReader.ReadInt64();
            m_oaParamaters = new object[oReader.ReadByte()];
            for (int nIndex = 0; nIndex < m_oaParamaters.Length; nIndex++)
            {
                switch ((TypeCode)oReader.ReadByte())
                {
                    case TypeCode.Empty: m_oaParamaters[nIndex] = null; break;
                    case TypeCode.Boolean: m_oaParamaters[nIndex] = oReader.ReadBoolean(); break;
                    case TypeCode.Char: m_oaParamaters[nIndex] = oReader.ReadChar(); break;
                    case TypeCode.Byte: m_oaParamaters[nIndex] = oReader.ReadByte(); break;
                    case TypeCode.Int16: m_oaParamaters[nIndex] = oReader.ReadInt16(); break;
                    case TypeCode.Int32: m_oaParamaters[nIndex] = oReader.ReadInt32(); break;
                    case TypeCode.Int64: m_oaParamaters[nIndex] = oReader.ReadInt64(); break;
                    case TypeCode.Single: m_oaParamaters[nIndex] = oReader.ReadSingle(); break;
                    case TypeCode.Double: m_oaParamaters[nIndex] = oReader.ReadDouble(); break;
                    case TypeCode.Decimal: m_oaParamaters[nIndex] = oReader.ReadDecimal(); break;
                    case TypeCode.DateTime: m_oaParamaters[nIndex] = DateTime.FromBinary(oReader.ReadInt64()); break;
                    case TypeCode.String: m_oaParamaters[nIndex] = oReader.ReadString(); break;
                    default:
                        throw new Exception("IxtaLia.DSNetworkPacket.ParsePacket found an unknown parameter type.");
                }
            }
            m_nPacketLength = (int)oReader.BaseStream.Position;
        }
        /// <summary>
        /// The packet for DirectPlay's Peer.SendTo (the TCPIP path), holding the same bytes.
        /// </summary>
        public NetworkPacket GetPacketDX()
        {
            byte[] oaBytes = GetPacketByteArray();
            NetworkPacket oPacket = new NetworkPacket();

            oPacket.Write(oaBytes, 0, oaBytes.Length);

            return oPacket;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The parameter at nIndex, or null past the last one.
        /// </summary>
        public object GetParamater(long nIndex)
        {
            if (nIndex < 0 || nIndex >= m_oaParamaters.Length)
            {
                return null;
            }
            return m_oaParamaters[nIndex];
        }
        public long MsgType
        {
            get { return m_nMsgType; }
            set { m_nMsgType = value; }
        }
        /// <summary>
        /// Marks the wrapper's own messages (join, ping, ACK, quit), whose types overlap the game's.
        /// </summary>
        public bool SystemMessage
        {
            get { return m_bSystemMessage; }
            set { m_bSystemMessage = value; }
        }
        /// <summary>
        /// The receiver ACKs it, and the sender resends it until the ACK arrives.
        /// </summary>
        public bool GuarenteedDelivery
        {
            get { return m_bGuarenteedDelivery; }
            set { m_bGuarenteedDelivery = value; }
        }
        public long MessageID
        {
            get { return m_nMessageID; }
            set { m_nMessageID = value; }
        }
        public long SocketIDSentFrom
        {
            get { return m_nSocketIDSentFrom; }
            set { m_nSocketIDSentFrom = value; }
        }
        /// <summary>
        /// 0 sends it to everyone.
        /// </summary>
        public long SocketIDToSendTo
        {
            get { return m_nSocketIDToSendTo; }
            set { m_nSocketIDToSendTo = value; }
        }
        #endregion
    }
}
