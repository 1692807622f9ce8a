using System;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    internal partial class _ArrayFunctionalMatrix<T, TDI, TDJ>
        where TDI : Dimension.NotStaticOne
        where TDJ : Dimension.NotStaticOne
    {
        /// <summary>値を写し取った配列 (キャッシュ)</summary>
        private T[,] _array;
        /// <summary>元の行列の編集カウンタ</summary>
        private readonly EditCounter _source_counter;
        /// <summary>キャッシュが写し取った時点を記録するカウンタ</summary>
        private readonly EditCounter _cache_counter;
        /// <summary>元の行列の値を対象に書き込む関数を作る関数</summary>
        private readonly Func<IEditableMatrix<T>, Func<int>> _assigner;
        /// <summary>元の行列の値をこのキャッシュに書き込む関数</summary>
        private readonly Func<int> _assin_self;

        /// <summary>
        /// The values are copied from the source once here; AssignSelf copies them again
        /// whenever the source counter has moved on since.
        /// </summary>
        public _ArrayFunctionalMatrix(TDI dimI, TDJ dimJ, EditCounter counter, Func<IEditableMatrix<T>, Func<int>> assigner)
            : base(dimI, dimJ)
        {
            Checker.ArgumentNotNull(assigner, 1);
            _array = new T[DimI, DimJ];
            _source_counter = counter;
            _cache_counter = EditCounter.Create();
            _assigner = assigner;
            _assin_self = __AssignFunction();
            _cache_counter.Edited(_source_counter);
            _assin_self();
        }
    }
    internal partial class _ArrayFunctionalSquare<T, TDI>
        where TDI : Dimension.NotStaticOne
    {
        /// <summary>値を写し取った配列 (キャッシュ)</summary>
        private T[,] _array;
        /// <summary>元の行列の編集カウンタ</summary>
        private readonly EditCounter _source_counter;
        /// <summary>キャッシュが写し取った時点を記録するカウンタ</summary>
        private readonly EditCounter _cache_counter;
        /// <summary>元の行列の値を対象に書き込む関数を作る関数</summary>
        private readonly Func<IEditableMatrix<T>, Func<int>> _assigner;
        /// <summary>元の行列の値をこのキャッシュに書き込む関数</summary>
        private readonly Func<int> _assin_self;

        /// <summary>
        /// The values are copied from the source once here; AssignSelf copies them again
        /// whenever the source counter has moved on since.
        /// </summary>
        public _ArrayFunctionalSquare(TDI dimI, TDI dimJ, EditCounter counter, Func<IEditableMatrix<T>, Func<int>> assigner)
            : base(dimI, dimJ)
        {
            Checker.ArgumentNotNull(assigner, 1);
            _array = new T[DimI, DimJ];
            _source_counter = counter;
            _cache_counter = EditCounter.Create();
            _assigner = assigner;
            _assin_self = __AssignFunction();
            _cache_counter.Edited(_source_counter);
            _assin_self();
        }
    }
    internal partial class _ArrayFunctionalVector<T, TDI>
        where TDI : Dimension.NotStaticOne
    {
        /// <summary>値を写し取った配列 (キャッシュ)</summary>
        private T[] _array;
        /// <summary>元の行列の編集カウンタ</summary>
        private readonly EditCounter _source_counter;
        /// <summary>キャッシュが写し取った時点を記録するカウンタ</summary>
        private readonly EditCounter _cache_counter;
        /// <summary>元の行列の値を対象に書き込む関数を作る関数</summary>
        private readonly Func<IEditableMatrix<T>, Func<int>> _assigner;
        /// <summary>元の行列の値をこのキャッシュに書き込む関数</summary>
        private readonly Func<int> _assin_self;

        /// <summary>
        /// The values are copied from the source once here; AssignSelf copies them again
        /// whenever the source counter has moved on since.
        /// </summary>
        public _ArrayFunctionalVector(TDI dimI, Dimension.One dimJ, EditCounter counter, Func<IEditableMatrix<T>, Func<int>> assigner)
            : base(dimI, dimJ)
        {
            Checker.ArgumentNotNull(assigner, 1);
            _array = new T[DimI];
            _source_counter = counter;
            _cache_counter = EditCounter.Create();
            _assigner = assigner;
            _assin_self = __AssignFunction();
            _cache_counter.Edited(_source_counter);
            _assin_self();
        }
    }
    internal partial class _ArrayFunctionalVecTrs<T, TDI>
        where TDI : Dimension.NotStaticOne
    {
        /// <summary>値を写し取った配列 (キャッシュ)</summary>
        private T[] _array;
        /// <summary>元の行列の編集カウンタ</summary>
        private readonly EditCounter _source_counter;
        /// <summary>キャッシュが写し取った時点を記録するカウンタ</summary>
        private readonly EditCounter _cache_counter;
        /// <summary>元の行列の値を対象に書き込む関数を作る関数</summary>
        private readonly Func<IEditableMatrix<T>, Func<int>> _assigner;
        /// <summary>元の行列の値をこのキャッシュに書き込む関数</summary>
        private readonly Func<int> _assin_self;

        /// <summary>
        /// The values are copied from the source once here; AssignSelf copies them again
        /// whenever the source counter has moved on since.
        /// </summary>
        public _ArrayFunctionalVecTrs(Dimension.One dimI, TDI dimJ, EditCounter counter, Func<IEditableMatrix<T>, Func<int>> assigner)
            : base(dimI, dimJ)
        {
            Checker.ArgumentNotNull(assigner, 1);
            _array = new T[DimJ];
            _source_counter = counter;
            _cache_counter = EditCounter.Create();
            _assigner = assigner;
            _assin_self = __AssignFunction();
            _cache_counter.Edited(_source_counter);
            _assin_self();
        }
    }
    internal partial class _ArrayFunctionalScalar<T>
    {
        /// <summary>値を写し取った配列 (キャッシュ)</summary>
        private T _array;
        /// <summary>元の行列の編集カウンタ</summary>
        private readonly EditCounter _source_counter;
        /// <summary>キャッシュが写し取った時点を記録するカウンタ</summary>
        private readonly EditCounter _cache_counter;
        /// <summary>元の行列の値を対象に書き込む関数を作る関数</summary>
        private readonly Func<IEditableMatrix<T>, Func<int>> _assigner;
        /// <summary>元の行列の値をこのキャッシュに書き込む関数</summary>
        private readonly Func<int> _assin_self;

        /// <summary>
        /// The values are copied from the source once here; AssignSelf copies them again
        /// whenever the source counter has moved on since.
        /// </summary>
        public _ArrayFunctionalScalar(Dimension.One dimI, Dimension.One dimJ, EditCounter counter, Func<IEditableMatrix<T>, Func<int>> assigner)
            : base(dimI, dimJ)
        {
            Checker.ArgumentNotNull(assigner, 1);
            _source_counter = counter;
            _cache_counter = EditCounter.Create();
            _assigner = assigner;
            _assin_self = __AssignFunction();
            _cache_counter.Edited(_source_counter);
            _assin_self();
        }
    }
}
