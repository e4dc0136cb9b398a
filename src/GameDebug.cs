/*
 * Debug helpers. DrawCube outlines an axis-aligned box in the scene view with a colour chosen by a
 * depth level. CreateCube spawns a real cube primitive with the shared material, tagged so it can
 * be found later.
 */
using UnityEngine;

public class GameDebug : MonoBehaviour {
    public Material mat; 

    /// <summary>
    /// s and e are opposite corners. The twelve lines are the four bottom edges at s.y, the four
    /// top edges at e.y and the four verticals. currDepth indexes a ten-colour table, so 0 and 9
    /// both give white and any value outside 0 to 9 throws. A dur of 0 shows the lines for one
    /// frame.
    /// </summary>
    public void DrawCube(Vector3 s, Vector3 e, int currDepth, float dur = 0f) {
        Color[] col = new Color[] {Color.white, Color.red, Color.blue,
                                   Color.green, Color.yellow, Color.magenta,
                                   Color.cyan, Color.grey, Color.black,
                                   Color.white};
        Color currCol = col[currDepth];

        Debug.DrawLine(new Vector3(s.x, s.y, s.z), new Vector3(e.x, s.y, s.z), currCol, dur);
        Debug.DrawLine(new Vector3(s.x, s.y, e.z), new Vector3(e.x, s.y, e.z), currCol, dur);
        Debug.DrawLine(new Vector3(s.x, s.y, s.z), new Vector3(s.x, s.y, e.z), currCol, dur);
        Debug.DrawLine(new Vector3(e.x, s.y, s.z), new Vector3(e.x, s.y, e.z), currCol, dur);

        Debug.DrawLine(new Vector3(s.x, e.y, s.z), new Vector3(e.x, e.y, s.z), currCol, dur);
        Debug.DrawLine(new Vector3(s.x, e.y, e.z), new Vector3(e.x, e.y, e.z), currCol, dur);
        Debug.DrawLine(new Vector3(s.x, e.y, s.z), new Vector3(s.x, e.y, e.z), currCol, dur);
        Debug.DrawLine(new Vector3(e.x, e.y, s.z), new Vector3(e.x, e.y, e.z), currCol, dur);

        Debug.DrawLine(new Vector3(s.x, s.y, s.z), new Vector3(s.x, e.y, s.z), currCol, dur);
        Debug.DrawLine(new Vector3(s.x, s.y, e.z), new Vector3(s.x, e.y, e.z), currCol, dur);
        Debug.DrawLine(new Vector3(e.x, s.y, s.z), new Vector3(e.x, e.y, s.z), currCol, dur);
        Debug.DrawLine(new Vector3(e.x, s.y, e.z), new Vector3(e.x, e.y, e.z), currCol, dur);
    }

    public void CreateCube(Vector3 pos, float rs) {
        GameObject voxel = GameObject.CreatePrimitive(PrimitiveType.Cube);
        voxel.transform.position = pos;
        // The unit cube primitive scaled by rs gives a cube rs wide on each side, centred on pos.
        // The "CubeObj" tag must exist in the project's tags.
        voxel.transform.localScale = new Vector3(rs, rs, rs);
        voxel.GetComponent<Renderer>().material = mat;
        voxel.tag = "CubeObj";
        voxel.name = "Cube";
    }
}
