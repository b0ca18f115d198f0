/// <summary>
/// Placement rules: stay within a range of an anchor prop, keep a minimum distance from another.
/// </summary>
public class PropPlacementSettings {
	public PropPrototypeId anchorId = PropPrototypeId.None;
	public float anchorMaxDistance = 15f;
	public PropPrototypeId avoidId = PropPrototypeId.None;
	public float avoidMinDistance = 3f;
	public float avoidDetectionRange = 5f;
	public float anchorDetectionRange = 20f;
}
