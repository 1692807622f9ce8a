/*
 * Three attributes place a method or property on the bottom tool strip, the menu strip or a
 * context menu. Each passes its StripPlace and its base indexes to StripItemAttribute. The tool
 * and menu forms always pass three base indexes, using -1 for any not given. The context form
 * passes a context index, plus optionally a base StripIndex. Redeclared members make base settings
 * available as named attribute arguments.
 */
using PelsaVan.Drawing;
using System;

namespace PelsaVan.Windows.Forms
{
    /// <summary>メソッドまたはプロパティを、ツールストリップに割り当てるコンポーネントベースの属性です。</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true)]
    public sealed partial class ToolStripItemAttribute : StripItemAttribute
    {
        /// <summary>
        /// Sets the label after delegating to an overload that receives -1 for the remaining
        /// indexes.
        /// </summary>
        public ToolStripItemAttribute(int placeIndex, string name, int baseIndex, string baseName)
            : this(placeIndex, baseIndex, baseName, -1, -1)
        {
            Text = name;
        }

        /// <summary>
        /// [ToolStripItem(4, 1)] gives place 4 and base indexes {1, -1, -1}.
        /// </summary>
        public ToolStripItemAttribute(int placeIndex, int baseIndex1 = -1, int baseIndex2 = -1, int baseIndex3 = -1)
            : base(placeIndex, StripPlace.ToolBottom, null, new[] { baseIndex1, baseIndex2, baseIndex3 })
        {

        }

        /// <summary>
        /// These public read-write redeclarations let BaseStrip and BaseText be set as named
        /// arguments where the attribute is applied.
        /// </summary>
        public new StripPlace BaseStrip
        {
            get { return base.BaseStrip; }
            set { base.BaseStrip = value; }
        }

        public new string BaseText
        {
            get { return base.BaseText; }
            set { base.BaseText = value; }
        }

        /// <summary>
        /// Both accessors go through Size. The setter stores the Size that DrawingExtensions.Width
        /// builds from the current Size and the new width.
        /// </summary>
        public int Width
        {
            get { return Size.Width; }
            set { Size = DrawingExtensions.Width(Size, value); }
        }

        public int Height
        {
            get { return Size.Height; }
            set { Size = DrawingExtensions.Height(Size, value); }
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true)]
    public sealed partial class MenuStripItemAttribute : StripItemAttribute
    {
        public MenuStripItemAttribute(int placeIndex, string name, int baseIndex, string baseName)
            : this(placeIndex, baseIndex, baseName, -1, -1)
        {
            Text = name;
        }

        public MenuStripItemAttribute(int placeIndex, int baseIndex1 = -1, int baseIndex2 = -1, int baseIndex3 = -1)
            : base(placeIndex, StripPlace.Menu, null, new[] { baseIndex1, baseIndex2, baseIndex3 })
        {

        }
        
        /// <summary>
        /// Redeclared as a public read-write property, so a shortcut key can be given as a named
        /// attribute argument.
        /// </summary>
        public new System.Windows.Forms.Keys Shortcut
        {
            get { return base.Shortcut; }
            set { base.Shortcut = value; }
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true)]
    public sealed class ContextStripItemAttribute : StripItemAttribute
    {
        /// <summary>The item goes into the main context menu, index 0.</summary>
        public ContextStripItemAttribute(int placeIndex)
            : this(placeIndex, 0)
        {
        }

        /// <summary>
        /// The context index is passed, wrapped by Cache().Repeat(1), as the index sequence. No
        /// base StripIndex is given.
        /// </summary>
        public ContextStripItemAttribute(int placeIndex, int contextIndex)
            : base(placeIndex, StripPlace.Context, null, contextIndex.Cache().Repeat(1))
        {
        }

        /// <summary>
        /// The null name passed on is stored as null by StripIndex.
        /// </summary>
        public ContextStripItemAttribute(int placeIndex, int baseIndex, int contextIndex)
            : this(placeIndex, baseIndex, null, contextIndex)
        {
        }

        /// <summary>
        /// baseIndex and baseName become one StripIndex, which is passed as the base sequence
        /// together with the context index.
        /// </summary>
        public ContextStripItemAttribute(int placeIndex, int baseIndex, string baseName, int contextIndex)
            : base(placeIndex, StripPlace.Context, new StripIndex(baseIndex, baseName).Cache().Repeat(1), contextIndex.Cache().Repeat(1))
        {
        }
    }
}
