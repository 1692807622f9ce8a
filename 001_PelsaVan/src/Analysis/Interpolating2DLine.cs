/*
 * Models a piecewise-linear function of T as a sorted map from x keys to LinePointValue pairs.
 * Each pair holds a Previous side, reached from smaller keys, and a Next side, left toward larger
 * keys, so a point can carry a jump. Reads at keys that are not stored are interpolated between
 * neighbours, and reads past either end are extrapolated. Edges turns consecutive keys into
 * straight segments, and the integral, inverse-integral and Points members all consume those
 * segments. All arithmetic on T goes through the _f set built in the constructor.
 */
using PelsaVan.Collections.Generic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Analysis
{
    /// <summary>
    /// Inherits sorted key storage, enumeration and LinerInterpolate from SearchTree, and overrides
    /// the value lookup and the out-of-range extrapolation.
    /// </summary>
    public class Interpolating2DLine<T> : SearchTree<T, LinePointValue<T>>, IInterpolatingCollection<T, LinePointValue<T>>
    {
        // Methods

        // Manage Common


        public void Assign(Interpolating2DLine<T> line)
        {
            Checker.ArgumentNotNull(line, 1);

            // Returning early on self-assignment matters, because Clear would otherwise empty the
            // source before anything is copied.
            if (object.ReferenceEquals(this, line))
            {
                return;
            }

            this.Clear();
            foreach (var pair in line)
            {
                this[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Splices the part of line between begin and end into this line, optionally passing the
        /// copied values through calculator. Outside the range this line stays as it was.
        /// </summary>
        public void Assign(Interpolating2DLine<T> line, T begin, T end, Func<T, T> calculator = null)
        {
            Checker.ArgumentNotNull(line, 1);

            if (this._f.Compare(begin, end) > 0)
            {
                TypeInference.Swap(ref begin, ref end);
            }
            var convert = calculator ?? OperationInfoConverter.NoChange<T>();
            // The boundary keys get mixed sides. At begin this line keeps its own left side and
            // takes line's right side, and end is the mirror of that, so the spliced segment joins
            // the old function with jumps where needed.
            this[begin] = new LinePointValue<T>(this[begin].Previous, convert(line[begin].Next));
            this[end] = new LinePointValue<T>(convert(line[end].Previous), this[end].Next);

            if (!object.ReferenceEquals(this, line))
            {
                // Removes this line's own keys that lie strictly between begin and end, so that
                // only keys taken from line remain inside the range.
                T key = begin; while (TryGetNextKey(ref key) && this._f.Compare(key, end) < 0)
                {
                    Remove(key);
                }
            }
            else if (calculator == null)
            {
                // When line is this line and no calculator is given, the interior keys already
                // hold the wanted values, so nothing is left to copy.
                return;
            }

            calculator = calculator == null ? OperationInfoConverter.NoChange<T>() : calculator;

            {
                // Copies every key of line strictly inside (begin, end), applying calculator to
                // both sides. When line is this line, this transforms the range in place.
                T key = begin; while (line.TryGetNextKey(ref key) && this._f.Compare(key, end) < 0)
                {
                    var next_value = line[key];
                    var next_value_calc = new LinePointValue<T>(calculator(next_value.Previous), calculator(next_value.Next));
                    this[key] = next_value_calc;
                }
            }
        }

        /// <summary>
        /// Rebuilds this line as the key-wise combination of left and right over the union of their
        /// keys. A key missing from one side is read through that line's indexer, which
        /// interpolates it.
        /// </summary>
        public void Assign(Interpolating2DLine<T> left, Interpolating2DLine<T> right, Func<T, T, T> calculator)
        {
            Checker.ArgumentNotNull(left, 1);
            Checker.ArgumentNotNull(right, 1);
            Checker.ArgumentNotNull(calculator, 1);
            // Both lines must differ from this line, because Clear below would otherwise erase an
            // input before it is read.
            Checker.ArgumentTrue(!object.ReferenceEquals(this, left), 1);
            Checker.ArgumentTrue(!object.ReferenceEquals(this, right), 1);

            this.Clear();

            foreach (var pair in left)
            {
                var left_pair = pair.Value;
                var right_pair = right[pair.Key];
                var pair_calc = new LinePointValue<T>(
                    calculator(left_pair.Previous, right_pair.Previous),
                    calculator(left_pair.Next, right_pair.Next));
                this[pair.Key] = pair_calc;
            }
            // Keys present in both lines are computed a second time here with the same inputs, so
            // the value written by the first loop is overwritten by an equal one.
            foreach (var pair in right)
            {
                var right_pair = pair.Value;
                var left_pair = left[pair.Key];
                var pair_calc = new LinePointValue<T>(
                    calculator(left_pair.Previous, right_pair.Previous),
                    calculator(left_pair.Next, right_pair.Next));
                this[pair.Key] = pair_calc;
            }
        }

        /// <summary>
        /// Range version of the pairwise combination. Outside [begin, end] this line is kept, and
        /// inside it is replaced by calculator applied to left and right.
        /// </summary>
        public void Assign(Interpolating2DLine<T> left, Interpolating2DLine<T> right, Func<T, T, T> calculator, T begin, T end)
        {
            Checker.ArgumentNotNull(left, 1);
            Checker.ArgumentNotNull(right, 1);
            Checker.ArgumentNotNull(calculator, 1);
            Checker.ArgumentTrue(!object.ReferenceEquals(this, left), 1);
            Checker.ArgumentTrue(!object.ReferenceEquals(this, right), 1);

            if (this._f.Compare(begin, end) > 0)
            {
                TypeInference.Swap(ref begin, ref end);
            }
            // Both outer sides are read before the boundary keys are overwritten, so begin keeps
            // this line's left side and end keeps its right side.
            var begin_previous = this[begin].Previous;
            var end_next = this[end].Next;
            this[begin] = new LinePointValue<T>(begin_previous, calculator(left[begin].Next, right[begin].Next));
            this[end] = new LinePointValue<T>(calculator(left[end].Previous, right[end].Previous), end_next);

            {
                T key = begin;
                while (TryGetNextKey(ref key) && this._f.Compare(key, end) < 0)
                {
                    Remove(key);
                }
            }

            // Walks the interior keys of both inputs. The ContainsKey check skips keys that the
            // pass over left has already written.
            foreach (var line in new[] { left, right })
            {
                T key = begin; while (line.TryGetNextKey(ref key) && this._f.Compare(key, end) < 0)
                {
                    if(!this.ContainsKey(key))
                    {
                        var left_value = left[key];
                        var right_value = right[key];
                        this[key] = new LinePointValue<T>(
                            calculator(left_value.Previous, right_value.Previous),
                            calculator(left_value.Next, right_value.Next));
                    }
                }
            }
        }

        // Analysis
        //// Properties

        public IEnumerable<Point<T>> Points
        {
            get
            {
                // A key whose sides differ yields two points at the same x, Previous then Next,
                // which draws the vertical jump. Otherwise only the Next point is produced.
                return
                    from pair in this
                    from point in
                        (!this._f.Equals(pair.Value.Previous, pair.Value.Next) ? /* has sudden changes */
                            new[] {
                                new Point<T>(pair.Key, pair.Value.Previous),
                                new Point<T>(pair.Key, pair.Value.Next) } :
                            TypeInference.Cache(new Point<T>(pair.Key, pair.Value.Next)).Repeat(1))
                    select point;
            }
        }

        public IEnumerable<Edge<T>> Edges()
        {
            // With useEnd false the walk is not cut at any end key and runs over every stored key.
            return EdgesCore(MinKey, MaxKey, false, false);
        }

        public IEnumerable<Edge<T>> Edges(T begin, T end, bool abs = false, bool reverse = false)
        {
            // With abs set, each segment whose ends lie on opposite sides of x0 is split at its
            // crossing point.
            return abs ? EdgesAbsCore(begin, end, true, reverse) : EdgesCore(begin, end, true, reverse);
        }
        IEnumerable<Edge<T>> EdgesAbsCore(T begin, T end, bool useEnd, bool reverse)
        {
            foreach (var edge in EdgesCore(begin, end, useEnd, reverse))
            {
                // The product of the two end Ys compared below x0 marks a sign change within the
                // segment. The split x weights each end's X by the other end's absolute Y. For
                // example, Origin (0, −1) and Destination (3, 2) give (1·3 + 2·0)/(1 + 2) = 1.
                if (this._f.Compare(this._f.mul(edge.Origin.Y, edge.Destination.Y), this._f.x0) < 0)
                {
                    var abs_oy = _f.abs(edge.Origin.Y);
                    var abs_dy = _f.abs(edge.Destination.Y);
                    var y_zero_x =
                        this._f.div
                        (
                            this._f.@add(this._f.mul(abs_oy, edge.Destination.X), this._f.mul(abs_dy, edge.Origin.X)),
                            this._f.@add(abs_oy, abs_dy)
                        );
                    var zero_point = new Point<T>(y_zero_x, this._f.x0);
                    yield return new Edge<T>(edge.Origin, zero_point);
                    yield return new Edge<T>(zero_point, edge.Destination);
                }
                else
                {
                    yield return edge;
                }
            }
        }
        /// <summary>
        /// Produces one edge per pair of consecutive keys, starting at begin. The lambdas capture
        /// prev_x, prev_y and next as variables, so each call to createEdge reads their current
        /// values; they are therefore updated before each yield and after it.
        /// </summary>
        IEnumerable<Edge<T>> EdgesCore(T begin, T end, bool useEnd, bool reverse)
        {
            Func<Edge<T>> createReverse = null, createCorrect = null;

            T prev_x = default(T);
            LinePointValue<T> prev_y = default(LinePointValue<T>);
            KeyValuePair<T, LinePointValue<T>> next = default(KeyValuePair<T, LinePointValue<T>>);
            // Walking backwards, the earlier key lies to the right, so the edge runs from its
            // Previous side to the next key's Next side. The forward edge uses prev.Next and
            // next.Previous instead.
            createReverse = () => new Edge<T>(new Point<T>(prev_x, prev_y.Previous), new Point<T>(next.Key, next.Value.Next));
            createCorrect = () => new Edge<T>(new Point<T>(prev_x, prev_y.Next), new Point<T>(next.Key, next.Value.Previous));

            var createEdge = reverse ? createReverse : createCorrect;

            using (var enumerator = this.Enumerate(reverse, begin).GetEnumerator())
            {
                // When begin is a stored key, the first enumerated pair is consumed as the
                // starting point. Otherwise the edge starts at begin with whatever this[begin]
                // returns.
                if (this.ContainsKey(begin))
                {
                    Checker.StateTrue(enumerator.MoveNext());
                    prev_x = enumerator.Current.Key;
                    prev_y = enumerator.Current.Value;
                }
                else
                {
                    prev_x = begin;
                    prev_y = this[begin];
                }
                while (enumerator.MoveNext())
                {
                    next = enumerator.Current;
                    // The first key at or past end cuts the last edge at end with the value there.
                    // For example, with keys 0, 2 and 4, begin 1 and end 3, the edges are 1→2 and
                    // 2→3.
                    if (useEnd && this._f.Compare(next.Key, end) >= 0)
                    {
                        next = new KeyValuePair<T, LinePointValue<T>>(end, this[end]);

                        yield return createEdge();
                        yield break;
                    }
                    yield return createEdge();
                    prev_x = next.Key;
                    prev_y = next.Value;
                }
            }
        }

        //// Computing

        public T DefiniteIntegral(T begin, T end)
        {
            // Swapping the bounds keeps the edge walk ascending. The sign convention for reversed
            // bounds is restored afterwards by applying _f.n to the sum.
            var reverse = this._f.Compare(begin, end) > 0;
            if (reverse)
            {
                TypeInference.Swap(ref begin, ref end);
            }

            var integral = this._f.x0;
            foreach (var edge in this.Edges(begin, end))
            {
                integral = this._f.@add(integral, IntegralCore(edge));
            }

            if (reverse)
            {
                integral = this._f.n(integral);
            }

            return integral;
        }
        public T SquareDefiniteIntegral(T begin, T end)
        {
            var reverse = this._f.Compare(begin, end) > 0;
            if (reverse)
            {
                TypeInference.Swap(ref begin, ref end);
            }

            // Integrate( f(x)^2 dx )
            // a = y1, b = y2 - y1
            // ==> Integrate( (a + bt)^2 x dt )
            // ==> Integrate( (a^2 + ab * 2t + b^2 t^2) x dt )
            // ==> Integrate( a^2 + 2abt + b^2 t^2 ) x
            // ==> a^2 t + abt^2 + 1/3 b^2 t^3 ) x
            // ==> x( a^2 + ab + 1/3 b^2 ), t from 0 to 1

            var _3 = this._f.Info.ConstInt(3);
            // The derivation's a·b + b²/3 is written below as (y2 − y1)(y2 + p2·y1)/3, with a =
            // left_y and b = intercept − left_y. Here intercept is just the right end's Y.
            var square_integral = this._f.x0;
            foreach (var edge in this.Edges(begin, end))
            {
                var right_point = edge.Destination;
                var intercept = right_point.Y;
                var left_point = edge.Origin;
                var left_y = left_point.Y;
                square_integral =
                    this._f.@add(
                        square_integral,
                        _f.mul(
                            this._f.sub(edge.Destination.X, edge.Origin.X),
                            this._f.@add(
                                this._f.mul(left_y, left_y),
                                this._f.div(
                                    this._f.mul(this._f.sub(intercept, left_y), this._f.@add(intercept, this._f.mul(this._f.p2, left_y))),
                                    _3))));
            }

            if (reverse)
            {
                square_integral = this._f.n(square_integral);
            }

            return square_integral;
        }
        /// <summary>
        /// Finds the x, walking from begin forward or backward, at which the accumulated integral
        /// reaches integralValue. If the walk ends first, it returns _f.nul.
        /// </summary>
        public T IntegralInverse(T begin, T integralValue,  bool reverse = false)
        {
            if (this._f.Info.IsSameValue(integralValue, 0))
            {
                return begin;
            }

            var remain = integralValue;
            if (reverse)
            {
                remain = this._f.n(remain);
            }

            // Split edges have no sign change inside them, so the running remainder moves one way
            // within each edge. A sign change between remain and next_remain therefore places the
            // answer inside that edge. The end argument goes unused because useEnd is false.
            foreach (var edge in this.EdgesAbsCore(begin, this._f.x0, false, reverse))
            {
                var next_remain = this._f.sub(remain, IntegralCore(edge));
                var compareResult = this._f.Compare(this._f.mul(remain, next_remain), this._f.x0);
                if (compareResult == 0)
                {
                    // A product that compares equal means the remainder is used up exactly at this
                    // edge's right end.
                    return edge.Destination.X;
                }
                else if (compareResult < 0)
                {
                    return IntegralInverseCore(edge, remain);
                }
                remain = next_remain;
            }

            return this._f.nul;

        }
        /// <summary>
        /// Computes the segment's signed trapezoid area: its width times the sum of the end Ys,
        /// divided by p2.
        /// </summary>
        T IntegralCore(Edge<T> edge)
        {
            var deltaL = this._f.sub(edge.Destination.X, edge.Origin.X); // width
            var area = this._f.mul(deltaL, this._f.div(this._f.@add(edge.Origin.Y, edge.Destination.Y), this._f.p2));
            return area;
        }
        /// <summary>
        /// Returns the x inside edge at which the area from Origin.X reaches remain.
        /// </summary>
        T IntegralInverseCore(Edge<T> edge, T remain)
        {
            var deltaL = this._f.sub(edge.Destination.X, edge.Origin.X); // width
            var deltaY = this._f.sub(edge.Destination.Y, edge.Origin.Y); // height
            if (this._f.Compare(deltaY, this._f.x0) == 0)
            {
                // On a flat edge the area grows linearly, so the offset is remain divided by the
                // constant height.
                return this._f.@add(edge.Origin.X, this._f.div(remain, edge.Origin.Y));
            }
            var k = this._f.div(deltaY, deltaL);
            var _2y1 = this._f.mul(this._f.p2, edge.Origin.Y);
            // Since _8s carries the factor −8, subtracting k·_8s adds 8·k·remain under the root.
            // This gives the discriminant of the quadratic that relates area to offset for slope
            // k.
            var _8s = this._f.mul(this._f.Info.ConstInt(-8), remain);
            var target = this._f.sqrt(this._f.sub(this._f.mul2(_2y1), this._f.mul(k, _8s)));
            if (this._f.Compare(this._f.@add(edge.Origin.Y, edge.Destination.Y), this._f.x0) < 0)
            {
                target = this._f.n(target);
            }

            // x equals (−2y1 ± root)/(2k), the root taking the sign of the edge's values. For example, y1=1, k=2 and remain=2 give (−2+6)/4 = 1.
            var x = this._f.div(this._f.@add(this._f.n(_2y1), target), this._f.mul(this._f.p2, k));

            return this._f.@add(edge.Origin.X, x);

        }

        //// Changing

        public void AddX(T value)
        {
            if (!this._f.Info.IsValid(value))
            {
                return;
            }

            if (this.Count == 0)
            {
                return;
            }

            if (this._f.Info.IsSameValue(value, 0))
            {
                return;
            }

            var reverse = this._f.Compare(value, this._f.x0) < 0;
            // Moving the key farthest in the shift's direction first means a shifted key never
            // lands on a key that has not been moved yet. For example, keys 1 and 2 shifted by +1
            // go 2→3 and then 1→2.
            var start = reverse ? MinKey : MaxKey;

            do
            {
                this[this._f.@add(start, value)] = this[start];
                Remove(start);
            } while (TryGetNextKey(start, out start, !reverse));
        }

        public void CalculateY(Func<T, T> valueSelector)
        {
            var key = this.MinKey;
            do
            {
                // Applies valueSelector to both sides of every stored key, so any jumps are
                // transformed as well.
                this[key] = new LinePointValue<T>(valueSelector(this[key].Previous), valueSelector(this[key].Next));
            } while (this.TryGetNextKey(ref key));
        }



        // Structure

        public Interpolating2DLine(IComparer<T> comparer = null)
            : base(comparer)
        {
            this._f = OperationInfo.GetFunctions<T>(true, true);
            // The default of 1 is the initial InterpolatingDimension.
            this._complete_method = 1;
        }
        
        // Complete: try get out of bounds

        protected sealed override LinePointValue<T> GetValueCore(T key)
        {
            LinePointValue<T> value;
            if (this.TryGetValue(key, out value))
            {
                return value;
            }

            // Between keys a and b the selector takes a's Next and b's Previous. The interpolated
            // value therefore lies on the same straight edge that EdgesCore builds.
            var result = LinerInterpolate(pair => this._f.Compare(pair.Key, key) >= 0 ? pair.Value.Previous : pair.Value.Next, key, this._f.Multiply, this._f, this._f);

            value = new LinePointValue<T>(result);
            return value;
        }

        protected internal sealed override TResult LinerInterpolateOverMax<TResult>(Func<KeyValuePair<T, LinePointValue<T>>, TResult> selector, T key, Func<TResult, T, TResult> multiplyKey, OperationInfo<TResult>.FunctionsSet fr, OperationInfo<T>.FunctionsSet fk)
        {
            T max_key, previous_key;
            LinePointValue<T> max, previous;
            // Fetches the last key and the key just before it.
            this.TryGetNextImpl(this.MaxKey, true, out previous_key, out previous, out max_key, out max);
            // When the last key has a jump, its Next value is continued as a constant. Otherwise
            // the line through the last two keys is extended. For example, (0, 1) and (2, 3) at
            // key 4 give 1 + 2·(4/2) = 5.
            if (!this._f.Equals(max.Previous, max.Next))
            {
                return selector(this.ItemSelector(key, (LinePointValue<T>)max.Next));
            }

            var value_max = selector(this.ItemSelector(max_key, max));
            var value_previous = selector(this.ItemSelector(previous_key, previous));

            return fr.@add(value_previous, multiplyKey(fr.sub(value_max, value_previous), fk.div(fk.sub(key, previous_key), fk.sub(max_key, previous_key))));
        }

        protected internal sealed override TResult LinerInterpolateUnderMin<TResult>(Func<KeyValuePair<T, LinePointValue<T>>, TResult> selector, T key, Func<TResult, T, TResult> multiplyKey, OperationInfo<TResult>.FunctionsSet fr, OperationInfo<T>.FunctionsSet fk)
        {
            T min_key, next_key;
            LinePointValue<T> min, next;
            this.TryGetNextImpl(this.MinKey, false, out next_key, out next, out min_key, out min);
            // Mirror of the over-max case: a jump at the first key continues its Previous value,
            // and otherwise the line through the first two keys is extended backward.
            if (!this._f.Equals(min.Previous, min.Next))
            {
                return selector(this.ItemSelector(key, (LinePointValue<T>)min.Previous));
            }

            var value_next = selector(this.ItemSelector(next_key, next));
            var value_min = selector(this.ItemSelector(min_key, min));

            return fr.@add(value_min, multiplyKey(fr.sub(value_next, value_min), fk.div(fk.sub(key, min_key), fk.sub(next_key, min_key))));
        }



        // IInterpolatingCollection

        private int _complete_method;
        private readonly OperationInfo<T>.FunctionsSet _f;
        /// <summary>
        /// The setter passes the value through TypeInference.LimitMin with 0 before storing it.
        /// </summary>
        public int InterpolatingDimension
        {
            get
            {
                return this._complete_method;
            }
            set
            {
                this._complete_method = TypeInference.LimitMin(value, 0);
            }
        }

        int IInterpolatingCollection<T, LinePointValue<T>>.InterpolatingDimension
        {
            get { return this.InterpolatingDimension; }
        }

        public IInterpolatingCollection<T, TResult> Select<TResult>(Func<LinePointValue<T>, TResult> selector, Func<TResult, T, TResult> multiplyKey)
        {
            // Adapts a selector over values to the base Select, which works on key and value
            // pairs.
            return base.Select(pair => selector(pair.Value), multiplyKey);
        }
    }
}
