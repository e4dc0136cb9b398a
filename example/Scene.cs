using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's scene, built in code as Unity would load it, with the inspector fields filled in.
/// Textures and materials are blank placeholders. The player holds one brick, made as the brick
/// prefab would hold it; Place builds with it as the player's building does in the full game.
/// </summary>
public class Scene {
    public readonly GameObject player, canvas, paintWindow, brick;
    public readonly Building building;
    public readonly GameDebug gameDebug;
    public readonly GUIs guis;
    public readonly OctreeStruct octree;
    public readonly FloorGen floor;
    static readonly string[] gridTypes = { "X", "D", "U", "B" };

    public Scene() {
        Host.Reset();
        new GameObject("MapObjects");
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        floor = camera.AddComponent<FloorGen>();
        floor.mat_Floor = new Material { name = "mat_Floor" };
        player = new GameObject("Player");
        player.AddComponent<FirstPersonController_Mod>();

        GameObject scripts = new GameObject("Scripts");
        building = scripts.AddComponent<Building>();
        gameDebug = scripts.AddComponent<GameDebug>();
        guis = scripts.AddComponent<GUIs>();
        octree = scripts.AddComponent<OctreeStruct>();
        building.player = player;
        building.objsToRemove = new GameObject("objsToRemove");
        gameDebug.mat = new Material { name = "debugMat" };
        octree.brMatArray = new[] { new Material { name = "brMat0" }, new Material { name = "brMat1" } };

        canvas = new GameObject("Canvas");
        guis.canvas = canvas;
        guis.brErrTexArray = Textures("brErrTex", 5);
        guis.buildModeTexArray = Textures("buildModeTex", 2);
        guis.shiftTexArray = Textures("shiftTex", 3);
        guis.brErrorIcon = Icon("brErrorIcon");
        guis.buildModeIcon = Icon("buildModeIcon");
        guis.shiftIcon = Icon("shiftIcon");
        guis.brCountText = OnCanvas("brCountText").AddComponent<Text>();
        paintWindow = OnCanvas("PaintSelector");
        guis.Wndw_PaintSelect = paintWindow;
        guis.colorPrev = paintWindow.AddComponent<Image>();
        guis.sldrRed = paintWindow.AddComponent<Slider>();
        guis.sldrGreen = paintWindow.AddComponent<Slider>();
        guis.sldrBlue = paintWindow.AddComponent<Slider>();
        guis.sldrAlpha = paintWindow.AddComponent<Slider>();
        guis.randColor = paintWindow.AddComponent<Toggle>();
        paintWindow.SetActive(false);

        brick = MakeBrick();
        building.brick = brick;
        building.brData = brick.GetComponent<BrickData>();
    }

    static Texture2D[] Textures(string name, int count) {
        Texture2D[] textures = new Texture2D[count];
        for (int i = 0; i < count; i++) {
            textures[i] = new Texture2D { name = name + i };
        }
        return textures;
    }

    GameObject OnCanvas(string name) {
        GameObject hud = new GameObject(name);
        hud.transform.parent = canvas.transform;
        return hud;
    }

    Image Icon(string name) {
        Image icon = OnCanvas(name).AddComponent<Image>();
        icon.material = new Material { name = name };
        return icon;
    }

    /// <summary>
    /// A plain box mesh from min to max: 8 vertices, 12 triangles, all white.
    /// </summary>
    public static Mesh Box(Vector3 min, Vector3 max) {
        Mesh mesh = new Mesh();
        Vector3[] vertices = new Vector3[8];
        for (int i = 0; i < 8; i++) {
            vertices[i] = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
        }
        mesh.vertices = vertices;
        mesh.uv = new Vector2[8];
        mesh.colors = new[] { Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white };
        mesh.tangents = new Vector4[8];
        mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
        return mesh;
    }

    /// <summary>
    /// A 1 x 0.6 x 1 brick, three cell layers high: bottom "D", middle "X", top "U". Its four
    /// rotations share the same box meshes.
    /// </summary>
    static GameObject MakeBrick() {
        GameObject brick = new GameObject("Brick");
        BrickData data = brick.AddComponent<BrickData>();
        data.refBrick = brick;
        data.mass = 2;
        data.sizeM = new Vector3(1, 0.6f, 1);
        data.color = Color.white;
        Mesh render = Box(new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0.6f, 0.5f));
        Mesh collision = Box(new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0.6f, 0.5f));
        for (int n = 0; n < 4; n++) {
            BrickMeshData meshData = brick.AddComponent<BrickMeshData>();
            meshData.brName = "Brick 2x2";
            meshData.renderMesh = render;
            meshData.colorsRef = render.colors;
            meshData.trisRef = render.triangles;
            meshData.vClrTrisRef = new int[0];
            meshData.vtClrTrisRef = new int[0];
            meshData.collisionMesh = collision;
            meshData.boundsMesh = Box(new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0.6f, 0.5f));
            meshData.gridMeshes_D = new[] { Box(new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0.2f, 0.5f)) };
            meshData.gridMeshes_X = new[] { Box(new Vector3(-0.5f, 0.2f, -0.5f), new Vector3(0.5f, 0.4f, 0.5f)) };
            meshData.gridMeshes_U = new[] { Box(new Vector3(-0.5f, 0.4f, -0.5f), new Vector3(0.5f, 0.6f, 0.5f)) };
            meshData.gridMeshes_B = new Mesh[0];
            meshData.sizeM = data.sizeM;
        }
        render.subMeshCount = 2;
        brick.AddComponent<MeshFilter>().mesh = render;
        brick.AddComponent<MeshCollider>().sharedMesh = collision;
        return brick;
    }

    /// <summary>
    /// Places the held brick at position in color, as the player's building does: CheckBrGrid,
    /// and on success EnlargeBrGTree, AddToBrGridTree for each grid mesh, EnlargeMeshTree and
    /// AddToMeshTree. A refusal flashes its error on the HUD. Returns CheckBrGrid's answer.
    /// </summary>
    public int Place(Vector3 position, Color color) {
        BrickData data = brick.GetComponent<BrickData>();
        building.brData = data;
        data.color = color;
        building.RecolorBrick(brick, color);
        brick.transform.position = position;
        data.position = position;
        BrickMeshData meshData = brick.GetComponents<BrickMeshData>()[data.rotationID];
        Mesh[][] grids = { meshData.gridMeshes_X, meshData.gridMeshes_D, meshData.gridMeshes_U, meshData.gridMeshes_B };
        int answer = octree.CheckBrGrid(grids, gridTypes, position);
        if (answer != 0) {
            guis.StartCoroutine(guis.SetBrError(answer));
            return answer;
        }
        octree.EnlargeBrGTree(position, data.sizeM);
        for (int n = 0; n < 4; n++) {
            foreach (Mesh grid in grids[n]) {
                octree.AddToBrGridTree(octree.Octree, At(grid, position), gridTypes[n], octree.Octree.bounds.min, octree.Octree.bounds.size);
            }
        }
        octree.EnlargeMeshTree(position, data.sizeM);
        octree.AddToMeshTree(brick, octree.Octree_Mesh, At(meshData.boundsMesh, position), octree.Octree_Mesh.bounds.min, octree.Octree_Mesh.bounds.size);
        return answer;
    }

    /// <summary>
    /// The bounds of mesh moved to position.
    /// </summary>
    public static Bounds At(Mesh mesh, Vector3 position) {
        return new Bounds(mesh.bounds.center + position, mesh.bounds.size);
    }

    /// <summary>
    /// The merged render mesh that the mesh tree's build objects show.
    /// </summary>
    public static Mesh BuildMesh() {
        return GameObject.Find("Build Mesh GO").GetComponent<MeshFilter>().mesh;
    }
}
