// Stand-in for Managed DirectX (DirectPlay): plain types; Peer does no networking (the programs use the engine's own UDP transport).
namespace Microsoft.DirectX.DirectPlay
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    #region ====================== Enums and flags

    public enum ResultCode
    {
        Success = 0,
        Aborted, CannotCancel, CannotCreateGroup, CannotCreatePlayer, ConnectionLost, DoesNotExist,
        HostRejectedConnection, HostTerminatedSession, NoConnection, NoHostPlayer, NoResponse, NotAllowed,
        NotHost, NotReady, PlayerAlreadyInGroup, PlayerLost, PlayerNotInGroup, PlayerNotReachable,
        SessionFull, TimedOut, UserCancel
    }

    [Flags]
    public enum SessionFlags { MigrateHost = 0x4, NoDpnServer = 0x40, FastSigned = 0x200 }

    [Flags]
    public enum SyncFlags { PeerInformation = 0x1 }

    [Flags]
    public enum HostFlags { OkToQueryForAddressing = 0x1 }

    [Flags]
    public enum ConnectFlags { OkToQueryForAddressing = 0x1 }

    [Flags]
    public enum FindHostsFlags { }

    [Flags]
    public enum SendFlags { Guaranteed = 0x8 }

    #endregion


    #region ====================== Descriptions

    /// <summary>
    /// A packet's bytes.
    /// </summary>
    public class NetworkPacket : MemoryStream
    {
        public NetworkPacket() { }

        public NetworkPacket(byte[] baData) : base(baData, 0, baData.Length, true, true) { }
    }

    /// <summary>
    /// A network address: a service provider and named components (hostname, port).
    /// </summary>
    public class Address : IDisposable
    {
        public const string KeyHostname = "hostname";
        public const string KeyPort = "port";
        public static readonly Guid ServiceProviderSerial = new Guid("b1a4f2e0-5d7c-4a65-9c3e-000000000002");
        public static readonly Guid ServiceProviderModem = new Guid("b1a4f2e0-5d7c-4a65-9c3e-000000000003");
        public static readonly Guid ServiceProviderBlueTooth = new Guid("b1a4f2e0-5d7c-4a65-9c3e-000000000004");

        private Dictionary<string, object> m_oComponents = new Dictionary<string, object>();

        public Guid ServiceProvider { get; set; }

        public void AddComponent(string sKey, string sValue)
        {
            m_oComponents[sKey] = sValue;
        }

        public void AddComponent(string sKey, int nValue)
        {
            m_oComponents[sKey] = nValue;
        }

        public void Dispose()
        {
            m_oComponents.Clear();
        }
    }

    public struct ApplicationDescription
    {
        public Guid GuidApplication { get; set; }
        public string SessionName { get; set; }
        public SessionFlags Flags { get; set; }
        public int MaxPlayers { get; set; }
        public int CurrentPlayers { get; set; }
    }

    public struct ServiceProviderInformation
    {
        public Guid Guid { get; set; }
    }

    public class PlayerInformation
    {
        public string Name { get; set; }
        public bool Host { get; set; }
        public bool Local { get; set; }
    }

    #endregion


    #region ====================== Messages, event args and handlers

    public class ReceiveMessage
    {
        public int SenderID { get; set; }
        public NetworkPacket ReceiveData { get; set; }
    }

    public class PlayerCreatedMessage
    {
        public int PlayerID { get; set; }
    }

    public class PlayerDestroyedMessage
    {
        public int PlayerID { get; set; }
    }

    public class HostMigratedMessage
    {
        public int NewHostID { get; set; }
    }

    public class SessionTerminatedMessage
    {
        public ResultCode ResultCode { get; set; }
    }

    public class ConnectCompleteMessage
    {
        public ResultCode ResultCode { get; set; }
    }

    public class AsyncOperationCompleteMessage
    {
        public int AsyncOperationHandle { get; set; }
        public ResultCode ResultCode { get; set; }
    }

    public class FindHostResponseMessage
    {
        public ApplicationDescription ApplicationDescription { get; set; }
        public Address AddressSender { get; set; }
        public Address AddressDevice { get; set; }
        public int RoundTripLatencyMs { get; set; }
    }

    /// <summary>
    /// Event args carrying one message of type T.
    /// </summary>
    public class DirectPlayEventArgs<T> : EventArgs
    {
        public DirectPlayEventArgs(T oMessage)
        {
            Message = oMessage;
        }

        public T Message { get; private set; }
    }

    public class ReceiveEventArgs : DirectPlayEventArgs<ReceiveMessage>
    {
        public ReceiveEventArgs(ReceiveMessage oMessage) : base(oMessage) { }
    }

    public class PlayerCreatedEventArgs : DirectPlayEventArgs<PlayerCreatedMessage>
    {
        public PlayerCreatedEventArgs(PlayerCreatedMessage oMessage) : base(oMessage) { }
    }

    public class PlayerDestroyedEventArgs : DirectPlayEventArgs<PlayerDestroyedMessage>
    {
        public PlayerDestroyedEventArgs(PlayerDestroyedMessage oMessage) : base(oMessage) { }
    }

    public class HostMigratedEventArgs : DirectPlayEventArgs<HostMigratedMessage>
    {
        public HostMigratedEventArgs(HostMigratedMessage oMessage) : base(oMessage) { }
    }

    public class SessionTerminatedEventArgs : DirectPlayEventArgs<SessionTerminatedMessage>
    {
        public SessionTerminatedEventArgs(SessionTerminatedMessage oMessage) : base(oMessage) { }
    }

    public class ConnectCompleteEventArgs : DirectPlayEventArgs<ConnectCompleteMessage>
    {
        public ConnectCompleteEventArgs(ConnectCompleteMessage oMessage) : base(oMessage) { }
    }

    public class AsyncOperationCompleteEventArgs : DirectPlayEventArgs<AsyncOperationCompleteMessage>
    {
        public AsyncOperationCompleteEventArgs(AsyncOperationCompleteMessage oMessage) : base(oMessage) { }
    }

    public class FindHostResponseEventArgs : DirectPlayEventArgs<FindHostResponseMessage>
    {
        public FindHostResponseEventArgs(FindHostResponseMessage oMessage) : base(oMessage) { }
    }

    public delegate void ReceiveEventHandler(object sender, ReceiveEventArgs e);
    public delegate void PlayerCreatedEventHandler(object sender, PlayerCreatedEventArgs e);
    public delegate void PlayerDestroyedEventHandler(object sender, PlayerDestroyedEventArgs e);
    public delegate void HostMigratedEventHandler(object sender, HostMigratedEventArgs e);
    public delegate void SessionTerminatedEventHandler(object sender, SessionTerminatedEventArgs e);
    public delegate void ConnectCompleteEventHandler(object sender, ConnectCompleteEventArgs e);
    public delegate void AsyncOperationCompleteEventHandler(object sender, AsyncOperationCompleteEventArgs e);
    public delegate void FindHostResponseEventHandler(object sender, FindHostResponseEventArgs e);

    #endregion


    /// <summary>
    /// A DirectPlay peer that keeps what it is told and never sends, finds or connects, so its events never fire.
    /// </summary>
    public class Peer : IDisposable
    {
        private PlayerInformation m_oPeerInformation = new PlayerInformation();
        private int m_nNextHandle;

        public event ReceiveEventHandler Receive;
        public event PlayerCreatedEventHandler PlayerCreated;
        public event PlayerDestroyedEventHandler PlayerDestroyed;
        public event HostMigratedEventHandler HostMigrated;
        public event SessionTerminatedEventHandler SessionTerminated;
        public event ConnectCompleteEventHandler ConnectComplete;
        public event AsyncOperationCompleteEventHandler AsyncOperationComplete;
        public event FindHostResponseEventHandler FindHostResponse;

        public void SetPeerInformation(PlayerInformation oInformation, SyncFlags oFlags)
        {
            m_oPeerInformation = oInformation;
        }

        public PlayerInformation GetPeerInformation(int nPlayerID)
        {
            return m_oPeerInformation;
        }

        public ServiceProviderInformation[] GetServiceProviders(bool bEnumerateAll)
        {
            return new ServiceProviderInformation[0];
        }

        public void Host(ApplicationDescription oDescription, Address oDevice, HostFlags oFlags)
        {
        }

        public void FindHosts(ApplicationDescription oDescription, Address oHost, Address oDevice, NetworkPacket oUserData,
            int nEnumCount, int nRetryInterval, int nTimeOut, FindHostsFlags oFlags, out int nAsyncHandle)
        {
            nAsyncHandle = ++m_nNextHandle;
        }

        public void Connect(ApplicationDescription oDescription, Address oHost, Address oDevice, NetworkPacket oUserData,
            out int nAsyncHandle, ConnectFlags oFlags)
        {
            nAsyncHandle = ++m_nNextHandle;
        }

        public void CancelAsyncOperation(int nAsyncHandle)
        {
        }

        public void SendTo(int nPlayerID, NetworkPacket oData, int nTimeOut, SendFlags oFlags)
        {
        }

        public void TerminateSession(NetworkPacket oUserData)
        {
        }

        public void Dispose()
        {
        }
    }
}
