/*
 * Runs the HUD. Start gets the Building component on the same object, sets each icon to its
 * default texture and locks and hides the cursor. Update watches the screenshot axis and the
 * escape key. Other code calls the public setters and runs SetBrError as a coroutine. ColorUpdate
 * and ToggleWindow write back into Building's brick data, its raycast flag and the player's mouse
 * look.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;      
using UnityEngine.Assertions;  

public class GUIs : MonoBehaviour {
    /// <summary>
    /// Index 4 is the idle error icon. Start sets it, and SetBrError goes back to it after each
    /// one-second flash, so the array needs at least five entries.
    /// </summary>
    public Texture2D[] brErrTexArray = new Texture2D[5];
    public Texture2D[] buildModeTexArray = new Texture2D[2];
    public Texture2D[] shiftTexArray = new Texture2D[3];
    public Image brErrorIcon, buildModeIcon, shiftIcon;
    public GameObject canvas;
    public Text brCountText;
    public GameObject Wndw_PaintSelect;

    public Image colorPrev;
    public Slider sldrRed, sldrGreen, sldrBlue, sldrAlpha;
    public Toggle randColor;
    private Building Building;

    /// <summary>
    /// This stays true for the whole screenshot coroutine, so holding the key over several frames
    /// starts only one capture.
    /// </summary>
    public bool takingPicture = false;

    private void Start() {
        Building = GetComponent<Building>();

        brErrorIcon.material.mainTexture = brErrTexArray[4];
        buildModeIcon.material.mainTexture = buildModeTexArray[0];
        shiftIcon.material.mainTexture = shiftTexArray[0];

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
    private void Update() {
        if (Input.GetAxisRaw("Take Screenshot") > 0 && !takingPicture)
            StartCoroutine(TakeScreenshot());  
        if (Input.GetKey("escape"))
            Application.Quit();  
    }
    public IEnumerator SetBrError(int i) {
        brErrorIcon.material.mainTexture = brErrTexArray[i];
        // Switching the Image off and on after the texture swap makes the UI rebuild it with the
        // new texture, and every icon setter here repeats this.
        brErrorIcon.enabled = false;
        brErrorIcon.enabled = true;
        yield return new WaitForSeconds(1f);
        brErrorIcon.material.mainTexture = brErrTexArray[4];
        brErrorIcon.enabled = false;
        brErrorIcon.enabled = true;
    }
    public void SetBuildModeIcon(bool i) {
        if (i == true)
            buildModeIcon.material.mainTexture = buildModeTexArray[0];
        else buildModeIcon.material.mainTexture = buildModeTexArray[1];
        buildModeIcon.enabled = false;
        buildModeIcon.enabled = true;
    } 
    public void SetShiftIcon(int i) {
        shiftIcon.material.mainTexture = shiftTexArray[i];
        shiftIcon.enabled = false;
        shiftIcon.enabled = true;
    }
    public void ColorUpdate() {
        float r = sldrRed.value;
        float g = sldrGreen.value;
        float b = sldrBlue.value;
        float a = sldrAlpha.value;
        Color color = new Color(r, g, b, a);
        colorPrev.color = color;
        // Without a current brick only the preview swatch changes. Otherwise the colour is stored
        // in the brick data and applied to the brick.
        if (Building.brData != null) {
            Building.brData.color = color;
            Building.RecolorBrick(Building.brick, color);
        }
    }
    public void ToggleWindow(string wndwName) {
        GameObject obj = null;
        switch (wndwName) {
            case "PaintSelector": obj = Wndw_PaintSelect; break;
        }
        // Only "PaintSelector" maps to a window, and any other name does nothing.
        if (obj != null) {
            bool wndwState = obj.activeSelf;
            if (wndwState == true) {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
                Building.allowRaycasting = true;
            } else {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                Building.allowRaycasting = false;
            } Building.player.GetComponent<FirstPersonController_Mod>().allowMouseLook = wndwState;
            obj.SetActive(!wndwState);
        } 
    }
    public void UpdateBrCount(int count) {
        // Rich text tags colour the label white and the number red. For example, a count of 12
        // shows "Total Bricks: 12".
        brCountText.text = "<color=white>Total Bricks:</color> <color=red>" + count + "</color>";
    }
    public IEnumerator TakeScreenshot() {
        takingPicture = true;
        // Hiding the canvas and waiting a quarter second keeps the HUD out of the picture. The
        // file is named with the local time as year-month-day_hour-minute-second.jpg.
        canvas.SetActive(false); 
        yield return new WaitForSeconds(0.25f);
        ScreenCapture.CaptureScreenshot(System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".jpg", 1);
        yield return new WaitForSeconds(0.25f);
        canvas.SetActive(true);
        takingPicture = false;
    }
}
