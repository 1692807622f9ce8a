using System;

namespace PelsaVan.Linq.Expressions
{
    /// <summary>
    /// 式をコードとして書き出すときの書式。
    /// 下位 3 ビットは <see cref="PelsaVan.Reflection.TypeStringFormats"/> と同じ値を持ち、型名の書式に使われる。
    /// </summary>
    [Flags]
    public enum ExpressionFormats
    {
        None = 0,
        /// <summary> 代入先の型を書く。 </summary>
        AssignType = 1 << 3,
        /// <summary> 代入される値を書く。 </summary>
        AssignValue = 1 << 4,
        /// <summary> 累乗を演算子でなくメソッドの呼び出しとして書く。 </summary>
        CodeStylePower = 1 << 5,
        /// <summary> 括弧を省かない。 </summary>
        StrictTreeStyle = 1 << 6,
        /// <summary> 値を返す文として書く。 </summary>
        ExpectReturnState = 1 << 7,
        /// <summary> 最後の改行を書かない。 </summary>
        RemonveEndLine = 1 << 8,

        /// <summary> 名前空間付きの型名で、コンパイルできるコードとして書く。 </summary>
        CompoundCodeStyle = Reflection.TypeStringFormats.WithNamespace | CodeStylePower,
        /// <summary> 代入の形で、型と値を添えて書く。 </summary>
        CompoundAssignProgrammingCodeStyle = AssignType | AssignValue,
        /// <summary> 名前空間付きの型名で、括弧を省かず、コンパイルできるコードとして書く。 </summary>
        All = CompoundCodeStyle | StrictTreeStyle,
    }

    /// <summary>
    /// 演算の引数と戻り値の形。
    /// </summary>
    public enum OperationClassType
    {
        /// <summary> 演算として扱えない。 </summary>
        Undefined,
        /// <summary> 引数を取らない。 </summary>
        Default,
        /// <summary> T を一つ取り、T を返す。 </summary>
        Unary,
        /// <summary> T を二つ取り、T を返す。 </summary>
        Binary,
        /// <summary> T を二つ取り、Boolean を返す。 </summary>
        BinaryBoolean,
        /// <summary> T と Int32 を取り、T を返す。 </summary>
        BinaryInt,
    }
}
