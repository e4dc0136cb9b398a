/*
 * Tests the HUD component of a fresh Scene after one frame, naming each icon by the texture on its
 * material. Slider values are written directly and ColorUpdate is called by hand, because setting
 * them alone is not shown to recolour anything. Other tests check that toggling the paint window
 * switches the cursor, raycasting and mouse look together. They also check that the held
 * screenshot axis hides the canvas, writes a single timestamped jpg and restores the canvas, and
 * that escape quits.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GUIsTests {
    readonly Scene scene = new Scene();
    readonly GUIs guis;

    public GUIsTests() {
        // One frame runs before the component is read, so the start state asserted in the first
        // test already holds.
        Host.Frame();
        guis = scene.guis;
    }

    /// <summary>
    /// Icons are identified by texture name, for example "brErrTex4".
    /// </summary>
    static string Shown(Image icon) => icon.material.mainTexture.name;

    void Slide(float r, float g, float b, float a) {
        (guis.sldrRed.value, guis.sldrGreen.value, guis.sldrBlue.value, guis.sldrAlpha.value) = (r, g, b, a);
        // ColorUpdate reads all four sliders at once, so they are set together before it runs.
        guis.ColorUpdate();
    }

    [Fact]
    public void StartShowsTheFirstIconsAndLocksTheCursor() {
        Assert.Equal(("brErrTex4", "buildModeTex0", "shiftTex0"), (Shown(guis.brErrorIcon), Shown(guis.buildModeIcon), Shown(guis.shiftIcon)));
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
    }

    [Fact]
    public void SetBrErrorShowsTheErrorForOneSecond() {
        // The first texture swap happens on the StartCoroutine call itself, before any frame.
        // After 0.9 s the error still shows. By 1.1 s the icon is back to brErrTex4, the texture
        // Start showed, and stays enabled rather than hidden.
        guis.StartCoroutine(guis.SetBrError(2));
        Assert.Equal("brErrTex2", Shown(guis.brErrorIcon));
        Host.Frames(0.9f);
        Assert.Equal("brErrTex2", Shown(guis.brErrorIcon));
        Host.Frames(0.2f);
        Assert.Equal("brErrTex4", Shown(guis.brErrorIcon));
        Assert.True(guis.brErrorIcon.enabled);
    }

    [Fact]
    public void BuildModeAndShiftIconsShowTheirTextures() {
        // The flag maps inversely: false shows buildModeTex1 and true shows buildModeTex0. The
        // shift icon uses the number as its texture suffix.
        guis.SetBuildModeIcon(false);
        Assert.Equal("buildModeTex1", Shown(guis.buildModeIcon));
        guis.SetBuildModeIcon(true);
        Assert.Equal("buildModeTex0", Shown(guis.buildModeIcon));
        guis.SetShiftIcon(2);
        Assert.Equal("shiftTex2", Shown(guis.shiftIcon));
    }

    [Fact]
    public void ColorUpdateRecoloursTheHeldBrickOnlyWhileBrDataIsSet() {
        Color chosen = new Color(0.1f, 0.2f, 0.3f, 1);
        Slide(0.1f, 0.2f, 0.3f, 1);
        Assert.Equal(chosen, guis.colorPrev.color);
        Assert.Equal(chosen, scene.building.brData.color);
        Assert.Equal(chosen, scene.brick.GetComponent<MeshFilter>().mesh.colors[0]);
        // With brData cleared, the preview still follows the sliders to red. The held brick's
        // BrickData and mesh colours keep the last chosen colour.
        scene.building.brData = null;
        Slide(1, 0, 0, 1);
        Assert.Equal(Color.red, guis.colorPrev.color);
        Assert.Equal(chosen, scene.brick.GetComponent<BrickData>().color);
        Assert.Equal(chosen, scene.brick.GetComponent<MeshFilter>().mesh.colors[0]);
    }

    [Fact]
    public void ToggleWindowOpensAndClosesOnlyThePaintSelector() {
        FirstPersonController_Mod look = scene.player.GetComponent<FirstPersonController_Mod>();
        // A name other than "PaintSelector" leaves the window, cursor, raycasting and mouse look
        // as they were.
        guis.ToggleWindow("Inventory");
        Assert.Equal((false, CursorLockMode.Locked, true, true), (scene.paintWindow.activeSelf, Cursor.lockState, scene.building.allowRaycasting, look.allowMouseLook));
        guis.ToggleWindow("PaintSelector");
        // Opening frees and shows the cursor and turns off both raycasting and mouse look. The
        // second toggle reverses all four.
        Assert.Equal((true, CursorLockMode.None, true, false, false), (scene.paintWindow.activeSelf, Cursor.lockState, Cursor.visible, scene.building.allowRaycasting, look.allowMouseLook));
        guis.ToggleWindow("PaintSelector");
        Assert.Equal((false, CursorLockMode.Locked, false, true, true), (scene.paintWindow.activeSelf, Cursor.lockState, Cursor.visible, scene.building.allowRaycasting, look.allowMouseLook));
    }

    [Fact]
    public void TheScreenshotAxisHidesTheCanvasAndCapturesOnceWhileHeld() {
        // Leftover jpgs from earlier runs are deleted, so Assert.Single counts only this run's
        // capture.
        foreach (string file in Directory.GetFiles(".", "*.jpg")) File.Delete(file);
        Host.Hold("Take Screenshot");
        Host.Frame();
        Assert.False(scene.canvas.activeSelf);
        Host.Frames(0.1f);
        // Holding the axis again while the first capture is under way must not start a second one,
        // since exactly one file is expected.
        Host.Hold("Take Screenshot");
        Host.Frame();
        Host.Frames(0.16f);
        string shot = Assert.Single(Directory.GetFiles(".", "*.jpg"));
        Assert.Matches(@"\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.jpg$", shot);
        File.Delete(shot);
        // After the file is deleted, 0.3 s more with no hold writes nothing new, shows the canvas
        // again and clears takingPicture.
        Host.Frames(0.3f);
        Assert.Empty(Directory.GetFiles(".", "*.jpg"));
        Assert.True(scene.canvas.activeSelf);
        Assert.False(guis.takingPicture);
    }

    [Fact]
    public void EscapeQuits() {
        // A frame with no key press must not quit; escape is only seen on the frame after it is
        // pressed.
        Host.Frame();
        Assert.False(Application.isQuitting);
        Host.Press("escape");
        Host.Frame();
        Assert.True(Application.isQuitting);
    }
}
