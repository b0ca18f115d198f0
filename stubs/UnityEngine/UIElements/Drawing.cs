// Stand-in for UnityEngine.UIElements (Unity UI Toolkit, not on this machine): custom drawing, inert (nothing is drawn).
namespace UnityEngine.UIElements
{
    public enum LineCap { Round }

    public struct Angle
    {
        public static Angle Degrees(float value) => new Angle();
        public static implicit operator Angle(float value) => new Angle();
    }

    public class Painter2D
    {
        public float lineWidth { get; set; }
        public LineCap lineCap { get; set; }
        public Color strokeColor { get; set; }

        public void BeginPath() { }
        public void Arc(Vector2 center, float radius, Angle startAngle, Angle endAngle) { }
        public void Stroke() { }
    }

    public class MeshGenerationContext
    {
        public Painter2D painter2D { get; } = new Painter2D();
    }
}
