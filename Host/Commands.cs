// The typed commands that stand for a player's taps: wait, click, call, drag, pinch, show, quit.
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
                    // A finger can't tap twice within a frame: each tap, call, drag and pinch ends by running one.
                    case "click": Click(Resolve(words[1])); Runtime.Step(Frame); break;
                    case "call": Call(words[1], words.Skip(2).ToArray()); Runtime.Step(Frame); break;
                    case "drag": Drag(Resolve(words[1]), float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)); Runtime.Step(Frame); break;
                    case "pinch": Pinch(Resolve(words[1]), float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)); Runtime.Step(Frame); break;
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

        /// <summary>An active object by name, or by a path of names from a root (inactive children are not found);
        /// NAME[N] is the Nth active one of that name.</summary>
        public static GameObject Resolve(string path)
        {
            var go = GameObject.Find(path);
            if (go == null) throw new ArgumentException("no active object at " + path);
            return go;
        }

        /// <summary>
        /// A tap as Unity's input module plays it: the press, then a frame, then the release, whose click goes to the
        /// target only when nothing that catches taps has come over it meanwhile. An object with a collider and no UI
        /// handler is sent Unity's OnMouseDown instead.
        /// </summary>
        private static void Click(GameObject target)
        {
            if (ExecuteEvents.GetEventHandler<IPointerClickHandler>(target) == null)
            {
                if (target.GetComponent<Collider2D>() == null) throw new ArgumentException(target.name + " takes no click");
                foreach (var script in target.GetComponents<MonoBehaviour>()) Runtime.Send(script, "OnMouseDown");
                return;
            }
            var data = Press(target, target.transform.position);
            Runtime.Step(Frame);
            Release(target, data);
        }

        /// <summary>
        /// A finger's press on what is under it at target: the selection moves (what is selected is deselected unless the
        /// press is on it; a pressed Selectable selects itself), then pointer down.
        /// </summary>
        private static PointerEventData Press(GameObject target, Vector2 position)
        {
            var over = Over(target);
            var data = new PointerEventData(EventSystem.current) { position = position, pressPosition = position, eligibleForClick = true };
            var system = EventSystem.current;
            if (system != null && ExecuteEvents.GetEventHandler<ISelectHandler>(over) != system.currentSelectedGameObject) system.SetSelectedGameObject(null, data);
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler)
                ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            return data;
        }

        /// <summary>The finger's release: pointer up on what was pressed, and a click when what is under the finger by now takes
        /// it and is what was pressed (a drag that moved takes no click).</summary>
        private static void Release(GameObject target, PointerEventData data)
        {
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            var clicked = ExecuteEvents.GetEventHandler<IPointerClickHandler>(Over(target));
            if (data.eligibleForClick && !data.dragging && clicked != null && clicked == data.pointerPress)
                ExecuteEvents.Execute(clicked, data, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>
        /// What a finger on target is over: target, or a cover drawn over it that catches taps, such as a loading spinner: an
        /// active graphic stretched over its parent, lying over what its parent holds, or over the whole screen when that
        /// parent is a root canvas.
        /// </summary>
        private static GameObject Over(GameObject target)
        {
            var place = Place(target.transform);
            foreach (var cover in Object.FindObjectsOfType<UnityEngine.UI.Graphic>())
            {
                var rect = cover.rectTransform;
                if (!cover.isActiveAndEnabled || rect.parent == null || rect.anchorMin != Vector2.zero || rect.anchorMax != Vector2.one) continue;
                var parentCanvas = rect.parent.GetComponent<Canvas>();
                bool wholeScreen = parentCanvas != null && parentCanvas.isRootCanvas;
                if (!wholeScreen && !IsPrefix(Place(rect.parent), place)) continue;
                int bySorting = SortingOrder(rect).CompareTo(SortingOrder(target.transform));
                if (bySorting > 0 || bySorting == 0 && Compare(Place(rect), place) > 0) return cover.gameObject;
            }
            return target;
        }

        /// <summary>Unity draws canvases by the sorting order of a root canvas, or of a nested one that overrides sorting;
        /// what is under no canvas is in the world, drawn before them.</summary>
        private static int SortingOrder(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && (canvas.isRootCanvas || canvas.overrideSorting)) return canvas.sortingOrder;
            }
            return int.MinValue;
        }

        /// <summary>An object's place in the hierarchy: its root's index among the roots, then the sibling index at each
        /// level down. Within a canvas, a later place is drawn over an earlier one.</summary>
        private static List<int> Place(Transform t)
        {
            var place = new List<int>();
            for (; t.parent != null; t = t.parent) place.Insert(0, t.parent.Cast<Transform>().ToList().IndexOf(t));
            place.Insert(0, Runtime.Roots().ToList().IndexOf(t.gameObject));
            return place;
        }

        private static bool IsPrefix(List<int> prefix, List<int> place) => prefix.Count <= place.Count && prefix.SequenceEqual(place.Take(prefix.Count));

        private static int Compare(List<int> a, List<int> b)
        {
            for (int i = 0; i < Math.Min(a.Count, b.Count); i++)
                if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }

        /// <summary>Frames a drag takes, one pointer move a frame.</summary>
        private const int DragFrames = 10;

        /// <summary>
        /// A one-finger drag on target by (dx, dy) screen pixels from the screen's centre, delivered as Unity's
        /// input module does: pointer down, then each frame a move (begin drag on the first), end drag and
        /// pointer up; the finger is also Input's one touch. A move under the drag threshold is a tap (down,
        /// up and click).
        /// </summary>
        private static void Drag(GameObject target, float dx, float dy)
        {
            var position = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Input.SetTouches(new Touch { position = position, phase = TouchPhase.Began });
            var data = Press(target, position);
            Runtime.Step(Frame);

            var delta = new Vector2(dx, dy);
            bool drags = data.pointerDrag != null && delta.magnitude >= (EventSystem.current?.pixelDragThreshold ?? 10);
            for (int i = 0; drags && i < DragFrames; i++)
            {
                data.delta = delta / DragFrames;
                data.position += data.delta;
                Input.SetTouches(new Touch { position = data.position, deltaPosition = data.delta, phase = TouchPhase.Moved });
                if (!data.dragging)
                {
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                    data.dragging = true;
                    if (data.pointerPress != data.pointerDrag)
                    {
                        ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                        data.eligibleForClick = false;
                        data.pointerPress = null;
                    }
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
                Runtime.Step(Frame);
            }

            data.delta = Vector2.zero;
            Input.SetTouches(new Touch { position = data.position, phase = TouchPhase.Ended });
            Release(target, data);
            if (data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            data.dragging = false;
            Input.SetTouches();
        }

        /// <summary>
        /// Two fingers on target, level about the screen's centre, `from` pixels apart, then moving to `to` apart over
        /// the drag's frames: begin drag, a drag each frame and end drag, with both fingers in Input's touches.
        /// </summary>
        private static void Pinch(GameObject target, float from, float to)
        {
            var centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            var data = new PointerEventData(EventSystem.current) { position = centre };
            var handler = ExecuteEvents.GetEventHandler<IDragHandler>(target) ?? throw new ArgumentException(target.name + " takes no drag");
            for (int i = 0; i <= DragFrames; i++)
            {
                var half = new Vector2(Mathf.Lerp(from, to, (float)i / DragFrames) / 2, 0);
                Input.SetTouches(new Touch { position = centre - half }, new Touch { fingerId = 1, position = centre + half });
                if (i == 0) ExecuteEvents.Execute(handler, data, ExecuteEvents.beginDragHandler);
                ExecuteEvents.Execute(handler, data, ExecuteEvents.dragHandler);
                Runtime.Step(Frame);
            }
            ExecuteEvents.Execute(handler, data, ExecuteEvents.endDragHandler);
            Input.SetTouches();
        }

        private static void Call(string typeAndMethod, string[] args)
        {
            int dot = typeAndMethod.LastIndexOf('.');
            string typeName = typeAndMethod.Substring(0, dot), methodName = typeAndMethod.Substring(dot + 1);
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => typeof(Component).IsAssignableFrom(t) && (t.FullName == typeName || t.Name == typeName))
                ?? throw new ArgumentException("no component type " + typeName);
            var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length)
                ?? throw new ArgumentException(typeName + " has no public " + methodName + " taking " + args.Length + " arguments");
            // A static method (such as a dialog's Show) needs no active component.
            var target = method.IsStatic ? null : Object.FindObjectsOfType(type).FirstOrDefault(c => !(c is Behaviour b) || b.isActiveAndEnabled)
                ?? throw new ArgumentException("no active " + typeName);
            var values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
            method.Invoke(target, values);
        }

        private static object Convert(string value, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(string)) return value;
            if (type == typeof(DateTime)) return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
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
            if (c is Camera camera)
            {
                var p = camera.transform.position;
                yield return string.Format(CultureInfo.InvariantCulture, "position=({0:0.##}, {1:0.##}, {2:0.##}) orthographicSize={3:0.##}", p.x, p.y, p.z, camera.orthographicSize);
            }
            foreach (var name in new[] { "text", "value", "isOn", "fillAmount", "playedState" })
            {
                var p = c.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
                if (p == null || p.GetIndexParameters().Length > 0) continue;
                var v = p.GetValue(c);
                if (v is string s) yield return "\"" + s.Replace("\n", "\\n") + "\"";
                else if (v is float f) yield return name + "=" + f.ToString("0.##", CultureInfo.InvariantCulture);
                else if (v != null) yield return name + "=" + v;
            }
            // Sprites are blank; one given a name (a car's picture, a selected look) shows it.
            if (c is UnityEngine.UI.Image image && image.sprite != null && image.sprite.name != "") yield return "sprite=" + image.sprite.name;
        }
    }
}
