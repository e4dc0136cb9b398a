/*
 * Tests the debug helpers and post-processing attributes. One test checks the cube outline
 * recorded in Debug.lines, another the tagged cube spawned with the shared material. A third
 * checks that attribute constructor arguments can be read back through reflection from fields that
 * carry them.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

public class GameDebugTests {
    readonly Scene scene = new Scene();

    [Fact]
    public void DrawCubeDrawsTheTwelveEdgesInTheDepthColour() {
        // A depth of 3 gives green lines, and the last argument becomes each line's duration.
        scene.gameDebug.DrawCube(new Vector3(0, 0, 0), new Vector3(1, 2, 3), 3, 0.5f);
        var lines = UnityEngine.Debug.lines;
        // Edges are compared as start and end pairs, so twelve distinct pairs means no edge is
        // drawn twice in place of another.
        Assert.Equal(12, lines.Select(l => (l.start.ToString(), l.end.ToString())).Distinct().Count());
        Assert.All(lines, l => Assert.Equal((Color.green, 0.5f), (l.color, l.duration)));
        // Four edges along each axis, each spanning the box's full length on it.
        Assert.Equal(4, lines.Count(l => l.end - l.start == new Vector3(1, 0, 0)));
        Assert.Equal(4, lines.Count(l => l.end - l.start == new Vector3(0, 2, 0)));
        Assert.Equal(4, lines.Count(l => l.end - l.start == new Vector3(0, 0, 3)));
    }

    [Fact]
    public void CreateCubeSpawnsATaggedCubeOfTheGivenSize() {
        scene.gameDebug.CreateCube(new Vector3(1, 2, 3), 0.5f);
        // Single fails on zero or several cubes, so exactly one CubeObj must exist.
        GameObject cube = GameObject.FindGameObjectsWithTag("CubeObj").Single();
        Assert.Equal("Cube", cube.name);
        Assert.True(cube.transform.position == new Vector3(1, 2, 3) && cube.transform.localScale == new Vector3(0.5f, 0.5f, 0.5f));
        // The renderer shares the component's material instance rather than holding a copy.
        Assert.Same(scene.gameDebug.mat, cube.GetComponent<Renderer>().material);
    }

    /// <summary>
    /// The fields are never assigned; they exist only to carry one attribute each.
    /// </summary>
    class Settings {
        [GetSet("exposure")] public float exposure;
        [Min(0.5f)] public float radius;
        [Trackball("GetLiftValue")] public Vector4 lift;
        [TrackballGroup] public Vector4 wheels;
    }

    [Fact]
    public void PostProcessingAttributesAreReadBackFromFields() {
        // Reads one attribute type off the named Settings field, or null when it is absent.
        T On<T>(string field) where T : PropertyAttribute => typeof(Settings).GetField(field).GetCustomAttribute<T>();
        Assert.Equal(("exposure", false), (On<GetSetAttribute>("exposure").name, On<GetSetAttribute>("exposure").dirty));
        Assert.Equal(0.5f, On<MinAttribute>("radius").min);
        Assert.Equal("GetLiftValue", On<TrackballAttribute>("lift").method);
        Assert.NotNull(On<TrackballGroupAttribute>("wheels"));
    }
}
