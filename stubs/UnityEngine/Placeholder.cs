// Stand-in engine behaviour for engine assets the project does not describe (art, sounds; see
// PLAN.md): blank placeholders. A placeholder GameObject holds only what it is given; a component
// added to it gets a blank placeholder for each null GameObject, Component or ScriptableObject
// reference among its serialized fields (public or [SerializeField]), and null lists and arrays
// become empty. Placeholders made for fields sit one level deeper; from MaxDepth on, no more are made.
// A field of the project's own types (a menu's target, a Grid, an entity) is never filled: only a
// description or the code gives one. A described prefab (a bundle asset, see AssetBundle) adds nothing it is asked
// for; its components get blanks only for engine and package references (FillDescribed).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Placeholder
    {
        const int MaxDepth = 3;

        // A blank placeholder object in the scene, for the objects a scene asset would hold.
        public static GameObject CreateGameObject(string name)
        {
            return NewGameObject(name, null, true, 0);
        }

        // A blank loaded asset of the given type: a prefab (GameObject, or the asked-for component
        // on one), a ScriptableObject, or another asset made with its parameterless constructor.
        // Null for a type it cannot make.
        public static Object CreateAsset(Type type, string name)
        {
            if (type == typeof(GameObject) || type == typeof(Object) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = NewGameObject(name, null, false, 0);
                return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : go;
            }
            if (type.IsAbstract)
                return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return NewScriptable(type, name, 0);
            try
            {
                Object o = (Object)Activator.CreateInstance(type, true);
                o.objectName = name;
                return o;
            }
            catch (MissingMethodException)
            {
                return null;
            }
        }

        static GameObject NewGameObject(string name, Component owner, bool inScene, int depth)
        {
            GameObject go = new GameObject(name);
            go.placeholderDepth = depth;
            if ((object)owner != null)
            {
                go.transform.SetParent(owner.transform, false);
            }
            else if (!inScene)
            {
                go.asset = true;
                Engine.RefreshActive(go);
            }
            return go;
        }

        static ScriptableObject NewScriptable(Type type, string name, int depth)
        {
            ScriptableObject so = (ScriptableObject)Engine.NewInstance(type);
            so.objectName = name;
            Fill(so, depth);
            Engine.AwakeScriptable(so);
            return so;
        }

        static bool CanAdd(Type type)
        {
            return !type.IsAbstract && !type.ContainsGenericParameters && !IsOwnType(type);
        }

        // The project's own types, which only a description or the code gives: those outside the
        // stand-ins' assembly.
        static bool IsOwnType(Type type)
        {
            return type.Assembly != typeof(Placeholder).Assembly;
        }

        // A component of a described prefab: each unset reference to an engine or package object
        // (a sprite, a sound, a label and its object) gets a blank one that adds nothing it is asked
        // for, down to MaxDepth levels; references to the project's own types stay unset.
        internal static void FillDescribed(Object target, int depth)
        {
            foreach (FieldInfo f in Object.SerializedFields(target.GetType()))
            {
                if (depth < MaxDepth && f.GetValue(target) == null)
                {
                    Object value = Blank(target as Component, f.FieldType, f.Name, depth);
                    if ((object)value != null)
                        f.SetValue(target, value);
                }
            }
        }

        // A blank engine or package object for a reference of the given type on owner (a GameObject
        // or component on a new child of owner's), or null for the project's own types.
        internal static Object Blank(Component owner, Type t, string name, int depth)
        {
            if (!CanAdd(t))
                return null;
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                if ((object)owner == null)
                    return null;
                GameObject go = new GameObject(name);
                go.transform.SetParent(owner.transform, false);
                if (t == typeof(GameObject))
                    return go;
                Component c = go.GetComponent(t) ?? go.AddComponent(t);
                FillDescribed(c, depth + 1);
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(t))
                return NewScriptable(t, name, MaxDepth);
            return typeof(Object).IsAssignableFrom(t) ? CreateAsset(t, name) : null;
        }

        internal static void Fill(Object target, int depth)
        {
            Component owner = target as Component;
            foreach (FieldInfo f in Object.SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null)
                    continue;
                Type t = f.FieldType;
                if (t.IsArray)
                {
                    f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                    continue;
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    f.SetValue(target, Activator.CreateInstance(t));
                    continue;
                }
                if (depth >= MaxDepth)
                    continue;
                Object value = null;
                if (t == typeof(GameObject))
                    value = NewGameObject(f.Name, owner, false, depth + 1);
                else if (typeof(Component).IsAssignableFrom(t) && CanAdd(t))
                    value = NewGameObject(f.Name, owner, false, depth + 1).GetComponent(t);
                else if (typeof(ScriptableObject).IsAssignableFrom(t) && CanAdd(t))
                    value = NewScriptable(t, f.Name, depth + 1);
                if ((object)value != null)
                    f.SetValue(target, value);
            }
        }
    }
}
