/*
 * Turns arbitrary values into grid collections, shows a grid collection in a modal dialog, and
 * writes C# source for a class whose members mirror a set of column headers. ToGridTextCollection
 * dispatches on the runtime shape of its input and routes untyped sequences through Casting, so
 * every cell becomes a string. WriteClassCode filters the headers into member descriptors and
 * defines a constructor. It then drives one ClrCodeBuilder in sequence: namespaces and usings, an
 * assembly attribute, enum definitions, and finally the class body with its equality, hashing and
 * text members. The private helpers at the end derive the field, property and parameter
 * descriptors from each header's name and value type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;
using PelsaVan.Analysis;
using PelsaVan.Collections.Generic;
using PelsaVan.IO;
using static PelsaVan.IO.RecordSet;
using PelsaVan.Reflection;
using PelsaVan.Windows.Forms;

namespace PelsaVan.Data
{
    public static class DataSetExtensions
    {
        /// <summary>
        /// 确定同一个实例的两个引用是否被视为相同。
        /// </summary>
        /// <returns>如果两个值被视为相同则为 true；否则为 false。如果 objA 和 objB 与 C#中的 null 或者 Visual Basic 中的 Nothing 相等，并且没有重载者 = 运算符，Is 运算符返回 true。</returns>
        /// <param name="objA">第一个要比较的对象。</param>
        /// <param name="objB">第二个要比较的对象。</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB) => object.Equals(objA, objB);

        /// <summary>
        /// 确定指定的对象实例是否为同一实例。
        /// </summary>
        /// <returns>如果指定的对象实例相等则为 true；否则为 false。</returns>
        /// <param name="objA">第一个要比较的对象。</param>
        /// <param name="objB">第二个要比较的对象。</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB) => object.ReferenceEquals(objA, objB);
        /// <summary>
        /// Shows the grid collection in the dialog.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="owner">The owner.</param>
        /// <returns> The grid. </returns>
        public static IGridCollection ShowOnDialog(this IGridCollection grid, IWin32Window owner = null)
        {
            // The same grid is returned after the modal dialog closes, so calls can be chained.
            Checker.NotNull(grid);
            WindowForms.MatrixGridView(grid, true, false).ShowDialog(owner);
            return (grid);
        }
        /// <summary>
        /// Each item becomes its ToString text and null becomes an empty string, so [1, null, "a"]
        /// yields "1", "", "a". The Select is lazy, so ToString runs only when the result is
        /// enumerated.
        /// </summary>
        static IEnumerable<string> Casting(IEnumerable items)
        {
            var values = items.Cast<object>().Select(item => item == null ? "" : item.ToString());
            // A sequence that also carries header information keeps it, because the values are
            // wrapped in an ExpandingList built with that header.
            if (items is IDataHead)
            {
                values = ExpandingList<string>.Create(null, values, items as IDataHead);
            }
            return (values);
        }

        /// <summary>
        /// Converts the array to the grid text collection.
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        /// <param name="expand">if set to <c>true</c> [expand].</param>
        /// <returns> IGridCollection. </returns>
        public static IGridCollection ToGridTextCollection(this object matrix, bool expand) =>
            TypeInference.TypeSwitch(TypeInference.Cache<object>(matrix), (IGridCollection)null)
            .Case<IGridCollection>(OperationInfoConverter.NoChange<IGridCollection>())
            .Case<TextRecordsBuilderCore>(table => table.ToGridCollection())
            .Case<IEnumerable<string>>(cast => new GridCollection<string>(
                TypeInference.Cache<IEnumerable<string>>(cast).Repeat(1), false, expand))
            .Case<IEnumerable<IEnumerable<string>>>(cast => new GridCollection<string>(cast, true, expand))
            .Case<IEnumerable<IEnumerable>>(cast => new GridCollection<string>(cast.Select(Casting), true, expand))
            .Case<IEnumerable>(cast => new GridCollection<string>(
                TypeInference.Cache<IEnumerable<string>>(Casting(cast)).Repeat(1), false, expand))
            .Default(() => new GridCollection<string>(true));

        /// <summary>
        /// Outputs the c# class code.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="name">The class name.</param>
        /// <param name="record">if set to <c>true</c> [record].</param>
        public static void WriteClassCode(this IVector<IDataHead> collection, ClrCodeBuilder builder, string name, bool record = false)
        {
            Checker.ArgumentNotNull(builder);
            Checker.ArgumentNotNull(name);
            // The class is defined in the PelsaVan namespace from the open generic DynamicCandicate
            // base, and its name passes through ToCodeWord so arbitrary header text becomes a
            // usable identifier.
            var newClass = ModuleInfo.DefineType(@"PelsaVan", DataCollections.ToCodeWord(name), typeof(DynamicCandicate<DataTableCore>).GetGenericTypeDefinition());
            // The generated type's Name is what the other overload compares against, to drop a
            // column that would collide with the class name.
            WriteClassCode(collection, builder, newClass, record);
        }
        /// <summary>
        /// Outputs the c# class code.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="newClass">The class type.</param>
        /// <param name="record">if set to <c>true</c> [record].</param>
        public static void WriteClassCode(this IVector<IDataHead> collection, ClrCodeBuilder builder, Type newClass, bool record = false)
        {
            Checker.ArgumentNotNull(builder);
            Checker.ArgumentNotNull(newClass);
            var headers = collection.AsEnumerable();
            // With record set, a synthetic "Record" header of type Record joins the columns and
            // becomes a member like any other. The constructor is then parameterless (see the ctor
            // definition below).
            if (record)
                headers = headers.ConcatItem(DataCollections.ToDataHead("Record", typeof(Record)));

            // At most one header per name survives, and headers with no ValueType are dropped. A
            // column whose code word equals the class name is removed, since C# forbids a member
            // named like its enclosing type. Only public value types, or enums passing IsUnknown,
            // are kept. Descriptors with an empty property or argument name are discarded. ToArray
            // fixes the list because it is enumerated many times below.
            var members = headers.Distinct(col => col.Name).Where(col => col.ValueType != null &&
                DataCollections.ToCodeWord(col.Name) != newClass.Name).Where(
                col => col.ValueType.IsPublicAccessLevel() || col.ValueType.IsEnum && col.ValueType.IsUnknown()).Select(
                col => new
                {
                    Field = col.GetField(),
                    Property = col.GetProperty(),
                    Argument = col.GetArgument(),
                    ExceptionField = col.GetProperty(col.Name + "_error"),
                    ExceptionText = col.Name + '_' + "error", col.ValueType
                }).Where(col => col.Property.Name.Length > 0 && col.Argument.Name.Length > 0).ToArray();
            // Parameters follow the order of members, which the constructor body relies on when it
            // pairs members with arguments by position.
            var ctor = newClass.DefineConstructor(MethodAttributes.Public,
                record ? new ParameterInfo[0] : members.Select(col => col.Argument).ToArray());
            // The lazy enum query is filtered twice: IsPublic types are written before the class
            // and IsNestedPublic types inside it.
            var enums = members.Where(col => col.ValueType.IsEnum && col.ValueType.IsUnknown());
            // Namespaces are gathered from member types, the class's interfaces and its base type,
            // minus the class's own namespace.
            builder.AddNamespace(members.Select(col => col.ValueType).ConcatItem(newClass.GetInterfaces())
                .ConcatItem(newClass.BaseType).Select(type => type.Namespace)
                .Except(newClass.Namespace)
                .ToArray());
            builder.UsingNamespace();
            builder.NextItem(@"[assembly: System.Reflection.AssemblyConfiguration(""TEMPORARY ASSEMBLY"")]")
                .EndDefinition();
            foreach (var col in enums.Where(col => col.ValueType.IsPublic))
                builder.Definition(col.ValueType);
            builder.Definition(newClass, () =>
            {
                // MethodInfo handles for the calls the generated code makes: static
                // object.Equals(object, object), instance Equals(object), GetHashCode, GetType,
                // and helpers from TypeInference and Enumerable2.
                var static_equals = typeof(object).GetMethod("Equals", new[] { typeof(object), typeof(object) });
                var ref_equals = typeof(object).GetMethod("Equals", new[] { typeof(object) });
                var ref_get_hash = typeof(object).GetMethod("GetHashCode");
                var ref_get_type = typeof(object).GetMethod("GetType");
                var static_array = typeof(TypeInference).GetMethod("Array");
                var static_to_single = typeof(Enumerable2).GetMethod("ToSingle");
                var static_to_string = typeof(TypeInference).GetMethod("ToString", BindingFlags.Public | BindingFlags.Static);
                foreach (var col in enums.Where(col => col.ValueType.IsNestedPublic))
                    builder.Definition(col.ValueType);
                // Each parameter is assigned to its backing field, for example _price = price;.
                // The options callback denies the constructor when record is set, matching the
                // empty parameter list.
                builder.Definition(ctor, args =>
                {
                    foreach (var item in members.Zip(args, TypeInference.KeyValuePair))
                        builder.NextItem(item.Key.Field.Name).NextAssignment()
                            .NextItem(item.Value.Name).EndStatement();
                }, options => record ? MemberOptions.Deny : options);
                // The generated body returns false when the argument is null or its GetType
                // differs from this one's. Otherwise it casts the argument into a local named
                // value and returns true chained with && object.Equals(P, value.P) for each member
                // P, one member per line.
                builder.Definition(builder.Members, args =>
                {
                    var value = "value";
                    builder.NextIf(() => builder.NextItem(args[0].Name).NextItem(ExpressionType.Equal, true).NextValue(null).
                        NextItem(ExpressionType.OrElse, true).NextItemThis().NextRef(ref_get_type).NextItem(ExpressionType.NotEqual, true).
                        NextItem(args[0].Name).NextRef(ref_get_type), () => builder.NextReturns().NextValue(false));
                    builder.NextItem(newClass).NextItem(value).NextAssignment().NextParenthesis(() => builder.NextItem(newClass))
                        .NextItem(args[0].Name).EndStatement().NextReturns().NextValue(true);
                    foreach (var col in members)
                        builder.NextLine().NextItem(ExpressionType.AndAlso, true).NextItem(typeof(object)).
                            NextRef(static_equals, () => builder.NextItem(col.Property.Name),
                            () => builder.NextItem(value).NextRef().NextItem(col.Property.Name));
                });
                // The hash starts at 0 and XORs each member's hash. Reference-typed members are
                // guarded as P == null ? 0 : P.GetHashCode(), while value types call GetHashCode
                // directly. With no members the result is 0.
                builder.Definition(builder.Members, args =>
                {
                    builder.NextReturns().NextValue(0);
                    foreach (var col in members)
                        builder.NextLine().NextItem(ExpressionType.ExclusiveOr, true).
                            NextParenthesis(() => (col.ValueType.IsValueType ? builder : builder.
                            NextItem(col.Property.Name).NextItem(ExpressionType.Equal, true).
                            NextValue(null).NextItem(ExpressionType.Conditional, true).NextValue(0).
                            NextItem(ExpressionType.Conditional, false)).NextItem(col.Property.Name).NextRef(ref_get_hash));
                });
                // Both operands are cast to object before the null tests, so the check does not
                // re-enter a user-defined == operator. If the first operand is null, the result is
                // whether the second is also null; otherwise it is first.Equals(second).
                builder.Definition(builder.Members, args =>
                {
                    builder.NextReturns().NextParenthesis(() => builder.NextItem(typeof(object))).NextItem(args[0].Name).NextItem(ExpressionType.Equal, true).
                        NextValue(null).NextItem(ExpressionType.Conditional, true).NextParenthesis(() =>
                            builder.NextParenthesis(() => builder.NextItem(typeof(object))).NextItem(args[1].Name).NextItem(ExpressionType.Equal, true).NextValue(null))
                        .NextItem(ExpressionType.Conditional, false).NextParenthesis(() => builder.NextItem(args[0].Name).
                        NextRef(ref_equals, () => builder.NextItem(args[1].Name)));
                });
                // Inequality is written as !(a == b), so it always agrees with the equality member
                // above.
                builder.Definition(builder.Members, args =>
                {
                    builder.NextReturns().NextItem(ExpressionType.Not, true).NextParenthesis(() =>
                        builder.NextItem(args[0].Name).NextItem(ExpressionType.Equal, true).NextItem(args[1].Name));
                });
                // Each member contributes a "P = " + P text, formatted by TypeInference.ToString
                // with the member's _error property as argument. The pieces go into
                // TypeInference.Array, are joined with ToSingle(", ") and wrapped in brackets,
                // giving text shaped like [A = ..., B = ...].
                builder.Definition(builder.Members, args =>
                {
                    builder.NextReturns().NextItem(@"""[""").NextItem(ExpressionType.Add, true).NextItem(typeof(TypeInference)).
                    NextRef(static_array, members.Select(col => TypeInference.Action(() =>
                    builder.NextLine().NextItem(@"""" + col.Property.Name + @" = """).NextItem(ExpressionType.Add, true)
                    .NextItem(col.Property.Name).NextRef(static_to_string, () => builder.NextItem(col.ExceptionField.Name))))
                    .ToArray()).NextLine().NextRef(static_to_single, () => builder.NextItem(@""", """)).
                    NextItem(ExpressionType.Add, true).NextItem(@"""]""");
                });
            });
        }

        // WriteClassCode が生成するクラスのメンバーを列から与える。名前と型だけが使われるので、
        // 生成されるクラスが必ず継承する DynamicCandicate<> を宣言する型とする。
        private static FieldInfo GetField(this IDataHead head)
        {
            // The field name is an underscore plus the camel-cased code word, so a header "Price"
            // gives _price.
            return typeof(DynamicCandicate<>).DefineField("_" + ToArgumentName(head.Name), head.ValueType);
        }
        private static PropertyInfo GetProperty(this IDataHead head)
        {
            // The property takes the header's own name through ToCodeWord, while the _error
            // variant passes a suffixed name to the overload below.
            return head.GetProperty(head.Name);
        }
        private static PropertyInfo GetProperty(this IDataHead head, string name)
        {
            return typeof(DynamicCandicate<>).DefineProperty(DataCollections.ToCodeWord(name), head.ValueType);
        }
        private static ParameterInfo GetArgument(this IDataHead head)
        {
            // The parameter uses the same camel-cased word as the field without the underscore, so
            // constructor assignments read _price = price.
            return head.ValueType.ToParameter(ToArgumentName(head.Name));
        }
        private static string ToArgumentName(string name)
        {
            var word = DataCollections.ToCodeWord(name);
            // Only the first character is lowered invariantly; the rest of the code word keeps its
            // casing, so "UnitPrice" becomes "unitPrice".
            return char.ToLowerInvariant(word[0]) + word.Substring(1);
        }
    }
}
