/*
 * Tests the floor generator by running frames and key presses on a fresh Scene, then reading the
 * floor mesh and collider that the first frame builds under "FloorMeshGO". Tile counts come from
 * the mesh's triangle array, six indices a tile. So each assertion reflects the rings grown so
 * far, the radius clamps, the chunk-size snapping and the camera-following grid.
 */
using UnityEngine;
using Xunit;

public class FloorGenTests {
    readonly Scene scene = new Scene();
    readonly FloorGen floor;

    public FloorGenTests() {
        floor = scene.floor;
    }

    /// <summary>
    /// Looked up anew on each use, so it always returns the mesh the floor object holds after the
    /// latest frame.
    /// </summary>
    static Mesh FloorMesh => GameObject.Find("FloorMeshGO").GetComponent<MeshFilter>().mesh;

    // Tiles left out in round mode keep all-zero triangles.
    static int Tiles() {
        int[] triangles = FloorMesh.triangles;
        int tiles = 0;
        // Each tile is two triangles, six indices. A tile counts when its second and third index
        // differ, so the all-zero quads left by round mode are skipped.
        for (int i = 0; i < triangles.Length; i += 6) {
            if (triangles[i + 1] != triangles[i + 2]) tiles++;
        }
        return tiles;
    }

    [Fact]
    public void StartMakesTheFloorUnderMapObjectsAndTheFirstFrameOneTile() {
        Host.Frame();
        GameObject go = GameObject.Find("FloorMeshGO");
        Assert.True(go.isStatic);
        Assert.Equal("BrFloorPlane", go.tag);
        Assert.Same(GameObject.Find("MapObjects").transform, go.transform.parent);
        Assert.NotNull(go.GetComponent<BoxCollider>());
        Material material = go.GetComponent<MeshRenderer>().material;
        Assert.NotSame(floor.mat_Floor, material);
        Assert.Equal("mat_Floor", material.name);
        // After one frame the radius is 0: a single quad gives 4 vertices and 1 counted tile.
        Assert.Equal((4, 1), (FloorMesh.vertices.Length, Tiles()));
    }

    [Fact]
    public void TheFloorGrowsARingAFrameToChRadAndShrinksAtOnce() {
        (floor.squareGrid, floor.chRad) = (true, 2);
        // Starting from one tile, each frame adds one ring, so the side is 2r+1. Two frames give
        // radius 1 and 3×3 = 9 tiles. Four frames give radius 2 and 5×5 = 25.
        Host.Frame();
        Host.Frame();
        Assert.Equal(9, Tiles());
        Host.Frame();
        Host.Frame();
        Assert.Equal(25, Tiles());
        // f1 lowers chRad by one and the mesh shrinks within that same frame, 25 to 9, with no
        // ring-by-ring steps. f2 raises it again.
        Host.Press("f1");
        Host.Frame();
        Assert.Equal((1f, 9), (floor.chRad, Tiles()));
        Host.Press("f2");
        Host.Frame();
        Assert.Equal((2f, 25), (floor.chRad, Tiles()));
        // At 15, f2 leaves chRad unchanged, and at 0, f1 does too, so chRad stays within 0 to 15.
        floor.chRad = 15;
        Host.Press("f2");
        Host.Frame();
        Assert.Equal(15f, floor.chRad);
        floor.chRad = 0;
        Host.Press("f1");
        Host.Frame();
        Assert.Equal((0f, 1), (floor.chRad, Tiles()));
    }

    [Fact]
    public void RoundModeKeepsOnlyTheTilesWithinTheRadius() {
        floor.chRad = 1;
        Host.Frame();
        Host.Frame();
        // In round mode, radius 1 still lays out the 3×3 grid, 9 quads and 36 vertices. Only 5
        // tiles keep real triangles: the centre and its four edge neighbours.
        Assert.Equal((36, 5), (FloorMesh.vertices.Length, Tiles()));
    }

    [Theory]
    [InlineData(500, 496)]
    [InlineData(10, 32)]
    [InlineData(5000, 1024)]
    public void ChSizeSnapsToAMultipleOf16Within32To1024(float size, float snapped) {
        floor.chSize = size;
        Host.Frame();
        Assert.Equal(snapped, floor.chSize);
    }

    [Fact]
    public void TheFloorFollowsTheCameraOnTheTileGridWithASlabCollider() {
        // With 512-unit tiles, x = 1000 falls in the tile from 512 to 1024 and z = -10 in the tile
        // from -512 to 0. That gives the first vertex (512, 0, -512) and a slab 512 wide centred
        // at (768, -256).
        GameObject.Find("Main Camera").transform.position = new Vector3(1000, 5, -10);
        (floor.squareGrid, floor.chRad) = (true, 1);
        Host.Frame();
        BoxCollider slab = GameObject.Find("FloorMeshGO").GetComponent<BoxCollider>();
        Assert.True(FloorMesh.vertices[0] == new Vector3(512, 0, -512));
        Assert.True(slab.center == new Vector3(768, -0.5f, -256) && slab.size == new Vector3(512, 1, 512));
        // At radius 1 the 3×3 block spans x 0 to 1536 and z -1024 to 512. The slab grows to 1536
        // but keeps the same centre, one unit thick with its top at y = 0.
        Host.Frame();
        Assert.True(FloorMesh.vertices[0] == new Vector3(0, 0, -1024));
        Assert.True(slab.center == new Vector3(768, -0.5f, -256) && slab.size == new Vector3(1536, 1, 1536));
    }
}
