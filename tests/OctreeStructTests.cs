/*
 * Tests the two brick octrees: Octree, whose cells are stamped with a part letter and brick ID,
 * and Octree_Mesh, whose leaves keep the placed bricks and their merged render mesh. Scene.Place
 * answers with a code the tests read, by their names, as ground, overlap, floating and buried.
 * Removing, repainting and growing are then checked through Scene.BuildMesh, the mesh collider and
 * the physics bricks left behind. Every test builds its own Scene, but lookups such as
 * GameObject.Find, Debug.lines and Cursor are shared, so test parallelization is switched off for
 * the whole assembly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class OctreeStructTests {
    readonly Scene scene = new Scene();
    readonly OctreeStruct octree;
    static readonly Vector3 origin = new Vector3(0, 0, 0);
    /// <summary>
    /// A brick is 0.6 high, so a brick at this point rests on the one at the origin.
    /// </summary>
    static readonly Vector3 onTop = new Vector3(0, 0.6f, 0);

    public OctreeStructTests() {
        Host.Frame();
        octree = scene.octree;
    }

    /// <summary>
    /// Each brick adds 8 vertices to the merged mesh in placement order, so brick n's colours run
    /// from index n×8 to n×8+7.
    /// </summary>
    static Color[] BrickColors(int brick) => Scene.BuildMesh().colors.Skip(brick * 8).Take(8).ToArray();

    GameObject KnockLoose(Vector3 hit) {
        // The force (0, 0, 5) reaches the loose brick's Rigidbody unchanged. The grid lookup at
        // the hit point supplies the bounds of the brick to remove.
        Assert.True(octree.RemoveBrick(octree.Octree_Mesh, new Vector3(0, 0, 5), hit, octree.GetBrick(octree.Octree, hit)));
        return GameObject.FindGameObjectsWithTag("PhysicsBrick").Single();
    }

    [Fact]
    public void StartLaysBothRootsAndShowTreeDrawsStampedCellsByPart() {
        // Both roots have their bottom at y = 0: the grid root is 1×0.4×1 and the mesh root is
        // 32×6.4×32.
        Assert.True(octree.Octree.bounds.center == new Vector3(0, 0.2f, 0) && octree.Octree.bounds.size == new Vector3(1, 0.4f, 1));
        Assert.True(octree.Octree_Mesh.bounds.center == new Vector3(0, 3.2f, 0) && octree.Octree_Mesh.bounds.size == new Vector3(32, 6.4f, 32));
        scene.Place(origin, Color.red);
        octree.showTree = true;
        Host.Frame();
        // Four cells in each of the D, X and U layers, twelve edges a cell.
        Assert.Equal(144, UnityEngine.Debug.lines.Count);
        // Sorting by green puts the three layer colours in the order blue (0), yellow and cyan
        // (1).
        Assert.Equal(new[] { Color.blue, Color.yellow, Color.cyan }, UnityEngine.Debug.lines.Select(l => l.color).Distinct().OrderBy(c => c.g));
        octree.showAll = true;
        Host.Frame();
        Assert.Contains(UnityEngine.Debug.lines, l => l.color == Color.white);
    }

    [Fact]
    public void CheckBrGridAnswersGroundOverlapFloatingAndBuried() {
        Assert.Equal(0, scene.Place(origin, Color.red));
        Assert.Equal(1, scene.Place(origin, Color.red));
        // A brick half a unit over and 0.2 up shares cells with the first, so it counts as
        // overlap, code 1.
        Assert.Equal(1, scene.Place(new Vector3(0.5f, 0.2f, 0), Color.red));
        // Code 2 comes back for a brick a unit above empty ground, and code 3 for one sunk 0.2
        // below it.
        Assert.Equal(2, scene.Place(new Vector3(3, 1, 0), Color.red));
        Assert.Equal(3, scene.Place(new Vector3(3, -0.2f, 0), Color.red));
        // A brick flush against the first's side is accepted with 0, so touching faces are not an
        // overlap.
        Assert.Equal(0, scene.Place(new Vector3(1, 0, 0), Color.red));
    }

    [Fact]
    public void BricksStackOnUpperLayersAndHangUnderLowerOnes() {
        scene.Place(origin, Color.red);
        Assert.Equal(0, scene.Place(onTop, Color.red));
        // The same height one unit over has nothing beneath it, so it gets code 2.
        Assert.Equal(2, scene.Place(new Vector3(1, 0.6f, 0), Color.red));
        // Offset by half a unit on top of the second brick, it still rests on it.
        Assert.Equal(0, scene.Place(new Vector3(0.5f, 1.2f, 0), Color.red));
        // Resting on nothing, but its top layer sits under the bottom layer of the brick above.
        Assert.Equal(0, scene.Place(new Vector3(1, 0.6f, 0), Color.red));
    }

    [Fact]
    public void GridCellsAreStampedFoundAndFreed() {
        Bounds part = new Bounds(new Vector3(0, 0.1f, 0), new Vector3(1, 0.2f, 1));
        // brApp is the ID that AddToBrGridTree writes into every cell it stamps.
        octree.brApp = 7;
        octree.AddToBrGridTree(octree.Octree, part, "D", octree.Octree.bounds.min, octree.Octree.bounds.size);
        // The part fills the bottom 0.2 of the 1×0.4×1 root, so the first subnode takes the stamp.
        OctreeStruct.BrGrid cell = octree.Octree.subNodes[0];
        Assert.Equal(("D", 7), (cell.gridT, cell.brickID));
        Assert.True(octree.GetBrick(octree.Octree, new Vector3(0.2f, 0.1f, -0.2f)).size == part.size);
        // Above the stamped layer the lookup returns zero-size bounds, which is how an empty cell
        // shows.
        Assert.True(octree.GetBrick(octree.Octree, new Vector3(0.2f, 0.3f, -0.2f)).size == origin);
        octree.RemoveFromBrGridTree(octree.Octree, part, octree.Octree.bounds.min, octree.Octree.bounds.size);
        Assert.Equal(("", -1), (cell.gridT, cell.brickID));
        Assert.True(octree.GetBrick(octree.Octree, new Vector3(0.2f, 0.1f, -0.2f)).size == origin);
        // Once the cells are freed, the origin is free again for a new brick.
        Assert.Equal(0, scene.Place(origin, Color.red));
    }

    [Fact]
    public void FarBrickGrowsBothTreesAndKeepsEarlierBricks() {
        scene.Place(origin, Color.red);
        Assert.Equal(0, scene.Place(new Vector3(20, 0, -20), Color.blue));
        // One brick at (20, 0, -20) doubles the grid root from 1 to 64 wide. Its height keeps the
        // 0.4-per-unit ratio, giving 25.6. The mesh root doubles once, to 64 wide and 12.8 high.
        Assert.True(octree.Octree.bounds.size == new Vector3(64, 25.6f, 64));
        Assert.True(octree.Octree_Mesh.bounds.size == new Vector3(64, 12.8f, 64));
        // Both bricks are still found after the roots grow, since placing on either reports
        // overlap.
        Assert.Equal(1, scene.Place(origin, Color.red));
        Assert.Equal(1, scene.Place(new Vector3(20, 0, -20), Color.red));
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("BuildMeshGO").Length);
        Vector3 hit = new Vector3(0.25f, 0.3f, 0.25f);
        // Repainting through the grown trees still reaches the origin brick's vertices in the
        // first build mesh.
        Assert.True(octree.RepaintBrick(octree.Octree_Mesh, hit, Color.green, octree.GetBrick(octree.Octree, hit)));
        Assert.Equal(Color.green, Scene.BuildMesh().colors[0]);
    }

    [Fact]
    public void AddToMeshTreeMergesTheBrickIntoItsLeaf() {
        scene.Place(origin, Color.red);
        scene.Place(onTop, new Color(0, 0, 1, 0.5f));
        Mesh merged = Scene.BuildMesh();
        // Two bricks of 8 vertices each merge into 16. Vertex 15 is the top corner of the upper
        // brick, at 0.6 + 0.6 = 1.2.
        Assert.Equal(16, merged.vertices.Length);
        Assert.True(merged.vertices[15] == new Vector3(0.5f, 1.2f, 0.5f));
        Assert.Equal(Color.red, merged.colors[0]);
        // The see-through brick's triangles go to submesh 1, shifted past the first brick's vertices.
        Assert.Equal(36, merged.GetTriangles(0).Length);
        Assert.Equal(8, merged.GetTriangles(1).Min());
        Assert.Equal(16, merged.uv.Length);
        Assert.Equal(16, merged.tangents.Length);
        // The collider mesh is rebuilt together with the render mesh and has the same vertex
        // count.
        Assert.Equal(16, GameObject.Find("Build Mesh GO").GetComponent<MeshCollider>().sharedMesh.vertices.Length);
        // Both bricks land in the same single leaf, each keeping rotation 0.
        OctreeStruct.BrMesh leaf = octree.Octree_Mesh.subNodes.Single(n => n?.bricks != null);
        Assert.Equal(new[] { 0, 0 }, leaf.bricks.Select(b => b.brData.rotationID));
        // After two placements, brApp and brCount both read 2, and the held brick's data carries
        // ID 1.
        Assert.Equal((1, 2, 2), (scene.building.brData.brickID, octree.brApp, octree.brCount));
        Assert.Equal("<color=white>Total Bricks:</color> <color=red>2</color>", scene.guis.brCountText.text);
    }

    [Fact]
    public void AFullBuildMeshIsFollowedByANewOne() {
        // Two bricks of 33000 vertices pass the 65535 that a 16-bit indexed mesh holds.
        scene.brick.GetComponent<MeshFilter>().mesh.vertices = new Vector3[33000];
        scene.Place(origin, Color.red);
        scene.Place(new Vector3(1, 0, 0), Color.red);
        // The second brick does not fit in the first mesh, so a second build mesh object is made.
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("BuildMeshGO").Length);
    }

    [Fact]
    public void RepaintBrickRecoloursOnlyTheHitBrickAndKeepsIt() {
        scene.Place(origin, Color.red);
        scene.Place(new Vector3(1, 0, 0), Color.blue);
        Vector3 hit = new Vector3(0.25f, 0.3f, 0.25f);
        Assert.True(octree.RepaintBrick(octree.Octree_Mesh, hit, Color.green, octree.GetBrick(octree.Octree, hit)));
        Assert.All(BrickColors(0), c => Assert.Equal(Color.green, c));
        Assert.All(BrickColors(1), c => Assert.Equal(Color.blue, c));
        // A hit on the side face, a rounding step outside the brick.
        Vector3 face = new Vector3(1.25f, 0.3f, 0.504f);
        Assert.True(octree.RepaintBrick(octree.Octree_Mesh, face, Color.yellow, octree.GetBrick(octree.Octree, face)));
        Assert.All(BrickColors(1), c => Assert.Equal(Color.yellow, c));
        // Knocking the yellow brick loose leaves the first brick's green vertices as they were.
        KnockLoose(new Vector3(1, 0.3f, 0));
        Assert.All(BrickColors(0), c => Assert.Equal(Color.green, c));
    }

    [Fact]
    public void RemoveBrickRebuildsTheLeafFreesItsCellsAndSpawnsAPhysicsBrick() {
        scene.Place(origin, Color.red);
        scene.Place(onTop, Color.blue);
        // The top brick is removed, and the leaf is rebuilt from the bottom brick alone, 8
        // vertices with its last one red.
        GameObject loose = KnockLoose(new Vector3(0.25f, 0.9f, 0.25f));
        Assert.Equal(8, Scene.BuildMesh().vertices.Length);
        Assert.Equal(Color.red, Scene.BuildMesh().colors[7]);
        Assert.Equal(8, GameObject.Find("Build Mesh GO").GetComponent<MeshCollider>().sharedMesh.vertices.Length);
        Assert.Equal("Physics Brick", loose.name);
        // The loose brick is parented under objsToRemove and keeps its place and blue colour. It
        // has a convex collider and a Rigidbody of mass 2 holding the push force.
        Assert.Same(scene.building.objsToRemove.transform, loose.transform.parent);
        Assert.True(loose.transform.position == onTop);
        Assert.Equal(Color.blue, loose.GetComponent<MeshFilter>().mesh.colors[0]);
        Assert.True(loose.GetComponent<MeshCollider>().convex);
        Rigidbody body = loose.GetComponent<Rigidbody>();
        Assert.Equal(2, body.mass);
        Assert.True(body.force == new Vector3(0, 0, 5));
        // The removed brick's cells are freed, so the same spot accepts a new brick.
        Assert.Equal(0, scene.Place(onTop, Color.red));
    }

    [Fact]
    public void PhysicsBricksAreClearedAfterTwentySeconds() {
        scene.Place(origin, Color.red);
        KnockLoose(new Vector3(0, 0.3f, 0));
        // The loose brick still exists after 19 s and is gone after 20.1 s. By then the brick
        // count and HUD text read 0.
        Host.Frames(19);
        Assert.Single(GameObject.FindGameObjectsWithTag("PhysicsBrick"));
        Host.Frames(1.1f);
        Assert.Empty(GameObject.FindGameObjectsWithTag("PhysicsBrick"));
        Assert.Equal(0, octree.brCount);
        Assert.Equal("<color=white>Total Bricks:</color> <color=red>0</color>", scene.guis.brCountText.text);
    }

    [Fact]
    public void RecolorBrickTintsWhiteVerticesAndSeeThroughMovesTheMainTriangles() {
        BrickMeshData meshData = scene.brick.GetComponents<BrickMeshData>()[0];
        // Index 1 is set to black in the reference colours, and it stays black after the recolour.
        // Index 0 takes the new colour.
        meshData.colorsRef[1] = Color.black;
        scene.building.RecolorBrick(scene.brick, new Color(1, 0, 0, 0.5f));
        Mesh mesh = scene.brick.GetComponent<MeshFilter>().mesh;
        Assert.Same(meshData.renderMesh, mesh);
        Assert.Equal(new[] { new Color(1, 0, 0, 0.5f), Color.black }, mesh.colors.Take(2));
        // An alpha below 1 moves all 36 main triangles from submesh 0 to submesh 1. An opaque
        // colour moves them back.
        Assert.Equal((0, 36), (mesh.GetTriangles(0).Length, mesh.GetTriangles(1).Length));
        scene.building.RecolorBrick(scene.brick, Color.red);
        Assert.Equal((36, 0), (mesh.GetTriangles(0).Length, mesh.GetTriangles(1).Length));
    }

    [Fact]
    public void CloneBrickPlacesAColouredCopyAndLeavesTheOriginal() {
        scene.building.RecolorBrick(scene.brick, Color.red);
        // The clone takes the given position, colour and rotation 2, and the original brick stays
        // red. Its collider uses the collision mesh from the third BrickMeshData.
        GameObject clone = scene.building.CloneBrick(scene.brick, onTop, Color.blue, 2);
        BrickData data = clone.GetComponent<BrickData>();
        Assert.True(clone.transform.position == onTop && data.position == onTop);
        Assert.Equal((Color.blue, 2), (data.color, data.rotationID));
        Assert.Equal(Color.blue, clone.GetComponent<MeshFilter>().mesh.colors[0]);
        Assert.Equal(Color.red, scene.brick.GetComponent<MeshFilter>().mesh.colors[0]);
        Assert.Same(clone.GetComponents<BrickMeshData>()[2].collisionMesh, clone.GetComponent<MeshCollider>().sharedMesh);
    }
}
