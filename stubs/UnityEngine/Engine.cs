// Stand-in for the Unity engine: the scene, the messages (Awake, OnEnable, Start, Update, OnDisable,
// OnDestroy), the frame loop on a simulated clock (1/30 s a frame), Destroy at the end of the frame,
// Instantiate, scene loading through a builder that the host sets, and the blank-scene fill of
// serialized fields. Not part of Unity's API: the host and the tests drive the game through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame moves the clock on by exactly this, while in Unity the time between frames
        /// varies.
        /// </summary>
        public const float FrameSeconds = 1f / 30f;

        /// <summary>Builds the named scene's objects; set by the host.</summary>
        public static Action<string> SceneBuilder;

        /// <summary>Array sizes for the blank-scene fill, keyed "Class.field"; set by the scene setup.</summary>
        public static readonly Dictionary<string, int> ArraySizes = new Dictionary<string, int>();

        internal static bool buildingTemplate;
        internal static long frameCount;
        // The clock counts frames, so a long run keeps exact seconds.
        internal static double time { get { return frameCount / 30.0; } }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Component> pendingFill = new List<Component>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static bool isBuilding;
        static string activeSceneName = "";
        static string pendingScene;

        public static string ActiveSceneName { get { return activeSceneName; } }

        public static float Time { get { return (float)time; } }

        /// <summary>Forgets every object, the clock and the cached stores, as a new start of the program.</summary>
        public static void Reset()
        {
            objects.Clear();
            pendingFill.Clear();
            destroyQueue.Clear();
            isBuilding = false;
            pendingScene = null;
            activeSceneName = "";
            frameCount = 0;
            behaviours.Clear();
            ArraySizes.Clear();
            Resources.ClearCache();
            PlayerPrefs.Reload();
            PreviewLabs.PlayerPrefs.Reload();
        }

        // ---- scene ----

        internal static void Register(GameObject go) { objects.Add(go); }

        public static IEnumerable<GameObject> Objects { get { return objects.Where(o => !o.isDestroyed).ToList(); } }

        /// <summary>Ends the current scene (all but the objects kept on load) and builds the named one.</summary>
        public static void LoadSceneNow(string sceneName)
        {
            pendingScene = null;
            foreach (GameObject go in objects.ToList())
            {
                if (go.transform.parent == null && !go.isKeptOnLoad) DestroyNow(go);
            }
            activeSceneName = sceneName;
            BeginBuild();
            SceneBuilder(sceneName);
            EndBuild();
        }

        internal static void RequestScene(string sceneName) { pendingScene = sceneName; }

        public static void BeginBuild() { isBuilding = true; }

        public static void EndBuild()
        {
            isBuilding = false;
            List<Component> created = new List<Component>(pendingFill);
            pendingFill.Clear();
            foreach (Component c in created) Fill(c);
            foreach (Component c in created)
            {
                if (c is MonoBehaviour mb && !mb.isDestroyed && mb.gameObject.activeInHierarchy) Awaken(mb);
            }
        }

        internal static void KeepOnLoad(GameObject root) { root.isKeptOnLoad = true; }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in objects)
            {
                if (!go.isDestroyed && go.name == name && go.activeInHierarchy) return go;
            }
            return null;
        }

        internal static Component FindComponent(Type type, bool includeInactive)
        {
            foreach (GameObject go in objects)
            {
                if (go.isDestroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                Component c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>The active components of a class, in scene order: the exact class first, then subclasses.</summary>
        public static List<Component> ActiveComponents(string className)
        {
            List<Component> exact = new List<Component>();
            List<Component> derived = new List<Component>();
            foreach (GameObject go in objects)
            {
                if (go.isDestroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    if (c.isDestroyed) continue;
                    if (c.GetType().Name == className) exact.Add(c);
                    else
                    {
                        for (Type t = c.GetType().BaseType; t != null; t = t.BaseType)
                        {
                            if (t.Name == className) { derived.Add(c); break; }
                        }
                    }
                }
            }
            exact.AddRange(derived);
            return exact;
        }

        public static string PathOf(GameObject go)
        {
            return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
        }

        // ---- components and active state ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            // Adding a Selectable also adds an Image when the object has none, which Unity's
            // AddComponent does not do.
            if (c is Selectable && go.GetComponent<Image>() == null) AddComponent(go, typeof(Image));
            if (go.isTemplate) return c;
            if (c is MonoBehaviour added) behaviours.Add(added);
            if (isBuilding)
            {
                pendingFill.Add(c);
                return c;
            }
            Fill(c);
            if (c is MonoBehaviour mb && go.activeInHierarchy) Awaken(mb);
            return c;
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (!mb.isAwoken)
            {
                mb.isAwoken = true;
                SendMessage(mb, "Awake");
            }
            if (mb.isEnabled && !mb.isOnEnableCalled && !mb.isDestroyed && mb.gameObject.activeInHierarchy)
            {
                mb.isOnEnableCalled = true;
                SendMessage(mb, "OnEnable");
            }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.isActiveSelf == value) return;
            bool wasActive = go.activeInHierarchy;
            go.isActiveSelf = value;
            ActiveChanged(go, wasActive);
        }

        // Awake/OnEnable or OnDisable for the subtree whose active state in the hierarchy changed.
        static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.isTemplate || isBuilding) return;
            bool isActive = go.activeInHierarchy;
            if (!wasActive && isActive) ForSubtree(go, mb => Awaken(mb));
            else if (wasActive && !isActive) ForSubtree(go, Deactivated);
        }

        static void Deactivated(MonoBehaviour mb)
        {
            mb.StopAllCoroutines();
            if (mb.isOnEnableCalled)
            {
                mb.isOnEnableCalled = false;
                SendMessage(mb, "OnDisable");
            }
        }

        // Visits the behaviours of go and its children; a child switched off is skipped with its
        // subtree (its state does not change with its parent's).
        static void ForSubtree(GameObject go, Action<MonoBehaviour> action)
        {
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour mb && !mb.isDestroyed) action(mb);
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                if (!child.gameObject.isActiveSelf) continue;
                ForSubtree(child.gameObject, action);
            }
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.isEnabled == value) return;
            b.isEnabled = value;
            if (!(b is MonoBehaviour mb) || b.gameObject.isTemplate || !mb.isAwoken) return;
            if (value && b.gameObject.activeInHierarchy && !mb.isOnEnableCalled)
            {
                mb.isOnEnableCalled = true;
                SendMessage(mb, "OnEnable");
            }
            else if (!value && mb.isOnEnableCalled)
            {
                mb.isOnEnableCalled = false;
                SendMessage(mb, "OnDisable");
            }
        }

        internal static void Reparent(Transform t, Transform newParent)
        {
            bool wasActive = t.gameObject.activeInHierarchy;
            t.SetParentRaw(newParent);
            ActiveChanged(t.gameObject, wasActive);
        }

        // ---- destroy ----

        internal static void Destroy(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.isDestroyed || obj.isPendingDestroy) return;
            obj.isPendingDestroy = true;
            destroyQueue.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.isDestroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyComponent(c);
                go.isDestroyed = true;
                go.transform.SetParentRaw(null);
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.isDestroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.isDestroyed) return;
            if (c is MonoBehaviour mb)
            {
                Deactivated(mb);
                if (mb.isAwoken) SendMessage(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.isDestroyed = true;
        }

        // ---- instantiate ----

        internal static Object Instantiate(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool wasBuildingTemplate = buildingTemplate;
            buildingTemplate = false;
            GameObject copy = CloneTree(source, map);
            buildingTemplate = wasBuildingTemplate;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            // Only a template or a root gets the (Clone) suffix, so a copied child keeps its own
            // name, while Unity adds the suffix to every instantiated copy.
            if (source.isTemplate || source.transform.parent == null) copy.name = source.name + "(Clone)";
            copy.transform.SetParentRaw(parent);
            List<Component> created = map.Values.OfType<Component>().Where(c => !(c is Transform)).ToList();
            if (isBuilding)
            {
                pendingFill.AddRange(created);
            }
            else
            {
                foreach (Component c in created) Fill(c);
                if (copy.activeInHierarchy) ForSubtree(copy, mb => Awaken(mb));
            }
            return original is GameObject ? copy : map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.isActiveSelf = source.isActiveSelf;
            map[source] = copy;
            RectTransform from = (RectTransform)source.transform;
            RectTransform to = (RectTransform)copy.transform;
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.localEulerAngles = from.localEulerAngles;
            to.sizeDelta = from.sizeDelta;
            to.pivot = from.pivot;
            to.anchorMin = from.anchorMin;
            to.anchorMax = from.anchorMax;
            map[from] = to;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = copy;
                if (c is Behaviour b) ((Behaviour)n).isEnabled = b.isEnabled;
                if (n is MonoBehaviour added) behaviours.Add(added);
                copy.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParentRaw(copy.transform);
            }
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in AllFields(from.GetType()))
            {
                if (f.IsStatic || f.IsLiteral) continue;
                if (!IsSerialized(f) && !(from.GetType().Assembly == typeof(Engine).Assembly)) continue;
                f.SetValue(to, Remap(f.GetValue(from), map));
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object n) ? n : o;
            if (value is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                Array copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            if (value is Array plain) return plain.Clone();
            // Only UnityEngine.Object references inside the copied tree are redirected; an object
            // of a serializable class, a List of non-Object items and the items of a cloned array
            // are shared by source and copy, while Unity's Instantiate gives the copy its own.
            return value;
        }

        // ---- blank-scene fill ----

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.GetCustomAttribute<NonSerializedAttribute>() != null) return false;
            return f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return f;
                }
            }
        }

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Engine).Assembly; }

        // Gives every serialized field of a project component that is still null a blank stand-in.
        static void Fill(Component c)
        {
            // In Unity a reference field with nothing assigned in the scene stays null; here such
            // a field of a project component stays null only when Blank makes no value for its
            // type.
            if (c.isDestroyed || IsEngineType(c.GetType())) return;
            foreach (FieldInfo f in AllFields(c.GetType()))
            {
                if (!IsSerialized(f) || f.GetValue(c) != null) continue;
                object value = Blank(c, f.FieldType, f.Name, c.GetType().Name + "." + f.Name);
                if (value != null) f.SetValue(c, value);
            }
        }

        static object Blank(Component owner, Type type, string name, string key)
        {
            if (type == typeof(string)) return "";
            if (type == typeof(GameObject)) return NewChild(owner.gameObject, name);
            if (type == typeof(Sprite)) return Sprite.Blank(name);
            if (type == typeof(AudioClip)) return AudioClip.Blank(name);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (IsEngineType(type)) return NewChild(owner.gameObject, name).GetComponentOrAdd(type);
                return SceneInstance(owner.gameObject, type);
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                int size;
                // The size comes from ArraySizes under the class name, a dot and the field name,
                // or is 0 when no size is set; Unity gives an unassigned serialized array no
                // elements. With a size of 3 for a GameObject array, three new children are made,
                // named after the field with 0, 1 and 2 appended.
                ArraySizes.TryGetValue(key, out size);
                Array array = Array.CreateInstance(element, size);
                for (int i = 0; i < size; i++) array.SetValue(BlankElement(owner, element, name + i), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type.IsClass && type.GetCustomAttribute<SerializableAttribute>() != null && type.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        internal static void FillTemplateArray(GameObject root, string key, int size)
        {
            string[] parts = key.Split('.');
            Component owner = root.components.First(x => x.GetType().Name == parts[0]);
            FieldInfo f = AllFields(owner.GetType()).First(x => x.Name == parts[1]);
            Type element = f.FieldType.GetElementType();
            Array array = Array.CreateInstance(element, size);
            for (int i = 0; i < size; i++) array.SetValue(BlankElement(owner, element, parts[1] + i), i);
            f.SetValue(owner, array);
        }

        // An array element of a component type is a new child carrying that component.
        static object BlankElement(Component owner, Type element, string name)
        {
            if (element == typeof(GameObject)) return NewChild(owner.gameObject, name);
            if (element == typeof(Sprite)) return Sprite.Blank(name);
            if (typeof(Component).IsAssignableFrom(element)) return NewChild(owner.gameObject, name).GetComponentOrAdd(element);
            if (element == typeof(string)) return "";
            return element.IsValueType ? Activator.CreateInstance(element) : null;
        }

        static Component GetComponentOrAdd(this GameObject go, Type type)
        {
            return go.GetComponent(type) ?? go.AddComponent(type);
        }

        static GameObject NewChild(GameObject parent, string name)
        {
            bool wasTemplate = buildingTemplate;
            buildingTemplate = parent.isTemplate;
            GameObject child = new GameObject(name);
            buildingTemplate = wasTemplate;
            child.transform.SetParentRaw(parent.transform);
            return child;
        }

        // A field typed as a project behaviour gets the nearest one above it, else the scene's
        // instance, else a new root object named after the type.
        static Component SceneInstance(GameObject owner, Type type)
        {
            for (Transform t = owner.transform; t != null; t = t.parent)
            {
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            Component found = FindComponent(type, true);
            if (found != null) return found;
            if (type.IsAbstract) return null;
            return new GameObject(type.Name).AddComponent(type);
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            }
            messageCache[(type, name)] = m;
            return m;
        }

        static void SendMessage(MonoBehaviour mb, string message)
        {
            MethodInfo m = FindMethod(mb.GetType(), message);
            if (m == null || m.GetParameters().Length != 0) return;
            try
            {
                object result = m.Invoke(mb, null);
                // Any message that returns an IEnumerator is run as a coroutine, Awake and
                // OnEnable included, while Unity runs Start that way but not Awake or OnEnable.
                if (result is IEnumerator routine && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
        }

        public static void LogException(Exception e)
        {
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        // ---- frames ----

        /// <summary>Runs one frame; the action, if any, runs where a tap would (before Update).</summary>
        public static void Frame(Action input = null)
        {
            frameCount++;
            foreach (MonoBehaviour mb in behaviours.ToArray()) CallStart(mb);
            if (input != null)
            {
                try { input(); }
                catch (Exception e) { LogException(e is TargetInvocationException t ? t.InnerException : e); }
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.isDestroyed || !mb.isAwoken || !mb.isActiveAndEnabled) continue;
                CallStart(mb);
                CallUpdate(mb);
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.coroutines.Count == 0 || mb.isDestroyed || !mb.gameObject.activeInHierarchy) continue;
                foreach (Coroutine co in mb.coroutines.ToArray())
                {
                    if (!mb.isDestroyed && mb.gameObject.activeInHierarchy && co.IsReady()) co.Step();
                }
            }
            EndOfFrame();
        }

        // Update through a delegate made once per behaviour.
        static void CallUpdate(MonoBehaviour mb)
        {
            if (!mb.isUpdateResolved)
            {
                mb.isUpdateResolved = true;
                MethodInfo m = FindMethod(mb.GetType(), "Update");
                if (m != null && m.GetParameters().Length == 0 && m.ReturnType == typeof(void))
                {
                    mb.updateCall = (Action)Delegate.CreateDelegate(typeof(Action), mb, m);
                }
            }
            if (mb.updateCall == null) return;
            try { mb.updateCall(); }
            catch (Exception e) { LogException(e); }
        }

        static void CallStart(MonoBehaviour mb)
        {
            if (mb.isStarted || !mb.isAwoken || !mb.isActiveAndEnabled || mb.isDestroyed) return;
            mb.isStarted = true;
            SendMessage(mb, "Start");
        }

        static void EndOfFrame()
        {
            while (destroyQueue.Count > 0)
            {
                List<Object> queue = new List<Object>(destroyQueue);
                destroyQueue.Clear();
                foreach (Object o in queue) DestroyNow(o);
            }
            if (pendingScene != null) LoadSceneNow(pendingScene);
        }

        /// <summary>Quits the application as Unity does: OnApplicationQuit to the active behaviours, then the
        /// PreviewLabs store written to disk (UnityEngine.PlayerPrefs writes each change at once).</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                // Only OnApplicationQuit is sent. When Unity quits it then disables and destroys
                // every object, calling OnDisable and OnDestroy, which this stub does not do, so
                // the objects stay in the scene.
                if (!mb.isDestroyed && mb.isAwoken && mb.gameObject.activeInHierarchy) SendMessage(mb, "OnApplicationQuit");
            }
            PreviewLabs.PlayerPrefs.Save();
        }

        /// <summary>Runs frames for the given simulated time.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameSeconds - 1e-4);
            for (int i = 0; i < frames; i++) Frame();
        }
    }
}
