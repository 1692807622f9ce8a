/*
 * Turns runtime values into C# source text that, compiled, yields the same value, and returns null
 * for types it cannot express. The public Literalize dispatches on the value's runtime type. Enums
 * become member access expressions. Numbers, chars, bools and strings go to typed private
 * overloads that add suffixes, casts, hex forms or escapes. DateTime and TimeSpan become
 * constructor calls through GetConstructorLiteral, which literalizes each argument recursively.
 * IsLiteralizable lists the types these paths handle, and a nullable type counts when its
 * underlying type does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Globalization;

using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// C#のコードとして表すことができる値を扱うクラスです。
    /// </summary>
    public class ClrCodeLiteralizer : PelsaVan.ComponentModel.PelsaVanCore.NonElement
    {
        /// <summary>
        /// Nullable types recurse on their underlying type, so int? is accepted because int is.
        /// </summary>
        public virtual bool IsLiteralizable(Type type)
        {
            return type.IsPrimitive ||
               type == typeof(string) ||
               type == typeof(decimal) ||
               type == typeof(DateTime) ||
               type == typeof(TimeSpan) ||
               type.IsEnum ||
               Nullable.GetUnderlyingType(type).Cache().IfNotNull(inner => IsLiteralizable(inner), false);
        }

        /// <summary>
        /// 指定した値を表すトークンを取得します。
        /// </summary>
        /// <param name="value">表現する値。</param>
        /// <param name="toTypeString">型を文字列に変換するメソッド。</param>
        /// <returns>指定した値を表現するトークン。</returns>
        public virtual string Literalize(object value, Func<Type, string> toTypeString = null)
        {
            if(value == null) return "null";
            // The default formatter writes type names with their namespace, so the output does not
            // depend on using directives.
            toTypeString = toTypeString ?? (t => t.ToTypeString(TypeStringFormats.WithNamespace, null));

            var type = value.GetType();

            if(type.IsEnum)
            {
                var cname = toTypeString(type) + ".";
                // A flags value such as "A, B" loses its spaces to "A,B", then each comma becomes
                // " | " plus the type prefix, giving T.A | T.B.
                return cname + value.ToString().Replace(" ", "").Replace(",", " | " + cname);
            }

            var inner_type = Nullable.GetUnderlyingType(type);
            if(inner_type != null)
            {
                // Calls GetValueOrDefault, resolved for the underlying type, and literalizes its
                // result.
                var method_get_ValueOrDefault = ModuleInfo.GetMethod(() => ((Nullable<int>)null).GetValueOrDefault()).ChangeGenerics(inner_type);
                return Literalize(method_get_ValueOrDefault.Invoke(value, null), toTypeString);

            }
            if(type == typeof(decimal)) return Literalize((decimal)value);
            if(type == typeof(double)) return Literalize((double)value);
            if(type == typeof(float)) return Literalize((float)value);
            if(type == typeof(long)) return Literalize((long)value);
            if(type == typeof(int)) return Literalize((int)value);
            if(type == typeof(short)) return Literalize((short)value);
            if(type == typeof(string)) return Literalize(value.ToString());
            if(type == typeof(char)) return Literalize((char)value);
            if(type == typeof(byte)) return Literalize((byte)value);
            if(type == typeof(bool)) return Literalize((bool)value);
            if(type == typeof(ulong)) return Literalize((ulong)value);
            if(type == typeof(uint)) return Literalize((uint)value);
            if(type == typeof(ushort)) return Literalize((ushort)value);
            if(type == typeof(sbyte)) return Literalize((sbyte)value);
            if(type == typeof(DateTime))
            {
                var v = (DateTime)value;
                return GetConstructorLiteral(type, toTypeString, ConstructorArguments(v).ToArray());
            }
            if(type == typeof(TimeSpan))
            {
                var v = (TimeSpan)value;
                return GetConstructorLiteral(type, toTypeString, ConstructorArguments(v).ToArray());
            }

            // Types without a branch here produce null rather than a literal.
            return null;
        }
        private static string GetUnicodeLiteral(char c)
        {
            return "\\u" + ((int)c).ToString("X4");
        }
        private static string Literalize(bool value)
        {
            return value ? "true" : "false";
        }
        private static string Literalize(byte value)
        {
            return "(byte)(0x" + value.ToString("X2") + ")";
        }
        private static string Literalize(char value)
        {
            var name = value.ToString();
            switch(value)
            {
                case (char)8: name = @"\b"; break;
                case (char)13: name = @"\r"; break;
                case (char)10: name = @"\n"; break;
                case (char)9: name = @"\t"; break;
                case (char)92: name = @"\\"; break;
                case (char)39: name = @"\'"; break;
                default: if(char.IsControl(value)) name = GetUnicodeLiteral(value); break;
            }
            return "'" + name + "'";
        }
        private static string Literalize(string text)
        {
            var builder = new StringBuilder(text);

            // Text with no control character and no double quote is written as a verbatim @"..."
            // string, where backslashes need no escaping.
            if(text.Any(char.IsControl) || text.Contains("\""))
            {
                // Backslashes must be doubled first; doing it after the other replacements would
                // double the backslashes those replacements insert.
                builder.Replace(@"\", @"\\");
                builder.Replace("\b", @"\b");
                builder.Replace("\r", @"\r");
                builder.Replace("\n", @"\n");
                builder.Replace("\t", @"\t");

                text = builder.ToString();

                foreach(var c in text.Where(char.IsControl).Distinct())
                {
                    builder.Replace(c.ToString(), GetUnicodeLiteral(c));
                }
                builder.Replace("\"", @"\""");
                builder.Insert(0, "\"");
            }
            else builder.Insert(0, "@\"");

            return builder.Append("\"").ToString();
        }
        private static string Literalize(short value)
        {
            return "(short)(" + value.ToString() + ")";
        }
        private static string Literalize(int value)
        {
            return value.ToString();
        }
        private static string Literalize(long value)
        {
            return value.ToString() + "L";
        }
        private static string Literalize(float value)
        {
            // NaN and the infinities have no numeric literal, so they become member references
            // such as the type name plus NaN or PositiveInfinity.
            var tc = LiteralizeToCSharpCode(value, float.IsNaN) ??
                     LiteralizeToCSharpCode(value, float.IsPositiveInfinity) ??
                     LiteralizeToCSharpCode(value, float.IsNegativeInfinity);

            // "R" round-trips the value and the invariant culture keeps '.' as the decimal point.
            return tc ?? value.ToString("R", CultureInfo.InvariantCulture) + "F";
        }
        private static string Literalize(double value)
        {
            var tc = LiteralizeToCSharpCode(value, double.IsNaN) ??
                     LiteralizeToCSharpCode(value, double.IsPositiveInfinity) ??
                     LiteralizeToCSharpCode(value, double.IsNegativeInfinity);

            if(tc != null) return tc;

            // Values close to e or pi are written as the named constants; the test accepts any
            // difference under 1e-6.
            if(CheckLiteralize(value, Math.E)) return "System.Math.E";
            if(CheckLiteralize(value, Math.PI)) return "System.Math.PI";


            var tmp = value.ToString("R", CultureInfo.InvariantCulture);
            // A bare integer form such as 3 becomes 3.0 so that C# reads it as a double and not an
            // int.
            if(!tmp.Contains('.') && !tmp.Contains('E') && !tmp.Contains('e')) tmp += ".0";
            return tmp;
        }
        private static string Literalize(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture) + "M";
        }

        /// <summary>
        /// Walks one rank per recursion level, using indexes as a shared cursor that each level
        /// sets for its own rank; the innermost rank literalizes the elements.
        /// </summary>
        private void Literalize(Array array, int[] indexes, int rank, int lineRank, Func<Type, string> toTypeString, StringBuilder builder)
        {
            Checker.ArgumentNotNull(array, 1, null);
            Checker.ArgumentNotNull(indexes, 1, null);
            Checker.ArgumentNotNull(builder, 1, null);
            Checker.ArgumentTrue(0 <= rank, 1, null);
            Checker.ArgumentTrue(rank < array.Rank, 1, null);

            builder.Append("{", rank < lineRank);

            var length = array.GetLength(rank);
            for(indexes[rank] = 0; indexes[rank] < length; indexes[rank]++)
            {
                if(rank + 1 >= array.Rank)
                {
                    builder.Append(Literalize(array.GetValue(indexes), toTypeString));
                }
                else this.Literalize(array, indexes, rank + 1, lineRank, toTypeString, builder);

                builder.Append(", ", rank < lineRank);
            }
            builder.Append("}");
        }

        private static bool CheckLiteralize(double value, double constValue)
        {
            var t = value - constValue;
            // Squaring the difference avoids Math.Abs: t*t < 1e-12 means |t| < 1e-6.
            return t * t < 1e-12;
        }
        private static string LiteralizeToCSharpCode<T>(T value, Predicate<T> check)
        {
            if(!check(value)) return null;

            // Builds the member name from the predicate's method name minus "Is", so
            // double.IsNegativeInfinity gives NegativeInfinity.
            var typeName = typeof(T).ToTypeString(TypeStringFormats.WithNamespace, null) + "." + check.Method.Name.Replace("Is", "");
            return typeName;
        }

        private static string Literalize(sbyte value)
        {
            return "(sbyte)(" + value.ToString() + ")";
        }
        private static string Literalize(ushort value)
        {
            return "(ushort)(0x" + value.ToString("X4") + ")";
        }
        private static string Literalize(uint value)
        {
            return "0x" + value.ToString("X8") + "U";
        }
        private static string Literalize(ulong value)
        {
            return "0x" + value.ToString("X16") + "UL";
        }

        /// <summary>
        /// Yields 3, 6 or 7 arguments to match DateTime constructors, leaving out the time part
        /// when it is all zero and milliseconds when they are zero.
        /// </summary>
        private static IEnumerable<object> ConstructorArguments(DateTime time)
        {
            yield return time.Year;
            yield return time.Month;
            yield return time.Day;

            if(time.Hour != 0 || time.Minute != 0 || time.Second != 0 || time.Millisecond != 0)
            {
                yield return time.Hour;
                yield return time.Minute;
                yield return time.Second;


                if(time.Millisecond != 0)
                {
                    yield return time.Millisecond;
                }
            }
        }
        private static IEnumerable<object> ConstructorArguments(TimeSpan time)
        {
            // TimeSpan has constructors taking (h, m, s), (d, h, m, s) and (d, h, m, s, ms), so
            // days are also written whenever milliseconds are; 1.5 seconds gives new TimeSpan(0,
            // 0, 0, 1, 500).
            if(time.Days != 0 || time.Milliseconds != 0)
            {
                yield return time.Days;
            }

            yield return time.Hours;
            yield return time.Minutes;
            yield return time.Seconds;

            if(time.Milliseconds != 0)
            {
                yield return time.Milliseconds;
            }

        }

        protected string GetConstructorLiteral(Type type, Func<Type, string> toTypeString, params object[] values)
        {
            Checker.ArgumentNotNull(type, 1, null);
            Checker.ArgumentNotNull(toTypeString, 1, null);
            Checker.ArgumentNotNull(values, 1, null);

            // Each non-null argument must have a literalizable type, since each one is passed back
            // through Literalize.
            Checker.ArgumentTrue(values.All(value => value.Cache().IfNotNull(notnull => IsLiteralizable(notnull.GetType()), true)), 1, null);

            // Arguments are literalized with the same type formatter and joined with ", " inside
            // the constructor call.
            var args = values.Select(value => Literalize(value, toTypeString)).ToSingleString(", ");
            return "new " + toTypeString(type) + "(" + args + ")";
        }

        public override string ToString()
        {
            return ToTypeString();
        }

    }
}
