// A stand-in for Unity's engine: the UI components the HUD uses, and the Assertions namespace GUIs.cs names.
namespace UnityEngine.UI {
    public class Image : Behaviour {
        public Material material;
        public Color color = Color.white;
    }

    public class Text : Behaviour {
        public string text;
    }

    public class Slider : Behaviour {
        public float value;
    }

    public class Toggle : Behaviour { }
}

namespace UnityEngine.Assertions {
    // GUIs.cs has a using directive for this namespace and calls nothing in it.
    public static class Assert { }
}
