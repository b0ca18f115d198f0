/*
 * Holds the static definition of a prop type: its nodes and their connection points, upgrade slots
 * with item and research costs, its visuals, and an axis-aligned bounding box grown from vertices.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropPrototype
{
    public PropPrototypeId id;
    public string name;
    public string description;
    public string descriptiveType = "Prop";
    public InventoryItemPrototypeId itemId;
    public int craftCost;
    public List<NodePrototype> nodes = new();
    public List<UpgradeSlotPrototype> upgradeSlots = new();
    public PropBehaviour prefab;
    public PropBounds bounds;
    public Mesh wireframeTriangleMesh;
    public ComplexPolygonMesh wireframeComplexMesh;
}

public struct PropBounds
{
    public float yMin;
    public float yMax;
    public float xMin;
    public float xMax;
    public float zMin;
    public float zMax;

    public static PropBounds initial()
    {
        // Starts inverted, with mins at float.MaxValue and maxes at float.MinValue, so the first
        // expand sets both ends to that vertex.
        return new PropBounds { xMin = float.MaxValue, xMax = float.MinValue, yMin=float.MaxValue, yMax=float.MinValue, zMin=float.MaxValue, zMax=float.MinValue};
    }

    public void expand(Vector3 vertex)
    {
        xMin = Mathf.Min(xMin, vertex.x);
        xMax = Mathf.Max(xMax, vertex.x);
        yMin = Mathf.Min(yMin, vertex.y);
        yMax = Mathf.Max(yMax, vertex.y);
        zMin = Mathf.Min(zMin, vertex.z);
        zMax = Mathf.Max(zMax, vertex.z);
    }
}

public class NodePrototype
{
    public List<ConnectionPointPrototype> connections = new();
}

public class UpgradeSlotPrototype
{
    public InventoryItemPrototypeId itemType;
    /// <summary>
    /// Each upgrade costs one item by default; ResearchId.None means no research is needed, as
    /// trySetUpgradeSlot checks.
    /// </summary>
    public int itemQuantity = 1;
    public string upgradeName = "";
    public string desc;
    public int group;
    public ResearchId researchId = ResearchId.None;
}
