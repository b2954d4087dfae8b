// Stand-in for the Unity engine's player loop, driven by the host (not an engine API): the frame
// loop (scene loads, Start, Update, coroutines, LateUpdate, end-of-frame coroutines, deferred
// Destroy) with a fixed frame time so runs repeat, the messages found by reflection on the
// behaviours, the scenes the host registers, and the folders behind Application's paths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const int FramesPerSecond = 30;
        public const float FrameTime = 1f / FramesPerSecond;
        internal const string DontDestroyOnLoadScene = "DontDestroyOnLoad";

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        // The live ScriptableObjects, as the engine keeps them until destroyed (bundle data refers
        // to them by name, Assets.cs).
        static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
        static readonly List<KeyValuePair<AsyncOperation, Action>> pendingOperations = new List<KeyValuePair<AsyncOperation, Action>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string activeScene = "";
        internal static int frameCount;
        internal static double time;
        internal static double levelLoadTime;
        static string dataFolder;
        static string streamingAssetsFolder;
        static string persistentFolder;

        // Set by Quit (Application.Quit); RunFrames and RunUntil stop once it is set.
        public static bool QuitRequested { get; internal set; }

        // Folder whose files Resources.Load returns as TextAssets (SetDataFolder sets it to
        // <runFolder>/Data/Resources).
        public static string ResourcesFolder { get; set; }

        // ---- folders ----

        // Application.dataPath = <runFolder>/Data, streamingAssetsPath = <runFolder>/Data/StreamingAssets,
        // persistentDataPath = <runFolder>/Persistent; the folders are created.
        public static void SetDataFolder(string runFolder)
        {
            string root = Path.GetFullPath(runFolder);
            dataFolder = Path.Combine(root, "Data");
            streamingAssetsFolder = Path.Combine(dataFolder, "StreamingAssets");
            persistentFolder = Path.Combine(root, "Persistent");
            ResourcesFolder = Path.Combine(dataFolder, "Resources");
            Directory.CreateDirectory(streamingAssetsFolder);
            Directory.CreateDirectory(persistentFolder);
            Directory.CreateDirectory(ResourcesFolder);
        }

        static void EnsureFolders()
        {
            if (dataFolder == null)
                SetDataFolder(Path.Combine(Path.GetTempPath(), "UnityStandIn"));
        }

        internal static string DataPath
        {
            get { EnsureFolders(); return dataFolder; }
        }

        internal static string StreamingAssetsPath
        {
            get { EnsureFolders(); return streamingAssetsFolder; }
        }

        internal static string PersistentDataPath
        {
            get { EnsureFolders(); return persistentFolder; }
        }

        // ---- scenes ----

        // setup creates the scene's objects; it runs each time the scene is loaded.
        public static void RegisterScene(string name, Action setup)
        {
            scenes[name] = setup;
        }

        // A scene described in a file in the bundle form (AssetBundle): each object at its top level
        // is made in the scene, in the file's order, with its described components and values.
        public static void RegisterScene(string name, string sceneFile)
        {
            RegisterScene(name, delegate
            {
                AssetBundle scene = new AssetBundle(name, System.IO.File.ReadAllBytes(sceneFile));
                foreach (string objectName in scene.GetAllAssetNames())
                    Object.Instantiate(scene.LoadAsset<GameObject>(objectName)).objectName = objectName;
            });
        }

        // Loads a scene now: the scene objects (not DontDestroyOnLoad, not HideFlags.DontSave)
        // are destroyed and the scene's setup runs. A scene without setup loads empty.
        public static void LoadScene(string name)
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.destroyed || (object)go.transform.parentTransform != null || go.asset)
                    continue;
                if (go.sceneName == DontDestroyOnLoadScene || (go.hideFlags & HideFlags.DontSave) == HideFlags.DontSave)
                    continue;
                DestroyNow(go);
            }
            activeScene = name;
            levelLoadTime = time;
            Action setup;
            if (scenes.TryGetValue(name, out setup))
            {
                if (setup != null)
                    setup();
            }
            else
            {
                Debug.Log("Scene '" + name + "' has no setup registered; it loads empty.");
            }
        }

        internal static AsyncOperation Schedule(Action action)
        {
            AsyncOperation op = new AsyncOperation();
            pendingOperations.Add(new KeyValuePair<AsyncOperation, Action>(op, action));
            return op;
        }

        internal static void UnloadScene(string name)
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.destroyed && (object)go.transform.parentTransform == null && !go.asset && go.sceneName == name)
                    DestroyNow(go);
            }
        }

        // ---- frame loop ----

        public static void RunFrame()
        {
            frameCount++;
            time = (double)frameCount / FramesPerSecond;
            Input.NextFrame();

            KeyValuePair<AsyncOperation, Action>[] ops = pendingOperations.ToArray();
            pendingOperations.Clear();
            foreach (KeyValuePair<AsyncOperation, Action> op in ops)
            {
                op.Value();
                op.Key.done = true;
            }

            StartPending();
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (Runs(b))
                    Call(MessagesOf(b.GetType()).update, b, null);
            }
            Coroutines.Run(false);
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (Runs(b))
                    Call(MessagesOf(b.GetType()).lateUpdate, b, null);
            }
            Coroutines.Run(true);

            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list)
                    DestroyNow(o);
            }
            behaviours.RemoveAll(b => b.destroyed);
            gameObjects.RemoveAll(go => go.destroyed);
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++)
                RunFrame();
        }

        // Runs frames until cond() holds (checked before each frame) or maxFrames have run;
        // returns cond().
        public static bool RunUntil(Func<bool> cond, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !QuitRequested; i++)
            {
                if (cond())
                    return true;
                RunFrame();
            }
            return cond();
        }

        // Quits as the engine quits the player (Application.Quit, or the program closed): every
        // behaviour on an object active in the scene gets OnApplicationQuit, then no frame runs.
        public static void Quit()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.destroyed && b.go.liveActive)
                    Call(FindMessage(b.GetType(), "OnApplicationQuit", false), b, null);
            }
            QuitRequested = true;
        }

        // Destroys every object (with OnDisable/OnDestroy) and clears the frame loop, time, scene,
        // pending work and loaded resources for a fresh start. Registered scenes and the data
        // folders stay.
        public static void Reset()
        {
            // Objects made by OnDisable/OnDestroy while destroying (a singleton asked for again)
            // go in a further pass.
            for (int pass = 0; pass < 10 && gameObjects.Exists(go => !go.destroyed); pass++)
            {
                foreach (GameObject go in gameObjects.ToArray())
                {
                    if (!go.destroyed && (object)go.transform.parentTransform == null)
                        DestroyNow(go);
                }
            }
            gameObjects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            scriptables.Clear();
            pendingOperations.Clear();
            Coroutines.Clear();
            Resources.Clear();
            Input.Reset();
            frameCount = 0;
            time = 0;
            levelLoadTime = 0;
            activeScene = "";
            QuitRequested = false;
        }

        static bool Runs(MonoBehaviour b)
        {
            return !b.destroyed && b.started && b.enabledValue && b.go.liveActive;
        }

        static void StartPending()
        {
            bool any = true;
            for (int pass = 0; any && pass < 100; pass++)
            {
                any = false;
                foreach (MonoBehaviour b in behaviours.ToArray())
                {
                    if (b.started || b.destroyed || !b.enabledValue || !b.go.liveActive)
                        continue;
                    b.started = true;
                    any = true;
                    IEnumerator routine = Call(MessagesOf(b.GetType()).start, b, null) as IEnumerator;
                    if (routine != null)
                        Coroutines.Start(b, routine);
                }
            }
        }

        // ---- messages ----

        sealed class Messages
        {
            internal MethodInfo awake, onEnable, start, update, lateUpdate, onDisable, onDestroy;
        }

        static readonly Dictionary<Type, Messages> messages = new Dictionary<Type, Messages>();

        static Messages MessagesOf(Type type)
        {
            Messages m;
            if (!messages.TryGetValue(type, out m))
            {
                m = new Messages();
                m.awake = FindMessage(type, "Awake", false);
                m.onEnable = FindMessage(type, "OnEnable", false);
                m.start = FindMessage(type, "Start", false);
                m.update = FindMessage(type, "Update", false);
                m.lateUpdate = FindMessage(type, "LateUpdate", false);
                m.onDisable = FindMessage(type, "OnDisable", false);
                m.onDestroy = FindMessage(type, "OnDestroy", false);
                messages[type] = m;
            }
            return m;
        }

        // The method of that name (public or not, declared on the type or a base below the
        // engine's classes) with no parameter, or with one when withValue.
        internal static MethodInfo FindMessage(Type type, string name, bool withValue)
        {
            for (Type t = type; t != null && !Object.IsEngineBase(t); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                        continue;
                    int n = m.GetParameters().Length;
                    if (n == 0 || (n == 1 && withValue))
                        return m;
                }
            }
            return null;
        }

        // Calls a message; an exception it throws is logged, as the engine does, and the caller
        // goes on.
        internal static object Call(MethodInfo m, object target, object[] args)
        {
            if (m == null)
                return null;
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // The project's behaviours and scriptable objects come with their serialized fields set up
        // as the engine's serializer leaves them (Object.InitSerializedFields).
        // A ScriptableObject class without a parameterless constructor is made without running one,
        // as the engine does.
        internal static object NewInstance(Type type)
        {
            object o;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                o = Object.NewUninitialized(type);
            else
                o = Activator.CreateInstance(type, true);
            if (type.Assembly != typeof(Object).Assembly && (o is MonoBehaviour || o is ScriptableObject))
                Object.InitSerializedFields(o, 0);
            return o;
        }

        static void Activate(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                behaviours.Add(b);
                Call(MessagesOf(b.GetType()).awake, b, null);
            }
            if (!b.destroyed && b.enabledValue && !b.enableSent && b.go.liveActive)
            {
                b.enableSent = true;
                Call(MessagesOf(b.GetType()).onEnable, b, null);
            }
        }

        static void Deactivate(MonoBehaviour b)
        {
            if (b.enableSent)
            {
                b.enableSent = false;
                Call(MessagesOf(b.GetType()).onDisable, b, null);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null && c.go.liveActive)
                Activate(b);
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            MonoBehaviour b = behaviour as MonoBehaviour;
            if (b == null || b.destroyed || !b.awoken || (object)b.go == null || !b.go.liveActive)
                return;
            if (b.enabledValue)
                Activate(b);
            else
                Deactivate(b);
        }

        // Brings the object and its children in line with whether they are now active in the
        // scene: Awake/OnEnable when they become so, OnDisable (and their coroutines stop) when not.
        internal static void RefreshActive(GameObject go)
        {
            bool live = !go.destroyed && !go.dying && go.activeInHierarchy && !go.IsAsset;
            if (live != go.liveActive)
            {
                go.liveActive = live;
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b == null || b.destroyed)
                        continue;
                    if (live)
                    {
                        if (!go.liveActive)
                            break;
                        Activate(b);
                    }
                    else
                    {
                        Deactivate(b);
                        Coroutines.StopAll(b);
                    }
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                RefreshActive(child.gameObject);
        }

        internal static void AwakeScriptable(ScriptableObject so)
        {
            so.awoken = true;
            scriptables.Add(so);
            Messages m = MessagesOf(so.GetType());
            Call(m.awake, so, null);
            Call(m.onEnable, so, null);
        }

        // ---- destroying ----

        internal static void DestroyLater(Object obj)
        {
            if ((object)obj == null || obj.destroyed || pendingDestroy.Contains(obj))
                return;
            pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed || obj.dying)
                return;
            GameObject go = obj as GameObject;
            if ((object)go != null)
            {
                DestroyGameObject(go);
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            Component c = obj as Component;
            if ((object)c != null)
            {
                c.dying = true;
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null)
                {
                    Deactivate(b);
                    Coroutines.StopAll(b);
                    if (b.awoken)
                        Call(MessagesOf(b.GetType()).onDestroy, b, null);
                }
                c.destroyed = true;
                c.go.components.Remove(c);
                return;
            }
            ScriptableObject so = obj as ScriptableObject;
            if ((object)so != null && so.awoken)
            {
                so.dying = true;
                Messages m = MessagesOf(so.GetType());
                Call(m.onDisable, so, null);
                Call(m.onDestroy, so, null);
                scriptables.Remove(so);
            }
            obj.destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.children)
                Collect(child.gameObject, tree);
        }

        static void DestroyGameObject(GameObject root)
        {
            List<GameObject> tree = new List<GameObject>();
            Collect(root, tree);
            foreach (GameObject go in tree)
                go.dying = true;
            foreach (GameObject go in tree)
            {
                bool wasLive = go.liveActive;
                go.liveActive = false;
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b == null)
                        continue;
                    if (wasLive)
                        Deactivate(b);
                    Coroutines.StopAll(b);
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b != null && b.awoken && !b.destroyed)
                        Call(MessagesOf(b.GetType()).onDestroy, b, null);
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components)
                    c.destroyed = true;
                go.destroyed = true;
            }
            Transform parent = root.transform.parentTransform;
            if ((object)parent != null)
                parent.children.Remove(root.transform);
        }

        // ---- finding ----

        // The newest live ScriptableObject of the type with the name, or null.
        internal static ScriptableObject FindScriptable(Type type, string name)
        {
            for (int i = scriptables.Count - 1; i >= 0; i--)
            {
                ScriptableObject so = scriptables[i];
                if (!so.destroyed && type.IsInstanceOfType(so) && so.objectName == name)
                    return so;
            }
            return null;
        }

        // Components (or GameObjects) of the type on objects active in the scene, in creation order.
        internal static List<Object> FindObjects(Type type, bool firstOnly)
        {
            List<Object> result = new List<Object>();
            for (int i = 0; i < gameObjects.Count; i++)
            {
                GameObject go = gameObjects[i];
                if (go.destroyed || !go.liveActive)
                    continue;
                if (type.IsInstanceOfType(go))
                    result.Add(go);
                foreach (Component c in go.components)
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                        result.Add(c);
                }
                if (firstOnly && result.Count > 0)
                    break;
            }
            return result;
        }
    }
}
