using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Numerics;
using PelsaVan.Text;
using PelsaVan.Reflection;


namespace PelsaVan
{
    /// <summary>
    /// Static info of T's operation.
    /// T のオペレーションのための情報です。
    /// </summary>
    public abstract class OperationInfo<T>
        : PelsaVan.ComponentModel.StaticInstance<OperationInfo<T>>,
        PelsaVan.ComponentModel.IValueConverter<string, T>,
        System.Collections.Generic.IComparer<T>,
        System.Collections.Generic.IEqualityComparer<T>
    {
        /// <summary>
        /// static current information that T's operation.
        /// T のオペレーションの static な現在の情報です。
        /// </summary>
        public static OperationInfo<T> Info { get { return ItemCore;} }

        /// <summary>
        /// replace current information that specified type.
        /// 指定された型の現在の情報を置き換えます。
        /// </summary>
        public static void InformationItemSet<TInfo>()
            where TInfo : OperationInfo<T>, new()
        {
            // Replaces the current instance only when none is set yet or when TInfo inherits from
            // the current instance's type. A more general description therefore never replaces a
            // more specific one.
            if (ItemCoreIsNull
                || typeof(TInfo).Inherits(ItemCore.GetType()))
            {
                // A fresh instance means its lazily bound operations and its cached FunctionsSet
                // start empty.
                ItemCore = new TInfo();
            }
        }

        /// <summary>
        /// convert from int32
        /// int32 型から変換します。
        /// </summary>
        public virtual T ConstInt(int value)
        {
            // In the base class every integer maps to default(T), so the constants 0, 1, 2, -1 and
            // -2 in FunctionsSet are all the same value until a subclass overrides this.
            return default(T);
        }
        /// <summary>
        /// convert from double
        /// double 型から変換します。
        /// </summary>
        public virtual T ConstReal(double value)
        {
            // In the base class every double maps to default(T). ConstPI and ConstE depend on
            // this, so they also give default(T) unless this is overridden.
            return default(T);
        }
        /// <summary>
        /// the simple circumference ratio.
        /// 円周率。
        /// </summary>
        public virtual T ConstPI()
        {
            // Goes through ConstReal, so overriding ConstReal alone is enough for π to come out
            // right.
            return ConstReal(Math.PI);
        }
        /// <summary>
        /// the base of the natural logarithm.
        /// 自然対数の底。
        /// </summary>
        public virtual T ConstE()
        {
            // Goes through ConstReal, so overriding ConstReal alone is enough for e to come out
            // right.
            return ConstReal(Math.E);
        }
        /// <summary>
        /// invalid value
        /// 不正な値。
        /// </summary>
        public virtual T ConstInvalid()
        {
            // Failed parses and FunctionsSet.Invalid return this value. In the base class it is
            // default(T), which for a value type cannot be told apart from a real zero.
            return default(T);
        }

        /// <summary>
        /// Value is the same as the value obtained by conversion of integer.
        /// value が整数をテキストに変換した文字列と一致するかどうか。
        /// </summary>
        public virtual bool IsSameValue(T value, int compareValue)
        {
            // In the base class no value is ever the same as an integer.
            return false;
        }
        /// <summary>
        /// Following the value geometric sense equals to the value greater than the round.
        /// value を幾何学的に等しい値以下に丸めます。
        /// </summary>
        public virtual int Floor(T value)
        {
            // In the base class every value floors to 0.
            return 0;
        }

        /// <summary>
        /// Valid whether the value?
        /// value が妥当かどうか？
        /// </summary>
        public virtual bool IsValid(T value)
        {
            // For a reference type only null is invalid. For a non-nullable value type this is
            // always true.
            return value != null;
        }

        /// <summary>
        /// generation from string is defined or not?
        /// 文字列からの生成が定義されているか？
        /// </summary>
        public virtual bool IsParseDefined { get { return false; } }
        /// <summary>
        /// parse from string with number format.
        /// 数値の表記形式に従って文字列を解析します。
        /// </summary>
        public virtual bool TryParse(string s,
            NumberFormat format,
            out T result)
        {
            // The base class can parse nothing: the result is the invalid value and the method
            // reports failure. This matches IsParseDefined being false.
            result = ConstInvalid();
            return false;
        }
        /// <summary>
        /// convert to string with number format.
        /// 数値の表記形式に従ってテキストに変換します。
        /// </summary>
        public virtual string ToString(
            T value,
            NumberFormat format)
        {
            // A null format is rejected before anything is formatted.
            Checker.ArgumentNotNull(format);
            // A null value prints as the format's NaN symbol. Any other value uses its own
            // ToString text, fitted to format.Length with the style's alignment, and "*" is passed
            // as the fill argument.
            var r = value == null ? format.Format.NaNSymbol
                : OperationInfoConverter.ToString(
                    value.ToString(),
                    format.Length,
                    format.Style.Alignment(),
                    "*");
            return r;
        }
        /// <summary>
        /// default input data format
        /// 入力データの規定の表記形式。
        /// </summary>
        public virtual NumberFormat InputFormat { get { return NumberFormats.DefaultReadAny; } }
        /// <summary>
        /// default output data format
        /// 出力データの規定の表記形式。
        /// </summary>
        public virtual NumberFormat OutputFormat { get { return NumberFormats.DefaultInt; } }

        /// <summary>
        /// compare value.
        /// 比較演算を提供します。
        /// </summary>
        public virtual int Compare(T x, T y)
        {
            // The base class orders values by their text form, not by numeric size. Subclasses of
            // numeric types should override this, as OperationInfoComparable does.
            return OperationInfo.CompareByString(x, y);
        }
        /// <summary>
        /// value equals value?
        /// 等価演算を提供します。
        /// </summary>
        public virtual bool Equals(T x, T y)
        {
            // Uses object.Equals, so a value type is boxed on every comparison and two nulls count
            // as equal.
            return object.Equals(x, y);
        }
        /// <summary>
        /// value's hash code.
        /// ハッシュコードを求める演算を提供します。
        /// </summary>
        public virtual int GetHashCode(T obj)
        {
            // Null hashes to 0, which stays consistent with Equals treating two nulls as equal.
            if (obj == null) { return 0; }
            return obj.GetHashCode();
        }

        /// <summary>
        /// The converter path never throws on bad text. It falls back to ConstInvalid, unlike
        /// ToValue(string, NumberFormat).
        /// </summary>
        T PelsaVan.ComponentModel.IValueConverter<string, T>.Convert(string value)
        {
            return ToValue(value, ConstInvalid());
        }

        /// <summary>
        /// Formats with OutputFormat, not with InputFormat.
        /// </summary>
        string PelsaVan.ComponentModel.IValueConverter<string, T>.Convert(T value)
        {
            return ToString(value, OutputFormat);
        }

        /// <summary>Generate value of type T from string.</summary>
        public T ToValue(string text, NumberFormat format=null)
        {
            // The value comes from TryParse; if parsing fails, Checker throws before it is
            // returned.
            T value;
            // A null format falls back to InputFormat. Text that cannot be parsed makes Checker
            // throw instead of returning the invalid value.
            Checker.ArgumentTrue(TryParse(text, format ?? InputFormat, out value));
            return value;
        }

        /// <summary>Generate value of type T from string, return default value if fail in conversion.</summary>
        public T ToValue(string text, T errorValue, NumberFormat format = null)
        {
            T value;
            // A null format falls back to InputFormat. On failure the caller's errorValue is
            // returned, not the result that TryParse wrote.
            if (TryParse(text, format ?? InputFormat, out value))
            {
                return value;
            }
            return errorValue;
        }

        /// <summary>
        /// Every bound operation must be backed by a static method. A delegate bound to an instance
        /// method makes Checker throw a state error.
        /// </summary>
        static void CheckDelegate(params Delegate[] delegates)
        {
            foreach (var item in Enumerable2.Where(delegates.Select(d => d.GetPublicMethod())))
                { Checker.StateTrue(item.IsStatic); }
        }

        /// <summary>
        /// Binds the unary arithmetic operations once, on the first access to any of their
        /// properties.
        /// </summary>
        void __UnaryF()
        {
            // The flag is set only after every check has passed. If a check throws, the next
            // access binds everything again.
            if(__UnaryF_checked){ return; }
            _UnaryPlus = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.UnaryPlus);
            _Negate = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Negate);
            _Not = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Not);
            _OnesComplement = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.OnesComplement);
            _Reciprocal = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Reciprocal);
            _Abs = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Abs);
            _Sqrt = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Sqrt);
            _Exp = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Exp);
            _Ln = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Ln);
            _Increment = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Increment);
            _Decrement = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Decrement);
            // The hook runs after the default binding, so an override sees the defaults and can
            // replace them. UnaryPlus, Increment and Decrement are not passed in, so they cannot
            // be replaced here.
            SetFunc(
            ref _Negate, ref _Not, ref _OnesComplement,
            ref _Reciprocal, ref _Abs, ref _Sqrt, ref _Exp, ref _Ln);
            // The check runs after the hook, so any replacement must also point to a static
            // method.
            CheckDelegate(_UnaryPlus, _Negate, _Not, _OnesComplement, _Reciprocal, _Abs, _Sqrt, _Exp, _Ln, _Increment, _Decrement);
            __UnaryF_checked = true;
        }
        bool __UnaryF_checked;
        /// <summary>
        /// inherit.
        /// パラメータの値を指定された関数で上書きします （継承先は基底クラスの呼出しを忘れないようにしてください）。
        /// </summary>
        protected virtual void SetFunc(
            ref Func<T, T> negate, ref Func<T, T> not, ref Func<T, T> onesComplement,
            ref Func<T, T> reciprocal, ref Func<T, T> abs, ref Func<T, T> sqrt, ref Func<T, T> exp, ref Func<T, T> ln)
            { }
        /// <summary>
        /// Unary plus is the same effect as multiplied by one.
        /// 単項プラスは、数値に１を掛ける効果と同等です。
        /// </summary>
        public System.Func<T, T> UnaryPlus { get { __UnaryF(); return _UnaryPlus; } }
        /// <summary>
        /// Negate is the same effect as multiplied by minus one.
        /// 単項マイナスは、数値に-1を掛ける効果と同等です。
        /// </summary>
        public System.Func<T, T> Negate { get { __UnaryF(); return _Negate; } }
        /// <summary>
        /// Logical not
        /// 論理否定
        /// </summary>
        public System.Func<T, T> Not { get { __UnaryF(); return _Not; } }
        /// <summary>
        /// Ones' complement
        /// 一の補数
        /// </summary>
        public System.Func<T, T> OnesComplement { get { __UnaryF(); return _OnesComplement; } }
        /// <summary>
        /// Reciprocal operation
        /// 逆数
        /// </summary>
        public System.Func<T, T> Reciprocal { get { __UnaryF(); return _Reciprocal; } }
        /// <summary>
        /// Absolute value
        /// 絶対値
        /// </summary>
        public System.Func<T, T> Abs { get { __UnaryF(); return _Abs; } }
        /// <summary>
        /// Square root
        /// 平方根
        /// </summary>
        public System.Func<T, T> Sqrt { get { __UnaryF(); return _Sqrt; } }
        /// <summary>
        /// Raise to e power
        /// e を底に持つ累乗
        /// </summary>
        public System.Func<T, T> Exp { get { __UnaryF(); return _Exp; } }
        /// <summary>
        /// Natural logarithm
        /// 自然対数
        /// </summary>
        public System.Func<T, T> Ln { get { __UnaryF(); return _Ln; } }
        /// <summary>
        /// increment value
        /// 加算１
        /// </summary>
        public System.Func<T, T> Increment { get { __UnaryF(); return _Increment; } }
        /// <summary>
        /// decrement value
        /// 減算１
        /// </summary>
        public System.Func<T, T> Decrement { get { __UnaryF(); return _Decrement; } }

        /// <summary>
        /// Binds the trigonometric and hyperbolic operations once, on the first access to any of
        /// their properties.
        /// </summary>
        void __UnaryT()
        {
            // The flag is set only after the checks pass, so a failing check leads to rebinding on
            // the next access.
            if (__UnaryT_checked) { return; }
            _Sin = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Sin);
            _Cos = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Cos);
            _Tan = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Tan);
            _Asin = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Asin);
            _Acos = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Acos);
            _Atan = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Atan);
            _Sinh = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Sinh);
            _Cosh = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Cosh);
            _Tanh = NumericCalculator.ToUnaryFunc<T>(this, FundamentalFunction.Tanh);
            // Replacements are applied after the defaults and before the static check, as in the
            // unary group.
            SetFunc(
            ref _Sin, ref _Cos, ref _Tan,
            ref _Asin, ref _Acos, ref _Atan,
            ref _Sinh, ref _Cosh, ref _Tanh);
            // The static check covers the replaced delegates too.
            CheckDelegate(_Sin, _Cos, _Tan, _Asin, _Acos, _Atan, _Sinh, _Cosh, _Tanh);
            __UnaryT_checked = true;
        }
        bool __UnaryT_checked;
        /// <summary>
        /// inherit.
        /// パラメータの値を指定された関数で上書きします （継承先は基底クラスの呼出しを忘れないようにしてください）。
        /// </summary>
        protected virtual void SetFunc(
            ref Func<T, T> sin, ref Func<T, T> cos, ref Func<T, T> tan,
            ref Func<T, T> asin, ref Func<T, T> acos, ref Func<T, T> atan,
            ref Func<T, T> sinh, ref Func<T, T> cosh, ref Func<T, T> tanh)
            { }
        /// <summary>
        /// the value of the sine.
        /// サインの値。
        /// </summary>
        public System.Func<T, T> Sin { get { __UnaryT(); return _Sin; } }
        /// <summary>
        /// the value of the cosine.
        /// コサインの値。
        /// </summary>
        public System.Func<T, T> Cos { get { __UnaryT(); return _Cos; } }
        /// <summary>
        /// the value of the tangent.
        /// タンジェントの値。
        /// </summary>
        public System.Func<T, T> Tan { get { __UnaryT(); return _Tan; } }
        /// <summary>
        /// arc sine
        /// 逆サイン
        /// </summary>
        public System.Func<T, T> Asin { get { __UnaryT(); return _Asin; } }
        /// <summary>
        /// arc cosine
        /// 逆コサイン
        /// </summary>
        public System.Func<T, T> Acos { get { __UnaryT(); return _Acos; } }
        /// <summary>
        /// arc tangent
        /// 逆タンジェント
        /// </summary>
        public System.Func<T, T> Atan { get { __UnaryT(); return _Atan; } }
        /// <summary>
        /// hyperbolic sine
        /// 双曲線正弦
        /// </summary>
        public System.Func<T, T> Sinh { get { __UnaryT(); return _Sinh; } }
        /// <summary>
        /// hyperbolic cosine
        /// 双曲線余弦
        /// </summary>
        public System.Func<T, T> Cosh { get { __UnaryT(); return _Cosh; } }
        /// <summary>
        /// hyperbolic tangent
        /// 双曲線正接
        /// </summary>
        public System.Func<T, T> Tanh { get { __UnaryT(); return _Tanh; } }

        /// <summary>
        /// Binds the binary operations once, on the first access to any of their properties.
        /// </summary>
        void __Binary()
        {
            // The flag is set only after the checks pass, so a failing check leads to rebinding on
            // the next access.
            if (__Binary_checked) { return; }
            _Add = NumericCalculator.ToBinaryFunc<T>(this, FundamentalFunction.Add);
            _Subtract = NumericCalculator.ToBinaryFunc<T>(this, FundamentalFunction.Subtract);
            _Multiply = NumericCalculator.ToBinaryFunc<T>(this, FundamentalFunction.Multiply);
            _Divide = NumericCalculator.ToBinaryFunc<T>(this, FundamentalFunction.Divide);
            _Modulo = NumericCalculator.ToBinaryFunc<T>(this, FundamentalFunction.Modulo);
            _Power = NumericCalculator.ToBinaryFunc<T>(this, FundamentalFunction.Power);
            _Log = NumericCalculator.ToBinaryFunc<T>(this, FundamentalFunction.Log);
            _And = NumericCalculator.ToBinaryFunc<T>(this, FundamentalFunction.And);
            _Or = NumericCalculator.ToBinaryFunc<T>(this, FundamentalFunction.Or);
            _ExclusiveOr = NumericCalculator.ToBinaryFunc<T>(this, FundamentalFunction.ExclusiveOr);
            // AndAlso and OrElse return bool, so they are bound through the boolean variant.
            _AndAlso = NumericCalculator.ToBinaryBooleanFunc<T>(this, FundamentalFunction.AndAlso);
            _OrElse = NumericCalculator.ToBinaryBooleanFunc<T>(this, FundamentalFunction.OrElse);
            // The shift and integer-power operations take an int right-hand side, so they are
            // bound through the integer variant.
            _LeftShift = NumericCalculator.ToBinaryIntegerFunc<T>(this, FundamentalFunction.LeftShift);
            _RightShift = NumericCalculator.ToBinaryIntegerFunc<T>(this, FundamentalFunction.RightShift);
            _Pow = NumericCalculator.ToBinaryIntegerFunc<T>(this, FundamentalFunction.Pow);
            // All fifteen binary operations can be replaced here, after the defaults are bound.
            SetFunc(
            ref _Add, ref _Subtract, ref _Multiply, ref _Divide, ref _Modulo, ref _Power, ref _Log,
            ref _And, ref _Or, ref _ExclusiveOr, ref _AndAlso, ref _OrElse, ref _LeftShift, ref _RightShift, ref _Pow);
            // The static check covers all fifteen binary operations, including any that the hook
            // replaced.
            CheckDelegate(_Add, _Subtract, _Multiply, _Divide, _Modulo, _Power, _Log,
            _And, _Or, _ExclusiveOr, _AndAlso, _OrElse, _LeftShift, _RightShift, _Pow);
            __Binary_checked = true;
        }
        bool __Binary_checked;
        /// <summary>
        /// inherit.
        /// パラメータの値を指定された関数で上書きします （継承先は基底クラスの呼出しを忘れないようにしてください）。
        /// </summary>
        protected virtual void SetFunc(
            ref Func<T, T, T> add, ref Func<T, T, T> subtract, ref Func<T, T, T> multiply, ref Func<T, T, T> divide, ref Func<T, T, T> modulo,
            ref Func<T, T, T> power, ref Func<T, T, T> log, ref Func<T, T, T> and, ref Func<T, T, T> or, ref Func<T, T, T> exclusiveOr,
            ref Func<T, T, bool> andAlso, ref Func<T, T, bool> orElse, ref Func<T, int, T> leftShift, ref Func<T, int, T> rightShift, ref Func<T, int, T> pow)
            { }
        /// <summary>
        /// Binary Add operation.
        /// 二項演算の加算。
        /// </summary>
        public Func<T, T, T> Add { get { __Binary(); return _Add; } }
        /// <summary>
        /// Binary Subtract operation.
        /// 二項演算の減算。
        /// </summary>
        public Func<T, T, T> Subtract { get { __Binary(); return _Subtract; } }
        /// <summary>
        /// Binary Multiply operation.
        /// 二項演算の乗算。
        /// </summary>
        public Func<T, T, T> Multiply { get { __Binary(); return _Multiply; } }
        /// <summary>
        /// Binary Divide operation.
        /// 二項演算の除算。
        /// </summary>
        public Func<T, T, T> Divide { get { __Binary(); return _Divide; } }
        /// <summary>
        /// Binary Modulo operation.
        /// 二項演算の剰余。
        /// </summary>
        public Func<T, T, T> Modulo { get { __Binary(); return _Modulo; } }
        /// <summary>
        /// The value of the left-hand side is raised to the power of the right-hand side.
        /// 左辺値を右辺値で指定した値でべき上げした値。
        /// </summary>
        public Func<T, T, T> Power { get { __Binary(); return _Power; } }
        /// <summary>
        /// Binary logarithm operation.
        /// 二項演算の対数。
        /// </summary>
        public Func<T, T, T> Log { get { __Binary(); return _Log; } }
        /// <summary>
        /// Binary And operation.
        /// 二項演算の論理積。
        /// </summary>
        public Func<T, T, T> And { get { __Binary(); return _And; } }
        /// <summary>
        /// Binary Or operation.
        /// 二項演算の論理和。
        /// </summary>
        public System.Func<T, T, T> Or { get { __Binary(); return _Or; } }
        /// <summary>
        /// Binary Exclusive Or operation.
        /// 二項演算の排他的論理和。
        /// </summary>
        public Func<T, T, T> ExclusiveOr { get { __Binary(); return _ExclusiveOr; } }
        /// <summary>
        /// Conditional And operator.
        /// 条件付き論理積演算子。
        /// </summary>
        public Func<T, T, bool> AndAlso { get { __Binary(); return _AndAlso; } }
        /// <summary>
        /// Conditional Or operator.
        /// 条件付き論理和演算子。
        /// </summary>
        public Func<T, T, bool> OrElse { get { __Binary(); return _OrElse; } }
        /// <summary>
        /// Logical binary left shift operator
        /// 論理左シフト演算子
        /// </summary>
        public Func<T, int, T> LeftShift { get { __Binary(); return _LeftShift; } }
        /// <summary>
        /// Logical binary right shift operator
        /// 論理右シフト演算子
        /// </summary>
        public Func<T, int, T> RightShift { get { __Binary(); return _RightShift; } }
        /// <summary>
        /// The value of the left-hand side is raised to the power of of the right-hand side as an integer.
        /// 左辺値を右辺値を整数で指定したべきで上げた値。
        /// </summary>
        public Func<T, int, T> Pow { get { __Binary(); return _Pow; } }

        Func<T, T> _UnaryPlus;
        Func<T, T> _Negate;
        Func<T, T> _Not;
        Func<T, T> _OnesComplement;
        Func<T, T> _Reciprocal;
        Func<T, T> _Abs;
        Func<T, T> _Sqrt;
        Func<T, T> _Exp;
        Func<T, T> _Ln;
        Func<T, T> _Increment;
        Func<T, T> _Decrement;

        Func<T, T> _Sin;
        Func<T, T> _Cos;
        Func<T, T> _Tan;
        Func<T, T> _Asin;
        Func<T, T> _Acos;
        Func<T, T> _Atan;
        Func<T, T> _Sinh;
        Func<T, T> _Cosh;
        Func<T, T> _Tanh;

        Func<T, T, T> _Add;
        Func<T, T, T> _Subtract;
        Func<T, T, T> _Multiply;
        Func<T, T, T> _Divide;
        Func<T, T, T> _Modulo;
        Func<T, T, T> _Power;
        Func<T, T, T> _Log;
        Func<T, T, T> _And;
        Func<T, T, T> _Or;
        Func<T, T, T> _ExclusiveOr;
        Func<T, T, bool> _AndAlso;
        Func<T, T, bool> _OrElse;
        Func<T, int, T> _LeftShift;
        Func<T, int, T> _RightShift;
        Func<T, int, T> _Pow;

        /// <summary>
        /// Get a group of functions.
        /// 関数郡を取得します。
        /// </summary>
        /// <param name="useAdd">use the +, -, *, ^.。+, -, *, ^ を使用するか。</param>
        /// <param name="useDiv">use the /, 1/x, ~.。/, 1/x, ~ を使用するか。</param>
        /// <param name="useSin">use the sin, cos, tan, asin, acos, atan.。sin, cos, tan, asin, acos, atan を使用するか。</param>
        /// <param name="useExp">use the Exp, Ln, log.。Exp, Ln, log を使用するか。</param>
        public FunctionsSet GetFunctions(bool useAdd = true, bool useDiv = true, bool useSin = false, bool useExp = false)
        {
            // Building the set runs all three binding groups, so the fields checked below are
            // filled in before they are checked.
            var r = GetFunctionSet();
            // Each flag requires its group of operations to be bound; a missing one makes Checker
            // throw a state error. The default flags need only arithmetic and division.
            if (useAdd)
            {
                Checker.StateTrue(_Negate != null);
                Checker.StateTrue(_Abs != null);
                // Square lives on the cached set, not on this object. It is reachable here only
                // because r is that same cached set.
                Checker.StateTrue(_functions._Square != null);
                Checker.StateTrue(_Add != null);
                Checker.StateTrue(_Subtract != null);
                Checker.StateTrue(_Multiply != null);
                Checker.StateTrue(_Pow != null);
            }
            if (useDiv)
            {
                Checker.StateTrue(_Divide != null);
                Checker.StateTrue(_Reciprocal != null);
                Checker.StateTrue(_Sqrt != null);
            }
            // Only sin, cos, tan and their inverses are required. The hyperbolic functions are
            // never checked.
            if (useSin)
            {
                Checker.StateTrue(_Sin != null); Checker.StateTrue(_Cos != null);
                Checker.StateTrue(_Tan != null); Checker.StateTrue(_Asin != null);
                Checker.StateTrue(_Acos != null); Checker.StateTrue(_Atan != null);
            }
            // Exp, Power, Ln and Log are required together.
            if (useExp)
            {
                Checker.StateTrue(_Exp != null);
                Checker.StateTrue(_Power != null);
                Checker.StateTrue(_Ln != null);
                Checker.StateTrue(_Log != null);
            }
            // The set is returned only after every requested check has passed.
            return r;
        }

        /// <summary>
        /// There is at most one set per instance. It is created lazily by GetFunctionSet.
        /// </summary>
        FunctionsSet _functions;

        /// <summary>
        /// The set is cached per instance, so replacing Info through InformationItemSet produces a
        /// new set.
        /// </summary>
        internal FunctionsSet GetFunctionSet() { if (_functions == null) { _functions = new FunctionsSet(this); } return _functions; }

        /// <summary>
        /// Protected, so instances come only from subclasses, through InformationItemSet's new()
        /// constraint.
        /// </summary>
        protected OperationInfo()
        {
        }

        ///<summary>
        /// A set of functions for calculation.
        /// 計算のための関数集合です。
        ///</summary>
        public sealed class FunctionsSet : PelsaVan.ComponentModel.PelsaVanCore.NonElement,
            IComparer<T>,
            IEqualityComparer<T>
        {
            /// <summary>
            /// Never null; the constructor enforces this.
            /// </summary>
            readonly OperationInfo<T> _info;

            /// <summary>
            /// These delegates are bound without the info object, so SetFunc cannot replace them.
            /// </summary>
            internal readonly System.Func<T, T> _Default;
            internal readonly System.Func<T, T> _Zero;
            internal readonly System.Func<T, T> _One;

            internal readonly System.Func<T, T> _Square;
            internal readonly System.Func<T, T> _ErrorToZero;
            internal readonly System.Func<T, T> _Real;
            internal readonly System.Func<T, T> _Imaginary;
            internal readonly System.Func<T, T> _Magnitude;
            internal readonly System.Func<T, T> _Phase;
            internal readonly System.Func<T, T> _Conjugate;

            internal readonly System.Func<T, T, T> _Coalesce;
            internal readonly System.Func<T, T, bool> _Equal;
            internal readonly System.Func<T, T, bool> _NotEqual;
            internal readonly System.Func<T, T, bool> _GreaterThanOrEqual;
            internal readonly System.Func<T, T, bool> _GreaterThan;
            internal readonly System.Func<T, T, bool> _LessThan;
            internal readonly System.Func<T, T, bool> _LessThanOrEqual;

            /// <summary>
            /// Information of T type operation.
            /// T 型に対するオペレーションの情報。
            /// </summary>
            public OperationInfo<T> Info { get { return _info; } }

            /// <summary>
            /// Invalid value.
            /// 無効な値。
            /// </summary>
            public T Invalid { get { return nul; } }
            /// <summary>
            /// Zero
            /// ゼロ
            /// </summary>
            public T Zero { get { return x0; } }
            /// <summary>
            /// One
            /// イチ
            /// </summary>
            public T One { get { return p1; } }
            /// <summary>
            /// Two
            /// ニ
            /// </summary>
            public T Two { get { return p2; } }
            /// <summary>
            /// Minus one.
            /// マイナス一
            /// </summary>
            public T MinusOne { get { return n1; } }
            /// <summary>
            /// Minus two.
            /// マイナス二
            /// </summary>
            public T MinusTwo { get { return n2; } }

            /// <summary>
            /// Public readonly fields give hot loops the constants without a property call. They
            /// are fixed at construction and do not change if the info's conversions would later
            /// give something else.
            /// </summary>
            public readonly T nul;
            public readonly T x0;
            public readonly T p1;
            public readonly T p2;
            public readonly T n1;
            public readonly T n2;

            public override string ToString() { return ToTypeString(); }

            /// <summary>
            /// The three binding groups must run first: the short-named calls below read the info's
            /// private fields directly, and those fields would be null without this step.
            /// </summary>
            internal FunctionsSet(OperationInfo<T> info)
            {
                // A null info is rejected before any binding starts.
                _info = Checker.ShouldNotBeNull(info);
                _info.__UnaryF();
                _info.__UnaryT();
                _info.__Binary();
                // With the base-class conversions all six constants are default(T), so Zero, One
                // and MinusOne compare equal.
                nul = _info.ConstInvalid();
                x0 = _info.ConstInt(0);
                p1 = _info.ConstInt(1);
                p2 = _info.ConstInt(2);
                n1 = _info.ConstInt(-1);
                n2 = _info.ConstInt(-2);
                // These operations depend only on T, not on the info object.
                _Default = NumericCalculator.ToUnaryFunc<T>(FundamentalFunction.Default);
                _Zero = NumericCalculator.ToUnaryFunc<T>(FundamentalFunction.Zero);
                _One = NumericCalculator.ToUnaryFunc<T>(FundamentalFunction.One);
                _ErrorToZero = NumericCalculator.ToUnaryFunc<T>(FundamentalFunction.ErrorToZero);
                _Square = NumericCalculator.ToUnaryFunc<T>(FundamentalFunction.Square);
                _Real = NumericCalculator.ToUnaryFunc<T>(FundamentalFunction.Real);
                _Imaginary = NumericCalculator.ToUnaryFunc<T>(FundamentalFunction.Imaginary);
                _Magnitude = NumericCalculator.ToUnaryFunc<T>(FundamentalFunction.Magnitude);
                _Phase = NumericCalculator.ToUnaryFunc<T>(FundamentalFunction.Phase);
                _Conjugate = NumericCalculator.ToUnaryFunc<T>(FundamentalFunction.Conjugate);
                _Coalesce = NumericCalculator.ToBinaryFunc<T>(FundamentalFunction.Coalesce);
                _Equal = NumericCalculator.ToBinaryBooleanFunc<T>(FundamentalFunction.Equal);
                _NotEqual = NumericCalculator.ToBinaryBooleanFunc<T>(FundamentalFunction.NotEqual);
                _GreaterThanOrEqual = NumericCalculator.ToBinaryBooleanFunc<T>(FundamentalFunction.GreaterThanOrEqual);
                _GreaterThan = NumericCalculator.ToBinaryBooleanFunc<T>(FundamentalFunction.GreaterThan);
                _LessThan = NumericCalculator.ToBinaryBooleanFunc<T>(FundamentalFunction.LessThan);
                _LessThanOrEqual = NumericCalculator.ToBinaryBooleanFunc<T>(FundamentalFunction.LessThanOrEqual);
            }

            /// <summary>
            /// The value of calculation target.
            /// 計算対象の値。
            /// </summary>
            public T cast(int value) { return _info.ConstInt(value); }
            /// <summary>
            /// The value of calculation target.
            /// 計算対象の値。
            /// </summary>
            public T cast(double value) { return _info.ConstReal(value); }
            /// <summary>
            /// Unary minus operation.
            /// 単項マイナス演算。
            /// </summary>
            public T n(T value) { return _info._Negate(value); }
            /// <summary>
            /// Take the absolute value.
            /// 絶対値をとる演算。
            /// </summary>
            public T abs(T value) { return _info._Abs(value); }
            /// <summary>
            /// Square the value.
            /// 値の平方演算。
            /// </summary>
            public T mul2(T value) { return _Square(value); }
            /// <summary>
            /// Add of binary operation.
            /// 二項演算の加算。
            /// </summary>
            public T add(T a, T b) { return _info._Add(a, b); }
            /// <summary>
            /// Subtract of binary operation.
            /// 二項演算の減算。
            /// </summary>
            public T sub(T a, T b) { return _info._Subtract(a, b); }
            /// <summary>
            /// Multiply of binary operation.
            /// 二項演算の乗算。
            /// </summary>
            public T mul(T a, T b) { return _info._Multiply(a, b); }
            /// <summary>
            /// Pow of binary operation.
            /// 二項演算のべき乗算。
            /// </summary>
            public T pow(T a, int b) { return _info._Pow(a, b); }
            /// <summary>
            /// Inverse operation.
            /// 逆数演算。
            /// </summary>
            public T inv(T value) { return _info._Reciprocal(value); }
            /// <summary>
            /// Divides of binary operation.
            /// 二項演算の除算。
            /// </summary>
            public T div(T a, T b) { return _info._Divide(a, b); }
            /// <summary>
            /// Square root operation.
            /// 平方根演算。
            /// </summary>
            public T sqrt(T value) { return _info._Sqrt(value); }
            /// <summary>
            /// Sine operation.
            /// サイン算出。
            /// </summary>
            public T sin(T value) { return _info._Sin(value); }
            /// <summary>
            /// Cose operation.
            /// コサイン算出。
            /// </summary>
            public T cos(T value) { return _info._Cos(value); }
            /// <summary>
            /// Tangent operation.
            /// タンジェント算出。
            /// </summary>
            public T tan(T value) { return _info._Tan(value); }
            /// <summary>
            /// Reverse sine operation (arc sine).
            /// 逆サイン算出。
            /// </summary>
            public T asin(T value) { return _info._Asin(value); }
            /// <summary>
            /// Reverse cosine operation.
            /// 逆コサイン算出。
            /// </summary>
            public T acos(T value) { return _info._Acos(value); }
            /// <summary>
            /// Reverse tangent operation.
            /// 逆タンジェント算出。
            /// </summary>
            public T atan(T value) { return _info._Atan(value); }
            /// <summary>
            /// Exptonential operation.
            /// 指数関数。
            /// </summary>
            public T exp(T value) { return _info._Exp(value); }
            /// <summary>
            /// Power operation.
            /// べき乗。
            /// </summary>
            public T powd(T a, T b) { return _info._Power(a, b); }
            /// <summary>
            /// Log operation.
            /// 自然対数。
            /// </summary>
            public T ln(T value) { return _info._Ln(value); }
            /// <summary>
            /// Take log of base value.
            /// 基数 value の対数をとる演算。
            /// </summary>
            public T log(T a, T b) { return _info._Log(a, b); }

            /// <summary>
            /// Forwarding keeps this set's ordering the same as the info's, including the base
            /// class's ordering by text.
            /// </summary>
            public int Compare(T x, T y) { return _info.Compare(x,y); }
            /// <summary>
            /// Forwards to the info's Equals, so this set's equality matches the info's.
            /// </summary>
            public bool Equals(T x, T y) { return _info.Equals(x,y); }
            /// <summary>
            /// Forwarding keeps hashes consistent with the info's Equals.
            /// </summary>
            public int GetHashCode(T obj) { return _info.GetHashCode(obj); }

            /// <summary>
            /// Default value
            /// 既定値
            /// </summary>
            public Func<T, T> ToDefault { get { return _Default; } }

            /// <summary>
            /// Zero
            /// ゼロ
            /// </summary>
            public Func<T, T> ToZero { get { return _Zero; } }

            /// <summary>
            /// Unit
            /// 単位
            /// </summary>
            public Func<T, T> ToOne { get { return _One; } }

            /// <summary>
            /// Unary Plus
            /// 単項プラス
            /// </summary>
            public Func<T, T> UnaryPlus { get { return _info.UnaryPlus; } }

            /// <summary>
            /// Unary Negate
            /// 単項マイナス
            /// </summary>
            public Func<T, T> Negate { get { return _info.Negate; } }

            /// <summary>
            /// Unary NOT
            /// 単項論理否定
            /// </summary>
            public Func<T, T> Not { get { return _info.Not; } }

            /// <summary>
            /// Unary One's complement
            /// 単項一の補数
            /// </summary>
            public Func<T, T> OnesComplement { get { return _info.OnesComplement; } }

            /// <summary>
            /// Unary Reciprocal function
            /// 単項逆数
            /// </summary>
            public Func<T, T> Reciprocal { get { return _info.Reciprocal; } }

            /// <summary>
            /// Unary abs function
            /// 単項絶対値
            /// </summary>
            public Func<T, T> Absolute { get { return _info.Abs; } }

            /// <summary>
            /// Unary Squared function
            /// 単項２乗
            /// </summary>
            public Func<T, T> Square { get { return _Square; } }

            /// <summary>
            /// Unary Square root function
            /// 単項平方根
            /// </summary>
            public Func<T, T> SquareRoot { get { return _info.Sqrt; } }

            /// <summary>
            /// Unary Exponetial function
            /// 単項指数
            /// </summary>
            public Func<T, T> Exponent { get { return _info.Exp; } }

            /// <summary>
            /// Unary Natural logarithm
            /// 単項自然対数
            /// </summary>
            public Func<T, T> NaturalLogarithm { get { return _info.Ln; } }

            /// <summary>
            /// increment value
            /// 加算１
            /// </summary>
            public System.Func<T, T> Increment { get { return _info.Increment; } }

            /// <summary>
            /// decrement value
            /// 減算１
            /// </summary>
            public System.Func<T, T> Decrement { get { return _info.Decrement; } }

            /// <summary>
            /// Function that returns zero if between the error value value
            /// エラー値 value の間はゼロを返す関数
            /// </summary>
            public System.Func<T, T> ErrorToZero { get { return _ErrorToZero; } }

            /// <summary>
            /// Unary Sine function
            /// 単項正弦
            /// </summary>
            public Func<T, T> Sine { get { return _info.Sin; } }

            /// <summary>
            /// Unary Cosine function
            /// 単項余弦
            /// </summary>
            public Func<T, T> Cosine { get { return _info.Cos; } }

            /// <summary>
            /// Unary Tangent function
            /// 単項正接
            /// タンジェント関数
            /// </summary>
            public Func<T, T> Tangent { get { return _info.Tan; } }

            /// <summary>
            /// Unary Sine arc function
            /// 単項逆正弦
            /// </summary>
            public Func<T, T> ArcSine { get { return _info.Asin; } }

            /// <summary>
            /// Unary Cosine arc function
            /// 単項逆余弦
            /// </summary>
            public Func<T, T> ArcCosine { get { return _info.Acos; } }

            /// <summary>
            /// Unary Tangent arc function
            /// 単項逆正接
            /// </summary>
            public Func<T, T> ArcTangent { get { return _info.Atan; } }

            /// <summary>
            /// Unary Sine function of hyperbolic
            /// 単項双曲線正弦
            /// </summary>
            public Func<T, T> HyboricSine { get { return _info.Sinh; } }

            /// <summary>
            /// Unary Cosine function of hyperbolic
            /// 単項双曲線余弦
            /// </summary>
            public Func<T, T> HyboricCosine { get { return _info.Cosh; } }

            /// <summary>
            /// Unary Tangent function of hyperbolic
            /// 単項双曲線正接
            /// </summary>
            public Func<T, T> HyboricTangent { get { return _info.Tanh; } }

            /// <summary>
            /// Unary Real part extraction function
            /// 単項実部抽出
            /// </summary>
            public Func<T, T> Real { get { return _Real; } }

            /// <summary>
            /// Unary Imaginary part extraction function
            /// 単項虚部抽出
            /// </summary>
            public Func<T, T> Imaginary { get { return _Imaginary; } }

            /// <summary>
            /// Unary Magnitude extraction function
            /// 単項大きさ抽出
            /// </summary>
            public Func<T, T> Magnitude { get { return _Magnitude; } }

            /// <summary>
            /// Unary Phase extraction function
            /// 単項位相角抽出
            /// </summary>
            public Func<T, T> Phase { get { return _Phase; } }

            /// <summary>
            /// Unary Conjugate extraction function
            /// 単項複素共役抽出
            /// </summary>
            public Func<T, T> Conjugate { get { return _Conjugate; } }

            /// <summary>
            /// Binary of the addition
            /// 二項の加算
            /// </summary>
            public Func<T, T, T> AddFunc { get { return _info.Add; } }

            /// <summary>
            /// Binary subtraction operation.
            /// 二項の減算。
            /// </summary>
            public Func<T, T, T> Subtract { get { return _info.Subtract; } }

            /// <summary>
            /// Binary multiplication operation.
            /// 二項の乗算。
            /// </summary>
            public Func<T, T, T> Multiply { get { return _info.Multiply; } }

            /// <summary>
            /// Binary division operation.
            /// 二項の除算。
            /// </summary>
            public Func<T, T, T> Divide { get { return _info.Divide; } }

            /// <summary>
            /// Binary modulo operation.
            /// 二項の剰余。
            /// </summary>
            public Func<T, T, T> Modulo { get { return _info.Modulo; } }

            /// <summary>
            /// Binary power operation.
            /// 二項のべき算。
            /// </summary>
            public Func<T, T, T> Power { get { return _info.Power; } }

            /// <summary>
            /// Binary logarithm operation.
            /// 二項の対数。
            /// </summary>
            public Func<T, T, T> Logarithm { get { return _info.Log; } }

            /// <summary>
            /// Binary And operation.
            /// 二項の論理積演算。
            /// </summary>
            public Func<T, T, T> And { get { return _info.And; } }

            /// <summary>
            /// Binary Or operation.
            /// 二項の論理和演算。
            /// </summary>
            public Func<T, T, T> Or { get { return _info.Or; } }

            /// <summary>
            /// Binary exclusive Or operation.
            /// 二項の排他的論理和演算。
            /// </summary>
            public Func<T, T, T> ExclusiveOr { get { return _info.ExclusiveOr; } }

            /// <summary>
            /// Binary Coalesce operation.
            /// 二項の結合演算。
            /// </summary>
            public Func<T, T, T> Coalesce { get { return _Coalesce; } }

            /// <summary>
            /// Binary equal operation.
            /// 二項の等価演算。
            /// </summary>
            public Func<T, T, bool> Equal { get { return _Equal; } }

            /// <summary>
            /// Binary not equal operation.
            /// 二項の非等価（『不等を検査』）演算。
            /// </summary>
            public Func<T, T, bool> NotEqual { get { return _NotEqual; } }

            /// <summary>
            /// Binary greater than equal operation.
            /// 二項の以上演算。
            /// </summary>
            public Func<T, T, bool> GreaterThanOrEqual { get { return _GreaterThanOrEqual; } }

            /// <summary>
            /// Binary greater than operation.
            /// 二項の超過演算。
            /// </summary>
            public Func<T, T, bool> GreaterThan { get { return _GreaterThan; } }

            /// <summary>
            /// Binary less than operation.
            /// 二項の未満演算。
            /// </summary>
            public Func<T, T, bool> LessThan { get { return _LessThan; } }

            /// <summary>
            /// Binary less than equal operation.
            /// 二項の以下演算。
            /// </summary>
            public Func<T, T, bool> LessThanOrEqual { get { return _LessThanOrEqual; } }

            /// <summary>
            /// Binary AndAlso operation.
            /// 二項の条件付き And 演算。
            /// </summary>
            public Func<T, T, bool> AndAlso { get { return _info.AndAlso; } }

            /// <summary>
            /// Binary OrElse operation.
            /// 二項の条件付き Or 演算。
            /// </summary>
            public Func<T, T, bool> OrElse { get { return _info.OrElse; } }

            /// <summary>
            /// Binary bitshift left operation.
            /// 二項の、左への論理シフト演算。
            /// </summary>
            public Func<T, int, T> LeftShift { get { return _info.LeftShift; } }

            /// <summary>
            /// Binary bitshift right operation.
            /// 二項の、右への論理シフト演算。
            /// </summary>
            public Func<T, int, T> RightShift { get { return _info.RightShift; } }

            /// <summary>
            /// Binary power integer operation.
            /// 二項の、整数部べき演算。
            /// </summary>
            public Func<T, int, T> PoweredByInteger { get { return _info.Pow; } }
        }
    }
}
