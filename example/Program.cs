using System;
using UnityEngine;

// Plays Unity's part for a short fixed session: builds the scene, runs the frames, and does what a
// player would, printing what each step left.
Scene scene = new Scene();
FloorGen floor = scene.floor;
OctreeStruct octree = scene.octree;
GUIs guis = scene.guis;

Host.Frame();
Mesh floorMesh = GameObject.Find("FloorMeshGO").GetComponent<MeshFilter>().mesh;
Console.WriteLine($"Start: floor {floorMesh.vertices.Length} vertices (one tile), cursor {Cursor.lockState}, visible {Cursor.visible}, error icon {guis.brErrorIcon.material.mainTexture.name}");
// Runs 0.02-second frames until time has moved 0.2 further, about ten frames.
Host.Frames(0.2f);
Console.WriteLine($"Floor grown ring by ring to chRad {floor.chRad}: {floorMesh.vertices.Length} vertices");
Host.Press("f2");
Host.Frames(0.2f);
Console.WriteLine($"F2: chRad {floor.chRad}, floor {floorMesh.vertices.Length} vertices");
Host.Press("f1");
Host.Frame();
Console.WriteLine($"F1: chRad {floor.chRad}, floor {floorMesh.vertices.Length} vertices");

Host.Hold("Take Screenshot");
Host.Frame();
Console.WriteLine($"Take Screenshot held: canvas shown {scene.canvas.activeSelf}");
Host.Frames(0.6f);
Console.WriteLine($"Screenshot done: canvas shown {scene.canvas.activeSelf}");

guis.ToggleWindow("PaintSelector");
Console.WriteLine($"PaintSelector opened: window {scene.paintWindow.activeSelf}, cursor {Cursor.lockState}, visible {Cursor.visible}, raycasting {scene.building.allowRaycasting}");
guis.sldrRed.value = 0.2f;
guis.sldrGreen.value = 0.4f;
guis.sldrBlue.value = 0.9f;
guis.sldrAlpha.value = 1f;
guis.ColorUpdate();
Console.WriteLine($"Sliders moved: preview {guis.colorPrev.color}, held brick {scene.brick.GetComponent<MeshFilter>().mesh.colors[0]}");
guis.ToggleWindow("PaintSelector");
Console.WriteLine($"PaintSelector closed: window {scene.paintWindow.activeSelf}, cursor {Cursor.lockState}, raycasting {scene.building.allowRaycasting}");

Color chosen = guis.colorPrev.color;
// Place returns CheckBrGrid's answer: 0 means the brick went into both trees, and any other value
// adds nothing and starts SetBrError.
Console.WriteLine($"Brick on the ground: CheckBrGrid {scene.Place(new Vector3(0, 0, 0), chosen)}, label \"{guis.brCountText.text}\", merged mesh {Scene.BuildMesh().vertices.Length} vertices");
// The brick is 0.6 high, so y 0.6 sets this one directly on the first, meeting it at a face.
Console.WriteLine($"Brick stacked on it: CheckBrGrid {scene.Place(new Vector3(0, 0.6f, 0), Color.red)}, label \"{guis.brCountText.text}\", merged mesh {Scene.BuildMesh().vertices.Length} vertices");
Console.WriteLine($"Brick where the first stands: CheckBrGrid {scene.Place(new Vector3(0, 0, 0), Color.red)}, error icon {guis.brErrorIcon.material.mainTexture.name}");
// About 55 frames, so any coroutine wait shorter than 1.1 seconds has been resumed before the icon
// is read again.
Host.Frames(1.1f);
Console.WriteLine($"A second later: error icon {guis.brErrorIcon.material.mainTexture.name}");

// Inside the lower brick: x and z lie within -0.5 to 0.5, and y 0.3 within 0 to 0.6.
Vector3 lowerHit = new Vector3(0.25f, 0.3f, 0.25f);
octree.RepaintBrick(octree.Octree_Mesh, lowerHit, Color.green, octree.GetBrick(octree.Octree, lowerHit));
Color[] colors = Scene.BuildMesh().colors;
Console.WriteLine($"Lower brick repainted: lower {colors[0]}, upper {colors[8]}");

Vector3 upperHit = new Vector3(0.25f, 0.9f, 0.25f);
octree.RemoveBrick(octree.Octree_Mesh, new Vector3(0, 0, 50), upperHit, octree.GetBrick(octree.Octree, upperHit));
// Index 0 takes the first active object tagged PhysicsBrick; an empty result would throw here.
GameObject loose = GameObject.FindGameObjectsWithTag("PhysicsBrick")[0];
Console.WriteLine($"Upper brick knocked loose: merged mesh {Scene.BuildMesh().vertices.Length} vertices, \"{loose.name}\" under {loose.transform.parent.gameObject.name}, mass {loose.GetComponent<Rigidbody>().mass}, force {loose.GetComponent<Rigidbody>().force}");
Host.Frames(21);
Console.WriteLine($"21 seconds later: physics bricks {GameObject.FindGameObjectsWithTag("PhysicsBrick").Length}, label \"{guis.brCountText.text}\"");

// The loop runs frames until some Update calls Application.Quit, and it never ends if none does.
Host.Press("escape");
while (!Application.isQuitting) {
    Host.Frame();
}
Console.WriteLine("Escape: application quit");
