/*
 * Describes one variable of a model by its owning model, name, type, usage and the data heads it
 * is a coefficient for. It also supplies the equality, hashing, ordering and merging used to
 * collect such variables. The constructor makes usage agree with the targets, Combine merges two
 * descriptions of the same variable, and Distinct groups a list with Combine. ToValue returns
 * private subclasses that copy the description and add a Value that is held in a field, read from
 * a delegate, or stored in an array slot.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.Reflection;
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Linq;

namespace PelsaVan.Analysis.Estimation
{
    #region ModelParameter
    /// <summary>
    /// モデルが持つ変数を定義します。
    /// </summary>
    public class ModelParameter : ComponentModel.PelsaVanCore.ElementValue<IModelParameter>, IModelParameter, IModelVariable, IEquatable<IModelVariable>, IEquatable<IModelParameter>, IEqualityComparer<IModelParameter>
    {
        #region Field
        readonly ModelScheme _model;
        readonly string _name;
        readonly Type _type;
        readonly ParameterUsage _usage;
        /// <summary>
        /// Non-null for any parameter built through the main constructor, because a null target
        /// list is replaced by an empty one.
        /// </summary>
        readonly DataHeadSet _targets;
        #endregion

        #region constructors
        ModelParameter(ModelScheme model, string name, Type type, IEnumerable<IDataHead> targets, ParameterUsage usage)
        {
            // Name and type must be non-null and the name non-empty before anything is stored.
            Checker.ArgumentNotNull(name, 1, null);
            Checker.ArgumentNotNull(type, 1, null);
            Checker.ArgumentTrue(name.Length > 0, 3, null);
            _model = model;
            _name = name;
            _type = type;
            _usage = usage;
            _targets = (targets ?? TypeInference.ToEmpty<IDataHead>(targets)).ToDataHeadSetCore(false);
            // Usage is made to agree with the targets: coefficient usage without targets becomes
            // None, and any other usage with targets becomes Coefficient.
            if (_targets.Count == 0 && _usage.IsCoefficient())
            {
                _usage = ParameterUsage.None;
                return;
            }
            else if (_targets.Count > 0 && !_usage.IsCoefficient())
            {
                _usage = ParameterUsage.Coefficient;
            }
        }

        /// <summary>
        /// The mask is applied before the main constructor adjusts usage; the default -1 sets every
        /// bit, so usage is left unchanged.
        /// </summary>
        ModelParameter(ModelScheme model, IModelParameter @base, ParameterUsage usageMask = (ParameterUsage)(-1))
            : this(model, @base.Name, @base.ParameterType, @base.CoefficientTargets, @base.Usage & usageMask)
        { }

        /// <summary>
        /// Carries no description; Distinct uses an instance only as the IEqualityComparer for
        /// GroupBy.
        /// </summary>
        ModelParameter()
        {
            _name = null;
            _type = null;
            _usage = ParameterUsage.None;
            _targets = null;
        }
        #endregion

        /// <summary>
        /// モデルを新しく割り当てた変数を新しく定義します。
        /// </summary>
        /// <param name="model">割り当てるモデル</param>
        /// <returns>新規のモデルパラメータ</returns>
        public ModelParameter Specialize(ModelScheme model)
        {
            Checker.ArgumentNotNull(model, 1, null);
            // Copies name, type, usage and targets from this instance under the new model.
            return new ModelParameter(model, this);
        }

        #region IModelParameter
        /// <summary>
        /// 変数が割り当てられたモデルを取得します。
        /// </summary>
        public ModelScheme Model { get { return _model; } }
        /// <summary>
        /// 変数の名前を取得します。
        /// 同じモデル情報であっても名前が異なれば別の変数とされます。
        /// また一つのモデル情報の中に同じ名前の変数がある場合はコンパイル時に警告が表示されます。
        /// </summary>
        public string Name { get { return _name; } }
        /// <summary>
        /// 変数の形式を取得します。
        /// </summary>
        public Type ParameterType { get { return _type; } }
        /// <summary>
        /// 変数の役割を取得します。
        /// </summary>
        public ParameterUsage Usage { get { return _usage; } }
        /// <summary>
        /// 変数に割り当てるデータの一覧を無機名で取得します。
        /// </summary>
        public IEnumerable<IDataHead> CoefficientTargets { get { return _targets; } }
        #endregion

        /// <summary>
        /// 二つのモデル変数情報を一つに結合します。
        /// </summary>
        /// <param name="x">変数の情報</param>
        /// <param name="y">変数の情報</param>
        /// <returns>新しく定義された変数</returns>
        public static IModelParameter Combine(IModelParameter x, IModelParameter y)
        {
            // If either side is null the other is returned, and the same reference is returned as
            // is; otherwise name, type and usage must match.
            if (x == null || object.ReferenceEquals(x, y)) return y;
            if (y == null) return x;
            Checker.ArgumentTrue(x.Name == y.Name, 1, null);
            Checker.ArgumentTrue(x.ParameterType == y.ParameterType, 1, null);
            Checker.ArgumentTrue(x.Usage == y.Usage, 1, null);
            // The result keeps x's name, type and usage, combines the two models through
            // ModelScheme.Combine and concatenates both target lists.
            return new ModelParameter(
                ModelScheme.Combine(x.Model, y.Model),
                x.Name, x.ParameterType, x.CoefficientTargets.Concat(y.CoefficientTargets), x.Usage);
        }

        /// <summary>
        /// パラメータの比較を行います。
        /// </summary>
        /// <param name="x">変数と比較する情報</param>
        /// <param name="y">基準とする変数</param>
        /// <returns>任意の値</returns>
        public static int Compare(IModelParameter x, IModelParameter y)
        {
            // Null sorts before any parameter, and two nulls compare equal.
            if (x == null) return y == null ? 0 : -1;
            if (y == null) return 1;
            int result;
            // Ties fall through to type full name, then usage number, then model; string.Compare
            // here uses the current culture.
            result = string.Compare(x.Name, y.Name);
            if (result == 0) result = string.Compare(x.ParameterType.FullName, y.ParameterType.FullName);
            if (result == 0) result = (int)x.Usage - (int)y.Usage;
            if (result == 0) result = ModelScheme.Compare(x.Model, y.Model);
            return result;
        }

        /// <summary>
        /// パラメータの等値比較を行います。
        /// </summary>
        /// <param name="x">変数と比較する情報</param>
        /// <param name="y">基準とする変数</param>
        /// <returns>任意の値</returns>
        public static bool Equals(IModelParameter x, IModelParameter y)
        {
            // Targets are not compared, so two descriptions of one variable that differ only in
            // targets are equal, which lets Distinct group them.
            if (x == null) return y == null;
            if (y == null) return false;
            return
                ModelScheme.Equals(x.Model, y.Model) &&
                x.Name == y.Name && x.ParameterType == y.ParameterType && x.Usage == y.Usage;
        }

        /// <summary>
        /// Routes through the Equals(object) overload provided by the base class.
        /// </summary>
        bool IEquatable<IModelVariable>.Equals(IModelVariable other) { return Equals((object)other); }

        /// <summary>
        /// パラメータの等値比較を行います。
        /// </summary>
        public sealed override bool Equals(IModelParameter other)
        {
            return Equals(this, other);
        }

        /// <summary>
        /// 変数に対応するハッシュ値を計算します。
        /// </summary>
        public sealed override int GetHashCode()
        {
            // Built from name, type and usage only. Leaving out the model keeps it consistent with
            // Equals, because equal parameters then always hash alike.
            return _name.GetHashCode() ^ _type.GetHashCode() ^ _usage.GetHashCode();
        }

        bool IEqualityComparer<IModelParameter>.Equals(IModelParameter x, IModelParameter y)
        {
            return Equals(x, y);
        }

        int IEqualityComparer<IModelParameter>.GetHashCode(IModelParameter obj)
        {
            if (obj == null) return 0;
            // Same formula as the instance hash, with null hashing to 0.
            return obj.Name.GetHashCode() ^ obj.ParameterType.GetHashCode() ^ obj.Usage.GetHashCode();
        }

        /// <summary>
        /// 同一のモデルから指定された変数情報を単一の情報に集約します。
        /// </summary>
        /// <param name="parameters">任意のモデル変数の一覧</param>
        /// <param name="type">任意の変数の型</param>
        public static ReadOnlyVector<ModelParameter> Distinct(IEnumerable<IModelParameter> parameters, Type type = null)
        {
            // A null list is treated as empty; when a type is given, only parameters whose type
            // inherits it are kept.
            parameters = parameters ?? TypeInference.ToEmpty<IModelParameter>(parameters);
            if (type != null) parameters = from param in parameters.Where() where param.ParameterType.Inherits(type) select param;
            // Materialized once so that grouping enumerates a fixed array.
            parameters = parameters.Where().ToArrayCast();
            var result =
                parameters.GroupBy(OperationInfoConverter.NoChange<IModelParameter>(), new ModelParameter())
                    .Where(group => group.Any())
                    .Select(group => group.Aggregate(Combine).ToModelParameter())
                    .ToArray()
                    .ToReadOnlyVector();
            return result;
        }

        /// <summary>
        /// 変数を文字列として表現するための InvariantCulture ストアです。
        /// </summary>
        public override string ToString()
        {
            return ToStringCore();
        }

        /// <summary>
        /// 変数を文字列として表現する処理の本体です。
        /// </summary>
        public string ToStringCore()
        {
            // Example: model m, name b and usage Coefficient give "m:b:Coefficient"; without a
            // model the prefix is dropped.
            var result = (Model != null ? Model.Name + ":" : "") + Name + ":" + Usage;
            return result;
        }

        /// <summary>
        /// 変数を文字列として表現するための InvariantCulture ストアです。
        /// </summary>
        public string ToString<T>(T value)
        {
            // Appends the value in braces, formatted with NumberFormats.DefaultFloat.
            var result = ToStringCore() + "{" + OperationInfoConverter.ToString<T>(value, PelsaVan.Text.NumberFormats.DefaultFloat) + "}";
            return result;
        }

        #region Specialized Features
        /// <summary>
        /// 指定された引数の複製元として
        /// </summary>
        public static ModelParameter FromCopy(IModelParameter copy)
        {
            Checker.ArgumentNotNull(copy, 1, null);
            // Only an exact ModelParameter is returned as is; subclasses such as the value holders
            // are copied into a plain description.
            if (copy.GetType() == typeof(ModelParameter)) return (ModelParameter)copy;
            return new ModelParameter(copy.Model, copy);
        }

        /// <summary>
        /// モデル情報を指定しない仮の変数情報を取得します。
        /// </summary>
        public static ModelParameter FromName(string name, Type type, ParameterUsage usage, IEnumerable<IDataHead> targets = null)
        {
            // Builds a description with no model, so Model stays null and ToString omits the
            // prefix.
            return new ModelParameter(null, name, type, targets, usage);
        }
        #endregion

        #region Getter Value Interface
        #region TypedModelParameter
        #region Common Code
        private sealed class ReadOnlyModelParameter<T> : ModelParameter, IModelParameterValue<T>
        {
            private readonly Func<T> _getter;

            public ReadOnlyModelParameter(IModelParameter parameter, Func<T> getter)
                : base(parameter.Model, parameter)
            {
                // Each read calls the getter, so Value reflects what the delegate returns at that
                // moment; writing throws.
                this._getter = getter;
            }
            public T Value { get { return _getter(); } set { throw Checker.NotSupported(); } }
            public sealed override string ToString() { return this.ToString<T>(Value); }
        }
        #endregion
        /// <summary>
        /// 変数の上書きを許されていない要素に関して変数の値を参照・上書きする機能を提供します。
        /// </summary>
        public IModelParameterValue<T> ToValue<T>(Func<T> getter = null)
        {
            // T must inherit ParameterType. With a getter the result is read-only; otherwise it
            // owns a value that starts at default(T).
            Checker.ArgumentTrue(typeof(T).Inherits(ParameterType), 1, null);
            if (getter != null) return new ReadOnlyModelParameter<T>(this, getter);
            return new ModelParameterValue<T>(this);
        }

        private sealed class IndexedModelParameter<T> : ModelParameter, IModelParameterValue<T>
        {
            private readonly T[] _owner;
            private readonly int _index;

            public IndexedModelParameter(IModelParameter parameter, T[] owner, int index)
                : base(parameter.Model, parameter)
            {
                // Keeps the caller's array reference, so writes through Value show up in that
                // array and changes to the array show up in Value.
                this._owner = owner;
                this._index = index;
            }
            public T Value { get { return _owner[_index]; } set { _owner[_index] = value; } }
            public sealed override string ToString() { return this.ToString<T>(Value); }
        }
        /// <summary>
        /// 変数の上書きを許されていない要素に関して変数の値を参照・上書きする機能を提供します。
        /// </summary>
        public IModelParameterValue<T> ToValue<T>(T[] array, int index)
        {
            Checker.ArgumentNotNull(array, 1, null);
            // The index is checked once here; an array cannot change length, so the index stays in
            // range.
            Checker.ArgumentTrue(0 <= index && index < array.Length, 1, null);
            return new IndexedModelParameter<T>(this, array, index);
        }

        private sealed class ModelParameterValue<T> : ModelParameter, IModelParameterValue<T>
        {
            private T _value = default(T);

            /// <summary>
            /// The copy equals the original under Equals, because model, name, type and usage are
            /// carried over.
            /// </summary>
            public ModelParameterValue(IModelParameter parameter)
                : base(parameter.Model, parameter)
            { }
            public T Value { get { return _value; } set { _value = value; } }
            public sealed override string ToString() { return this.ToString<T>(Value); }
        }
        #endregion
        #endregion
    }
    #endregion
}
