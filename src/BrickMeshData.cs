using UnityEngine;

/// <summary>
/// The meshes of one rotation of a brick. A brick carries four, indexed by rotationID.
/// </summary>
public class BrickMeshData : MonoBehaviour {
    public string brName;
    public Mesh[] gridMeshes_X, gridMeshes_D, gridMeshes_U, gridMeshes_B;
    public Mesh collisionMesh;
    public Mesh boundsMesh;
    public Mesh[] brickMeshes;
    public Mesh[] facesTpMeshes, facesBmMeshes;
    public Mesh[] facesLtMeshes, facesRtMeshes;
    public Mesh[] facesFtMeshes, facesBkMeshes;
    public Mesh renderMesh;
    public Color[] colorsRef;
    public int[] trisRef, vClrTrisRef, vtClrTrisRef;
    public Vector3 sizeM, sizeS;
}
