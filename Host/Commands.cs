// The typed commands that stand for a player's taps: wait, click, call, show, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace Host
{
    public class Commands
    {
        public const float Frame = 1f / 30f;
        private readonly TextWriter m_out;

        public Commands(TextWriter output)
        {
            m_out = output;
        }

        /// <summary>Runs one command line; false once the program is to end.</summary>
        public bool Run(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            m_out.WriteLine("> " + line.Trim());
            try
            {
                switch (words[0])
                {
                    case "wait": Runtime.RunFor(float.Parse(words[1], CultureInfo.InvariantCulture), Frame); break;
                    case "click": Click(Resolve(words[1])); break;
                    case "call": Call(words[1], words.Skip(2).ToArray()); break;
                    case "show": Show(words.Length > 1 ? Resolve(words[1]) : null); break;
                    case "quit": return false;
                    default: m_out.WriteLine("unknown command: " + words[0]); break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is FormatException || e is IndexOutOfRangeException)
            {
                m_out.WriteLine("error: " + e.Message);
            }
            return !Runtime.QuitRequested;
        }

        /// <summary>An active object by name, or by a path of names from a root (inactive children are not found).</summary>
        public static GameObject Resolve(string path)
        {
            var go = GameObject.Find(path);
            if (go == null) throw new ArgumentException("no active object at " + path);
            return go;
        }

        private static void Click(GameObject target)
        {
            var data = new PointerEventData(EventSystem.current) { position = target.transform.position };
            if (ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerClickHandler) == null)
                throw new ArgumentException(target.name + " takes no click");
        }

        private static void Call(string typeAndMethod, string[] args)
        {
            int dot = typeAndMethod.LastIndexOf('.');
            string typeName = typeAndMethod.Substring(0, dot), methodName = typeAndMethod.Substring(dot + 1);
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => typeof(Component).IsAssignableFrom(t) && (t.FullName == typeName || t.Name == typeName))
                ?? throw new ArgumentException("no component type " + typeName);
            var target = Object.FindObjectsOfType(type).FirstOrDefault(c => !(c is Behaviour b) || b.isActiveAndEnabled)
                ?? throw new ArgumentException("no active " + typeName);
            var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length)
                ?? throw new ArgumentException(typeName + " has no public " + methodName + " taking " + args.Length + " arguments");
            var values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
            method.Invoke(method.IsStatic ? null : target, values);
        }

        private static object Convert(string value, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(string)) return value;
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private void Show(GameObject root)
        {
            m_out.WriteLine("scene " + Runtime.ActiveScene);
            var roots = root != null ? new[] { root } : Runtime.Roots().ToArray();
            foreach (var go in roots) Show(go, 1);
        }

        private void Show(GameObject go, int depth)
        {
            if (!go.activeInHierarchy) return;
            var values = go.GetComponents<Component>().SelectMany(Describe).ToList();
            m_out.WriteLine(new string(' ', depth * 2) + go.name + (values.Count > 0 ? "  " + string.Join("  ", values) : ""));
            foreach (Transform child in go.transform) Show(child.gameObject, depth + 1);
        }

        /// <summary>The texts and values a component shows a player.</summary>
        private static IEnumerable<string> Describe(Component c)
        {
            if (c is Behaviour b && !b.enabled) yield break;
            foreach (var name in new[] { "text", "value", "isOn", "fillAmount" })
            {
                var p = c.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
                if (p == null || p.GetIndexParameters().Length > 0) continue;
                var v = p.GetValue(c);
                if (v is string s) yield return "\"" + s.Replace("\n", "\\n") + "\"";
                else if (v is float f) yield return name + "=" + f.ToString("0.##", CultureInfo.InvariantCulture);
                else if (v != null) yield return name + "=" + v;
            }
        }
    }
}
