// Stand-in for what the Unity player does around the scripts: the frame loop (Start, Update, coroutines,
// LateUpdate, end of frame, Destroy, scene loads), the life-cycle messages, Instantiate's copy and the
// placeholders that stand in for scenes, prefabs and art. The player and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> s_Roots = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        const BindingFlags k_All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// Called with each object that a scene creates for a behaviour, before the behaviour wakes: where the
        /// player gives the values that a scene's inspector sets.
        public static Action<GameObject> sceneObjectCreated;

        /// Called with each prefab asset that the prefab table fills, by its name: where the player lays out what the prefab holds.
        public static Action<string, GameObject> prefabCreated;

        /// The root objects of the running game, in hierarchy order.
        public static GameObject[] rootObjects { get { return s_Roots.Where(go => !go.m_IsAsset && !go.m_Destroyed).ToArray(); } }

        /// True while a web request is waiting for its answer.
        public static bool webRequestsInFlight { get { return Networking.WebTransfer.s_Pending.Count > 0; } }

        /// True once Application.Quit was called.
        public static bool quitRequested { get; internal set; }

        /// Runs one frame.
        public static void Frame()
        {
            Time.Advance();
            foreach (MonoBehaviour mb in Running())
                if (!mb.m_Started && mb.isActiveAndEnabled && !mb.m_Destroyed) { mb.m_Started = true; Send(mb, "Start"); }
            foreach (MonoBehaviour mb in Running()) if (mb.isActiveAndEnabled && !mb.m_Destroyed && mb.m_Started) Send(mb, "Update");
            foreach (MonoBehaviour mb in Running()) RunInvokes(mb);
            foreach (MonoBehaviour mb in Running()) StepCoroutines(mb, false);
            foreach (MonoBehaviour mb in Running()) if (mb.isActiveAndEnabled && !mb.m_Destroyed && mb.m_Started) Send(mb, "LateUpdate");
            foreach (MonoBehaviour mb in Running()) StepCoroutines(mb, true);
            EndOfFrame();
        }

        /// A finger on the screen at that point during the next frame, lifted the frame after (Input's mouse button 0).
        public static void Touch(Vector2 screenPoint)
        {
            Input.s_TouchFrame = Time.frameCount + 1;
            Input.s_TouchPosition = screenPoint;
        }

        /// A key pressed and let go: down on the next frame, up on the one after (the Android back button is Escape).
        public static void Key(KeyCode key)
        {
            Input.s_KeyFrame = Time.frameCount + 1;
            Input.s_Key = key;
        }

        /// Runs n frames, or fewer if the game quits.
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !quitRequested; i++) Frame();
        }

        /// Runs frames until the condition holds; false if it did not within maxFrames.
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !quitRequested; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        /// Destroys every object and starts the clock again (for a test that starts a game anew).
        public static void Reset()
        {
            foreach (GameObject go in s_Roots.ToArray()) go.DestroyNow();
            foreach (Object o in Object.s_Live.ToArray()) o.DestroyNow();
            s_DestroyQueue.Clear();
            SceneManagement.SceneManager.ResetState();
            Time.ResetClock();
            quitRequested = false;
        }

        static List<MonoBehaviour> Running()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject root in s_Roots.ToArray()) Gather(root, list);
            return list;
        }
        static void Gather(GameObject go, List<MonoBehaviour> list)
        {
            if (!go.activeInHierarchy || go.m_IsAsset) return;
            foreach (Component c in go.m_Components) if (c is MonoBehaviour mb) list.Add(mb);
            foreach (Transform t in go.transform.m_Children.ToArray()) Gather(t.gameObject, list);
        }

        static void RunInvokes(MonoBehaviour mb)
        {
            foreach (Invocation inv in mb.m_Invokes.ToArray())
            {
                if (mb.m_Destroyed || Time.time < inv.due) continue;
                if (inv.repeat > 0f) inv.due += inv.repeat; else mb.m_Invokes.Remove(inv);
                Send(mb, inv.method);
            }
        }

        static void StepCoroutines(MonoBehaviour mb, bool endOfFrame)
        {
            foreach (Coroutine c in mb.m_Coroutines.ToArray())
                if (!mb.m_Destroyed && mb.gameObject.activeInHierarchy && c.Ready(endOfFrame)) c.Step();
        }

        static void EndOfFrame()
        {
            foreach (var item in s_DestroyQueue.ToArray())
            {
                if (item.Value > Time.time) continue;
                s_DestroyQueue.Remove(item);
                item.Key.DestroyNow();
            }
            SceneManagement.SceneManager.LoadPending();
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal class Invocation
        {
            public string method;
            public float due;
            public float repeat;
        }

        // ---- life-cycle messages ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "." + name;
            if (s_Methods.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(k_All | BindingFlags.DeclaredOnly).Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            s_Methods[key] = m;
            return m;
        }

        internal static void Send(Component c, string message) { Call(c, message, null); }

        internal static void Call(Component c, string message, object value)
        {
            MethodInfo m = FindMethod(c.GetType(), message);
            // a stand-in's own message is private (a scroll view's LateUpdate); its public members are not messages
            if (m == null || m.DeclaringType.Assembly == typeof(Engine).Assembly && m.IsPublic) return;
            try
            {
                object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
                object result = m.Invoke(c, args);
                if (result is IEnumerator routine && c is MonoBehaviour mb && !mb.m_Destroyed) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static void Wake(Component c)
        {
            if (!(c is Behaviour b) || c.m_Destroyed) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Send(c, "Awake");
            }
            if (b.m_Enabled && !c.m_Destroyed && c.gameObject.activeInHierarchy) Send(c, "OnEnable");
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.activeInHierarchy && !c.gameObject.m_IsAsset) Wake(c);
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (go.m_IsAsset) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is Behaviour b)) continue;
                if (active) Wake(c);
                else if (b.m_Awoken && b.m_Enabled)
                {
                    Send(c, "OnDisable");
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                }
                else if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (Transform t in go.transform.m_Children.ToArray())
                if (t.gameObject.m_ActiveSelf) ActivationChanged(t.gameObject, active);
        }

        /// Sends a message (OnApplicationQuit, OnApplicationFocus...) to every running behaviour.
        public static void Broadcast(string message, object value = null)
        {
            foreach (MonoBehaviour mb in Running()) Call(mb, message, value);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is GameObject go) return CloneTree(go, parent, worldPositionStays);
            if (original is Component c)
            {
                GameObject copy = CloneTree(c.gameObject, parent, worldPositionStays);
                return copy.m_Components[c.gameObject.m_Components.IndexOf(c)];
            }
            var asset = (Object)Activator.CreateInstance(original.GetType(), true);
            for (Type t = original.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(k_All | BindingFlags.DeclaredOnly)) f.SetValue(asset, f.GetValue(original));
            asset.name = original.name + "(Clone)";
            return asset;
        }

        static GameObject CloneTree(GameObject original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<object, object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = CopyObject(original, map, pairs);
            copy.name = original.name + "(Clone)";
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            if (parent != null)
            {
                s_Roots.Remove(copy);
                copy.transform.m_Parent = parent;
                parent.m_Children.Add(copy.transform);
                if (worldPositionStays)
                {
                    copy.transform.position = original.transform.position;
                    copy.transform.rotation = original.transform.rotation;
                }
            }
            WakeTree(copy);
            return copy;
        }

        static GameObject CopyObject(GameObject original, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var copy = new GameObject(original.name);
            if (original.transform is RectTransform) copy.ReplaceTransform(new RectTransform());
            copy.transform.CopyFrom(original.transform);
            copy.m_ActiveSelf = original.m_ActiveSelf;
            copy.m_IsPlaceholder = original.m_IsPlaceholder;
            copy.m_IsListedPrefab = original.m_IsListedPrefab;
            copy.layer = original.layer;
            copy.tag = original.tag;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.AttachInternal(cc);
                if (c is Behaviour b) ((Behaviour)cc).m_Enabled = b.m_Enabled;
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in original.transform.m_Children)
            {
                GameObject cc = CopyObject(child.gameObject, map, pairs);
                s_Roots.Remove(cc);
                cc.transform.m_Parent = copy.transform;
                copy.transform.m_Children.Add(cc.transform);
            }
            return copy;
        }

        static void WakeTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray()) Wake(c);
            foreach (Transform t in go.transform.m_Children.ToArray()) WakeTree(t.gameObject);
        }

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Engine).Assembly; }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(k_All | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (IsEngineType(t) && !f.FieldType.IsSubclassOf(typeof(Events.UnityEventBase))) { yield return f; continue; }
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType)) yield return f;
                }
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
            return IsEngineType(t) || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType())) f.SetValue(to, CloneValue(f.GetValue(from), map, 0));
        }

        static object CloneValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (depth > 7) return v;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in list) copy.Add(CloneValue(item, map, depth + 1));
                return copy;
            }
            // listeners added by code are not serialized: a copy's event starts without them, as in Unity; the inspector's are
            if (v is Events.UnityEventBase)
            {
                object copy = Activator.CreateInstance(v.GetType());
                if (v is Events.UnityEvent e)
                    foreach (KeyValuePair<Object, string> p in e.m_PersistentCalls)
                        ((Events.UnityEvent)copy).m_PersistentCalls.Add(new KeyValuePair<Object, string>((Object)CloneValue(p.Key, map, depth + 1), p.Value));
                return copy;
            }
            if (v.GetType().IsValueType || !v.GetType().IsDefined(typeof(SerializableAttribute), false)) return v;
            object clone = typeof(object).GetMethod("MemberwiseClone", k_All).Invoke(v, null);
            foreach (FieldInfo f in SerializedFields(v.GetType())) f.SetValue(clone, CloneValue(f.GetValue(v), map, depth + 1));
            return clone;
        }

        // ---- placeholders for scenes, prefabs and art ----

        static List<MonoBehaviour> s_SceneBehaviours;

        /// Makes a root GameObject for each of the scene's behaviours (an engine component, such as a Canvas, goes on
        /// the root before it), with blank placeholders in their empty serialized reference fields (a field of a type
        /// that the scene holds at its root points at that one, as the scene's references do), then wakes them, as
        /// when a scene is loaded.
        public static void CreateScene(IEnumerable<Type> types)
        {
            s_SceneBehaviours = new List<MonoBehaviour>();
            foreach (Type type in types)
            {
                if (IsEngineType(type) && s_SceneBehaviours.Count > 0)
                {
                    s_SceneBehaviours[s_SceneBehaviours.Count - 1].gameObject.AddComponent(type);
                    continue;
                }
                var go = new GameObject(type.Name);
                go.m_ActiveSelf = false;
                s_SceneBehaviours.Add((MonoBehaviour)go.AddComponent(type));
            }
            List<MonoBehaviour> behaviours = s_SceneBehaviours;
            try
            {
                foreach (MonoBehaviour mb in behaviours) FillPlaceholders(mb, 0);
            }
            finally
            {
                s_SceneBehaviours = null;
            }
            foreach (MonoBehaviour mb in behaviours) sceneObjectCreated?.Invoke(mb.gameObject);
            foreach (MonoBehaviour mb in behaviours) mb.gameObject.SetActive(true);
        }

        /// A blank GameObject that stands in for a prefab or scene object that is not written.
        public static GameObject CreatePlaceholder(string name)
        {
            var go = new GameObject(name);
            go.m_IsPlaceholder = true;
            return go;
        }

        static readonly Dictionary<string, Type[]> s_Prefabs = new Dictionary<string, Type[]>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, string[]> s_PrefabInspector = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        /// The player's prefab table: a prefab by name (the asset name that a load asks for, or the name of
        /// the serialized field that references it), with the behaviours at its root, and what the prefab gives
        /// their fields (SetInInspector).
        public static void AddPrefab(string name, params Type[] rootBehaviours) { AddPrefab(name, rootBehaviours, new string[0]); }

        public static void AddPrefab(string name, Type[] rootBehaviours, string[] inspector)
        {
            s_Prefabs[name] = rootBehaviours;
            s_PrefabInspector[name] = inspector;
        }

        /// A prefab asset: kept out of the scene, copied by Instantiate. A prefab in the player's table
        /// holds its behaviours, with blank placeholders in their empty serialized reference fields.
        public static GameObject CreatePrefabPlaceholder(string name)
        {
            GameObject go = CreatePlaceholder(name);
            go.ReplaceTransform(new RectTransform()); // laid out as UI, which a 3D prefab uses as a plain Transform
            go.m_IsAsset = true;
            s_Roots.Remove(go);
            Type[] behaviours;
            if (s_Prefabs.TryGetValue(name, out behaviours))
                foreach (Type t in behaviours) AddPlaceholderComponent(go, t);
            go.m_IsListedPrefab = behaviours != null;
            if (s_PrefabInspector.TryGetValue(name, out string[] inspector))
                foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                    foreach (string value in inspector) SetInInspector(mb, value);
            if (behaviours != null) prefabCreated?.Invoke(name, go);
            return go;
        }

        /// What a scene or prefab's inspector gives the behaviour's field path (through its components, its
        /// serializable classes and the elements of arrays and lists on the way): "path[N]", an array (or list) of N placeholder
        /// elements; "path=", None (a reference that the inspector leaves empty, for the code to set);
        /// "path=VALUE", a number, true/false, enum name or text ("A|B|...": one each to the elements of an array on the
        /// path, or the elements of an array of values that the path names); "path=inactive", the object it holds (or its component's object) starts inactive;
        /// for a component field, "path=OTHER", that component on the object that the behaviour's field path OTHER
        /// names (a reference to a component beside it) or on the scene's root object of that name (the "Main Camera");
        /// for a GameObject or component field, "path=NAME", the prefab of that name in the prefab table.
        /// For an event, "path=METHOD", the behaviour's public method of that name joined to it (a button's onClick).
        /// A step of the path may name a component type rather than a field: the component of that type beside the one
        /// before it ("m_TeamSelect.ScaleBounce.m_TargetTransforms[4]").
        public static void SetInInspector(Component root, string spec)
        {
            int eq = spec.IndexOf('=');
            if (eq >= 0)
            {
                SetField(root, root, root, spec.Substring(0, eq).Split('.'), 0, -1, spec.Substring(eq + 1));
                return;
            }
            string[] names = spec.Substring(0, spec.IndexOf('[')).Split('.');
            SetField(root, root, root, names, 0, int.Parse(spec.Substring(spec.IndexOf('[') + 1).TrimEnd(']')), null);
        }


        static void SetField(Component root, object target, Component owner, string[] names, int index, int count, string text)
        {
            if (target is IList elements)
            {
                // "A|B|...": the elements' values, one each in order (of an array or a list)
                string[] each = text != null && text.Contains('|') ? text.Split('|') : null;
                for (int i = 0; i < elements.Count; i++)
                    SetField(root, elements[i], owner, names, index, count, each == null ? text : i < each.Length ? each[i] : null);
                return;
            }
            if (target == null) return;
            owner = target as Component ?? owner;
            FieldInfo f = SerializedFields(target.GetType()).FirstOrDefault(x => x.Name == names[index]);
            if (f == null && target is Component beside && index < names.Length - 1 && ComponentType(names[index]) is Type besideType)
            {
                // a step that names a component type: that component beside it (added, as a placeholder object's GetComponent adds it)
                SetField(root, beside.gameObject.GetComponent(besideType) ?? AddPlaceholderComponent(beside.gameObject, besideType), owner, names, index + 1, count, text);
                return;
            }
            if (f == null) return;
            if (index < names.Length - 1)
            {
                SetField(root, f.GetValue(target), owner, names, index + 1, count, text);
                return;
            }
            if (text == "inactive" && (f.GetValue(target) as GameObject ?? (f.GetValue(target) as Component)?.gameObject) is GameObject held)
            {
                held.SetActive(false);
                return;
            }
            if (text != null)
            {
                Type t = f.FieldType;
                if (f.GetValue(target) is Events.UnityEvent clicked && text != "")
                {
                    // a button's click joined to the behaviour's public method of that name, as the scene joins it
                    clicked.m_PersistentCalls.Add(new KeyValuePair<Object, string>(root, text));
                    return;
                }
                if (s_Prefabs.ContainsKey(text))
                {
                    // a prefab of the prefab table, by name (a tester's characters and their actions), or one in each element
                    if (f.GetValue(target) is IList prefabs && t.IsArray)
                        for (int i = 0; i < prefabs.Count; i++) prefabs[i] = Prefab(text, t.GetElementType());
                    else f.SetValue(target, Prefab(text, t));
                    return;
                }
                if (text != "" && typeof(Component).IsAssignableFrom(t))
                {
                    // a field path from the behaviour, or the name of an object at the scene's root (the "Main Camera")
                    object other = SerializedFields(root.GetType()).Any(x => x.Name == text.Split('.')[0]) ? root
                        : s_Roots.First(r => r.name == text && !r.m_Destroyed && !r.m_IsAsset);
                    if (other == root) foreach (string name in text.Split('.')) other = SerializedFields(other.GetType()).First(x => x.Name == name).GetValue(other);
                    GameObject go = other as GameObject ?? ((Component)other).gameObject;
                    f.SetValue(target, go.GetComponent(t) ?? go.AddComponent(t));
                    return;
                }
                // None: the placeholder that was made for the field is not in the prefab or scene either
                GameObject made = text == "" ? f.GetValue(target) as GameObject ?? (f.GetValue(target) as Component)?.gameObject : null;
                if (made != null && made.m_IsPlaceholder && made.name == f.Name && made.transform.parent == owner.transform) made.DestroyNow();
                if (t.IsArray && !typeof(Object).IsAssignableFrom(t.GetElementType()))
                {
                    // an array of values: "A|B|...", its elements
                    string[] values = text.Split('|');
                    Array array = Array.CreateInstance(t.GetElementType(), values.Length);
                    for (int i = 0; i < values.Length; i++) array.SetValue(Value(values[i], t.GetElementType()), i);
                    f.SetValue(target, array);
                    return;
                }
                f.SetValue(target, Value(text, t));
                return;
            }
            bool list = f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>);
            if (!f.FieldType.IsArray && !list) return;
            Type element = list ? f.FieldType.GetGenericArguments()[0] : f.FieldType.GetElementType();
            Array value = Array.CreateInstance(element, count);
            for (int i = 0; i < count; i++) value.SetValue(Placeholder(element, f.Name + i, owner, 1), i);
            f.SetValue(target, list ? Activator.CreateInstance(f.FieldType, value) : value);
        }

        static object Value(string text, Type t)
        {
            return text == "" && !t.IsValueType ? null : t.IsEnum ? Enum.Parse(t, text)
                : Convert.ChangeType(text, t, System.Globalization.CultureInfo.InvariantCulture);
        }

        static readonly Dictionary<string, Type> s_ComponentTypes = new Dictionary<string, Type>();

        /// The component type of that plain name, in any loaded assembly; null if there is none.
        static Type ComponentType(string name)
        {
            if (!s_ComponentTypes.TryGetValue(name, out Type type))
            {
                type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
                {
                    try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                }).FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
                s_ComponentTypes[name] = type;
            }
            return type;
        }

        static object Prefab(string name, Type type)
        {
            GameObject prefab = CreatePrefabPlaceholder(name);
            return type == typeof(GameObject) ? (object)prefab : prefab.GetComponent(type);
        }

        internal static Component AddPlaceholderComponent(GameObject go, Type type, int depth = 1)
        {
            // its references are in place before it wakes, as a prefab's are
            bool asset = go.m_IsAsset;
            int before = go.m_Components.Count;
            go.m_IsAsset = true;
            Component c = go.AddComponent(type);
            go.m_IsAsset = asset;
            if (c is MonoBehaviour mb && IsEngineType(type) == false) FillPlaceholders(mb, depth);
            foreach (Component added in go.m_Components.Skip(before).ToArray()) ComponentAdded(added);
            if (c is UI.ScrollRect scroll)
            {
                // a scroll view holds its viewport, with the content inside
                scroll.viewport = (RectTransform)AddPlaceholderChild(go, "Viewport").AddComponent(typeof(RectTransform));
                scroll.content = (RectTransform)AddPlaceholderChild(scroll.viewport.gameObject, "Content").AddComponent(typeof(RectTransform));
            }
            if (c is UI.InputField input)
            {
                // an input field holds the text that shows what is typed, a dropdown the label of its option
                input.textComponent = (UI.Text)AddPlaceholderChild(go, "Text").AddComponent(typeof(UI.Text));
            }
            if (c is UI.Dropdown dropdown) dropdown.captionText = (UI.Text)AddPlaceholderChild(go, "Label").AddComponent(typeof(UI.Text));
            // a control's graphic is the image it sits on
            if (c is UI.Selectable selectable && selectable.targetGraphic == null) selectable.targetGraphic = (UI.Graphic)go.GetComponent(typeof(UI.Image));
            return c;
        }

        /// The game's behaviour of that type on an object above the owner, as a prefab's reference to the
        /// behaviour that holds it points at that one.
        static MonoBehaviour InParents(Component owner, Type type)
        {
            if (IsEngineType(type)) return null;
            for (Transform t = owner?.transform.parent; t != null; t = t.parent)
                foreach (Component c in t.gameObject.GetComponents(type))
                    if (c is MonoBehaviour mb) return mb;
            return null;
        }

        internal static GameObject AddPlaceholderChild(GameObject parent, string name)
        {
            GameObject child = CreatePlaceholder(name);
            if (parent.transform is RectTransform) child.ReplaceTransform(new RectTransform());
            s_Roots.Remove(child);
            child.transform.m_Parent = parent.transform;
            parent.transform.m_Children.Add(child.transform);
            child.m_IsAsset = parent.m_IsAsset;
            return child;
        }

        static void FillPlaceholders(object target, int depth, Component owner = null)
        {
            owner = target as Component ?? owner;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (IsEngineType(f.DeclaringType) || f.GetValue(target) != null) continue;
                object value = Placeholder(f.FieldType, f.Name, owner, depth);
                if (value != null) f.SetValue(target, value);
            }
        }

        /// How deep placeholders nest inside placeholders (a prefab's field holding another prefab's behaviour...).
        const int k_PlaceholderDepth = 6;

        static object Placeholder(Type type, string name, Component owner, int depth)
        {
            if (type == typeof(string)) return "";
            if (type == typeof(AnimationCurve)) return AnimationCurve.Linear(0f, 0f, 1f, 1f); // a curve drawn in the inspector: the plain ramp
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType) return type.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(type) : null;
            // a field that the prefab table names, or that says it holds a prefab, references an asset kept out of the scene
            bool isAsset = owner == null || s_Prefabs.ContainsKey(name) || name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            if (type == typeof(GameObject)) return isAsset ? CreatePrefabPlaceholder(name) : AddPlaceholderChild(owner.gameObject, name);
            if (typeof(Component).IsAssignableFrom(type))
            {
                MonoBehaviour inScene = s_SceneBehaviours?.FirstOrDefault(type.IsInstanceOfType) ?? InParents(owner, type);
                if (inScene != null) return inScene;
                if (type.IsAbstract || owner == null || depth > k_PlaceholderDepth) return null;
                GameObject child = isAsset ? CreatePrefabPlaceholder(name) : AddPlaceholderChild(owner.gameObject, name);
                Component held = isAsset && s_Prefabs.ContainsKey(name) ? child.GetComponent(type) : null;
                return held ?? AddPlaceholderComponent(child, type, depth + 1);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                var asset = (Object)Activator.CreateInstance(type, true);
                asset.name = name;
                return asset;
            }
            if (type.IsClass && !type.IsAbstract && (type.IsDefined(typeof(SerializableAttribute), false) || IsEngineType(type))
                && type.GetConstructor(Type.EmptyTypes) != null && depth <= k_PlaceholderDepth)
            {
                object value = Activator.CreateInstance(type);
                FillPlaceholders(value, depth + 1, owner);
                return value;
            }
            return null;
        }
    }
}
