using System;

namespace PelsaVan.Numerics
{
    /// <summary>
    /// <see cref="EquivalentExpressions"/> で式を同値な形に整える方法。
    /// </summary>
    [Flags]
    public enum EquateOptions
    {
        None = 0,

        // 簡約
        /// <summary> 定数どうしの演算を計算する。 </summary>
        ReduceConst = 1 << 0,
        /// <summary> 和の中の定数をまとめる。 </summary>
        ReduceConstAdd = 1 << 1,
        /// <summary> 0 の項、1 の因子を取り除く。 </summary>
        Reduce01 = 1 << 2,

        // 展開
        UnfoldSum = 1 << 3,
        UnfoldProduct = 1 << 4,
        UnfoldPowerFunction = 1 << 5,
        UnfoldIntegerPowered = 1 << 6,
        UnfoldIntegerPoweredParentheses = 1 << 7,

        // まとめ
        /// <summary> 同じ項の和を積にまとめる。 </summary>
        CompoundSumToMultiply = 1 << 8,
        /// <summary> 同じ因子の積を累乗にまとめる。 </summary>
        CompoundProductToPower = 1 << 9,
        /// <summary> 共通の因子でまとめる。 </summary>
        CompoundFactorsToMultiply = 1 << 10,
        /// <summary> 定数でない共通の因子でまとめる。 </summary>
        CompoundNonConstFactorsToMultiply = 1 << 11,
        /// <summary> 積のまとめを和のまとめより先に行う。 </summary>
        PriorCompoundingToPower = 1 << 12,

        // 並べ替え
        Sort = 1 << 13,
        DecendByComplex = 1 << 14,
        DecendByComplexInSumation = 1 << 15,
        DecendByComplexInProduction = 1 << 16,

        // 内側
        EquateFunctionArguments = 1 << 17,
        EquateSwitchParameters = 1 << 18,

        /// <summary> 簡約し、同じ項と因子をまとめ、並べ替える。 </summary>
        Default = ReduceConst | ReduceConstAdd | Reduce01 | CompoundSumToMultiply | CompoundProductToPower | Sort,
    }
}
