// Stand-in for GameNetworkingSockets (Valve's networking library, not on this machine): its flat C functions, written in C#.
// Connections are TCP streams between processes of this machine, each message a length-prefixed frame: reliable,
// ordered, boundaries kept. Socket threads only queue what they see; state changes, callbacks and received messages
// reach the caller inside RunCallbacks and the Receive functions, on the calling thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameNetworkingSockets
{
    public static unsafe class GameNetworkingSocketsNative
    {
        const byte FrameData = 0;
        const byte FrameAccepted = 1;

        enum EventKind { Incoming, TcpUp, TcpFailed, Accepted, Data, ClosedByPeer, Lost }

        struct Event
        {
            public EventKind kind;
            public uint connection;
            public uint listenSocket;
            public TcpClient tcp;
            public byte[] data;
        }

        sealed class Connection
        {
            public uint handle;
            public uint listenSocket;
            public uint pollGroup;
            public ESteamNetworkingConnectionState state;
            public TcpClient tcp;
            public NetworkStream stream;
            public readonly Queue<byte[]> inbox = new Queue<byte[]>();
        }

        static bool initialized;
        static uint nextHandle = 1;
        static FnSteamNetConnectionStatusChanged statusChanged;
        static readonly Dictionary<uint, TcpListener> listeners = new Dictionary<uint, TcpListener>();
        static readonly SortedDictionary<uint, Connection> connections = new SortedDictionary<uint, Connection>();
        static readonly HashSet<uint> pollGroups = new HashSet<uint>();
        static readonly ConcurrentQueue<Event> events = new ConcurrentQueue<Event>();
        static readonly Queue<SteamNetConnectionStatusChangedCallback_t> pendingCallbacks = new Queue<SteamNetConnectionStatusChangedCallback_t>();

        /// <summary>
        /// Always reports success, ignores the identity and never writes to errMsg; the real
        /// GameNetworkingSockets_Init can fail and then puts an error message in errMsg.
        /// </summary>
        public static bool GameNetworkingSockets_Init(IntPtr pIdentity, IntPtr errMsg)
        {
            initialized = true;
            return true;
        }

        public static void GameNetworkingSockets_Kill()
        {
            foreach (var listener in listeners.Values)
                listener.Stop();
            listeners.Clear();
            foreach (var connection in connections.Values)
                connection.tcp.Close();
            connections.Clear();
            pollGroups.Clear();
            events.Clear();
            pendingCallbacks.Clear();
            statusChanged = null;
            initialized = false;
        }

        /// <summary>
        /// Once Init has run, this gives a fixed 1, not a pointer to an interface object as the
        /// real library does; no function in this class reads the value.
        /// </summary>
        public static IntPtr SteamAPI_SteamNetworkingSockets_v009()
        {
            return initialized ? (IntPtr)1 : IntPtr.Zero;
        }

        /// <summary>
        /// Once Init has run, this gives a fixed 2 in place of the real utils interface pointer.
        /// </summary>
        public static IntPtr SteamAPI_SteamNetworkingUtils_v003()
        {
            return initialized ? (IntPtr)2 : IntPtr.Zero;
        }

        public static bool SteamAPI_ISteamNetworkingUtils_SetGlobalCallback_SteamNetConnectionStatusChanged(IntPtr utils, FnSteamNetConnectionStatusChanged fnCallback)
        {
            statusChanged = fnCallback;
            return true;
        }

        /// <summary>
        /// Ignores every argument and returns true, so buffer sizes and send rates set here have no
        /// effect; the real library applies the value to the given scope.
        /// </summary>
        public static bool SteamAPI_ISteamNetworkingUtils_SetConfigValue(IntPtr utils, ESteamNetworkingConfigValue eValue, ESteamNetworkingConfigScope eScopeType, IntPtr scopeObj, ESteamNetworkingConfigDataType eDataType, IntPtr pArg)
        {
            return true;
        }

        public static void SteamAPI_ISteamNetworkingSockets_RunCallbacks(IntPtr sockets)
        {
            pump();
            while (pendingCallbacks.Count > 0)
            {
                var info = pendingCallbacks.Dequeue();
                var ptr = (SteamNetConnectionStatusChangedCallback_t*)NativeMemory.Alloc((nuint)sizeof(SteamNetConnectionStatusChangedCallback_t));
                *ptr = info;
                try
                {
                    statusChanged?.Invoke((IntPtr)ptr);
                }
                finally
                {
                    NativeMemory.Free(ptr);
                }
            }
        }

        public static void SteamAPI_SteamNetworkingIPAddr_Clear(ref SteamNetworkingIPAddr self)
        {
            self = default;
        }

        public static void SteamAPI_SteamNetworkingIPAddr_SetIPv4(ref SteamNetworkingIPAddr self, uint nIP, ushort nPort)
        {
            self.ipv4 = nIP;
            self.m_port = nPort;
        }

        static IPAddress toIPv4(ref SteamNetworkingIPAddr addr)
        {
            return new IPAddress(new[] { (byte)(addr.ipv4 >> 24), (byte)(addr.ipv4 >> 16), (byte)(addr.ipv4 >> 8), (byte)addr.ipv4 });
        }

        /// <summary>
        /// nOptions and pOptions are ignored here, while the real library applies the per-socket
        /// options they carry; ConnectByIPAddress ignores its options the same way.
        /// </summary>
        public static HSteamListenSocket SteamAPI_ISteamNetworkingSockets_CreateListenSocketIP(IntPtr sockets, ref SteamNetworkingIPAddr localAddress, int nOptions, IntPtr pOptions)
        {
            var listener = new TcpListener(toIPv4(ref localAddress), localAddress.m_port);
            try
            {
                listener.Start();
            }
            catch (SocketException)
            {
                return HSteamListenSocket.Invalid;
            }
            uint handle = nextHandle++;
            listeners.Add(handle, listener);
            var thread = new Thread(() =>
            {
                try
                {
                    while (true)
                        events.Enqueue(new Event { kind = EventKind.Incoming, listenSocket = handle, tcp = listener.AcceptTcpClient() });
                }
                catch (Exception)
                {
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return new HSteamListenSocket(handle);
        }

        public static HSteamNetConnection SteamAPI_ISteamNetworkingSockets_ConnectByIPAddress(IntPtr sockets, ref SteamNetworkingIPAddr address, int nOptions, IntPtr pOptions)
        {
            var tcp = new TcpClient(AddressFamily.InterNetwork);
            tcp.NoDelay = true;
            var connection = new Connection { handle = nextHandle++, tcp = tcp };
            connections.Add(connection.handle, connection);
            setState(connection, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting);

            uint handle = connection.handle;
            var ip = toIPv4(ref address);
            int port = address.m_port;
            var thread = new Thread(() =>
            {
                try
                {
                    tcp.Connect(ip, port);
                    events.Enqueue(new Event { kind = EventKind.TcpUp, connection = handle });
                }
                catch (Exception)
                {
                    events.Enqueue(new Event { kind = EventKind.TcpFailed, connection = handle });
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return new HSteamNetConnection(handle);
        }

        public static EResult SteamAPI_ISteamNetworkingSockets_AcceptConnection(IntPtr sockets, HSteamNetConnection hConn)
        {
            if (!connections.TryGetValue(hConn.m_HSteamNetConnection, out var connection) || connection.listenSocket == 0)
                return EResult.k_EResultInvalidParam;
            if (connection.state != ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting)
                return EResult.k_EResultInvalidState;
            if (!write(connection, FrameAccepted, null, 0))
                return EResult.k_EResultNoConnection;
            setState(connection, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected);
            return EResult.k_EResultOK;
        }

        /// <summary>
        /// nReason, pszDebug and bEnableLinger are ignored. The peer only sees its stream end and
        /// so reports ClosedByPeer with no reason. The real library sends the reason code and debug
        /// text to the peer, and with linger it keeps flushing reliable data after the close.
        /// </summary>
        public static bool SteamAPI_ISteamNetworkingSockets_CloseConnection(IntPtr sockets, HSteamNetConnection hPeer, int nReason, string pszDebug, bool bEnableLinger)
        {
            if (!connections.Remove(hPeer.m_HSteamNetConnection, out var connection))
                return false;
            connection.tcp.Close();
            return true;
        }

        public static bool SteamAPI_ISteamNetworkingSockets_CloseListenSocket(IntPtr sockets, HSteamListenSocket hSocket)
        {
            if (!listeners.Remove(hSocket.m_HSteamListenSocket, out var listener))
                return false;
            listener.Stop();
            var accepted = new List<uint>();
            foreach (var connection in connections.Values)
            {
                if (connection.listenSocket == hSocket.m_HSteamListenSocket)
                    accepted.Add(connection.handle);
            }
            foreach (var handle in accepted)
                SteamAPI_ISteamNetworkingSockets_CloseConnection(sockets, new HSteamNetConnection(handle), 0, null, false);
            return true;
        }

        public static HSteamNetPollGroup SteamAPI_ISteamNetworkingSockets_CreatePollGroup(IntPtr sockets)
        {
            uint handle = nextHandle++;
            pollGroups.Add(handle);
            return new HSteamNetPollGroup(handle);
        }

        public static bool SteamAPI_ISteamNetworkingSockets_DestroyPollGroup(IntPtr sockets, HSteamNetPollGroup hPollGroup)
        {
            if (!pollGroups.Remove(hPollGroup.m_HSteamNetPollGroup))
                return false;
            foreach (var connection in connections.Values)
            {
                if (connection.pollGroup == hPollGroup.m_HSteamNetPollGroup)
                    connection.pollGroup = 0;
            }
            return true;
        }

        public static bool SteamAPI_ISteamNetworkingSockets_SetConnectionPollGroup(IntPtr sockets, HSteamNetConnection hConn, HSteamNetPollGroup hPollGroup)
        {
            if (!connections.TryGetValue(hConn.m_HSteamNetConnection, out var connection))
                return false;
            if (hPollGroup.m_HSteamNetPollGroup != 0 && !pollGroups.Contains(hPollGroup.m_HSteamNetPollGroup))
                return false;
            connection.pollGroup = hPollGroup.m_HSteamNetPollGroup;
            return true;
        }

        /// <summary>
        /// Lane counts, priorities and weights are not checked or kept, and any known connection
        /// gets OK; all messages share one ordered stream whatever lanes the real library would set
        /// up.
        /// </summary>
        public static EResult SteamAPI_ISteamNetworkingSockets_ConfigureConnectionLanes(IntPtr sockets, HSteamNetConnection hConn, int nNumLanes, int[] pLanePriorities, ushort[] pLaneWeights)
        {
            return connections.ContainsKey(hConn.m_HSteamNetConnection) ? EResult.k_EResultOK : EResult.k_EResultInvalidParam;
        }

        public static IntPtr SteamAPI_ISteamNetworkingUtils_AllocateMessage(IntPtr utils, int cbAllocateBuffer)
        {
            var msg = (SteamNetworkingMessage_t*)NativeMemory.AllocZeroed((nuint)sizeof(SteamNetworkingMessage_t));
            if (cbAllocateBuffer > 0)
                msg->m_pData = (IntPtr)NativeMemory.Alloc((nuint)cbAllocateBuffer);
            msg->m_cbSize = cbAllocateBuffer;
            return (IntPtr)msg;
        }

        public static void SteamAPI_SteamNetworkingMessage_t_Release(IntPtr pMsg)
        {
            if (pMsg == IntPtr.Zero)
                return;
            var msg = (SteamNetworkingMessage_t*)pMsg;
            if (msg->m_pData != IntPtr.Zero)
                NativeMemory.Free((void*)msg->m_pData);
            NativeMemory.Free(msg);
        }

        /// <summary>
        /// m_nFlags and m_idxLane are never read, so each message goes reliably and in order even
        /// where the real library would honor unreliable or no-delay send flags.
        /// </summary>
        public static void SteamAPI_ISteamNetworkingSockets_SendMessages(IntPtr sockets, int nMessages, IntPtr[] pMessages, long[] pOutMessageNumberOrResult)
        {
            // the game does not read the message numbers or results put out
            for (int i = 0; i < nMessages; i++)
            {
                var msg = (SteamNetworkingMessage_t*)pMessages[i];
                if (connections.TryGetValue(msg->m_conn.m_HSteamNetConnection, out var connection)
                    && connection.state == ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected)
                    write(connection, FrameData, (byte*)msg->m_pData, msg->m_cbSize);
                SteamAPI_SteamNetworkingMessage_t_Release(pMessages[i]);
            }
        }

        public static int SteamAPI_ISteamNetworkingSockets_ReceiveMessagesOnConnection(IntPtr sockets, HSteamNetConnection hConn, IntPtr[] ppOutMessages, int nMaxMessages)
        {
            pump();
            if (!connections.TryGetValue(hConn.m_HSteamNetConnection, out var connection))
                return -1;
            int count = 0;
            while (count < nMaxMessages && connection.inbox.Count > 0)
                ppOutMessages[count++] = makeMessage(connection, connection.inbox.Dequeue());
            return count;
        }

        public static int SteamAPI_ISteamNetworkingSockets_ReceiveMessagesOnPollGroup(IntPtr sockets, HSteamNetPollGroup hPollGroup, IntPtr[] ppOutMessages, int nMaxMessages)
        {
            pump();
            if (!pollGroups.Contains(hPollGroup.m_HSteamNetPollGroup))
                return -1;
            int count = 0;
            foreach (var connection in connections.Values)
            {
                if (connection.pollGroup != hPollGroup.m_HSteamNetPollGroup)
                    continue;
                while (count < nMaxMessages && connection.inbox.Count > 0)
                    ppOutMessages[count++] = makeMessage(connection, connection.inbox.Dequeue());
            }
            return count;
        }

        static IntPtr makeMessage(Connection connection, byte[] data)
        {
            var msg = (SteamNetworkingMessage_t*)SteamAPI_ISteamNetworkingUtils_AllocateMessage(IntPtr.Zero, data.Length);
            if (data.Length > 0)
                Marshal.Copy(data, 0, msg->m_pData, data.Length);
            msg->m_conn = new HSteamNetConnection(connection.handle);
            return (IntPtr)msg;
        }

        // state changes of a connection become callbacks; every event of an accepted connection carries its listen socket
        static void setState(Connection connection, ESteamNetworkingConnectionState state)
        {
            var info = new SteamNetConnectionStatusChangedCallback_t();
            info.m_hConn = new HSteamNetConnection(connection.handle);
            info.m_info.m_hListenSocket = new HSteamListenSocket(connection.listenSocket);
            info.m_info.m_eState = state;
            info.m_eOldState = connection.state;
            connection.state = state;
            pendingCallbacks.Enqueue(info);
        }

        static bool write(Connection connection, byte kind, byte* data, int length)
        {
            var frame = new byte[5 + length];
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), length);
            frame[4] = kind;
            if (length > 0)
                new ReadOnlySpan<byte>(data, length).CopyTo(new Span<byte>(frame, 5, length));
            try
            {
                connection.stream.Write(frame, 0, frame.Length);
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                events.Enqueue(new Event { kind = EventKind.Lost, connection = connection.handle });
                return false;
            }
        }

        static void startReading(Connection connection)
        {
            connection.stream = connection.tcp.GetStream();
            var stream = connection.stream;
            uint handle = connection.handle;
            var thread = new Thread(() =>
            {
                var header = new byte[5];
                try
                {
                    while (true)
                    {
                        if (!readFully(stream, header))
                        {
                            events.Enqueue(new Event { kind = EventKind.ClosedByPeer, connection = handle });
                            return;
                        }
                        var data = new byte[BitConverter.ToInt32(header, 0)];
                        if (!readFully(stream, data))
                        {
                            events.Enqueue(new Event { kind = EventKind.Lost, connection = handle });
                            return;
                        }
                        var kind = header[4] == FrameAccepted ? EventKind.Accepted : EventKind.Data;
                        events.Enqueue(new Event { kind = kind, connection = handle, data = data });
                    }
                }
                catch (Exception)
                {
                    events.Enqueue(new Event { kind = EventKind.Lost, connection = handle });
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        static bool readFully(NetworkStream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int n = stream.Read(buffer, offset, buffer.Length - offset);
                if (n <= 0)
                    return false;
                offset += n;
            }
            return true;
        }

        // applies what the socket threads saw; events of connections closed here are dropped
        static void pump()
        {
            while (events.TryDequeue(out var ev))
            {
                if (ev.kind == EventKind.Incoming)
                {
                    if (!listeners.ContainsKey(ev.listenSocket))
                    {
                        ev.tcp.Close();
                        continue;
                    }
                    ev.tcp.NoDelay = true;
                    var incoming = new Connection { handle = nextHandle++, listenSocket = ev.listenSocket, tcp = ev.tcp };
                    connections.Add(incoming.handle, incoming);
                    startReading(incoming);
                    setState(incoming, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting);
                    continue;
                }

                if (!connections.TryGetValue(ev.connection, out var connection))
                    continue;
                bool open = connection.state == ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting
                    || connection.state == ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected;
                switch (ev.kind)
                {
                    case EventKind.TcpUp:
                        startReading(connection);
                        break;
                    case EventKind.Accepted:
                        if (connection.state == ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting)
                            setState(connection, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected);
                        break;
                    case EventKind.Data:
                        if (open)
                            connection.inbox.Enqueue(ev.data);
                        break;
                    case EventKind.ClosedByPeer:
                        if (open)
                            setState(connection, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ClosedByPeer);
                        break;
                    case EventKind.TcpFailed:
                    case EventKind.Lost:
                        if (open)
                            setState(connection, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ProblemDetectedLocally);
                        break;
                }
            }
        }
    }
}
