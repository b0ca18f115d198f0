// Stand-in for UnityEngine (Unity engine, not on this machine): Rect. Only made for Sprite.Create; no caller reads it.
namespace UnityEngine
{
    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }
}
