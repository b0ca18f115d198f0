/// <summary>
/// Grid cell with a visited flag and two wall openings: right and bottom.
/// </summary>
public struct Cell
{
    public bool visited;
    public bool openRight;
    public bool openBottom;
}
