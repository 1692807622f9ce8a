/*
 * Holds an angle in degrees, normalized on construction into the range above -180 and up to 180,
 * and offers radian conversion, a degree-minute-second breakdown and text formatting. Every
 * arithmetic operator and conversion goes back through the constructor, so results wrap: 170 + 20
 * gives -170. Equality, ordering and hashing all use the normalized value, so 190 and -170 are
 * equal. The breakdown properties work on the absolute value rounded to thousandths of an arc
 * second, while the sign is kept apart in IsMinus.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

using PelsaVan.Numerics;
using S = PelsaVan.Text.StaticStringBuilder;

namespace PelsaVan.Drawing
{
    [Serializable]
    public struct AngleDegree
        : INumeric<AngleDegree>
        , IComparable<AngleDegree>
        , IEquatable<AngleDegree>
    {
        public const double FullRotateDegree = 360;

        public const double HalfRotateDegree = 180;

        /// <summary>180°</summary>
        public const double MaxDegree = HalfRotateDegree;

        /// <summary>-180°</summary>
        public const double MinDegree = -HalfRotateDegree;

        /// <summary>
        /// Normalized degrees and the only state; every member reads it. The default struct value
        /// holds 0.
        /// </summary>
        private double _deg;

        /// <summary>
        /// Hides the static Object members from editor listings; they behave exactly as the Object
        /// versions.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
            => Object.Equals(objA, objB);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
            => Object.ReferenceEquals(objA, objB);

        /// <summary>
        /// Values outside (-180, 180] are shifted by 180, reduced modulo 360 with Floor, and
        /// shifted back. Example: 190 → 370 → 1.0278 → 0.0278 → 10 → -170. NaN fails both
        /// comparisons and is kept; an infinity becomes NaN through the Floor subtraction.
        /// </summary>
        public AngleDegree(double degree)
        {
            if (degree <= MinDegree || MaxDegree < degree)
            {
                degree += MaxDegree;
                degree /= FullRotateDegree;
                degree -= Math.Floor(degree);
                degree *= FullRotateDegree;
                degree -= MaxDegree;
                // Inputs such as -180 or 540 come out as -180 and are moved to 180, so the lower
                // bound stays open.
                if (degree <= MinDegree)
                    degree = MaxDegree;
            }

            _deg = degree;
        }

        /// <summary>
        /// Converts with degrees = radians × 180 / π and then normalizes; the instance it is called
        /// on is not read.
        /// </summary>
        public AngleDegree FromRadian(double radian)
            => (AngleDegree)(radian * MaxDegree / Math.PI);

        public bool IsNaN
            => Double.IsNaN(_deg) || Double.IsInfinity(_deg);

        public double TotalDegree => _deg;

        public double TotalMinute => _deg * 60;

        public double TotalSecond => _deg * 60 * 60;

        public bool IsMinus => _deg < 0;

        /// <summary>
        /// Absolute angle in thousandths of an arc second, rounded; at most 180 × 3,600,000 =
        /// 648,000,000, which fits in int. Example: 12.5° gives 45,000,000, so Degree 12, Minute
        /// 30, Second 0 and MiliSecond 0.
        /// </summary>
        private int TotalMiliSecondInt
            => (int)Math.Round(Math.Abs(_deg) * 60 * 60 * 1000);

        public int Degree => TotalMiliSecondInt / 1000 / 60 / 60;

        public int Minute => TotalMiliSecondInt / 1000 / 60 % 60;

        public int Second => TotalMiliSecondInt / 1000 % 60;

        public int MiliSecond => TotalMiliSecondInt % 1000;

        public double ToRadian => _deg * Math.PI / MaxDegree;

        public override string ToString()
            => ToString(false);

        public string ToString(bool longExpression = false, Text.NumberFormat format = null
            , char deg = '˙', char min = '\'', char sec = '"')
        {
            format = format ?? Text.NumberFormats.DefaultInt;

            // NaN and infinite angles print only the format's NaN symbol.
            if (IsNaN) return format.Format.NaNSymbol;

            //  変数の読込み
            int idegree = Degree;
            int imin = Minute;
            int isec = Second;
            int imsec = MiliSecond;

            // The short form marks units to drop with -1: leading zero units first, then trailing
            // zero units from milliseconds upward. Examples: 0.5° prints 30', 12° prints 12˙, 0°
            // drops everything and then restores the degree as 0˙, and 0.0001° (360 ms) restores
            // the seconds as 0, so it prints 0, the decimal separator, 360 and the seconds sign.
            if (!longExpression)
            {
                // 上位の単位が全て0の場合は削除する
                // ここまで来る場合、imsec は単位として省略することはできないので -1 にならない。
                if (idegree == 0)
                {
                    idegree = -1;
                    if (imin == 0)
                    {
                        imin = -1;
                        if (isec == 0)
                            isec = -1;
                    }
                }

                // 下位の単位が省略可能(0)の場合は、上位から -1 になって省略できるか検証する。
                if (imsec == 0)
                {
                    imsec = -1;
                    if (isec == 0)
                    {
                        isec = -1;
                        if (imin == 0)
                            imin = -1;
                    }
                    else if (isec == -1)
                    {
                        // Every unit was dropped, so the angle is zero; the degree comes back so
                        // that 0˙ is printed.
                        idegree = 0;
                    }
                }
                else if (isec == -1)
                {
                    // Milliseconds remain but the seconds were dropped as leading zeros; they
                    // return as 0 to carry the decimal part.
                    isec = 0;
                }
            }

            //  文字列を作ります
            StringBuilder sb = S.Take(32).Append(IsMinus ? format.Format.NegativeSign : longExpression ? " " : "");
            bool isPossilbeValue = false;

            //  角度
            if (0 <= idegree)
            {
                sb.Append(idegree.ToString());
                sb.Append(deg);
                isPossilbeValue = true;
            }

            //  分
            if (0 <= imin)
            {
                // Minutes and seconds get two digits only after a higher unit has been written; a
                // leading unit prints without padding.
                sb.Append(imin.ToString(isPossilbeValue ? "D2" : "G"));
                sb.Append(min);
                isPossilbeValue = true;
            }

            //  秒
            if (0 <= isec)
            {
                sb.Append(isec.ToString(isPossilbeValue ? "D2" : "G"));

                // Milliseconds appear only inside the seconds unit, after the format's decimal
                // separator and as three digits.
                if (0 <= imsec)
                {
                    sb.Append(format.Format.NumberDecimalSeparator);
                    sb.Append(imsec.ToString("D3"));
                }

                sb.Append(sec);
            }

            return S.ReturnString(sb);
        }

        public static bool operator ==(AngleDegree left, AngleDegree right)
            => left.Equals(right);

        public static bool operator !=(AngleDegree left, AngleDegree right)
            => !left.Equals(right);

        public static bool operator >(AngleDegree left, AngleDegree right)
            => left.CompareTo(right) > 0;

        public static bool operator >=(AngleDegree left, AngleDegree right)
            => left.CompareTo(right) >= 0;

        public static bool operator <=(AngleDegree left, AngleDegree right)
            => left.CompareTo(right) <= 0;

        public static bool operator <(AngleDegree left, AngleDegree right)
            => left.CompareTo(right) < 0;

        public static implicit operator AngleDegree(double degree)
            => new AngleDegree(degree);

        /// <summary>
        /// Compares the normalized degrees, so 179 is greater than -179 even though they are 2°
        /// apart on the circle.
        /// </summary>
        public int CompareTo(AngleDegree other)
            => TotalDegree.CompareTo(other.TotalDegree);

        public bool Equals(AngleDegree other)
            => TotalDegree.Equals(other.TotalDegree);

        public override bool Equals(object obj)
            => obj is AngleDegree && this.Equals((AngleDegree)obj);

        public override int GetHashCode()
            => TotalDegree.GetHashCode();

        public static AngleDegree operator +(AngleDegree one) => one;

        public static AngleDegree operator -(AngleDegree one) => one.ToMinus();

        public static AngleDegree operator +(AngleDegree left, AngleDegree right)
            => left.Add(right);

        public static AngleDegree operator -(AngleDegree left, AngleDegree right)
            => left.Add(right.ToMinus());

        /// <summary>
        /// Scaling renormalizes: 100 × 2 = 200 becomes -160.
        /// </summary>
        public static AngleDegree operator *(AngleDegree left, double right)
            => (AngleDegree)(left.TotalDegree * right);

        public static AngleDegree operator /(AngleDegree left, double right)
            => (AngleDegree)(left.TotalDegree / right);

        public AngleDegree Add(AngleDegree value)
            => (AngleDegree)(TotalDegree + value.TotalDegree);

        public AngleDegree ToMinus()
            => (AngleDegree)(-TotalDegree);

        public AngleDegree Abs()
            => (AngleDegree)Math.Abs(TotalDegree);

        AngleDegree INumeric<AngleDegree>.Cast => this;

        AngleDegree INumeric<AngleDegree>.Multiply(AngleDegree value)
            => (AngleDegree)(TotalDegree * value.TotalDegree);

        /// <summary>
        /// A zero angle gives an infinite quotient, which the constructor turns into NaN.
        /// </summary>
        AngleDegree INumeric<AngleDegree>.ToInverse()
            => (AngleDegree)(1.0 / TotalDegree);
    }
}
