// Stand-in for Unity.Jobs (Unity package, not on this machine): the namespace the game imports; the game calls nothing in it.
namespace Unity.Jobs
{
    public struct JobHandle
    {
    }
}
