/*
 * Writes values into a byte sequence and reads them back in the same order, forming a positional
 * binary format. The Set overloads append values in one of four ways: primitives go through
 * ToBytes or a single byte, decimals go as an int array, objects go through
 * IByteConvertible.SaveData, and arrays go through Set<T>(T[], setter), which writes a presence
 * flag, a length and each element. The Get methods take bytes with GetRemoved and mirror each Set
 * overload. Data therefore comes back correctly only when the matching getters are called in the
 * order the setters were called. The bytes carry no type tags, so a reader that calls a different
 * getter misreads everything after that point.
 */
using System;
using System.Drawing.Imaging;
using System.ComponentModel;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.IO
{
    /// <summary>ISequenceCollection[byte]と他の型ISequence[byte]の値を取り出すクラスです。</summary>
    public static class ByteConvertibleExtensions
    {
        #region Equals and ReferenceEquals

        /// <summary>インスタンスが等しいかを評価します。単なる完全一致ではなく、値による等価評価がされます。</summary>
        /// <param name="objA">比較する参照です。</param>
        /// <param name="objB">比較する参照です。</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            // Forwards to object.Equals. It returns true for the same reference or two nulls,
            // false when only one argument is null, and otherwise the result of objA.Equals(objB).
            return object.Equals(objA, objB);
        }

        /// <summary>参照が等しいか評価します。</summary>
        /// <param name="objA">比較する参照です。</param>
        /// <param name="objB">比較する参照です。</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            // Forwards unchanged to object.ReferenceEquals, so two nulls compare equal.
            return object.ReferenceEquals(objA, objB);
        }

        #endregion

        #region Set methods

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="value">現在のインスタンスに連結するオブジェクトです。</param>
        public static void Set(this ISequenceSetter<byte> container, byte value)
        {
            // Every other writer eventually reaches this base case, which appends exactly one
            // element with no flag or length.
            container.Add(value);
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="value">現在のインスタンスに連結するオブジェクトです。</param>
        public static void Set(this ISequenceSetter<byte> container, bool value)
        {
            // A bool takes one byte: 255 for true and 0 for false. GetBoolean treats any non-zero
            // byte as true, so a 1 written elsewhere also reads back as true.
            container.Set(value ? (byte)255 : (byte)0);
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="value">現在のインスタンスに連結するオブジェクトです。</param>
        public static void Set(this ISequenceSetter<byte> container, char value)
        {
            // GetChar reads exactly two bytes and combines them with ExtendedInteger.ToChar, so
            // the bytes appended here must be the two that method expects, in the same order.
            container.AddItems(value.ToBytes());
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="value">現在のインスタンスに連結するオブジェクトです。</param>
        public static void Set(this ISequenceSetter<byte> container, int value)
        {
            // GetInt reads four bytes back through ExtendedInteger.ToInt, so the byte order
            // produced here and the order consumed there have to agree.
            container.AddItems(value.ToBytes());
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="value">現在のインスタンスに連結するオブジェクトです。</param>
        public static void Set(this ISequenceSetter<byte> container, long value)
        {
            // GetLong reads this value as two ints, eight bytes in all, and joins them with
            // ExtendedInteger.ToLong.
            container.AddItems(value.ToBytes());
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="value">現在のインスタンスに連結するオブジェクトです。</param>
        public static void Set(this ISequenceSetter<byte> container, double value)
        {
            container.AddItems(value.ToBytes());
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="value">現在のインスタンスに連結するオブジェクトです。</param>
        public static void Set(this ISequenceSetter<byte> container, float value)
        {
            // GetFloat reads one int and turns it back into a float through
            // ExtendedInteger.ToFloat.
            container.AddItems(value.ToBytes());
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="value">現在のインスタンスに連結するオブジェクトです。</param>
        public static void Set(this ISequenceSetter<byte> container, decimal value)
        {
            // decimal.GetBits returns four ints, which go through the int[] overload. That
            // overload writes a 255 flag, a length of 4 and 16 bytes, 21 bytes in all. GetDecimal
            // reads the same int array back.
            container.Set(decimal.GetBits(value));
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="value">現在のインスタンスに連結するオブジェクトです。</param>
        public static void Set<T>(this ISequenceSetter<byte> container, T value) where T : class, IByteConvertible
        {
            // A presence byte precedes the object so that null survives the round trip. Get<T>
            // reads this byte to decide whether to construct a new T at all.
            if (value == null)
            {
                container.Set(false);
            }
            else
            {
                container.Set(true);
                // The object writes its own fields after the flag, and its LoadData must read the
                // same fields in the same order.
                value.SaveData(container);
            }
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="value">現在のインスタンスに連結するオブジェクトです。</param>
        public static void SetStruct<T>(this ISequenceSetter<byte> container, T? value) where T : struct, IByteConvertible
        {
            // Uses the same flag layout as the class overload; GetStructNull is the matching
            // reader.
            if (value == null)
            {
                container.Set(false);
            }
            else
            {
                container.Set(true);
                value.Value.SaveData(container);
            }
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="value">現在のインスタンスに連結するオブジェクトです。</param>
        public static void SetStruct<T>(this ISequenceSetter<byte> container, T value) where T : struct, IByteConvertible
        {
            // This overload writes no presence flag, unlike the nullable one. It must be read with
            // GetStruct, not GetStructNull, or the first data byte is taken as the flag.
            value.SaveData(container);
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="values">現在のインスタンスに連結する配列の値です。</param>
        public static void Set(this ISequenceSetter<byte> container, byte[] values)
        {
            // After the flag and length, each byte is appended one at a time through Set(byte).
            container.Set(values, ByteConvertibleExtensions.Set);
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="values">現在のインスタンスに連結する配列の値です。</param>
        public static void Set(this ISequenceSetter<byte> container, bool[] values)
        {
            container.Set(values, ByteConvertibleExtensions.Set);
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="values">現在のインスタンスに連結する配列の値です。</param>
        public static void Set(this ISequenceSetter<byte> container, char[] values)
        {
            container.Set(values, ByteConvertibleExtensions.Set);
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="values">現在のインスタンスに連結する配列の値です。</param>
        public static void Set(this ISequenceSetter<byte> container, int[] values)
        {
            container.Set(values, ByteConvertibleExtensions.Set);
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="values">現在のインスタンスに連結する配列の値です。</param>
        public static void Set(this ISequenceSetter<byte> container, long[] values)
        {
            container.Set(values, ByteConvertibleExtensions.Set);
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="values">現在のインスタンスに連結する配列の値です。</param>
        public static void Set(this ISequenceSetter<byte> container, double[] values)
        {
            container.Set(values, ByteConvertibleExtensions.Set);
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="values">現在のインスタンスに連結する配列の値です。</param>
        public static void Set(this ISequenceSetter<byte> container, float[] values)
        {
            container.Set(values, ByteConvertibleExtensions.Set);
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="values">現在のインスタンスに連結する配列の値です。</param>
        public static void Set(this ISequenceSetter<byte> container, decimal[] values)
        {
            container.Set(values, ByteConvertibleExtensions.Set);
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="values">現在のインスタンスに連結する配列の値です。</param>
        public static void Set<T>(this ISequenceSetter<byte> container, T[] values) where T : class, IByteConvertible
        {
            // Each element carries its own presence byte from Set<T>(T), so null entries inside a
            // non-null array are kept.
            container.Set(values, ByteConvertibleExtensions.Set<T>);
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="values">現在のインスタンスに連結する配列の値です。</param>
        public static void SetStruct<T>(this ISequenceSetter<byte> container, T?[] values) where T : struct, IByteConvertible
        {
            // Each nullable element gets its own presence byte; GetArrayStructNull reads them
            // back.
            container.Set(values, ByteConvertibleExtensions.SetStruct<T>);
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="values">現在のインスタンスに連結する配列の値です。</param>
        public static void SetStruct<T>(this ISequenceSetter<byte> container, T[] values) where T : struct, IByteConvertible
        {
            // Elements get no per-item flag; only the array's own flag and length are written.
            container.Set(values, ByteConvertibleExtensions.SetStruct<T>);
        }

        /// <summary>現在のインスタンスと、指定されたオブジェクトをバイト形式に変換し、現在のインスタンスに連結します。</summary>
        /// <param name="container">追加先のシーケンスのコンテナです。</param>
        /// <param name="values">現在のインスタンスに連結する配列の値です。</param>
        /// <param name="setter">現在のインスタンスに連結する値を追加する方法です。</param>
        public static void Set<T>(this ISequenceSetter<byte> container, T[] values, Action<ISequenceSetter<byte>, T> setter)
        {
            // A null array writes a single 0 byte. A non-null one writes 255, then the length as
            // an int, then every element through the setter. For example, int[] {7, 8} takes 1 + 4
            // + 8 = 13 bytes. An empty array takes 5 bytes and reads back as an empty array, not
            // as null.
            if (values == null)
            {
                container.Set(false);
            }
            else
            {
                container.Set(true);
                container.Set(values.Length);
                foreach (var value in values)
                {
                    // The setter alone decides each element's layout, so GetArray must be given
                    // the reader that undoes it.
                    setter(container, value);
                }
            }
        }

        #endregion

        #region ISequenceCollection<byte>から値を取得する

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の byte値です。</returns>
        public static byte GetByte(this ISequenceCollection<byte> container)
        {
            // GetRemoved takes the next element from the container. Every reader below is built on
            // it, so reading is strictly sequential.
            return container.GetRemoved();
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の bool値です。</returns>
        public static bool GetBoolean(this ISequenceCollection<byte> container)
        {
            byte value = container.GetRemoved();
            // Any non-zero byte counts as true, not only the 255 that Set(bool) writes.
            return value != 0x00;
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の char値です。</returns>
        public static char GetChar(this ISequenceCollection<byte> container)
        {
            byte a = container.GetRemoved();
            byte b = container.GetRemoved();
            // The two bytes are passed to ToChar in the order they were taken.
            return ExtendedInteger.ToChar(a, b);
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の int値です。</returns>
        public static int GetInt(this ISequenceCollection<byte> container)
        {
            byte a = container.GetRemoved();
            byte b = container.GetRemoved();
            byte c = container.GetRemoved();
            byte d = container.GetRemoved();
            // The four bytes are taken one by one and passed to ToInt in the order they were
            // taken.
            return ExtendedInteger.ToInt(a, b, c, d);
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の long値です。</returns>
        public static long GetLong(this ISequenceCollection<byte> container)
        {
            int a = container.GetInt();
            int b = container.GetInt();
            // Reads eight bytes as two ints and passes the first int read as the first argument.
            return ExtendedInteger.ToLong(a, b);
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の float値です。</returns>
        public static float GetFloat(this ISequenceCollection<byte> container)
        {
            int a = container.GetInt();
            return ExtendedInteger.ToFloat(a);
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の double値です。</returns>
        public static double GetDouble(this ISequenceCollection<byte> container)
        {
            int a = container.GetInt();
            int b = container.GetInt();
            return ExtendedInteger.ToDouble(a, b);
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の decimal値です。</returns>
        public static decimal GetDecimal(this ISequenceCollection<byte> container)
        {
            // The ints come back with their own presence flag and length, exactly as Set(decimal)
            // wrote them through the int[] overload.
            return ExtendedInteger.ToDecimal(container.GetArrayInt(), default(decimal));
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の値です。</returns>
        public static T Get<T>(this ISequenceCollection<byte> container) where T : class, IByteConvertible, new()
        {
            // Reads the presence byte written by Set<T>. On 0 it returns null without reading
            // further. Otherwise it builds a fresh T with the parameterless constructor and lets
            // LoadData consume that object's own bytes.
            if (container.GetBoolean())
            {
                var item = new T();
                item.LoadData(container);
                return item;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の値です。</returns>
        public static T? GetStructNull<T>(this ISequenceCollection<byte> container) where T : struct, IByteConvertible
        {
            // Works like Get<T> for structs: the flag decides between null and a default(T) that
            // LoadData then fills in.
            if (container.GetBoolean())
            {
                var item = default(T);
                item.LoadData(container);
                return item;
            }
            else
            {
                return null;
            }
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の値です。</returns>
        public static T GetStruct<T>(this ISequenceCollection<byte> container) where T : struct, IByteConvertible
        {
            // Reads no flag and pairs only with SetStruct<T>(T). LoadData runs on the local copy,
            // which is then returned.
            var item = default(T);
            item.LoadData(container);
            return item;
        }

        /// <summary>
        /// Every array getter uses this shared reader. It mirrors Set&lt;T&gt;(T[], setter) by
        /// reading the presence flag, then the length, then calling getter once per element.
        /// </summary>
        private static T[] GetArray<T>(this ISequenceCollection<byte> container, Func<ISequenceCollection<byte>, T> getter)
        {
            if (container.GetBoolean())
            {
                // The mask clears the top four bits of the stored length, keeping it between 0 and
                // 268435455. A length written from an ordinary array, such as 2, reads back
                // unchanged.
                var length = container.GetInt() & 0x0FFFFFFF;
                var array = new T[length];
                for (int i = 0; i < length; i++)
                {
                    array[i] = getter(container);
                }
                return array;
            }
            else
            {
                return null;
            }
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の配列です。</returns>
        public static byte[] GetArrayByte(this ISequenceCollection<byte> container)
        {
            // Reads each element with GetByte, matching Set(byte[]).
            return container.GetArray(ByteConvertibleExtensions.GetByte);
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の配列です。</returns>
        public static char[] GetArrayChar(this ISequenceCollection<byte> container)
        {
            return container.GetArray(ByteConvertibleExtensions.GetChar);
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の配列です。</returns>
        public static int[] GetArrayInt(this ISequenceCollection<byte> container)
        {
            // GetDecimal also uses this getter to read the four ints of a decimal.
            return container.GetArray(ByteConvertibleExtensions.GetInt);
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の配列です。</returns>
        public static long[] GetArrayLong(this ISequenceCollection<byte> container)
        {
            return container.GetArray(ByteConvertibleExtensions.GetLong);
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の配列です。</returns>
        public static float[] GetArrayFloat(this ISequenceCollection<byte> container)
        {
            return container.GetArray(ByteConvertibleExtensions.GetFloat);
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の配列です。</returns>
        public static double[] GetArrayDouble(this ISequenceCollection<byte> container)
        {
            return container.GetArray(ByteConvertibleExtensions.GetDouble);
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の配列です。</returns>
        public static decimal[] GetArrayDecimal(this ISequenceCollection<byte> container)
        {
            return container.GetArray(ByteConvertibleExtensions.GetDecimal);
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の配列です。</returns>
        public static T[] GetArray<T>(this ISequenceCollection<byte> container) where T : class, IByteConvertible, new()
        {
            // Reads each element with Get<T>, so null entries come back as null.
            return container.GetArray(ByteConvertibleExtensions.Get<T>);
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の配列です。</returns>
        public static T?[] GetArrayStructNull<T>(this ISequenceCollection<byte> container) where T : struct, IByteConvertible
        {
            return container.GetArray(ByteConvertibleExtensions.GetStructNull<T>);
        }

        /// <summary>配列から取得を開始する位置より後の要素を取得します。</summary>
        /// <param name="container">要素を取得するコンテナです。</param>
        /// <returns>配列から取得を開始する位置より後の要素の配列です。</returns>
        public static T[] GetArrayStruct<T>(this ISequenceCollection<byte> container) where T : struct, IByteConvertible
        {
            // Pairs with SetStruct<T>(T[]), whose elements carry no per-item flag.
            return container.GetArray(ByteConvertibleExtensions.GetStruct<T>);
        }
        #endregion
    }
}
