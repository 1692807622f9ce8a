/*
 * Reflection helpers written as extension methods. They print environment and assembly attribute
 * details, sort the assemblies reachable from the entry assembly into groups used to fill compiler
 * references, render stack frames together with the source statement each one points at, and
 * answer type questions such as inheritance, castability and C#-style names. The generic part
 * infers and rebinds type arguments: a member is mapped to its fully open definition, its
 * parameter and return types are unified against requested types with variance-aware casts, and
 * the member is then found again on the newly built declaring type. One assembly set is built at
 * type initialization and shared by GetAssemblies, SetOptions and GetSubclasses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

using PelsaVan.Collections.Generic;
using PelsaVan.Text;

namespace PelsaVan.Reflection {
    public static class ModuleInfoExtensions {
        #region Assembly
        #region Information Writing
        public static void WriteInformation(this TextWriter writer, Assembly entryAssembly = null, AssemblyInfoFormats options = AssemblyInfoFormats.CompoundAll) {
            Checker.NotNull(writer);

            if((options & AssemblyInfoFormats.Process) != 0) writer.WriteLine("PROC:" + (Environment.Is64BitProcess ? "64bit" : "32bit"));
            if((options & AssemblyInfoFormats.OSVersion) != 0) writer.WriteLine("OS  :" + Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " x64" : ""));
            if((options & AssemblyInfoFormats.MachineName) != 0) writer.WriteLine("PC  :" + Environment.MachineName);
            if((options & AssemblyInfoFormats.User) != 0) writer.WriteLine("USER:" + Environment.UserDomainName + "/" + Environment.UserName);

            // A blank line separates the environment block from the assembly block only when bits
            // of both compound groups and InsertLine are all set.
            if((options & AssemblyInfoFormats.CompoundAssembly) != 0 && (options & AssemblyInfoFormats.CompoundEnvironment) != 0 && (options & AssemblyInfoFormats.InsertLine) != 0)
                writer.WriteLine();

            // An explicit argument takes precedence over the process entry assembly.
            entryAssembly = entryAssembly ?? Assembly.GetEntryAssembly();

            if((options & AssemblyInfoFormats.CompoundAssemblyID) != 0) {
                if((options & AssemblyInfoFormats.AssemblyName) != 0) writer.Write(entryAssembly.GetProductName());

                if((options & AssemblyInfoFormats.AssemblyVersion) != 0) {
                    var version = entryAssembly.GetProductVersion();
                    if(version.Length > 0) version = "  Ver." + version;
                    writer.Write(version);
                }

                // When the identification block is requested it ends with two line breaks, one
                // after name and version and one after the configuration, even if the name,
                // version or configuration flags are off.
                writer.WriteLine();
                if((options & AssemblyInfoFormats.AssemblyConfiguration) != 0) writer.Write(entryAssembly.GetProductConfiguration());
                writer.WriteLine();
            }

            if((options & AssemblyInfoFormats.AssemblyTradeMark) != 0) {
                var trademark = entryAssembly.GetProductTrademark();
                // A present trademark is indented and wrapped, so "Foo" becomes "    (Foo)  ".
                if(trademark.Length > 0) trademark = "    (" + trademark + ")  ";
                writer.WriteLine(trademark);
            }

            if((options & AssemblyInfoFormats.AssemblyDescription) != 0) writer.WriteLine(entryAssembly.GetProductDescription());

            // Written only when the flag is set and ModuleInfo reports the current thread as
            // single-threaded apartment.
            if((options & AssemblyInfoFormats.AssemblySTAThread) != 0 && ModuleInfo.IsSTAThread)
                writer.WriteLine("Single-Threaded Apartment");

            if((options & AssemblyInfoFormats.AssemblyCopyright) != 0) {
                writer.WriteLine(entryAssembly.GetProductCopyright());

                var company = entryAssembly.GetProductCompany();
                if(company.Length > 0) company = "(" + company + ")";
                writer.WriteLine(company);
            }
        }

        #region Assembly Properties
        /// <summary>
        /// Each getter takes the first matching attribute declared on the assembly through
        /// GetAttributeProperty and yields an empty string instead of null.
        /// </summary>
        public static string GetProductName(this Assembly assembly) {
            return assembly.GetAttributeProperty((AssemblyProductAttribute att) => att.Product);
        }
        public static string GetProductTrademark(this Assembly assembly) {
            return assembly.GetAttributeProperty((AssemblyTrademarkAttribute att) => att.Trademark);
        }
        /// <summary>
        /// Reads AssemblyFileVersionAttribute, not the version in the assembly name, so the two can
        /// differ.
        /// </summary>
        public static string GetProductVersion(this Assembly assembly) {
            return assembly.GetAttributeProperty((AssemblyFileVersionAttribute att) => att.Version);
        }
        public static string GetProductConfiguration(this Assembly assembly) {
            return assembly.GetAttributeProperty((AssemblyConfigurationAttribute att) => att.Configuration);
        }
        public static string GetProductCompany(this Assembly assembly) {
            return assembly.GetAttributeProperty((AssemblyCompanyAttribute att) => att.Company);
        }
        public static string GetProductCopyright(this Assembly assembly) {
            return assembly.GetAttributeProperty((AssemblyCopyrightAttribute att) => att.Copyright);
        }
        public static string GetProductDescription(this Assembly assembly) {
            return assembly.GetAttributeProperty((AssemblyDescriptionAttribute att) => att.Description);
        }

        /// <summary>
        /// Inherited attributes are not requested. The ?? turns both a missing attribute and a null
        /// property value into an empty string, so callers can test Length without a null check.
        /// </summary>
        private static string GetAttributeProperty<T>(this Assembly assembly, Func<T, string> selecter)
            where T : class {

            return assembly.GetCustomAttributes(false)
                .OfType<T>()
                .Select(selecter)
                .FirstOrDefault() ?? "";
        }
        #endregion

        /// <summary>
        /// Namespaces come from exported, non-nested public types; Distinct removes repeats, so an
        /// assembly with many types in one namespace yields that namespace once.
        /// </summary>
        public static IEnumerable<string> GetNamespaces(this Assembly assembly) {
            return assembly.GetExportedTypes()
                .Where(t => t.IsPublic && !t.IsNestedType())
                .Select(t => t.Namespace)
                .Where()
                .Distinct();
        }
        #endregion
        #region Assembly Set
        /// <summary>
        /// The complete set is answered from the cache computed at type initialization; other flag
        /// combinations rebuild their set lazily on each call.
        /// </summary>
        public static IEnumerable<Assembly> GetAssemblies(this CompilerOptions assemblySet) {
            if(assemblySet == CompilerOptions.CompoundAllAssemblies) return __all_assembly;

            return GetAssembliesCore(assemblySet);
        }
        /// <summary>
        /// Built by GetAssembliesCore while this field is still null, so that first run starts from
        /// the entry assembly's references; ToArray fixes the result once so later enumerations
        /// neither reload nor reorder it.
        /// </summary>
        private static readonly ReadOnlyVector<Assembly> __all_assembly = GetAssembliesCore(CompilerOptions.CompoundAllAssemblies).ToArray().ToReadOnlyVector();
        private static IEnumerable<Assembly> GetAssembliesCore(this CompilerOptions assemblySet) {
            // Falls back to this library's own assembly when GetEntryAssembly returns null.
            var entry = Assembly.GetEntryAssembly() ?? typeof(ModuleInfoExtensions).Assembly;
            var mscorlib = Assembly.GetAssembly(typeof(object));
            // A referenced assembly the runtime does not have (WPF under Mono) is skipped.
            var dependencies = new Func<Assembly, IEnumerable<Assembly>>(asm => asm.GetReferencedAssemblies().Select(LoadOrNull).Where(loaded => loaded != null));
            // Operator precedence makes this __all_assembly ?? (whole chain): once the cache
            // exists it is the starting set; before that, the entry's direct references are joined
            // with the references of those references, two levels deep. The entry assembly is not
            // put in by this chain; it comes back only through the AssemblyEntry flag.
            var selector = __all_assembly ?? new[] { entry }
                .SelectMany(dependencies)
                .Concat(
                new[] { entry }
                .SelectMany(dependencies)
                .SelectMany(dependencies))
                .Distinct();
            // With AssemblyLevelInfinit the set is extended through SelectAll with the same
            // reference lookup.
            if((assemblySet & CompilerOptions.AssemblyLevelInfinit) != 0) selector = selector.SelectAll(dependencies);
            // ToArray performs the loading once; the group queries below each re-enumerate
            // selector and would otherwise load the references again. Sorting by FullName keeps
            // the order inside each group stable between runs.
            selector = selector.ToArray().OrderBy(asm => asm.FullName);

            // System group: assemblies exposing a namespace whose text contains "System", the
            // namespace of object, minus mscorlib and minus any assembly carrying an attribute
            // whose type name mentions XmlnsDefinitionAttribute, which then land in another group.
            // Because the test is Contains, a namespace such as "Acme.SystemTools" also qualifies.
            var system = selector.Where(asm => asm.IsSameGroup(typeof(object).Namespace)).Except(new[] { mscorlib })
                .Where(asm => asm.GetCustomAttributes(true).All(att => !att.GetType().FullName.Contains("System.Windows.Markup.XmlnsDefinitionAttribute")));
            // Microsoft group: the namespace of CSharpCodeProvider with everything from its first
            // dot removed, i.e. "Microsoft", matched the same way, minus the System group and
            // mscorlib.
            var microsoft = selector.Where(asm => asm.IsSameGroup(typeof(CSharpCodeProvider).Namespace.ReplaceByRegexWithoutTags("\\..+", ""))).Except(system).Except(new[] { mscorlib });
            // Library group: assemblies with a namespace containing the namespace of Assert, other
            // than the entry assembly; it is not reduced by the System or Microsoft groups.
            var pelsavan = selector.Where(asm => asm.IsSameGroup(typeof(Assert).Namespace)).Except(new[] { entry });
            // Other: whatever remains once the three named groups, the entry assembly and mscorlib
            // are removed.
            var other = selector.Except(system).Except(microsoft).Except(pelsavan).Except(new[] { entry, mscorlib });

            // Groups are appended in a fixed order: core library, System, Microsoft, library,
            // other, entry. Nothing is evaluated until the caller enumerates the result.
            var result = Enumerable.Empty<Assembly>();
            if((assemblySet & CompilerOptions.AssemblyCoreLib) != 0) result = result.ConcatItem(mscorlib);
            if((assemblySet & CompilerOptions.AssemblySystem) != 0) result = result.Concat(system);
            if((assemblySet & CompilerOptions.AssemblyMicrosoft) != 0) result = result.Concat(microsoft);
            if((assemblySet & CompilerOptions.AssemblyPelsaVan) != 0) result = result.Concat(pelsavan);
            if((assemblySet & CompilerOptions.AssemblyOther) != 0) result = result.Concat(other);
            if((assemblySet & CompilerOptions.AssemblyEntry) != 0) result = result.ConcatItem(entry);

            return result;
        }
        /// <summary>
        /// Only FileNotFoundException becomes null; other load failures, such as a bad image, reach
        /// the caller.
        /// </summary>
        private static Assembly LoadOrNull(AssemblyName name) {
            try {
                return Assembly.Load(name);
            } catch(System.IO.FileNotFoundException) {
                return null;
            }
        }
        /// <summary>
        /// A substring test against every namespace the assembly exports; exported types are
        /// enumerated again on each call.
        /// </summary>
        private static bool IsSameGroup(this Assembly assembly, string checkNamespace) {
            return assembly.GetNamespaces().Any(ns => ns.Contains(checkNamespace));
        }

        public static void SetOptions(this CompilerParameters parameters, CompilerOptions options) {
            Checker.NotNull(parameters);

            // Each switch follows its own flag, so a clear bit turns the setting off rather than
            // leaving the previous value.
            parameters.GenerateExecutable = (options & CompilerOptions.Executable) != 0;
            parameters.GenerateInMemory = (options & CompilerOptions.InMemory) != 0;
            parameters.IncludeDebugInformation = (options & CompilerOptions.IncludeDebugInformation) != 0;
            parameters.TreatWarningsAsErrors = (options & CompilerOptions.TreatWarningsAsErrors) != 0;
            // The low three bits of options hold the warning level, 0 to 7, before LimitMin(4) is
            // applied.
            parameters.WarningLevel = ((int)options & 7).LimitMin(4);

            // AssemblyLevelInfinit is cleared first, so references are gathered no deeper than two
            // levels.
            var assemblies = (options & ~CompilerOptions.AssemblyLevelInfinit).GetAssemblies();
            // Assembly.GetFiles opens the files that make up each assembly, and FileStream.Name
            // gives the full path of each.
            foreach(var file in assemblies.SelectMany(asm => asm.GetFiles())) {
                // Referenced, not linked: mcs looks for a linked file beside its output and fails.
                parameters.ReferencedAssemblies.Add(file.Name);
            }
        }
        #endregion
        #region StackFrame Utility
        /// <summary>
        /// Each non-null frame becomes a blank separator, "index: signature" from GetDifinition,
        /// the source file name with directories stripped on either slash, and the statement lines
        /// from CallCode; null frames add nothing and null entries are dropped. The sequence is
        /// lazy, so source files are read only while the caller enumerates.
        /// </summary>
        public static IEnumerable<string> ToInformationLines(this IEnumerable<StackFrame> frames) {
            Checker.ArgumentNotNull(frames);

            frames = frames ?? ModuleInfo.GetStackFrames(1);
            var selector = frames
                .SelectMany((frame, i) => (frame == null) ? Enumerable.Empty<string>()
                : new[] { "", i + ": " + frame.GetMethod().GetDifinition(), frame.GetFileName().Cache().IfNotNull(name => name.Split('\\', '/').LastOrDefault(""))}.ToArray()
                .Concat(CallCode(frame)))
                .Where(element => element != null);
            return selector;
        }
        /// <summary>
        /// Reads the frame's source file down to its line and returns the statement starting there,
        /// each line prefixed with four spaces, its number and "&gt;". Openers '(' and '{' add one
        /// and closers subtract one; reading stops at the first line where the balance is zero or
        /// less and a semicolon appears. At most eight lines are kept as they are, and a ninth is
        /// added with "  ..." before stopping.
        /// </summary>
        private static IEnumerable<string> CallCode(StackFrame frame) {
            int count = 0;
            int rows = 0;
            var lines = Enumerable.Empty<string>();
            var fileName = frame.GetFileName();
            if(fileName != null && File.Exists(fileName))
                using(var reader = new StreamReader(fileName))
                    try {
                        var upLimit = (frame.GetFileLineNumber() - 1).LimitMin(0);
                        for(int i = 0; i < upLimit; i++) reader.ReadLine();
                        int lineNo = upLimit + 1;

                        var line = reader.ReadLine();
                        while(line != null) {
                            // Example: a call split as "Foo(a," and "b);" gives balance 1 and then
                            // 0 with a semicolon, so two lines are returned. An opening "{" keeps
                            // the balance positive until it is closed.
                            if((++rows) > 8) { lines = lines.ConcatItem("    " + lineNo + " >" + line + "  ..."); break; }
                            lines = lines.ConcatItem("    " + lineNo + " >" + line);

                            count += line.Count(c => c == '(' || c == '{');
                            count -= line.Count(c => c == ')' || c == '}');
                            if(count <= 0 && line.Contains(';')) break;
                            lineNo++;

                            line = reader.ReadLine();
                        }
                    } catch(IOException) { } // resolve nonavailable file prefix or stream brocken
            return lines.ToArray();
        }
        #endregion
        #endregion
        #region Type and Member
        #region Generics
        #region MethodInfo
        /// <summary>
        /// Finds the first public method with the given name and parameter count whose signature
        /// unifies with paramTypes and returnType, and returns it closed over the inferred
        /// arguments. gTypes starts as a copy of the method's generic parameters and a position is
        /// replaced once it binds. Example: for T First&lt;T&gt;(IEnumerable&lt;T&gt;) with
        /// IEnumerable&lt;int&gt; and int, the shared definition lets T bind to int, the return T
        /// then matches that binding, and First&lt;int&gt; is returned.
        /// </summary>
        internal static MethodInfo GetGenericMethod(this Type type, string name, Type returnType, params Type[] paramTypes) {
            Checker.NotNull(type);
            Checker.ArgumentNotNull(name);
            Checker.ArgumentNotNull(paramTypes);
            Checker.ArgumentTrue(paramTypes.All(t => t != null));

            foreach(var method in type.GetMethods().Where(method => method.Name == name)) {
                var parameters = method.GetParameters();
                if(parameters.Length == paramTypes.Length) {
                    var generics = method.GetGenericArguments();
                    var gTypes = generics.ToArray();

                    var matched = true;
                    // Unification is exact: List<int> against IEnumerable<T> fails because the
                    // definitions differ, and base types or interfaces of the argument are not
                    // tried.
                    for(int i = 0; i < parameters.Length; i++) if(!gTypes.SetGenericType(generics, parameters[i].ParameterType, paramTypes[i])) { matched = false; break; }
                    // The return type goes through the same binding, so a return type that
                    // disagrees with an earlier binding rejects the method; returnType must not be
                    // null.
                    if(!gTypes.SetGenericType(generics, method.ReturnType, returnType)) matched = false;
                    if(matched) return method.IsGenericMethod ? method.MakeGenericMethod(gTypes) : method;
                }
            }
            return null;
        }
        /// <summary>
        /// Tries to make origineType, written in the method's generic parameters, equal destType,
        /// storing bindings in gTypeList at the positions of gTypeOrigine. A position still holding
        /// its original parameter is unbound: the candidate is checked against that parameter's
        /// constraints and stored. A bound position accepts only the same type again. Parameters
        /// absent from gTypeOrigine, such as the declaring type's, pass without binding.
        /// Constructed types with the same definition recurse argument by argument; other differing
        /// types fail.
        /// </summary>
        private static bool SetGenericType(this Type[] gTypeList, Type[] gTypeOrigine, Type origineType, Type destType) {
            Checker.NotNull(gTypeList);
            Checker.ArgumentNotNull(origineType);
            Checker.ArgumentNotNull(destType);

            if(origineType == destType) return true;

            if(origineType.IsGenericParameter) {
                var index = Array.IndexOf(gTypeOrigine, origineType);
                if(index >= 0) {
                    if(gTypeOrigine[index] == gTypeList[index]) {
                        if(!destType.IsMatchedGemerics(gTypeList[index])) return false;
                        gTypeList[index] = destType;
                    } else if(gTypeList[index] != destType) return false;
                }
                return true;
            } else if(origineType.IsGenericType && destType.IsGenericType && origineType.GetGenericTypeDefinition() == destType.GetGenericTypeDefinition()) {
                var sourceArgs = origineType.GetGenericArguments();
                var destArgs = destType.GetGenericArguments();
                for(int i = 0; i < destArgs.Length; i++)
                    if(!gTypeList.SetGenericType(gTypeOrigine, sourceArgs[i], destArgs[i])) return false;
                return true;
            } else return false;
        }

        /// <summary>
        /// Rebinds a generic type: the sample is reduced to its definition and each innerType entry
        /// replaces the parameter at that position. A null entry keeps the definition's parameter
        /// and is written back into the caller's array. Null is returned on a count mismatch, a
        /// failed constraint, or an ArgumentException from MakeGenericType. Example:
        /// List&lt;int&gt; with typeof(string) gives List&lt;string&gt;; with no arguments it gives
        /// null, while a non-generic type with no arguments comes back unchanged.
        /// </summary>
        public static Type ChangeGenerics(this Type sample, params Type[] innerType) {
            Checker.NotNull(sample);
            Checker.ArgumentNotNull(innerType);

            if(!sample.IsGenericType) return innerType.Length == 0 ? sample : null;

            sample = sample.ToGenericTypeDefinition();
            var definedArgs = sample.GetGenericArguments();
            if(definedArgs.Length != innerType.Length) return null;

            for(int i = 0; i < innerType.Length; i++) {
                innerType[i] = innerType[i] ?? definedArgs[i];
                if(!innerType[i].IsMatchedGemerics(definedArgs[i])) return null;
            }
            // Rejects a generic struct given itself as an argument, such as Nullable<Nullable<T>>.
            // A non-generic argument is compared as itself, so it never matches here.
            if(sample.IsValueType && innerType.Any(inner => inner.ToGenericTypeDefinition() == sample)) return null;

            try {
                return sample.MakeGenericType(innerType);
            } catch(ArgumentException) {
                return null;
            }
        }
        /// <summary>
        /// Checks a candidate against a generic parameter's new(), class and struct flags, then its
        /// type constraints; a value type passes new() without a declared constructor. A constraint
        /// the candidate inherits exactly passes; otherwise the constraint must be generic and a
        /// generic supertype of the candidate with the same definition must have matching
        /// arguments. Example: int against T : IComparable&lt;T&gt; finds IComparable&lt;int&gt;,
        /// and the pair (int, T) is accepted as the self-reference case.
        /// </summary>
        internal static bool IsMatchedGemerics(this Type candicate, Type genericParameter) {
            if(genericParameter.GenericParameterAttributes.HasFlag(GenericParameterAttributes.DefaultConstructorConstraint) && !candicate.HasDefaultConstructor() && !candicate.IsValueType) return false;
            if(genericParameter.GenericParameterAttributes.HasFlag(GenericParameterAttributes.ReferenceTypeConstraint) && !candicate.IsClass && !candicate.IsInterface) return false;
            if(genericParameter.GenericParameterAttributes.HasFlag(GenericParameterAttributes.NotNullableValueTypeConstraint) && !candicate.IsValueType) return false;

            var constraints = genericParameter.GetGenericParameterConstraints().Where(constraint => !candicate.Inherits(constraint)).ToArray();
            if(constraints.Length > 0) {
                // Computed once for all remaining constraints; Distinct removes the interfaces
                // that GetInheritTypes repeats for each base class.
                var candInherits = candicate.GetInheritTypes().Where(t => t.IsGenericType).Distinct().ToArray();
                foreach(var constraint in constraints) {
                    if(!constraint.IsGenericType) return false;
                    var g_args = constraint.GetGenericArguments();
                    var g_def = constraint.ToGenericTypeDefinition();
                    if(!candInherits.Where(candicate_inherit => candicate_inherit.ToGenericTypeDefinition() == g_def)
                        .Select(candicate_inherit => candicate_inherit.GetGenericArguments())
                        .Where(c_args => c_args.Zip(g_args, (c_arg, g_arg) => c_arg == candicate && g_arg == genericParameter || c_arg.IsMatchedGemerics(g_arg)).All())
                        .Any()) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Method counterpart of the type overload: the method is reduced to its generic
        /// definition, innerType entries replace its own generic parameters, a null entry keeps the
        /// parameter and is written back into the array, and MakeGenericMethod builds the result; a
        /// count mismatch, a constraint failure or an ArgumentException gives null.
        /// </summary>
        public static MethodInfo ChangeGenerics(this MethodInfo sample, params Type[] innerType) {
            Checker.NotNull(sample);
            Checker.ArgumentNotNull(innerType);

            // A closed generic method is reduced to its definition, and a non-generic method is
            // kept as it is and handled by the branch below.
            if(!sample.IsGenericMethodDefinition) sample = sample.ToGenericMethodDefinition();
            if(!sample.IsGenericMethod) return innerType.Length == 0 ? sample : null;

            var genericParameters = sample.GetGenericArguments();
            if(genericParameters.Length != innerType.Length) return null;

            for(int i = 0; i < innerType.Length; i++) {
                innerType[i] = innerType[i] ?? genericParameters[i];
                if(!innerType[i].IsMatchedGemerics(genericParameters[i])) return null;
            }
            try {
                return sample.MakeGenericMethod(innerType);
            } catch(ArgumentException) {
                return null;
            }
        }

        /// <summary>
        /// Both helpers leave definitions and non-generic members as they are, so applying them
        /// twice changes nothing.
        /// </summary>
        internal static Type ToGenericTypeDefinition(this Type type) { return type.IsGenericType && !type.IsGenericTypeDefinition ? type.GetGenericTypeDefinition() : type; }
        private static MethodInfo ToGenericMethodDefinition(this MethodInfo method) { return method.IsGenericMethod && !method.IsGenericMethodDefinition ? method.GetGenericMethodDefinition() : method; }

        /// <summary>
        /// Maps a type to its counterpart inside the fully open declaring chain. A top-level type
        /// is reduced to its generic definition, and a generic parameter of a method becomes the
        /// parameter at the same position on that method's open form. A nested type is looked up
        /// again by name in its open declaring type through ChangeDeclaringType.
        /// </summary>
        private static Type ToGenericDeclaryDefinition(this Type type) {
            if(type.DeclaringType == null) return type.DeclaringMethod.Cache().IfIs((MethodInfo method) => ChangeDeclaringMethod(type, ToGenericDeclaryDefinition(method)), type).ToGenericTypeDefinition();
            return ChangeDeclaringType(type, ToGenericDeclaryDefinition(type.DeclaringType));
        }
        /// <summary>
        /// A method without a declaring type is only reduced to its generic definition; otherwise
        /// it is found again inside the open declaring type.
        /// </summary>
        private static MethodInfo ToGenericDeclaryDefinition(this MethodInfo method) {
            if(method.DeclaringType == null) return method.ToGenericMethodDefinition();
            return ChangeDeclaringType(method, ToGenericDeclaryDefinition(method.DeclaringType));
        }
        /// <summary>
        /// Other members keep their own shape and are only found again on the open declaring type.
        /// </summary>
        private static T ToDeclaryDefinition<T>(this T member)
            where T : MemberInfo {

            if(member.DeclaringType == null) return member;
            return ChangeDeclaringType(member, ToGenericDeclaryDefinition(member.DeclaringType));
        }

        /// <summary>
        /// Produces the flat list of type arguments that pins a type down. A nested generic type
        /// already lists its enclosing types' parameters in its own GetGenericArguments, so that
        /// list is used as is; a non-generic nested type borrows its declaring type's list, and a
        /// non-generic top-level type has none.
        /// </summary>
        private static IList<Type> GetGenericAllArguments(this Type type) {
            if(!type.IsGenericType) return Type.EmptyTypes.ConcatAsList(type.DeclaringType != null ? type.DeclaringType.GetGenericAllArguments() : Type.EmptyTypes);
            return type.GetGenericArguments();
        }
        /// <summary>
        /// A generic method returns its own arguments; a non-generic one takes its declaring type's
        /// flat list, or none.
        /// </summary>
        private static IList<Type> GetGenericAllArguments(this MethodInfo method) {
            if(!method.IsGenericMethod) return Type.EmptyTypes.ConcatAsList(method.DeclaringType.Cache().IfNotNull(dec => GetGenericAllArguments(dec), Type.EmptyTypes));
            return method.GetGenericArguments();
        }
        /// <summary>
        /// Used for constructors, properties and fields, which have no type arguments of their own.
        /// </summary>
        private static IList<Type> GetGenericAllArgumentsDeclary<T>(this T member)
            where T : MemberInfo {

            return member.DeclaringType.Cache().IfNotNull(dec => GetGenericAllArguments(dec), Type.EmptyTypes);
        }
        /// <summary>
        /// Inverse of GetGenericAllArguments: rebuilds a type from a flat list. A type without a
        /// declaring type receives the whole list through ChangeGenerics; a non-generic nested type
        /// rebuilds its declaring type and is found again there. A generic nested type keeps as
        /// many leading entries as it has arguments, hands the rest to its declaring type, and is
        /// then found again and rebound.
        /// </summary>
        private static Type ChangeGenericsAll(this Type type, IList<Type> argumentsAll) {
            if(type.DeclaringType == null) {
                if(!type.IsGenericType) return type;
                return type.ChangeGenerics(argumentsAll.ToArrayCast());
            } else if(!type.IsGenericType) return ChangeDeclaringType(type, ChangeGenericsAll(type.DeclaringType, argumentsAll));
            return type.GetGenericArguments().Count().Cache().Convert(count => ChangeGenerics(ChangeDeclaringType(type, ChangeGenericsAll(type.DeclaringType, argumentsAll.SkipAsList(count))), argumentsAll.TakeAsList(count).ToArrayCast()));
        }
        /// <summary>
        /// Same split for methods: a generic method keeps the leading entries for its own
        /// parameters and passes the remainder to its declaring type.
        /// </summary>
        private static MethodInfo ChangeGenericsAll(this MethodInfo method, IList<Type> argumentsAll) {
            if(method.DeclaringType == null) {
                if(!method.IsGenericMethod) return method;
                return method.ChangeGenerics(argumentsAll.ToArrayCast());
            } else if(!method.IsGenericMethod) return ChangeDeclaringType(method, ChangeGenericsAll(method.DeclaringType, argumentsAll));
            return method.GetGenericArguments().Count().Cache().Convert(count => ChangeGenerics(ChangeDeclaringType(method, ChangeGenericsAll(method.DeclaringType, argumentsAll.SkipAsList(count))), argumentsAll.TakeAsList(count).ToArrayCast()));
        }
        /// <summary>
        /// Members without type arguments of their own pass the whole list to their declaring type
        /// and are found again there.
        /// </summary>
        private static T ChangeGenericsAllDeclary<T>(this T member, IList<Type> argumentsAll)
            where T : MemberInfo {
            if(member.DeclaringType == null) return member;
            return ChangeDeclaringType(member, ChangeGenericsAll(member.DeclaringType, argumentsAll));
        }

        /// <summary>
        /// Rebinds the declaring type's arguments and returns the member of the same shape on the
        /// new type, e.g. List&lt;int&gt;.Add with typeof(string) becomes List&lt;string&gt;.Add. A
        /// member without a declaring type comes back unchanged only when no arguments are given,
        /// else null.
        /// </summary>
        public static T ChangeDeclaringGenerics<T>(this T sample, params Type[] innerType)
            where T : MemberInfo {

            if(sample != null && sample.DeclaringType != null) return sample.DeclaringType.ChangeGenerics(innerType).Cache().IfNotNull(new_type => ChangeDeclaringType(sample, new_type));
            return innerType.Length == 0 ? sample : null;
        }
        /// <summary>
        /// TypeSwitch runs the Case for the runtime kind; inside each lambda member has that
        /// concrete static type, so the call binds to the kind-specific overload instead of this
        /// generic one.
        /// </summary>
        private static T ChangeDeclaringType<T>(this T sample, Type declaringType)
            where T : MemberInfo {

            return sample.Cache().TypeSwitch<T, MemberInfo>()
                .Case<MethodInfo>(member => ChangeDeclaringType(member, declaringType))
                .Case<ConstructorInfo>(member => ChangeDeclaringType(member, declaringType))
                .Case<PropertyInfo>(member => ChangeDeclaringType(member, declaringType))
                .Case<EventInfo>(member => ChangeDeclaringType(member, declaringType))
                .Case<FieldInfo>(member => ChangeDeclaringType(member, declaringType))
                .Result as T;
        }
        /// <summary>
        /// Finds a nested type with the same name in the new declaring type. The flags are all bits
        /// except DeclaredOnly, so public and non-public, static and instance members count. Among
        /// same-named candidates, the one with the most methods whose names also occur on the
        /// sample wins; FirstOrDefault yields null when no name matches.
        /// </summary>
        private static Type ChangeDeclaringType(this Type sample, Type declaringType) {
            var method_names = sample.GetMethods(~BindingFlags.DeclaredOnly).Select(method => method.Name);
            var result = declaringType.GetNestedTypes(~BindingFlags.DeclaredOnly).Where(type => type.Name == sample.Name)
                .MaxBy(type => type.GetMethods().Where(method => method_names.Contains(method.Name)).Count())
                .FirstOrDefault();
            return result;
        }
        /// <summary>
        /// A method's generic parameter is translated by position: the parameter at position 0
        /// becomes the new method's first generic argument.
        /// </summary>
        private static Type ChangeDeclaringMethod(this Type genericParameter, MethodInfo declaringMethod) {
            return declaringMethod.GetGenericArguments()[genericParameter.GenericParameterPosition];
        }
        /// <summary>
        /// Finds a method again on another declaring type. Candidates are reduced to their base
        /// definitions and must agree on name, attributes, parameter count, void or not, and
        /// genericness; generic ones are re-closed with the sample's type arguments. Each scores
        /// one point per parameter for equal type, attributes and name, plus one for an equal
        /// return type. Example: Add(int item) against Add(string item) scores 0+1+1 for the
        /// parameter and 1 for the shared void, 3 in all; the highest score wins.
        /// </summary>
        private static MethodInfo ChangeDeclaringType(this MethodInfo sample, Type declaringType) {
            var result = declaringType.GetMethods(~BindingFlags.DeclaredOnly).Select(method => method.GetBaseDefinition()).Where()
                .Where(method => method.Name == sample.Name && method.Attributes == sample.Attributes && method.GetParameters().Length == sample.GetParameters().Length && (method.ReturnType == typeof(void)) == (sample.ReturnType == typeof(void)) && method.IsGenericMethod == sample.IsGenericMethod)
                .Select(method => method.IsGenericMethod ? method.ChangeGenerics(sample.GetGenericArguments()) : method).Where()
                .MaxBy(method => method.GetParameters().Zip(sample.GetParameters(), (x, y) => (x.ParameterType == y.ParameterType ? 1 : 0) + (x.Attributes == y.Attributes ? 1 : 0) + (x.Name == y.Name ? 1 : 0)).Sum() + (method.ReturnType == sample.ReturnType ? 1 : 0))
                .FirstOrDefault();
            return result;
        }
        /// <summary>
        /// Constructors have no name to compare, so they are filtered by attributes and parameter
        /// count and score one point per parameter whose type and attributes both match.
        /// </summary>
        private static ConstructorInfo ChangeDeclaringType(this ConstructorInfo sample, Type declaringType) {
            var result = declaringType.GetConstructors(~BindingFlags.DeclaredOnly)
                .Where(ctor => ctor.Attributes == sample.Attributes && ctor.GetParameters().Length == sample.GetParameters().Length)
                .MaxBy(ctor => {
                    var x1 = ctor.GetParameters();
                    var y1 = sample.GetParameters();
                    return x1.Zip(y1, (x, y) => ((x.ParameterType == y.ParameterType && x.Attributes == y.Attributes) ? 1 : 0)).Sum();
                })
                .FirstOrDefault();
            return result;
        }
        /// <summary>
        /// Properties match on name, attributes and index count; the score counts index parameters
        /// with equal type and attributes, plus one for an equal property type.
        /// </summary>
        private static PropertyInfo ChangeDeclaringType(this PropertyInfo sample, Type declaringType) {
            var result = declaringType.GetProperties(~BindingFlags.DeclaredOnly)
                .Where(property => property.Name == sample.Name && property.Attributes == sample.Attributes && property.GetIndexParameters().Length == sample.GetIndexParameters().Length)
                .MaxBy(property => {
                    var x1 = property.GetIndexParameters();
                    var y1 = sample.GetIndexParameters();
                    return x1.Zip(y1, (x, y) => ((x.ParameterType == y.ParameterType && x.Attributes == y.Attributes) ? 1 : 0)).Sum() + (property.PropertyType == sample.PropertyType ? 1 : 0);
                })
                .FirstOrDefault();
            return result;
        }
        /// <summary>
        /// Events match on name and attributes; an equal handler type is preferred. Fields below
        /// follow the same rule with the field type.
        /// </summary>
        private static EventInfo ChangeDeclaringType(this EventInfo sample, Type declaringType) {
            var result = declaringType.GetEvents(~BindingFlags.DeclaredOnly)
                .Where(evnt => evnt.Name == sample.Name && evnt.Attributes == sample.Attributes)
                .MaxBy(evnt => evnt.EventHandlerType == sample.EventHandlerType ? 1 : 0)
                .FirstOrDefault();
            return result;
        }
        private static FieldInfo ChangeDeclaringType(this FieldInfo sample, Type declaringType) {
            var result = declaringType.GetFields(~BindingFlags.DeclaredOnly)
                .Where(field => field.Name == sample.Name && field.Attributes == sample.Attributes)
                .MaxBy(field => field.FieldType == sample.FieldType ? 1 : 0)
                .FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Retypes a member by its kind; events have no case here. Constructors ignore returns and
        /// fields ignore parameters.
        /// </summary>
        public static T ChangeMemberType<T>(this T origine, Type declaring, Type returns, params Type[] parameters)
            where T : MemberInfo {

            var result = origine.Cache().TypeSwitch<T, MemberInfo>()
                .Case<MethodInfo>(member => ChangeType(member, declaring, returns, parameters))
                .Case<ConstructorInfo>(member => ChangeType(member, declaring, parameters))
                .Case<PropertyInfo>(member => ChangeType(member, declaring, returns, parameters))
                .Case<FieldInfo>(member => ChangeType(member, declaring, returns))
                .Result;
            return result as T;
        }
        /// <summary>
        /// A property's index parameters stand in for its parameters.
        /// </summary>
        internal static Type[] GetParameterTypes(this MemberInfo origine) {
            return origine.Cache().TypeSwitch<MemberInfo>()
                .Case((MethodInfo member) => member.GetParameters())
                .Case((ConstructorInfo member) => member.GetParameters())
                .Case((PropertyInfo member) => member.GetIndexParameters())
                .Result.Select(param => param.ParameterType).ToArray();
        }

        /// <summary>
        /// Each public ChangeType overload supplies five accessors so one generic routine can treat
        /// methods, properties, constructors and fields alike: open definition, flat type
        /// arguments, parameter types, result type, and rebuilding from a flat list. A null entry
        /// in parameters leaves that parameter unconstrained.
        /// </summary>
        public static MethodInfo ChangeType(this MethodInfo origine, Type declaring, Type returns, params Type[] parameters) {
            var result = origine.ChangeType(declaring, returns, parameters,
                    method => method.ToGenericDeclaryDefinition(),
                    method => method.GetGenericAllArguments(),
                    method => method.GetParameters().SelectAsList(param => param.ParameterType),
                    method => method.ReturnType,
                    (method, gene) => method.ChangeGenericsAll(gene));
            return result;
        }

        public static PropertyInfo ChangeType(this PropertyInfo origine, Type declaring, Type returns, params Type[] parameters) {
            var result = origine.ChangeType(declaring, returns, parameters,
                    prop => prop.ToDeclaryDefinition(),
                    prop => prop.GetGenericAllArgumentsDeclary(),
                    prop => prop.GetIndexParameters().SelectAsList(param => param.ParameterType),
                    prop => prop.PropertyType,
                    (prop, gene) => prop.ChangeGenericsAllDeclary(gene));
            return result;
        }

        /// <summary>
        /// A constructor's result type is its declaring type, so declaring also serves as the
        /// required return type.
        /// </summary>
        public static ConstructorInfo ChangeType(this ConstructorInfo origine, Type declaring, params Type[] parameters) {
            var result = origine.ChangeType(declaring, declaring, parameters,
                    ctor => ctor.ToDeclaryDefinition(),
                    ctor => ctor.GetGenericAllArgumentsDeclary(),
                    ctor => ctor.GetParameters().SelectAsList(param => param.ParameterType),
                    ctor => ctor.DeclaringType,
                    (ctor, gene) => ctor.ChangeGenericsAllDeclary(gene));
            return result;
        }

        /// <summary>
        /// Fields have no parameters; returns constrains the field type.
        /// </summary>
        public static FieldInfo ChangeType(this FieldInfo origine, Type declaring, Type returns) {
            var result = origine.ChangeType(declaring, returns, Type.EmptyTypes,
                    @field => @field.ToDeclaryDefinition(),
                    @field => @field.GetGenericAllArgumentsDeclary(),
                    prop => Type.EmptyTypes,
                    @field => @field.FieldType,
                    (@field, gene) => @field.ChangeGenericsAllDeclary(gene));
            return result;
        }

        /// <summary>
        /// A null parameters array stands for one null, unconstrained entry per parameter;
        /// otherwise its length must equal the member's parameter count.
        /// </summary>
        private static T ChangeType<T>(this T origine, Type declaring, Type returns, Type[] parameters, Func<T, T> toGenericDeclaryDefinition, Func<T, IList<Type>> getGenericAllArguments, Func<T, IList<Type>> getParameterTypes, Func<T, Type> getReturnType, Func<T, IList<Type>, T> changeGenericsAll)
            where T : MemberInfo {

            Checker.NotNull(origine, 2);

            var parameterTypes = getParameterTypes(origine);
            parameters = parameters ?? TypeInference.Null<Type>().Repeat(parameterTypes.Count).ToArray();
            Checker.ArgumentTrue(parameters.Length == parameterTypes.Count, 1);

            var result = origine.ChangeTypeCore(declaring, returns, parameters, toGenericDeclaryDefinition, getGenericAllArguments, getParameterTypes, getReturnType, changeGenericsAll);
            // Runs when the direct attempt failed, no declaring type was given and the member is
            // not static. Signature positions whose requested type differs from the original and
            // whose original is the declaring type supply candidates, widened through their
            // supertypes, and the result for the first candidate is returned. Example:
            // Foo<int>.Merge(Foo<int> other) asked with Foo<string> retries with Foo<string> as
            // the declaring type.
            if(result == null && declaring == null && !IsStatic(origine))
                result = parameterTypes.Concat(new[] { getReturnType(origine) })
                    .Zip(parameters.Concat(new[] { returns }), TypeInference.KeyValuePair<Type, Type>)
                    .Where(pair => pair.Key != pair.Value && pair.Key == origine.DeclaringType)
                    .Select(pair => pair.Value)
                    .SelectMany(cand => cand.GetInheritTypes()).Distinct()
                    .Select(cand => origine.ChangeTypeCore(cand, returns, parameters, toGenericDeclaryDefinition, getGenericAllArguments, getParameterTypes, getReturnType, changeGenericsAll))
                    .FirstOrDefault();
            return result;
        }
        /// <summary>
        /// Moves the member to the requested declaring type first, then pairs the open definition's
        /// type arguments with the member's current ones in a map. Requested parameter types are
        /// unified under contravariance and the return type under covariance, both with value
        /// conversion allowed, and the member is rebuilt from the map's values.
        /// </summary>
        private static T ChangeTypeCore<T>(this T origine, Type declaring, Type returns, Type[] parameters, Func<T, T> toGenericDeclaryDefinition, Func<T, IList<Type>> getGenericAllArguments, Func<T, IList<Type>> getParameterTypes, Func<T, Type> getReturnType, Func<T, IList<Type>, T> changeGenericsAll)
            where T : MemberInfo {

            if(declaring != null) {
                origine = ChangeDeclaringType(origine, declaring);
                if(origine == null) return null;
            }

            var def = toGenericDeclaryDefinition(origine);
            var originalGenerics = getGenericAllArguments(def).ZipKey(getGenericAllArguments(origine)).ToDictionary().ReturnAs<IDictionary<Type, Type>>();
            // Aggregate threads the map through each non-null requested parameter; once a step
            // returns null, later steps keep null.
            var changedGenerics = getParameterTypes(def).ZipKey(parameters).Where(pair => pair.Value != null)
                    .Aggregate(originalGenerics, (gene, pair) => gene == null ? null : gene.ChangeGenericArguments(pair.Key, pair.Value, ValueConvertible(GenericParameterAttributes.Contravariant, true)))
                .Cache().IfNotNull(gene => returns == null ? gene : gene.ChangeGenericArguments(getReturnType(def), returns, ValueConvertible(GenericParameterAttributes.Covariant, true)));
            // The map's values are handed over as the flat argument list, so their order has to
            // follow the open definition's argument order.
            var result = changedGenerics.Cache()
                .IfNotNull(gene => changeGenericsAll(origine, gene.Values.ToArrayCast()));
            return result;
        }
        /// <summary>
        /// Unifies one signature position with a requested type and returns the updated map, or
        /// null. A closed type only has to be castable. A type built from generic parameters, such
        /// as IEnumerable&lt;T&gt;, is matched against the requested type's supertypes with the
        /// same definition, argument by argument, with variance adjusted by ForGenericConstraint. A
        /// bare parameter must be in the map and meet its constraints; unbound, it is bound; bound,
        /// the old binding must be castable, or under contravariance a castable supertype of it
        /// replaces it.
        /// </summary>
        private static IDictionary<Type, Type> ChangeGenericArguments(this IDictionary<Type, Type> generics, Type origine, Type destinate, GenericParameterAttributes constraint) {
            IDictionary<Type, Type> result;
            if(!origine.IsGenericParameter) {
                if(!origine.ContainsGenericParameters) {
                    if(!origine.IsCastable(destinate, constraint)) return null;
                    result = generics;
                } else result = destinate.GetInheritTypes().Where(cand => origine.IsGenericType && cand.IsGenericType && origine.GetGenericTypeDefinition() == cand.GetGenericTypeDefinition())
                    .Select(cand => cand.GetGenericArguments().ZipKey(origine.GetGenericArguments())
                        .Aggregate(generics, (changed_generics, pair) => changed_generics == null ? null : changed_generics.ChangeGenericArguments(pair.Key, pair.Value, constraint.ForGenericConstraint(pair.Key)))
                    ).FirstOrDefault();
            } else if(!generics.ContainsKey(origine) || !destinate.IsMatchedGemerics(origine)) result = null;
            else if(generics[origine] != null) {
                if(!generics[origine].IsCastable(destinate, constraint)) {
                    if(!constraint.ConstraintIn()) return null;
                    result = generics[origine].GetInheritTypes().Skip(1)
                        .Where(type => type.IsCastable(destinate, constraint))
                        .Select(type => generics.ChangeElementAt(origine, type))
                        .FirstOrDefault();
                } else result = generics;
            } else
                result = generics.ChangeElementAt(origine, destinate);
            return result;
        }
        /// <summary>
        /// Identical types pass first. With Covariant set, destinate must be down-castable to
        /// origine; with Contravariant set, origine must be down-castable to destinate; the marker
        /// bits decide whether numeric widening and similar value conversions count. With neither
        /// flag only identical types pass.
        /// </summary>
        internal static bool IsCastable(this Type origine, Type destinate, GenericParameterAttributes constraint) {
            return origine == destinate
                || (constraint.ConstraintOut() && destinate.IsDownCastableTo(origine, constraint.ValueConvertible()))
                || (constraint.ConstraintIn() && origine.IsDownCastableTo(destinate, constraint.ValueConvertible()));
        }
        private static bool ConstraintIn(this GenericParameterAttributes attribute) {
            return (attribute & GenericParameterAttributes.Contravariant) != 0;
        }
        private static bool ConstraintOut(this GenericParameterAttributes attribute) {
            return (attribute & GenericParameterAttributes.Covariant) != 0;
        }
        private static bool ValueConvertible(this GenericParameterAttributes attribute) {
            // GenericParameterAttributes keeps variance (Covariant 1, Contravariant 2) and the
            // special constraints (4, 8, 16) in its low five bits. Every bit above them is used
            // here as a marker: -32 has all bits except the low five, and value conversion counts
            // only when all of them are set.
            return (attribute & (GenericParameterAttributes)(-32)) == (GenericParameterAttributes)(-32);
        }
        private static GenericParameterAttributes ValueConvertible(this GenericParameterAttributes attribute, bool allowValueConvert) {
            // Keeps the low five bits (mask 31) and sets or clears the marker bits. Example:
            // Contravariant (2) with true becomes 2 | 0xFFFFFFE0, which the overload above reads
            // as allowed.
            return (GenericParameterAttributes)((int)attribute & 31 | (allowValueConvert ? 0xffffffe0 : 0));
        }
        /// <summary>
        /// Adjusts variance for an argument nested inside a generic parameter. Under a
        /// contravariant parameter the directions swap, in becoming Covariant 1 and out becoming
        /// Contravariant 2; under a covariant one they are kept; under an invariant parameter or a
        /// non-parameter both are cleared, so only identical types pass. The value-conversion
        /// marker is dropped in every case.
        /// </summary>
        private static GenericParameterAttributes ForGenericConstraint(this GenericParameterAttributes attribute, Type genericsType) {
            return (genericsType.IsGenericParameter && genericsType.GenericParameterAttributes.ConstraintIn() ? (ConstraintIn(attribute) ? 1 : 0) + (ConstraintOut(attribute) ? 2 : 0)
                : (genericsType.IsGenericParameter && genericsType.GenericParameterAttributes.ConstraintOut() ? (ConstraintIn(attribute) ? 2 : 0) + (ConstraintOut(attribute) ? 1 : 0) : 000)).ConvertAs<GenericParameterAttributes>();
        }
        #endregion

        #region Object Switch
        /// <summary>
        /// Both forward to object's static methods and are hidden from completion lists by
        /// EditorBrowsable(Never).
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }
        #endregion
        #region Type Facility
        /// <summary>
        /// A type is unknown when it has no assembly, or when any of its type arguments is unknown,
        /// checked recursively.
        /// </summary>
        public static bool IsUnknown(this Type type) {
            if(type.Assembly == null) return true;
            return type.IsGenericType && type.GetGenericArguments().Any(arg => arg.IsUnknown());
        }

        /// <summary>
        /// Parameter descriptors built as ClrCodeParameter objects; the second overload also
        /// records a default value.
        /// </summary>
        public static ParameterInfo ToParameter(this Type type, string name) {
            return new ClrCodeParameter(type, name);
        }
        public static ParameterInfo ToParameter(this Type type, string name,object defaultValue) {
            return new ClrCodeParameter(type, name, defaultValue);
        }
        #endregion
        #region External Definition
        /// <summary>
        /// These factories describe members as ClrCode objects on the given declaring type; a null
        /// parameter array is replaced through ToEmpty.
        /// </summary>
        public static ConstructorInfo DefineConstructor(this Type declaring, MethodAttributes options, params ParameterInfo[] parameters) {
            return new ClrCodeConstructor(declaring, options, (IEnumerable<ParameterInfo>)parameters ?? parameters.ToEmpty());
        }
        /// <summary>
        /// Non-generic shortcut; a null return type becomes void in the generic overload.
        /// </summary>
        public static MethodInfo DefineMethod(this Type declaring, string name, MethodAttributes options, Type @return = null, params ParameterInfo[] parameters) {
            return declaring.DefineMethod(name, options, Enumerable.Empty<Type>(), @return, parameters);
        }
        public static MethodInfo DefineMethod(this Type declaring, string name, MethodAttributes options, IEnumerable<Type> generics, Type @return = null, params ParameterInfo[] parameters) {
            return new ClrCodeMethod(declaring, name, options, generics, @return ?? typeof(void), (IEnumerable<ParameterInfo>)parameters ?? parameters.ToEmpty());
        }

        public static PropertyInfo DefineProperty(this Type declaring, string name, Type type, MethodAttributes options = MethodAttributes.Public, bool setter = false) {
            return new ClrCodeProperty(declaring, name, options, type, setter);
        }
        public static EventInfo DefineEvent(this Type declaring, string name, Type type, MethodAttributes options = MethodAttributes.Public) {
            return new ClrCodeEvent(declaring, name, options, type);
        }

        /// <summary>
        /// The default options make a private readonly (InitOnly) field.
        /// </summary>
        public static FieldInfo DefineField(this Type declaring, string name, Type type, FieldAttributes options = FieldAttributes.Private | FieldAttributes.InitOnly) {
            return new ClrCodeField(declaring, name, options, type);
        }
        #endregion
        #region ToString()
        /// <summary>
        /// Renders a type as C# source would spell it. The listed primitives use keywords; others,
        /// such as uint or sbyte, fall through and print as UInt32 or SByte. Arity suffixes are cut
        /// at the backtick, arguments print without namespaces, and Nullable&lt;T&gt; becomes "T?".
        /// Example: Dictionary&lt;string,List&lt;int&gt;&gt; with WithNamespace gives
        /// "System.Collections.Generic.Dictionary&lt;string,List&lt;int&gt;&gt;".
        /// </summary>
        public static string ToTypeString(this Type type, TypeStringFormats options = TypeStringFormats.Default, IEnumerable<string> ignoredNamespaces = null) {
            Checker.NotNull(type);

            if(type == typeof(void)) return "void";
            else if(type == typeof(object)) return "object";
            else if(type == typeof(string)) return "string";
            else if(type == typeof(byte)) return "byte";
            else if(type == typeof(char)) return "char";
            else if(type == typeof(short)) return "short";
            else if(type == typeof(int)) return "int";
            else if(type == typeof(long)) return "long";
            else if(type == typeof(float)) return "float";
            else if(type == typeof(double)) return "double";
            else if(type == typeof(decimal)) return "decimal";
            else if(type == typeof(bool)) return "bool";

            // Arrays put rank minus one commas inside the brackets, so a rank-2 int array renders
            // as "int[,]"; pointer and by-ref types both end in "*".
            if(type.HasElementType) {
                const char separator = ',';
                var inner = type.GetElementType().ToTypeString(options, ignoredNamespaces);
                return type.IsArray
                    ? inner + "[" + separator.Repeat(type.GetArrayRank() - 1) + "]"
                    : inner + "*";
            }

            var sufix = type.Name;

            var separatePosition = sufix.LastIndexOf('`');
            if(separatePosition > 0) sufix = sufix.Substring(0, separatePosition);

            // WithoutGenericParameter drops the argument list and leaves the bare name, such as
            // "List".
            if(type.IsGenericType && ((options & TypeStringFormats.WithoutGenericParameter) == 0)) {
                IEnumerable<string> params_string = type.GetGenericArguments()
                    .Select(t => t.ToTypeString(options & ~TypeStringFormats.WithNamespace, ignoredNamespaces));
                var args = params_string.ToSingleString(",");
                if(sufix == "Nullable") return args + "?";
                sufix += "<" + args + ">";
            }

            // In a name beginning with "<>", each "<>" followed by letters, digits or underscores
            // is replaced by "@".
            if(sufix.StartsWith("<>")) sufix = sufix.ReplaceByRegexWithoutTags("<>[_0-9a-zA-Z]+", "@");
            
            var prefix = "";
            // Generic parameters get no prefix. The declaring type is rendered with its own
            // declaring chain but without arguments or namespace, and is left out when that
            // rendered name appears in ignoredNamespaces; the namespace goes in front unless
            // listed there. Example: Outer<T>.Inner in namespace N with WithNamespace gives
            // "N.Outer.Inner".
            if(!type.IsGenericParameter) {
                if((options & (TypeStringFormats.WithDeclaringType | TypeStringFormats.WithNamespace)) != 0 && type.DeclaringType != null) {
                    var declaringTypeName = type.DeclaringType.ToTypeString(
                        (options | TypeStringFormats.WithDeclaringType | TypeStringFormats.WithoutGenericParameter) & ~TypeStringFormats.WithNamespace
                        , null);
                    if(ignoredNamespaces == null || !ignoredNamespaces.Contains(declaringTypeName)) prefix = declaringTypeName + ".";
                }
                if((options & TypeStringFormats.WithNamespace) != 0 && type.Namespace != null && type.Namespace.Length > 0)
                    if(ignoredNamespaces == null || !ignoredNamespaces.Contains(type.Namespace)) prefix = type.Namespace + "." + prefix;
            }
            return prefix + sufix;
        }
        #endregion
        #region Operator Conversions
        /// <summary>
        /// Lists types convertible into type: sources of user-defined implicit operators returning
        /// it, and, for IConvertible types, the ConvertibleCheckBase entries from which
        /// Expression.Convert can build a conversion to it. A null type gives an empty list.
        /// </summary>
        public static IEnumerable<Type> GetImplicitTypes(this Type type) {
            if(type == null) return Type.EmptyTypes;

            var result = type.GetDefinedImplicit();
            if(type.Inherits(typeof(IConvertible)))
                result = result.Concat(ConvertibleCheckBase().Where(from => IsConvertible(from, type)));

            return result;
        }
        /// <summary>
        /// The reverse direction: targets of explicit operators taking type, plus the
        /// ConvertibleCheckBase entries type can be converted to.
        /// </summary>
        public static IEnumerable<Type> GetExplicitTypes(this Type type) {
            if(type == null) return Type.EmptyTypes;

            var result = type.GetDefinedExplicit();
            if(type.Inherits(typeof(IConvertible)))
                result = result.Concat(ConvertibleCheckBase().Where(to => IsConvertible(type, to)));

            return result;
        }
        /// <summary>
        /// Returns false when Expression.Convert throws InvalidOperationException. Other
        /// exceptions propagate to the caller.
        /// </summary>
        private static bool IsConvertible(Type from, Type to) {
            try {
                // Only building the node is tested; nothing is compiled or run.
                if(Expression.Convert(Expression.Parameter(from), to) == null) return false;
            } catch(InvalidOperationException) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// An implicit conversion into type is a special-name operator method returning type; its
        /// single parameter type is the source. FlattenHierarchy in the flags also brings in
        /// inherited public static operators.
        /// </summary>
        internal static IEnumerable<Type> GetDefinedImplicit(this Type type) {
            return type.GetMethods(~BindingFlags.DeclaredOnly)
                .Where(from => from.IsSpecialName && from.Name == __implicit_name && from.ReturnType == type)
                .Select(method => method.GetParameters())
                .Where(args => args.Length == 1)
                .Select(args => args[0].ParameterType);

        }
        /// <summary>
        /// Explicit conversions out of type: operator methods whose single parameter is type,
        /// reported by their return types.
        /// </summary>
        internal static IEnumerable<Type> GetDefinedExplicit(this Type type) {
            return type.GetMethods(~BindingFlags.DeclaredOnly)
                .Where(from => from.IsSpecialName && from.Name == __explicit_name)
                .Select(method => method.GetParameters().Cache().WithValue(method.ReturnType))
                .Where(pair => pair.Key.Length == 1 && pair.Key[0].ParameterType == type)
                .SelectValue();
        }
        /// <summary>
        /// The operator method names are read from the conversions these two lambdas perform
        /// between Regex and RegexFactory, through ModuleInfo.GetMethod.
        /// </summary>
        private static readonly string __implicit_name = ModuleInfo.GetMethod<Func<object>>(() => (object)(RegexFactory)default(Regex)).Name;
        private static readonly string __explicit_name = ModuleInfo.GetMethod<Func<object>>(() => (Regex)default(RegexFactory)).Name;
        /// <summary>
        /// Fifteen candidate types probed by GetImplicitTypes and GetExplicitTypes: the numeric
        /// types, char, bool, DateTime and string.
        /// </summary>
        private static IEnumerable<Type> ConvertibleCheckBase() {
            yield return typeof(decimal);
            yield return typeof(double);
            yield return typeof(float);
            yield return typeof(DateTime);

            yield return typeof(long);
            yield return typeof(int);
            yield return typeof(short);
            yield return typeof(char);
            yield return typeof(byte);

            yield return typeof(bool);
            yield return typeof(sbyte);
            yield return typeof(ushort);
            yield return typeof(uint);
            yield return typeof(ulong);

            yield return typeof(string);
        }

        /// <summary>
        /// Returns a delegate's method only when the delegate has no target and the method is
        /// publicly reachable; delegates bound to an instance give null.
        /// </summary>
        internal static MethodInfo GetPublicMethod(this Delegate operationDelegate) {
            return (operationDelegate == null || operationDelegate.Method == null || operationDelegate.Target != null || !operationDelegate.Method.IsPublicAccessLevel()) ? null : operationDelegate.Method;
        }
        #endregion
        #region Inheritation State
        /// <summary>
        /// Prints a type, then its type arguments marked "~", its interfaces marked "&gt;" and its
        /// base type marked "=&gt;", each level indented by spaces as wide as the parent's prefix.
        /// Interfaces and the base type are expanded recursively, so an inherited interface can
        /// appear under several parents.
        /// </summary>
        public static void WriteTypeInteritsTree(this TextWriter writer, Type type, TypeStringFormats options = TypeStringFormats.Default) {
            Checker.NotNull(writer);
            Checker.ArgumentNotNull(type);

            WriteTypeInteritsTreeCore(writer, type, options, true, "");
        }
        private static void WriteTypeInteritsTreeCore(this TextWriter writer, Type type, TypeStringFormats options, bool writeGenerics, string header) {
            if(type == null) return;

            writer.WriteLine(header + type.ToTypeString(options));
            header = new string(' ', header.Length);
            // Type arguments are listed one level deep, since writeGenerics is false below, and a
            // generic parameter is shown only when this type declares it rather than an enclosing
            // type.
            if(writeGenerics && type.IsGenericType)
                foreach(var gene in type.GetGenericArguments().Where(gene => !gene.IsGenericParameter || gene.DeclaringType == type)) {
                    WriteTypeInteritsTreeCore(writer, gene, options, false, header + "  ~ ");
                }
            foreach(var inf in type.SafeGetInterfaces()) {
                WriteTypeInteritsTreeCore(writer, inf, options, writeGenerics, header + "  > ");
            }
            WriteTypeInteritsTreeCore(writer, type.BaseType, options, writeGenerics, header + " => ");
        }

        /// <summary>
        /// Searches exported public types for those inheriting superType. The entry and other
        /// groups are always searched; the System and library groups are added when superType's own
        /// assembly belongs to them, and that assembly is added through ConcatInFirst. Example: for
        /// IEnumerable&lt;int&gt; the pool is {int}; List&lt;T&gt; becomes List&lt;int&gt; and
        /// passes, while Dictionary&lt;TKey,TValue&gt; becomes Dictionary&lt;int,int&gt; and fails,
        /// since it implements IEnumerable&lt;KeyValuePair&lt;int,int&gt;&gt;.
        /// </summary>
        public static IEnumerable<Type> GetSubclasses(this Type superType, Func<Type, bool> predicate = null) {
            Checker.NotNull(superType);

            var currentAsm = Assembly.GetAssembly(superType);
            var downLevel = CompilerOptions.AssemblyEntry | CompilerOptions.AssemblyOther;
            if(currentAsm.IsSameGroup(typeof(object).Namespace)) downLevel |= CompilerOptions.AssemblySystem;
            if(currentAsm.IsSameGroup(typeof(Assert).Namespace)) downLevel |= CompilerOptions.AssemblyPelsaVan;

            IEnumerable<Assembly> candAssemblies = downLevel.GetAssemblies().Except(new[] { currentAsm }).ConcatInFirst(currentAsm);

            var selector = candAssemblies.SelectMany(asm => asm.GetExportedTypes())
                .Where(type => type.IsPublicAccessLevel());
            if(predicate != null) selector = selector.Where(predicate);

            if(superType.IsGenericType) {
                var generics = superType.GetGenericArguments();
                generics = generics.SelectAll(type => type.GetGenericArguments()).ToArray();
                // Generic candidates receive their arguments from the pool through ZipCross over
                // repeated copies of it; closures that violate constraints come back null from
                // ChangeGenerics and are filtered out.
                selector = selector
                    .SelectMany(t => t.IsGenericType ?
                    generics.Cache().Repeat(t.GetGenericArguments().Length).ZipCross().Select(g_list => t.IsGenericType ? t.ChangeGenerics(g_list.ToArray()) : t)
                    : t.Cache().Repeat(1))
                    .Where(type => type != null);
            }
            // Inherits compares exact types, so variance does not count: a type implementing
            // IEnumerable<string> is not found for IEnumerable<object>.
            var result = selector.Where(type => type.Inherits(superType));
            return result;
        }

        /// <summary>
        /// Counts class steps below object: null gives -1, object 0, string 1, ArgumentException 3.
        /// Interfaces have no base type and so sit at level 0.
        /// </summary>
        public static int InheritanceLevel(this Type type) { return type == null ? -1 : InheritanceLevel(type.BaseType) + 1; }

        /// <summary>
        /// True when baseType is the type itself, one of its base classes or one of their
        /// interfaces; a null subType gives false because its list is empty.
        /// </summary>
        public static bool Inherits(this Type subType, Type baseType) {
            Checker.ArgumentNotNull(baseType);

            return subType.GetInheritTypes().Contains(baseType);
        }
        public static IEnumerable<Type> GetInheritTypes(this Type subType, bool distinct = false) {
            IEnumerable<Type> result = InheritTypes(subType);
            if(distinct) result = result.Distinct();
            return result;
        }
        /// <summary>
        /// Yields the type, then its interfaces, then moves to the base class. GetInterfaces
        /// already includes inherited interfaces, so base classes repeat them; passing distinct:
        /// true removes the repeats.
        /// </summary>
        private static IEnumerable<Type> InheritTypes(this Type type) {
            while(type != null) {
                yield return type;
                foreach(var inf in type.SafeGetInterfaces().OrderBy(inf => inf.InheritanceLevel()))
                    yield return inf;
                type = type.BaseType;
            }
        }
        /// <summary>
        /// Class chain only, from the type up to object, without interfaces.
        /// </summary>
        public static IEnumerable<Type> GetSuperTypes(this Type subType) {
            var result = subType.SuperTypes();
            return result;
        }
        private static IEnumerable<Type> SuperTypes(this Type type) {
            while(type != null) {
                yield return type;
                type = type.BaseType;
            }
        }
        /// <summary>
        /// Answers whether a subType value fits where dest is expected; identical types pass.
        /// Without allowValueConvert a value type reaches nothing else, not even object or its
        /// interfaces. With it, a value type reaches object, the listed numeric widenings (e.g. int
        /// to long, decimal, double or float, float to double), an enum's underlying type, or a
        /// type declaring an implicit operator from it. Reference types reach object, variant
        /// generic interfaces and delegates, and whatever their base class or interfaces reach.
        /// </summary>
        public static bool IsDownCastableTo(this Type subType, Type dest, bool allowValueConvert = false) {
            Checker.NotNull(subType);
            if(subType == dest) return true;

            if(subType.IsValueType) {
                if(!allowValueConvert) return false;

                if(dest == typeof(object)
                    || (subType == typeof(long) && (dest == typeof(decimal) || dest == typeof(double) || dest == typeof(float))
                    || (subType == typeof(int) && (dest == typeof(long) || dest == typeof(decimal) || dest == typeof(double) || dest == typeof(float))
                    || (subType == typeof(short) && (dest == typeof(int) || dest == typeof(long) || dest == typeof(decimal) || dest == typeof(double) || dest == typeof(float))
                    || (subType == typeof(float) && dest == typeof(double)
                        || (subType.IsEnum && dest == subType.GetEnumUnderlyingType())))))) {
                    return true;
                }
                return dest.GetDefinedImplicit().Contains(subType);
            }

            if(dest == typeof(object)) return true;
            // Same-definition interfaces and delegates compare per parameter: equal arguments
            // pass, a covariant parameter accepts a down-castable argument and a contravariant one
            // the reverse. Example: IEnumerable<string> to IEnumerable<object> passes because T is
            // covariant and string reaches object.
            if(dest.IsGenericType && subType.IsGenericType) {
                var g_dest = dest.ToGenericTypeDefinition();
                if(g_dest == subType.ToGenericTypeDefinition()
                    && (g_dest.IsInterface || g_dest.Inherits(typeof(Delegate)))) {
                    var args_dest = dest.GetGenericArguments();
                    var args_sub = subType.GetGenericArguments();
                    if(g_dest.GetGenericArguments().All(param =>
                        args_dest[param.GenericParameterPosition] == args_sub[param.GenericParameterPosition]
                        || param.GenericParameterAttributes.ConstraintOut() && args_sub[param.GenericParameterPosition].IsDownCastableTo(args_dest[param.GenericParameterPosition])
                        || param.GenericParameterAttributes.ConstraintIn() && args_dest[param.GenericParameterPosition].IsDownCastableTo(args_sub[param.GenericParameterPosition]))) return true;
                }
            }

            return (subType.BaseType != null && subType.BaseType.IsDownCastableTo(dest)) || subType.SafeGetInterfaces().Any(inf => inf.IsDownCastableTo(dest));
        }

        /// <summary>
        /// For a constructed generic type that is unknown and not a ClrCodeTypeCore, interfaces are
        /// derived from the generic definition, with each generic interface's definition parameters
        /// replaced by the matching actual arguments through ChangeGenerics. Otherwise
        /// GetInterfaces is used, and null gives no interfaces.
        /// </summary>
        internal static Type[] SafeGetInterfaces(this Type type) {
            if(type == null) return Type.EmptyTypes;

            if(IsUnknown(type) && !(type is ClrCodeTypeCore) && type.IsGenericType && !type.IsGenericTypeDefinition) {
                var defined = type.GetGenericTypeDefinition();
                var g_param_arg_pairs = type.GetGenericArguments().ZipKey(defined.GetGenericArguments());
                return defined.GetInterfaces()
                    .Select(inf => !inf.IsGenericType ? inf : inf.ChangeGenerics(
                        inf.GetGenericArguments().GroupJoin(g_param_arg_pairs).Select(
                            param_matched_args => param_matched_args.FirstOrDefault(param_matched_args.Key))
                            .ToArray()))
                    .ToArray();
            } else return type.GetInterfaces();
        }
        #endregion
        #region Dimension
        /// <summary>
        /// Looks the array type up by name, e.g. int with dimension 2 becomes "System.Int32[,]".
        /// Without an assembly name, Type.GetType searches only the calling assembly and mscorlib,
        /// and returns null when the element type lives elsewhere.
        /// </summary>
        public static Type ToArray(this Type innerType, int dimension = 1) {
            Checker.NotNull(innerType);
            Checker.ArgumentTrue(dimension > 0);

            var filltype = Type.GetType(innerType.FullName + "[" + ','.Repeat(dimension - 1) + "]");
            return filltype;
        }
        #endregion
        #region Type Facility
        /// <summary>
        /// True for a Type that is nested, checked through IsNested or its MemberType; members that
        /// are not types give false.
        /// </summary>
        internal static bool IsNestedType(this MemberInfo member) {
            var type = member as Type;
            return type != null && (type.IsNested || (type.MemberType & MemberTypes.NestedType) != 0);
        }

        /// <summary>
        /// Intersects the distinct supertype lists of all types and picks the deepest by
        /// InheritanceLevel. These flags carry no variance, so IsCastable reduces to equality here.
        /// Example: ArgumentException and InvalidOperationException share SystemException (level
        /// 2), Exception, object and some interfaces; SystemException wins. An empty input throws
        /// from Aggregate.
        /// </summary>
        public static Type GetCommonBaseType(this IEnumerable<Type> types) {
            Checker.ArgumentNotNull(types);

            return types
                .Select(type => type.GetInheritTypes(true))
                .Aggregate((a, b) => a.Where(a_cand => b.Any(b_cand => b_cand.IsCastable(a_cand, ValueConvertible(GenericParameterAttributes.None, true)))))
                .MaxBy(type => type.InheritanceLevel())
                .FirstOrDefault();
        }

        /// <summary>
        /// The deepest subclass that has a public parameterless constructor is tried first. A
        /// failed construction is skipped, and null comes back when nothing can be created.
        /// </summary>
        public static object CreateInstance(this Type superType) { return superType.CreateInstance(t => -t.InheritanceLevel()); }
        /// <summary>
        /// Candidates come from GetSubclasses with a public parameterless constructor, sorted
        /// ascending by keySelector, and are created lazily one at a time. ArgumentException and
        /// MissingMethodException, which abstract types raise, skip a candidate; other exceptions
        /// from a constructor reach the caller.
        /// </summary>
        public static object CreateInstance(this Type superType, Func<Type, double> keySelector) {
            Checker.ArgumentNotNull(keySelector);

            return superType.GetSubclasses(HasDefaultConstructor).OrderBy(keySelector)
                 .Select(type => {
                     try {
                         return Activator.CreateInstance(type);
                     } catch(ArgumentException) {
                         return null;
                     } catch(MissingMethodException) {
                         return null;
                     }
                 })
                 .Where().FirstOrDefault();
        }
        /// <summary>
        /// GetConstructor with Type.EmptyTypes finds public instance constructors only, so a value
        /// type without a declared parameterless constructor gives false.
        /// </summary>
        public static bool HasDefaultConstructor(this Type type) {
            var ctor = type.GetConstructor(Type.EmptyTypes);
            return ctor != null && ctor.IsPublicAccessLevel();
        }
        #endregion
        #region Access Level
        /// <summary>
        /// Example: a public static method gives "public static method", a private instance field
        /// "field". Top-level types report MemberType TypeInfo and so read "typeinfo".
        /// </summary>
        public static string GetDescription(this MemberInfo member) {
            var result = (member.IsPublicAccessLevel() ? "public " : "")
                + (member.IsStatic() ? "static " : "")
                + member.MemberType.ToString().ToLower();
            return result;
        }
        /// <summary>
        /// A property or event counts as static when one of its public accessors is static; a type
        /// counts as static when it is abstract and sealed, which is how static classes appear.
        /// Other kinds give false.
        /// </summary>
        public static bool IsStatic(this MemberInfo member) {
            var result = member.Cache().TypeSwitch(false)
                .Case((MethodBase cast) => cast.IsStatic)
                .Case((PropertyInfo cast) => cast.GetMethods().Where(mthd => mthd.IsStatic).Any())
                .Case((EventInfo cast) => cast.GetMethods().Where(mthd => mthd.IsStatic).Any())
                .Case((FieldInfo cast) => cast.IsStatic)
                .Case((Type cast) => cast.IsAbstract && cast.IsSealed).Result;
            return result;
        }
        /// <summary>
        /// A type must be public, or nested-public within a chain of public declaring types. Other
        /// members need a publicly visible declaring type and must be public themselves; properties
        /// and events need a public accessor. Members without a declaring type give false.
        /// </summary>
        public static bool IsPublicAccessLevel(this MemberInfo member) {
            var type = member as Type;
            if(type != null) return type.IsPublic || (type.IsNestedPublic && member.DeclaringType != null && IsPublicAccessLevel(type.DeclaringType));

            if(member.DeclaringType == null || !IsPublicAccessLevel(member.DeclaringType)) return false;

            var result = member.Cache().TypeSwitch(false)
                .Case((MethodBase cast) => cast.IsPublic)
                .Case((PropertyInfo cast) => cast.GetMethods().Where(IsPublicAccessLevel).Any())
                .Case((EventInfo cast) => cast.GetMethods().Where(IsPublicAccessLevel).Any())
                .Case((FieldInfo cast) => cast.IsPublic)
                .Result;
            return result;
        }
        #endregion

        /// <summary>
        /// Builds a one-line signature from GetDescription, the result type and the name; kinds
        /// without a case use description and name only. Example: public int Add(int a, int b = 0)
        /// on Calc renders as "public method int Calc.Add(int a, [int b = 0])" when Calc renders as
        /// its plain name.
        /// </summary>
        public static string GetDifinition(this MemberInfo member) {
            Checker.ArgumentNotNull(member);

            var result = member.Cache().TypeSwitch<MemberInfo, string>("")
                .Case<MethodBase>(GetDifinitionMethodCore)
                .Case<PropertyInfo>(GetDifinitionPropertyCore)
                .Case<FieldInfo>(GetDifinitionFieldCore)
                .Case<EventInfo>(GetDifinitionEventCore)
                .Default(GetDifinitionDefaultCore);
            return result;
        }
        private static string GetDifinitionDefaultCore(MemberInfo member) {
            return member.GetDescription() + " " + member.Name;
        }
        private static string GetDifinitionEventCore(EventInfo member) {
            return member.GetDescription() + " " + member.EventHandlerType.ToTypeString() + " " + member.Name;
        }
        private static string GetDifinitionFieldCore(FieldInfo member) {
            return member.GetDescription() + " " + member.FieldType.ToTypeString() + " " + member.Name;
        }
        /// <summary>
        /// Index brackets are always added, so a plain property renders as "public property int
        /// Count[]".
        /// </summary>
        private static string GetDifinitionPropertyCore(PropertyInfo member) {
            var parameter = member.GetIndexParameters();
            return member.GetDescription() + " " + member.PropertyType.ToTypeString() + " " + member.Name + "[" + GetDifinitionParameters(parameter) + "]";
        }
        /// <summary>
        /// Parameters whose type is named Closure are left out. For an extension method the first
        /// remaining parameter becomes a bracketed receiver, such as "[string s].Name", and is
        /// removed from the list. Constructors get no return type, which leaves two spaces between
        /// description and name.
        /// </summary>
        private static string GetDifinitionMethodCore(MethodBase member) {
            string name;
            var parameters = member.GetParameters().Where(p => p.ParameterType.Name != "Closure");
            if(member.IsExtension() && parameters.Any()) {
                name = "[" + parameters.First().ParameterType.ToTypeString() + " " + parameters.First().Name + "]." + member.Name;
                parameters = parameters.Skip(1);
            } else name = member.GetMethodName();
            if(member.IsGenericMethod) name += "<" + member.GetGenericArguments().Select(arg => arg.ToTypeString()).ToSingleString(",") + ">";
            return (member.GetDescription() + " " + member.Cache().IfIs((MethodInfo c) => c.ReturnType.ToTypeString(), "") + " " + name + "(" + GetDifinitionParameters(parameters) + ")");
        }
        /// <summary>
        /// A parameter with a default is bracketed with its value, e.g. "[int count = 5]"; a null
        /// default prints "null".
        /// </summary>
        private static string GetDifinitionParameters(IEnumerable<ParameterInfo> parameters) {
            var result = parameters.Select(p => (p.HasDefault() ? "[" : "") + p.ParameterType.ToTypeString() + " " + p.Name + (p.HasDefault() ? " = " + p.DefaultValue.Cache().IfNotNull(value => value.ToString(), "null") + "]" : ""))
                .ToSingleString(", ");
            return result;
        }
        /// <summary>
        /// Constructors take their declaring type's simple name, arity suffix included, such as
        /// "List`1"; other methods are prefixed with the rendered declaring type.
        /// </summary>
        public static string GetMethodName(this MethodBase method) {
            Checker.NotNull(method);

            var result = method.Cache().TypeSwitch<MethodBase>()
                .Case((ConstructorInfo ctor) => ctor.DeclaringType.Name)
                .Default(() => (method.DeclaringType == null ? "" : method.DeclaringType.ToTypeString() + ".") + method.Name);
            return result;
        }

        /// <summary>
        /// Checks for ExtensionAttribute declared directly on the method.
        /// </summary>
        public static bool IsExtension(this MethodBase method) {
            return method.GetCustomAttributes(typeof(ExtensionAttribute), false).Any();
        }

        public static bool HasDefault(this ParameterInfo p) { return (p.Attributes & ParameterAttributes.HasDefault) != 0; }
        /// <summary>
        /// A params array is marked by ParamArrayAttribute on its parameter.
        /// </summary>
        public static bool IsParamArray(this ParameterInfo p) { return p.IsDefined(typeof(ParamArrayAttribute), true); }

        /// <summary>
        /// GetGetMethod and GetSetMethod without arguments return public accessors only, so
        /// non-public ones are not listed.
        /// </summary>
        public static IEnumerable<MethodInfo> GetMethods(this PropertyInfo prop) {
            var method = new[] { new Func<MethodInfo>(prop.GetGetMethod), new Func<MethodInfo>(prop.GetSetMethod) };
            return method.Select(func => func()).Where();
        }
        /// <summary>
        /// The raise accessor is requested too; events declared in C# have none, and GetRaiseMethod
        /// then returns null.
        /// </summary>
        public static IEnumerable<MethodInfo> GetMethods(this EventInfo @event) {
            var method = new[] { new Func<MethodInfo>(@event.GetAddMethod), new Func<MethodInfo>(@event.GetRemoveMethod), new Func<MethodInfo>(@event.GetRaiseMethod) };
            return method.Select(func => func()).Where();
        }
        #endregion
        #endregion
    }
}
