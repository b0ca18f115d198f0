/// <summary>
/// Size of a pipe run; Normal is the default zero value.
/// </summary>
public enum PipeType : byte
{
    Normal,
    Small,
}
