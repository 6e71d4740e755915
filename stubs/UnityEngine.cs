// A plain stand-in for Unity. Nothing is rendered: a capture is an empty texture, its PNG empty.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object { public static void Destroy(Object obj) { } }

    public class MonoBehaviour : Object { }

    public class GameObject : Object
    {
        public bool activeInHierarchy { get; private set; }
        public void SetActive(bool value) { activeInHierarchy = value; }
    }

    public class HeaderAttribute(string header) : Attribute { }

    public class SerializeField : Attribute { }

    public enum KeyCode { Tab, Return, Escape, KeypadEnter, F3 }

    public static class Input
    {
        // The keys pressed in this frame; the host fills it.
        public static HashSet<KeyCode> Keys = new();
        public static bool GetKeyDown(KeyCode key) { return Keys.Contains(key); }
    }

    public static class Time { public static float timeScale = 1f; }

    public class Texture : Object { }

    public class Texture2D : Texture { public byte[] EncodeToPNG() { return []; } }

    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture() { return new Texture2D(); }
    }
}

namespace UnityEngine.UI
{
    public class InputField : MonoBehaviour
    {
        // One field at a time has the focus.
        public static InputField Focused;
        public string text = "";
        public bool isFocused { get { return Focused == this; } }
        public void Select() { }
        public void ActivateInputField() { Focused = this; }
    }

    public class RawImage : MonoBehaviour { public Texture texture; }

    public class Toggle : MonoBehaviour { public bool isOn; }

    public class Dropdown : MonoBehaviour
    {
        public class OptionData { public string text; }

        public List<OptionData> options = new();
        public int value;
    }
}
