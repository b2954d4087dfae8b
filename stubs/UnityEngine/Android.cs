// Stand-in for the Unity engine API: the Android Java bridge (AndroidJavaClass/Object, AndroidJNI).
// There is no Java VM here. A Java class resolves to the C# class of the same full name (for
// "com.rentalia.SOLVEDEXWeb", the C# type com.rentalia.SOLVEDEXWeb) and its members are called by
// reflection. A class that nothing stands in for is not found: AndroidJavaClass throws as Java would,
// AndroidJNI.FindClass answers IntPtr.Zero and JNI calls on a zero handle do nothing and answer the default.
// The engine's own Java side that the files reach (UnityPlayer.currentActivity and its package info)
// stands at the end of this file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    /// <summary>
    /// Only the boolean, int and object slots exist here. Unity's jvalue is a union that also has
    /// byte, char, short, long, float and double fields, which a call here cannot pass.
    /// </summary>
    public struct jvalue
    {
        public bool z;
        public int i;
        public IntPtr l;
    }

    // The bridge: Java names to C# types, references to handles, calls by reflection.
    internal static class JavaBridge
    {
        private static readonly Dictionary<long, object> refs = new Dictionary<long, object>();
        private static long lastRef;

        internal sealed class MethodRef
        {
            public Type type;
            public string name;
        }

        internal static Type FindType(string javaName)
        {
            string name = javaName.Replace('/', '.').Replace('$', '+');
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(name, false);
                if (t != null)
                    return t;
            }
            return null;
        }

        internal static IntPtr Ref(object o)
        {
            if (o == null)
                return IntPtr.Zero;
            lock (refs)
            {
                refs[++lastRef] = o;
                return new IntPtr(lastRef);
            }
        }

        internal static object Deref(IntPtr p)
        {
            object o;
            lock (refs)
                return p != IntPtr.Zero && refs.TryGetValue(p.ToInt64(), out o) ? o : null;
        }

        internal static void Delete(IntPtr p)
        {
            lock (refs)
                refs.Remove(p.ToInt64());
        }

        internal static object Unwrap(object arg)
        {
            AndroidJavaObject o = arg as AndroidJavaObject;
            return o != null ? o.instance : arg;
        }

        /// <summary>
        /// Overloads match by name and argument count, and each argument goes through
        /// Convert.ChangeType, so a string "5" can fill an int parameter where Java would find no
        /// method.
        /// </summary>
        internal static object Call(Type type, object target, string name, object[] args)
        {
            BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            args = args.Select(Unwrap).ToArray();
            foreach (MethodInfo m in type.GetMethods(flags).Where(m => m.Name == name && m.GetParameters().Length == args.Length))
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] converted = new object[args.Length];
                bool ok = true;
                for (int i = 0; i < args.Length && ok; i++)
                    ok = TryConvert(args[i], ps[i].ParameterType, out converted[i]);
                if (ok)
                    return m.Invoke(target, converted);
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + type.FullName + "." + name);
        }

        internal static object Get(Type type, object target, string name)
        {
            BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            FieldInfo f = type.GetField(name, flags);
            if (f != null)
                return f.GetValue(target);
            PropertyInfo p = type.GetProperty(name, flags);
            if (p != null)
                return p.GetValue(target);
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + name);
        }

        private static bool TryConvert(object value, Type to, out object result)
        {
            result = value;
            if (value == null)
                return !to.IsValueType;
            if (to.IsInstanceOfType(value))
                return true;
            try
            {
                result = Convert.ChangeType(value, to);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static T As<T>(object value)
        {
            if (value == null)
                return default(T);
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(value);
            return (T)Convert.ChangeType(value, typeof(T));
        }

        // JNI arguments take their Java type from the called method's parameters.
        internal static object[] FromJValues(MethodRef method, jvalue[] args)
        {
            MethodInfo m = method.type.GetMethods().FirstOrDefault(x => x.Name == method.name && x.GetParameters().Length == args.Length);
            if (m == null)
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + method.type.FullName + "." + method.name);
            ParameterInfo[] ps = m.GetParameters();
            object[] values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                Type t = ps[i].ParameterType;
                jvalue v = args[i];
                values[i] = t == typeof(bool) ? v.z : t == typeof(int) ? (object)v.i : Unwrap(Deref(v.l));
            }
            return values;
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly object instance;
        internal readonly Type type;

        internal AndroidJavaObject(object instance)
        {
            this.instance = instance;
            type = instance.GetType();
        }

        internal AndroidJavaObject(Type type)
        {
            this.type = type;
        }

        protected static Type Resolve(string className)
        {
            Type t = JavaBridge.FindType(className);
            if (t == null)
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            return t;
        }

        public T Call<T>(string methodName, params object[] args) { return JavaBridge.As<T>(JavaBridge.Call(type, instance, methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { JavaBridge.Call(type, null, methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return JavaBridge.As<T>(JavaBridge.Call(type, null, methodName, args)); }
        public T Get<T>(string fieldName) { return JavaBridge.As<T>(JavaBridge.Get(type, instance, fieldName)); }
        public T GetStatic<T>(string fieldName) { return JavaBridge.As<T>(JavaBridge.Get(type, null, fieldName)); }
        /// <summary>
        /// Each call registers a fresh handle, whereas Unity returns the same global reference
        /// every time.
        /// </summary>
        public IntPtr GetRawObject() { return JavaBridge.Ref(instance); }

        /// <summary>
        /// Does nothing here; in Unity it releases the Java reference the object holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(Resolve(className))
        {
        }
    }

    public static class AndroidJNI
    {
        public static IntPtr FindClass(string name) { return JavaBridge.Ref(JavaBridge.FindType(name)); }
        public static IntPtr NewLocalRef(IntPtr obj) { return JavaBridge.Ref(JavaBridge.Deref(obj)); }
        public static void DeleteLocalRef(IntPtr obj) { JavaBridge.Delete(obj); }
        public static IntPtr NewStringUTF(string bytes) { return JavaBridge.Ref(bytes); }

        /// <summary>
        /// The signature is ignored, unlike JNI, where it picks the overload. FromJValues later
        /// takes the first method with this name and argument count.
        /// </summary>
        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig) { return MethodId(clazz, name); }
        public static IntPtr GetMethodID(IntPtr clazz, string name, string sig) { return MethodId(clazz, name); }

        private static IntPtr MethodId(IntPtr clazz, string name)
        {
            Type t = JavaBridge.Deref(clazz) as Type;
            return t == null ? IntPtr.Zero : JavaBridge.Ref(new JavaBridge.MethodRef { type = t, name = name });
        }

        private static object Invoke(IntPtr target, IntPtr methodID, jvalue[] args, bool isStatic)
        {
            JavaBridge.MethodRef m = JavaBridge.Deref(methodID) as JavaBridge.MethodRef;
            object obj = JavaBridge.Deref(target);
            if (m == null || obj == null)
                return null;
            object[] values = JavaBridge.FromJValues(m, args);
            if (m.name == "<init>")
                return Activator.CreateInstance(m.type, values);
            return JavaBridge.Call(m.type, isStatic ? null : obj, m.name, values);
        }

        public static void CallStaticVoidMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { Invoke(clazz, methodID, args, true); }
        public static bool CallStaticBooleanMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { object r = Invoke(clazz, methodID, args, true); return r is bool && (bool)r; }
        public static string CallStaticStringMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { return Invoke(clazz, methodID, args, true) as string; }
        public static IntPtr CallStaticObjectMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { return JavaBridge.Ref(Invoke(clazz, methodID, args, true)); }
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return JavaBridge.Ref(Invoke(obj, methodID, args, false)); }
        public static IntPtr NewObject(IntPtr clazz, IntPtr methodID, jvalue[] args) { return JavaBridge.Ref(Invoke(clazz, methodID, args, true)); }
    }

    public static class AndroidJNIHelper
    {
        /// <summary>
        /// Only casts the object the handle stands for, whereas Unity copies the Java array into a
        /// new C# array.
        /// </summary>
        public static ArrayType ConvertFromJNIArray<ArrayType>(IntPtr array)
        {
            return (ArrayType)JavaBridge.Deref(array);
        }
    }
}

// The engine's Java side: the player activity the bridge hands out, with the package information
// of the player settings. Those settings are an engine asset not held here, so they read as a new
// project's: version "1.0", version code 1.
namespace com.unity3d.player
{
    public static class UnityPlayer
    {
        public static readonly android.app.Activity currentActivity = new android.app.Activity();
    }
}

namespace android.app
{
    public class Activity
    {
        /// <summary>
        /// Answers the activity itself, where Android gives a separate application Context.
        /// </summary>
        public Activity getApplicationContext() { return this; }
        public string getPackageName() { return "com.DefaultCompany." + System.AppDomain.CurrentDomain.FriendlyName; }
        public android.content.pm.PackageManager getPackageManager() { return new android.content.pm.PackageManager(); }
    }
}

namespace android.content.pm
{
    public class PackageManager
    {
        /// <summary>
        /// Both arguments are ignored; on Android an unknown package name throws
        /// NameNotFoundException instead.
        /// </summary>
        public PackageInfo getPackageInfo(string packageName, int flags) { return new PackageInfo(); }
    }

    public class PackageInfo
    {
        public string versionName = "1.0";
        public int versionCode = 1;
    }
}
