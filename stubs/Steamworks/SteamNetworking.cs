// Stand-in for Steamworks.NET (Steam's client library, not on this machine): Steam networking sockets. Without Steam every call does nothing and returns the default.
using System;
using System.Runtime.InteropServices;

namespace Steamworks
{
    // not the value a call without Steam answers (default), so the game sees those calls fail
    public enum EResult
    {
        k_EResultOK = 1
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

    // nothing reads an address or an identity without Steam, so only the port the game sets is kept
    public struct SteamNetworkingIPAddr
    {
        public ushort m_port;

        public void Clear()
        {
            this = default;
        }

        public void SetIPv4(uint nIP, ushort nPort)
        {
            m_port = nPort;
        }
    }

    public struct SteamNetworkingIdentity
    {
        public void SetSteamID(CSteamID steamID)
        {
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

    // the message fields the game reads and writes by name (Marshal.OffsetOf)
    [StructLayout(LayoutKind.Sequential)]
    public struct SteamNetworkingMessage_t
    {
        public IntPtr m_pData;
        public int m_cbSize;
        public HSteamNetConnection m_conn;
        public int m_nFlags;
        public ushort m_idxLane;

        public static SteamNetworkingMessage_t FromIntPtr(IntPtr msg)
        {
            return Marshal.PtrToStructure<SteamNetworkingMessage_t>(msg);
        }

        /// <summary>
        /// Frees nothing in this stub, where Steamworks.NET calls the native release for the
        /// message at pointer.
        /// </summary>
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

        /// <summary>
        /// Gives IntPtr.Zero in this stub, where Steamworks.NET returns a new message whose m_pData
        /// buffer has room for cbAllocateBuffer bytes.
        /// </summary>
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

        /// <summary>
        /// Sends nothing and leaves pOutMessageNumberOrResult unwritten in this stub, while in
        /// Steamworks.NET the call takes over and frees each message and fills the array with a
        /// message number or a negative result for each one.
        /// </summary>
        public static void SendMessages(int nMessages, IntPtr[] pMessages, long[] pOutMessageNumberOrResult)
        {
        }
    }
}
