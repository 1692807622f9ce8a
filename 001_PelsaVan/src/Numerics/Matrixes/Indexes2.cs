using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;

namespace PelsaVan.Numerics.Matrixes {
    /// <summary>
    /// echelon format 内の特定位置の配列を指定する構造体の既定の実装を表す。
    /// </summary>
    /// <remarks>
    /// echelon format は、推移割合表の形式を扱います。
    /// </remarks>
    [SuppressMessage("Microsoft.Naming", "CA1720:識別子に型名が含まれています", MessageId = "int")]
    public partial struct Indexes2: IComparable {
        /// <summary>
        /// This hides the inherited static Equals from IntelliSense.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB) { return Object.Equals(objA, objB); }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB) { return Object.ReferenceEquals(objA, objB); }

        /// <summary> 不正値 を表す構造体のインスタンスを取得する。</summary>
        /// <value>無効な位置を表す構造体のインスタンス。</value>
        public static Indexes2 Invalid { get { return default(Indexes2); } }

        private readonly int _i_inc;
        private readonly int _j_inc;

        /// <summary>インデックスの遷移割合表における通し行目のインデックスを取得する。</summary>
        public int I { get { return _i_inc - 1; } }
        /// <summary>インデックスの遷移割合表における通し列目のインデックスを取得する。</summary>
        public int J { get { return _j_inc - 1; } }

        /// <summary>遷移割合表における通し行/列目のインデックスを使用して、<see cref="Indexes2"/> 構造体の新しいインスタンスを初期化する。</summary>
        /// <param name="i">行のインデックス。</param>
        /// <param name="j">列のインデックス。</param>
        public Indexes2(int i, int j) {
            // Indexes are stored plus one, so default(Indexes2) reads as I = J = −1 and is
            // Invalid. For example, new Indexes2(0, 0) stores 1 and 1.
            _i_inc = i + 1;
            _j_inc = j + 1;
        }

        /// <summary>行列式位置が 不正値 ではないかを調べる。</summary>
        public bool IsValid { get { return I >= 0 && J >= 0; } }

        /// <summary>
        /// 指定した増減値を使用して、<see cref="Indexes2"/> 構造体の新しいインスタンスを初期化する。
        /// </summary>
        /// <param name="di">行のインデックスの増減値。</param>
        /// <param name="dj">列のインデックスの増減値。</param>
        /// <returns>増減したコードを参照する行列式位置の新規の値。</returns>
        public Indexes2 Offset(int di, int dj) {
            // Nothing clamps the result. Offsetting below zero gives an invalid position, and
            // Invalid.Offset(1, 1) gives the valid position [0, 0].
            return new Indexes2(I + di, J + dj);
        }

        /// <summary>
        /// <see cref="Indexes2"/> 構造体の <see cref="Equals(Indexes2)"/> メソッド内ロジックを定義し、演算子作成時の振る舞いを参照する。
        /// </summary>
        /// <param name="other">比較する値。</param>
        /// <returns>等しい場合は真、それ以外は偽。</returns>
        public bool Equals(Indexes2 other) {
            bool result =
                I == other.I
                && J == other.J;
            return result;
        }

        /// <summary>
        /// <see cref="Indexes2"/> 構造体の == 演算子を定義する。
        /// </summary>
        /// <param name="left">最初の == 記号の左側に指定された評価の異なる値。</param>
        /// <param name="right">2番目の == 記号の左側に指定された評価の異なる値。</param>
        /// <returns>等しい場合は真、それ以外は偽。</returns>
        [SuppressMessage("Microsoft.Usage", "CA2225:演算子のオーバーロードには、名前付き代替メソッドが必要です")]
        public static bool operator ==(Indexes2 left, Indexes2 right) {
            return left.Equals(right);
        }
        /// <summary>
        /// <see cref="Indexes2"/> 構造体の != 演算子を定義する。
        /// </summary>
        /// <param name="left">最初の != 記号の左側に指定された評価の異なる値。</param>
        /// <param name="right">2番目の != 記号の左側に指定された評価の異なる値。</param>
        /// <returns>異なる場合は真、それ以外は偽。</returns>
        [SuppressMessage("Microsoft.Usage", "CA2225:演算子のオーバーロードには、名前付き代替メソッドが必要です")]
        public static bool operator !=(Indexes2 left, Indexes2 right) {
            return !left.Equals(right);
        }

        /// <summary>
        /// <see cref="Tuple{int, int}"/> 型から <see cref="Indexes2"/> 構造体への変換を定義する。
        /// </summary>
        /// <param name="pair">変換する座標。</param>
        /// <returns>変換した座標。</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:外部から表示されるすべてのメソッドで、引数の有効性を検査してください")]
        public static implicit operator Indexes2(Tuple<int, int> pair) {
            // A null pair throws when its items are read.
            return new Indexes2(pair.Item1, pair.Item2);
        }

        /// <summary>
        /// 現在のインスタンスを <see cref="Indexes2"/> 構造体の値と比較し、現在のインスタンスが指定した値よりも前、後、または同じ位置にあるかどうかを示す整数を返す。
        /// </summary>
        /// <param name="other">比較する値。</param>
        /// <returns>自身が指定した値よりも前の場合は負数、後の場合は正数、同じ位置にある場合は 0 を返す。</returns>
        [SuppressMessage("Microsoft.Usage", "CA2225:演算子のオーバーロードには、名前付き代替メソッドが必要です")]
        public int CompareTo(Indexes2 other) {
            // Positions are ordered row-major. The difference can overflow and flip its sign for
            // indexes at the extremes of int.
            if(this.I != other.I) return this.I - other.I;
            return this.J - other.J;
        }

        /// <summary>現在のインスタンスを特定のオブジェクトと比較し、現在のインスタンスが指定した値よりも前、後、または同じ位置にあるかどうかを示す整数を返す。</summary>
        /// <param name="obj">比較する値。</param>
        /// <returns>自身が指定した値よりも前の場合は負数、後の場合は正数、同じ位置にある場合は 0 を返す。</returns>
        public int CompareTo(object obj) {
            // Null and other types compare as smaller than this value instead of throwing.
            if(obj == null || obj.GetType() != typeof(Indexes2)) return 1;

            var result = CompareTo((Indexes2)obj);

            return result;
        }

        /// <summary>
        /// 指定されたオブジェクトが <see cref="Indexes2"/> 構造体型であるかを調べる。
        /// </summary>
        /// <param name="other">値を調べるオブジェクト。</param>
        /// <returns>指定されたオブジェクトが <see cref="Indexes2"/> 構造体型である場合は <c>true</c>、それ以外の場合は <c>false</c> を返す。</returns>
        public override bool Equals(object other) {
            // The exact type is required, so a boxed Indexes2 is the only match.
            if(other == null || other.GetType() != typeof(Indexes2)) return false;

            return this.Equals((Indexes2)other);
        }

        /// <summary>現在のオブジェクトのハッシュコードを返す。</summary>
        /// <returns>ハッシュコード。</returns>
        public override int GetHashCode() {
            // The hash is I + 3J, so for example [3, 0] and [0, 1] collide.
            return I.GetHashCode() + J.GetHashCode() * 3;
        }

        /// <summary>この遷移割合表を文字列で返す。</summary>
        /// <returns>遷移割合表内の位置を示す文字列。</returns>
        public override string ToString() {
            // For example, this prints [1, 2].
            return "[" + I + ", " + J + "]";
        }
    }

    partial struct Indexes2 : IComparable<Indexes2>, IEquatable<Indexes2> {
    }
}
