/*
 * Pairs a parameter that carries a value with one cached data item. An untyped base class holds
 * the pair, and a typed subclass exposes the data as IDataValue<TData>. The static FromData
 * methods build the typed pair, and the non-generic one picks TData at run time from the data's
 * value type.
 */
using System;

namespace PelsaVan.Analysis.Estimation
{
    #region ModelParameterValueDataPair<TParam>
    /// <summary>
    /// 任意の値を持つ変数と、一つだけ対応付けられている任意のデータのペアを定義します。
    /// </summary>
    public abstract class ModelParameterValueDataPair<TParam>
        : ComponentModel.PelsaVanCore.NonElement
    {
        internal readonly ModelValueCached _cached;
        private readonly IModelParameterValue<TParam> _param;

        /// <summary>
        /// 対応付けられた変数に対して取得します。
        /// </summary>
        public IModelParameterValue<TParam> Parameter { get { return _param; } }
        /// <summary>
        /// 対応づけられたデータに対して取得します。
        /// </summary>
        public IDataHead DataValue { get { return _cached; } }

        /// <summary>
        /// Both arguments must be non-null.
        /// </summary>
        internal ModelParameterValueDataPair(ModelValueCached cached, IModelParameterValue<TParam> param)
        {
            Checker.ArgumentNotNull(cached, 2, null);
            Checker.ArgumentNotNull(param, 2, null);
            this._cached = cached;
            this._param = param;
        }

        internal static ModelParameterValueDataPair<TParam> FromData<TData>(ModelValueCached data, IModelParameterValue<TParam> param)
        {
            return new ModelParameterValueDataPair<TData, TParam>(data, param);
        }

        internal static ModelParameterValueDataPair<TParam> FromData(ModelValueCached data, IModelParameterValue<TParam> param)
        {
            // Passes FromData<object> as the method template to ModuleInfo.InvokeStaticMethod
            // along with data.ValueType and the arguments, so the pair is built with TData set to
            // the data's own type.
            var result = ModuleInfo.InvokeStaticMethod<ModelParameterValueDataPair<TParam>>(() => FromData<object>(data, param), data.ValueType, new object[] { data, param });
            return result;
        }

        /// <summary>
        /// Example: parameter b paired with data X prints "b*X", where the data part comes from the
        /// cached item's ToString.
        /// </summary>
        public override string ToString() { return Parameter.Name + "*" + _cached.ToString(); }
    }
    #endregion

    #region ModelParameterValueDataPair<TData, TParam>
    /// <summary>
    /// 任意の値を持つ変数と、一つだけ対応付けられている任意のデータのペアを定義します。
    /// </summary>
    public sealed class ModelParameterValueDataPair<TData, TParam>
        : ModelParameterValueDataPair<TParam>
    {
        private readonly IDataValue<TData> _data;

        /// <summary>
        /// 対応づけられたデータに対して取得します。
        /// </summary>
        public new IDataValue<TData> DataValue { get { return _data; } }

        internal ModelParameterValueDataPair(ModelValueCached data, IModelParameterValue<TParam> param)
            : base(data, param)
        {
            // The explicit cast throws InvalidCastException when the cached data does not
            // implement IDataValue<TData>.
            this._data = (IDataValue<TData>)data;
            Checker.ArgumentNotNull(_data, 1, null);
        }
    }
    #endregion
}
