/*
 * Writes C# source text for types, members, operators and expression fragments described by
 * reflection objects. Each Definition overload turns the member's attributes into MemberOptions
 * through GetMemberOptions and lets an optional editor delegate adjust them. It writes those
 * options as keywords through NextItem(MemberOptions), then the type, name and parameter list, and
 * passes the body to caller callbacks run inside NextBlock. Three fields are shared by every
 * writer method: a namespace set, the type-name format and the literalizer, and the first two are
 * passed to ToTypeString whenever a type name is written. UsingNamespace lists only namespaces
 * added before it is called, so add namespaces first.
 */
#region Using Directives
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using PelsaVan;
using Enumerable = System.Linq.Enumerable;
#endregion

namespace PelsaVan.Reflection
{
    /// <summary>
    /// 表示 CLR 代码生成器。
    /// </summary>
    public partial class ClrCodeBuilder : CodeBuilderCore<ClrCodeBuilder>
    {
        /// <summary>
        /// Turns values into literal text for NextValue. The constructor creates it and the
        /// Literalizer setter ignores null, so NextValue can always call it.
        /// </summary>
        private ClrCodeLiteralizer _literalizer;
        /// <summary>
        /// Namespace set built by AddNamespace as a chain of deferred Union calls. It is passed to
        /// ToTypeString with every type name and is listed by UsingNamespace.
        /// </summary>
        private IEnumerable<string> _namespace;
        /// <summary>
        /// Format passed to ToTypeString for type references. It starts as WithNamespace.
        /// </summary>
        private TypeStringFormats _type_format;

        #region Predefined
        /// <summary>
        /// 构建代码输出的文本写入器的转换器。
        /// </summary>
        /// <param name="writer">构建代码输出的文本写入器。</param>
        /// <returns>构建的 <see cref="ClrCodeBuilder"/> 。</returns>
        public static implicit operator ClrCodeBuilder(TextWriter writer)
        {
            // Lets a TextWriter be used wherever a ClrCodeBuilder is expected. Each conversion
            // builds a new builder with an empty namespace set, the WithNamespace format and a new
            // literalizer, so no state carries over from another builder.
            return new ClrCodeBuilder(writer);
        } 
        #endregion
        #region Public Methods
        /// <summary>
        /// 输出当前代码及文本字面输出器（<see cref="Literalizer"/> ）。
        /// </summary>
        /// <returns>输出的字符串。</returns>
        public override string ToString()
        {
            // The text has the form "<builder type string>:<literalizer text>", so the literalizer
            // now in use shows up in debugging output.
            string text = this.ToTypeString() + ":" + _literalizer.ToString();
            return text;
        }
        #endregion
        #region Construction
        /// <summary>
        /// 初始化一个新的 <see cref="ClrCodeBuilder"/> 的实例。
        /// </summary>
        /// <param name="writer">用于输出代码的文本写入器。</param>
        public ClrCodeBuilder(TextWriter writer = null)
            : base(writer)
        {
            // With the set empty, UsingNamespace writes only its closing line break until
            // AddNamespace is called.
            _namespace = Enumerable.Empty<string>();
            _type_format = TypeStringFormats.WithNamespace;
            _literalizer = new ClrCodeLiteralizer();
        }
        #endregion
        #region Properties
        /// <summary>
        /// 获取或设置文本字面输出器。
        /// </summary>
        public ClrCodeLiteralizer Literalizer
        {
            get
            {
                return _literalizer;
            }
            set
            {
                // Assigning null keeps the current literalizer instead of clearing it, which keeps
                // the NextValue calls free of null checks.
                _literalizer = value ?? _literalizer;
            }
        }
        /// <summary>
        /// 获取或设置类型名称格式。
        /// </summary>
        public TypeStringFormats TypeFormat
        {
            get
            {
                return _type_format;
            }
            set
            {
                // Only type names written after the change use the new format. Text already sent
                // to the writer stays as it is.
                _type_format = value;
            }
        }
        /// <summary>
        /// 获取函数 <see cref="Cast"/> 。
        /// </summary>
        protected sealed override ClrCodeBuilder Cast
        {
            get
            {
                // Gives the generic base this same instance as the concrete builder type. The
                // property is sealed, so a subclass cannot hand back another object.
                return this;
            }
        }
        #endregion
        #region Definition
        /// <summary>
        /// using <paramref name="nemespaces"/> 。
        /// </summary>
        /// <param name="nemespaces">命名空间。</param>
        public void AddNamespace(params string[] nemespaces)
        {
            // Union is deferred and drops duplicates, so adding "System" twice still lists it
            // once. Each call wraps the earlier sequence, so the chain grows with every call and
            // is walked again each time the set is read.
            _namespace = _namespace.Union(nemespaces);
        }

        /// <summary>
        /// 输出命名空间表达式。
        /// </summary>
        public virtual void UsingNamespace()
        {
            // Distinct runs again on top of Union's de-duplication before the names are written.
            IEnumerable<string> names = _namespace
                .Distinct()
                .Where();
            // Each namespace becomes "using X" plus a statement end, in the order it was first
            // added. Namespaces added later, for example by the top-level Definition(Type), are
            // not in this output.
            foreach (string ns in names)
            {
                NextItem("using")
                    .NextItem(ns)
                    .EndStatement();
            }
            // The line break is written even when the set is empty. It separates the using lines
            // from the code that follows.
            NextLine();
        }

        /// <summary>
        /// 输出类型定义。
        /// </summary>
        /// <param name="newClass">新类型的描述。</param>
        /// <param name="inner">新类型内淳代码。</param>
        /// <param name="optionEditor">格式化选项。</param>
        public void Definition(Type newClass, Action inner = null, Func<MemberOptions, MemberOptions> optionEditor = null)
        {
            Checker.ArgumentNotNull(newClass);

            // A nested type is written with no namespace block, because it is emitted inside its
            // enclosing type's body. Only top-level types get the namespace wrapper below.
            if (newClass.IsNestedType())
            {
                DefinitionClass(newClass, inner, optionEditor);
            }
            else
            {
                // Adds the type's namespace and its Default-format type string to the set before
                // any of the body is written. Type names inside the body therefore get these
                // entries when ToTypeString is called.
                AddNamespace(newClass.Namespace, newClass.ToTypeString(TypeStringFormats.Default, null));
                NextLine();
                // Writes "namespace N" and a block whose body is the class definition. WriteLine
                // then ends the line after the block closes.
                NextItem("namespace")
                    .NextItem(newClass.Namespace)
                    .NextBlock(() => DefinitionClass(newClass, inner, optionEditor))
                    .WriteLine();
            }
        }

        /// <summary>
        /// 输出类型定义。
        /// </summary>
        /// <param name="newClass">新类型的描述。</param>
        /// <param name="inner">新类型内淳代码。</param>
        /// <param name="optionEditor">格式化选项。</param>
        protected virtual void DefinitionClass(Type newClass, Action inner, Func<MemberOptions, MemberOptions> optionEditor)
        {
            Checker.ArgumentNotNull(newClass);
            // An enum's body is built from its values, so only non-enum types must supply the
            // inner callback.
            if (!newClass.IsEnum)
            {
                Checker.ArgumentNotNull(inner);
            }

            // Writes the modifiers and kind keyword from GetMemberOptions, then the simple name.
            // The pattern "`.+" removes everything from the backtick on, so "Dictionary`2" becomes
            // "Dictionary".
            this.NextItem(newClass, optionEditor)
                .NextItem(newClass.Name.ReplaceByRegexWithoutTags("`.+", ""));
            if (newClass.IsEnum)
            {
                // The underlying type follows a colon and goes through NextItem(Type), so its
                // spelling follows TypeFormat and the namespace set.
                if (newClass.GetEnumUnderlyingType() != null)
                {
                    NextItem(" : ")
                        .NextItem(newClass.GetEnumUnderlyingType());
                }
                // The opening brace is written by hand instead of with NextBlock, because each
                // enum member is put on its own line with NextLine and ends with a comma.
                EndDefinition()
                    .NextItem("{");
                // Pairs each value from GetEnumValues with its name and writes "Name = value," for
                // each one. The trailing comma after the last member is legal C#. The boxed value
                // goes through NextValue, so if the literalizer cannot handle the enum type the
                // text becomes "value of" plus the type name.
                Enumerable.Cast<Object>(newClass.GetEnumValues())
                    .ZipKey<string, object>(value => newClass.GetEnumName(value))
                    .Eval(pair => NextLine().NextItem(pair.Key).NextAssignment().NextValue(pair.Value).NextItem(","));
                this.EndDefinition()
                    .NextItem("}")
                    .EndDefinition();
            }
            else
            {
                // The generic parameter list comes right after the name and before the base list,
                // which is the order C# declarations need.
                if (newClass.IsGenericTypeDefinition)
                {
                    DefinitionGenerics(newClass.GetGenericArguments());
                }

                // The base type is put first because C# requires the base class to come before
                // interfaces. Nulls are removed, and object and ValueType are excluded since they are implicit.
                Type[] args = newClass.SafeGetInterfaces()
                    .ConcatInFirst(newClass.BaseType)
                    .Where()
                    .Except(typeof(object))
                    .Except(typeof(ValueType))
                    .ToArray();
                // Nothing is written when no base type or interface is left. A plain class
                // deriving from object with no interfaces gets no colon.
                if (args.Length > 0)
                {
                    // NextParenthesis is called with empty opening and closing strings, so the
                    // types come out as one list with no brackets around it.
                    NextItem(" : ")
                        .NextParenthesis(""
                            , ""
                            , args.Select(type => TypeInference.Action(()=> NextItem(type))).ToArray());
                }

                // Where clauses come after the base list, as C# requires.
                if (newClass.IsGenericTypeDefinition)
                {
                    DefinitionGenericsConstraints(newClass.GetGenericArguments());
                }

                // The class body is handed to DefiningMembers along with the caller's inner
                // callback.
                NextBlock(() => DefiningMembers(newClass, inner));
            }


        }

        /// <summary>
        /// 输出属性定义。
        /// </summary>
        /// <param name="property">属性对象。</param>
        /// <param name="getter">Get 函数内淳代码。</param>
        /// <param name="setter">Set 函数内淳代码。</param>
        /// <param name="optionEditor">格式化选项。</param>
        public virtual void Definition(PropertyInfo property, Action getter = null, Action<ParameterInfo> setter = null, Func<MemberOptions, MemberOptions> optionEditor = null)
        {
            Checker.ArgumentNotNull(property);

            // Property modifiers come from its accessors combined in GetMemberOptions, followed by
            // the property type and its name.
            NextItem(property, optionEditor)
                .NextItem(property.PropertyType)
                .NextItem(property.Name);
            ParameterInfo[] indexes = property.GetIndexParameters();
            // Index parameters are written in square brackets through DefinitionParameter, so an
            // indexer gets its parameter list after the name.
            if (indexes.Length > 0)
            {
                NextParenthesis("["
                    , "]"
                    , indexes.Select(parameter => TypeInference.Action(()=> DefinitionParameter(parameter))).ToArray());
            }
            NextBlock(() =>
            {
                // With no callbacks the property becomes an auto-property whose accessors follow
                // CanRead and CanWrite. A read-only property gives "{ get; }".
                if (getter == null && setter == null)
                {
                    if (property.CanRead)
                    {
                        NextItem("get;");
                    }
                    if (property.CanWrite)
                    {
                        NextItem("set;");
                    }
                }
                else
                {
                    // With callbacks, only the accessors that were supplied are written. A
                    // readable property given only a setter callback gets no get accessor.
                    if (getter != null)
                    {
                        NextItem("get")
                            .NextBlock(getter);
                    }
                    if (setter != null)
                    {
                        // The setter callback gets a made-up parameter named "value" of the
                        // property type. This matches the implicit parameter name inside a C#
                        // setter, so the callback can write it by name.
                        ParameterInfo value = property.PropertyType.ToParameter("value");
                        NextItem("set")
                            .NextBlock(()=> setter.Invoke(value));
                    }
                }
            })
                .EndDefinition();
        }

        /// <summary>
        /// 输出属性定义。
        /// </summary>
        /// <param name="property">属性对象。</param>
        /// <param name="field">字段对象。</param>
        public virtual void Definition(PropertyInfo property, FieldInfo field)
        {
            Checker.ArgumentNotNull(property);
            Checker.ArgumentNotNull(field);

            // Get 函数
            Action getter = () => NextReturns().NextItem(field.Name);

            // Set 函数
            Action<ParameterInfo> setter = property.GetSetMethod() != null && !field.IsInitOnly
                ? p => NextItem(field.Name)
                    .NextAssignment()
                    .NextItem(p.Name)
                    .EndStatement()
                : TypeInference.Null<Action<ParameterInfo>>().Item;

            // No option editor is passed, so the modifiers are exactly those from
            // GetMemberOptions.
            Definition(property, getter, setter);
        }
        
        /// <summary>
        /// 输出事件定义。
        /// </summary>
        /// <param name="event">事件对象。</param>
        /// <param name="add">add 函数内淳代码。</param>
        /// <param name="remove">remove 函数内淳代码。</param>
        /// <param name="raise">raise 函数内淳代码。</param>
        /// <param name="optionEditor">格式化选项。</param>
        public virtual void Definition(EventInfo @event, Action<ParameterInfo> @add = null, Action<ParameterInfo> @remove = null, Action<ParameterInfo[]> raise = null, Func<MemberOptions, MemberOptions> optionEditor = null)
        {
            Checker.ArgumentNotNull(@event);

            // Event modifiers come from its add and remove methods through GetMemberOptions,
            // followed by the handler type and the event name.
            NextItem(@event, optionEditor)
                .NextItem(@event.EventHandlerType)
                .NextItem(@event.Name)
                .NextBlock(() =>
                {
                    // With neither add nor remove the block holds only a statement end.
                    if (@add == null && @remove == null)
                    {
                        EndStatement();
                    }
                    else
                    {
                        // The add and remove callbacks both get a made-up parameter named "value"
                        // of the handler type, which is the implicit parameter name in C# event
                        // accessors.
                        ParameterInfo value = @event.EventHandlerType.ToParameter("value");
                        if (@add != null)
                        {
                            NextItem("add")
                            .NextBlock(() => @add.Invoke(value));
                        }
                        if (@remove != null)
                        {
                            NextItem("remove")
                            .NextBlock(() => @remove.Invoke(value));
                        }
                    } 
                })
                .EndDefinition();
            // The raise callback is used only if the event has a raise method. GetRaiseMethod
            // returns null when there is none, and C# compilers do not emit one, so for most
            // events nothing more is written.
            if (raise != null)
            {
                MethodInfo method = @event.GetRaiseMethod();
                if (method != null)
                {
                    // The raise method is written as a separate method after the event, using the
                    // same option editor.
                    Definition(method, raise, optionEditor);
                }
            }
        }

        /// <summary>
        /// 输出字段定义。
        /// </summary>
        /// <param name="field">字段对象。</param>
        /// <param name="initialValue">字段初始值。</param>
        /// <param name="optionEditor">格式化选项。</param>
        public virtual void Definition(FieldInfo field, Action initialValue = null, Func<MemberOptions, MemberOptions> optionEditor = null)
        {
            Checker.ArgumentNotNull(field);

            // Writes the modifiers, then the field type and name. GetMemberOptions yields const,
            // readonly or static as they apply.
            NextItem(field, optionEditor)
                .NextItem(field.FieldType)
                .NextItem(field.Name);
            // The initializer callback writes the expression after "=". Without it the output is a
            // plain declaration ending in a statement end.
            if(initialValue!=null)
            {
                NextAssignment();
                initialValue.Invoke();
            }
            EndStatement();
        }

        /// <summary>
        /// 输出函数定义。
        /// </summary>
        /// <param name="method">函数对象。</param>
        /// <param name="inner">函数内淳代码。</param>
        /// <param name="optionEditor">格式化选项。</param>
        public virtual void Definition(MethodInfo method, Action<ParameterInfo[]> inner, Func<MemberOptions, MemberOptions> optionEditor = null)
        {
            Checker.ArgumentNotNull(method);
            Checker.ArgumentNotNull(inner);

            // The order is modifiers, return type, name, generic parameters, parameter list,
            // constraints, body, which is C#'s order for a method declaration.
            NextItem(method, optionEditor)
                .NextItem(method.ReturnType)
                .NextItem(method.Name);
            if (method.IsGenericMethodDefinition)
            {
                DefinitionGenerics(method.GetGenericArguments());
            }
            ParameterInfo[] parameters = method.GetParameters();
            // Each parameter is written by DefinitionParameter, so ref, out, params and default
            // values all follow its rules.
            NextParenthesis(parameters.Select(parameter => TypeInference.Action(()=> DefinitionParameter(parameter))).ToArray());
            if (method.IsGenericMethodDefinition)
            {
                DefinitionGenericsConstraints(method.GetGenericArguments());
            }
            // The body callback gets the same ParameterInfo array that was written in the
            // signature, so it can refer to the parameters by name.
            NextBlock(()=> inner.Invoke(parameters)).EndDefinition();
        }

        /// <summary>
        /// 输出构造函数定义。
        /// </summary>
        /// <param name="ctor">构造函数对象。</param>
        /// <param name="inner">构造函数内淳代码。</param>
        /// <param name="optionEditor">格式化选项。</param>
        public virtual void Definition(ConstructorInfo ctor, Action<ParameterInfo[]> inner, Func<MemberOptions, MemberOptions> optionEditor = null)
        {
            Checker.ArgumentNotNull(ctor);
            Checker.ArgumentNotNull(inner);

            // A constructor is named after its declaring type. The Default-format type string has
            // its backtick part removed, so a constructor of "Box`1" is written as "Box".
            NextItem(ctor, optionEditor)
                .NextItem(ctor.DeclaringType.ToTypeString(TypeStringFormats.Default, null).ReplaceByRegexWithoutTags("`.+", ""));
            ParameterInfo[] parameters = ctor.GetParameters();
            NextParenthesis(parameters.Select(parameter => TypeInference.Action(()=> DefinitionParameter(parameter))).ToArray());
            NextBlock(()=> inner.Invoke(parameters)).EndDefinition();
        }

        /// <summary>
        /// 输出元素集的泛型表示。
        /// </summary>
        /// <param name="generics">元素集。</param>
        protected virtual void DefinitionGenerics(Type[] generics)
        {
            // Writes "<...>" with each type parameter's variance keyword before its name. For
            // interface IProducer<out T> this gives "out T".
            NextParenthesis("<"
                , ">"
                , generics.Select(gene => TypeInference.Action(()=>
                {
                    // Masking with one flag leaves either that flag or None, so
                    // GetGenericAttributeText returns the keyword or null.
                    var covariant = GetGenericAttributeText(gene.GenericParameterAttributes & GenericParameterAttributes.Covariant);
                    if (covariant != null)
                    {
                        NextItem(covariant);
                    }
                    var contravariant = GetGenericAttributeText(gene.GenericParameterAttributes & GenericParameterAttributes.Contravariant);
                    if (contravariant != null)
                    {
                        NextItem(contravariant);
                    }
                    NextItem(gene.Name);
                })).ToArray());

        }

        /// <summary>
        /// 输出元素集中元素的泛型约束。
        /// </summary>
        /// <param name="generics">元素集。</param>
        protected virtual void DefinitionGenericsConstraints(Type[] generics)
        {
            foreach (Type gene in generics)
            {
                // The "where T :" header is not written yet. It is kept in p so that a type
                // parameter with no constraints gets no where clause.
                var p = TypeInference.Action(() => NextLine()
                    .NextItem("where")
                    .NextItem(gene.Name)
                    .NextItem(":"));
                Action next = null;
                // The first call to next writes the header and then rebinds next to write a comma.
                // For T : class, IDisposable, new() this writes the header once, followed by
                // comma-separated constraints.
                next = () =>
                {
                    p.Invoke();
                    next = () => NextItem(",");
                };
                // The constraint order is class or struct first, then type constraints, then new()
                // last, which is the order C# requires.
                var attr = GetGenericAttributeText(gene.GenericParameterAttributes & GenericParameterAttributes.ReferenceTypeConstraint);
                if (attr != null)
                {
                    next.Invoke();
                    NextItem(attr);
                }
                attr = GetGenericAttributeText(gene.GenericParameterAttributes & GenericParameterAttributes.NotNullableValueTypeConstraint);
                var valueType = attr != null;
                if (attr != null)
                {
                    next.Invoke();
                    NextItem(attr);
                }
                foreach (var item in gene.GetGenericParameterConstraints())
                {
                    // Reflection reports System.ValueType as a type constraint for
                    // struct-constrained parameters, and C# rejects it in source, so it is skipped
                    // when "struct" has already been written.
                    if (valueType && item == typeof(ValueType))
                    {
                        continue;
                    }
                    next.Invoke();
                    NextItem(item);
                }
                attr = GetGenericAttributeText(gene.GenericParameterAttributes & GenericParameterAttributes.DefaultConstructorConstraint);
                // Struct-constrained parameters also carry the default-constructor flag. C# does
                // not allow "struct, new()", so new() is left out for them.
                if (attr != null && !valueType)
                {
                    next.Invoke();
                    NextItem(attr);
                }
            }
        }

        /// <summary>
        /// 取得类型泛型属性的文本描述。
        /// </summary>
        /// <param name="attribute">类型泛型属性。</param>
        /// <returns>类型泛型属性的文本描述。</returns>
        protected virtual string GetGenericAttributeText(GenericParameterAttributes attribute)
        {
            // Expects a single flag. None, or any flag not listed, returns null, and callers treat
            // null as "write nothing".
            switch (attribute)
            {
                case GenericParameterAttributes.Covariant: return "out";
                case GenericParameterAttributes.Contravariant: return "in";
                case GenericParameterAttributes.DefaultConstructorConstraint: return "new()";
                case GenericParameterAttributes.NotNullableValueTypeConstraint: return "struct";
                case GenericParameterAttributes.ReferenceTypeConstraint: return "class";
                default: return null;
            }
        }

        /// <summary>
        /// 输出函数的参数。
        /// </summary>
        /// <param name="parameter">参数对象。</param>
        protected virtual void DefinitionParameter(ParameterInfo parameter)
        {
            // By-ref parameter types are T&, so the element type is written after "out" or "ref".
            // Any by-ref parameter that is not marked out is written as ref.
            if (parameter.ParameterType.IsByRef)
            {
                NextItem(parameter.IsOut ? "out" : "ref")
                    .NextItem(parameter.ParameterType.GetElementType())
                    .NextItem(parameter.Name);
            }
            else
            {
                // The params keyword comes from IsParamArray. A default value is written as "=
                // value" through NextValue, so null becomes "null" and other values go through the
                // literalizer.
                if (parameter.IsParamArray())
                {
                    NextItem("params");
                }
                NextItem(parameter.ParameterType)
                    .NextItem(parameter.Name);
                if (parameter.HasDefault())
                {
                    NextAssignment()
                        .NextValue(parameter.DefaultValue);
                }
            }
        }

        /// <summary>
        /// 输出运算符定义。
        /// </summary>
        /// <param name="operatorType">运算符类型。</param>
        /// <param name="defineType">要定义运算的目标类型。</param>
        /// <param name="inner">函数内淳代码。</param>
        /// <param name="options">提供其他格式化信息的选项。</param>
        public virtual void Definition(ExpressionType operatorType, Type defineType, Action<ParameterInfo[]> inner, MemberOptions options = MemberOptions.Static | MemberOptions.Public)
        {
            Type @return;
            ParameterInfo[] parameters = GetMethodInfo(operatorType, defineType, out @return);
            // Static is always added because C# operators must be static. The operator token comes
            // from GetItemText in prefix form. For Equal on a type Point this writes "public
            // static", the bool type name, "operator ==", then "(Point left, Point right)".
            NextItem(options | MemberOptions.Static)
                .NextItem(@return)
                .NextItem("operator")
                .NextItem(operatorType)
                .NextParenthesis(parameters.Select(para => TypeInference.Action(() => DefinitionParameter(para))).ToArray())
                .NextBlock(() => inner.Invoke(parameters))
                .EndDefinition();
        }

        /// <summary>
        /// 取得运算符对应的函数信息。
        /// </summary>
        /// <param name="operatorType">运算符类型。</param>
        /// <param name="definitionType">要定义运算的目标类型。</param>
        /// <param name="return">返回值类型。</param>
        /// <returns>输入值集合。</returns>
        private ParameterInfo[] GetMethodInfo(ExpressionType operatorType, Type definitionType, out Type @return)
        {
            // Maps an operator kind to its signature. Arithmetic and assignment kinds return the
            // defined type and take "left" and "right" of that type. Comparison, logical and
            // bitwise kinds return bool with the same two parameters. Unary kinds return the
            // defined type and take one "value". Any other kind yields null for both the return
            // type and the parameters.
            switch (operatorType)
            {
                case ExpressionType.Add: case ExpressionType.AddChecked: case ExpressionType.Coalesce: case ExpressionType.Divide: case ExpressionType.Modulo: case ExpressionType.Multiply: case ExpressionType.MultiplyChecked:
                case ExpressionType.Subtract: case ExpressionType.SubtractChecked: case ExpressionType.Assign: case ExpressionType.AddAssign: case ExpressionType.DivideAssign: case ExpressionType.ModuloAssign: case ExpressionType.MultiplyAssign:
                case ExpressionType.SubtractAssign: case ExpressionType.AddAssignChecked: case ExpressionType.MultiplyAssignChecked: case ExpressionType.SubtractAssignChecked:
                    @return = definitionType;
                    return TypeInference.Array(definitionType.ToParameter("left"), definitionType.ToParameter("right"));
                case ExpressionType.And: case ExpressionType.AndAlso: case ExpressionType.Equal: case ExpressionType.ExclusiveOr: case ExpressionType.GreaterThan: case ExpressionType.GreaterThanOrEqual: case ExpressionType.LeftShift:
                case ExpressionType.LessThan: case ExpressionType.LessThanOrEqual: case ExpressionType.NotEqual: case ExpressionType.Or: case ExpressionType.OrElse: case ExpressionType.Power: case ExpressionType.RightShift: case ExpressionType.AndAssign:
                case ExpressionType.ExclusiveOrAssign: case ExpressionType.LeftShiftAssign: case ExpressionType.OrAssign: case ExpressionType.PowerAssign: case ExpressionType.RightShiftAssign: case ExpressionType.TypeEqual:
                    @return = typeof(bool);
                    return TypeInference.Array(definitionType.ToParameter("left"), definitionType.ToParameter("right"));
                case ExpressionType.Negate: case ExpressionType.UnaryPlus: case ExpressionType.NegateChecked: case ExpressionType.Not:
                case ExpressionType.Decrement: case ExpressionType.Increment: case ExpressionType.PreIncrementAssign: case ExpressionType.PreDecrementAssign: case ExpressionType.PostIncrementAssign: case ExpressionType.PostDecrementAssign:
                case ExpressionType.OnesComplement:
                    @return = definitionType;
                    return TypeInference.Array(definitionType.ToParameter("value"));
                default:
                    @return = null;
                    return null;

            }
        }
        #endregion
        #region Definition Services

        /// <summary>
        /// 根据规律将现有的成员的选项调整为覆盖成员的选项。
        /// </summary>
        /// <param name="original">现有的成员的选项。</param>
        /// <returns>覆盖成员的选项。</returns>
        public static MemberOptions OperationEditorOverride(MemberOptions original)
        {
            // Meant as an optionEditor for redefining an inherited member. Public|Virtual|Method
            // becomes Public|Method|Override, and Public|Method becomes Public|Method|New.
            if ((original & (MemberOptions.Abstract | MemberOptions.Virtual)) != 0)
            {
                // 如果是虚函数，则转换为覆盖
                original &= ~(MemberOptions.Abstract | MemberOptions.Virtual);
                original |= MemberOptions.Override;
            }
            else
            {
                original |= MemberOptions.New;
            }
            return original;
        }

        /// <summary>
        /// 取得成员的选项。
        /// </summary>
        /// <param name="member">要取得选项的成员。</param>
        /// <returns>成员的选项。</returns>
        public static MemberOptions GetMemberOptions(MemberInfo member)
        {
            Checker.NotNull(member);

            // The MemberTypes value is reinterpreted as MemberOptions bits and used both as the
            // switch's fallback result and as a base that is always OR-ed into the result.
            MemberOptions orginal = (MemberOptions)member.MemberType;

            return orginal | TypeInference
                .TypeSwitch<MemberInfo, MemberOptions>(TypeInference.Cache(member), orginal)
                .Case((Type type) => 
                    (type.IsValueType
                        ? type.IsEnum
                            ? MemberOptions.Enum
                            : MemberOptions.Struct
                        : type.IsInterface
                            ? MemberOptions.Interface
                            : type.IsClass
                                ? MemberOptions.Class
                                 | (type.IsAbstract && type.IsSealed
                                        ? MemberOptions.Static
                                        : type.IsAbstract 
                                            ? MemberOptions.Abstract
                                            : type.IsSealed
                                                ? MemberOptions.Sealed
                                                : default(MemberOptions))
                                : default(MemberOptions))
                    | (type.IsNested ? MemberOptions.NestedType : default(MemberOptions))
                    | (type.IsNestedPublic ? MemberOptions.Public : default(MemberOptions))
                    | (type.IsNestedPrivate ? MemberOptions.Private : default(MemberOptions))
                    | (type.IsNestedFamily ? MemberOptions.Protected : default(MemberOptions))
                    | (type.IsNestedFamORAssem ? MemberOptions.Protected | MemberOptions.Internal : default(MemberOptions))
                    | (type.IsNestedFamANDAssem || type.IsNestedAssembly ? MemberOptions.Internal : default(MemberOptions))
                    | (type.IsPublic ? MemberOptions.Public : default(MemberOptions))
                    | (type.IsNotPublic ? MemberOptions.Internal : default(MemberOptions))
                    )
                .Case((MethodBase method) =>
                    (method is MethodInfo ? MemberOptions.Method : default(MemberOptions))
                    | (method is ConstructorInfo ? MemberOptions.Constructor : default(MemberOptions))
                    | (method.IsAbstract ? MemberOptions.Abstract : default(MemberOptions))
                    | (method.IsVirtual && !method.IsAbstract ? MemberOptions.Virtual : default(MemberOptions))
                    | (method.IsStatic ? MemberOptions.Static : default(MemberOptions))
                    | (method.IsPublic ? MemberOptions.Public : default(MemberOptions))
                    | (method.IsPrivate ? MemberOptions.Private : default(MemberOptions))
                    | (method.IsFamily ? MemberOptions.Protected : default(MemberOptions))
                    | (method.IsFamilyOrAssembly ? MemberOptions.Protected | MemberOptions.Internal : default(MemberOptions))
                    | (method.IsFamilyAndAssembly || method.IsAssembly ? MemberOptions.Internal : default(MemberOptions))
                    )
                .Case((PropertyInfo prop) =>
                    MemberOptions.Property
                    | (prop.GetMethods().Select(GetMemberOptions).Aggregate((x, y) => x | y) & ~MemberOptions.Method))
                .Case((EventInfo @event) =>
                    MemberOptions.Event
                    | (@event.GetMethods().Select(GetMemberOptions).Aggregate((x, y) => x | y) & ~MemberOptions.Method))
                .Case((FieldInfo field) =>
                    MemberOptions.Field
                    | (field.IsLiteral
                        ? MemberOptions.Const
                        : (field.IsInitOnly
                            ? MemberOptions.ReadOnly
                            : default(MemberOptions)) | (field.IsStatic
                                ? MemberOptions.Static
                                : default(MemberOptions))
                        )
                    | (field.IsPublic ? MemberOptions.Public : default(MemberOptions))
                    | (field.IsPrivate ? MemberOptions.Private : default(MemberOptions))
                    | (field.IsFamily ? MemberOptions.Protected : default(MemberOptions))
                    | (field.IsFamilyOrAssembly ? MemberOptions.Protected | MemberOptions.Internal : default(MemberOptions))
                    | (field.IsFamilyAndAssembly || field.IsAssembly ? MemberOptions.Internal : default(MemberOptions))
                    ).Result;
        }

        /// <summary>
        /// The editor sees the full computed options and may return any set. Its result replaces
        /// them completely.
        /// </summary>
        private ClrCodeBuilder NextItem(MemberInfo member, Func<MemberOptions, MemberOptions> optionEditor)
        {
            MemberOptions options = GetMemberOptions(member);
            if (optionEditor != null)
            {
                options = optionEditor.Invoke(options);
            }
            return NextItem(options);
        }

        /// <summary>
        /// 输出成员选项。
        /// </summary>
        /// <param name="option">成员选项。</param>
        protected virtual void WriteMemberOption(MemberOptions option)
        {
            // Member-kind bits that are not C# keywords are skipped. Every other nonzero single
            // option is written as its lowercased name, so Public gives "public", ReadOnly gives
            // "readonly" and Interface gives "interface". Zero writes nothing.
            switch (option)
            {
                case MemberOptions.Constructor:
                case MemberOptions.Field:
                case MemberOptions.Method:
                case MemberOptions.Property:
                case MemberOptions.TypeInfo:
                case MemberOptions.Custom:
                case MemberOptions.NestedType:
                    {
                        break;
                    }
                default:
                    {
                        if (option != default(MemberOptions))
                        {
                            NextItem(option.ToString().ToLower());
                        }
                        break;
                    }
            }

        }

        /// <summary>
        /// 输出成员选项。
        /// </summary>
        /// <param name="options">成员选项序列。</param>
        /// <returns>当前代码生成器。</returns>
        public ClrCodeBuilder NextItem(MemberOptions options)
        {
            // Each option is masked and written separately, so the order of these calls fixes the
            // keyword order: access first, then modifiers, then the kind. Public|Static|Class
            // gives "public static class".
            SkipSeparatorWriting(0);

            WriteMemberOption(options & MemberOptions.Public);
            WriteMemberOption(options & MemberOptions.Protected);
            WriteMemberOption(options & MemberOptions.Private);
            WriteMemberOption(options & MemberOptions.Internal);
            WriteMemberOption(options & MemberOptions.Abstract);
            WriteMemberOption(options & MemberOptions.Sealed);
            WriteMemberOption(options & MemberOptions.Virtual);
            WriteMemberOption(options & MemberOptions.Override);
            WriteMemberOption(options & MemberOptions.Static);
            WriteMemberOption(options & MemberOptions.Partial);
            WriteMemberOption(options & MemberOptions.ReadOnly);
            WriteMemberOption(options & MemberOptions.New);
            WriteMemberOption(options & MemberOptions.Const);

            WriteMemberOption(options & MemberOptions.Constructor);
            WriteMemberOption(options & MemberOptions.Event);
            WriteMemberOption(options & MemberOptions.Field);
            WriteMemberOption(options & MemberOptions.Method);
            WriteMemberOption(options & MemberOptions.Property);
            WriteMemberOption(options & MemberOptions.TypeInfo);
            WriteMemberOption(options & MemberOptions.Custom);
            WriteMemberOption(options & MemberOptions.NestedType);

            WriteMemberOption(options & MemberOptions.Class);
            WriteMemberOption(options & MemberOptions.Interface);
            WriteMemberOption(options & MemberOptions.Delegate);
            WriteMemberOption(options & MemberOptions.Struct);
            WriteMemberOption(options & MemberOptions.Enum);
            return this;
        }

        /// <summary>
        /// 取得节点的文本。
        /// </summary>
        /// <param name="node">节点对象。</param>
        /// <param name="firstItem">是否输出第一项文本。</param>
        /// <returns>节点的文本。</returns>
        public virtual string GetItemText(ExpressionType node, bool firstItem)
        {
            // Maps a node kind to its C# token. For two-part constructs firstItem picks the
            // opening or closing part: Call gives "(" or ")", Conditional gives "?" or ":", and
            // Index gives "[" or "]". Postfix increment writes nothing before the operand and "++"
            // after it. Null means no token.
            switch (node)
            {
                case ExpressionType.Add:
                case ExpressionType.AddChecked: return "+";
                case ExpressionType.AddAssign: case ExpressionType.AddAssignChecked: return "+=";
                case ExpressionType.Divide: return "/";
                case ExpressionType.DivideAssign: return "/=";
                case ExpressionType.Modulo: return "%";
                case ExpressionType.ModuloAssign: return "%=";
                case ExpressionType.Multiply:
                case ExpressionType.MultiplyChecked: return "*";
                case ExpressionType.MultiplyAssign: case ExpressionType.MultiplyAssignChecked: return "*=";
                case ExpressionType.Subtract:
                case ExpressionType.SubtractChecked: return "-";
                case ExpressionType.SubtractAssign: case ExpressionType.SubtractAssignChecked: return "-=";

                case ExpressionType.And: return "&";
                case ExpressionType.AndAssign: return "&=";
                case ExpressionType.AndAlso: return "&&";
                case ExpressionType.Equal:
                case ExpressionType.TypeEqual: return "==";
                case ExpressionType.ExclusiveOr:
                case ExpressionType.Power: return "^";
                case ExpressionType.ExclusiveOrAssign: case ExpressionType.PowerAssign: return "^=";
                case ExpressionType.GreaterThan: return ">";
                case ExpressionType.GreaterThanOrEqual: return ">=";
                case ExpressionType.RightShift: return ">>";
                case ExpressionType.RightShiftAssign: return ">>=";
                case ExpressionType.LeftShift: return "<<";
                case ExpressionType.LeftShiftAssign: return "<<=";
                case ExpressionType.LessThan: return "<";
                case ExpressionType.LessThanOrEqual: return "<=";

                case ExpressionType.NotEqual: return "!=";
                case ExpressionType.Or: return "|";
                case ExpressionType.OrAssign: return "|=";
                case ExpressionType.OrElse: return "||";

                case ExpressionType.Assign: return "=";
                case ExpressionType.Coalesce: return "??";

                case ExpressionType.TypeAs: return "as";
                case ExpressionType.TypeIs: return "is";

                case ExpressionType.Decrement: return firstItem == false ? "-1" : null;
                case ExpressionType.Increment: return firstItem == false ? "+1" : null;
                case ExpressionType.Negate:
                case ExpressionType.NegateChecked: return "-";
                case ExpressionType.UnaryPlus: return "+";
                case ExpressionType.OnesComplement: return "~";
                case ExpressionType.Not: return "!";

                case ExpressionType.PostDecrementAssign: return firstItem == false ? "--" : null;
                case ExpressionType.PostIncrementAssign: return firstItem == false ? "++" : null;
                case ExpressionType.PreDecrementAssign: return "--";
                case ExpressionType.PreIncrementAssign: return "++";

                case ExpressionType.ArrayIndex:
                case ExpressionType.Index: return firstItem == false ? "]" : "[";
                case ExpressionType.ArrayLength:
                    {
                        // Written as ".Length" after the operand, which reuses the member-access
                        // text so both always match. The prefix position writes nothing.
                        var res = GetItemText(ExpressionType.MemberAccess, true) + "Length";
                        return firstItem == false ? res : null;
                    }
                case ExpressionType.Conditional: return firstItem == false ? ":" : "?";
                case ExpressionType.Lambda: return "=>";
                case ExpressionType.MemberAccess: return ".";
                case ExpressionType.MemberInit: return firstItem == false ? "=" : ".";

                case ExpressionType.ListInit:
                case ExpressionType.New:
                case ExpressionType.NewArrayInit:
                case ExpressionType.NewArrayBounds:
                    return "new ";
                case ExpressionType.Convert:
                case ExpressionType.ConvertChecked:
                case ExpressionType.Unbox:
                    return firstItem == false ? ")" : "(";

                case ExpressionType.Throw: return "throw ";
                case ExpressionType.Goto: return "goto ";
                case ExpressionType.Call:
                case ExpressionType.Invoke: return firstItem == false ? ")" : "(";
                case ExpressionType.Label: return ":";
                case ExpressionType.Block: return firstItem == false ? "}" : "{";
                case ExpressionType.Loop: return "for ( ; ; )";
                case ExpressionType.Default:
                case ExpressionType.Switch:
                // Default, Switch and Try are written as their lowercased enum names: "default",
                // "switch" and "try".
                case ExpressionType.Try: return node.ToString().ToLower();
                case ExpressionType.Constant:
                case ExpressionType.Parameter:
                case ExpressionType.Quote:
                case ExpressionType.DebugInfo:
                case ExpressionType.Dynamic:
                case ExpressionType.Extension:
                case ExpressionType.RuntimeVariables: return null;
                case ExpressionType.IsFalse: return "false";
                case ExpressionType.IsTrue: return "true";

                default: return null;
            }
        }

        /// <summary>
        /// 输出节点。
        /// </summary>
        /// <param name="node">节点对象。</param>
        /// <param name="firstItem">是否输出第一项文本。</param>
        /// <returns>当前代码生成器。</returns>
        public ClrCodeBuilder NextItem(ExpressionType node, bool firstItem = true)
        {
            // A null token becomes an empty item, so callers can always write both the prefix and
            // suffix parts of a node.
            return NextItem(GetItemText(node, firstItem) ?? "");
        }

        /// <summary>
        /// 输出“成员引用”节点的文本表示。
        /// </summary>
        /// <returns>当前代码生成器。</returns>
        public ClrCodeBuilder NextRef()
        {
            // Writes the member-access token ".".
            return NextItem(ExpressionType.MemberAccess, true);
        }

        /// <summary>
        /// 成员引用。
        /// </summary>
        /// <param name="method">成员引用方法。</param>
        /// <param name="args">参数集。</param>
        /// <returns>当前代码生成器。</returns>
        public virtual ClrCodeBuilder NextRef(MethodInfo method, params Action[] args)
        {
            Checker.ArgumentNotNull(method);
            // Writes ".Name" and then the argument list, with SkipSeparatorWriting(1) called
            // between the name and the parentheses. Each args action writes one argument.
            return NextRef()
                .NextItem(method.Name)
                .SkipSeparatorWriting(1)
                .NextParenthesis(args);
        }

        /// <summary>
        /// 输出类型的引用。
        /// </summary>
        /// <param name="type">类型对象。</param>
        /// <returns>当前代码生成器。</returns>
        public virtual ClrCodeBuilder NextItem(Type type)
        {
            Checker.ArgumentNotNull(type);
            // Every type reference goes through this overload, so TypeFormat and the namespace set
            // apply the same way to all of them.
            return NextItem(type.ToTypeString(_type_format, _namespace));
        }

        /// <summary>
        /// 输出值。
        /// </summary>
        /// <param name="obj">值对象。</param>
        /// <returns>当前代码生成器。</returns>
        public ClrCodeBuilder NextValue(object obj)
        {
            // null becomes "null". A literalizable value is written by the literalizer, which gets
            // a callback that spells type names the same way as NextItem(Type). Any other value is
            // written as "value of" plus its type name.
            if (obj == null)
            {
                return NextItem("null");
            }
            if (_literalizer.IsLiteralizable(obj.GetType()))
            {
                return NextItem(_literalizer.Literalize(obj, type => type.ToTypeString(_type_format, _namespace)));
            }
            else
            {
                return NextItem("value of " + obj.GetType().ToTypeString(_type_format, _namespace));
            }
        }

        /// <summary>
        /// 输出 this 关键字。
        /// </summary>
        /// <returns>当前代码生成器。</returns>
        public virtual ClrCodeBuilder NextItemThis()
        {
            return NextItem("this");
        }

        /// <summary>
        /// 输出类型的默认值。
        /// </summary>
        /// <param name="type">类型对象。</param>
        /// <returns>当前代码生成器。</returns>
        public virtual ClrCodeBuilder NextDefaultValue(Type type)
        {
            // Writes "default" followed by the type in parentheses, such as "default(Int32)"
            // depending on the format.
            return NextItem("default")
                .NextParenthesis(()=> NextItem(type));
        }

        /// <summary>
        /// 输出转换。
        /// </summary>
        /// <param name="type">要转换成的类型。</param>
        /// <param name="value">要转换的值。</param>
        /// <returns>当前代码生成器。</returns>
        public virtual ClrCodeBuilder NextConvert(Type type, Action value)
        {
            // Writes "(Type)" and then the value in its own parentheses, calling
            // SkipSeparatorWriting(1) between the two. SkipSeparatorWriting(0) is called once both
            // are written.
            return NextParenthesis(()=> NextItem(type))
                .SkipSeparatorWriting(1)
                .NextParenthesis(value)
                .SkipSeparatorWriting(0);
        }

        /// <summary>
        /// 输出赋值符号。
        /// </summary>
        /// <returns>当前代码生成器。</returns>
        public virtual ClrCodeBuilder NextAssignment()
        {
            return NextItem("=");
        }

        /// <summary>
        /// 输出返回值。
        /// </summary>
        /// <returns>当前代码生成器。</returns>
        public virtual ClrCodeBuilder NextReturns()
        {
            return NextItem("return");
        }

        /// <summary>
        /// 输出返回值。
        /// </summary>
        /// <param name="obj">返回值。</param>
        /// <returns>当前代码生成器。</returns>
        public ClrCodeBuilder NextReturns(object obj)
        { 
            return NextReturns().NextValue(obj);
        }

        /// <summary>
        /// 输出 if 语句。
        /// </summary>
        /// <param name="predication">if 的判断条件。</param>
        /// <param name="trueBlock">为 true 时执行的代码。</param>
        /// <param name="falseBlock">为 false 时执行的代码，可为 null</param>
        /// <returns>当前代码生成器。</returns>
        public virtual ClrCodeBuilder NextIf(Action predication, Action trueBlock, Action falseBlock = null)
        {
            Checker.ArgumentNotNull(predication);
            Checker.ArgumentNotNull(trueBlock);
            // trueBlock and falseBlock write their own statements or braces. Each branch is
            // followed by a statement end, and "else" is written only when a false branch is
            // given.
            NextItem("if ")
                .NextParenthesis(predication);
            trueBlock.Invoke();
            EndStatement();
            if (falseBlock != null)
            {
                NextItem("else");
                falseBlock.Invoke();
                EndStatement();
            }
            return this;
        }

        /// <summary>
        /// 输出变量定义。
        /// </summary>
        /// <param name="type">变量的类型,为 null 则使用 var。</param>
        /// <param name="name">变量名称。</param>
        /// <returns>当前代码生成器。</returns>
        public ClrCodeBuilder NextVariableDefinition(Type type, string name)
        {
            Checker.ArgumentNotNull(name);
            TypeStringFormats format;
            if (type == null)
            {
                // A null type writes "var".
                NextItem("var");
            }
            else
            {
                // A type whose namespace is in the set is written in Default format. Any other
                // type uses TypeFormat. The format is chosen here, so ToTypeString gets null in
                // place of the namespace set.
                format = _namespace.Contains(type.Namespace)
                    ? TypeStringFormats.Default
                    : _type_format;
                NextItem(type.ToTypeString(format, null));
            }
            return NextItem(name);
        }

        /// <summary>
        /// 输出注释。
        /// </summary>
        /// <param name="text">注释内容。</param>
        /// <returns>当前代码生成器。</returns>
        public ClrCodeBuilder NextComment(string text)
        {
            return NextItem(" /* " + text.Replace("*/", " * / ") + " */ ");
        }

        #endregion

    }
}
