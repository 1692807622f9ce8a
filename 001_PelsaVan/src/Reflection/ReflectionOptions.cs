/*
 * Defines the option sets and accessor contracts used by the reflection and code-writing parts.
 * Flag enums pack several independent choices into one int: member kind plus modifiers, type-name
 * formats, compiler settings with a warning level in the lowest bits, and which environment and
 * assembly details to report. ItemType tags written items so the code builder's spacing and line
 * rules can tell opening and closing symbols apart. The property accessor interfaces layer typed
 * Get and Set delegates over object-typed ones.
 */
using System;
using System.Reflection;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// メンバーの種類と修飾子。下位のビットは <see cref="MemberTypes"/> と同じ値を持つ。
    /// 修飾子の名前は、小文字にすると C# のキーワードになる。
    /// </summary>
    [Flags]
    public enum MemberOptions
    {
        // 種類 (MemberTypes と同じ値)
        Constructor = MemberTypes.Constructor,
        /// <summary>
        /// MemberTypes values are single bits from 1 up to 128, so every kind fits below bit 8 and
        /// the access and modifier flags never collide with them.
        /// </summary>
        Event = MemberTypes.Event,
        Field = MemberTypes.Field,
        Method = MemberTypes.Method,
        Property = MemberTypes.Property,
        TypeInfo = MemberTypes.TypeInfo,
        Custom = MemberTypes.Custom,
        NestedType = MemberTypes.NestedType,

        // アクセス修飾子
        Public = 1 << 8,
        /// <summary>
        /// Each access flag is its own bit, so a pair such as Protected | Internal fits in one
        /// value.
        /// </summary>
        Protected = 1 << 9,
        Private = 1 << 10,
        Internal = 1 << 11,

        // 修飾子
        Abstract = 1 << 12,
        /// <summary>
        /// Modifiers take bits 12 to 20 and combine with a kind and an access flag by OR.
        /// </summary>
        Sealed = 1 << 13,
        Virtual = 1 << 14,
        Override = 1 << 15,
        Static = 1 << 16,
        Partial = 1 << 17,
        ReadOnly = 1 << 18,
        New = 1 << 19,
        Const = 1 << 20,

        // 型の種類
        Class = 1 << 21,
        Struct = 1 << 22,
        Interface = 1 << 23,
        Enum = 1 << 24,
        Delegate = 1 << 25,

        /// <summary> メンバーを出力しない。 </summary>
        Deny = 1 << 30,
    }

    /// <summary>
    /// 型名の文字列の書式。
    /// </summary>
    [Flags]
    public enum TypeStringFormats
    {
        /// <summary>
        /// Default is zero and adds nothing to a combination; for example, WithNamespace |
        /// WithDeclaringType is 3.
        /// </summary>
        Default = 0,
        /// <summary> 名前空間を付ける。 </summary>
        WithNamespace = 1,
        /// <summary> 入れ子の型に、宣言している型を付ける。 </summary>
        WithDeclaringType = 2,
        /// <summary> ジェネリック型の型引数を付けない。 </summary>
        WithoutGenericParameter = 4,
    }

    /// <summary>
    /// 動的なコンパイルの設定と、参照するアセンブリの組。下位 3 ビットは警告レベル。
    /// </summary>
    [Flags]
    public enum CompilerOptions
    {
        None = 0,

        // コンパイラの設定
        Executable = 1 << 3,
        /// <summary>
        /// Settings start at bit 3 because bits 0 to 2 hold the warning level, a number from 0 to 7
        /// rather than a flag.
        /// </summary>
        InMemory = 1 << 4,
        IncludeDebugInformation = 1 << 5,
        TreatWarningsAsErrors = 1 << 6,
        VersionAware = 1 << 7,
        /// <summary>
        /// DebugMode has the same value as IncludeDebugInformation, so testing for either name
        /// gives the same result.
        /// </summary>
        DebugMode = IncludeDebugInformation,

        // 参照するアセンブリ
        AssemblyCoreLib = 1 << 8,
        AssemblySystem = 1 << 9,
        AssemblyMicrosoft = 1 << 10,
        AssemblyPelsaVan = 1 << 11,
        AssemblyOther = 1 << 12,
        /// <summary>
        /// Basic works out to 4 + 16 + 256 + 512 = 788: warning level 4 in the low bits plus
        /// InMemory, AssemblyCoreLib and AssemblySystem.
        /// </summary>
        AssemblyEntry = 1 << 13,
        /// <summary> 参照の参照を、際限なくたどる。 </summary>
        AssemblyLevelInfinit = 1 << 14,

        // 組み合わせ
        /// <summary> PelsaVan ライブラリのアセンブリ。 </summary>
        PelsaVan = AssemblyPelsaVan,
        /// <summary> 警告レベル 4、メモリ上に作成、基本のアセンブリを参照する。 </summary>
        Basic = 4 | InMemory | AssemblyCoreLib | AssemblySystem,
        /// <summary> <see cref="Basic"/> に PelsaVan ライブラリを加える。 </summary>
        CompoundSimple = Basic | AssemblyPelsaVan,
        /// <summary> すべてのアセンブリ。 </summary>
        CompoundAllAssemblies = AssemblyCoreLib | AssemblySystem | AssemblyMicrosoft | AssemblyPelsaVan | AssemblyOther | AssemblyEntry | AssemblyLevelInfinit,
    }

    /// <summary>
    /// アセンブリの情報の書式。
    /// </summary>
    [Flags]
    public enum AssemblyInfoFormats
    {
        // 環境
        Process = 1 << 0,
        /// <summary>
        /// Environment details use bits 0 to 3 and assembly details bits 4 to 10.
        /// </summary>
        OSVersion = 1 << 1,
        MachineName = 1 << 2,
        User = 1 << 3,

        // アセンブリ
        AssemblyName = 1 << 4,
        AssemblyVersion = 1 << 5,
        AssemblyConfiguration = 1 << 6,
        AssemblyTradeMark = 1 << 7,
        AssemblyDescription = 1 << 8,
        AssemblySTAThread = 1 << 9,
        AssemblyCopyright = 1 << 10,

        /// <summary> 環境とアセンブリの間に空行を入れる。 </summary>
        InsertLine = 1 << 12,
        /// <summary> 日付の情報。 </summary>
        DateInformations = 1 << 13,

        // 組み合わせ
        CompoundEnvironment = Process | OSVersion | MachineName | User,
        CompoundAssemblyID = AssemblyName | AssemblyVersion | AssemblyConfiguration,
        CompoundAssembly = CompoundAssemblyID | AssemblyTradeMark | AssemblyDescription | AssemblySTAThread | AssemblyCopyright,
        /// <summary> ソフトウェアの名前と版。 </summary>
        Software = CompoundAssemblyID,
        /// <summary> 製品の商標と説明。 </summary>
        Products = AssemblyTradeMark | AssemblyDescription,
        /// <summary> 表題に示す情報。 </summary>
        DisplayInfo = Software | Products,
        /// <summary> 一覧に示す情報。 </summary>
        Display = CompoundAssemblyID | AssemblyCopyright,
        /// <summary>
        /// FullInfo is 15 + 2032 + 4096 = 6143. CompoundAll has the same value, and All adds
        /// DateInformations (8192) to give 14335.
        /// </summary>
        FullInfo = CompoundEnvironment | CompoundAssembly | InsertLine,
        CompoundAll = FullInfo,
        All = FullInfo | DateInformations,
    }

    /// <summary>
    /// コードを書き出すときの項目の種類。
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// In the code builder, None marks a plain item and is set again whenever a character is
        /// written outside an item. Begin and End mark parenthesis texts, and BlockBegin and
        /// BlockEnd mark braces. EndStatement checks for BlockEnd so that no statement end follows
        /// "}".
        /// </summary>
        None,
        Begin,
        End,
        BlockBegin,
        BlockEnd,
    }

    /// <summary> 静的なプロパティのアクセサー。 </summary>
    public interface IProperty
    {
        PropertyInfo Info { get; }
        Func<object> Get { get; }
        Action<object> Set { get; }
    }

    /// <summary> 静的なプロパティのアクセサー。 </summary>
    public interface IProperty<T> : IProperty
    {
        /// <summary>
        /// These members hide the object-typed Get and Set of IProperty, so an implementation must
        /// supply both the typed and the object-typed delegates.
        /// </summary>
        new Func<T> Get { get; }
        new Action<T> Set { get; }
    }

    /// <summary> インスタンスに結びつけたプロパティのアクセサー。 </summary>
    public interface IProperty<TClass, T> : IProperty<T>
    {
        /// <summary>
        /// Instance can be set, so one accessor can be pointed at another object.
        /// </summary>
        TClass Instance { get; set; }
    }

    /// <summary> インスタンスを引数に取るプロパティのアクセサー。 </summary>
    public interface IDynamicProperty
    {
        PropertyInfo Info { get; }
        /// <summary>
        /// Get and Set take the instance as their first argument, and Set takes the new value
        /// second.
        /// </summary>
        Func<object, object> Get { get; }
        Action<object, object> Set { get; }
    }

    /// <summary> インスタンスを引数に取るプロパティのアクセサー。 </summary>
    public interface IDynamicProperty<T> : IDynamicProperty
    {
        new Func<object, T> Get { get; }
        new Action<object, T> Set { get; }
    }

    /// <summary> インスタンスを引数に取るプロパティのアクセサー。 </summary>
    public interface IDynamicPropertyClass<TClass> : IDynamicProperty
    {
        new Func<TClass, object> Get { get; }
        new Action<TClass, object> Set { get; }
    }

    /// <summary> インスタンスを引数に取るプロパティのアクセサー。 </summary>
    public interface IDynamicProperty<TClass, T> : IDynamicProperty<T>, IDynamicPropertyClass<TClass>
    {
        /// <summary>
        /// Redeclaring Get and Set here resolves the clash between the members inherited from
        /// IDynamicProperty&lt;T&gt; and IDynamicPropertyClass&lt;TClass&gt;.
        /// </summary>
        new Func<TClass, T> Get { get; }
        new Action<TClass, T> Set { get; }
    }
}
