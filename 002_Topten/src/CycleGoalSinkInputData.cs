/// <summary>
/// Names a goal sink; converts implicitly into a CycleGoalSinkInput action, which steps the sink's
/// input fluid.
/// </summary>
public struct CycleGoalSinkInputData
{
    public PropNetworkIdentifier goalSink;

    public static implicit operator InputAction(CycleGoalSinkInputData data)
    {
        return new InputAction { type = InputActionType.CycleGoalSinkInput, u = { cycleGoalSinkInput = data } };
    }
}
