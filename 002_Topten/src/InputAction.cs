using System.Runtime.InteropServices;

/// <summary>
/// One player action, 80 bytes: its type, the sender's sequence number, the sender's allocator
/// state for anything the action creates, and the payload of its type.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct InputAction
{
    public InputActionType type;
    public int sequenceNumber;
    public AllocatorContextData allocatorContext;
    public InputActionUnion u;
}
