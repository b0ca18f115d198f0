/// <summary>
/// Per-prop extra data that holds a single ResearchId.
/// </summary>
public struct ResearchNodeExtraData
{
    public ResearchId researchId;
}
