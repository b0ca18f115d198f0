/*
 * Renders one pipeline as a tube mesh extruded along a smoothed spline, adds ring objects along
 * it, and passes the fluid's look to its renderers. Awake must run before setup, because rebuild
 * writes into the mesh and updateMaterial reuses the property block that Awake creates. Each
 * rebuild replaces the mesh and every ring using the pipeline's current points. Update then
 * refreshes the material on a staggered tick schedule.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;

public class PipeSplineBehaviour : MonoBehaviour {
	[System.NonSerialized]
	public PipeLine pipeLine;
	private Mesh mesh;
	private MaterialPropertyBlock contentsBlock;

	public float radius = 0.25f;
	public int sides = 8;
	public int segmentsPerMetre = 12;
	public float cornerOffset = 0.4f;
	public float cornerCpOffset = 0.1f;
	public GameObject? ringPrefab;
	public GameObject? endRingPrefab;
	public float ringsPerMetre = 0.5f;
	private List<GameObject> rings = new();

	private void Awake() {
		mesh = new Mesh();
		GetComponent<MeshFilter>().mesh = mesh;
		contentsBlock = new MaterialPropertyBlock();
	}

	public void setup(PipeLine pipeLine) {
		this.pipeLine = pipeLine;
		rebuild(false);
	}

	/// <summary>
	/// Needs at least one point, since the first and last entries supply the end connection points;
	/// with a single point both are the same. Old rings are destroyed first so repeated calls do
	/// not stack them.
	/// </summary>
	public unsafe void rebuild(bool disableRings) {
		foreach (var r in rings) Destroy(r);
		rings.Clear();

		var startCp = pipeLine.points[0].p;
		var endCp = pipeLine.points[pipeLine.points.Count - 1].p;

		var rawPts = new List<Vector3>();
		rawPts.Capacity = pipeLine.points.Count + 2;
		// An end that is not an intermediate connection gets an extra point half a unit along its
		// forward direction, so the tube starts out along that endpoint's facing.
		if (startCp->connectionType != ConnectionPointType.IntermediateConnection) {
			var endPos = startCp->getPosition(PiperMain.p.game.world);
			var dir = startCp->getForwardsDirection(PiperMain.p.game.world);
			rawPts.Add(endPos + dir * 0.5f);
		}
		for (int i = 0; i < pipeLine.points.Count; i++) rawPts.Add((*pipeLine.points[i].p).getPosition(PiperMain.p.game.world));
		if (endCp->connectionType != ConnectionPointType.IntermediateConnection) {
			var endPos = endCp->getPosition(PiperMain.p.game.world);
			var dir = endCp->getForwardsDirection(PiperMain.p.game.world);
			rawPts.Add(endPos + dir * 0.5f);
		}

		var ptList = SmoothCornerSplineTool.generate(rawPts, cornerOffset, cornerCpOffset);

		// The native spline must be disposed even if extrusion throws, and addRing samples it, so
		// every ring is placed inside the try.
		var spline = new NativeSpline(ptList);
		try {
			SplineMesh.Extrude(new NativeSpline[] { spline }, mesh, radius, sides, segmentsPerMetre, false, new float2(0.0f, 1.0f));

			// An end cap goes at t = 0 or 1 when that end is an intermediate connection left open,
			// either unconnected itself or with its other side unconnected.
			if (startCp->connectionType == ConnectionPointType.IntermediateConnection && (startCp->connectedTo == null || NodeLogic.intermediateGetOtherSide(PiperMain.p.game.world, startCp)->connectedTo == null)) {
				addRing(0.0f, endRingPrefab);
			}
			if (endCp->connectionType == ConnectionPointType.IntermediateConnection && (endCp->connectedTo == null || NodeLogic.intermediateGetOtherSide(PiperMain.p.game.world, endCp)->connectedTo == null)) {
				addRing(1.0f, endRingPrefab);
			}

			if (ringPrefab != null && !disableRings) {
				var length = spline.GetLength();
				var metresPerRing = 1.0f / ringsPerMetre;

				// Rings skip both ends and any spot within half a spacing of the far end. Example:
				// length 5 at 0.5 rings per metre gives spacing 2; p = 2 passes (2 < 4) and p = 4
				// fails, so one ring sits at t = 0.4.
				for (float p = metresPerRing; p < length - metresPerRing * 0.5f; p += metresPerRing) addRing(p / length, ringPrefab);
			}

			updateMaterial();
		} finally {
			spline.Dispose();
		}

		void addRing(float t, GameObject prefab) {
			var newObj = Instantiate(prefab, transform);
			rings.Add(newObj);

			SplineUtility.Evaluate(spline, t, out var pos, out var tangent, out var upVector);
			newObj.transform.position = pos;
			newObj.transform.rotation = Quaternion.LookRotation(tangent, upVector);
		}
	}

	private void Update() {
		ulong randomTickLength = 6;
		// An instance refreshes only on frames whose tick matches its instance ID modulo 6, which
		// spreads the material work across pipes.
		if ((ulong)gameObject.GetInstanceID() % randomTickLength != PiperMain.p.game.world.data.currentTick % randomTickLength) return;
		updateMaterial();
	}

	private unsafe void updateMaterial() {
		var startCp = pipeLine.points[0].p;
		var endCp = pipeLine.points[pipeLine.points.Count - 1].p;

		// Scrolls only while the start point is consuming: -0.5 when the start is nearer the
		// producer than the end, +0.5 otherwise.
		float scrollDir = startCp->consuming ? ((startCp->distanceFromProducer < endCp->distanceFromProducer) ? -1 : 1) : 0;
		scrollDir *= 0.5f;

		var fluidType = startCp->currentItemType;
		var fluidProto = FluidPrototypes.instance[fluidType];

		var emissionColor = (Vector4)(Vector3)fluidProto.color;
		emissionColor.x *= 2; emissionColor.y *= 2; emissionColor.z *= 2; emissionColor.w = 1.0f;

		var renderers = GetComponentsInChildren<MeshRenderer>();
		foreach (var renderer in renderers) {
			renderer.GetPropertyBlock(contentsBlock);
			contentsBlock.SetFloat("_ScrollSpeed", scrollDir);
			contentsBlock.SetVector("_EmissionColor", emissionColor);
			contentsBlock.SetFloat("_ForceGlass", 1.0f);
			contentsBlock.SetTexture("_FluidTexture", fluidProto.fluidTexture);
			contentsBlock.SetFloat("_GlassWidth", fluidProto.glassWidth);
			contentsBlock.SetFloat("_EmissionMod", fluidProto.emissionMod);
			renderer.SetPropertyBlock(contentsBlock);
		}

		// The children query also returns this object's own renderer, so this override must come
		// after the loop, leaving only the rings forced to glass.
		var selfRenderer = GetComponent<MeshRenderer>();
		selfRenderer.GetPropertyBlock(contentsBlock);
		contentsBlock.SetFloat("_ForceGlass", 0.0f);
		selfRenderer.SetPropertyBlock(contentsBlock);
	}
}
