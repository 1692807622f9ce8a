/*
 * Writes Type and MethodInfo values into a SerializationInfo as name strings and resolves those
 * names back to live reflection objects when read. In each class, SetData stores the identifying
 * strings and GetData turns them back into objects. SerializableMethodInfo resolves its declaring
 * type through SerializableType.FindType and then picks a method by name and by a semicolon-joined
 * list of parameter type names. A name that cannot be resolved yields null rather than an
 * exception.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using PelsaVan.ComponentModel;
using PelsaVan.Linq.Expressions;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.Runtime.Serialization
{
    [Serializable]
    internal sealed class SerializableType : Serializable<Type>
    {
        private const String
            __ClassName = "ClassName";
        private SerializableType(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        public SerializableType(Type item)
            : base(item)
        {
        }

        protected sealed override Type GetData(SerializationInfo info, StreamingContext context)
        {
            // FindType returns null when no assembly holds the name, so a missing type
            // deserializes as null.
            return FindType(info.GetString(__ClassName));
        }
        /// <summary>
        /// Looks the name up with Type.GetType, then among the program's assemblies.
        /// </summary>
        internal static Type FindType(string type_name)
        {
            // A name without an assembly part is searched only in the calling assembly and the
            // core library, so other types need the loop below.
            Type type = Type.GetType(type_name);
            if (type == null)
            {
                foreach (var ass in ModuleInfoExtensions.GetAssemblies(CompilerOptions.CompoundAllAssemblies))
                {
                    var ts = ass.GetTypes();
                    // The match is exact and case-sensitive on FullName, and the first assembly in
                    // enumeration order that has it wins.
                    type = ts.Where(t => t.FullName == type_name).FirstOrDefault();
                    if (type != null)
                        break;
                }
            }
            return type;
        }
        protected sealed override void SetData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(__ClassName, Item.FullName);
        }
    }
    [Serializable]
    internal sealed class SerializableMethodInfo : Serializable<MethodInfo>
    {
        /// <summary>
        /// The class key uses the same string as SerializableType's key.
        /// </summary>
        private const String
            __MethodClass = "ClassName",
            __MethodName = "MethodName",
            __MethodParameters = "MethodParameters";
        private SerializableMethodInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        public SerializableMethodInfo(MethodInfo item)
            : base(item)
        {
        }
        protected sealed override MethodInfo GetData(SerializationInfo info, StreamingContext context)
        {
            var type_name = info.GetString(__MethodClass);
            var met_name = info.GetString(__MethodName);
            if (type_name == null || met_name == null)
                return null;
            Type type = SerializableType.FindType(type_name);
            if (type == null)
                return null;
            // The parameter types pick one overload, public or not; data written before they were
            // stored has only the name, looked up as then, or else among the non-public methods.
            String parameters = null;
            // Entries are scanned instead of calling GetString, because GetString throws
            // SerializationException when the key is absent.
            foreach (SerializationEntry entry in info)
                if (entry.Name == __MethodParameters)
                    parameters = (String)entry.Value;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            // DeclaredOnly is safe here because SetData records DeclaringType, so the method is
            // declared on the resolved type.
            var method = parameters == null
                ? type.GetMethod(met_name) ?? type.GetMethod(met_name, flags)
                : type.GetMethods(flags).FirstOrDefault(m => m.Name == met_name && ParameterTypes(m) == parameters);
            return method;
        }
        protected sealed override void SetData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(__MethodClass, Item.DeclaringType.FullName);
            info.AddValue(__MethodName, Item.Name);
            // For (int, string) this stores "System.Int32;System.String". A parameterless method
            // stores an empty string, which is not null, so it still takes the overload-matching
            // path.
            info.AddValue(__MethodParameters, ParameterTypes(Item));
        }
        static String ParameterTypes(MethodInfo method)
        {
            return String.Join(";", method.GetParameters().Select(p => p.ParameterType.ToString()));
        }
    }
}
