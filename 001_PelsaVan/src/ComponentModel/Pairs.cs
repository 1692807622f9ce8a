/*
 * Binds three two-part types to the key/value machinery of OperationInfoPair by naming the key
 * member and the value member and rebuilding the value from them. KeyValuePair uses the inherited
 * comparison of key then value. Indexed<T> and Indexes2 go through OperationInfoPairComparable, so
 * their equality and ordering come from the types' own comparisons, while parsing, text, hashing
 * and constants still work on the two parts.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using PelsaVan.Collections.Generic;
using PelsaVan.Linq;
using PelsaVan.Linq.Expressions;
using PelsaVan.Numerics.Matrixes;
using PelsaVan.ComponentModel;
using PelsaVan.Reflection;

namespace PelsaVan.ComponentModel
{
    /// <summary>
    /// 表示允許匹配與配對之運算之資訊接口。
    /// </summary>
    /// <typeparam name="TKey">指定鍵值之型態資訊。</typeparam>
    /// <typeparam name="TValue">指定值之型態資訊。</typeparam>
    public class OperationInfoKeyValuePair<TKey, TValue> : OperationInfoPair<KeyValuePair<TKey, TValue>, TKey, TValue>
    {
        protected sealed override TKey GetKey(KeyValuePair<TKey, TValue> value)
        {
            return value.Key;
        }
        protected sealed override TValue GetValue(KeyValuePair<TKey, TValue> value)
        {
            return value.Value;
        }
        protected sealed override KeyValuePair<TKey, TValue> Create(TKey key, TValue value)
        {
            return new KeyValuePair<TKey, TValue>(key, value);
        }
    }

    public class OperationInfoIndexed<T> : OperationInfoPairComparable<Indexed<T>, Int32, T>
    {
        protected override Int32 GetKey(Indexed<T> value)
        {
            return value.Index;
        }
        protected override T GetValue(Indexed<T> value)
        {
            return value.Element;
        }
        protected override Indexed<T> Create(Int32 key, T value)
        {
            return new Indexed<T>(key, value);
        }
    }
    public class OperationInfoIndexes2 : OperationInfoPairComparable<Indexes2, Int32, Int32>
    {
        protected override Int32 GetKey(Indexes2 value)
        {
            return value.I;
        }
        protected override Int32 GetValue(Indexes2 value)
        {
            return value.J;
        }
        protected override Indexes2 Create(Int32 key, Int32 value)
        {
            return new Indexes2(key, value);
        }
    }
}
