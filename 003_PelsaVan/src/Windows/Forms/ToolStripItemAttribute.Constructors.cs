using System;

namespace PelsaVan.Windows.Forms
{
    public sealed partial class ToolStripItemAttribute
    {
        /// <summary>
        /// The name becomes the item's Text and the base index the only base entry, without a
        /// base name.
        /// </summary>
        public ToolStripItemAttribute(int placeIndex, string name, int baseIndex)
            : this(placeIndex, name, baseIndex, null)
        {
        }

        /// <summary>
        /// The first base index is named by the base name; the other two follow it, and unused
        /// slots stay -1.
        /// </summary>
        public ToolStripItemAttribute(int placeIndex, int baseIndex1, string baseName1, int baseIndex2 = -1, int baseIndex3 = -1)
            : base(placeIndex, StripPlace.ToolBottom, new[] { new StripIndex(baseIndex1, baseName1), new StripIndex(baseIndex2), new StripIndex(baseIndex3) }, null)
        {
        }
    }

    public sealed partial class MenuStripItemAttribute
    {
        /// <summary>
        /// Same layout as the tool strip constructor with a base name, but the item is placed on
        /// StripPlace.Menu.
        /// </summary>
        public MenuStripItemAttribute(int placeIndex, int baseIndex1, string baseName1, int baseIndex2 = -1, int baseIndex3 = -1)
            : base(placeIndex, StripPlace.Menu, new[] { new StripIndex(baseIndex1, baseName1), new StripIndex(baseIndex2), new StripIndex(baseIndex3) }, null)
        {
        }
    }
}
