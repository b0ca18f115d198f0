// Stand-in for GameNetworkingSockets (Valve's networking library, not on this machine): the handles, structs and enums of its flat C API, with the real headers' values.
using System;
using System.Runtime.InteropServices;

namespace GameNetworkingSockets
{
    public delegate void FnSteamNetConnectionStatusChanged(IntPtr pInfo);

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultNoConnection = 3,
        k_EResultInvalidParam = 8,
        k_EResultInvalidState = 11
    }

    public enum ESteamNetworkingConnectionState
    {
        k_ESteamNetworkingConnectionState_None = 0,
        k_ESteamNetworkingConnectionState_Connecting = 1,
        k_ESteamNetworkingConnectionState_FindingRoute = 2,
        k_ESteamNetworkingConnectionState_Connected = 3,
        k_ESteamNetworkingConnectionState_ClosedByPeer = 4,
        k_ESteamNetworkingConnectionState_ProblemDetectedLocally = 5
    }

    public enum ESteamNetworkingConfigValue
    {
        k_ESteamNetworkingConfig_SendBufferSize = 9,
        k_ESteamNetworkingConfig_SendRateMin = 10,
        k_ESteamNetworkingConfig_SendRateMax = 11,
        k_ESteamNetworkingConfig_RecvBufferSize = 47,
        k_ESteamNetworkingConfig_RecvBufferMessages = 48
    }

    public enum ESteamNetworkingConfigScope
    {
        k_ESteamNetworkingConfig_Global = 1
    }

    public enum ESteamNetworkingConfigDataType
    {
        k_ESteamNetworkingConfig_Int32 = 1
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

    // an IPv6 address (IPv4 as ::ffff:a.b.c.d) and a port in host order
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct SteamNetworkingIPAddr
    {
        public fixed byte m_ipv6[16];
        public ushort m_port;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct SteamNetworkingIdentity
    {
        public int m_eType;
        public int m_cbSize;
        public fixed byte m_reserved[128];
    }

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

    // the field layout of the native message
    [StructLayout(LayoutKind.Sequential)]
    public struct SteamNetworkingMessage_t
    {
        public IntPtr m_pData;
        public int m_cbSize;
        public HSteamNetConnection m_conn;
        public SteamNetworkingIdentity m_identityPeer;
        public long m_nConnUserData;
        public long m_usecTimeReceived;
        public long m_nMessageNumber;
        public IntPtr m_pfnFreeData;
        public IntPtr m_pfnRelease;
        public int m_nChannel;
        public int m_nFlags;
        public long m_nUserData;
        public ushort m_idxLane;
        public ushort _pad1__;
    }
}
