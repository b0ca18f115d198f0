/// <summary>
/// Progress toward the goal plus one-time flags. Claiming a substrate costs 1000
/// researchPointsProduced and increments substratesClaimed.
/// </summary>
public struct GoalData
{
    public double lifeSupportPointsRemaining;
    public float researchPointsProduced;
    public int substratesClaimed;
    public bool debugTechCheat;
    public bool decontaminationOverridden;
    public bool hasEverUnlockedPipes;
    public bool hasBeenToSubstrateMaker;
    public bool hasBeenToLifeSupport;
    public bool hasBeenToSecurity;
    public bool lifeSupportHasBeenOverFirstThreshold;
}
