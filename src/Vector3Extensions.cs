using UnityEngine;

/// <summary>
/// Component-wise comparisons for OctreeStruct's bounds tests. "Or equal" takes components within
/// 1e-5 as equal, the tolerance of Unity's Vector3 ==, so that bounds built from sums of 0.1, 0.2
/// and 0.5 still meet the cells they touch.
/// </summary>
public static class Vector3Extensions {
    const float epsilon = 1e-5f;

    public static bool IsLesserOrEqual(this Vector3 a, Vector3 b) {
        return a.x <= b.x + epsilon && a.y <= b.y + epsilon && a.z <= b.z + epsilon;
    }
    public static bool IsGreaterOrEqual(this Vector3 a, Vector3 b) {
        return b.IsLesserOrEqual(a);
    }
    public static bool IsLesser(this Vector3 a, Vector3 b) {
        return a.x < b.x && a.y < b.y && a.z < b.z;
    }
    /// <summary>
    /// True when any component of a is greater than that of b.
    /// </summary>
    public static bool IsCompGreater(this Vector3 a, Vector3 b) {
        return a.x > b.x || a.y > b.y || a.z > b.z;
    }
}
