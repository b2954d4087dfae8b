// Stands in for the Lua state object that SharpLua's LuaRuntime.GetLua() hands out; it wraps a
// MoonSharp script. Values are written by dotted global paths ("a.b.c").
using System;
using System.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace SharpLua
{
    public class Lua
    {
        public Script Script { get; private set; }

        public Lua()
        {
            // CLR objects handed to scripts (types, enums, instances) need no registration first.
            UserData.RegistrationPolicy = InteropRegistrationPolicy.Automatic;
            Script = new Script();
            Table clr = new Table(Script);
            clr["create"] = (Func<ScriptExecutionContext, CallbackArguments, DynValue>)Create;
            Script.Globals["clr"] = clr;
        }

        public object this[string path]
        {
            set
            {
                string[] parts = path.Split('.');
                Table table = Script.Globals;
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    DynValue next = table.Get(parts[i]);
                    if (next.Type != DataType.Table)
                    {
                        throw new ScriptRuntimeException(string.Format("'{0}' is not a table in '{1}'", parts[i], path));
                    }
                    table = next.Table;
                }
                table[parts[parts.Length - 1]] = DynValue.FromObject(Script, value);
            }
        }

        /// <summary>
        /// clr.create(fullTypeName, ...): builds an instance with the first public constructor
        /// whose parameter count matches the arguments, converting Lua numbers and strings.
        /// </summary>
        private DynValue Create(ScriptExecutionContext context, CallbackArguments args)
        {
            string typeName = args.AsType(0, "create", DataType.String).String;
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(typeName))
                .FirstOrDefault(t => t != null);
            if (type == null)
            {
                throw new ScriptRuntimeException("clr.create: unknown type " + typeName);
            }
            object[] values = new object[args.Count - 1];
            foreach (var ctor in type.GetConstructors())
            {
                var parameters = ctor.GetParameters();
                if (parameters.Length != values.Length)
                {
                    continue;
                }
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = args[i + 1].ToObject(parameters[i].ParameterType);
                }
                return DynValue.FromObject(Script, ctor.Invoke(values));
            }
            throw new ScriptRuntimeException(string.Format("clr.create: {0} has no constructor taking {1} arguments", typeName, values.Length));
        }
    }
}
