/// <summary>
/// Tags each handle and message with the backend that owns it; NonSteam is the default 0.
/// </summary>
public enum NetworkingBackendType
{
  NonSteam,
  Steam
}
