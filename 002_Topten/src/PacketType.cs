// byte 0 of every message; zero-filled bytes read as Invalid
public enum PacketType : byte
{
  Invalid = 0,
  Chunk = 1,
  ServerToClient = 2,
  ClientToServer = 3
}
