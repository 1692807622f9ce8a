/*
 * Benchmarks delegates and reports their timing to the console, and supplies a text progress
 * counter with an estimate of the time left. Invoke times the target through CheckAction, which
 * keeps the best of CheckCount runs, then times an empty loop of loopCount iterations the same way
 * and subtracts it as overhead. WriteTick prints the per-iteration time and rate, and the label
 * follows on the same line. CountDown is driven in order StartText, then ProgressText for each
 * step, then CompleteText. Each call returns a string ending in a carriage return, which the
 * caller writes to redraw one console line.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Diagnostics;

using PelsaVan.Text;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Reflection {
	/// <summary>メソッドの動作時間を数えます。</summary>
	public static partial class MethodTimer {
		/// <summary>
		/// The number of timed runs per measurement, 16 unless CheckCount changes it. At least one
		/// run is needed, or the results stay infinite.
		/// </summary>
		private static int __check_count;

		#region 

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public new static bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public new static bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }

		#endregion
		#region 

		static MethodTimer() {
			__check_count = 16;
		}

		/// <summary>
		/// Keeps the minimum over the runs, taken separately for seconds and for ticks. setting
		/// runs before the stopwatch starts and invoked after it stops, so neither is counted in
		/// the time.
		/// </summary>
		private static void CheckAction(Stopwatch stopWatch, Action method, Action setting, Action<TimeSpan> invoked, out double second, out double tick) {
			second = double.PositiveInfinity;
			tick = double.PositiveInfinity;
			for (int ind = 0; ind < __check_count; ind++) {
				if (setting != null) setting();
				stopWatch.Reset();
				stopWatch.Start();
				method();
				stopWatch.Stop();
				second = Math.Min(second, stopWatch.Elapsed.TotalSeconds);
				tick = Math.Min(tick, stopWatch.ElapsedTicks);
				if (invoked != null) invoked(stopWatch.Elapsed);
			}
		}


		/// <summary>
		/// Times loopMethod with the same best-of-N method and subtracts it, so that only the work
		/// beyond the bare loop is reported.
		/// </summary>
		private static void WriteTick(double second, double tick, Stopwatch stopWatch, Action loopMethod, long loopCount) {
			double sec_blank, tic_move;
			MethodTimer.CheckAction(stopWatch, loopMethod, null, null, out sec_blank, out tic_move);
			WriteTick(second - sec_blank, tick - tic_move, loopCount);
		}
		private static void WriteTick(double second, double tick, double loopCount) {
			Console.Write("PAST = ");
			Console.Write((second / loopCount).ToString("E3"));
			Console.Write(" [s]");
			Console.Write(" / ");
			Console.Write((tick / loopCount).ToString("F3"));
			Console.Write(" [tick]");
			Console.Write(" / ");

			// The rate uses total seconds over loopCount and is scaled by 1000 per step. For
			// example, 1000 loops in 0.002 s gives 500000 Hz, printed as 500.000 KHz.
			double hertz = loopCount / second;
			string footer = " [Hz]";
			if (hertz > 1000) {
				hertz /= 1000;
				footer = " [KHz]";
			}
			if (hertz > 1000) {
				hertz /= 1000;
				footer = " [MHz]";
			}
			var num_text = hertz.ToString("N3");
			// Right-aligns the rate in 8 columns.
			Console.Write(' '.Repeat(8 - num_text.Length) + num_text);
			Console.Write(footer);
			Console.Write(" : ");
		}
		#endregion
		#region 

		/// <summary>CheckActionの試行回数を取得/設定します。</summary>
		public static int CheckCount { get { return MethodTimer.__check_count; } set { MethodTimer.__check_count = value.LimitMin(1); } }
		
		public static void Invoke(string text, Action method, long loopCount = 1, Action loopMethod = null, Action setting = null, Action<TimeSpan> invoked = null) {
			Checker.ArgumentNotNull(method);
			text = text ?? method.Method.Name;
			var stopWatch = new Stopwatch();

			double second_blank, tick_blank;
			CheckAction(stopWatch, method, setting, invoked, out second_blank, out tick_blank);
			// The default baseline is an empty loop of loopCount iterations, which assumes that
			// method itself loops loopCount times.
			loopMethod = loopMethod ?? (() => { for (int i = 0; i < loopCount; i++) { } });

			WriteTick(second_blank, tick_blank, stopWatch, loopMethod, loopCount);
			
			Console.WriteLine(text);
		}
		public static void Invoke<T>(string text, Func<T> method, long loopCount = 1, Func<T> loopMethod = null, Action setting = null, Action<TimeSpan, T> invoked = null) {
			Checker.ArgumentNotNull(method);
			text = text ?? method.Method.Name;
			var stopWatch = new Stopwatch();

			var answer = default(T);
			// A no-op default lets the wrapper below call invoked unconditionally. It receives the
			// value returned by the run just timed.
			invoked = invoked ?? ((span, ans) => { });
			double second_blank, tick_blank;
			CheckAction(stopWatch, () => answer = method(), setting, span => invoked(span, answer), out second_blank, out tick_blank);

			Func<T> inner_loop = loopMethod ?? (() => { for (int i = 0; i < loopCount; i++) { } return default(T); });
			
			WriteTick(second_blank, tick_blank, stopWatch, () => inner_loop(), loopCount);

			Console.WriteLine(text);
		}


		public static CountDown Count(int maxCount) {
			var counter = new CountDown(maxCount);
			return counter;
		}
		public sealed partial class CountDown : NonElement, IDisposable {
			private static readonly string __footer2;
			private static readonly string __footer3;
			private static readonly string __footer4;
			private static readonly string __footer5;
			private static readonly string __footer6;
			private int _count;
			private readonly string _footer;
			private readonly NumberFormatEditable _format;
			private readonly NumberFormatEditable _format_time;
			private double _left_time;
			private readonly int _max_count;
			private readonly Stopwatch _sw;

			static CountDown() {
				__footer2 = " [sec]";
				__footer3 = " [min]";
				__footer4 = " [h]  ";
				__footer5 = " [day]";
				__footer6 = " year ";
			}

			internal CountDown(int max) {
				this._sw = new Stopwatch();
				this._format = NumberFormats.Integer(8, TextAlignment.Right);
				this._format_time = NumberFormats.Real(1, 12, TextAlignment.Right | TextAlignment.ProhibitCutHead, "");
				Checker.ArgumentTrue(max > 0);
				this._max_count = max;
				this._footer = " / " + this._max_count + "  ";
			}

			public int TextCount { get { return this._format.Length+ this._footer.Length + this._format_time.Length+ __footer2.Length; } }
			public int MaxCount { get { return this._max_count; } }
			public int Count { get { return this._count; } }


			public static string TimeFooter(ref double second) {
				if (second < 200) {
					return __footer2;
				}
				// Each step converts second in place into the next unit. For example, 7200 s
				// becomes 120 min, which is below 200, so it shows as 120 [min]. All footers are 6
				// characters wide, so lines overwrite evenly.
				second = second / 60;
				if (second < 200) {
					return __footer3;
				}
				second = second / 60;
				if (second < 100) {
					return __footer4;
				}
				second = second / 24;
				if (second < 100) {
					return __footer5;
				}
				second = second / 365.25;
				return __footer6;
			}

			public string StartText() {
				if (!this._sw.IsRunning) {
					this._sw.Start();
					this._count = 0;
					this._left_time = double.NaN;
					// Resets the count and the estimate, then emits the first progress line, which
					// already counts 1, on a fresh line.
					return "\r\n" + this.ProgressText();
				}
				return null;
			}
			public string ProgressText() {
				if (this._sw.IsRunning) {
					this._count++;
					var span = this._sw.Elapsed;
					// The remaining time, in seconds, is the elapsed time per completed step times
					// the steps left. For example, 10 s after step 5 of 20 gives 10*15/5 = 30.
					double rest_millisec = span.TotalSeconds * (this._max_count - this._count) / this._count;
					string text = this.ToString();
					if (double.IsNaN(this._left_time)) {
						this._left_time = rest_millisec;
					} else {
						// Each new estimate is averaged with the stored one. For example, a stored
						// 40 and a new 30 give 35, which damps jumps between steps.
						this._left_time = rest_millisec = (this._left_time + rest_millisec) / 2;
					}
					string footer = TimeFooter(ref rest_millisec);
					text += rest_millisec.ToString(this._format_time) + footer;
					return text + '\r';
				}
				return null;
			}
			public string CompleteText() {
				if (this._sw.IsRunning) {
					this._sw.Stop();
					return this.DeleteText();
				}
				return null;
			}
			public string DeleteText() {
				// Blanks a full line of TextCount characters and returns to its start.
				return ' '.Repeat(this.TextCount) + '\r';
			}

			/// <summary>
			/// Stops the timer but discards the clearing text, so disposing prints nothing.
			/// </summary>
			void IDisposable.Dispose() {
				this.CompleteText();
			}

			public sealed override string ToString() {
				return this._count.ToString(this._format) + this._footer;
			}
		}
		#endregion
	}
}
