// Stand-in for Steamworks.NET (Steam's client library, not on this machine): Steam networking sockets. Without Steam every call does nothing and returns the default.
using System;
using System.Runtime.InteropServices;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1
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

        public static bool operator ==(HSteamNetConnection a, HSteamNetConnection b) => a.m_HSteamNetConnection == b.m_HSteamNetConnection;
        public static bool operator !=(HSteamNetConnection a, HSteamNetConnection b) => a.m_HSteamNetConnection != b.m_HSteamNetConnection;

        public override bool Equals(object obj) => obj is HSteamNetConnection other && this == other;
        public override int GetHashCode() => m_HSteamNetConnection.GetHashCode();
    }

    public struct HSteamListenSocket
    {
        public static readonly HSteamListenSocket Invalid = default;

        public uint m_HSteamListenSocket;

        public static bool operator ==(HSteamListenSocket a, HSteamListenSocket b) => a.m_HSteamListenSocket == b.m_HSteamListenSocket;
        public static bool operator !=(HSteamListenSocket a, HSteamListenSocket b) => a.m_HSteamListenSocket != b.m_HSteamListenSocket;

        public override bool Equals(object obj) => obj is HSteamListenSocket other && this == other;
        public override int GetHashCode() => m_HSteamListenSocket.GetHashCode();
    }

    public struct HSteamNetPollGroup
    {
        public uint m_HSteamNetPollGroup;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct SteamNetworkingIPAddr
    {
        public fixed byte m_ipv6[16];
        public ushort m_port;

        public void Clear()
        {
            this = default;
        }

        public void SetIPv4(uint nIP, ushort nPort)
        {
            this = default;
            m_ipv6[10] = 0xff;
            m_ipv6[11] = 0xff;
            m_ipv6[12] = (byte)(nIP >> 24);
            m_ipv6[13] = (byte)(nIP >> 16);
            m_ipv6[14] = (byte)(nIP >> 8);
            m_ipv6[15] = (byte)nIP;
            m_port = nPort;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct SteamNetworkingIdentity
    {
        public int m_eType;
        public int m_cbSize;
        public fixed byte m_reserved[128];

        public void SetSteamID(CSteamID steamID)
        {
            m_eType = 16;
            m_cbSize = 8;
            fixed (byte* r = m_reserved)
                *(ulong*)r = steamID.m_SteamID;
        }
    }

    public struct SteamNetworkingConfigValue_t
    {
    }

    public struct SteamNetConnectionInfo_t
    {
        public HSteamListenSocket m_hListenSocket;
        public ESteamNetworkingConnectionState m_eState;
    }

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

        public static SteamNetworkingMessage_t FromIntPtr(IntPtr msg)
        {
            return Marshal.PtrToStructure<SteamNetworkingMessage_t>(msg);
        }

        public static void Release(IntPtr pointer)
        {
        }
    }

    public static class SteamNetworkingUtils
    {
        public static void InitRelayNetworkAccess()
        {
        }

        public static bool SetConfigValue(ESteamNetworkingConfigValue eValue, ESteamNetworkingConfigScope eScopeType, IntPtr scopeObj, ESteamNetworkingConfigDataType eDataType, IntPtr pArg)
        {
            return false;
        }

        public static IntPtr AllocateMessage(int cbAllocateBuffer)
        {
            return IntPtr.Zero;
        }
    }

    public static class SteamNetworkingSockets
    {
        public static HSteamListenSocket CreateListenSocketIP(ref SteamNetworkingIPAddr localAddress, int nOptions, SteamNetworkingConfigValue_t[] pOptions)
        {
            return default;
        }

        public static HSteamListenSocket CreateListenSocketP2P(int nLocalVirtualPort, int nOptions, SteamNetworkingConfigValue_t[] pOptions)
        {
            return default;
        }

        public static HSteamNetConnection ConnectByIPAddress(ref SteamNetworkingIPAddr address, int nOptions, SteamNetworkingConfigValue_t[] pOptions)
        {
            return default;
        }

        public static HSteamNetConnection ConnectP2P(ref SteamNetworkingIdentity identityRemote, int nRemoteVirtualPort, int nOptions, SteamNetworkingConfigValue_t[] pOptions)
        {
            return default;
        }

        public static HSteamNetPollGroup CreatePollGroup()
        {
            return default;
        }

        public static bool CloseListenSocket(HSteamListenSocket hSocket)
        {
            return false;
        }

        public static bool DestroyPollGroup(HSteamNetPollGroup hPollGroup)
        {
            return false;
        }

        public static bool CloseConnection(HSteamNetConnection hPeer, int nReason, string pszDebug, bool bEnableLinger)
        {
            return false;
        }

        public static EResult AcceptConnection(HSteamNetConnection hConn)
        {
            return default;
        }

        public static bool SetConnectionPollGroup(HSteamNetConnection hConn, HSteamNetPollGroup hPollGroup)
        {
            return false;
        }

        public static EResult ConfigureConnectionLanes(HSteamNetConnection hConn, int nNumLanes, int[] pLanePriorities, ushort[] pLaneWeights)
        {
            return default;
        }

        public static int ReceiveMessagesOnPollGroup(HSteamNetPollGroup hPollGroup, IntPtr[] ppOutMessages, int nMaxMessages)
        {
            return 0;
        }

        public static int ReceiveMessagesOnConnection(HSteamNetConnection hConn, IntPtr[] ppOutMessages, int nMaxMessages)
        {
            return 0;
        }

        public static void SendMessages(int nMessages, IntPtr[] pMessages, long[] pOutMessageNumberOrResult)
        {
        }
    }
}
