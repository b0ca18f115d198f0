using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class ComplexPolygonMesh
{
    public List<Vector3> vertices = new List<Vector3>();
    public List<List<short>> faces = new List<List<short>>();

    /// <summary>
    /// Only vertex and face lines are read, with fields split on single spaces. Faces keep any
    /// number of vertices, and only their vertex indices are stored, as short.
    /// </summary>
    public void loadFromObjString(string objString)
    {
        var lines = objString.Split('\n');
        foreach (var line in lines)
        {
            // Only "v " lines are vertices; vn and vt lines are skipped.
            if (line.StartsWith("v "))
            {
                var parts = line.Split(' ');
                var culture = CultureInfo.InvariantCulture;
                vertices.Add(new Vector3(float.Parse(parts[1], culture), float.Parse(parts[2], culture), float.Parse(parts[3], culture)));
            }
            else if (line.StartsWith('f'))
            {
                // We don't _actually_ have to preserve winding
                List<short> list = new List<short>();
                faces.Add(list);
                
                var parts = line.Split(' ');
                for (int i=1; i<parts.Length; ++i)
                    list.Add((short)(int.Parse(parts[i].Split('/')[0])-1));		// don't know why they're 1-indexed.
            }
        }
        
        // Negating z flips handedness, for example (1,2,3) becomes (1,2,-3). This runs on every
        // vertex in the list, including ones loaded by earlier calls.
        for (int x=0; x<vertices.Count; ++x)
        {
            var v = vertices[x];
            v.z = -v.z;
            vertices[x] = v;
        }
    }
}
