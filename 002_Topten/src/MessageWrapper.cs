/*
 * Lets callers fill in a message allocated by either backend through one set of write-only
 * properties. For GameNetworkingSockets the pointer is cast to the native struct and fields are
 * assigned directly. For Steam, each field's byte offset in Steamworks' SteamNetworkingMessage_t
 * is looked up by name with Marshal.OffsetOf and written with Marshal calls at that offset.
 * writeData copies a payload into the message's own data buffer.
 */
using System;
using System.Runtime.InteropServices;

// an outgoing message in the backend's native memory; the setters write straight into it
public unsafe struct MessageWrapper
{
  public NetworkingBackendType type;
  public IntPtr msgPtr;

  GameNetworkingSockets.SteamNetworkingMessage_t* gnsMsg => (GameNetworkingSockets.SteamNetworkingMessage_t*)msgPtr;

  static int steamOffset(string field)
  {
    return (int)Marshal.OffsetOf<Steamworks.SteamNetworkingMessage_t>(field);
  }

  public PacketFlags flags
  {
    set
    {
      if (type == NetworkingBackendType.NonSteam)
        gnsMsg->m_nFlags = (int)value;
      else
        Marshal.WriteInt32(msgPtr, steamOffset("m_nFlags"), (int)value);
    }
  }

  public ConnectionId connection
  {
    set
    {
      // A connection from the other backend is rejected, because its handle would mean nothing
      // inside this message.
      SUtil.ReleaseAssert(value.type == type);
      if (type == NetworkingBackendType.NonSteam)
        gnsMsg->m_conn = value.gnsConnection;
      else
        Marshal.WriteInt32(msgPtr, steamOffset("m_conn"), (int)value.steamConnection.m_HSteamNetConnection);
    }
  }

  public ushort lane
  {
    set
    {
      if (type == NetworkingBackendType.NonSteam)
        gnsMsg->m_idxLane = value;
      else
        Marshal.WriteInt16(msgPtr, steamOffset("m_idxLane"), (short)value);
    }
  }

  int size => type == NetworkingBackendType.NonSteam ? gnsMsg->m_cbSize : Marshal.ReadInt32(msgPtr, steamOffset("m_cbSize"));

  public IntPtr getDataIntPtr()
  {
    return type == NetworkingBackendType.NonSteam ? gnsMsg->m_pData : Marshal.ReadIntPtr(msgPtr, steamOffset("m_pData"));
  }

  public void writeData(byte[] src, int length)
  {
    // Example: a 100-byte message accepts length 60 from a 64-byte array, but asserts on length
    // 120.
    SUtil.ReleaseAssert(length <= src.Length && length <= size);
    Marshal.Copy(src, 0, getDataIntPtr(), length);
  }
}
