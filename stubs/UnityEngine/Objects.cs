// A stand-in for Unity's engine: objects, components and meshes, with no renderer and no physics.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Object {
        public string name;

        internal virtual Object Copy() => (Object)MemberwiseClone();

        // A GameObject comes back with copies of its components; meshes and materials they hold stay shared.
        public static T Instantiate<T>(T original) where T : Object => (T)original.Copy();

        /// <summary>
        /// Drops a GameObject from the live list at once and ignores other objects. Unity also
        /// destroys components, waits for the frame's end, and makes the destroyed object compare
        /// equal to null.
        /// </summary>
        public static void Destroy(Object obj) => GameObject.live.Remove(obj as GameObject);
    }

    public enum PrimitiveType { Cube }

    public class GameObject : Object {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public string tag = "Untagged";
        public bool isStatic;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) {
            this.name = name;
            transform = new Transform { gameObject = this };
            live.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() {
            // Calls no Awake or OnEnable, which Unity runs at once; here a script's first call is
            // Start from Host.Frame.
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public static GameObject Find(string name) => live.Find(g => g.activeSelf && g.name == name);

        /// <summary>
        /// An undefined tag gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => live.FindAll(g => g.activeSelf && g.tag == tag).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type) {
            GameObject primitive = new GameObject(type.ToString());
            // The mesh is empty, the collider has zero size and the renderer has no material,
            // unlike Unity's cube.
            primitive.AddComponent<MeshFilter>().mesh = new Mesh();
            primitive.AddComponent<BoxCollider>();
            primitive.AddComponent<MeshRenderer>();
            return primitive;
        }

        internal override Object Copy() {
            GameObject copy = new GameObject(name + "(Clone)") { tag = tag, isStatic = isStatic, activeSelf = activeSelf };
            copy.transform.position = transform.position;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components) {
                // References between components stay on the originals, whereas Unity points them
                // at the clone's own parts.
                Component clone = (Component)component.Copy();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            return copy;
        }
    }

    public class Component : Object {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Transform : Component {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Transform parent;
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        public void StartCoroutine(IEnumerator routine) => Host.Resume(routine);
    }

    public class Camera : Behaviour {
        // The first active camera tagged MainCamera.
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class MeshFilter : Component {
        /// <summary>
        /// mesh and sharedMesh are one field. In Unity, reading mesh first gives the object its own
        /// copy.
        /// </summary>
        public Mesh mesh;
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public class Renderer : Component {
        public Material[] materials = new Material[0];
        public Material material { get => materials[0]; set => materials = new[] { value }; }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component {
        public bool enabled = true;
    }

    public class BoxCollider : Collider {
        public Vector3 size, center;
    }

    public class MeshCollider : Collider {
        public Mesh sharedMesh;
        public bool convex, inflateMesh;
    }

    // No physics runs: the force is only kept, so that a run can see it.
    public class Rigidbody : Component {
        public float mass = 1;
        public Vector3 force, forcePosition;

        public void AddForceAtPosition(Vector3 force, Vector3 position) {
            this.force += force;
            forcePosition = position;
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Material : Object {
        public Texture mainTexture;
    }

    public class Mesh : Object {
        Vector3[] verts = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Color[] cols = new Color[0];
        Vector4[] tans = new Vector4[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Bounds bounds { get; private set; }
        // Getters hand back copies and setters keep copies, as Unity's do.
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])value.Clone(); }
        public Vector4[] tangents { get => (Vector4[])tans.Clone(); set => tans = (Vector4[])value.Clone(); }

        // All submeshes' triangles together; setting them leaves one submesh.
        public int[] triangles {
            get => subMeshes.SelectMany(t => t).ToArray();
            set {
                subMeshCount = 1;
                SetTriangles(value, 0);
            }
        }

        public int subMeshCount {
            get => subMeshes.Count;
            set {
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
                subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        // Setting triangles recalculates the bounds, as in Unity.
        public void SetTriangles(int[] triangles, int submesh) {
            subMeshes[submesh] = (int[])triangles.Clone();
            RecalculateBounds();
        }

        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();

        public void Clear() {
            verts = new Vector3[0];
            uvs = new Vector2[0];
            cols = new Color[0];
            tans = new Vector4[0];
            subMeshes = subMeshes.Select(t => new int[0]).ToList();
            bounds = new Bounds();
        }

        public void RecalculateBounds() {
            if (verts.Length == 0) {
                bounds = new Bounds();
                return;
            }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts) {
                min = new Vector3(System.Math.Min(min.x, v.x), System.Math.Min(min.y, v.y), System.Math.Min(min.z, v.z));
                max = new Vector3(System.Math.Max(max.x, v.x), System.Math.Max(max.y, v.y), System.Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Only feed the renderer.
        public void RecalculateNormals() { }
        public void MarkDynamic() { }

        internal override Object Copy() {
            Mesh copy = (Mesh)MemberwiseClone();
            copy.subMeshes = new List<int[]>(subMeshes);
            return copy;
        }
    }
}
