/*
 * Shared default drawing resources and small geometry helpers for System.Drawing. The font, figure
 * style and string format are created once in static field initializers, and the properties hand
 * those same objects to every caller. The pen, brush and color come from the framework's stock
 * Pens, Brushes and Color members. The Point, Size and Rectangle factories can swap their axis
 * arguments, and the Invlid properties return NaN-filled sentinels. The Equals overloads compare
 * values and sequences so that any two non-normal or invalid values count as equal, and the
 * sequence comparer __comparer is built from these overloads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace PelsaVan.Drawing
{
    using PelsaVan.ComponentModel;

    /// <summary>
    /// 図形に関する操作を提供する静的クラスです。
    /// </summary>
    public static class DrawingMaterials
    {
        /// <summary>
        /// 標準のフォントです。
        /// </summary>
        private static readonly Font __default_font
            = new Font(FontFamily.GenericSerif, 12);

        /// <summary>
        /// 標準の図形スタイルです。
        /// </summary>
        private static readonly FigureStyle __default_style
            = new FigureStyle();

        /// <summary>
        /// 標準の文字列書式です。
        /// </summary>
        private static readonly StringFormat _default_format
            = new StringFormat();

        /// <summary>
        /// 図形の比較に使用する比較子です。
        /// </summary>
        private static readonly IEqualityComparer<Single> __comparer
            = ValueComparers.EqualityComparer<Single>(null, Equals);

        /// <summary>
        /// 色の相互チェックを行います。
        /// </summary>
        /// <remarks>
        /// ReferenceEqualsメソッド追加のためにオーバーライドができません。
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new Boolean Equals(Object objA, Object objB)
        {
            // A hidden forwarder to Object.Equals, declared with new; calls with typed arguments
            // bind to the more specific overloads further down.
            return Object.Equals(objA, objB);
        }

        /// <summary>
        /// 色の参照の一致を確認します。
        /// </summary>
        /// <remarks>
        /// ReferenceEqualsメソッド追加のためにオーバーライドができません。
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static Boolean ReferenceEquals(Object objA, Object objB)
        {
            // Same pattern as Equals: a hidden forwarder that only calls Object.ReferenceEquals.
            return Object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// 標準のフォントを取得します。
        /// </summary>
        public static Font DefaultFont
        {
            // Returns the same Font instance on every call. Font is IDisposable, so a caller that
            // disposes it leaves a disposed font for every later caller.
            get { return __default_font; }
        }

        /// <summary>
        /// 標準の図形スタイルを取得します。
        /// </summary>
        public static FigureStyle DefaultStyle
        {
            // Returns the value created once at type initialization, not a fresh FigureStyle.
            get { return __default_style; }
        }

        /// <summary>
        /// 標準の文字列書式を取得します。
        /// </summary>
        public static StringFormat DefaultFormat
        {
            // The same StringFormat object is shared: changing its alignment or flags changes it
            // for every caller, and disposing it affects them all.
            get { return _default_format; }
        }

        /// <summary>
        /// 太さ1で描画するペンを取得します。
        /// </summary>
        public static Pen DefaultPen
        {
            // Pens.Black is a stock pen of width 1. System.Drawing throws ArgumentException if its
            // properties are changed, so callers needing another width must create their own Pen.
            get { return Pens.Black; }
        }

        /// <summary>
        /// 黒で描画するブラシを取得します。
        /// </summary>
        public static Brush DefaultBrush
        {
            // Brushes.Black is a shared stock brush, so callers must not dispose it.
            get { return Brushes.Black; }
        }

        /// <summary>
        /// 標準色を取得します。
        /// </summary>
        public static Color DefaultColor
        {
            get { return Color.Black; }
        }

        /// <summary>
        /// 点を生成するための指定です。
        /// </summary>
        /// <param name="x">点のX座標</param>
        /// <param name="y">点のY座標</param>
        /// <param name="exchange">trueで対象座標を逆転させます。</param>
        /// <returns>Point</returns>
        public static Point Point(Int32 x, Int32 y, Boolean exchange = false)
        {
            // exchange swaps the two coordinates: Point(3, 5, true) gives (5, 3).
            var result = exchange ? new Point(y, x) : new Point(x, y);
            return result;
        }

        /// <summary>
        /// 点を生成するための指定です。
        /// </summary>
        /// <param name="x">点のX座標</param>
        /// <param name="y">点のY座標</param>
        /// <param name="exchange">trueで対象座標を逆転させます。</param>
        /// <returns>PointF</returns>
        public static PointF Point(Single x, Single y, Boolean exchange = false)
        {
            var result = exchange ? new PointF(y, x) : new PointF(x, y);
            return result;
        }

        /// <summary>
        /// 点を生成するための指定です。
        /// </summary>
        /// <param name="width">点のX座標</param>
        /// <param name="height">点のY座標</param>
        /// <param name="exchange">trueで対象座標を逆転させます。</param>
        /// <returns>Size</returns>
        public static Size Size(Int32 width, Int32 height, Boolean exchange = false)
        {
            // exchange swaps width and height: Size(10, 20, true) gives 20 by 10.
            var result = exchange ? new Size(height, width) : new Size(width, height);
            return result;
        }

        /// <summary>
        /// 点を生成するための指定です。
        /// </summary>
        /// <param name="width">点のX座標</param>
        /// <param name="height">点のY座標</param>
        /// <param name="exchange">trueで対象座標を逆転させます。</param>
        /// <returns>SizeF</returns>
        public static SizeF Size(Single width, Single height, Boolean exchange = false)
        {
            var result = exchange ? new SizeF(height, width) : new SizeF(width, height);
            return result;
        }

        /// <summary>
        /// 点を生成するための指定です。
        /// </summary>
        /// <param name="x">左上点のX座標</param>
        /// <param name="y">左上点のY座標</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <param name="exchange">trueで対象座標を逆転させます。</param>
        /// <returns>Rectangle</returns>
        public static Rectangle Rectangle(Int32 x, Int32 y, Int32 width, Int32 height, Boolean exchange = false)
        {
            // exchange swaps both the position pair and the size pair: Rectangle(1, 2, 30, 40,
            // true) gives X 2, Y 1, width 40 and height 30.
            var result = exchange ? new Rectangle(y, x, height, width) : new Rectangle(x, y, width, height);
            return result;
        }

        /// <summary>
        /// 点を生成するための指定です。
        /// </summary>
        /// <param name="x">左上点のX座標</param>
        /// <param name="y">左上点のY座標</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <param name="exchange">trueで対象座標を逆転させます。</param>
        /// <returns>RectangleF</returns>
        public static RectangleF Rectangle(Single x, Single y, Single width, Single height, Boolean exchange = false)
        {
            var result = exchange ? new RectangleF(y, x, height, width) : new RectangleF(x, y, width, height);
            return result;
        }

        /// <summary>
        /// 無効な座標として扱われる座標を表します。
        /// </summary>
        public static PointF InvlidPoint
        {
            get
            {
                // Every component is NaN, and NaN is unequal to itself under ==, so compare these
                // sentinels with the Equals overloads in this class.
                return new PointF(Single.NaN, Single.NaN);
            }
        }
        /// <summary>
        /// 無効な座標として扱われる座標を表します。
        /// </summary>
        public static SizeF InvlidSize
        {
            get
            {
                // A new struct is built on each get, with both dimensions NaN.
                return new SizeF(Single.NaN, Single.NaN);
            }
        }
        /// <summary>
        /// 無効な座標として扱われる座標を表します。
        /// </summary>
        public static RectangleF InvlidRectangle
        {
            get
            {
                // All four fields are NaN, so Equals(RectangleF, RectangleF) treats this value
                // like any other rectangle that fails IsValid.
                return new RectangleF(Single.NaN, Single.NaN, Single.NaN, Single.NaN);
            }
        }
        /// <summary>
        /// 図形の比較を行います。
        /// </summary>
        /// <remarks>
        /// ちゃんとNaNの実装しています。
        /// 状態を判定するメソッド自体がまともに実装されていないWindows伝統のバグ。
        /// </remarks>
        public static Boolean Equals(Double a, Double b)
        {
            // NaNの判定を行います。
            if (!a.IsNormal())
            {
                // If a fails IsNormal, the answer is only whether b fails too, so any two
                // non-normal values compare equal whichever they are. If a passes, b must pass as
                // well, and Double.Equals decides.
                return !b.IsNormal();
            }
            else
            {
                if (!b.IsNormal())
                {
                    return false;
                }
            }
            return a.Equals(b);
        }
        
        /// <summary>
        /// 図形の比較を行います。
        /// </summary>
        /// <remarks>
        /// ちゃんとNaNの実装しています。
        /// 状態を判定するメソッド自体がまともに実装されていないWindows伝統のバグ。
        /// </remarks>
        public static Boolean Equals(Single a, Single b)
        {
            // NaNの判定を行います。
            if (!a.IsNormal())
            {
                // Same rule as the Double overload; __comparer is built from this method group for
                // Single sequences.
                return !b.IsNormal();
            }
            else
            {
                if (!b.IsNormal())
                {
                    return false;
                }
            }
            return a.Equals(b);
        }

        
        /// <summary>
        /// 図形の比較を行います。
        /// </summary>
        /// <remarks>
        /// ちゃんとNaNの実装しています。
        /// 状態を判定するメソッド自体がまともに実装されていないWindows伝統のバグ。
        /// </remarks>
        public static Boolean Equals(PointF a, PointF b)
        {
            // NaNの判定を行います。
            if (!a.IsValid())
            {
                // Points compare through IsValid: two invalid points are equal whatever their
                // coordinates, an invalid and a valid one never are, and two valid points fall
                // back to PointF.Equals.
                return !b.IsValid();
            }
            else
            {
                if (!b.IsValid())
                {
                    return false;
                }
            }
            return a.Equals(b);
        }
        
        /// <summary>
        /// 図形の比較を行います。
        /// </summary>
        /// <remarks>
        /// ちゃんとNaNの実装しています。
        /// 状態を判定するメソッド自体がまともに実装されていないWindows伝統のバグ。
        /// </remarks>
        public static Boolean Equals(SizeF a, SizeF b)
        {
            // NaNの判定を行います。
            if (!a.IsValid())
            {
                // Same rule for sizes, using IsValid.
                return !b.IsValid();
            }
            else
            {
                if (!b.IsValid())
                {
                    return false;
                }
            }
            return a.Equals(b);
        }

        /// <summary>
        /// 図形の比較を行います。
        /// </summary>
        /// <remarks>
        /// ちゃんとNaNの実装しています。
        /// 状態を判定するメソッド自体がまともに実装されていないWindows伝統のバグ。
        /// </remarks>
        public static Boolean Equals(RectangleF a, RectangleF b)
        {
            // NaNの判定を行います。
            if (!a.IsValid())
            {
                // Same rule for rectangles, so InvlidRectangle equals any other rectangle that
                // fails IsValid.
                return !b.IsValid();
            }
            else
            {
                if (!b.IsValid())
                {
                    return false;
                }
            }
            return a.Equals(b);
        }

        /// <summary>
        /// 図形の比較を行います。
        /// </summary>
        /// <remarks>
        /// ちゃんとNaNの実装しています。
        /// 状態を判定するメソッド自体がまともに実装されていないWindows伝統のバグ。
        /// </remarks>
        public static Boolean Equals(IEnumerable<Single> a, IEnumerable<Single> b)
        {
            // Two null sequences are equal and one null sequence is not. Otherwise the elements
            // are compared in order with __comparer, so sequences of different lengths differ.
            if (a == null) { return b == null; }
            if (b == null) { return false; }
            return a.SequenceEqual(b, __comparer);
        }

        /// <summary>
        /// 図形の比較を行います。
        /// </summary>
        /// <remarks>
        /// ちゃんとNaNの実装しています。
        /// 状態を判定するメソッド自体がまともに実装されていないWindows伝統のバグ。
        /// </remarks>
        public static Boolean Equals(IEnumerable<Color> a, IEnumerable<Color> b)
        {
            if (a == null) { return b == null; }
            if (b == null) { return false; }
            // Uses Color's default equality, which also compares the known-color and name state:
            // Color.Red and Color.FromArgb(255, 0, 0) count as different.
            return a.SequenceEqual(b);
        }
    }
}
