// Stand-in for Steamworks.NET (Steam's client library, not on this machine): callback registration. Steam never posts callbacks here.
using System;

namespace Steamworks
{
    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>();
        }

        public void Dispose()
        {
        }
    }

    public struct GameRichPresenceJoinRequested_t
    {
        public string m_rgchConnect;
    }
}
