using UnityEngine;

/// <summary>
/// Per-brick data on each brick; OctreeStruct.AddRefData copies it into a BrickDataClone.
/// </summary>
public class BrickData : MonoBehaviour {
    public string className;
    public int classID;
    public float spawnTime;
    public float mass;
    public float health = 100;
    public Vector3 position;
    public Color color;
    public int originalOwnerID;
    public int proprietorID;
    public int brickID;
    public int rotationID;
    public Vector3 sizeM;
    public Vector3 sizeS;
    public Mesh renderMesh;
    public GameObject refBrick;
    public Vector3 centroid;
}
