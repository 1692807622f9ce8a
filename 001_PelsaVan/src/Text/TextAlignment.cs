using System;

namespace PelsaVan.Text
{
    /// <summary>
    /// 文字列の配置。水平方向 (Left, Center, Right) と垂直方向 (Top, Middle, Bottom) の組み合わせに、
    /// 幅に収まらないときの切り方 (ProhibitCutHead, ProhibitCutTail) などを加えたもの。
    /// Center と Middle は 0 (どのビットも立てない) である。
    /// </summary>
    [Flags]
    public enum TextAlignment
    {
        // 水平方向
        Center = 0,
        Left = 1,
        Right = 2,
        /// <summary> 幅いっぱいに詰める。幅に収まらないときは記号で埋める。 </summary>
        HorizontalDock = Left | Right,
        Horizontal_Normal = Center,

        // 垂直方向
        Middle = 0,
        Top = 4,
        Bottom = 8,
        Vertical_Normal = Middle,
        /// <summary> 基点の上に置く (下揃え)。 </summary>
        Up = Bottom,
        /// <summary> 高い位置に置く (下揃え)。 </summary>
        High = Bottom,
        /// <summary> 低い位置に置く (上揃え)。 </summary>
        Low = Top,

        // 幅に収まらないとき
        /// <summary> 先頭を切らない (末尾を切る)。 </summary>
        ProhibitCutHead = 16,
        /// <summary> 末尾を切らない (先頭を切る)。 </summary>
        ProhibitCutTail = 32,

        // 描画
        SpaceBetweenLetters = 64,
        UseCalculatedScale = 128,

        // 組み合わせ
        TopLeft = Top | Left,
        UpperLeft = TopLeft,
        TopRight = Top | Right,
        MiddleLeft = Middle | Left,
        CenterLeft = MiddleLeft,
        MiddleCenter = Middle | Center,
        BottomLeft = Bottom | Left,
        BottomCenter = Bottom | Center,
        BottomRight = Bottom | Right,
        /// <summary> 右揃えで、幅に収まらないときは切らずに広げる。 </summary>
        RightExpand = Right | ProhibitCutHead | ProhibitCutTail,
        /// <summary> 位置を補正しない (基点を左上とする)。 </summary>
        Disorder = TopLeft,
        Default = TopLeft,
    }

    /// <summary>
    /// <see cref="TextAlignment"/> を調べる、変更するメソッド群。
    /// </summary>
    public static class TextAlignmentExtensions
    {
        const TextAlignment __horizontal = TextAlignment.Left | TextAlignment.Right;
        const TextAlignment __vertical = TextAlignment.Top | TextAlignment.Bottom;

        /// <summary> 水平方向の配置を取り出す。 </summary>
        public static TextAlignment Horizontal(this TextAlignment align) { return align & __horizontal; }
        /// <summary> 垂直方向の配置を取り出す。 </summary>
        public static TextAlignment Vertical(this TextAlignment align) { return align & __vertical; }
        /// <summary> 垂直方向の配置を <paramref name="vertical"/> の垂直方向の配置に変える。 </summary>
        public static TextAlignment Vertical(this TextAlignment align, TextAlignment vertical) { return (align & ~__vertical) | (vertical & __vertical); }

        public static bool ProhibitCutHead(this TextAlignment align) { return (align & TextAlignment.ProhibitCutHead) != 0; }
        public static bool ProhibitCutTail(this TextAlignment align) { return (align & TextAlignment.ProhibitCutTail) != 0; }

        /// <summary>
        /// 幅に収まらないときの水平方向の配置。先頭も末尾も切れないときは <see cref="TextAlignment.HorizontalDock"/>、
        /// 先頭を切れないときは <see cref="TextAlignment.Left"/>、末尾を切れないときは <see cref="TextAlignment.Right"/>、
        /// どちらでもないときは <see cref="Horizontal(TextAlignment)"/>。
        /// </summary>
        public static TextAlignment HorizontalOverWidth(this TextAlignment align)
        {
            var head = align.ProhibitCutHead();
            var tail = align.ProhibitCutTail();
            if (head && tail) return TextAlignment.HorizontalDock;
            if (head) return TextAlignment.Left;
            if (tail) return TextAlignment.Right;
            return align.Horizontal();
        }
    }
}
