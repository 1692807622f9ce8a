using System;

namespace PelsaVan
{
    /// <summary>
    /// コンテナーの編集の仕方、索引の仕方、次元の種類の組み合わせ。
    /// </summary>
    [Flags]
    public enum TensorTypes
    {
        None = 0,

        // 編集の仕方 (IList.IsFixedSize が 1、IList.IsReadOnly が 2)
        /// <summary> 大きさも値も変えられる。 </summary>
        FlexibleList = 0,
        /// <summary> 大きさを変えられない。 </summary>
        EditModeFixedSize = 1,
        /// <summary> 値を変えられない。 </summary>
        EditModeReadOnlyValue = 2,
        /// <summary> 大きさも値も変えられない。編集の仕方のビット全体でもある。 </summary>
        EditModeReadOnly = EditModeFixedSize | EditModeReadOnlyValue,
        /// <summary> 他のコンテナーを参照している。 </summary>
        EditModeReferencing = 1 << 2,
        /// <summary> 他のコンテナーを参照している。 </summary>
        Refered = EditModeReferencing,
        /// <summary> 大きさを変えられない。 </summary>
        FixedSize = EditModeFixedSize,
        /// <summary> 今は大きさを変えられない。 </summary>
        DynamicSizeFixed = EditModeFixedSize,
        /// <summary> 配列 (大きさを変えられない)。 </summary>
        Array = EditModeFixedSize,

        // 索引の仕方
        IndexModeSorted = 1 << 4,
        IndexModeDictionary = 2 << 4,
        /// <summary> 二分ヒープ。索引の仕方のビット全体でもある。 </summary>
        IndexModeBinaryHeap = 3 << 4,

        // 次元
        Vector = 1 << 8,
        Matrix = 2 << 8,
        VectorTensor = Vector | Matrix,
    }
}
