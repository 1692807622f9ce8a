/*
 * Exposes one chart axis as a thin facade: each property and method reads from or writes to the
 * ChartAxis given to the internal constructor, so changes made here land directly on that axis.
 * Format is not stored on the axis. It is looked up in the owning creator's format by this axis's
 * type. ValueSpan is the only member with logic of its own: it resizes the range around its
 * current midpoint instead of forwarding.
 */
using System;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Drawing
{
    /// <summary>
    /// グラフ行列の定義を表すクラスです。
    /// </summary>
    public sealed class ChartAxisSettings : NonElement
    {
        /// <summary>
        /// Every member dereferences this field, so the constructor must be given a non-null axis.
        /// </summary>
        private readonly ChartAxis _owner;

        /// <summary>
        /// Internal, so instances are created only inside the assembly, and each stays bound to one
        /// axis for its lifetime.
        /// </summary>
        internal ChartAxisSettings(ChartAxis owner)
        {
            this._owner = owner;
        }

        /// <summary>
        /// この行列に割り当てるべきプロパティを返します。
        /// </summary>
        public ChartAxisType Type { get { return this._owner.Type; } }

        /// <summary>
        /// この行列が属するグラフ作成者を返します。
        /// </summary>
        public ChartCreator Maker { get { return this._owner.Maker; } }

        /// <summary>
        /// この行列の属性情報を返します。
        /// </summary>
        public ChartAxialFormat Format { get { return this._owner.Maker.Format.Axes.Get(this._owner.Type); } }

        /// <summary>
        /// この行列のラベル名を取得・設定します。
        /// </summary>
        public string Label { get { return this._owner.Label; } set { this._owner.Label = value; } }

        /// <summary>
        /// この行列の単位名を取得・設定します。
        /// </summary>
        public string Unit { get { return this._owner.Unit; } set { this._owner.Unit = value; } }

        /// <summary>
        /// この座標系のクロスロケーションを取得または設定します。
        /// </summary>
        public Single Cross { get { return this._owner.Cross; } set { this._owner.Cross = value; } }

        /// <summary>
        /// ラベルの間隔を取得または設定します。
        /// </summary>
        public Double IntervalLabel { get { return this._owner.IntervalLabel; } set { this._owner.IntervalLabel = value; } }

        /// <summary>
        /// メイン線の間隔を取得または設定します。
        /// </summary>
        public Double IntervalScale { get { return this._owner.IntervalScale; } set { this._owner.IntervalScale = value; } }

        /// <summary>
        /// マイナー線の間隔を取得または設定します。
        /// </summary>
        public Double IntervalMain { get { return this._owner.IntervalMain; } set { this._owner.IntervalMain = value; } }

        /// <summary>
        /// この座標系の値の幅を取得または設定します。
        /// </summary>
        public Double ValueSpan
        {
            // Reads whatever span the owner reports. The setter does not store a span; it derives
            // new bounds from it.
            get { return this._owner.ValueSpan; } 
            set
            {
                // Only a value that passes IsNormal changes the range; any other value is ignored
                // and the bounds stay as they were.
                if (value.IsNormal())
                {
                    // Keeps the midpoint fixed: with minimum 0, maximum 10 and a new span of 4,
                    // center is 5, so the bounds become 3 and 7.
                    var center = (this._owner.MaximumValue + this._owner.MinimumValue) / 2d;
                    this._owner.MinimumValue = center - value / 2d;
                    this._owner.MaximumValue = center + value / 2d;
                    this._owner.MinimumValue = center - value / 2d;
                }
            }
        }

        /// <summary>
        /// 値の最大値を取得または設定します。
        /// 範囲は正規化されているべきです。
        /// </summary>
        public Double MaximumValue { get { return this._owner.MaximumValue; } set { this._owner.MaximumValue = value; } }

        /// <summary>
        /// 値の最小値を取得または設定します。
        /// 範囲は正規化されているべきです。
        /// </summary>
        public Double MinimumValue { get { return this._owner.MinimumValue; } set { this._owner.MinimumValue = value; } }

        /// <summary>
        /// この座標系の値のオプションを取得または設定します。
        /// </summary>
        public ChartAxialValueOptions Options { get { return this._owner.Options; } set { this._owner.Options = value; } }

        /// <summary>
        /// この座標系の値の計算オプションを取得または設定します。
        /// </summary>
        public FundamentalUnaryFunctions CalculationOptions { get { return this._owner.CalculationOptions; } set { this._owner.CalculationOptions = value; } }

        /// <summary>
        /// この座標系のラベルの配置情報をテキスト情報として取得します。
        /// </summary>
        public DictionaryList<string, bool> GetLabelsUseage()
        {
            return this._owner.GetLabelsUseage();
        }

        /// <summary>
        /// テキストラベルモードを取得します。
        /// </summary>
        public Boolean TextLabelsMode { get { return this._owner.TextLabelsMode; } }

        /// <summary>
        /// この座標系のラベルをリセットします。
        /// </summary>
        public void ResetInvervalLabels(System.Collections.Generic.KeyValuePair<string, bool>[] textValues)
        {
            // Always passes true as the owner's second argument, so callers of this facade cannot
            // choose it.
            this._owner.ResetInvervalLabels(textValues, true);
        }

        /// <summary>
        /// この軸の値ラインのラベル情報を返します。
        /// </summary>
        public System.Collections.Generic.IDictionary<Single, string> ValueLabels { get { return this._owner.ValueLabels; } }

        /// <summary>
        /// この軸の値ラインの情報を返します。
        /// </summary>
        public System.Collections.Generic.IDictionary<Single, Boolean> ScaleLines { get { return this._owner.ScaleLines; } }

        /// <summary>
        /// このオブジェクトの情報をテキストで返します。
        /// </summary>
        public sealed override String ToString()
        {
            // The text comes entirely from the wrapped axis, so two facades over the same axis
            // print the same.
            return this._owner.ToString();
        }
    }
}
