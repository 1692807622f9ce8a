using System;

namespace PelsaVan.Numerics
{
    /// <summary>
    /// <see cref="INumbers{TNumbers, T}"/> での演算子定義を提供します。
    /// </summary>
    /// <typeparam name="TNumbers"><see cref="INumbers{TNumbers, T}"/> から派生する型を指定して下さい。</typeparam>
    [Serializable]
    public abstract class OperatorDefinitionNumbers<TNumbers, T> : OperatorDefinitionNumeric<TNumbers>, INumbers<TNumbers, T>
        where TNumbers : OperatorDefinitionNumbers<TNumbers, T>
    {
    }
}
