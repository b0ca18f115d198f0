// Stand-in for Heathen's Steamworks integration (Unity asset, not on this machine): its UI namespace, which the game imports and does not use.
namespace HeathenEngineering.SteamworksIntegration.UI
{
    internal static class NamespaceMarker
    {
    }
}
