/*
 * Static extension helpers for statistical work. They build value sets from selector functions,
 * interpolate linearly by fractional position or by a sorted key, and run a set of aggregators
 * over weighted data. They also compute Fourier transforms after zero-padding each length to a
 * power of two. KeyLinerCompletion is the interpolation the distribution aggregator uses to read
 * percentiles off its cumulative-weight curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Analysis.Estimation;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Numerics;
using PelsaVan.Numerics.Matrixes;

using Checking = PelsaVan.Checker;
using PelsaVan.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;


namespace PelsaVan.Analysis {
	public static partial class StatisticalExtensions {
		/// <summary>
		/// Hides the inherited object statics from the editor on this static class and forwards
		/// them to object.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }

		public static StatisticalValues2D<T> CalculateStatisticalValues<TSource, T>(this IEnumerable<TSource> sources
				, Func<TSource, T> independentValueSelector, Func<TSource, T> subordinatedValueSelector
				, Func<TSource, T> weightSelector = null, string independentValuesName = "X", string subordinatedValuesName = "Y") {
			Checking.NotNull(sources); Checking.ArgumentNotNull(independentValueSelector);
			Checking.ArgumentNotNull(subordinatedValueSelector);
			var headX = DataCollections.ToDataHead(independentValuesName, typeof(T));
			var headY = DataCollections.ToDataHead(subordinatedValuesName, typeof(T));
			// Both columns share the element type T, and each gets a data head named after its
			// parameter.
			var result = new StatisticalValues2D<T>.Selected<TSource>(sources, independentValueSelector, subordinatedValueSelector, weightSelector, headX, headY);
			// Update is called with null before the result is returned.
			result.Update(null);
			return result;
		}
		public static MultipleRegression MultipleRegression(this StatisticalValuesCore<double> values) {
			var regression = new MultipleRegression(values);
			return regression;
		}
		public static StatisticalValuesCore<T> CalculateStatisticalValues<TSource, T>(this IEnumerable<TSource> sources
				, Func<TSource, string, int, T> valuesSelector, int valuesCount, Func<TSource, T> weightSelector = null) {
			// Creates valuesCount null names, so each column selector receives a null name and its
			// index.
			var result = sources.CalculateStatisticalValues(valuesSelector, weightSelector, new string[valuesCount]);
			return result;
		}
		public static StatisticalValuesCore<T> CalculateStatisticalValues<TSource, T>(this IEnumerable<TSource> sources
				, Func<TSource, string, int, T> valuesSelector, Func<TSource, T> weightSelector, params string[] valuesName) {
			Checking.ArgumentNotNull(sources, 2); Checking.ArgumentNotNull(valuesName, 2);
			// Each column gets its own delegate, which captures its name and index for
			// valuesSelector.
			var result = StatisticalValuesCoreMemento<T>.FromSeqence(sources, weightSelector
					, valuesName.Select((name, i) => new Func<TSource, T>(rec => valuesSelector(rec, name, i))).ToArray(), valuesName);
			return result;
		}

		public static T LinerCompletion<T>(this IVector<T> data, double index, IndexRange range=default(IndexRange)) {
			Checking.NotNull(data);
			// An invalid (default) range means the whole vector. Any given range is then
			// intersected with the vector's bounds.
			if (!range.IsValid) { range = IndexRange.FromLength(data.Dim); }
			range = range.In(IndexRange.FromLength(data.Dim));
			Checking.ArgumentTrue(range.IsValid && range.Length > 0);
			// A single-element range returns that element without interpolating.
			if (range.Length == 1) { return data[range.Start]; }

			int int_part = (int)Math.Floor(index);
			int_part = TypeInference.Limit(int_part, range.Start, range.End - 1);
			var info = OperationInfo.Info<T>();
			// The fraction is taken after clamping the integer part. An index past the clamp
			// therefore yields a weight outside 0..1, and the result extrapolates along the end
			// segment. Example: data 10, 20, 30 at index 1.25 gives 0.75·20 + 0.25·30 = 22.5.
			index -= int_part;
			var result = info.Add(
				info.Multiply(info.ConstReal(1 - index), data[int_part])
			  , info.Multiply(info.ConstReal(index), data[int_part + 1])
			);
			return result;
		}
		/// <summary>
		/// Same interpolation as the vector overload, but over an IList.
		/// </summary>
		public static T LinerCompletion<T>(this IList<T> data, double index, IndexRange range=default(IndexRange)) {
			Checking.NotNull(data);
			if (!range.IsValid) { range = IndexRange.FromLength(data.Count); }
			range = range.In(IndexRange.FromLength(data.Count));
			Checking.ArgumentTrue(range.IsValid && range.Length > 0);
			if (range.Length == 1) { return data[range.Start]; }

			int int_part = (int)Math.Floor(index);
			int_part = TypeInference.Limit(int_part, range.Start, range.End - 1);
			var info = OperationInfo.Info<T>();
			index -= int_part;
			var result = info.Add(
				info.Multiply(info.ConstReal(1 - index), data[int_part])
			  , info.Multiply(info.ConstReal(index), data[int_part + 1])
			);
			return result;
		}
		public static T KeyLinerCompletion<T>(this IList<KeyValuePair<T, T>> keySortedData, T key, IndexRange range=default(IndexRange)) {
			// Key and value share one type, so the key needs no conversion.
			var result = keySortedData.KeyLinerCompletion(key, OperationInfoConverter.NoChange<T>(), range);
			return result;
		}
		public static TValue KeyLinerCompletion<TKey, TValue>(this IList<KeyValuePair<TKey, TValue>> keySortedData, TKey key, Func<TKey, TValue> converter, IndexRange range=default(IndexRange)) {
			Checking.NotNull(keySortedData);
			if (!range.IsValid) { range = IndexRange.FromLength(keySortedData.Count); }
			range = range.In(IndexRange.FromLength(keySortedData.Count));
			Checking.ArgumentTrue(range.IsValid && range.Length > 0);
			if (range.Length == 1) { return keySortedData[range.Start].Value; }
			var info_k = OperationInfo.Info<TKey>();
			var info = OperationInfo.Info<TValue>();
			// Picks the last position in range whose key is at or below the requested key. This
			// assumes keys ascend, as CalcurateWithCache guarantees.
			int index = TypeInference.Limit(
					range.LastOfTakeWhile(i => info_k.Compare(keySortedData[i].Key, key) <= 0), range.Start, range.End - 1);
			// The ratio is the requested key's position between the two neighbouring keys.
			// Example: keys 0.25 and 1.0 with values 10 and 20, at key 0.5, give ratio 1/3 and a
			// result of about 13.33.
			var ration = info.Divide(info.Subtract((converter(key)), converter(keySortedData[index].Key))
					, info.Subtract(converter(keySortedData[index + 1].Key), converter(keySortedData[index].Key)));
			var result = info.Add(info.Multiply(keySortedData[index].Value, info.Subtract(info.ConstInt(1), ration))
					, info.Multiply(keySortedData[index + 1].Value, ration));
			return result;
		}

		public static StatisticalAggregator[] AggregateValues<T>(this IEnumerable<T> data
				, IEnumerable<KeyValuePair<string, Func<T, double>>> labelAndSelector, Func<T, double> weightSelector = null
				, Func<string, int, StatisticalAggregator> factory=null) {
			Checking.NotNull(data);
			Checking.ArgumentNotNull(labelAndSelector);
			// Without a factory, or when it returns null, a plain StatisticalAggregator named
			// after the label is used. Its Core then creates the aggregator that is actually
			// filled.
			factory = factory ?? ((name, _) => null);
			// Each item weighs 1 unless a weight selector is given.
			var value_pair_list = data.ZipKey(weightSelector ?? (_ => 1d));
			var aggregators
				= labelAndSelector.SelectKeys((name, i) => (factory(name, i) ?? new StatisticalAggregator(name)).Core.CreateAggregator())
					.ToArray();
			var result = aggregators.SelectKey().ToArray();
			StatisticalAggregator.Update(value_pair_list, aggregators);
			return result;
		}

		public static IVector<T> FourierTransform<T>(this IEnumerable<T> f, bool inverse=false, bool allowCast=false)
				where T : IEquatable<T> {
			Checking.ArgumentNotNull(f);
			var info = OperationInfo.Info<T>();
			var zero = info.ConstInt(0);
			// Types that already carry complex values are transformed in place. Other types are
			// lifted to complex numbers with a zero imaginary part.
			if(info is IComplexConverter<T>) {
				var vec = f.ToBinLenVec(allowCast, zero);
				if(typeof(T).IsClass) {
					for(var i = 0; i < vec.Dim; i++) {
						// Null entries of reference types are replaced by zero before the
						// transform.
						if(vec[i] == null) { vec[i] = zero; }
					}
				}
				FourierTransformCore<T>.Fft(vec, inverse);
				return vec;
			} else {
				var complex_info = OperationInfoComplex<Complex<T>, T>.Info; Checking.StateTrue(complex_info != null);
				// Invalid values are replaced by zero.
				var complex_vec = f.Select(r => complex_info.FromParts(info.IsValid(r) ? r : zero, zero))
					.ToBinLenVec(allowCast, complex_info.FromParts(zero, zero));
				FourierTransformCore<Complex<T>>.Fft(complex_vec, inverse);
				// The view reads real parts. Its second mapping rebuilds a complex value from an
				// assigned real part and the stored imaginary part.
				return complex_vec.SelectAsVector((c, _) => c.Real, (r, i) => new Complex<T>(r, complex_vec[i].Imaginary));
			}
		}
		static IEditableVector<T> ToBinLenVec<T>(this IEnumerable<T> data, bool allowCast, T zero) {
			// With allowCast, an input that is already editable is used directly and transformed
			// in place.
			var vec = (allowCast ? data as IEditableVector<T> : null) ?? data.ToVectorCache();
			// << binds looser than +, so the shift is Log2(Dim − 1) + 1. If Log2 rounds down, a
			// length of 5 becomes 8 and a length of 8 stays 8.
			var size = 1 << BitLogic.Log2(vec.Dim - 1) + 1;
			if(vec.Dim == size) { return vec; }
			// The padding is zero.
			var data_sfx = Enumerable.Repeat(zero, size - vec.Dim).ToArray().ToVectorWrap();
			vec = vec.ConcatAsVector(data_sfx) as IEditableVector<T>;
			return vec;
		}

		public static IAssignableTensor<T> FourierTransform<T>(this ITensor<T> f, bool inverse=false, bool allowCast=false)
				where T : IEquatable<T> {
			Checking.NotNull(f);
			IAssignableTensor<T> result;
			// Each dimension is rounded up to a power of two with the same formula as ToBinLenVec.
			var sizes = IndexesForTensor.GetTensorDimensions(f).Select(dim => 1 << BitLogic.Log2(dim - 1) + 1); ;
			if(sizes.Select((a, i) => a != f.TensorDim(i)).Any(changed => changed)) {
				// When any dimension grows, a new array tensor is zero-filled and the input is
				// copied in at the same indexes.
				result = AssignableTensor<T>.CreateArray(sizes.Select(i => (long)i).ToArray());
				// The padding is zero, as in the vector transform.
				var zero = OperationInfo.Info<T>().ConstInt(0);
				foreach (var index in IndexesForTensor.IterateIndexes(result)) { result[index] = zero; }
				foreach (var index in IndexesForTensor.IterateIndexes(f)) {
					result[index] = f[index];
				}
			} else {
				result = f.ToTensor(allowCast);
			}

			var vecs = new AssignableVectorInTensor<T>(result);
			// The transform runs along each rank in turn, with the tensor viewed as vectors along
			// that rank.
			for (var dir = 0; dir < result.TensorRank; dir++) {
				vecs.RankOfVector = dir;
				foreach (var vec in vecs.IterateIndexes()) {
					FourierTransformCore<T>.Fft(vecs, inverse);
				}
			}
			return result;
		}
	}
}
