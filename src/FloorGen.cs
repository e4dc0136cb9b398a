/*
 * Builds a flat floor of square tiles around the camera each frame, with a box collider under it.
 * Start creates the floor object under "MapObjects", along with its filter, collider and renderer.
 * Update then rebuilds the tile mesh and resizes the collider. The drawn radius grows by one tile
 * per frame up to chRad, which F1 and F2 change.
 */
using UnityEngine;

public class FloorGen : MonoBehaviour {
    public bool squareGrid;
    /// <summary>
    /// Radius in tiles; Update keeps it between 0 and 15.
    /// </summary>
    public float chRad = 5;
	/// <summary>
	/// Edge length of one tile in world units; Update snaps it down to a multiple of 16 within 32
	/// to 1024, so 500 becomes 496.
	/// </summary>
	public float chSize = 512;
    /// <summary>
    /// Radius built this frame; it rises by one each Update and is clamped to chRad, so the floor
    /// appears ring by ring.
    /// </summary>
    float chRadRel;
    public Material mat_Floor;
    public Color refColorArr = new Color(1,1,1,1);
    
    Mesh FloorMesh;
    GameObject FloorMeshGO;
    MeshFilter MF;
    BoxCollider Col;
    MeshRenderer MR;
    GameObject mapobjs;
    
    void Start () {
        FloorMesh = new Mesh();
        FloorMeshGO = new GameObject ("FloorMeshGO");
        FloorMeshGO.isStatic = true;
        // Find returns null when no object has this name, so the parent assignment needs
        // MapObjects to exist when Start runs.
        mapobjs = GameObject.Find("MapObjects");
        FloorMeshGO.transform.parent = mapobjs.transform;
        FloorMeshGO.tag = "BrFloorPlane";

        MF = FloorMeshGO.AddComponent<MeshFilter>();
        Col = FloorMeshGO.AddComponent<BoxCollider>();
        MR = FloorMeshGO.AddComponent<MeshRenderer>();
        MF.mesh = FloorMesh;
        MR.material = Instantiate(mat_Floor);
	}
	void Update () {
        if(Input.GetKeyDown(KeyCode.F2)) chRad = Mathf.Clamp(chRad + 1, 0, 15);
        else if(Input.GetKeyDown(KeyCode.F1)) chRad = Mathf.Clamp(chRad - 1, 0, 15);
        chRadRel = Mathf.Clamp(chRadRel, 0, chRad);
        chSize = Mathf.Clamp(Mathf.Floor(chSize/16)*16, 32, 1024);
        
        float rangeRad = chRadRel*chSize;
        float rangeDiam = (chRadRel+chRadRel+1)*chSize;
        // With chRadRel 2 the grid is 5 by 5, giving 25 tiles, 100 vertices and 150 triangle
        // indices.
        int tileCount = (int)Mathf.Pow(chRadRel+chRadRel+1, 2);                   //square of the diameter
        // Each tile's UVs run from 0 to twice its size, so a wrapping texture repeats that many
        // times across one tile.
        float uvMax = chSize*2;
        
        int vertexCount = tileCount * 4;     
        Vector3[] VerticeArray = new Vector3[vertexCount];
		Vector2[] UVArray = new Vector2[vertexCount];
        Color[] colorArray = new Color[vertexCount];
        Vector4[] tangentArray = new Vector4[vertexCount];
        int[] triangleArray = new int[tileCount*6];
        
        int vertIndex = 0;
        int uvIndex = 0;
        int tanIndex = 0;
        int triIndex = 0;  
        
        // Corner of the tile holding the camera; flooring keeps the grid aligned to chSize as the
        // camera moves.
        float posX = (Mathf.Floor(Camera.main.transform.position.x/chSize)*chSize);
        float posZ = (Mathf.Floor(Camera.main.transform.position.z/chSize)*chSize);

        for(float z = -rangeRad; z <= rangeRad; z+=chSize) {
            for(float x = -rangeRad; x <= rangeRad; x+=chSize) {
                float finx = posX+x;
                float finz = posZ+z;
                // Without squareGrid, a tile is kept only when its corner is within rangeRad of
                // the camera tile's corner; skipped tiles leave their slots at zero, so their
                // indices all hit vertex 0 and form no area.
                if(squareGrid || Vector2.Distance(new Vector2(finx, finz), new Vector2(posX, posZ)) <= rangeRad) {
                    VerticeArray[vertIndex] = new Vector3(finx, 0, finz);
                    VerticeArray[vertIndex+1] = new Vector3(finx, 0, finz+chSize);
                    VerticeArray[vertIndex+2] = new Vector3(finx+chSize, 0, finz+chSize);
                    VerticeArray[vertIndex+3] = new Vector3(finx+chSize, 0, finz);
                    UVArray[uvIndex] = new Vector2(0f,0f);
                    UVArray[uvIndex+1] = new Vector2(0f,uvMax);
                    UVArray[uvIndex+2] = new Vector2(uvMax,uvMax);
                    UVArray[uvIndex+3] = new Vector2(uvMax,0f);
                    colorArray[vertIndex] = refColorArr;
                    colorArray[vertIndex+1] = refColorArr;
                    colorArray[vertIndex+2] = refColorArr;
                    colorArray[vertIndex+3] = refColorArr;
                    tangentArray[tanIndex] = new Vector4(1,0,0,-1);
                    tangentArray[tanIndex+1] = new Vector4(1,0,0,-1);
                    tangentArray[tanIndex+2] = new Vector4(1,0,0,-1);
                    tangentArray[tanIndex+3] = new Vector4(1,0,0,-1);  
                    // Vertices 0,1,2 and 0,2,3 run clockwise seen from above, which Unity draws as
                    // the upward face.
                    triangleArray[triIndex] = vertIndex;
                    triangleArray[triIndex+1] = vertIndex+1;
                    triangleArray[triIndex+2] = vertIndex+2;
                    triangleArray[triIndex+3] = vertIndex;
                    triangleArray[triIndex+4] = vertIndex+2;
                    triangleArray[triIndex+5] = vertIndex+3;        
                    vertIndex += 4;
                    uvIndex += 4;
                    tanIndex += 4;
                    triIndex += 6;
                }
            }
        }
        
        // Clearing first lets vertex arrays of a new length be set, and triangles follow vertices
        // so their indices are in range.
        FloorMesh.Clear();
        FloorMesh.MarkDynamic();
        FloorMesh.vertices = VerticeArray;
        FloorMesh.uv = UVArray;
        FloorMesh.colors = colorArray;
        FloorMesh.triangles = triangleArray;
        FloorMesh.RecalculateNormals();
        FloorMesh.RecalculateBounds();
        FloorMesh.tangents = tangentArray;
        
        MF.mesh = FloorMesh;

        // The collider spans the whole square, is 1 unit thick with its top at y 0, and is
        // centered on the camera's tile.
        Col.size = new Vector3(rangeDiam, 1, rangeDiam);
        Col.center = new Vector3(posX+chSize/2, -0.5f, posZ+chSize/2);

        chRadRel+= 1;
	}
}
