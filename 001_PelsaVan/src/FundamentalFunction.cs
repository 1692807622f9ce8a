/*
 * Assigns each basic operation a number. Each unary operation owns a single bit from 1 << 0 to 1
 * << 29. Each binary operation is bit 30 plus a serial number, so bit 30 separates the two groups.
 * FundamentalUnaryFunctions is a Flags enum whose unary values are taken from FundamentalFunction,
 * so several unary operations can be combined in one value.
 */
using System;

namespace PelsaVan
{
    /// <summary>
    /// 基本的な演算の種類。
    /// 単項演算は 1 ビットずつの値を持ち、<see cref="FundamentalUnaryFunctions"/> の同名の値と等しい。
    /// 二項演算は単項演算のビットと重ならない値を持つ。
    /// </summary>
    public enum FundamentalFunction
    {
        /// <summary> 何もしない。 </summary>
        ReturnAsItIs = 0,

        // 単項演算 (FundamentalUnaryFunctions と同じ値)
        Default = 1 << 0,
        Zero = 1 << 1,
        One = 1 << 2,
        UnaryPlus = 1 << 3,
        Negate = 1 << 4,
        Not = 1 << 5,
        OnesComplement = 1 << 6,
        Reciprocal = 1 << 7,
        Abs = 1 << 8,
        Square = 1 << 9,
        Sqrt = 1 << 10,
        Exp = 1 << 11,
        Ln = 1 << 12,
        Increment = 1 << 13,
        Decrement = 1 << 14,
        ErrorToZero = 1 << 15,
        /// <summary>
        /// Bits 16 to 29 have no named counterpart in FundamentalUnaryFunctions.
        /// </summary>
        Sin = 1 << 16,
        Cos = 1 << 17,
        Tan = 1 << 18,
        Asin = 1 << 19,
        Acos = 1 << 20,
        Atan = 1 << 21,
        Sinh = 1 << 22,
        Cosh = 1 << 23,
        Tanh = 1 << 24,
        Real = 1 << 25,
        Imaginary = 1 << 26,
        Magnitude = 1 << 27,
        Phase = 1 << 28,
        /// <summary>
        /// This is the highest unary bit: bit 30 marks binary codes, and setting bit 31 would make
        /// the int negative.
        /// </summary>
        Conjugate = 1 << 29,

        // 二項演算
        Add = 1 << 30 | 1,
        Subtract = 1 << 30 | 2,
        Multiply = 1 << 30 | 3,
        Divide = 1 << 30 | 4,
        Modulo = 1 << 30 | 5,
        Power = 1 << 30 | 6,
        Log = 1 << 30 | 7,
        And = 1 << 30 | 8,
        Or = 1 << 30 | 9,
        ExclusiveOr = 1 << 30 | 10,
        Coalesce = 1 << 30 | 11,

        // 二項演算 (結果が Boolean)
        AndAlso = 1 << 30 | 12,
        OrElse = 1 << 30 | 13,
        Equal = 1 << 30 | 14,
        NotEqual = 1 << 30 | 15,
        GreaterThan = 1 << 30 | 16,
        GreaterThanOrEqual = 1 << 30 | 17,
        LessThan = 1 << 30 | 18,
        LessThanOrEqual = 1 << 30 | 19,

        // 二項演算 (右辺が Int32)
        LeftShift = 1 << 30 | 20,
        RightShift = 1 << 30 | 21,
        Pow = 1 << 30 | 22,
    }

    /// <summary>
    /// 単項演算の組み合わせ。各値は <see cref="FundamentalFunction"/> の同名の値と等しい。
    /// </summary>
    [Flags]
    public enum FundamentalUnaryFunctions
    {
        /// <summary> 何もしない。 </summary>
        ReturnAsItIs = 0,
        /// <summary>
        /// Casting from FundamentalFunction keeps every shared name at the same number in both
        /// enums.
        /// </summary>
        Default = FundamentalFunction.Default,
        Zero = FundamentalFunction.Zero,
        One = FundamentalFunction.One,
        UnaryPlus = FundamentalFunction.UnaryPlus,
        Negate = FundamentalFunction.Negate,
        Not = FundamentalFunction.Not,
        OnesComplement = FundamentalFunction.OnesComplement,
        Abs = FundamentalFunction.Abs,
        Square = FundamentalFunction.Square,
        Sqrt = FundamentalFunction.Sqrt,
        Exp = FundamentalFunction.Exp,
        Ln = FundamentalFunction.Ln,
        Increment = FundamentalFunction.Increment,
        Decrement = FundamentalFunction.Decrement,
        /// <summary>
        /// LogConvert below shares Ln's value, so ToString of that value may print either name.
        /// ValueOnly uses bit 30, which lies above every unary bit.
        /// </summary>
        ErrorToZero = FundamentalFunction.ErrorToZero,
        /// <summary> 対数軸への変換 (自然対数)。 </summary>
        LogConvert = Ln,
        /// <summary> 値のみを扱う (計算を伴わない印)。 </summary>
        ValueOnly = 1 << 30,
    }
}
