// Stand-in for UnityEngine.UIElements (Unity UI Toolkit, not on this machine): custom drawing, inert (nothing is drawn).
namespace UnityEngine.UIElements
{
    public enum LineCap { Butt = 0, Round = 1 }
    public enum AngleUnit { Degree = 0, Gradian = 1, Radian = 2, Turn = 3 }

    public struct Angle
    {
        public float value { get; set; }
        public AngleUnit unit { get; set; }

        public Angle(float value, AngleUnit unit = AngleUnit.Degree) { this.value = value; this.unit = unit; }

        public static Angle Degrees(float value) => new Angle(value, AngleUnit.Degree);
        public static implicit operator Angle(float value) => new Angle(value, AngleUnit.Degree);
    }

    public class Painter2D
    {
        public float lineWidth { get; set; } = 1f;
        public LineCap lineCap { get; set; }
        public Color strokeColor { get; set; } = new Color(0f, 0f, 0f, 1f);

        public void BeginPath() { }
        public void Arc(Vector2 center, float radius, Angle startAngle, Angle endAngle) { }
        public void Stroke() { }
    }

    public class MeshGenerationContext
    {
        public Painter2D painter2D { get; } = new Painter2D();
    }
}
