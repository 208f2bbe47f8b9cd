using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Messaging;

namespace IxtaLia
{
    /// <summary>
    /// The named pipe channel DSNamedPipe registers.  It serves "pipe://name/uri" URLs and hands the
    /// transport on to the framework's IPC channel (named pipes on Windows, local sockets under Mono).
    /// </summary>
    public class PipeChannel : IChannelSender, IChannelReceiver, ISecurableChannel
    {
        private const string m_cSCHEME = "pipe://";
        private const string m_cIPCSCHEME = "ipc://";

        private string m_sChannelName = "pipe";
        private bool m_bIsSecured = false;
        private IpcClientChannel m_oClient = null;
        private PipeServerChannel m_oServer = null;

        /// <summary>
        /// Properties: "pipe" (the pipe name) and "name" (the channel name, "pipe" if none).  Given a
        /// server sink provider the channel also listens on the pipe, otherwise it is a client only.
        /// </summary>
        public PipeChannel(IDictionary oProperties, IClientChannelSinkProvider oClientSinkProvider, IServerChannelSinkProvider oServerSinkProvider)
        {
            IDictionary oClientProperties = new Hashtable();

            if (oProperties["name"] != null)
                m_sChannelName = (string)oProperties["name"];

            oClientProperties["name"] = m_sChannelName;
            m_oClient = new IpcClientChannel(oClientProperties, oClientSinkProvider);

            if (oServerSinkProvider != null)
                m_oServer = new PipeServerChannel(m_sChannelName, (string)oProperties["pipe"], oServerSinkProvider);
        }

        /// <summary>
        /// Turns "pipe://name/uri" into the IPC channel's "ipc://name/uri"; null for other schemes.
        /// </summary>
        private static string ToIpcUrl(string sUrl)
        {
            if (sUrl == null || sUrl.StartsWith(m_cSCHEME) == false)
                return null;

            return m_cIPCSCHEME + sUrl.Substring(m_cSCHEME.Length);
        }

        #region IChannel, IChannelSender, IChannelReceiver
        public string ChannelName
        {
            get { return m_sChannelName; }
        }

        public int ChannelPriority
        {
            get { return m_oClient.ChannelPriority; }
        }

        public string Parse(string sUrl, out string sObjectURI)
        {
            string sIpcUrl = ToIpcUrl(sUrl);

            sObjectURI = null;
            if (sIpcUrl == null)
                return null;

            return m_cSCHEME + m_oClient.Parse(sIpcUrl, out sObjectURI).Substring(m_cIPCSCHEME.Length);
        }

        public IMessageSink CreateMessageSink(string sUrl, object oRemoteChannelData, out string sObjectURI)
        {
            PipeChannelData oData = oRemoteChannelData as PipeChannelData;
            string sIpcUrl = null;
            IMessageSink oSink = null;

            // an object reference carries the pipe name of the server that handed it out
            if (oData != null)
                sUrl = m_cSCHEME + oData.PipeName + "/";

            sObjectURI = null;
            sIpcUrl = ToIpcUrl(sUrl);
            if (sIpcUrl == null)
                return null;

            oSink = m_oClient.CreateMessageSink(sIpcUrl, null, out sObjectURI);
            return oSink == null ? null : new PipeUrlSink(oSink);
        }

        public object ChannelData
        {
            get { return m_oServer == null ? null : new PipeChannelData(m_oServer); }
        }

        public string[] GetUrlsForUri(string sObjectURI)
        {
            if (m_oServer == null)
                return new string[0];

            return new string[] { m_cSCHEME + m_oServer.PipeName + "/" + sObjectURI.TrimStart('/') };
        }

        public void StartListening(object oData)
        {
            if (m_oServer != null)
                m_oServer.StartListening(oData);
        }

        public void StopListening(object oData)
        {
            if (m_oServer != null)
                m_oServer.StopListening(oData);
        }

        /// <summary>
        /// Passed on to the IPC channels where the runtime can secure them (not under Mono).
        /// </summary>
        public bool IsSecured
        {
            get { return m_bIsSecured; }
            set
            {
                m_bIsSecured = value;
                foreach (object oChannel in new object[] { m_oClient, m_oServer })
                {
                    if (oChannel is ISecurableChannel)
                        ((ISecurableChannel)oChannel).IsSecured = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Heads the IPC channel's sinks: a call's "__Uri" (the URL it was made to) goes on as "ipc://".
        /// </summary>
        private class PipeUrlSink : IMessageSink
        {
            private IMessageSink m_oNextSink = null;

            public PipeUrlSink(IMessageSink oNextSink)
            {
                m_oNextSink = oNextSink;
            }

            private static void MapUrl(IMessage oMsg)
            {
                string sIpcUrl = ToIpcUrl(oMsg.Properties["__Uri"] as string);

                if (sIpcUrl != null)
                    oMsg.Properties["__Uri"] = sIpcUrl;
            }

            public IMessage SyncProcessMessage(IMessage oMsg)
            {
                MapUrl(oMsg);
                return m_oNextSink.SyncProcessMessage(oMsg);
            }

            public IMessageCtrl AsyncProcessMessage(IMessage oMsg, IMessageSink oReplySink)
            {
                MapUrl(oMsg);
                return m_oNextSink.AsyncProcessMessage(oMsg, oReplySink);
            }

            public IMessageSink NextSink
            {
                get { return m_oNextSink; }
            }
        }
    }

    /// <summary>
    /// The listening half of a PipeChannel: the framework's IPC server channel on the pipe's name.
    /// </summary>
    public class PipeServerChannel : IpcServerChannel
    {
        private string m_sPipeName = "";

        public PipeServerChannel(string sChannelName, string sPipeName, IServerChannelSinkProvider oSinkProvider)
            : base(sChannelName, sPipeName, oSinkProvider)
        {
            m_sPipeName = sPipeName;
        }

        public string PipeName
        {
            get { return m_sPipeName; }
        }
    }
}
