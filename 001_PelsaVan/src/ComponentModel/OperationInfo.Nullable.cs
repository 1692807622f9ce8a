/*
 * Gives a nullable T? the same operation set as the value type T by sending each call to the T
 * info (OperationInfo.Info<T>() or OperationInfo<T>.Info) and handling null itself. Constants come
 * back wrapped. Null counts as invalid, floors to 0, prints as the NaN symbol and sorts below
 * every value. The SetFunc overrides fill the base class's delegate slots: each T operation is
 * wrapped by a MakeFunc overload that accepts nullable arguments. A slot is left null when the T
 * info is null or lacks that operation.
 */
using System;
using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
    /// <summary>
    /// Nullable に対する演算の情報を提供します。
    /// </summary>
    /// <typeparam name="T">Value Type</typeparam>
    public class OperationInfoNullable<T> : OperationInfo<T?> where T : struct
    {
        /// <summary>
        /// 一致する Value を取得します。
        /// </summary>
        /// <param name="value">int 型の値</param>
        /// <returns>一致する Value</returns>
        public override T? ConstInt(int value) => new T?(OperationInfo.Info<T>().ConstInt(value));

        /// <summary>
        /// 一致する Value を取得します。
        /// </summary>
        /// <param name="value">double 型の値</param>
        /// <returns>一致する Value</returns>
        public override T? ConstReal(double value) => new T?(OperationInfo.Info<T>().ConstReal(value));

        /// <summary>
        /// 不正な値を取得します。
        /// </summary>
        /// <returns>不正な値</returns>
        public override T? ConstInvalid() => default(T?);

        /// <summary>
        /// 値を整数にキャストします。
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <returns>value を整数にキャストした値</returns>
        public override int Floor(T? value)
        {
            // Null gives 0 instead of throwing; a present value is floored by T's info, so
            // Floor(null) is 0 and Floor(2.7) gives whatever T's Floor returns for 2.7.
            if (value.HasValue) {
                var value2 = OperationInfo.Info<T>().Floor(value.Value);
                return value2;
            }
            return 0;
        }

        /// <summary>
        /// 呼び出し元のインスタンスと compareValue の代表値に使用する int 型の値が一致するかどうかを返します。
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="compareValue">代表値</param>
        /// <returns>value と compareValue に使用する int 型の値が一致する場合は true、一致しない場合は false。</returns>
        public override bool IsSameValue(T? value, int compareValue) => value.HasValue && OperationInfo.Info<T>().IsSameValue(value.Value, compareValue);

        /// <summary>
        /// 呼び出し元のインスタンスが value に使用できるかどうかを返します。
        /// </summary>
        /// <remarks>
        /// 通常は制限される数値の性質、特に正負や 0 についてです。
        /// </remarks>
        /// <param name="value">評価対象の値</param>
        /// <returns>value に使用できる場合は true、使用できない場合は false。</returns>
        public override bool IsValid(T? value) => value.HasValue && OperationInfo.Info<T>().IsValid(value.Value);

        /// <summary>
        /// Parse, TryParse メソッドの利用可能状況を取得します。
        /// </summary>
        public override bool IsParseDefined => OperationInfo.Info<T>().IsParseDefined;

        /// <summary>
        /// 数値の文字列表現を解析して呼び出し元の型の数値に変換します。
        /// </summary>
        /// <param name="s">解析する数値を含む文字列。</param>
        /// <param name="format">s で使用される数値の書式を示す <see cref="NumberFormat"/>。</param>
        /// <param name="result">変換結果。</param>
        /// <returns>変換に成功すると true、失敗すると false。</returns>
        public override bool TryParse(string s, NumberFormat format, out T? result)
        {
            // On failure result is set to null rather than a default T, so a failed parse and a
            // parsed value are always told apart by HasValue.
            if (!OperationInfo.Info<T>().TryParse(s, format, out var result2)) {
                result = null;
                return false;
            }
            result = new T?(result2);
            return true;
        }

        /// <summary>
        /// この数値の書式付き文字列表現に変換します。
        /// </summary>
        /// <param name="format">この数値の書式を定義する <see cref="NumberFormat"/>。</param>
        /// <returns>価の書式付き文字列表現。</returns>
        public override string ToString(T? value, NumberFormat format)
        {
            // A present value is formatted entirely by T's info with the given format.
            if (value.HasValue) {
                var result = OperationInfo.Info<T>().ToString(value.Value, format);
                return result;
            }
            // Only the null path checks format here, because it reads format.Format itself.
            Checker.ArgumentNotNull(format, 1, null);
            // A missing value is shown as the NaN symbol of the format's number format info, which
            // matches ConstInvalid and IsValid treating null as not a usable number.
            return format.Format.NaNSymbol;
        }

        /// <summary>
        /// この値で使用される文字列を解析するための既定のフォーマットを取得します。
        /// </summary>
        public override NumberFormat InputFormat => OperationInfo.Info<T>().InputFormat;

        /// <summary>
        /// この値を表す文字列を変換するための既定のフォーマットを取得します。
        /// </summary>
        public override NumberFormat OutputFormat => OperationInfo.Info<T>().OutputFormat;

        /// <summary>
        /// 指定したオブジェクトを比較し、相対値を比較します。
        /// </summary>
        /// <param name="x">比較する最初のオブジェクト。</param>
        /// <param name="y">比較する 2 番目のオブジェクト。</param>
        /// <returns>次の表に、このメソッドの戻り値が指定します。
        /// 
        /// 
        /// 値
        /// 
        ///     説明
        /// 
        /// 負の値
        /// 
        ///     x は y より小さい。
        /// 
        /// 0
        /// 
        ///     x は y と等しい。
        /// 
        /// 正の値
        /// 
        ///     x は y より大きい。</returns>
        public override int Compare(T? x, T? y)
        {
            // Null sorts below every value and two nulls compare equal: Compare(null, 5) is -1,
            // Compare(5, null) is 1 and Compare(null, null) is 0. Only when both are present does
            // T's Compare decide.
            if (!x.HasValue) {
                if (y.HasValue) {
                    return -1;
                }
                return 0;
            }
            return !y.HasValue ? 1 : OperationInfo.Info<T>().Compare(x.Value, y.Value);
        }

        /// <summary>
        /// 指定したオブジェクトが等しいかどうかを判断します。
        /// </summary>
        /// <param name="x">比較する最初のオブジェクト。</param>
        /// <param name="y">比較する 2 番目のオブジェクト。</param>
        /// <returns>次の表に示すように、2 つのオブジェクトが等しい場合は true、それ以外の場合は false。
        /// 
        /// 
        /// 値
        /// 
        ///     条件
        /// 
        /// true
        /// 
        ///     x と y の両方が null の場合。または、x.Equals(y) が true の場合。
        /// 
        /// false
        /// 
        ///     x は null で、y は null ではない場合。または、x.Equals(y) が false の場合。</returns>
        public override bool Equals(T? x, T? y)
        {
            // Two nulls are equal, null and a value are not, and two values are compared by T's
            // Equals.
            if (!x.HasValue) {
                return !y.HasValue;
            }
            return y.HasValue && OperationInfo.Info<T>().Equals(x.Value, y.Value);
        }

        /// <summary>
        /// Wraps a unary T operation for T?. The result is null when the T info is null or
        /// funcGetter returns null, which SetFunc stores as a missing operation. Otherwise the
        /// wrapper passes null through unchanged and wraps func's result for a value.
        /// </summary>
        private static Func<T?, T?> MakeFunc(Func<OperationInfo<T>, Func<T, T>> funcGetter)
        {
            var info = OperationInfo<T>.Info;
            if (info == null) {
                return null;
            }
            var func = funcGetter(info);
            if (func == null) {
                return null;
            }
            // The returned delegate captures func, so the T info is looked up once when the slot
            // is filled, not on each call.
            return delegate(T? x) {
                if (!x.HasValue) {
                    return x;
                }
                return new T?(func(x.Value));
            };
        }

        /// <summary>
        /// Wraps a binary T operation for T?, with the same null returns as the unary overload. A
        /// null operand is not spread to the result. If only one side is null, the other side is
        /// returned as is: add(null, 3) gives 3, add(2, null) gives 2 and add(null, null) gives
        /// null.
        /// </summary>
        private static Func<T?, T?, T?> MakeFunc(Func<OperationInfo<T>, Func<T, T, T>> funcGetter)
        {
            var info = OperationInfo<T>.Info;
            if (info == null) {
                return null;
            }
            var func = funcGetter(info);
            if (func == null) {
                return null;
            }
            return delegate(T? x, T? y) {
                if (x.HasValue && y.HasValue) {
                    return new T?(func(x.Value, y.Value));
                }
                // Here at least one side is null; if x is null the result is y, which may itself
                // be null.
                if (!x.HasValue) {
                    return y;
                }
                // x must have a value here because the first branch failed only on y, so
                // GetValueOrDefault returns x's value.
                return new T?(x.GetValueOrDefault());
            };
        }

        /// <summary>
        /// Wraps a T predicate such as AndAlso or OrElse. The result is false whenever either
        /// operand is null, and func is called only when both values are present.
        /// </summary>
        private static Func<T?, T?, bool> MakeFunc(Func<OperationInfo<T>, Func<T, T, bool>> funcGetter)
        {
            var info = OperationInfo<T>.Info;
            if (info == null) {
                return null;
            }
            var func = funcGetter(info);
            if (func == null) {
                return null;
            }
            return delegate(T? x, T? y) {
                return x.HasValue && y.HasValue && func(x.Value, y.Value);
            };
        }

        /// <summary>
        /// Wraps a T operation whose second argument is a plain int, used for shifts and Pow. A
        /// null x passes through unchanged, and the int is handed to func as is.
        /// </summary>
        private static Func<T?, int, T?> MakeFunc(Func<OperationInfo<T>, Func<T, int, T>> funcGetter)
        {
            var info = OperationInfo<T>.Info;
            if (info == null) {
                return null;
            }
            var func = funcGetter(info);
            if (func == null) {
                return null;
            }
            return delegate(T? x, int shift) {
                if (!x.HasValue) {
                    return x;
                }
                return new T?(func(x.Value, shift));
            };
        }

        /// <summary>
        /// Fills the binary slots, each through the matching MakeFunc overload chosen by the
        /// getter's delegate type. Add through ExclusiveOr use the value-or-other-operand wrapper.
        /// AndAlso and OrElse use the predicate wrapper. LeftShift, RightShift and Pow use the
        /// int-argument wrapper.
        /// </summary>
        protected override void SetFunc(ref Func<T?, T?, T?> add, ref Func<T?, T?, T?> subtract, ref Func<T?, T?, T?> multiply, ref Func<T?, T?, T?> divide, ref Func<T?, T?, T?> modulo, ref Func<T?, T?, T?> power, ref Func<T?, T?, T?> log, ref Func<T?, T?, T?> and, ref Func<T?, T?, T?> or, ref Func<T?, T?, T?> exclusiveOr, ref Func<T?, T?, bool> andAlso, ref Func<T?, T?, bool> orElse, ref Func<T?, int, T?> leftShift, ref Func<T?, int, T?> rightShift, ref Func<T?, int, T?> pow)
        {
            add = MakeFunc((OperationInfo<T> info) => info.Add);
            subtract = MakeFunc((OperationInfo<T> info) => info.Subtract);
            multiply = MakeFunc((OperationInfo<T> info) => info.Multiply);
            divide = MakeFunc((OperationInfo<T> info) => info.Divide);
            modulo = MakeFunc((OperationInfo<T> info) => info.Modulo);
            power = MakeFunc((OperationInfo<T> info) => info.Power);
            log = MakeFunc((OperationInfo<T> info) => info.Log);
            and = MakeFunc((OperationInfo<T> info) => info.And);
            or = MakeFunc((OperationInfo<T> info) => info.Or);
            exclusiveOr = MakeFunc((OperationInfo<T> info) => info.ExclusiveOr);
            andAlso = MakeFunc((OperationInfo<T> info) => info.AndAlso);
            orElse = MakeFunc((OperationInfo<T> info) => info.OrElse);
            leftShift = MakeFunc((OperationInfo<T> info) => info.LeftShift);
            rightShift = MakeFunc((OperationInfo<T> info) => info.RightShift);
            pow = MakeFunc((OperationInfo<T> info) => info.Pow);
        }

        /// <summary>
        /// Fills the unary arithmetic and bitwise slots with null-passing wrappers; any operation
        /// T's info does not provide is left null.
        /// </summary>
        protected override void SetFunc(ref Func<T?, T?> negate, ref Func<T?, T?> not, ref Func<T?, T?> onesComplement, ref Func<T?, T?> reciprocal, ref Func<T?, T?> abs, ref Func<T?, T?> sqrt, ref Func<T?, T?> exp, ref Func<T?, T?> ln)
        {
            negate = MakeFunc((OperationInfo<T> info) => info.Negate);
            not = MakeFunc((OperationInfo<T> info) => info.Not);
            onesComplement = MakeFunc((OperationInfo<T> info) => info.OnesComplement);
            reciprocal = MakeFunc((OperationInfo<T> info) => info.Reciprocal);
            abs = MakeFunc((OperationInfo<T> info) => info.Abs);
            sqrt = MakeFunc((OperationInfo<T> info) => info.Sqrt);
            exp = MakeFunc((OperationInfo<T> info) => info.Exp);
            ln = MakeFunc((OperationInfo<T> info) => info.Ln);
        }

        /// <summary>
        /// Fills the trigonometric and hyperbolic slots the same way, so sin(null) is null and
        /// sin(x) wraps T's Sin result.
        /// </summary>
        protected override void SetFunc(ref Func<T?, T?> sin, ref Func<T?, T?> cos, ref Func<T?, T?> tan, ref Func<T?, T?> asin, ref Func<T?, T?> acos, ref Func<T?, T?> atan, ref Func<T?, T?> sinh, ref Func<T?, T?> cosh, ref Func<T?, T?> tanh)
        {
            sin = MakeFunc((OperationInfo<T> info) => info.Sin);
            cos = MakeFunc((OperationInfo<T> info) => info.Cos);
            tan = MakeFunc((OperationInfo<T> info) => info.Tan);
            asin = MakeFunc((OperationInfo<T> info) => info.Asin);
            acos = MakeFunc((OperationInfo<T> info) => info.Acos);
            atan = MakeFunc((OperationInfo<T> info) => info.Atan);
            sinh = MakeFunc((OperationInfo<T> info) => info.Sinh);
            cosh = MakeFunc((OperationInfo<T> info) => info.Cosh);
            tanh = MakeFunc((OperationInfo<T> info) => info.Tanh);
        }
    }
}
