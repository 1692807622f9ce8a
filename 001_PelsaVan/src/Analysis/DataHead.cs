/*
 * Describes a named, typed data column whose extra descriptive entries are kept apart from its
 * name and type, and supplies the static helpers that build, resolve, compare and hash such heads.
 * Text type names go through ToSpecialType and then ToType, and FromHeaders uses them to turn a
 * raw list of header entries into a name and a type. AdditionalFilter strips entries that repeat
 * the name or type or carry no value. Distinct builds on it to give each head, including those
 * derived from DataHeadCore<T>, one entry per key or null. The generic bases fix the value type
 * through their type parameter and add enumeration, selection or a held value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.Analysis
{
    /// <summary>
    /// 表示数据头部的实现。
    /// </summary>
    public sealed class DataHead : DataHeadCore
    {
        private readonly string _name;

        private readonly Type _type;

        /// <summary>
        /// Holds the output of Distinct, so it is null when no usable entries were given, and
        /// GetAdditionalInformation hands that null straight back to callers.
        /// </summary>
        private readonly ReadOnlyVector<IDataHeaderInformation> _additional;

        /// <summary>
        /// Copies another head through its interface members; its extra entries are filtered and
        /// keyed again by Distinct rather than kept as given.
        /// </summary>
        internal DataHead(IDataHead core)
            : this(core.Name, core.ValueType, core.GetAdditionalInformation())
        { }

        internal DataHead(string name, Type type, IEnumerable<IDataHeaderInformation> additional = null)
        {
            // Name and type are required and the name must be non-empty; the extra entries may be
            // null.
            Checker.NotNull(type);
            Checker.NotNull(name);

            Checker.ArgumentTrue(name.Length > 0);
            _name = name;

            _type = type;

            _additional = Distinct(additional);
        }

        /// <summary>
        /// Leaves every field null, so Name, ValueType and GetAdditionalInformation all return null
        /// for an instance made here.
        /// </summary>
        private DataHead()
        {
            _name = null;

            _type = null;
        }
        /// <summary>
        /// 获取头部的名称。
        /// </summary>
        public sealed override string Name { get { return _name; } }
        /// <summary>
        /// 获取头部支持的类型。
        /// </summary>
        public sealed override Type ValueType { get { return _type; } }

        /// <summary>
        /// 获取头部除名称和类型以外的其它说明性信息。
        /// </summary>
        /// <returns>头部除名称和类型以外的说明性信息。</returns>
        public sealed override IEnumerable<IDataHeaderInformation> GetAdditionalInformation()
        { return _additional; }

        /// <summary>
        /// 尝试将指定的头部类型的文本标识解析成等价的类型；
        /// 该方法与 DataHead.ToType 方法不同的是能快捷的高效的解析断定范围内的类型标识，
        /// 如 Int、string 等等；这些类型别名将以无视大小写的方式识别出来。
        /// 若不是特殊的类型标识，则返回 null。
        /// </summary>
        /// <param name="typeText">要解析的特殊类型标识。</param>
        /// <returns>解析的到的类型。</returns>
        public static Type ToSpecialType(string typeText)
        {
            // Matches the lower-cased text against fixed aliases, so "INT", "Int32" and "integer"
            // all give int, while a full name such as "System.Int32" falls to default and returns
            // null.
            switch (typeText.ToLower())
            {
                case "bit":
                case "bool":
                case "boolean":
                    return typeof(bool);
                case "byte":
                case "data":
                    return typeof(byte);
                case "char":
                case "character":
                    return typeof(char);
                // "short" maps to Int16, the signed 16-bit integer.
                case "short":
                    return typeof(short);
                case "int":
                case "int32":
                case "integer":
                    return typeof(int);
                case "long":
                case "int64":
                    return typeof(long);
                case "float":
                case "single":
                    return typeof(float);
                case "double":
                case "real":
                    return typeof(double);
                case "decimal":
                case "number":
                    return typeof(decimal);
                case "string":
                case "text":
                    return typeof(string);
                case "date":
                    return typeof(DateTime);
                case "time":
                    return typeof(TimeSpan);
                default:
                    return null;
            }
        }
        /// <summary>
        /// 获取指定的类型文本标识解析后的类型；
        /// 该方法会首先尝试对 typeText 进行特殊类型阶段解析，如：Int 等等，
        /// 若解析不成功，则遍历所链接的所有程序集，并分析其中的类型，依然不存在则返回 null。
        /// </summary>
        /// <param name="typeText">要解析的类型标识。</param>
        /// <returns>解析得到的类型。</returns>
        public static Type ToType(string typeText)
        {
            Checker.ArgumentNotNull(typeText);

            // Aliases win over assembly lookup, so "string" resolves to System.String without
            // scanning any assembly.
            Type type = ToSpecialType(typeText);
            if (type != null)
            { return type; }

            // Otherwise each assembly from GetAssemblies is asked in turn and the first match is
            // returned, so when two assemblies define the same name their order decides;
            // Assembly.GetType is case-sensitive and needs a namespace-qualified name.
            var assBuffer = ModuleInfoExtensions
                .GetAssemblies(CompilerOptions.CompoundAllAssemblies);

            foreach (var ass in assBuffer)
            {
                // Assembly.GetType throws ArgumentException for a malformed name; catching it for
                // each assembly lets the scan move on and end in null instead of failing.
                try
                {
                    type = ass.GetType(typeText);
                    if (type != null)
                    { return type; }
                }
                catch (ArgumentException)
                { }
            }

            // Reached when neither an alias nor any assembly knows the text; FromHeaders turns
            // this null into string.
            return default(Type);
        }

        /// <summary>
        /// Builds a head from raw header entries, reading the name from the Label entry and the
        /// type from the ValueType entry; index is used only to label a column whose name is
        /// missing.
        /// </summary>
        public static DataHead FromHeaders(IEnumerable<IDataHeaderInformation> headers,
                                           int index)

        {
            Checker.ArgumentNotNull(headers);

            string name = headers.FirstOrDefault(hi => hi.Key == DataHeadKeys.Label)
                ?.InformationValue;

            // A missing, empty or whitespace label is replaced by a label generated from index, so
            // the head always gets a generated name instead of a blank one.
            if (string.IsNullOrWhiteSpace(name))
            {
                name = NumberFormatOptions.ToExcelColumnLabel(index);
            }
            // Without a ValueType entry, or with a null value in it, the type is string; text that
            // ToType cannot resolve yields null, which the trailing ?? also turns into string.
            Type type = TypeInference
                .Cache(headers.FirstOrDefault(hi => hi.Key == DataHeadKeys.ValueType))
                .If(hi => hi != null && hi.InformationValue != null,
                    hi => ToType(hi.InformationValue),
                    hi => typeof(string))
                ?? typeof(string);

            // The full entry list, Label and ValueType entries included, is passed on unchanged.
            return DataCollections
                .ToDataHead(name, type, headers.ToArray());
        }

        /// <summary>
        /// Orders heads with null first, then by head name when value types match; for example two
        /// int heads "Age" and "Name" order by name, while an int head and a long head order by
        /// "Int32" against "Int64" whatever their names.
        /// </summary>
        public static int Compare(IDataHead x, IDataHead y)
        {
            if (x == null)
            {
                if (y != null)
                { return -1; }
                else
                { return 0; }
            }

            if (y == null)
            { return 1; }

            if (x.ValueType == y.ValueType)
            {
                int rt = string.Compare(x.Name, y.Name);
                return rt;
            }
            else
            {
                int rt = string.Compare(x.ValueType.Name, y.ValueType.Name);
                if (rt != 0)
                { return rt; }

                // Types with the same short name in different namespaces fall through to this
                // step, whose order rests on Type hash codes rather than on names.
                rt = x.ValueType.GetHashCode().CompareTo(y.ValueType.GetHashCode());
                if (rt != 0)
                { return rt; }

                return 1;
            }
        }

        /// <summary> 判断两个数据头部的名称和类型是否相同。 </summary>
        /// <param name="x"> 第一个数据头部。 </param>
        /// <param name="y"> 第二个数据头部。 </param>
        /// <returns> 如果是，则为 true，否则为 false。 </returns>
        public static bool Equals(IDataHead x, IDataHead y)
        {
            // Extra entries are ignored, so two heads with equal name and type are equal even when
            // their additional information differs; GetHashCode below hashes only the same two
            // members to stay consistent.
            if (x == null)
            {
                return y == null;
            }

            if (y == null)
            { return false; }

            bool rt = x.Name == y.Name && x.ValueType == y.ValueType;
            return rt;
        }

        /// <summary>
        /// Compares extra entries as key-value sets after AdditionalFilter, so their order does not
        /// matter and filtered-out entries never cause a mismatch.
        /// </summary>
        public static bool Equals(IEnumerable<IDataHeaderInformation> xAdditional,
                                  IEnumerable<IDataHeaderInformation> yAdditional)
        {
            xAdditional = AdditionalFilter(xAdditional);
            yAdditional = AdditionalFilter(yAdditional);

            // A null side means no input at all; it still equals a side whose entries were all
            // filtered away.
            if (xAdditional == null)
            {
                return yAdditional == null || !yAdditional.Any();
            }

            if (yAdditional == null)
            {
                return !xAdditional.Any();
            }

            // Entries of x are keyed by Key; each y entry must find its key with the same value
            // and then removes it, so a key repeated in y fails on its second visit.
            var dic = xAdditional.ZipKey(hi => hi.Key)
                .ToDictionary();

            foreach (var y in yAdditional)
            {
                IDataHeaderInformation x;
                if (!dic.TryGetValue(y.Key, out x))
                {
                    return false;
                }

                if (y.InformationValue != x.InformationValue)
                { return false; }

                dic.Remove(y.Key);
            }

            // Any key left over means x had entries that y lacks; for example x {k1:1, k2:2}
            // against y {k1:1} leaves k2 and returns false, while y {k2:2, k1:1} returns true.
            return dic.Count == 0;
        }

        public static int GetHashCode(IDataHead obj)
        {
            // A null head hashes to 0, and a non-null one hashes to the XOR of its name and type
            // hashes.
            if (obj == null)
            {
                return 0;
            }

            int rt = obj.Name.GetHashCode() ^ obj.ValueType.GetHashCode();
            return rt;
        }

        /// <summary>
        /// 对源头部集合进行过渡，去除无效头部（如所有的系统定义的头部等等）
        /// </summary>
        public static IEnumerable<TDataHeaderInformation> AdditionalFilter<TDataHeaderInformation>(IEnumerable<TDataHeaderInformation> additional)
            where TDataHeaderInformation : IDataHeaderInformation
        {
            // Null stays null rather than becoming empty; callers check for it before enumerating.
            if (additional == null)
            {
                return null;
            }

            // Drops null entries, entries without a value, key 0 and the Label and ValueType keys,
            // since name and type live in their own properties; the Where is lazy, so the source
            // is read again on each enumeration.
            var buffer = additional
                .Where(pair => pair != null &&
                               pair.InformationValue != null &&
                               pair.Key != 0 &&
                               pair.Key != DataHeadKeys.Label &&
                               pair.Key != DataHeadKeys.ValueType);

            return buffer;
        }

        public static ReadOnlyVector<TDataHeaderInformation> Distinct<TDataHeaderInformation>(IEnumerable<TDataHeaderInformation> additional)
            where TDataHeaderInformation : IDataHeaderInformation
        {
            if (additional == null)
            {
                return null;
            }

            // Keys the filtered entries by Key so one value remains per key, then copies the
            // dictionary's values into an array behind a read-only vector, detaching the result
            // from the source.
            var buffer = AdditionalFilter(additional)
                .ZipKey(hi => hi.Key)
                .ToDictionarySorted()
                .Values
                .ToArray()
                .ToReadOnlyVector();

            // An empty result becomes null, so a head shows null both when no entries were given
            // and when all were filtered out.
            if (buffer.Count == 0)
            {
                return null;
            }

            return buffer;
        }
    }

    /// <summary>
    /// 通过类型参数指定数据类型的数据头部的抽象类；
    /// </summary>
    /// <typeparam name="T">要指定的数据类型。</typeparam>
    [Serializable]
    public abstract class DataHeadCore<T> : DataHeadCore
    {
        private readonly string _name;
        private readonly ReadOnlyVector<IDataHeaderInformation> _other;

        /// <summary>
        /// 初始化类型的新实例；
        /// 初始化时要给出名称、类型和附加信息。
        /// </summary>
        /// <param name="name">名称。</param>
        /// <param name="other">其它附加信息。</param>
        protected DataHeadCore(string name, IEnumerable<IDataHeaderInformation> other)
        {
            // The name must be non-null and non-empty; the value type comes from T, so there is no
            // type to check, and extra entries go through the same Distinct as DataHead.
            Checker.ArgumentNotNull(name);

            Checker.ArgumentTrue(name.Length > 0);
            _name = name;

            _other = DataHead.Distinct(other);
        }

        /// <summary>
        /// 获取当前数据头部的名称。
        /// </summary>
        public sealed override string Name { get { return _name; } }
        /// <summary>
        /// 获取当前数据头部的类型。
        /// </summary>
        public sealed override Type ValueType { get { return typeof(T); } }

        /// <summary>
        /// 获取头部除名称和类型以外的其它说明性信息。
        /// </summary>
        /// <returns>头部除名称和类型以外的说明性信息。</returns>
        public sealed override IEnumerable<IDataHeaderInformation> GetAdditionalInformation()
        { return _other; }
    }

    /// <summary>
    /// 表示能通过数据头部指示的襟翼枚举器；
    /// </summary>
    /// <typeparam name="T">枚举的数据类型。</typeparam>
    [Serializable]
    public abstract class DataEnumerable<T> : DataHeadCore<T>, IDataEnumerable<T>
    {
        /// <summary>
        /// 获取能遍历当前的襟翼枚举器的遍历器。
        /// </summary>
        /// <returns>能遍历当前的襟翼枚举器的遍历器。</returns>
        public abstract IEnumerator<T> GetEnumerator();

        /// <summary>
        /// 初始化类型的新实例；
        /// 初始化时要给出名称和附加信息。
        /// </summary>
        /// <param name="name">名称。</param>
        /// <param name="other">其它附加信息。</param>
        protected DataEnumerable(string name, IEnumerable<IDataHeaderInformation> other)
            : base(name, other)
        {
        }

        /// <summary>
        /// The non-generic enumerator forwards to the abstract typed one, so derived classes
        /// implement only the typed GetEnumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// 表示能通过数据头部指示的转接器；
    /// </summary>
    /// <typeparam name="TSource">转接的来源数据类型。</typeparam>
    /// <typeparam name="T">转接目标的数据类型。</typeparam>
    [Serializable]
    public abstract class DataSelector<TSource, T> : DataHeadCore<T>, IDataSelector<TSource, T>
    {
        /// <summary>
        /// 使用当前的转接器从来源数据中获取指定类型的数据。
        /// </summary>
        /// <param name="source">要转接的来源。</param>
        /// <returns>转接得到的数据。</returns>
        public abstract T GetValue(TSource source);

        /// <summary>
        /// 初始化类型的新实例；
        /// 初始化时要给出名称和附加信息。
        /// </summary>
        /// <param name="name">名称。</param>
        /// <param name="other">其它附加信息。</param>
        protected DataSelector(string name, IEnumerable<IDataHeaderInformation> other)
            : base(name, other)
        {
        }

        /// <summary>
        /// Casts source to TSource, so a source of another type throws InvalidCastException and a
        /// null source throws when TSource is a value type; the result is boxed when T is a value
        /// type.
        /// </summary>
        object IDataSelector.GetValue(object source)
        {
            return GetValue((TSource)source);
        }
        T IDataSelectorTo<T>.GetValue(object source)
        {
            return GetValue((TSource)source);
        }

        /// <summary>
        /// Typed input needs no cast; only the result is boxed to object.
        /// </summary>
        object IDataSelectorFrom<TSource>.GetValue(TSource source)
        {
            return GetValue(source);
        }
    }

    /// <summary>
    /// 通过数据头部及指示和数据值界定的数据值；
    /// </summary>
    /// <typeparam name="T"> 指示的数据类型及值类型。</typeparam>
    [Serializable]
    public abstract class DataValue<T> : DataHeadCore<T>, IDataValue<T>, IEditableValue<T>
    {
        /// <summary>
        /// 当前数据实例表示的数据值。
        /// </summary>
        public abstract T Value { get; set; }

        /// <summary>
        /// 初始化类型的新实例；
        /// 初始化时要给出名称和附加信息。
        /// </summary>
        /// <param name="name">名称。</param>
        /// <param name="other">其它附加信息。</param>
        protected DataValue(string name, IEnumerable<IDataHeaderInformation> other)
            : base(name, other)
        { }

        /// <summary>
        /// 获取能简略描述类型信息的字符串。
        /// </summary>
        /// <returns>能简略描述本实例类型信息的字符串。</returns>
        public override string ToString()
        {
            // Gives Name alone when the value's text is null, otherwise Name, one space and that
            // text.
            return Name + TypeInference
                .Cache(OperationInfoConverter.ToStringOrNull(Value))
                .IfNotNull(cache => " " + cache, "");
        }
    }
}
