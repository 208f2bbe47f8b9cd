using System;

public enum DirectXTimer
{
    Reset = 0,
    Start = 1,
    Stop = 2,
    Advance = 3,
    GetAbsoluteTime = 4,
    GetApplicationTime = 5,
    GetElapsedTime = 6,
}

public enum VertexProcessingType
{
    Software = 0,
    Mixed = 1,
    Hardware = 2,
    PureHardware = 3,
}

namespace IxtaLia
{
    public enum BufferedInputEventTypes
    {
        enumMouseWheelMove = 0,
        enumMouseMoved = 1,
        enumMouseUp = 2,
        enumMouseDown = 3,
        enumKeyboardKeyDown = 4,
        enumKeyboardKeyUp = 5,
    }

    public enum BufferedNetworkEventTypes
    {
        enumPlayerJoined = 0,
        enumPlayerQuit = 1,
        enumHostMigrated = 2,
        enumDataReceived = 3,
        enumSessionTerminated = 4,
        enumConnection = 5,
        enumGameListUpdate = 6,
        enumCanceledGameSearch = 7,
    }

    public enum ControlState
    {
        Normal = 0,
        Disabled = 1,
        Hidden = 2,
        Focus = 3,
        MouseOver = 4,
        Pressed = 5,
        LastState = 6,
    }

    public enum ListBoxStyle
    {
        SingleSelection = 0,
        Multiselection = 1,
        NoSelection = 2,
        AutoScroll = 3,
    }

    public enum enumBorderFillType
    {
        None = 0,
        Graphic = 1,
        Color = 2,
    }

    public enum enumStatus
    {
        Unknown = 0,
        Online = 1,
        Offline = 2,
    }

    public enum enumSystemMessageTypes
    {
        PingPacketRequest = 0,
        PingPacketReply = 1,
        UDPPlayerJoinRequst = 2,
        UDPPlayerJoinReply = 3,
        UDPPlayerHasJoined = 4,
        UDPPlayerHasQuit = 5,
        UDP_ACK = 6,
        UDPPlayerQuit = 7,
    }

    public enum enumTableType
    {
        Texture = 0,
        DataTable = 1,
        Border = 2,
        Other = 3,
        Sound = 4,
        SpriteSheet = 5,
    }

    public enum enumType
    {
        Long = 0,
        Int = 1,
        Double = 2,
        String = 3,
        Bool = 4,
        NotSet = 5,
        List = 6,
        Float = 7,
        DoubleZero = 8,
        FloatZero = 9,
        IntZero = 10,
        LongZero = 11,
        Serialization = 12,
        EndOfTypes = 15,
    }
}
