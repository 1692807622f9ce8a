/*
 * Collects public static methods that carry a test-suite attribute into a table keyed by name, and
 * runs them through reflection. Each run prints BEGIN and END lines around the test and sets
 * Assert.DebugEntry to the method for that time. It also resets Assert.CheckCount before each
 * attempt. A method with parameters is called once for every combination of generated arguments. A
 * batch run stops at the first failure and returns that exception instead of throwing it.
 */
namespace PelsaVan.Reflection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using PelsaVan.ComponentModel;
    using static PelsaVan.ComponentModel.PelsaVanCore;

    [Serializable]
    public partial class TestSuiteInvoker : NonElement
    {
        /// <summary>
        /// Only Invoke(string) uses this loop length; InvokeAll and Invoke&lt;TAttribute&gt; take
        /// their own argument.
        /// </summary>
        private int _loop_length;
        /// <summary>
        /// Keys are method names, with a numeric suffix when two different methods share a name;
        /// lookups use the comparer given to the constructor.
        /// </summary>
        private readonly Dictionary<string, MethodInfo> _test_methods;

        public TestSuiteInvoker(IEqualityComparer<string> comparer = null, CompilerOptions addAssemblies = CompilerOptions.None)
        {
            _loop_length = 16;
            if (comparer == null)
                _test_methods = new Dictionary<string, MethodInfo>();
            else
                _test_methods = new Dictionary<string, MethodInfo>(comparer);

            // Assemblies selected by addAssemblies are scanned here, so their tests are registered
            // before the caller adds any more.
            foreach (var a in ModuleInfoExtensions.GetAssemblies(addAssemblies)) AddAssembly(a);
        }

        public IEnumerable<MethodInfo> Methods { get { return _test_methods.Values; } }
        public int ParameterLoopLength
        {
            get { return _loop_length; }
            set { _loop_length = value.LimitMin(1); }
        }

        public void AddAssembly(Type sampleClassType)
        {
            Checker.NotNull(sampleClassType);
            AddAssembly(Assembly.GetAssembly(sampleClassType));
        }

        public void AddAssembly(Assembly assmbly)
        {
            Checker.NotNull(assmbly);
            // Interfaces and types that are not visible are skipped.
            foreach (var i in assmbly.GetExportedTypes()) if (!(i.IsInterface || !i.IsVisible)) AddClass(i);
        }

        public void AddClass(Type classType)
        {
            Checker.NotNull(classType);
            foreach (var method in classType.GetMethods())
            {
                // Methods that would fail AddMethod's static, public and non-abstract checks are
                // filtered out here first.
                if (!(method.IsStatic && method.IsPublic && !method.IsAbstract)) continue;
                var attributes = method.GetCustomAttributes(false);
                // An attribute that is also an OnlyIn32BitAttribute counts only in a 32-bit
                // process. An ArgumentException is printed and the scan goes on with the next
                // method.
                if (attributes.Any(a => a is ForTestSuiteAttribute && (!(a is OnlyIn32BitAttribute) || !Environment.Is64BitProcess)))
                    try { AddMethod(method); }
                    catch (ArgumentException exception) { Console.WriteLine(exception.Message); }
            }
        }

        public bool AddMethod(MethodInfo method)
        {
            Checker.NotNull(method);
            Checker.ArgumentTrue(method.IsStatic);
            Checker.ArgumentTrue(method.IsPublic);
            Checker.ArgumentTrue(!method.IsAbstract);

            var name = method.GetMethodName();
            var methods = method.GetCustomAttributes(false).Any(a => a.GetType().Inherits(typeof(ForTestSuiteAttribute)))
                ? _test_methods
                : _test_methods;
            // If the bare name is taken by another method, "2", "3" and so on are appended in
            // turn. For example, if "Run" is held by a different method and "Run2" is free, this
            // method is stored as "Run2". If the same method is found under any tried key, nothing
            // is added and false is returned.
            var i = 1;
            var prefix = string.Empty;
            while (methods.Keys.Contains(name + prefix))
            {
                if (methods[name + prefix] == method) return false;
                prefix = (i = i + 1).ToString();
            }

            methods[name + prefix] = method;
            Console.Write("Add Method ");
            // Only the bare name is logged, not the suffixed key.
            Console.WriteLine(name);
            return true;
        }

        /// <summary>
        /// Methods run in dictionary enumeration order, and no method after the first failure is
        /// run.
        /// </summary>
        public Exception InvokeAll(int loopLength = 16, bool assertException = false)
        {
            foreach (var m in _test_methods.Values)
            {
                var ex = Invoke(m, loopLength, assertException);
                if (ex != null) return ex;
            }
            return null;
        }

        public Exception Invoke<TAttribute>(int loopLength = 16, bool assertException = false) where TAttribute : ForTestSuiteAttribute
        {
            foreach (var m in _test_methods.Values)
            {
                var attributes = m.GetCustomAttributes(false);
                // The is test also matches attributes derived from TAttribute.
                if (attributes.Any(a => a is TAttribute))
                {
                    var ex = Invoke(m, loopLength, assertException);
                    if (ex != null) return ex;
                }
            }
            return null;
        }

        public bool Invoke(string methodName)
        {
            Checker.NotNull(methodName);
            // The name must match a stored key exactly, suffix included. An unknown name gives
            // false, and a failure is thrown rather than returned.
            if (!_test_methods.Keys.Contains(methodName)) return false;
            var ex = Invoke(_test_methods[methodName], _loop_length);
            if (ex != null) throw ex;
            return true;
        }

        public static Exception Invoke(MethodInfo method, int loopLength = 16, bool assertException = false)
        {
            Checker.NotNull(method);
            Checker.ArgumentTrue(method.IsStatic);
            Checker.ArgumentTrue(method.IsPublic);
            Checker.ArgumentTrue(!method.IsAbstract);

            Console.WriteLine();
            Console.WriteLine("#BEGIN {0}", method.GetMethodName());
            var pInfo = method.GetParameters();
            // The previous entry is restored in finally, on both the return and the error path.
            var lastEntry = Assert.DebugEntry;
            Assert.DebugEntry = method;
            try
            {
                while (true)
                {
                    Assert.CheckCount = 0;
                    try
                    {
                        if (pInfo.Length == 0) method.Invoke(null, null);
                        else InvokeTest(method, 0, new object[pInfo.Length], pInfo, loopLength);
                        return null;
                    }
                    catch (Exception ex)
                    {
                        // Reflection wraps the test's exception, so the inner one is checked. A
                        // TraceAssertionException whose Result is "RETRY" restarts the whole
                        // method, including every parameter combination.
                        var tex = ex.InnerException as TraceAssertionException;
                        if (tex != null)
                        {
                            ex = tex;
                            if (object.Equals(tex.Result, "RETRY")) continue;
                        }
                        Console.Error.WriteLine("# Test Error #");
                        Checker.Inform(ex);
                        Console.Error.WriteLine("# ---- ----- #");
                        // Only exceptions that are not trace assertions are passed to
                        // Assert.Fault.
                        if (tex == null && assertException) Assert.Fault(ex);
                        return ex;
                    }
                }
            }
            finally
            {
                Assert.DebugEntry = lastEntry;
                Console.WriteLine("#END   {0}", method.GetMethodName());
            }
        }

        static void InvokeTest(MethodInfo method, int paramLevel, object[] paramArray, ParameterInfo[] paramsInfo, int loopLength)
        {
            // All parameter slots are filled, so the call is made with the current combination.
            if (paramLevel >= paramArray.Length)
            {
                method.Invoke(null, paramArray);
                return;
            }

            // For (int a, bool b) with loopLength 3, the calls are (0,true), (0,false), (1,true)
            // up to (2,false), six in all. The shared paramArray is overwritten at each level.
            System.Collections.IEnumerable loopObjects = TypeInference.Cache<object>(null).Repeat(1);
            if (IsIncrementValue(paramsInfo[paramLevel].ParameterType)) loopObjects = Enumerable.Range(0, loopLength);
            else if (paramsInfo[paramLevel].ParameterType == typeof(bool)) loopObjects = Enumerable.Range(0, 2).Select(i => i == 0);

            foreach (var i in loopObjects)
            {
                paramArray[paramLevel] = i;
                InvokeTest(method, paramLevel + 1, paramArray, paramsInfo, loopLength);
            }
        }

        private static bool IsIncrementValue(Type type)
        {
            // Only these four types are swept; types such as short or decimal take the default
            // single-value path.
            bool hasIncrementally = type == typeof(double) || type == typeof(float) || type == typeof(long) || type == typeof(int);
            return hasIncrementally;
        }

        /// <summary>
        /// Both generators never end, so callers must cap them, for example with Take. A fixed seed
        /// makes the sequence repeatable. Here max is exclusive, as in Random.Next.
        /// </summary>
        public static IEnumerable<int> Rand(int max, int min = 0, int seed = 0)
        {
            var rand = new Random(seed);
            while (true) yield return rand.Next(min, max);
        }

        public static IEnumerable<double> RandDouble(int seed = 0)
        {
            var rand = new Random(seed);
            while (true) yield return rand.NextDouble();
        }

        public override string ToString()
        {
            // The count is followed by "TestMethods" with no space between them.
            return _test_methods.Count + "TestMethods";
        }
    }
}
