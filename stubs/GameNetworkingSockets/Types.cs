// Stand-in for GameNetworkingSockets (Valve's networking library, not on this machine): the handles, structs and enums of its flat C API, with the members that the game or the replacement uses.
using System;
using System.Runtime.InteropServices;

namespace GameNetworkingSockets
{
    public delegate void FnSteamNetConnectionStatusChanged(IntPtr pInfo);

    /// <summary>
    /// Numbered from zero here, so k_EResultOK is 0, whereas in the library's EResult it is 1 and
    /// the other codes differ as well.
    /// </summary>
    public enum EResult
    {
        k_EResultOK,
        k_EResultNoConnection,
        k_EResultInvalidParam,
        k_EResultInvalidState
    }

    public enum ESteamNetworkingConnectionState
    {
        k_ESteamNetworkingConnectionState_None,
        k_ESteamNetworkingConnectionState_Connecting,
        k_ESteamNetworkingConnectionState_FindingRoute,
        k_ESteamNetworkingConnectionState_Connected,
        k_ESteamNetworkingConnectionState_ClosedByPeer,
        k_ESteamNetworkingConnectionState_ProblemDetectedLocally
    }

    public enum ESteamNetworkingConfigValue
    {
        k_ESteamNetworkingConfig_SendBufferSize,
        k_ESteamNetworkingConfig_SendRateMin,
        k_ESteamNetworkingConfig_SendRateMax,
        k_ESteamNetworkingConfig_RecvBufferSize,
        k_ESteamNetworkingConfig_RecvBufferMessages
    }

    public enum ESteamNetworkingConfigScope
    {
        k_ESteamNetworkingConfig_Global
    }

    public enum ESteamNetworkingConfigDataType
    {
        k_ESteamNetworkingConfig_Int32
    }

    public struct HSteamNetConnection
    {
        public uint m_HSteamNetConnection;

        public HSteamNetConnection(uint value)
        {
            m_HSteamNetConnection = value;
        }

        public static bool operator ==(HSteamNetConnection a, HSteamNetConnection b) => a.m_HSteamNetConnection == b.m_HSteamNetConnection;
        public static bool operator !=(HSteamNetConnection a, HSteamNetConnection b) => a.m_HSteamNetConnection != b.m_HSteamNetConnection;

        public override bool Equals(object obj) => obj is HSteamNetConnection other && this == other;
        public override int GetHashCode() => m_HSteamNetConnection.GetHashCode();
    }

    public struct HSteamListenSocket
    {
        public static readonly HSteamListenSocket Invalid = default;

        public uint m_HSteamListenSocket;

        public HSteamListenSocket(uint value)
        {
            m_HSteamListenSocket = value;
        }

        public static bool operator ==(HSteamListenSocket a, HSteamListenSocket b) => a.m_HSteamListenSocket == b.m_HSteamListenSocket;
        public static bool operator !=(HSteamListenSocket a, HSteamListenSocket b) => a.m_HSteamListenSocket != b.m_HSteamListenSocket;

        public override bool Equals(object obj) => obj is HSteamListenSocket other && this == other;
        public override int GetHashCode() => m_HSteamListenSocket.GetHashCode();
    }

    public struct HSteamNetPollGroup
    {
        public uint m_HSteamNetPollGroup;

        public HSteamNetPollGroup(uint value)
        {
            m_HSteamNetPollGroup = value;
        }
    }

    // an IPv4 address and a port, both in host order
    public struct SteamNetworkingIPAddr
    {
        internal uint ipv4;
        public ushort m_port;
    }

    /// <summary>
    /// Has only two of the fields of the library's struct, so its size and layout differ from the
    /// real one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SteamNetConnectionInfo_t
    {
        public HSteamListenSocket m_hListenSocket;
        public ESteamNetworkingConnectionState m_eState;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SteamNetConnectionStatusChangedCallback_t
    {
        public HSteamNetConnection m_hConn;
        public SteamNetConnectionInfo_t m_info;
        public ESteamNetworkingConnectionState m_eOldState;
    }

    // a message in native memory, with the fields the game and the replacement use
    [StructLayout(LayoutKind.Sequential)]
    public struct SteamNetworkingMessage_t
    {
        public IntPtr m_pData;
        public int m_cbSize;
        public HSteamNetConnection m_conn;
        public int m_nFlags;
        public ushort m_idxLane;
    }
}
