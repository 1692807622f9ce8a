using System;
using System.Diagnostics;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.IO;
using PelsaVan.Reflection;





namespace PelsaVan  
{   
    /// <summary>
    /// A class for design-by-contract static methods to confirm that this program's behavior is correct.
    /// </summary>
    public static partial class Assert
    {
        private static string __check_called;
        private static int __check_count;
        private static object __do_arg;
        private static MethodInfo __entry;
        private const string AssertionResultAbort = "ABORT";
        private const string AssertionResultRetry = "RETRY";

        /// <summary>
        /// GetEntryAssembly can return null, for example under an unmanaged host. The resulting
        /// exception is swallowed and DebugEntry stays null.
        /// </summary>
        static Assert()
        {
            __check_count = 0;
            __check_called = null;
            __do_arg = null;

            try
            {
                __entry = System.Reflection.Assembly.GetEntryAssembly().EntryPoint;
            }
            catch (Exception) { }
        }

        public static MethodInfo DebugEntry
        {
            get { return __entry; }
            // A null assignment is ignored and the previous entry method is kept.
            set { __entry = value ?? __entry; }
        }
        public static int CheckCount
        {
            get { return __check_count; }
            set { __check_count = value; }
        }
        public static event Func<string, string, string> AssertFault;
        /// <summary>
        /// With no AssertFault handler, the text goes to the console and Retry is returned, so
        /// Fault always throws in that case.
        /// </summary>
        private static string OnAssertFault(string message, string title)
        {
            if (Assert.AssertFault != null)
            {
                return Assert.AssertFault(message, title);
            }

            Console.WriteLine();
            Console.WriteLine(title);
            Console.WriteLine();
            Console.WriteLine(message);
            Console.WriteLine();

            return AssertionResultRetry;
        }

        /// <summary>
        /// When ToString is only the default type name, the friendly type name is used alone.
        /// Otherwise the type follows the value in parentheses, so a value shows as its text plus
        /// its type.
        /// </summary>
        private static string GetName<T>(this T obj)
        {
            if (obj == null)
            {
                return "null";
            }
            var name = obj.ToString();

            if (name == obj.GetType().ToString())
            {
                name = obj.GetType().ToTypeString();
            }
            else
            {
                name += "(" + obj.GetType().ToTypeString() + ")";
            }

            return name ?? "NULL";
        }
        /// <summary>
        /// Skips two frames so the trace starts at the code that called the public check, not at
        /// Fault or the check itself. The message, the check number and a blank line go first, and
        /// the whole text is cut to 30 lines. Only Abort or Retry from the handler throws; any
        /// other answer returns, and the caller keeps running past the failed check.
        /// </summary>
        private static void Fault(string message)
        {
            message = 
                ModuleInfo.GetStackFrames(2).ToInformationLines().ConcatInFirst(
                    message, "Check No." + __check_count, "").Take(30).ToSingleStringLines();

            var res = OnAssertFault(message, "Assertion Error");
            switch (res)
            {
            case AssertionResultAbort:
            case AssertionResultRetry : throw new TraceAssertionException(2, message, res);
            }
        }
        /// <summary>
        /// Breaks on the check point by the specified exception.
        /// </summary>
        /// <param name="e">Threw exception.</param>
        public static void Fault(Exception e)
        {
            // Walks InnerException down to the innermost exception, so the reported message and
            // stack trace belong to the root cause and not to a wrapper.
            e = e.GetBase(ee => ee.InnerException);

            var res = OnAssertFault(
                e.StackTrace.SplitToLines().ConcatInFirst(e.Message).Take(30).ToSingleStringLines(),
                "Exception Error");
            switch (res)
            {
            case AssertionResultAbort:
            case AssertionResultRetry : throw new TraceAssertionException(2, e, res);
            }
        }

        /// <summary>
        /// Writes the street of calling methods, when this program took back an result.
        /// </summary>
        /// <param name="skipTrace">Count of trace stacks under here to skip.</param>
        /// <param name="writer"><see cref="TextWriter"/></param>
        [Conditional("DEBUG")] 
        public static void WriteCallingStack(int skipTrace = 1, TextWriter writer = null)
        {
            var stacks = ModuleInfo.GetStackFrames(skipTrace);

            writer = writer ?? Console.Out;
            writer.WriteLine(
                stacks.AsEnumerable().
                Reverse().
                ToInformationLines().
                ToSingleStringLines());
        }

        /// <summary>
        /// If the expression returned 'false' , a program breaked by call this method.
        /// </summary>
        /// <param name="isValid">Returned value from checking expression.</param>
        /// <param name="message">Break message.</param> 
        [Conditional("DEBUG")] 
        public static void True(bool isValid, string message = null)
        {
            // The counter is raised before the test, so a failure message reports this check's own
            // number.
            Assert.__check_count ++;

            if (isValid)
            {
                return;
            }

            Fault(message ?? "false");
        }

        /// <summary>
        /// If the argument object is null , a program breaked.
        /// </summary>
        [Conditional("DEBUG")] 
        public static void NotNull<T>(T obj) where T : class
        {
            Assert.__check_count ++;

            if (obj != null)
            {
                return;
            }

            Fault(typeof(T) + " is null !");
        }

        /// <summary>
        /// If the argument object is not null , a program breaked.
        /// </summary>
        [Conditional("DEBUG")] 
        public static void Null<T>(T obj, bool notNull = false) where T : class
        {
            Assert.__check_count ++;

            // The XOR inverts the test when notNull is true, and then only a non-null object
            // passes.
            if ((obj == null) ^ notNull)
            {
                return;
            }

            Fault(typeof(T) + " is NOT null !");
        }

        /// <summary>
        /// Prepare checking method by string of argument. This method will call <see cref="CheckCalled"/> method, when your calling <see cref="CheckCallEnd"/> method. Note that use Intern with String.Intern method.
        /// </summary>
        /// <param name="checkString"><see cref="CheckCallEnd"/></param>
        [Conditional("DEBUG")] 
        public static void CheckCallStart(string checkString)
        {
            // A null string is ignored, and so is a new start while a check is still pending. Only
            // the first pending string is tracked until CheckCalled or CheckCallEnd clears it.
            if (checkString == null || __check_called != null)
            {
                return;
            }

            __check_called = checkString;
        }
        /// <summary>
        /// This method confirms whether a method which called the last check point called. /// </summary> 
        /// <param name="doCheck">Confirm when true.</param>
        [Conditional("DEBUG")] 
        public static void CheckCallEnd(bool doCheck = true)
        {
            Assert.__check_count ++;

            if (doCheck && __check_called != null)
            {
                try
                {
                    Fault(__check_called + " is not called !");
                }
                finally
                {
                    // This clears the pending check even when Fault throws, so the next
                    // CheckCallStart is not blocked by a stale string.
                    __check_called = null;
                }
            }
        }
        /// <summary>
        /// Signal a called anothor method by string of argument. You can specify whether a check point will confirm. /// </summary>
        /// <param name="checkString"><see cref="CheckCallEnd"/></param>
        [Conditional("DEBUG")]
        public static void CheckCalled(string checkString)
        {
            // The pending check is cleared only when the same string is passed. Other strings
            // leave it pending.
            if (__check_called == checkString)
            {
                __check_called = null;
            }
        }

        /// <summary>
        /// Confirms whether the specified exception was thrown when executing method.
        /// </summary>
        /// <param name="method"><see cref="Action"/></param>
        /// <param name="type"><see cref="Exception"/></param>
        [Conditional("DEBUG")]
        public static void ThrowException(Action method, Type type = null)
        {
            Assert.NotNull(method);

            try
            {
                method();
            }
            catch (Exception e)
            {
                // With no type given, any exception counts as the expected one.
                if (type == null)
                {
                    return;
                }
                // Inherits accepts derived exception types, so asking for a base type also matches
                // its subclasses.
                if (type != null && e.GetType().Inherits(type))
                {
                    return;
                }

                Fault("the method did NOT throw " + type.ToTypeString() + " but " + e.GetType().ToTypeString());
                throw e;
            }

            Fault("the method did NOT throw any exception");
        }

        /// <summary>
        /// To confirm whether specified methods is called by a described method when executing that method as following example.
        /// <example>
        /// <code>
        /// <![CDATA[Assert.CalledFrom( () => CalledMethod1(), () => CalledMethod2() );]]>
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="callingMethods"><see cref="MethodInfo"/></param>
        [Conditional("DEBUG")]
        public static void CalledFrom(params Expression<Action>[] callingMethods)
        {
            Checker.ArgumentNotNull(callingMethods, 2);
            Checker.ArgumentTrue(callingMethods.Where().Count() > 0, 2);

            // Frame 2 skips CalledFrom and the method that asserts, so caller is the method that
            // invoked the asserting method.
            var caller = ModuleInfo.CallingMethod(2);

            // Null expressions, and expressions that resolve to no method, are filtered out before
            // matching. The first match returns without fault.
            foreach (var check in callingMethods.Where().Select(ModuleInfo.GetMethod).Where())
            {
                // Resolve the method that async / await called.

                if (caller.Name.StartsWith("<"))
                {
                    // Compiler-generated members, such as async or iterator state machines, have
                    // names of the form "<Name>...". The text after "<" must start with the
                    // expected method name followed by ">".
                    if (!caller.Name.Substring(1).StartsWith(check.Name + ">"))
                    {
                        continue;
                    }

                    // Collects the generated type and each enclosing type outward until
                    // DeclaringType is null. The expected method's declaring type may be any of
                    // them.
                    var types = caller.DeclaringType.For(type => type != null, type => type.DeclaringType);

                    if (types.Where(type =>
                    {
                        // If it's not "generic type", only compare types without parameters.

                        if (type != null && type.IsGenericType)
                        {
                            if (check.DeclaringType == null || !check.DeclaringType.IsGenericType)
                            {
                                return false;
                            }

                            if (!object.Equals(type.GetGenericTypeDefinition(), check.DeclaringType.GetGenericTypeDefinition()))
                            {
                                return false;
                            }
                        }
                        else if (!object.Equals(type, check.DeclaringType))
                        {
                            return false;
                        }

                        return true;
                    }).Any())
                    {
                        return;
                    }
                }

                // If it's "generic type", only compare methods without parameters.

                else if (caller.IsGenericMethod)
                {
                    var source = caller as System.Reflection.MethodInfo;
                    var destination = check;

                    if (source == null || destination == null || !destination.IsGenericMethod)
                    {
                        continue;
                    }

                    // Generic methods are matched by definition, so calls with different type
                    // arguments still count as the same method.
                    if (object.Equals(source.GetGenericMethodDefinition(), destination.GetGenericMethodDefinition()))
                    {
                        return;
                    }
                }
                else if (caller.DeclaringType != null && caller.DeclaringType.IsGenericType)
                {
                    if (caller.Name != check.Name)
                    {
                        // Check whether these names are identical to one another.

                        continue;
                    }
                    if (check.DeclaringType == null || !check.DeclaringType.IsGenericType)
                    {
                        continue;
                    }

                    // Inside a generic type, the method name and the generic type definition
                    // decide the match, and type arguments are ignored.
                    if (object.Equals(caller.DeclaringType.GetGenericTypeDefinition(), check.DeclaringType.GetGenericTypeDefinition()))
                    {
                        return;
                    }
                }
                else if (object.Equals(caller, check))
                {
                    return;
                }
            }

            // Reached only when no expected method matched the caller.
            Fault(ModuleInfo.CallingMethod(1).GetDifinition() + " is called from " + caller.GetDifinition() + ".");
        }

        /// <summary>
        /// Confirms that two specified objects are equal. This method uses <see cref="Object.Equals(object,object)"/> internal.
        /// </summary>
        [Conditional("DEBUG")] 
        public static void Equals(object objA, object objB)
        {
            Assert.__check_count ++;

            if (object.Equals(objA, objB))
            {
                return;
            }

            Fault(objA.GetName() + " is differ from " + objB.GetName() + " !");
        }

        /// <summary>
        /// Confirms that two specified objects are the identical reference.
        /// </summary>
        [Conditional("DEBUG")] 
        public static void ReferenceEquals(
            object objA,
            object objB)
        {
            Assert.__check_count ++;

            if (object.ReferenceEquals(objA, objB))
            {
                return;
            }

            Fault(objA.GetName() + " reference is differ from " + objB.GetName() + " !");
        }

        /// <summary>
        /// If the absolute difference of two the specified double values is not less than the allowed, a program will break. /// </summary> 
        /// <param name="different">Breaks when the spcified double values are equal.</param>   
        /// <remarks>This method private used from spcified unit test methodsd.</remarks>  
        [Conditional("DEBUG")] 
        public static void EqualsValue(
            double valueA,
            double valueB,
            double allowedError = 1e-10,
            bool different = false)
        {
            Assert.__check_count ++;

            // The comparison binds tighter than ^, so this reads (|a-b| < allowedError) XOR
            // different. For example, 1.0 and 1.0+1e-12 pass with the default 1e-10, but fail when
            // different is true.
            if (System.Math.Abs(valueA - valueB) < allowedError ^ different)
                return;

            Fault("" + (different ? "equal" : "different")
                + " values ! [" + valueA + " & " + valueB + " ]");
        }

        /// <summary>
        /// If the absolute difference of two the specified double values is less than the allowed, a program will break. 
        /// </summary> 
        /// <remarks>This method private used from spcified unit test methodsd.</remarks>   
        [Conditional("DEBUG")] 
        public static void DiffersValue(
            double valueA,
            double valueB,
            double allowedError = 1e-10)
        {
            Assert.__check_count ++;

            if (System.Math.Abs(valueA - valueB) < allowedError)
                Fault("same " + valueA.GetName() + " values !");
        }

        /// <summary>
        /// If two the specified object instances are not equal, a program will break. This method uses <see cref="Object.Equals"/> internal. This is the generic method of <see cref="Equals(object,object)"/> .
        /// </summary> 
        /// <param name="different">Breaks when the spcified instances are equal.</param>  
        [Conditional("DEBUG")] 
        public static void Equals<T>(T objA, T objB, bool different = false)
        {
            Assert.__check_count ++;

            // A null objA cannot call Equals, so it passes only when objB is null too, or only
            // when objB is not null if different is set.
            if (objA == null
                ? (objB == null ^ different)
                : (objA.Equals(objB) ^ different))
            {
                return;
            }
            
            Fault(objA.GetName() + " is " + (different ? "equal to " : "different from ") + objB.GetName() + " !");
        }

        /// <summary>
        /// If two sequences of specified object instances are not equal in same order, a program will break.
        /// </summary> 
        /// <remarks>This method used from spcified unit test methods.</remarks> 
        [Conditional("DEBUG")] 
        public static void OrderEquals<T>(
            IEnumerable<T> objA,
            IEnumerable<T> objB)
        {
            Assert.__check_count ++;

            // A null on either side always fails, even when both are null.
            if (objA != null && objB != null && objA.SequenceEqual(objB))
                return;
            
            Fault(objA.GetName() + " is different from " + objB.GetName() + " !");
        }

        /// <summary>
        /// If two sequences of specified object instances are not equal in any order, a program will break.
        /// </summary> 
        /// <remarks>This method used from spcified unit test methods.</remarks> 
        [Conditional("DEBUG")] 
        public static void ValuesEquals<T>(
            IEnumerable<T> objA,
            IEnumerable<T> objB)
        {
            Assert.__check_count ++;

            // Duplicates and order are ignored, so {1,2,2} equals {2,1}. OrderBy uses the default
            // comparer, so elements must be comparable or the sort throws.
            if (objA != null && objB != null && objA.Distinct().OrderBy(_ => _).SequenceEqual(objB.Distinct().OrderBy(_ => _)))
                return;
            
            Fault(objA.GetName() + " is different from " + objB.GetName() + " !");
        }

        /// <summary>
        /// If two the specified object instances are equal, a program will break. 
        /// </summary> 
        /// <remarks>This method private used from spcified unit test methods.</remarks>       
        [Conditional("DEBUG")] 
        public static void Differs<T>(T objA, T objB)
        {
            Assert.__check_count ++;

            if (objA == null
                ? (objB != null)
                : (!objA.Equals(objB)))
            {
                return;
            }
            
            Fault("same " + objA.GetName() + " values !");
        }

        /// <summary>
        /// If two the specified object instances do not have identical reference, a program will break.
        /// </summary> 
        /// <param name="different">Breaks when the instances have identical reference.</param>      
        [Conditional("DEBUG")]
        public static void ReferenceEquals<T>(
            T objA,
            T objB,
            bool different = false) where T : class
        {
            Assert.__check_count ++;

            if (object.ReferenceEquals(objA, objB) ^ different)
            {
                return;
            }

            Fault(objA.GetName() + " and " + objB.GetName() + " has " + (different ? " same " : " different ") + "reference !");
        }

        /// <summary>
        /// If two the specified object instances have identical reference, a program will break.
        /// </summary> 
        /// <remarks>This method private used from spcified unit test methods.</remarks>        
        [Conditional("DEBUG")]
        public static void ReferenceDiffers<T>(T objA, T objB) where T : class
        {
            Assert.__check_count ++;

            if (!object.ReferenceEquals(objA, objB))
            {
                return;
            }

            Fault("same " + objA.GetName() + " reference !");
        }

        /// <summary>
        /// If the specified index was out of range of the specified array , a program will break.
        /// </summary> 
        /// <remarks>This method private used from spcified unit test methods.</remarks> 
        [Conditional("DEBUG")]
        public static void InnerRange<T>(IList<T> array, int index)
        {
            Assert.NotNull(array);

            // NotNull may return without throwing when the handler answers with something other
            // than Abort or Retry. This guard stops the indexer from being reached with null.
            if (array == null)
                return;

            Assert.__check_count ++;

            // The index is probed through the indexer itself. Arrays throw
            // IndexOutOfRangeException and list types throw ArgumentOutOfRangeException, so both
            // mean out of range.
            try
            {
                var _ = array[index];

                return;
            }
            catch (ArgumentOutOfRangeException)
            { }
            catch (IndexOutOfRangeException)
            { }

            Fault(index + " is out of " + array.GetName());
        }

        /// <summary>
        /// If the specified index was out of range of the specified string , a program will break.
        /// </summary> 
        /// <remarks>This method private used from spcified unit test methods.</remarks>   
        [Conditional("DEBUG")]
        public static void InnerRange(string text, int index)
        {
            Assert.NotNull(text);

            if (text == null)
                return;

            Assert.__check_count ++;

            try
            {
                // A string indexer past its length throws IndexOutOfRangeException, and that is
                // treated as out of range.
                var _ = text[index];

                return;
            }
            catch (ArgumentOutOfRangeException)
            { }
            catch (IndexOutOfRangeException)
            { }
            
            Fault(index + " is out of " + text);
        }

        /// <summary>
        /// If the specified index was out of range of the specified array , a program will break.
        /// </summary> 
        /// <remarks>This method private used from spcified unit test methods.</remarks>   
        [Conditional("DEBUG")]
        public static void InnerRange<T>(
            T[,] matrix,
            int indexL,
            int indexR)
        {
            Assert.NotNull(matrix);

            if (matrix == null)
                return;

            Assert.__check_count ++;

            try
            {
                // Each of the two indexes is checked against its own dimension through the real
                // indexer.
                var _ = matrix[indexL, indexR];

                return;
            }
            catch (ArgumentOutOfRangeException)
            { }
            catch (IndexOutOfRangeException)
            { }

            Fault("[" + indexL + ", " + indexR + "] is out of " + matrix.GetName());
        }

        
        
        /// <summary>
        /// Tests a enum on flag style in 3 conditions based on parameters.
        /// <list type="number">
        /// <item>All flags defined as explicit fields of the enum.</item>
        /// <item>All flags defined as explicit fields of the enum and free instances.</item>
        /// <item>All flags of enum and free instances.</item>
        /// </list>
        /// </summary>
        [Conditional("DEBUG")]
        public static void TestFlag<TFlag>(TFlag defaultValue, Type methodType) where TFlag : struct
        {
            Checker.ArgumentNotNull(methodType, 1);
            
            var flagType = typeof(TFlag);
            
            True(flagType.IsEnum);
            True(flagType.GetCustomAttributes(false).Where(att => att is FlagsAttribute).Any());
            // The default value must be zero. The cast through object needs an int-based enum, and
            // any other underlying type throws InvalidCastException here.
            Equals(0, (int)(object)defaultValue);

            // Getters and setters are called with a null target, so only static methods of
            // methodType can pass the tests.
            var methods = methodType.GetMethods();
            var names = flagType.GetEnumNames();
            var values = flagType.GetEnumValues();
            var args = new object[1];

            foreach (var name in names)
            {
                // Looks for a static getter named after each enum member that takes the flag and
                // returns bool, and for a matching setter. Members without both are skipped.
                var getset = TestGetterSetter(flagType, methods, name, typeof(bool));

                if (getset.Item1 != null && getset.Item2 != null)
                {
                    args[0] = Enum.Parse(flagType, name);
                    // Each getter is called twice so that a result which changes between calls is
                    // caught.
                    True((bool)getset.Item1.Invoke(null, args), getset.Item1.FlagMethodName());
                    True((bool)getset.Item1.Invoke(null, args), getset.Item1.FlagMethodName());

                    // With the zero default no flag may be reported as set.
                    args[0] = defaultValue;
                    True(!(bool)getset.Item1.Invoke(null, args), getset.Item1.FlagMethodName());
                    True(!(bool)getset.Item1.Invoke(null, args), getset.Item1.FlagMethodName());

                    TestGetterSetter(values, getset, TypeInference.Array(new[] { true, false }));
                    WriteLine(getset.Item1.FlagMethodName());
                }
            }

            // Methods not named after an enum member are checked as extra bool flag accessors,
            // marked with " +" in the output.
            foreach (var name in methods.Select(m => m.Name).Except(names))
            {
                var getset = TestGetterSetter(flagType, methods, name, typeof(bool));

                if (getset.Item1 != null && getset.Item2 != null)
                {
                    TestGetterSetter(values, getset, TypeInference.Array(new[] { true, false }));
                    WriteLine(getset.Item1.FlagMethodName() + " +");
                }
            }
        }
        /// <summary>
        /// Tests specified getter on flag style.
        /// </summary>
        [Conditional("DEBUG")]
        public static void TestFlag<TFlag>(Func<TFlag, TFlag> getter, params TFlag[] enumValues) where TFlag : struct
        {
            TestFlagCore(getter, enumValues);
        }

        /// <summary>
        /// Tests a enum on flag style in 3 conditions based on parameters.
        /// <list type="number">
        /// <item>All flags defined as explicit fields of the enum.</item>
        /// <item>All flags defined as explicit fields of the enum and free instances.</item>
        /// <item>All flags of enum and value and free instances.</item>
        /// </list>
        /// </summary>
        [Conditional("DEBUG")]
        public static void TestFlag<TFlag, TValue>(TFlag defaultValue, Func<TFlag, TValue> getter) where TFlag : struct where TValue : struct
        {
            var flagType = typeof(TFlag);
            True(flagType.IsEnum);
            True(flagType.GetCustomAttributes(false).Where(att => att is FlagsAttribute).Any());
            Equals(0, (int)(object)defaultValue);

            TestFlagCore(getter);
        }

        private static void TestFlagCore<TFlag, TValue>(Func<TFlag, TValue> getter, params TValue[] enumValues) where TFlag : struct where TValue : struct
        {
            Checker.ArgumentNotNull(getter, 1);
            Checker.ArgumentNotNull(enumValues, 1);

            var flagType = typeof(TFlag);
            var valueType = typeof(TValue);

            True(flagType.IsEnum);
            True(valueType.IsEnum);

            var getterName = getter.Method.Name;

            // The setter is searched in the type that declares the getter, under the getter's own
            // name.
            var methods = getter.Method.DeclaringType.GetMethods();
            var flags = flagType.GetEnumValues();

            var getset = TestGetterSetter(flagType, methods, getterName, valueType);
            NotNull(getset.Item1);
            NotNull(getset.Item2);

            // An empty enumValues means every defined value of TValue is tried.
            var enums = enumValues.Length != 0 ? enumValues : valueType.GetEnumValues();

            TestGetterSetter(flags, getset, enums);
            WriteLine(getset.Item1.FlagMethodName() + " +");
        }

        private static void TestGetterSetter(
            System.Collections.IEnumerable enumValues,
            Tuple<MethodInfo, MethodInfo> getset,
            System.Collections.IEnumerable values)
        {
            // The argument arrays are reused for every call. Invoke reads them at call time, so
            // their contents must be refilled before each call.
            var args1 = new[] { default(object) };
            var args2 = new[] { default(object), default(object) };

            foreach (object enm in enumValues)
            {
                object prev = null;

                foreach (object val in values)
                {
                    args2[0] = enm;
                    args2[1] = val;
                    // The setter returns the new flag value. It is read back through the getter,
                    // then set again to check that repeating the set is stable.
                    args1[0] = getset.Item2.Invoke(null, args2);

                    Equals(val, getset.Item1.Invoke(null, args1));

                    args1[0] = getset.Item2.Invoke(null, args2);

                    Equals(val, getset.Item1.Invoke(null, args1));

                    // After the first value, the previous value is set again to check that
                    // switching back works, for example true, then false, then true.
                    if (prev != null)
                    {
                        args2[0] = enm;
                        args2[1] = prev;
                        args1[0] = getset.Item2.Invoke(null, args2);

                        Equals(prev, getset.Item1.Invoke(null, args1));
                    }

                    prev = val;
                }
            }
        }

        /// <summary>
        /// Picks, by exact name, a getter (enum) -&gt; returnType and a setter (enum, returnType)
        /// -&gt; enum. When overloads repeat, the last one wins, and either may come back null.
        /// </summary>
        private static Tuple<MethodInfo, MethodInfo> TestGetterSetter(Type enumType, MethodInfo[] methods, string name, Type returnType)
        {
            MethodInfo getter = null;
            MethodInfo setter = null;

            foreach (var m in methods)
            {
                if (m.Name != name)
                {
                    continue;
                }

                var args = m.GetParameters();

                if (args.Length == 1 && args[0].ParameterType == enumType && m.ReturnType == returnType)
                {
                    getter = m;
                }
                else if (args.Length == 2 && args[0].ParameterType == enumType && args[1].ParameterType == returnType && m.ReturnType == enumType)
                {
                    setter = m;
                }
            }

            return Tuple.Create(getter, setter);
        }
        private static string FlagMethodName(this MethodInfo getter)
        {
            Checker.ArgumentNotNull(getter, 1);
            Checker.ArgumentTrue(getter.GetParameters().Length == 1, 1);

            // Gives "FlagType.MethodName", taken from the getter's single parameter type.
            var name = getter.GetParameters()[0].ParameterType.Name + "." + getter.Name;

            return name;
        }





        /// <summary>
        /// Specifies the argument of <see cref="Do(Action&lt;object&gt;)"/> method. You should use this method with specified unit test methods.
        /// </summary>
        /// <param name="obj">Argument passed to the method of <see cref="Do(Action&lt;object&gt;)"/>.</param>
        [Conditional("DEBUG")] 
        public static void SetDoArgument(object obj)
        {
            // One static slot is shared by every Do call, so the last value set is the one passed.
            __do_arg = obj;
        }

        /// <summary>
        /// Do the specified method. Can use this method like as the check of spcified unit test .
        /// </summary>
        [Conditional("DEBUG")]
        public static void Do(Action<object> method)
        {
            if (method == null)
            {
                return;
            }

            // When no argument has been set, the method receives null.
            method(__do_arg);
        }



        #region QUERY

        #region System.Console



        /// <summary>
        /// Calls <see cref="TextWriter"/>'s WriteLine method with argument which is not null.
        /// </summary>
        /// <param name="text">Writing line of text.</param>
        [Conditional("DEBUG")]
        public static void WriteLine(object text = null)
        {
            // The object overload writes an empty line for null. The string overload below writes
            // nothing.
            if (text != null)
                TableWriters.OriginalConsole.WriteLine(text);
            else
                TableWriters.OriginalConsole.WriteLine();
        }
        [Conditional("DEBUG")]
        public static void WriteLine(string text)
        {
            if (text != null)
                TableWriters.OriginalConsole.WriteLine(text);
        }
        [Conditional("DEBUG")]
        public static void Write(object text)
        {
            if (text != null)
                TableWriters.OriginalConsole.Write(text);
        }

        [Conditional("DEBUG")]
        public static void Write(string text)
        {
            if (text != null)
                TableWriters.OriginalConsole.Write(text);
        }

        /// <summary>
        /// Writes the argument to console ,and waits to press Enter key.
        /// </summary>
        [Conditional("DEBUG")]
        public static void StopConsole(string text)
        {
            if (text != null)
                Console.Write(text);
            // Blocks until a line is read, even when text is null.
            Console.ReadLine();
        }



        #endregion



        #endregion
    }
}
