/*
 * Keeps two octrees of placed bricks in one scene component. The grid tree (BrGrid) tags cells of
 * 0.5 by 0.2 by 0.5 with a brick's gridT label and bounds. The mesh tree (BrMesh) has leaves that
 * merge the render and collision geometry of their bricks into shared build-mesh GameObjects. Its
 * public methods check a spot against tagged cells (CheckBrGrid), grow each root (EnlargeBrGTree,
 * EnlargeMeshTree), insert (AddToBrGridTree, and AddToMeshTree, which calls AddRefData, AddBrick
 * and AddBrCol), look up (GetBrick), and remove or recolour by rebuilding a leaf from its stored
 * BrickRef copies (RemoveBrick, RepaintBrick). FixedUpdate draws the grid tree on request and
 * destroys physics clones left by RemoveBrick once they pass 20 seconds. The enlarge methods
 * replace Octree and Octree_Mesh with new roots, so a reference to an old root does not see the
 * grown tree.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class OctreeStruct : MonoBehaviour {
    /// <summary>
    /// Two materials, one per submesh. Every build mesh has submesh 0 and submesh 1, and AddBrick,
    /// RemoveBrick and RepaintBrick fill them separately.
    /// </summary>
    public Material[] brMatArray = new Material[2];
    /// <summary>
    /// Root of the grid tree. EnlargeBrGTree swaps in a new, larger root object, so this field must
    /// be read afresh after growing.
    /// </summary>
    public BrGrid Octree;
    /// <summary>
    /// Root of the mesh tree. EnlargeMeshTree replaces it the same way EnlargeBrGTree replaces
    /// Octree.
    /// </summary>
    public BrMesh Octree_Mesh;
    /// <summary>
    /// Leaf size of the mesh tree: (32, 6.4, 32) / 2 gives (16, 3.2, 16). AddToMeshTree stops
    /// splitting at this y size, and RemoveBrick and RepaintBrick do not enter nodes shorter than
    /// it.
    /// </summary>
    public Vector3 minMeshNodeSize = (new Vector3(32f, 32f / 5f, 32f) / 2);
    /// <summary>
    /// Brick count passed to GUIs.UpdateBrCount. AddBrick raises it, and ClearPhysicsObjs lowers it
    /// when a physics clone expires.
    /// </summary>
    public int brCount;
    /// <summary>
    /// Next brick ID. AddToBrGridTree stamps it into tagged cells. AddBrick writes it to
    /// Building.brData.brickID and then increments it, so the value a cell receives depends on
    /// whether the cell is tagged before or after AddBrick runs.
    /// </summary>
    public int brApp;
    private GameObject Scripts;
    private Building Building;
    private GameDebug GameDebug;
    private GUIs GUIs;
    /// <summary>
    /// CheckBrGrid returns these values as plain integers.
    /// </summary>
    private enum BrickErrors {
        success = 0,
        overlap = 1,
        floating = 2,
        buried = 3
    }
    /// <summary>
    /// While set, each FixedUpdate draws the grid tree through ShowBrGrid.
    /// </summary>
    public bool showTree;
    /// <summary>
    /// Makes ShowBrGrid also outline every sized node, not only tagged ones.
    /// </summary>
    public bool showAll;

    void Start() {
        // A GameObject named Scripts, carrying Building, GameDebug and GUIs components, must exist
        // when this runs, or the lookups below fail.
        Scripts = GameObject.Find("Scripts");
        Building = Scripts.GetComponent<Building>();
        GameDebug = Scripts.GetComponent<GameDebug>();
        GUIs = Scripts.GetComponent<GUIs>();
        Octree = new BrGrid();
        // The grid root is 1 by 0.4 by 1 and centred at y 0.2, so its floor is y = 0 and each of
        // its eight children is exactly one grid cell.
        Octree.bounds = new Bounds(new Vector3(0, 0.2f, 0), new Vector3(1f, 0.4f, 1f));
        Octree_Mesh = new BrMesh();
        Octree_Mesh.meshes = new List<Mesh>();
        // The mesh root is twice the leaf size and centred at leaf height, so its floor is also y
        // = 0 and its children are leaves.
        Octree_Mesh.bounds = new Bounds(new Vector3(0, minMeshNodeSize.y, 0), minMeshNodeSize * 2);
    }
    /// <summary>
    /// Runs on every physics step. The tree is drawn only while showTree is set, but expired
    /// physics clones are swept every time.
    /// </summary>
    void FixedUpdate() {
        if (showTree) {
            ShowBrGrid(Octree);
        }
        ClearPhysicsObjs();
    }
    /// <summary>
    /// Node of the grid tree. A node is tagged when a brick's bounds fully cover it. gridT then
    /// holds the string passed to AddToBrGridTree (CheckBrGrid compares it with "X", "D", "U" and
    /// "B"), brickID holds the brApp value, and brBounds holds the brick's full bounds. A null or
    /// empty gridT together with zero-size brBounds means the cell is free. subNodes, when present,
    /// has 8 entries: index bit 1 selects the upper z half, bit 2 the upper x half and bit 4 the
    /// upper y half.
    /// </summary>
    public class BrGrid {
        public string gridT;
        public int brickID;
        public Bounds bounds;
        public Bounds brBounds;
        public BrGrid[] subNodes;
    }
    /// <summary>
    /// Builds the plain per-brick record stored in a mesh-tree leaf by copying BrickData and
    /// BrickMeshData field by field. Meshes, arrays and the refBrick GameObject are reference
    /// types, so the copies share those objects with the source components. RemoveBrick and
    /// RepaintBrick later index brMeshData by brData.rotationID, so that value must lie in 0..3.
    /// </summary>
    public BrickRef AddRefData(BrickData dataRef, BrickMeshData[] meshRefArr) {
        BrickDataClone brDataClone = new BrickDataClone();
        brDataClone.className = dataRef.className;
        brDataClone.classID = dataRef.classID;
        brDataClone.spawnTime = dataRef.spawnTime;
        brDataClone.mass = dataRef.mass;
        brDataClone.health = dataRef.health;
        brDataClone.position = dataRef.position;
        brDataClone.color = dataRef.color;
        brDataClone.originalOwnerID = dataRef.originalOwnerID;
        brDataClone.proprietorID = dataRef.proprietorID;
        brDataClone.brickID = dataRef.brickID;
        brDataClone.rotationID = dataRef.rotationID;
        brDataClone.sizeM = dataRef.sizeM;
        brDataClone.sizeS = dataRef.sizeS;
        brDataClone.renderMesh = dataRef.renderMesh;
        brDataClone.refBrick = dataRef.refBrick;
        brDataClone.centroid = dataRef.centroid;

        // Exactly four slots are filled. A meshRefArr with fewer than four entries throws
        // IndexOutOfRangeException, and entries past the fourth are ignored.
        BrickMeshDataClone[] brMeshDataCloneArr = new BrickMeshDataClone[4];
        for (int n=0; n<4; n++) {
            BrickMeshData brMeshDataOrigin = meshRefArr[n];
            BrickMeshDataClone brMeshDataClone = new BrickMeshDataClone();
            brMeshDataClone.brName = brMeshDataOrigin.brName;
            brMeshDataClone.gridMeshes_X = brMeshDataOrigin.gridMeshes_X;
            brMeshDataClone.gridMeshes_D = brMeshDataOrigin.gridMeshes_D;
            brMeshDataClone.gridMeshes_U = brMeshDataOrigin.gridMeshes_U;
            brMeshDataClone.gridMeshes_B = brMeshDataOrigin.gridMeshes_B;
            brMeshDataClone.collisionMesh = brMeshDataOrigin.collisionMesh;
            brMeshDataClone.boundsMesh = brMeshDataOrigin.boundsMesh;
            brMeshDataClone.brickMeshes = brMeshDataOrigin.brickMeshes;
            brMeshDataClone.facesTpMeshes = brMeshDataOrigin.facesTpMeshes;
            brMeshDataClone.facesBmMeshes = brMeshDataOrigin.facesBmMeshes;
            brMeshDataClone.facesLtMeshes = brMeshDataOrigin.facesLtMeshes;
            brMeshDataClone.facesRtMeshes = brMeshDataOrigin.facesRtMeshes;
            brMeshDataClone.facesFtMeshes = brMeshDataOrigin.facesFtMeshes;
            brMeshDataClone.facesBkMeshes = brMeshDataOrigin.facesBkMeshes;
            brMeshDataClone.renderMesh = brMeshDataOrigin.renderMesh;
            brMeshDataClone.colorsRef = brMeshDataOrigin.colorsRef;
            brMeshDataClone.trisRef = brMeshDataOrigin.trisRef;
            brMeshDataClone.vClrTrisRef = brMeshDataOrigin.vClrTrisRef;
            brMeshDataClone.vtClrTrisRef = brMeshDataOrigin.vtClrTrisRef;
            brMeshDataClone.sizeM = brMeshDataOrigin.sizeM;
            brMeshDataClone.sizeS = brMeshDataOrigin.sizeS;

            brMeshDataCloneArr[n] = brMeshDataClone;
        }
        BrickRef newBr = new BrickRef() {
            brData = brDataClone,
            brMeshData = brMeshDataCloneArr
        };
        return newBr;
    }
    /// <summary>
    /// One brick as a mesh-tree leaf holds it: its data copy plus one mesh-data copy per rotation.
    /// </summary>
    public class BrickRef {
        public BrickDataClone brData;
        public BrickMeshDataClone[] brMeshData;
    }
    /// <summary>
    /// Field copy of BrickData made by AddRefData. position, color and rotationID decide where and
    /// how RemoveBrick and RepaintBrick re-emit the brick's geometry. refBrick is the GameObject
    /// that RemoveBrick passes to Building.CloneBrick.
    /// </summary>
    public class BrickDataClone {
        public string className;
        public int classID;
        public float spawnTime;
        public float mass;
        /// <summary>
        /// The default of 100 is always overwritten by AddRefData.
        /// </summary>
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
    /// <summary>
    /// Field copy of one BrickMeshData. RemoveBrick and RepaintBrick test the hit point against the
    /// boundsMesh bounds and the four gridMeshes_ arrays. renderMesh and collisionMesh supply the
    /// vertices re-emitted on a rebuild. colorsRef, trisRef, vClrTrisRef and vtClrTrisRef supply
    /// the colours and index lists used in place of the render mesh's own.
    /// </summary>
    public class BrickMeshDataClone {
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
    /// <summary>
    /// Tags every grid cell that brBnds fully covers. minPos and rs must be the min corner and size
    /// of brgdClass, so the first call passes the root's bounds.min and bounds.size. Each level
    /// halves rs per axis, and recursion stops at rs.y = 0.2, the cell height. A smallest cell that
    /// is only partly covered stays untagged.
    /// </summary>
    public void AddToBrGridTree(BrGrid brgdClass, Bounds brBnds, string gridT, Vector3 minPos, Vector3 rs) {
        // Missing nodes and nodes shorter than one cell end the branch. Roots start at height 0.4
        // and only double, so halving reaches exactly 0.2, and the tests against 0.2 separate leaf
        // cells from larger nodes.
        if (rs.y < 0.2f || brgdClass == null) {
            return;
        }
        // Unity's Intersects counts touching boxes. Shrinking the brick by 0.1 per axis means a
        // cell that only shares a face with the brick, such as the cell directly above it, is
        // neither tagged nor subdivided.
        Bounds margin = new Bounds(brBnds.center, brBnds.size - new Vector3(0.1f, 0.1f, 0.1f));
        if (brgdClass.bounds.Intersects(margin)) {
            // The node's box lies inside brBnds by the IsLesserOrEqual and IsGreaterOrEqual tests,
            // so the whole node is tagged at this level and its children are not visited.
            if (brBnds.min.IsLesserOrEqual(brgdClass.bounds.min) && brBnds.max.IsGreaterOrEqual(brgdClass.bounds.max)) {
                brgdClass.brickID = brApp;
                brgdClass.gridT = gridT;
                brgdClass.brBounds = brBnds;
            } else if (rs.y > 0.2f) {
                if (brgdClass.subNodes == null || brgdClass.subNodes.Length == 0) {
                    brgdClass.subNodes = new BrGrid[8];
                }
                // newsize is the child size, and halfSize is the offset from a child's min corner
                // to its centre. Example: rs (1, 0.4, 1) gives children of (0.5, 0.2, 0.5) whose
                // centres sit at currentMin + (0.25, 0.1, 0.25).
                Vector3 newsize = new Vector3(rs.x / 2, rs.y / 2, rs.z / 2);
                Vector3 halfSize = new Vector3(rs.x / 4, rs.y / 4, rs.z / 4);
                // Offsets of each child's min corner from minPos, in the bit order described on
                // BrGrid. EnlargeBrGTree and RemoveFromBrGridTree build children in the same
                // order.
                float[] xArr = new float[] { 0f, 0f, newsize.x, newsize.x, 0f, 0f, newsize.x, newsize.x };
                float[] yArr = new float[] { 0f, 0f, 0f, 0f, newsize.y, newsize.y, newsize.y, newsize.y };
                float[] zArr = new float[] { 0f, newsize.z, 0f, newsize.z, 0f, newsize.z, 0f, newsize.z };

                for (int i = 0; i < 8; i++) {
                    Vector3 currentMin = new Vector3(xArr[i], yArr[i], zArr[i]) + minPos;
                    if (brgdClass.subNodes[i] == null) {
                        brgdClass.subNodes[i] = new BrGrid();
                        brgdClass.subNodes[i].bounds = new Bounds(currentMin + halfSize, newsize);
                    } else {
                        // A child that exists but still has zero-size bounds gets them filled in
                        // here, because the Intersects and coverage tests in the recursive call
                        // read those bounds.
                        if (brgdClass.subNodes[i].bounds.size == new Vector3(0, 0, 0)) {
                            brgdClass.subNodes[i].bounds = new Bounds(currentMin + halfSize, newsize);
                        }
                    }
                    // The child receives its own min corner and size, which keeps minPos and rs
                    // describing the node being visited.
                    AddToBrGridTree(brgdClass.subNodes[i], brBnds, gridT, currentMin, newsize);
                }
            }
        }
    }

    /// <summary>
    /// Draws the grid tree through GameDebug.DrawCube. With showAll, every node that has a size is
    /// outlined with colour index 0. A tagged node is drawn again with an index chosen by its
    /// gridT, and its children are not visited, so nothing below a tagged node is drawn. An
    /// untagged node recurses into at most 8 children.
    /// </summary>
    void ShowBrGrid(BrGrid brgdClass) {
        if (brgdClass == null) {
            return;
        }
        if (brgdClass.bounds.size != new Vector3(0, 0, 0) && showAll) {
            GameDebug.DrawCube(brgdClass.bounds.min, brgdClass.bounds.max, 0);
        }
        if (brgdClass.gridT != null && brgdClass.gridT != string.Empty) {
            int thisColor = 0;
            // A label outside the four cases keeps index 0, the same index as the showAll outline.
            switch (brgdClass.gridT) {
                case "X":
                    thisColor = 6;
                    break;
                case "D":
                    thisColor = 2;
                    break;
                case "U":
                    thisColor = 4;
                    break;
                case "B":
                    thisColor = 3;
                    break;
                default:
                    break;
            }
            GameDebug.DrawCube(brgdClass.bounds.min, brgdClass.bounds.max, thisColor);
        } else if (brgdClass.subNodes != null) {
            for (int i = 0; i < brgdClass.subNodes.Length && i < 8; i++) {
                ShowBrGrid(brgdClass.subNodes[i]);
            }
        }
    }
    /// <summary>
    /// Doubles the grid root until it reaches the brick with position brPos and size sizeM. The x
    /// and z centre stays at the origin and the floor stays at y = 0. brAppPos adds the size to the
    /// absolute position on each axis, so a brick at negative coordinates grows the tree as much as
    /// one the same distance out on the positive side. At most 100 doublings are made, and Octree
    /// is replaced only once at the end.
    /// </summary>
    public void EnlargeBrGTree(Vector3 brPos, Vector3 sizeM) {
        Vector3 newMaxSize = Octree.bounds.size;
        Vector3 maxBrPos = Octree.bounds.max;
        // Example: a brick at (-3, 0, 1) with size (0.5, 0.2, 0.5) gives brAppPos (3.5, 0.2, 1.5).
        Vector3 brAppPos = new Vector3(Mathf.Abs(brPos.x) + sizeM.x, Mathf.Abs(brPos.y) + sizeM.y, Mathf.Abs(brPos.z) + sizeM.z);
        BrGrid newTree = Octree;
        if (newMaxSize == new Vector3(0.5f, 0.2f, 0.5f)) {
            return;
        }
        // Size and max double together on each pass. From the starting root, max x runs 0.5, 1, 2,
        // 4, and the loop ends once the IsCompGreater test between brAppPos and the new max fails
        // or after 100 passes.
        for (int i = 0; i < 100 && brAppPos.IsCompGreater(maxBrPos); i++) {
            newMaxSize *= 2;
            maxBrPos *= 2;
            // newsize is one child of the new root, halfSize one grandchild, and eighthSize the
            // offset from a grandchild's min corner to its centre.
            Vector3 newsize = newMaxSize / 2;
            Vector3 halfSize = newMaxSize / 4;
            Vector3 eighthSize = newMaxSize / 8;
            // Child min corners relative to the new root's centre, either minus half or zero on
            // each axis, in the same bit order as AddToBrGridTree.
            float[] xArray = new float[] { -newsize.x, -newsize.x, 0f, 0f, -newsize.x, -newsize.x, 0f, 0f };
            float[] yArray = new float[] { -newsize.y, -newsize.y, -newsize.y, -newsize.y, 0f, 0f, 0f, 0f };
            float[] zArray = new float[] { -newsize.z, 0f, -newsize.z, 0f, -newsize.z, 0f, -newsize.z, 0f };
            // Grandchild min corners relative to the min corner of their parent child.
            float[] xArr = new float[] { 0f, 0f, halfSize.x, halfSize.x, 0f, 0f, halfSize.x, halfSize.x };
            float[] yArr = new float[] { 0f, 0f, 0f, 0f, halfSize.y, halfSize.y, halfSize.y, halfSize.y };
            float[] zArr = new float[] { 0f, halfSize.z, 0f, halfSize.z, 0f, halfSize.z, 0f, halfSize.z };

            // Centring the new root at half its height keeps its min y at 0, the same floor as the
            // first root.
            Vector3 centerOffset = new Vector3(0, newMaxSize.y / 2, 0);
            Bounds pBounds = new Bounds(centerOffset, newMaxSize);
            BrGrid brgdClass = new BrGrid();
            brgdClass.subNodes = new BrGrid[8];
            brgdClass.bounds = pBounds;
            for (int n = 0; n < 8; n++) {
                //distances from center
                Vector3 subMin = new Vector3(xArray[n], yArray[n], zArray[n]);
                // Example, first doubling to (2, 0.8, 2): child 0 gets centre (-0.5, 0.2, -0.5)
                // and size (1, 0.4, 1), so it spans x and z from -1 to 0 and y from 0 to 0.4.
                Bounds bounds = new Bounds(centerOffset + subMin + halfSize, newsize);
                brgdClass.subNodes[n] = new BrGrid();
                brgdClass.subNodes[n].subNodes = new BrGrid[8];
                brgdClass.subNodes[n].bounds = bounds;
                for (int i1 = 0; i1 < 8; i1++) {
                    //distances within octree
                    Vector3 nextSubMin = new Vector3(xArr[i1], yArr[i1], zArr[i1]);
                    // Continuing the example: grandchild 3 of child 0 spans (-0.5, 0, -0.5) to (0,
                    // 0.2, 0), which is exactly the old root's child 0, so that subtree is moved
                    // in here.
                    Bounds nextBounds = new Bounds(centerOffset + subMin + nextSubMin + eighthSize, halfSize);
                    // Only the previous root's children are carried over, each placed where its
                    // min and max match a grandchild slot exactly. The previous root object itself
                    // is not reused, and unmatched slots stay null.
                    for (int j = 0; newTree.subNodes != null && j < newTree.subNodes.Length && j < 8; j++) {
                        if (newTree.subNodes[j] != null) {
                            bool minComp = nextBounds.min == newTree.subNodes[j].bounds.min;
                            bool maxComp = nextBounds.max == newTree.subNodes[j].bounds.max;
                            if (minComp && maxComp) {
                                brgdClass.subNodes[n].subNodes[i1] = newTree.subNodes[j];
                                break;
                            }
                        }
                    }
                }
            }
            // The new root becomes the base for the next doubling, whose grandchild slots are
            // compared with this root's children.
            newTree = brgdClass;
        }
        Octree = newTree;
    }

    /// <summary>
    /// Tests whether a brick fits when its grid meshes are moved by brOffset, and returns a
    /// BrickErrors value as an int. brGridArr and gridTArr need at least 4 entries each, and entry
    /// n pairs a set of meshes with its label. Every cell-sized sample inside each mesh's moved
    /// bounds must be free in Octree, or overlap is returned at once. "D" samples look one cell
    /// down for a "U" or "B" cell, "U" samples look one cell up for "D" or "B", and "B" samples
    /// look both ways. A brick supported in neither direction is floating.
    /// </summary>
    public int CheckBrGrid(Mesh[][] brGridArr, string[] gridTArr, Vector3 brOffset) {
        // Any negative y offset returns buried before sampling starts.
        if (brOffset.y < 0) {
            return (int)BrickErrors.buried;
        }
        bool below = false;
        bool above = false;
        for (int n = 0; n < 4; n++) {
            string hitT = gridTArr[n];
            Mesh[] brGrid = brGridArr[n];
            int mslen = brGrid.Length;
            for (int i = 0; i < mslen; i++) {
                Mesh gridPlane = brGrid[i];
                Bounds gpBounds = gridPlane.bounds;
                Bounds gpBoundsCurrent = new Bounds(gpBounds.center + brOffset, gpBounds.size);

                // Sample centres start half a cell in from the min corner and step one cell (0.5
                // by 0.2 by 0.5). Example: a plane spanning y 0 to 0.4 and x 0 to 1 is sampled at
                // y 0.1 and 0.3, and at x 0.25 and 0.75.
                for (float j = gpBoundsCurrent.min.y + 0.1f; j < gpBoundsCurrent.max.y; j += 0.2f) {
                    for (float k = gpBoundsCurrent.min.z + 0.25f; k < gpBoundsCurrent.max.z; k += 0.5f) {
                        for (float l = gpBoundsCurrent.min.x + 0.25f; l < gpBoundsCurrent.max.x; l += 0.5f) {
                            // Each sample is exactly one cell in size, so CheckRelCondition
                            // reports a tag only when the sample fits inside a tagged cell, which
                            // requires it to line up with the cell grid.
                            Bounds check = new Bounds(new Vector3(l, j, k), new Vector3(0.5f, 0.2f, 0.5f));
                            string checkT = CheckRelCondition(Octree, check);
                            // Overlap outranks support. The first occupied sample returns at once,
                            // even when support has already been found.
                            if (checkT != null && checkT != string.Empty) {
                                return (int)BrickErrors.overlap;
                            }
                            
                            switch (hitT) {
                                case "X":
                                    break;
                                case "D":
                                    // The cell directly below this sample.
                                    check = new Bounds(new Vector3(l, j-0.2f, k), new Vector3(0.5f, 0.2f, 0.5f));
                                    checkT = CheckRelCondition(Octree, check);
                                    // An offset of y 0 counts as support from below, since the
                                    // grid has no cells under the floor.
                                    if (checkT == "U" || checkT == "B" || Mathf.Approximately(brOffset.y,0)) {
                                        below = true;
                                    }
                                    break;
                                case "U":
                                    // The cell directly above this sample. Only "D" or "B" cells
                                    // count as holding the brick from above.
                                    check = new Bounds(new Vector3(l, j + 0.2f, k), new Vector3(0.5f, 0.2f, 0.5f));
                                    checkT = CheckRelCondition(Octree, check);
                                    if (checkT == "D" || checkT == "B") {
                                        above = true;
                                    }
                                    break;
                                case "B":
                                    check = new Bounds(new Vector3(l, j - 0.2f, k), new Vector3(0.5f, 0.2f, 0.5f));
                                    Bounds check2 = new Bounds(new Vector3(l, j + 0.2f, k), new Vector3(0.5f, 0.2f, 0.5f));
                                    checkT = CheckRelCondition(Octree, check);
                                    string checkT2 = CheckRelCondition(Octree, check2);
                                    if(checkT == "U" || checkT == "B" || Mathf.Approximately(brOffset.y, 0)) {
                                        below = true;
                                    }
                                    if (checkT2 == "D" || checkT2 == "B") {
                                        above = true;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }
        // below and above only change from false to true, so one supported sample in any of the
        // four sets is enough for success.
        if (!below && !above) {
            return (int)BrickErrors.floating;
        } else {
            return (int)BrickErrors.success;
        }
    }

    /// <summary>
    /// Returns the gridT of a tagged node that fully contains brBnds, searching down from
    /// brgdClass, or an empty string when none does. A tagged node ends the search without visiting
    /// its children. A node that does not contain the box is not descended into, so a box
    /// straddling two cells returns empty.
    /// </summary>
    string CheckRelCondition(BrGrid brgdClass, Bounds brBnds) {
        if (brBnds.min.IsGreaterOrEqual(brgdClass.bounds.min) && brBnds.max.IsLesserOrEqual(brgdClass.bounds.max)) {
            if (brgdClass.gridT != null && brgdClass.gridT != string.Empty) {
                return brgdClass.gridT;
            }
            for (int i = 0; brgdClass.subNodes != null && i < brgdClass.subNodes.Length; i++) {
                // Children with zero-size bounds have never been laid out and are skipped.
                if (brgdClass.subNodes[i] != null && brgdClass.subNodes[i].bounds.size != new Vector3(0, 0, 0)) {
                    string gt = CheckRelCondition(brgdClass.subNodes[i], brBnds);
                    if (gt != string.Empty && gt != null) {
                        return gt; //overlapping
                    }
                }
            }
        }
        return string.Empty; //not overlapping, continue running
    }
    /// <summary>
    /// Returns the brBounds of the first tagged node, top down, whose box enlarged by 0.01 contains
    /// pos. Returns a zero-size Bounds when no such node exists, so callers must read size zero as
    /// "not found". Children are tried in index order, so a point on a shared face returns the
    /// first child's match.
    /// </summary>
    public Bounds GetBrick(BrGrid brgdClass, Vector3 pos) {
        // Null nodes and nodes shorter than one cell end the search.
        if (brgdClass == null || brgdClass.bounds.size.y < 0.2f) {
            return new Bounds(new Vector3(0, 0, 0), new Vector3(0, 0, 0));
        }
        Bounds toCheck = brgdClass.bounds;
        // The 0.01 growth lets a point lying exactly on a node face still count as inside.
        Bounds offset = new Bounds(toCheck.center, toCheck.size + new Vector3(0.01f, 0.01f, 0.01f));
        if (offset.Contains(pos)) {
            Bounds toReturn = brgdClass.brBounds;
            if (toReturn.size != new Vector3(0, 0, 0)) {
                return toReturn;
            } else if (brgdClass.subNodes != null && brgdClass.subNodes.Length > 0) {
                // Assumes 8 entries, which holds for every subNodes array created in this file.
                for (int i = 0; i < 8; i++) {
                    Bounds ret = GetBrick(brgdClass.subNodes[i], pos);
                    if (ret.size != new Vector3(0, 0, 0)) {
                        return ret;
                    }
                }
            }
        }
        return new Bounds(new Vector3(0, 0, 0), new Vector3(0, 0, 0));
    }
    /// <summary>
    /// Removes the brick hit at hitPoint from its mesh-tree leaf and from the grid tree, and spawns
    /// a physics clone pushed by force at hitPoint. thisBrBounds.center decides which nodes are
    /// entered. Within a node, a brick is hit when hitPoint lies in its boundsMesh bounds and in
    /// one of its grid mesh bounds, each moved to the brick's position and grown by 0.01. Without a
    /// hit here, the 8 children are tried. Returns true once a node with a hit is reached, and
    /// false when no node on the path has one.
    /// </summary>
    public bool RemoveBrick(BrMesh brmhClass, Vector3 force, Vector3 hitPoint, Bounds thisBrBounds) {
        // Null nodes and nodes with unset or smaller-than-leaf bounds end the search.
        if (brmhClass == null || brmhClass.bounds.size.y < minMeshNodeSize.y) {
            return false;
        }
        Vector3 checkPos = thisBrBounds.center;
        Bounds boundsComp = brmhClass.bounds;
        Bounds offset = new Bounds(boundsComp.center, boundsComp.size + new Vector3(0.01f, 0.01f, 0.01f));
        if (offset.Contains(checkPos)) {
            bool hasGridBrick = false;
            if (brmhClass.bricks != null) {
                List<BrickRef> brList = brmhClass.bricks;
                int brListCount = brList.Count;
                // The first pass only decides whether this node holds the hit. Grid meshes are
                // tested only for bricks whose whole-brick bounds contain hitPoint.
                for (int k = 0; k < brListCount && !hasGridBrick; k++) {
                    BrickRef brRef = brList[k];
                    BrickDataClone brData = brRef.brData;
                    // rotationID selects one of the four per-rotation copies made by AddRefData.
                    BrickMeshDataClone brMeshData = brRef.brMeshData[brData.rotationID];
                    Vector3 brPos = brData.position;
                    Bounds checkBnds = brMeshData.boundsMesh.bounds;
                    Bounds boundsOffsetPos = new Bounds(checkBnds.center + brPos, checkBnds.size + new Vector3(0.01f, 0.01f, 0.01f));
                    if (boundsOffsetPos.Contains(hitPoint)) {
                        List<Mesh> gridList = new List<Mesh>();
                        gridList.AddRange(brMeshData.gridMeshes_X);
                        gridList.AddRange(brMeshData.gridMeshes_D);
                        gridList.AddRange(brMeshData.gridMeshes_U);
                        gridList.AddRange(brMeshData.gridMeshes_B);
                        int gCount = gridList.Count;
                        for (int i = 0; i < gCount && !hasGridBrick; i++) {
                            Mesh gridPlane = gridList[i];
                            Bounds gridBnds = gridPlane.bounds;
                            Bounds gbOffsetPos = new Bounds(gridBnds.center + brPos, gridBnds.size + new Vector3(0.01f, 0.01f, 0.01f));
                            if (gbOffsetPos.Contains(hitPoint)) {
                                hasGridBrick = true;
                                break;
                            }
                        }
                    }
                }
            }
            if (!hasGridBrick) {
                if (brmhClass.subNodes != null && brmhClass.subNodes.Length > 0) {
                    for (int i = 0; i < 8; i++) {
                        bool hitStatus = RemoveBrick(brmhClass.subNodes[i], force, hitPoint, thisBrBounds);
                        if (hitStatus) {
                            return true;
                        }
                    }
                }
            } else {
                // The second pass rebuilds the leaf. Each brick whose grid meshes do not contain
                // hitPoint is re-emitted into fresh lists, and the hit brick is left out. The G
                // lists feed the two render submeshes, and the S lists feed the collider.
                List<BrickRef> brList = brmhClass.bricks;
                int brListCount = brList.Count;
                bool foundBrick = false;
                int foundIndex = 0;
                BrickDataClone foundBrData = null;
                List<Vector3> vertGList = new List<Vector3>();
                List<Vector2> uvGList = new List<Vector2>();
                List<int> trisGList = new List<int>();
                List<int> trisVClrGList = new List<int>();
                List<Color> colorGList = new List<Color>();
                List<Vector4> tanGList = new List<Vector4>();
                List<Vector3> vertSList = new List<Vector3>();
                List<int> trisSList = new List<int>();
                for (int k = 0; k < brListCount; k++) {
                    BrickRef brRef = brList[k];
                    BrickDataClone brData = brRef.brData;
                    Vector3 brPos = brData.position;
                    BrickMeshDataClone brMeshData = brRef.brMeshData[brData.rotationID];
                    List<Mesh> gridList = new List<Mesh>();
                    gridList.AddRange(brMeshData.gridMeshes_X);
                    gridList.AddRange(brMeshData.gridMeshes_D);
                    gridList.AddRange(brMeshData.gridMeshes_U);
                    gridList.AddRange(brMeshData.gridMeshes_B);
                    int gCount = gridList.Count;
                    bool hasGridBrickSub = false;
                    for (int i = 0; i < gCount; i++) {
                        Mesh gridPlane = gridList[i];
                        Bounds gridBnds = gridPlane.bounds;
                        Bounds gbOffsetPos = new Bounds(gridBnds.center + brPos, gridBnds.size + new Vector3(0.01f, 0.01f, 0.01f));
                        if (gbOffsetPos.Contains(hitPoint)) {
                            foundBrick = true;
                            hasGridBrickSub = true;
                            foundIndex = k;
                            foundBrData = brData;
                            break;
                        }
                    }
                    // Only bricks that stay behind are re-emitted.
                    if (!hasGridBrickSub) {
                        Mesh renderMesh = brMeshData.renderMesh;
                        Mesh colMesh = brMeshData.collisionMesh;
                        Vector3[] vertsP = renderMesh.vertices;
                        int vlenP = vertsP.Length;
                        // vstart and vsstart are the vertex counts already emitted. This brick's
                        // indices are shifted by them so they point at its own vertices. Example:
                        // after one brick of 24 render vertices, the next brick's index 0 becomes
                        // 24.
                        int vstart = vertGList.Count;
                        Vector3[] vertsSP = colMesh.vertices;
                        int[] trisSP = colMesh.triangles;
                        int vlenSP = vertsSP.Length;
                        int vsstart = vertSList.Count;
                        int trisSPLen = trisSP.Length;
                        
                        // Triangles come from the stored index lists, not from the render mesh's
                        // own triangles.
                        int[] trisOrig = brMeshData.trisRef;
                        int[] vClrTrisOrig = brMeshData.vClrTrisRef;
                        int[] vtClrTrisOrig = brMeshData.vtClrTrisRef;
                        int trisOrigLen = trisOrig.Length;
                        int vClrTrisOrigLen = vClrTrisOrig.Length;
                        int vtClrTrisOrigLen = vtClrTrisOrig.Length;
                        int[] trisP = new int[trisOrigLen];
                        int[] vClrTrisP = new int[vClrTrisOrigLen];
                        int[] vtClrTrisP = new int[vtClrTrisOrigLen];

                        Color[] colorsOrig = brMeshData.colorsRef;
                        int colorsPLen = colorsOrig.Length;
                        Color[] colorsP = new Color[colorsPLen];
                        Color colorBr = brData.color;

                        // Stored vertices are relative to the brick; adding its position puts them
                        // in the coordinates of the merged build mesh.
                        for (int i = 0; i < vlenP; i++) {
                            vertsP[i] += brPos;
                        }
                        for (int i = 0; i < trisOrigLen; i++) {
                            trisP[i] = trisOrig[i] + vstart;
                        }
                        for (int i = 0; i < vClrTrisOrigLen; i++) {
                            vClrTrisP[i] = vClrTrisOrig[i] + vstart;
                        }
                        for (int i = 0; i < vtClrTrisOrigLen; i++) {
                            vtClrTrisP[i] = vtClrTrisOrig[i] + vstart;
                        }
                        for (int i = 0; i < vlenSP; i++) {
                            vertsSP[i] += brPos;
                        }
                        for (int i = 0; i < trisSPLen; i++) {
                            trisSP[i] += vsstart;
                        }
                        // Pure white (1, 1, 1, 1) in colorsRef marks vertices that take the
                        // brick's colour. Any other stored colour is kept as is.
                        for (int i = 0; i < colorsPLen; i++) {
                            if (colorsOrig[i] == new Color(1f, 1f, 1f, 1f)) {
                                colorsP[i] = colorBr;
                            } else {
                                colorsP[i] = colorsOrig[i];
                            }
                        }
                        // The first vertex's alpha chooses the submesh for the trisRef triangles:
                        // below 1 sends them to submesh 1, otherwise submesh 0. vClrTrisRef always
                        // goes to submesh 0 and vtClrTrisRef to submesh 1. colorsRef must have at
                        // least one entry.
                        if (colorsP[0].a < 1) {
                            trisVClrGList.AddRange(trisP);
                        } else {
                            trisGList.AddRange(trisP);
                        }
                        trisGList.AddRange(vClrTrisP);
                        trisVClrGList.AddRange(vtClrTrisP);
                        vertGList.AddRange(vertsP);
                        uvGList.AddRange(renderMesh.uv);
                        colorGList.AddRange(colorsP);
                        tanGList.AddRange(renderMesh.tangents);
                        vertSList.AddRange(vertsSP);
                        trisSList.AddRange(trisSP);
                    }
                }
                // Nothing in the scene changes unless the second pass matched a brick's grid
                // meshes.
                if (foundBrick) {
                    GameObject physBrick = foundBrData.refBrick;
                    Vector3 brickMove = foundBrData.position;
                    int rotNum = foundBrData.rotationID;
                    // The clone is made through Building.CloneBrick at the stored position, colour
                    // and rotation.
                    GameObject rmBrClone = Building.CloneBrick(physBrick, brickMove, foundBrData.color, rotNum);
                    rmBrClone.name = "Physics Brick";
                    rmBrClone.transform.parent = Building.objsToRemove.transform;
                    // The spawn time and the PhysicsBrick tag are what ClearPhysicsObjs uses to
                    // destroy the clone 20 seconds later.
                    rmBrClone.GetComponent<BrickData>().spawnTime = Time.timeSinceLevelLoad;
                    rmBrClone.tag = "PhysicsBrick";
                    // rotNum indexes the clone's BrickMeshData components, so the clone needs one
                    // component per rotation, in the same order.
                    BrickMeshData[] brCollArr = rmBrClone.GetComponents<BrickMeshData>();
                    BrickMeshData brCollData = brCollArr[rotNum];
                    MeshCollider newMCRM = rmBrClone.GetComponent<MeshCollider>();
                    newMCRM.enabled = true;
                    newMCRM.inflateMesh = true;
                    // A MeshCollider on a non-kinematic Rigidbody must be convex in Unity, so
                    // convex is set before the Rigidbody is added.
                    newMCRM.convex = true;
                    Rigidbody newRb = rmBrClone.AddComponent<Rigidbody>();
                    newRb.mass = foundBrData.mass;
                    // The push is applied at the hit point, so an off-centre hit also spins the
                    // clone.
                    newRb.AddForceAtPosition(force, hitPoint);
                    Mesh[][] gridMeshList = new Mesh[][] { brCollData.gridMeshes_X, brCollData.gridMeshes_D, brCollData.gridMeshes_U, brCollData.gridMeshes_B };
                    for (int i = 0; i < 4; i++) {
                        for (int j = 0; j < gridMeshList[i].Length; j++) {
                            Bounds gridBrBnds = gridMeshList[i][j].bounds;
                            Bounds gridMovBrBnds = new Bounds(gridBrBnds.center + brickMove, gridBrBnds.size);
                            // Each grid cell the brick occupied is freed, using the clone's grid
                            // meshes moved to the brick's position. The call starts from the
                            // root's min and size, as RemoveFromBrGridTree requires.
                            RemoveFromBrGridTree(Octree, gridMovBrBnds, Octree.bounds.min, Octree.bounds.size);
                        }
                    }
                    Vector3[] vertNews = vertGList.ToArray();
                    Vector2[] uvsNew = uvGList.ToArray();
                    int[] trisNew = trisGList.ToArray();
                    int[] trisVClrNew = trisVClrGList.ToArray();
                    Color[] colorNews = colorGList.ToArray();
                    Vector4[] tanNew = tanGList.ToArray();
                    Vector3[] vertsSNew = vertSList.ToArray();
                    int[] trisSNew = trisSList.ToArray();
                    // The merged render mesh is cleared and refilled in place: vertices first,
                    // then subMeshCount before SetTriangles on both submeshes, with tangents
                    // assigned after RecalculateNormals.
                    Mesh editedMesh = brmhClass.meshGOobj.GetComponent<MeshFilter>().mesh;
                    editedMesh.Clear();
                    editedMesh.subMeshCount = 2;
                    editedMesh.vertices = vertNews;
                    editedMesh.uv = uvsNew;
                    editedMesh.SetTriangles(trisNew, 0);
                    editedMesh.SetTriangles(trisVClrNew, 1);
                    editedMesh.colors = colorNews;
                    editedMesh.RecalculateNormals();
                    editedMesh.RecalculateBounds();
                    editedMesh.tangents = tanNew;
                    editedMesh.name = "OctreeMesh_" + Time.timeSinceLevelLoad;
                    // The collider mesh is rewritten from the collision meshes of the remaining
                    // bricks only.
                    Mesh editedMeshSSurf = brmhClass.meshGOobj.GetComponent<MeshCollider>().sharedMesh;
                    editedMeshSSurf.Clear();
                    editedMeshSSurf.vertices = vertsSNew;
                    editedMeshSSurf.triangles = trisSNew;
                    brmhClass.meshGOobj.GetComponent<MeshFilter>().mesh = editedMesh;
                    brmhClass.meshGOobj.GetComponent<MeshCollider>().sharedMesh = editedMeshSSurf;
                    // foundIndex is the brick's position in this same list, which the rebuild did
                    // not change.
                    brmhClass.bricks.RemoveAt(foundIndex);
                }
                // Returning true stops the parent from trying its remaining children.
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Recolours the brick hit at hitPoint to newColor. Node selection and the hit test are the
    /// same as in RemoveBrick. Every brick in the leaf is re-emitted: the hit brick's white
    /// reference colours become newColor, and the other bricks' white colours become their stored
    /// colour. The collider is left alone because no geometry changes.
    /// </summary>
    public bool RepaintBrick(BrMesh brmhClass, Vector3 hitpoint, Color newColor, Bounds thisBrBounds) {
        if (brmhClass == null || brmhClass.bounds.size.y < minMeshNodeSize.y) {
            return false;
        }
        Vector3 checkPos = thisBrBounds.center;
        Bounds boundsComp = brmhClass.bounds;
        Bounds offset = new Bounds(boundsComp.center, boundsComp.size + new Vector3(0.01f, 0.01f, 0.01f));
        if (offset.Contains(checkPos)) {
            bool hasGridBrick = false;
            if (brmhClass.bricks != null) {
                List<BrickRef> brList = brmhClass.bricks;
                int brListCount = brList.Count;
                for (int k = 0; k < brListCount && !hasGridBrick; k++) {
                    BrickRef brRef = brList[k];
                    BrickDataClone brData = brRef.brData;
                    BrickMeshDataClone brMeshData = brRef.brMeshData[brData.rotationID];
                    Vector3 brPos = brData.position;
                    Bounds checkBnds = brMeshData.boundsMesh.bounds;
                    Bounds boundsOffsetPos = new Bounds(checkBnds.center + brPos, checkBnds.size + new Vector3(0.01f, 0.01f, 0.01f));
                    if (boundsOffsetPos.Contains(hitpoint)) {
                        List<Mesh> gridList = new List<Mesh>();
                        gridList.AddRange(brMeshData.gridMeshes_X);
                        gridList.AddRange(brMeshData.gridMeshes_D);
                        gridList.AddRange(brMeshData.gridMeshes_U);
                        gridList.AddRange(brMeshData.gridMeshes_B);
                        int gCount = gridList.Count;
                        for (int i = 0; i < gCount && !hasGridBrick; i++) {
                            Mesh gridPlane = gridList[i];
                            Bounds gridBnds = gridPlane.bounds;
                            Bounds gbOffsetPos = new Bounds(gridBnds.center + brPos, gridBnds.size + new Vector3(0.01f, 0.01f, 0.01f));
                            if (gbOffsetPos.Contains(hitpoint)) {
                                hasGridBrick = true;
                                break;
                            }
                        }
                    }
                }
            }
            if (!hasGridBrick) {
                if (brmhClass.subNodes != null && brmhClass.subNodes.Length > 0) {
                    for (int i = 0; i < 8; i++) {
                        bool hitStatus = RepaintBrick(brmhClass.subNodes[i], hitpoint, newColor, thisBrBounds);
                        if (hitStatus) {
                            return true;
                        }
                    }
                }
            } else {
                List<BrickRef> brList = brmhClass.bricks;
                int brListCount = brList.Count;
                bool foundBrick = false;
                int foundIndex = 0;
                List<Vector3> vertGList = new List<Vector3>();
                List<Vector2> uvGList = new List<Vector2>();
                List<int> trisGList = new List<int>();
                List<int> trisVClrGList = new List<int>();
                List<Color> colorGList = new List<Color>();
                List<Vector4> tanGList = new List<Vector4>();
                // Unlike in RemoveBrick, every brick is re-emitted, including the hit one.
                for (int k = 0; k < brListCount; k++) {
                    BrickRef brRef = brList[k];
                    BrickDataClone brData = brRef.brData;
                    Vector3 brPos = brData.position;
                    BrickMeshDataClone brMeshData = brRef.brMeshData[brData.rotationID];
                    
                    Mesh renderMesh = brMeshData.renderMesh;
                    Vector3[] vertsP = renderMesh.vertices;
                    int vlenP = vertsP.Length;
                    int vstart = vertGList.Count;
                    int[] trisOrig = brMeshData.trisRef;
                    int[] vClrTrisOrig = brMeshData.vClrTrisRef;
                    int[] vtClrTrisOrig = brMeshData.vtClrTrisRef;
                    int trisOrigLen = trisOrig.Length;
                    int vClrTrisOrigLen = vClrTrisOrig.Length;
                    int vtClrTrisOrigLen = vtClrTrisOrig.Length;
                    int[] trisP = new int[trisOrigLen];
                    int[] vClrTrisP = new int[vClrTrisOrigLen];
                    int[] vtClrTrisP = new int[vtClrTrisOrigLen];
                    
                    Color[] colorsOrig = brMeshData.colorsRef;
                    int colorsPLen = colorsOrig.Length;
                    Color[] colorsP = new Color[colorsPLen];
                    Color colorBr = brData.color;
                    for (int i = 0; i < vlenP; i++) {
                        vertsP[i] += brPos;
                    }
                    for (int i = 0; i < trisOrigLen; i++) {
                        trisP[i] = trisOrig[i] + vstart;
                    }
                    for (int i = 0; i < vClrTrisOrigLen; i++) {
                        vClrTrisP[i] = vClrTrisOrig[i] + vstart;
                    }
                    for (int i = 0; i < vtClrTrisOrigLen; i++) {
                        vtClrTrisP[i] = vtClrTrisOrig[i] + vstart;
                    }

                    List<Mesh> gridList = new List<Mesh>();
                    gridList.AddRange(brMeshData.gridMeshes_X);
                    gridList.AddRange(brMeshData.gridMeshes_D);
                    gridList.AddRange(brMeshData.gridMeshes_U);
                    gridList.AddRange(brMeshData.gridMeshes_B);
                    int gCount = gridList.Count;
                    bool hasGridBrickSub = false;
                    for (int i = 0; i < gCount; i++) {
                        Mesh gridPlane = gridList[i];
                        Bounds gridBnds = gridPlane.bounds;
                        Bounds gbOffsetPos = new Bounds(gridBnds.center + brPos, gridBnds.size + new Vector3(0.01f, 0.01f, 0.01f));
                        if (gbOffsetPos.Contains(hitpoint)) {
                            foundBrick = true;
                            hasGridBrickSub = true;
                            foundIndex = k;
                            break;
                        }
                    }
                    // Only a brick whose own grid meshes contain hitPoint takes newColor. Once
                    // foundBrick is set by an earlier brick, later bricks still keep their own
                    // colour.
                    if (hasGridBrickSub) {
                        for (int i = 0; i < colorsPLen; i++) {
                            if (colorsOrig[i] == new Color(1f, 1f, 1f, 1f)) {
                                colorsP[i] = newColor;
                            } else {
                                colorsP[i] = colorsOrig[i];
                            }
                        }
                    } else {
                        for (int i = 0; i < colorsPLen; i++) {
                            if (colorsOrig[i] == new Color(1f, 1f, 1f, 1f)) {
                                colorsP[i] = colorBr;
                            } else {
                                colorsP[i] = colorsOrig[i];
                            }
                        }
                    }
                    // The submesh is chosen from the new colours. Repainting a brick with a colour
                    // whose alpha is below 1 therefore moves that brick's trisRef triangles to
                    // submesh 1.
                    if (colorsP[0].a < 1) {
                        trisVClrGList.AddRange(trisP);
                    } else {
                        trisGList.AddRange(trisP);
                    }
                    trisGList.AddRange(vClrTrisP);
                    trisVClrGList.AddRange(vtClrTrisP);
                    vertGList.AddRange(vertsP);
                    uvGList.AddRange(renderMesh.uv);
                    tanGList.AddRange(renderMesh.tangents);
                    colorGList.AddRange(colorsP);
                }
                // The mesh is only rewritten when a brick matched.
                if (foundBrick) {
                    Vector3[] vertNews = vertGList.ToArray();
                    Vector2[] uvsNew = uvGList.ToArray();
                    int[] trisNew = trisGList.ToArray();
                    int[] trisVClrNew = trisVClrGList.ToArray();
                    Vector4[] tanNew = tanGList.ToArray();
                    Color[] colorNews = colorGList.ToArray();
                    Mesh editedMesh = brmhClass.meshGOobj.GetComponent<MeshFilter>().mesh;
                    editedMesh.Clear();
                    editedMesh.subMeshCount = 2;
                    editedMesh.vertices = vertNews;
                    editedMesh.uv = uvsNew;
                    editedMesh.SetTriangles(trisNew, 0);
                    editedMesh.SetTriangles(trisVClrNew, 1);
                    editedMesh.colors = colorNews;
                    editedMesh.RecalculateNormals();
                    editedMesh.RecalculateBounds();
                    editedMesh.tangents = tanNew;
                    brmhClass.meshGOobj.GetComponent<MeshFilter>().mesh = editedMesh;
                    // The stored colour is updated so the next rebuild in RemoveBrick or
                    // RepaintBrick re-emits the new colour.
                    brList[foundIndex].brData.color = newColor;
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Node of the mesh tree. Only nodes of leaf size get bricks and meshGOobj. meshGOobj is the
    /// build-mesh GameObject that new bricks are merged into. meshes records the render mesh of
    /// each build-mesh GameObject created for the node, including ones later replaced. subNodes
    /// uses the same 8-child order as BrGrid.
    /// </summary>
    public class BrMesh {
        public Bounds bounds;
        public BrMesh[] subNodes;
        public List<Mesh> meshes;
        public List<BrickRef> bricks;
        public GameObject meshGOobj;
    }
    /// <summary>
    /// Places brick into the leaf containing brBnds.center, starting at brmhClass, whose min corner
    /// is minPos and size is rs, and merges the brick's render and collision geometry there. The
    /// centre is tested with IsGreaterOrEqual against min but IsLesser against max. Children are
    /// created on the way down. Returns true once a leaf accepts the brick, and false when the
    /// centre is outside this node.
    /// </summary>
    public bool AddToMeshTree(GameObject brick, BrMesh brmhClass, Bounds brBnds, Vector3 minPos, Vector3 rs) {

        // Missing nodes and nodes smaller than a leaf reject the brick.
        if (rs.y < minMeshNodeSize.y || brmhClass == null) {
            return false;
        }
        Bounds comBnds = brmhClass.bounds;
        Vector3 cmpPos = brBnds.center;
        
        if (cmpPos.IsGreaterOrEqual(comBnds.min) && cmpPos.IsLesser(comBnds.max)) {
            // Larger than a leaf, so the node is split. Example from the default root (32, 6.4,
            // 32): its children are (16, 3.2, 16), equal to minMeshNodeSize, so they act as leaves
            // in the next call.
            if (rs.y > minMeshNodeSize.y) {
                Vector3 newsize = new Vector3(rs.x / 2, rs.y / 2, rs.z / 2);
                Vector3 halfSize = new Vector3(rs.x / 4, rs.y / 4, rs.z / 4);
                float[] xArr = new float[] { 0f, 0f, newsize.x, newsize.x, 0f, 0f, newsize.x, newsize.x };
                float[] yArr = new float[] { 0f, 0f, 0f, 0f, newsize.y, newsize.y, newsize.y, newsize.y };
                float[] zArr = new float[] { 0f, newsize.z, 0f, newsize.z, 0f, newsize.z, 0f, newsize.z };
                if (brmhClass.subNodes == null || brmhClass.subNodes.Length == 0) {
                    brmhClass.subNodes = new BrMesh[8];
                }
                for (int i = 0; i < 8; i++) {
                    Vector3 cMin = new Vector3(xArr[i], yArr[i], zArr[i]);
                    Vector3 currentMin = minPos + cMin;
                    if (brmhClass.subNodes[i] == null) {
                        brmhClass.subNodes[i] = new BrMesh();
                        brmhClass.subNodes[i].meshes = new List<Mesh>();
                    }
                    // Bounds are set only while still zero, so existing children, including those
                    // carried over by EnlargeMeshTree, keep theirs.
                    if (brmhClass.subNodes[i].bounds.size == new Vector3(0, 0, 0)) {
                        brmhClass.subNodes[i].bounds = new Bounds(currentMin + halfSize, newsize);
                    }
                    // The first child that accepts the brick ends the loop, so a brick goes into
                    // one leaf only.
                    bool brSuccess = AddToMeshTree(brick, brmhClass.subNodes[i], brBnds, currentMin, newsize);
                    if (brSuccess) {
                        return true;
                    }
                }
            } else {
                GameObject brMeshGO = null;
                Mesh vertBrick = brick.GetComponent<MeshFilter>().mesh;
                int lenBrick = vertBrick.vertices.Length;
                int mshLen = 0;
                if (brmhClass.meshGOobj != null) {
                    Mesh vertOct = brmhClass.meshGOobj.GetComponent<MeshFilter>().mesh;
                    mshLen = vertOct.vertices.Length;
                }
                // A new build-mesh GameObject is started when none exists or when this brick's
                // render vertices would bring the total to 65535 or more, keeping each merged mesh
                // within 16-bit indices. The earlier GameObject stays in the scene, and later
                // bricks in this leaf go to the new one.
                if (brmhClass.meshGOobj == null || mshLen + lenBrick >= 65535) {
                    brMeshGO = CreateBuildMesh();
                    brmhClass.meshGOobj = brMeshGO;
                    brmhClass.meshes.Add(brMeshGO.GetComponent<MeshFilter>().mesh);
                } else {
                    brMeshGO = brmhClass.meshGOobj;
                }
                if (brmhClass.bricks == null) {
                    brmhClass.bricks = new List<BrickRef>();
                }
                // The stored copy is taken before AddBrick changes Building.brData.brickID and
                // brApp.
                BrickData bdRef = brick.GetComponent<BrickData>();
                BrickMeshData[] bmdRef = brick.GetComponents<BrickMeshData>();
                BrickRef brRef = AddRefData(bdRef, bmdRef);
                brmhClass.bricks.Add(brRef);
                // Render geometry and collision geometry are merged separately into the same
                // GameObject.
                AddBrick(brick, brMeshGO);
                AddBrCol(brick, brMeshGO);
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Applies the same doubling scheme as EnlargeBrGTree to the mesh tree, giving each new node an
    /// empty meshes list so AddToMeshTree can add to it. Example: the default root (32, 6.4, 32)
    /// becomes (64, 12.8, 64), with children of (32, 6.4, 32) and grandchild slots of (16, 3.2,
    /// 16). The old root's (16, 3.2, 16) children move into the slots whose min and max match
    /// exactly.
    /// </summary>
    public void EnlargeMeshTree(Vector3 brPos, Vector3 sizeMh) {
        Vector3 newMaxSize = Octree_Mesh.bounds.size;
        Vector3 maxBrPos = Octree_Mesh.bounds.max;
        Vector3 brAppPos = new Vector3(Mathf.Abs(brPos.x) + sizeMh.x, Mathf.Abs(brPos.y) + sizeMh.y, Mathf.Abs(brPos.z) + sizeMh.z);
        BrMesh newTree = Octree_Mesh;
        if (newMaxSize == new Vector3(0.5f, 0.2f, 0.5f)) {
            return;
        }
        // brAppPos and maxBrPos are compared as in EnlargeBrGTree, with the same 100-pass limit.
        for (int i = 0; i < 100 && brAppPos.IsCompGreater(maxBrPos); i++) {
            newMaxSize *= 2;
            maxBrPos *= 2;
            Vector3 newsize = newMaxSize / 2;
            Vector3 halfSize = newMaxSize / 4;
            Vector3 eighthSize = newMaxSize / 8;
            float[] xArray = new float[] { -newsize.x, -newsize.x, 0f, 0f, -newsize.x, -newsize.x, 0f, 0f };
            float[] yArray = new float[] { -newsize.y, -newsize.y, -newsize.y, -newsize.y, 0f, 0f, 0f, 0f };
            float[] zArray = new float[] { -newsize.z, 0f, -newsize.z, 0f, -newsize.z, 0f, -newsize.z, 0f };
            float[] xArr = new float[] { 0f, 0f, halfSize.x, halfSize.x, 0f, 0f, halfSize.x, halfSize.x };
            float[] yArr = new float[] { 0f, 0f, 0f, 0f, halfSize.y, halfSize.y, halfSize.y, halfSize.y };
            float[] zArr = new float[] { 0f, halfSize.z, 0f, halfSize.z, 0f, halfSize.z, 0f, halfSize.z };

            // The new root's centre is at half its height, so its floor stays at y = 0.
            Vector3 centerOffset = new Vector3(0, newMaxSize.y / 2, 0);
            Bounds pBounds = new Bounds(centerOffset, newMaxSize);
            BrMesh brmhClass = new BrMesh();
            brmhClass.subNodes = new BrMesh[8];
            brmhClass.bounds = pBounds;
            brmhClass.meshes = new List<Mesh>();
            for (int n = 0; n < 8; n++) {
                //distances from center
                Vector3 subMin = new Vector3(xArray[n], yArray[n], zArray[n]);
                Bounds bounds = new Bounds(centerOffset + subMin + halfSize, newsize);
                brmhClass.subNodes[n] = new BrMesh();
                brmhClass.subNodes[n].subNodes = new BrMesh[8];
                brmhClass.subNodes[n].bounds = bounds;
                brmhClass.subNodes[n].meshes = new List<Mesh>();
                for (int i1 = 0; i1 < 8; i1++) {
                    //distances within octree
                    Vector3 nextSubMin = new Vector3(xArr[i1], yArr[i1], zArr[i1]);
                    Bounds nextBounds = new Bounds(centerOffset + subMin + nextSubMin + eighthSize, halfSize);
                    for (int j = 0; newTree.subNodes != null && j < newTree.subNodes.Length && j < 8; j++) {
                        if (newTree.subNodes[j] != null) {
                            bool minComp = nextBounds.min == newTree.subNodes[j].bounds.min;
                            bool maxComp = nextBounds.max == newTree.subNodes[j].bounds.max;
                            if (minComp && maxComp) {
                                brmhClass.subNodes[n].subNodes[i1] = newTree.subNodes[j];
                                break;
                            }
                        }
                    }
                }
            }
            newTree = brmhClass;
        }
        Octree_Mesh = newTree;
    }
    /// <summary>
    /// Creates an empty build-mesh GameObject under this component's transform, tagged BuildMeshGO
    /// and marked static. Its render mesh has two submeshes to match brMatArray, and its collider
    /// gets a separate new mesh, so edits to one never reach the other.
    /// </summary>
    private GameObject CreateBuildMesh() {
        GameObject brMeshGO = new GameObject("Build Mesh GO");
        brMeshGO.tag = "BuildMeshGO";
        brMeshGO.isStatic = true;
        brMeshGO.transform.parent = this.transform;
        MeshFilter mf = brMeshGO.AddComponent<MeshFilter>();
        MeshCollider mc = brMeshGO.AddComponent<MeshCollider>();
        MeshRenderer mr = brMeshGO.AddComponent<MeshRenderer>();
        Mesh cMesh = new Mesh();
        cMesh.subMeshCount = 2;
        mf.mesh = cMesh;
        mr.materials = brMatArray;
        mc.sharedMesh = new Mesh();
        return brMeshGO;
    }
    /// <summary>
    /// Appends the brick's render mesh to the build mesh. It reads the current arrays, adds the
    /// brick's vertices moved to brick.transform.position and its submesh 0 and 1 indices shifted
    /// by the old vertex count, then writes everything back. The rotation comes from
    /// Building.brData.rotationID, and the colours are the render mesh's own, with no white
    /// substitution. Afterwards the current brApp goes to Building.brData.brickID, and brApp and
    /// brCount are raised.
    /// </summary>
    private void AddBrick(GameObject brick, GameObject buildMeshGO) {
        if (brick == null) {
            return;
        }
        List<Vector3> vertList = new List<Vector3>();
        List<Vector2> uvList = new List<Vector2>();
        List<int> trisList = new List<int>();
        List<int> trisVClrList = new List<int>();
        List<Color> colorList = new List<Color>();
        List<Vector4> tanList = new List<Vector4>();

        MeshFilter editedMF = buildMeshGO.GetComponent<MeshFilter>();
        Mesh editedMesh = editedMF.sharedMesh;
        Vector3[] editedVerts = editedMesh.vertices;
        Vector2[] editedUvs = editedMesh.uv;
        int[] editedTris = editedMesh.GetTriangles(0);
        int[] editedTrisVClr = editedMesh.GetTriangles(1);
        Color[] editedColors = editedMesh.colors;
        Vector4[] editedTangs = editedMesh.tangents;
        // orignLen is the shift for this brick's indices. Example: with 48 vertices already in the
        // build mesh, the brick's index 3 becomes 51.
        int orignLen = editedVerts.Length;
        vertList.AddRange(editedVerts);
        uvList.AddRange(editedUvs);
        trisList.AddRange(editedTris);
        trisVClrList.AddRange(editedTrisVClr);
        colorList.AddRange(editedColors);
        tanList.AddRange(editedTangs);

        Vector3 brickMove = brick.transform.position;
        BrickMeshData[] brCollArr = brick.GetComponents<BrickMeshData>();
        int rotNum = this.Building.brData.rotationID;
        Mesh brMesh = brCollArr[rotNum].renderMesh;

        Vector3[] brVertsOrg = brMesh.vertices;
        Vector2[] brUvsOrg = brMesh.uv;
        int[] brTrisOrg = brMesh.GetTriangles(0);
        int[] brTrisVClrOrg = brMesh.GetTriangles(1);
        Color[] brColorsOrg = brMesh.colors;
        Vector4[] brTangsOrg = brMesh.tangents;
        int vertsOrgLen = brVertsOrg.Length;
        int trisOrgLen = brTrisOrg.Length;
        int trisVClrOrgLen = brTrisVClrOrg.Length;

        // Moves the brick's vertices by its world position into the build mesh's coordinates.
        for (int i = 0; i < vertsOrgLen; i++) {
            brVertsOrg[i] += brickMove;
        }
        for (int i = 0; i < trisOrgLen; i++) {
            brTrisOrg[i] += orignLen;
        }
        for (int i = 0; i < trisVClrOrgLen; i++) {
            brTrisVClrOrg[i] += orignLen;
        }
        vertList.AddRange(brVertsOrg);
        uvList.AddRange(brUvsOrg);
        trisList.AddRange(brTrisOrg);
        trisVClrList.AddRange(brTrisVClrOrg);
        colorList.AddRange(brColorsOrg);
        tanList.AddRange(brTangsOrg);

        Vector3[] vertNews = vertList.ToArray();
        Vector2[] uvsNew = uvList.ToArray();
        int[] trisNew = trisList.ToArray();
        int[] trisVClrNew = trisVClrList.ToArray();
        Color[] colorNews = colorList.ToArray();
        Vector4[] tanNew = tanList.ToArray();
        // The mesh is cleared before the longer arrays are assigned. subMeshCount is set again
        // before SetTriangles writes submesh 1.
        editedMF.sharedMesh.Clear();
        editedMesh.subMeshCount = 2;
        editedMesh.vertices = vertNews;
        editedMesh.uv = uvsNew;
        editedMesh.SetTriangles(trisNew, 0);
        editedMesh.SetTriangles(trisVClrNew, 1);
        editedMesh.colors = colorNews;
        editedMesh.RecalculateNormals();
        editedMesh.RecalculateBounds();
        editedMesh.tangents = tanNew;
        editedMF.sharedMesh = editedMesh;

        // Takes place only after the mesh has been written, so the ID handed out matches the brick
        // just merged.
        this.Building.brData.brickID = brApp;
        brApp++;
        brCount++;
        GUIs.UpdateBrCount(brCount);
    }
    /// <summary>
    /// Appends the brick's collider mesh, moved to brick.transform.position, to the build mesh's
    /// collider mesh. The new triangle indices are shifted by the old vertex count, the same way
    /// AddBrick shifts render indices.
    /// </summary>
    private void AddBrCol(GameObject brick, GameObject buildMeshGO) {
        if (brick == null) {
            return;
        }
        Mesh wholeCombMesh = buildMeshGO.GetComponent<MeshCollider>().sharedMesh;
        Mesh newMesh = brick.GetComponent<MeshCollider>().sharedMesh;
        int lenNMesh = newMesh.vertices.Length;
        int lenNMeshTri = newMesh.triangles.Length;
        Vector3 brickMove = brick.transform.position;

        Vector3[] verts = wholeCombMesh.vertices;
        int[] tris = wholeCombMesh.triangles;
        int vertsLen = verts.Length;
        // Initializing new Vector3 & int lists
        List<Vector3> vertsNewList = new List<Vector3>();
        List<int> trisNewList = new List<int>();

        // Copying original vertices and triangles to new lists
        vertsNewList.AddRange(verts);
        trisNewList.AddRange(tris);

        // Adding new mesh
        for (int i = 0; i < lenNMesh; i++) {
            // Example: with 100 collider vertices already present, the brick's triangle index 0
            // becomes 100.
            vertsNewList.Add(newMesh.vertices[i] + brickMove);
        }
        for (int i = 0; i < lenNMeshTri; i++) {
            trisNewList.Add(newMesh.triangles[i] + vertsLen);
        }
        Vector3[] vertNews = vertsNewList.ToArray();
        int[] trisNews = trisNewList.ToArray();
        // Resetting the vertex count to 0, then assigning new values;
        // Basic law: Assigning vertex count must come before tris
        wholeCombMesh.Clear();
        wholeCombMesh.vertices = vertNews;
        wholeCombMesh.triangles = trisNews;


        // Assign to and refresh the MeshCollider of the target build mesh
        MeshCollider buildMeshMC = buildMeshGO.GetComponent<MeshCollider>();
        // Setting sharedMesh to null, reassigning it and toggling enabled makes the MeshCollider
        // rebuild from the edited mesh.
        buildMeshMC.sharedMesh = null;
        buildMeshMC.sharedMesh = wholeCombMesh;
        buildMeshMC.enabled = false;
        buildMeshMC.enabled = true;
    }
    /// <summary>
    /// Destroys each PhysicsBrick-tagged object more than 20 seconds past its BrickData.spawnTime,
    /// lowering brCount and updating GUIs for each one. Every object with that tag needs a
    /// BrickData component. Because this runs each FixedUpdate, a clone lasts about 20 seconds of
    /// level time.
    /// </summary>
    private void ClearPhysicsObjs() {
        GameObject[] physicsObjs = GameObject.FindGameObjectsWithTag("PhysicsBrick");
        foreach (GameObject physObj in physicsObjs) {
            BrickData bd = physObj.GetComponent<BrickData>();
            // Time.timeSinceLevelLoad is the same clock RemoveBrick uses to stamp spawnTime, so
            // the age is measured consistently.
            if (Time.timeSinceLevelLoad - bd.spawnTime > 20) {
                Destroy(physObj);
                brCount--;
                GUIs.UpdateBrCount(brCount);
            }
        }
    }
    /// <summary>
    /// Untags every grid cell that brBnds fully covers. It uses the same shrunken-bounds
    /// intersection and coverage tests as AddToBrGridTree. A cleared cell gets brickID -1, an empty
    /// gridT and zero-size brBounds, which CheckRelCondition and GetBrick treat as free. Missing
    /// children are not created here: a null child ends that branch, and only an empty 8-slot array
    /// is allocated where none existed.
    /// </summary>
    public void RemoveFromBrGridTree(BrGrid brgdClass, Bounds brBnds, Vector3 minPos, Vector3 rs) {
        if (rs.y < 0.2f || brgdClass == null) {
            return;
        }
        Bounds margin = new Bounds(brBnds.center, brBnds.size - new Vector3(0.1f, 0.1f, 0.1f));
        if (brgdClass.bounds.Intersects(margin)) {
            // Fully covered: the cell is reset at this level and its children are not visited.
            if (brBnds.min.IsLesserOrEqual(brgdClass.bounds.min) && brBnds.max.IsGreaterOrEqual(brgdClass.bounds.max)) {
                brgdClass.brickID = -1;
                brgdClass.gridT = string.Empty;
                brgdClass.brBounds = new Bounds();
            } else if (rs.y > 0.2f) {
                if (brgdClass.subNodes == null || brgdClass.subNodes.Length == 0) {
                    brgdClass.subNodes = new BrGrid[8];
                }
                Vector3 newsize = new Vector3(rs.x / 2, rs.y / 2, rs.z / 2);
                float[] xArr = new float[] { 0f, 0f, newsize.x, newsize.x, 0f, 0f, newsize.x, newsize.x };
                float[] yArr = new float[] { 0f, 0f, 0f, 0f, newsize.y, newsize.y, newsize.y, newsize.y };
                float[] zArr = new float[] { 0f, newsize.z, 0f, newsize.z, 0f, newsize.z, 0f, newsize.z };

                for (int i = 0; i < 8; i++) {
                    Vector3 currentMin = new Vector3(xArr[i], yArr[i], zArr[i]) + minPos;
                    // The child's min corner and half size are passed down, keeping minPos and rs
                    // matched to the node visited.
                    RemoveFromBrGridTree(brgdClass.subNodes[i], brBnds, currentMin, newsize);
                }
            }
        }
    }
}
