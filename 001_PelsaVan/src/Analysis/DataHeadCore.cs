/*
 * Abstract base for data heads that are identified by a name and a value type. Equality is handed
 * to DataHead.Equals, and the hash combines the name and type hashes by XOR. ToString prints the
 * type string followed by the name, or "Invalid" when either part is null.
 */
using System;
using System.Collections.Generic;

using PelsaVan.ComponentModel;
using PelsaVan.Reflection;

namespace PelsaVan.Analysis
{
    [Serializable]
    public abstract class DataHeadCore : PelsaVanCore.ElementValue<IDataHead>, IDataHead
    {
        public abstract string Name { get; }
        public abstract Type ValueType { get; }

        /// <summary>
        /// Returns null, not an empty sequence, when a subclass has nothing to add.
        /// </summary>
        public virtual IEnumerable<IDataHeaderInformation> GetAdditionalInformation()
        {
            return null;
        }

        protected DataHeadCore()
        { }

        public override bool Equals(IDataHead other)
        {
            return DataHead.Equals(this, other);
        }
        public override int GetHashCode()
        {
            return Name.GetHashCode() ^ ValueType.GetHashCode();
        }
        public override string ToString()
        {
            if (Name == null || ValueType == null)
                return "Invalid";
            return ValueType.ToTypeString(TypeStringFormats.Default, null) + " " + Name;
        }
    }
}
