// Stand-in for UnityEngine (Unity engine, not on this machine): Camera. Its view values and plain perspective
// projection on the Screen size are real; drawing is inert.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var c in EngineHost.cameras)
                    if (c.enabled && !c.destroyed && c.gameObject.activeInHierarchy && !c.gameObject.isAsset && c.gameObject.CompareTag("MainCamera"))
                        return c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)Screen.width / Screen.height;

        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                float f = 1f / MathF.Tan(fieldOfView * 0.5f * MathF.PI / 180f);
                float n = nearClipPlane, fa = farClipPlane;
                var m = Matrix4x4.zero;
                m[0, 0] = f / aspect;
                m[1, 1] = f;
                m[2, 2] = -(fa + n) / (fa - n);
                m[2, 3] = -2f * fa * n / (fa - n);
                m[3, 2] = -1f;
                return m;
            }
        }

        // Renders this camera now, as its end-of-frame render would.
        public void Render() => Rendering.RenderPipelineManager.renderCamera(this);
    }
}
