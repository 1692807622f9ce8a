using System;
using System.Linq;
using System.Runtime.CompilerServices;
using PelsaVan.Collections.Generic;

#if !PCL
using System.Runtime.Serialization;
#endif

#if LINQ
using System.Linq.Expressions;
#endif

namespace PelsaVan.Numerics.Matrixes
{
   #region Class

   /// <summary>
   /// <see cref="SquareMatrix{T}"/> よりも一般的な行列の基本クラスです。
   /// </summary>
   /// <typeparam name="T">演算に使用する型</typeparam>
   #if !PCL
   [Serializable]
   [DataContract]
   #endif
   public abstract partial class Matrix<T> : OperatorDefinitionNumbers<Matrix<T>, T>, ITensor<T>
   {
      /// <summary>
      /// 行列の読み取り専用スカラー クラス。
      /// </summary>
      public abstract partial class Scalar : Matrix<T>, IScalarSquare<T, Scalar, Scalar, Scalar, Scalar, Scalar, Scalar, Scalar, Scalar, Scalar>
      {
         /// <summary>
         /// スカラー 行列用の演算情報。
         /// </summary>
         protected static OperationInfoMatrix<T>.Scalar Info => OperationInfoMatrix<T>.Scalar.Info;
         /// <summary>
         /// 行方向の次元オブジェクト。
         /// </summary>
         public new Dimension.One DimObjectI => base.DimObjectI as Dimension.One;
         /// <summary>
         /// 列方向の次元オブジェクト。
         /// </summary>
         public new Dimension.One DimObjectJ => base.DimObjectJ as Dimension.One;

         /// <summary>
         /// 初期化処理は呼び出し先で行われることが確定しています。
         /// </summary>
         protected Scalar(Dimension.One dimI, Dimension.One dimJ)
            :
            base(dimI, dimJ)
         { }

         /// <summary>
         /// <see cref="GetItem(int, int)"/> の実態。null チェック済み。
         /// </summary>
         protected sealed override T GetItemCore(int i, int j) => this.GetItemCore();
         /// <summary>
         /// スカラー用設定演算の実態。
         /// </summary>
         protected virtual void SetItemImpl(T value) { throw Checker.NotSupported(); }
         /// <summary>
         /// <see cref="SetItem(int, int, T)"/> の実態。
         /// </summary>
         protected sealed override void SetItemImpl(int i, int j, T value)
         {
            if (i == 0 && j == 0)
               this.SetItemImpl(value);
         } 

         /// <summary>
         /// この行列をディスパッチした値を用いて <see cref="ValueReferenceType.PipeRefered"/> 型行列に変換します。
         /// </summary>
         public Scalar Cache()
         {
            if (GetAssignTypeImpl() == ValueReferenceType.Cache)
               return this;

            var creator = Info.Creator;
            creator.Type = ValueReferenceType.Cache;
            creator.EditCounter = GetEditCounterImpl();
            creator.AssignFunction = AssignFunction;
            creator.Getter = GetItemCore;
            return creator.Create(DimObjectI, DimObjectJ);
         }
         /// <summary>
         /// <paramref name="target"/> に使用対象の値を格納して <paramref name="target"/> を返します。
         /// </summary>
         public AssignManager<TTarget, Scalar> CopyTo<TTarget>(TTarget target)
            where TTarget : AssignableScalar<T>
            => AssignCore<TTarget, Scalar>(target, this);

         /// <summary>
         /// インスタンスの次元を動的に方向限定で減らします。
         /// </summary>
         /// <param name="ii">減らす行の添え字を指定。</param>
         /// <param name="jj">減らす列の添え字を指定。</param>
         /// <exception cref="ArgumentNullException">すべての引数が null。</exception>
         /// <exception cref="ArgumentOutOfRangeException">任意の引数の番地の添え字が範囲外。</exception>
         public void ArrangeDimensionVariably(DistinctIndexesSelector ii = null, DistinctIndexesSelector jj = null) { throw Checker.NotSupported(); }
         /// <summary>
         /// インスタンスの次元を動的に減らして正方行列とします。減らす番地は共通です。
         /// 残す添え字を指定しない場合は左上 (1,1) からの正方行列になるように番地を削減します。
         /// </summary>
         /// <param name="ii">残す 正方番地用の行の添え字を指定。</param>
         /// <exception cref="ArgumentNullException">引数が null。</exception>
         /// <exception cref="ArgumentOutOfRangeException">番地の指定された添え字で残す添え字が足りない。</exception>
         public void ArrangeDimensionToSquareVariably(DistinctIndexesSelector ii = null) { throw Checker.NotSupported(); }
         /// <summary>
         /// 次元を動的に変更します。
         /// </summary>
         public void ArrangeDimension(int dimI = int.MaxValue, int dimJ = int.MaxValue) { throw Checker.NotSupported(); }
         /// <summary>
         /// 次元を動的に変更して正方行列とします。
         /// </summary>
         public void ArrangeDimensionToSquare(DistinctIndexes ii = null, DistinctIndexes jj = null) { throw Checker.NotSupported(); }
         /// <summary>
         /// 次元を動的に変更します。(静的次元自動集約)
         /// </summary>
         public void ArrangeDimension<TDDI, TDDJ>(TDDI ii, TDDJ jj)
            where TDDI : Dimension.NotStaticOne, IIndexes
            where TDDJ : Dimension.NotStaticOne, IIndexes
            => throw Checker.NotSupported();

         /// <summary>
         /// このインスタンスと <paramref name="matrix"/> の行列積を返します。
         /// </summary>
         /// <exception cref="ArgumentNullException">引数が null。</exception>
         public TMatrix Multiply<TMatrix>(INumbers<TMatrix, T> matrix)
            where TMatrix : Matrix<T>, INumbers<TMatrix, T>
         {
            Checker.NotNull(matrix);

            var mul = BaseInfo.Multiply;
            var div = BaseInfo.Divide;
            // CachedArray による返礼対策
            var ans = matrix.Calculate(v => mul(v, this.GetItemCore()), v => div(v, this.GetItemCore()));
            return ans;
         }
         /// <summary>
         /// スカラー 行列の累乗を遅延評価で返します。
         /// </summary>
         public Scalar MatrixPowered(int power)
         {
            var creator = Info.Creator;

            // 計算は [Cast] をキャストした時点で行われるのでこのメソッドでは lazy にするだけでいい。
            var pow = OperationInfo.Func<T>.Pow;
            creator.GetterOfScalar = () => pow(GetItemCore(), power);
            creator.Type = ValueReferenceType.PipeRefered;
            return creator.Create(DimObjectI, DimObjectJ);
         }
         /// <summary>
         /// スカラー用遅延計算機能。
         /// </summary>
         protected Matrix<TResult>.Scalar CalculateImpl<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null)
         {
            Checker.ArgumentNotNull(calc);

            var creator = OperationInfoMatrix<TResult>.Info.Creator;
            creator.Type = this.GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
            creator.EditCounter = GetEditCounterImpl();
            creator.AssignFunction = ans =>
               // ans が EditableMatrix 限定
               Info.Calculator.CalculateFunction(ans, this, calc);

            creator.Getter = (i, j) => calc(this.GetItemCore(i, j));
            // 行列全体が同じ数なので
            if (reverse != null)
               creator.Setter = this.CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v));
            var ans = creator.Create(DimObjectI, DimObjectJ);
            return ans;
         }
         /// <summary>
         /// スカラー用遅延合成機能。
         /// </summary>
         protected Matrix<TResult>.Scalar CalculateImpl<TResult, TB>(Matrix<TB>.Scalar b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null)
         {
            Checker.ArgumentNotNull(b);
            Checker.ArgumentNotNull(calc);

            var creator = OperationInfoMatrix<TResult>.Info.Creator;
            creator.Type = this.GetAssignTypeImpl() | b.GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
            creator.EditCounter = this.GetEditCounterImpl().Merge(b.GetEditCounterImpl());
            creator.AssignFunction = ans =>
               // ans が EditableMatrix 限定
               Info.Calculator.CalculateFunction(ans, this, b, calc);

            creator.Getter = (i, j) => calc(this.GetItemCore(i, j), b.GetItemCore(i, j));
            // 行列全体が同じ数なので
            if (reverse != null)
               creator.Setter = this.CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v, b.GetItemCore(i, j)));
            var ans = creator.Create(DimObjectI.Min(b.DimObjectI), DimObjectJ.Min(b.DimObjectJ));
            return ans;
         }
         /// <summary>
         /// スカラー用遅延合成機能。
         /// </summary>
         protected Matrix<TResult>.Scalar CalculateImpl<TResult, TB, TC>(Matrix<TB>.Scalar b, Matrix<TC>.Scalar c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null)
         {
            Checker.ArgumentNotNull(b);
            Checker.ArgumentNotNull(c);
            Checker.ArgumentNotNull(calc);

            var creator = OperationInfoMatrix<TResult>.Info.Creator;
            creator.Type = this.GetAssignTypeImpl() | b.GetAssignTypeImpl() | c.GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
            creator.EditCounter = this.GetEditCounterImpl().Merge(b.GetEditCounterImpl()).Merge(c.GetEditCounterImpl());
            creator.AssignFunction = ans =>
               // ans が EditableMatrix 限定
               Info.Calculator.CalculateFunction(ans, this, b, c, calc);

            creator.Getter = (i, j) => calc(this.GetItemCore(i, j), b.GetItemCore(i, j), c.GetItemCore(i, j));
            // 行列全体が同じ数なので
            if (reverse != null)
               creator.Setter = this.CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v, b.GetItemCore(i, j), c.GetItemCore(i, j)));
            var ans = creator.Create(
               DimObjectI.Min(b.DimObjectI).Min(c.DimObjectI),
               DimObjectJ.Min(b.DimObjectJ).Min(c.DimObjectJ));
            return ans;
         }

         /// <summary>
         /// <see cref="SingularValueDecompose"/> の実態。
         /// </summary>
         protected sealed override SingularValueDecomposed SingularValueDecomposeCore()
            => throw Checker.NotSupported();
         /// <summary>
         /// <see cref="MatrixPowered(int)"/> の実態。null チェック済み。
         /// </summary>
         protected sealed override Generl MatrixPoweredCore(int power)
            => throw Checker.NotSupported();
         /// <summary>
         /// <see cref="Diagonal"/> の実態。
         /// </summary>
         protected sealed override Matrix<T> DiagonalCore() => this;
         /// <summary>
         /// <see cref="Inverse(MatrixInverseMethod?, T)"/> の実態。
         /// </summary>
         protected sealed override Matrix<T> InverseCore(MatrixInverseMethod? method, T epshilon)
            => ToInverse();
         /// <summary>
         /// <see cref="Transpose(bool)"/> の実態。
         /// </summary>
         protected sealed override Matrix<T> TransposeCore(bool hermitian) => this;
         /// <summary>
         /// <see cref="MultiplyMatrix(Matrix{T})"/> の実態。null チェック済み。
         /// </summary>
         protected sealed override Matrix<T> MultiplyMatrixCore(Matrix<T> value)
            => this.Multiply<Matrix<T>>(value);
         /// <summary>
         /// <see cref="Determinant"/> の実態。交換法則が成り立つため、不要な処理を行います。
         /// </summary>
         protected sealed override Scalar DeterminantCore() => this;
         /// <summary>
         /// <see cref="GetVector(int)"/> の実態。
         /// </summary>
         protected sealed override Vector GetVectorCore(int j)
           => throw Checker.NotSupported();

         /// <summary>
         /// 列ベクトルとのスカラー倍。
         /// </summary>
         public static Vector operator &(Scalar left, Vector right)
            => left.Multiply<Vector>(right);
         /// <summary>
         /// 行ベクトルとのスカラー倍。
         /// </summary>
         public static VecTrs operator &(Scalar left, VecTrs right)
            => left.Multiply<VecTrs>(right);
         /// <summary>
         /// 行列とのスカラー倍。
         /// </summary>
         public static Generl operator &(Scalar left, Generl right)
            => left.Multiply<Generl>(right);
         /// <summary>
         /// 行列積。
         /// </summary>
         public static Scalar operator &(Scalar left, Scalar right)
            => left.Multiply(right);
         /// <summary>
         /// スカラー 行列の累乗。
         /// </summary>
         public static Scalar operator ^(Scalar value, int power)
            => value.MatrixPowered(power);
         /// <summary>
         /// スカラー 行列に対しては null を返す演算。
         /// </summary>
         public static object operator ~(Scalar value) => null;


         /// <summary>
         /// <see cref="SingularValueDecompose"/> の高速版。
         /// </summary>
         public new void SingularValueDecompose() { throw Checker.NotSupported(); }
         /// <summary>
         /// <see cref="MatrixPowered(int)"/> の高速版。
         /// </summary>
         Scalar ISquareMatrix<Scalar, Scalar, Scalar, Scalar, T, Dimension.One, Dimension.One>.MatrixPowered(int power)
            => MatrixPowered(power);
         /// <summary>
         /// <see cref="Diagonal"/> の高速版。
         /// </summary>
         public new void Diagonal() { throw Checker.NotSupported(); }
         /// <summary>
         /// <see cref="Inverse(MatrixInverseMethod?, T)"/> の高速版。
         /// </summary>
         public new Scalar Inverse(MatrixInverseMethod? method = null, T epshilon = default(T))
            => ToInverse();
         /// <summary>
         /// <see cref="Transpose(bool)"/> の高速版。
         /// </summary>
         public new void Transpose(bool hermitian = true) { throw Checker.NotSupported(); }
         /// <summary>
         /// <see cref="MultiplyMatrix(Matrix{T})"/> の高速版。
         /// </summary>
         public new void MultiplyMatrix(Matrix<T> value) { throw Checker.NotSupported(); }
         /// <summary>
         /// <see cref="Determinant"/> の高速版。
         /// </summary>
         public new void Determinant() { throw Checker.NotSupported(); }
         /// <summary>
         /// <see cref="GetVector(int)"/> の高速版。
         /// </summary>
         public new void GetVector(int j) { throw Checker.NotSupported(); }

         Scalar IVectorMatrix<Scalar, Scalar, Scalar, Scalar, T, Dimension.One, Dimension.One>.Diagonal() => this;

         Scalar IVecTrsMatrix<Scalar, Scalar, Scalar, Scalar, T, Dimension.One, Dimension.One>.Diagonal() => this;

         Scalar INumericalMatrix<Scalar, Scalar, Scalar, Scalar, Scalar, Scalar, Scalar, Scalar, Scalar, T, Dimension.One, Dimension.One, Dimension.One>.Transpose(bool hermitian) => this;

         Scalar ISquareMatrix<Scalar, Scalar, Scalar, Scalar, T, Dimension.One, Dimension.One>.Determinant() => this;

         TMIK INumericalMatrix<Scalar, Scalar, Scalar, Scalar, Scalar, Scalar, Scalar, Scalar, Scalar, T, Dimension.One, Dimension.One, Dimension.One>
            .MultiplyMatrix<TMIK, TMKI, TMJK, TMKJ, TMKK, TMK_, TM_K, TDK>(TMJK value)
         {
            // 交換法則が成立する OperatorDefinitionNumber だしスカラーである MIK のみ変換対象が存在する。

            var mul = BaseInfo.Multiply;
            var div = BaseInfo.Divide;
            // CachedArray による返礼対策
            var ans = ((Matrix<T>)(object)value).Calculate(v => mul(v, this.GetItemCore(0, 0)), v => div(v, this.GetItemCore(0, 0)));

            return (TMIK)(object)ans;
         }

         // 遅延計算

         protected sealed override Matrix<TResult> CalculateCore<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null)
            => this.CalculateImpl(calc, reverse);

         protected sealed override Matrix<TResult> CalculateCore<TResult, TB>(Matrix<TB> b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null)
         {
            if (b is Matrix<TB>.Scalar)
               return this.CalculateImpl(b as Matrix<TB>.Scalar, calc, reverse);

            throw Checker.NotSupported();
         }

         protected sealed override Matrix<TResult> CalculateCore<TResult, TB, TC>(Matrix<TB> b, Matrix<TC> c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null)
         {
            if (b is Matrix<TB>.Scalar && c is Matrix<TC>.Scalar)
               return this.CalculateImpl(b as Matrix<TB>.Scalar, c as Matrix<TC>.Scalar, calc, reverse);

            throw Checker.NotSupported();
         }

         /// <summary>
         /// <see cref="Calculate{TResult}(Func{T, TResult}, Func{TResult, T})"/> メソッドのスカラー版。
         /// </summary>
         public new Matrix<TResult>.Scalar Calculate<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null)
            => this.CalculateImpl(calc, reverse);
         /// <summary>
         /// <see cref="Calculate{TResult,TB}(Matrix{TB}, Func{T, TB, TResult}, Func{TResult, TB, T})"/> メソッドのスカラー版。
         /// </summary>
         public Matrix<TResult>.Scalar Calculate<TResult, TB>(Matrix<TB>.Scalar b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null)
            => this.CalculateImpl(b, calc, reverse);
         /// <summary>
         /// <see cref="Calculate{TResult,TB,TC}(Matrix{TB}, Matrix{TC}, Func{T, TB, TC, TResult}, Func{TResult, TB, TC, T})"/> メソッドのスカラー版。
         /// </summary>
         public Matrix<TResult>.Scalar Calculate<TResult, TB, TC>(Matrix<TB>.Scalar b, Matrix<TC>.Scalar c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null)
            => this.CalculateImpl(b, c, calc, reverse);
         /// <summary>
         /// <see cref="Calculate(Func{T, T}, Func{T, T})"/> メソッドのスカラー版。
         /// </summary>
         public new Scalar Calculate(Func<T, T> calc, Func<T, T> reverse = null)
            => this.CalculateImpl(calc, reverse);
         /// <summary>
         /// <see cref="Calculate(Matrix{T}, Func{T, T, T}, Func{T, T, T})"/> メソッドのスカラー版。
         /// </summary>
         public Scalar Calculate(Scalar b, Func<T, T, T> calc, Func<T, T, T> reverse = null)
            => this.CalculateImpl(b, calc, reverse);
         /// <summary>
         /// <see cref="Calculate(Matrix{T}, Matrix{T}, Func{T, T, T, T})"/> メソッドのスカラー版。
         /// </summary>
         public Scalar Calculate(Scalar b, Scalar c, Func<T, T, T, T> calc)
            => this.CalculateImpl(b, c, calc);


         /// <summary>
         /// Operation 登録用メソッド。
         /// </summary>
         public static Scalar operator +(Scalar left, Scalar right)
            => left.Add(right);
         /// <summary>
         /// Operation 登録用メソッド。
         /// </summary>
         public static Scalar operator -(Scalar left, Scalar right)
            => left.Add(right.ToMinus());
         /// <summary>
         /// Operation 登録用メソッド。
         /// </summary>
         public static Scalar operator *(Scalar left, Scalar right)
            => left.Multiply(right);
         /// <summary>
         /// Operation 登録用メソッド。
         /// </summary>
         public static Scalar operator /(Scalar left, Scalar right)
            => left.Multiply(right.ToInverse());
         
         /// <summary>
         /// <see cref="Typecasting(System.Delegate)"/> メソッドのスカラー用、型省略プロパティ。
         /// </summary>
         public Scalar Cast { get { return this; } }
         int IComparable<Scalar>.CompareTo(Scalar other) => this.CompareTo(other);
         bool IEquatable<Scalar>.Equals(Scalar other) => this.Equals(other);
         /// <summary>
         /// Generous 情報の登録。
         /// </summary>
         public Scalar Add(Scalar value)
            => Calculate(value, BaseInfo.Add, BaseInfo.Subtract);
         /// <summary>
         /// Generous 情報の登録。
         /// </summary>
         public Scalar Multiply(Scalar value)
            => Calculate(value, BaseInfo.Multiply, BaseInfo.Divide);
         /// <summary>
         /// Generous 情報の登録。
         /// </summary>
         public Scalar ToMinus()
            => Calculate(BaseInfo.Negate, BaseInfo.Negate);
         /// <summary>
         /// Generous 情報の登録。
         /// </summary>
         public Scalar ToInverse()
            => Calculate(BaseInfo.Reciprocal, BaseInfo.Reciprocal);
         /// <summary>
         /// Power Up 情報の登録。
         /// </summary>
         public Scalar Ln()
         {
            var ans = Calculate(BaseInfo.Ln, BaseInfo.Exp);
            return ans;
         }
         /// <summary>
         /// Power Up 情報の登録。
         /// </summary>
         public Scalar Log(Scalar newBase)
         {
            var ans = Calculate(newBase, BaseInfo.Log, (v, b) => BaseInfo.Power(b, v));
            return ans;
         }
         /// <summary>
         /// Power Up 情報の登録。
         /// </summary>
         public Scalar Power(Scalar power)
         {
            var pow = BaseInfo.Power;
            var rcp = BaseInfo.Reciprocal;
            var ans = Calculate(power, pow, (v, p) => pow(v, rcp(p)));
            return ans;
         }
         /// <summary>
         /// Power Up 情報の登録。
         /// </summary>
         public Scalar Exp()
         {
            var ans = Calculate(BaseInfo.Exp, BaseInfo.Ln);
            return ans;
         }
         /// <summary>
         /// Power Up 情報の登録。
         /// </summary>
         public Scalar Sqrt()
         {
            var ans = Calculate(BaseInfo.Sqrt, OperationInfo.Func<T>.Square);
            return ans;
         }
         /// <summary>
         /// Trigonometric 情報の登録。
         /// </summary>
         public Scalar Sin()
         {
            var ans = Calculate(BaseInfo.Sin, BaseInfo.Asin);
            return ans;
         }
         /// <summary>
         /// Trigonometric 情報の登録。
         /// </summary>
         public Scalar Cos()
         {
            var ans = Calculate(BaseInfo.Cos, BaseInfo.Acos);
            return ans;
         }
         /// <summary>
         /// Trigonometric 情報の登録。
         /// </summary>
         public Scalar Tan()
         {
            var ans = Calculate(BaseInfo.Tan, BaseInfo.Atan);
            return ans;
         }
         /// <summary>
         /// Trigonometric 情報の登録。
         /// </summary>
         public Scalar Acos()
         {
            var ans = Calculate(BaseInfo.Acos, BaseInfo.Cos);
            return ans;
         }
         /// <summary>
         /// Trigonometric 情報の登録。
         /// </summary>
         public Scalar Asin()
         {
            var ans = Calculate(BaseInfo.Asin, BaseInfo.Sin);
            return ans;
         }
         /// <summary>
         /// Trigonometric 情報の登録。
         /// </summary>
         public Scalar Atan()
         {
            var ans = Calculate(BaseInfo.Atan, BaseInfo.Tan);
            return ans;
         }
         /// <summary>
         /// Hyperbolic 情報の登録。
         /// </summary>
         public Scalar Sinh()
         {
            var ans = Calculate(BaseInfo.Sinh, (Func<T, T>)null);
            return ans;
         }
         /// <summary>
         /// Hyperbolic 情報の登録。
         /// </summary>
         public Scalar Cosh()
         {
            var ans = Calculate(BaseInfo.Cosh, (Func<T, T>)null);
            return ans;
         }
         /// <summary>
         /// Hyperbolic 情報の登録。
         /// </summary>
         public Scalar Tanh()
         {
            var ans = Calculate(BaseInfo.Tanh, (Func<T, T>)null);
            return ans;
         }
      }
   }
   #endregion
}
