/*
 * Exposes CLR types and enum values to the Lua runtime by building Lua source strings and running
 * them. Module-scoped routines share a global scratch variable, swig_module: they bind it to
 * _G[module], creating that table if it is absent, write entries through it, and then mostly reset
 * it to nil. RegisterModule<T> chains the steps: it registers the module type, adds constructor
 * wrappers for its types, and then adds its enums.
 */
using System;
using SharpLua;
using System.Reflection;

namespace sys.script {
    public static class SwigWrapper {
        /// <summary>
        /// With no module, defines a global named after the type's short name. Otherwise the
        /// function goes into the module table. For example, type A.B in module "m" gives m.B =
        /// function(...) return clr.create("A.B",...) end.
        /// </summary>
        public static void AddType (string module, Type type) {
            if (module == null || string.IsNullOrEmpty (module)) {
                LuaRuntime.Run (type.Name + " = function(...) return clr.create(\"" + type.FullName + "\",...) end");
            } else {
                // The table is created only when it is missing, so entries from earlier
                // registrations into the same module survive.
                LuaRuntime.Run ("swig_module = _G[\"" + module + "\"] if swig_module == nil then swig_module = {} _G[\"" + module + "\"] = swig_module end");
                LuaRuntime.Run ("swig_module." + type.Name + " = function(...) return clr.create(\"" + type.FullName + "\",...) end");
                // Clears the scratch global so it does not stay bound to the module table.
                LuaRuntime.Run ("swig_module = nil");
            }
        }

        /// <summary>
        /// Works like AddType for each type, and also stores the Type object itself under
        /// type_&lt;Name&gt; beside the constructor function.
        /// </summary>
        public static void AddTypes (string module, Type[] types) {
            if (module == null || string.IsNullOrEmpty (module)) {
                foreach (var type in types) {
                    LuaRuntime.Run (type.Name + " = function(...) return clr.create(\"" + type.FullName + "\",...) end");
                    // comment the 3 lines below, if you do not want to cast to clr.type_xxx type without calling 'create' function on client side  
                    LuaRuntime.SetVariable ("type", type);
                    // A Type object can't be written as Lua source, so it is passed in through the
                    // temporary global "type", copied, and then that global is cleared.
                    LuaRuntime.Run ("type_" + type.Name + " = type");
                    LuaRuntime.SetVariable ("type", null);
                }
            } else {
                LuaRuntime.Run ("swig_module = _G[\"" + module + "\"] if swig_module == nil then swig_module = {} _G[\"" + module + "\"] = swig_module end");
                foreach (var type in types) {
                    LuaRuntime.Run ("swig_module." + type.Name + " = function(...) return clr.create(\"" + type.FullName + "\",...) end");
                    // comment the 3 lines below, if you do not want to cast to clr.type_xxx type without calling 'create' function on client side
                    LuaRuntime.SetVariable ("type", type);
                    LuaRuntime.Run ("swig_module.type_" + type.Name + " = type");
                    LuaRuntime.SetVariable ("type", null);
                }
                LuaRuntime.Run ("swig_module = nil");
            }
        }

        /// <summary>
        /// The module name is T's short type name. Both enum passes, first the namespace scans and
        /// then the explicit list, use the same StrongEnums flag.
        /// </summary>
        public static void RegisterModule<T> () where T : ISwigModule, new () {
            Type type = typeof(T);
            var obj = new T ();
            LuaRuntime.RegisterModule (type);
            AddTypes (type.Name, obj.RegisteredTypes);
            foreach (var space in obj.RegisteredEnumNamespaces) {
                RegisterEnums (type.Name, space, obj.StrongEnums);
            }
            RegisterEnums (type.Name, obj.RegisteredEnums, obj.StrongEnums);
        }

        /// <summary>
        /// Searches only the executing assembly, using an exact ordinal namespace match. Nested
        /// types share their outer namespace, so they are included.
        /// </summary>
        static Type[] GetTypesInNamespace (string nameSpace) {
            Assembly asm = Assembly.GetExecutingAssembly ();
            return Array.FindAll (asm.GetTypes (), t => String.Equals (t.Namespace, nameSpace, StringComparison.Ordinal));
        }

        /// <summary>
        /// Non-enum types are skipped, which lets a namespace scan pass every type in. Nested enums
        /// get their declaring type's name as a prefix: member Red of enum Color inside class Paint
        /// becomes swig_module.Paint_Red.
        /// </summary>
        static void RegisterEnum (Type type, bool strong) {
            if (type.IsEnum) {
                var names = Enum.GetNames (type);
                var values = Enum.GetValues (type);
                string prefix = string.Empty;
                if (type.DeclaringType != null)
                    prefix = type.DeclaringType.Name + "_";
                for (int i = 0; i < values.Length; i++)
                    if (strong) {
                        // Strong mode stores the boxed enum value, so Lua receives the CLR enum
                        // rather than a plain number.
                        LuaRuntime.GetLua () ["swig_module." + prefix + names [i]] = values.GetValue (i);
                    } else {
                        // Weak mode emits a numeric literal, for example "swig_module.Paint_Red =
                        // 0".
                        LuaRuntime.Run ("swig_module." + prefix + names [i] + " = " + (int)values.GetValue (i));
                    }
                LuaRuntime.GetLua () ["temp"] = null;
            }
        }

        /// <summary>
        /// swig_module is bound before the loop because RegisterEnum writes through it.
        /// </summary>
        public static void RegisterEnums (string module, Type[] enums, bool strong) {
            LuaRuntime.Run ("swig_module = _G[\"" + module + "\"] if swig_module == nil then swig_module = {} _G[\"" + module + "\"] = swig_module end");
            foreach (var type in enums) {
                RegisterEnum (type, strong);
            }
            LuaRuntime.Run ("swig_module = nil");
        }

        public static void RegisterEnums (string module, string name_space, bool strong) {
            LuaRuntime.Run ("swig_module = _G[\"" + module + "\"] if swig_module == nil then swig_module = {} _G[\"" + module + "\"] = swig_module end");
            var types = GetTypesInNamespace (name_space);
            foreach (var type in types) {
                RegisterEnum (type, strong);
            }
            LuaRuntime.Run ("swig_module = nil");
        }

        /// <summary>
        /// An empty module targets _G directly. The function text is spliced in as Lua source, so
        /// "function(x) return x end" becomes the value of swig_module["name"].
        /// </summary>
        public static void RegisterLuaFunc (string module, string name, string function) {
            if (string.IsNullOrEmpty (module)) {
                LuaRuntime.Run ("swig_module = _G");
            } else {
                LuaRuntime.Run ("swig_module = _G[\"" + module + "\"] if swig_module == nil then swig_module = {} _G[\"" + module + "\"] = swig_module end");
            }
            LuaRuntime.Run ("swig_module[\"" + name + "\"] = " + function);
        }
    }
}
