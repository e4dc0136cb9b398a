using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's building state: the held brick and its data, and the brick colouring and cloning
/// that GUIs and OctreeStruct call.
/// </summary>
public class Building : MonoBehaviour {
    public BrickData brData;
    public GameObject brick;
    public bool allowRaycasting = true;
    public GameObject player;
    public GameObject objsToRemove;

    /// <summary>
    /// Colours the render mesh of the brick's rotation as OctreeStruct's rebuilds do: pure white
    /// vertices in colorsRef take color, the others keep their own, and with an alpha below 1 the
    /// main triangles go to submesh 1.
    /// </summary>
    public void RecolorBrick(GameObject brick, Color color) {
        BrickMeshData meshData = brick.GetComponents<BrickMeshData>()[brick.GetComponent<BrickData>().rotationID];
        Color[] colors = new Color[meshData.colorsRef.Length];
        for (int i = 0; i < colors.Length; i++) {
            colors[i] = meshData.colorsRef[i] == new Color(1f, 1f, 1f, 1f) ? color : meshData.colorsRef[i];
        }
        List<int> tris = new List<int>(meshData.vClrTrisRef);
        List<int> trisVClr = new List<int>(meshData.vtClrTrisRef);
        if (colors[0].a < 1) {
            trisVClr.AddRange(meshData.trisRef);
        } else {
            tris.AddRange(meshData.trisRef);
        }
        Mesh mesh = meshData.renderMesh;
        mesh.colors = colors;
        mesh.subMeshCount = 2;
        mesh.SetTriangles(tris.ToArray(), 0);
        mesh.SetTriangles(trisVClr.ToArray(), 1);
        brick.GetComponent<MeshFilter>().mesh = mesh;
    }

    /// <summary>
    /// Instantiates brick at position with the colour and rotation given. The clone gets its own
    /// copy of that rotation's render mesh, so colouring it leaves the original's alone.
    /// </summary>
    public GameObject CloneBrick(GameObject brick, Vector3 position, Color color, int rotationID) {
        GameObject clone = Instantiate(brick);
        clone.transform.position = position;
        BrickData data = clone.GetComponent<BrickData>();
        data.position = position;
        data.color = color;
        data.rotationID = rotationID;
        BrickMeshData meshData = clone.GetComponents<BrickMeshData>()[rotationID];
        meshData.renderMesh = Instantiate(meshData.renderMesh);
        clone.GetComponent<MeshCollider>().sharedMesh = meshData.collisionMesh;
        RecolorBrick(clone, color);
        return clone;
    }
}
