// Stand-in for the engine (not the engine itself): the immediate-mode GUI calls the scripts make.
// Nothing is drawn; a box's text is written to the output once, when it first appears.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyle { }

    public class GUISkin : Object
    {
        public GUIStyle box = new GUIStyle();
    }

    public static class GUI
    {
        internal static HashSet<string> shown = new HashSet<string>();

        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            if (shown.Add(text)) Console.WriteLine(text);
        }
    }
}
