// Stand-in for UnityEngine (Unity engine, not on this machine): Camera. Its view values and plain perspective
// projections on the Screen size are real; drawing is inert.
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

        float tanHalf => MathF.Tan(fieldOfView * 0.5f * MathF.PI / 180f);

        // Renders this camera now, as its end-of-frame render would.
        public void Render() => Rendering.RenderPipelineManager.renderCamera(this);

        public Ray ViewportPointToRay(Vector3 pos)
        {
            var local = new Vector3((pos.x * 2f - 1f) * tanHalf * aspect, (pos.y * 2f - 1f) * tanHalf, 1f);
            var rot = transform.rotation;
            return new Ray(transform.position + rot * (local * nearClipPlane), rot * local);
        }

        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(new Vector3(pos.x / pixelWidth, pos.y / pixelHeight, 0f));

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (l.z == 0f)
                return new Vector3(0.5f, 0.5f, 0f);
            return new Vector3((l.x / (l.z * tanHalf * aspect) + 1f) * 0.5f, (l.y / (l.z * tanHalf) + 1f) * 0.5f, l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }
}
