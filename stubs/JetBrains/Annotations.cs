// Stand-in for JetBrains.Annotations (code annotation package, not on this machine): only imported by the game.
using System;

namespace JetBrains.Annotations
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }
}
