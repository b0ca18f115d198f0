/// <summary>
/// A network connection's state, independent of the backend, as reported in status events.
/// </summary>
public enum ConnectionState
{
  None,
  Connecting,
  FindingRoute,
  Connected,
  ClosedByPeer,
  ProblemDetectedLocally,
  Other
}
