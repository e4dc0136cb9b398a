/*
 * Carries one public flag, allowMouseLook, true by default, and no behaviour.
 */
using UnityEngine;

public class FirstPersonController_Mod : MonoBehaviour {
    public bool allowMouseLook = true;
}
