/// <summary>
/// A connection point's role, stored in one byte; two values are reserved.
/// </summary>
public enum ConnectionPointType : byte
{
    Input,
    Output,
    IntermediateConnection,
    Reserved0,
    Reserved1,
}
