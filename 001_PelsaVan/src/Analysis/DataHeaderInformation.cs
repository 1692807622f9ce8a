/*
 * Header entries that pair a DataHeadKeys key with a string value, where identity rests on the key
 * alone: equality, hashing and the static ordering all ignore the value. The abstract core leaves
 * the value to subclasses and routes its Equals to the static helpers of the sealed
 * DataHeaderInformation, which also handle null.
 */
namespace PelsaVan.Analysis
{
    using static PelsaVan.ComponentModel.PelsaVanCore;

    using System;

    [Serializable]
    public abstract class DataHeaderInformationCore : ElementValue<IDataHeaderInformation>, IDataHeaderInformation
    {
        private readonly DataHeadKeys _key;

        public abstract string InformationValue { get; }

        public DataHeadKeys Key
        {
            get { return _key; }
        }

        protected DataHeaderInformationCore(DataHeadKeys key)
        {
            _key = key;
        }

        public sealed override bool Equals(IDataHeaderInformation other)
        {
            // Two entries with the same key and different values are equal, so a hash set keeps
            // only one of them.
            return DataHeaderInformation.Equals(this, other);
        }

        public sealed override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public sealed override string ToString()
        {
            return "{" + Key + ":" + InformationValue + "}";
        }
    }

    [Serializable]
    public sealed class DataHeaderInformation : DataHeaderInformationCore
    {
        private readonly string _value;

        public sealed override string InformationValue
        {
            get { return _value; }
        }

        public DataHeaderInformation(DataHeadKeys key, string value)
            : base(key)
        {
            _value = value;
        }



        public static int Compare(IDataHeaderInformation x, IDataHeaderInformation y)
        {
            // Null sorts before any entry, and two nulls compare as 0.
            if(x == null) { return y == null ? 0 : -1; }
            if(y == null) { return 1; }

            // Subtracting the keys' int values gives the sign of the order; keys 3 and 5 give -2.
            int right = (int)x.Key - (int)y.Key;
            return right;
        }

        public static bool Equals(IDataHeaderInformation x, IDataHeaderInformation y)
        {
            if(x == null) { return y == null; }
            if(y == null) { return false; }

            bool right = x.Key == y.Key;
            return right;
        }
    }
}
