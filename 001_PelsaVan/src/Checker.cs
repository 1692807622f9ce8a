/*
 * Provides guard methods that throw, or for NotSupported return, exceptions from a family of
 * Trace* types, plus a test for cycles in chains of linked objects. Each guard that takes
 * skipTrace adds one for its own frame before passing the count on. This keeps nested calls
 * consistent, such as ShouldNotBeNull into StateTrue or ArgumentInnerRange into ArgumentNotNull,
 * and the exception constructors add one more when they ask ModuleInfo.GetStackFrames for frames.
 * The Trace* exceptions store those frames when the object is constructed and override StackTrace
 * to format them, in place of the runtime's throw-point trace.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.IO;

using PelsaVan.Reflection;
using PelsaVan.ComponentModel;

namespace PelsaVan {
	/// <summary>プログラム中のオブジェクトなどの状態を調べるメソッド集です。</summary>
	public static class Checker {
		#region 

		/// <summary>
		/// Declared with new and hidden from IntelliSense, so object's static Equals and
		/// ReferenceEquals do not show up among the checker methods; both just forward to object.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public new static bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public new static bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }

		#endregion
		#region Inform
		/// <summary>リフレクションのスタックを伴い、内容をInformします。</summary>
		/// <param name="errorInformer">省略時はConsole.Errorです。</param>
		public static void Inform(this Exception e, TextWriter errorInformer = null) { (errorInformer ?? Console.Error).WriteLine(e); }

		#endregion
		#region CheckReference

		/// <summary>オブジェクトが ベースオブジェクトを循環参照し続けるかどうか検査します。</summary>
		public static bool ExistsReferenceLoop<T>(T obj) where T : class {
			// The next link is the object's CompositeBase when it is an IComposite<T>, and null
			// otherwise, which ends the walk.
			return ExistsReferenceLoop(obj, base_obj => {
				var cast = base_obj.Cache();
				return cast.IfIs<IComposite<T>, T>(c => c.CompositeBase, (T)null);
			});
		}

		/// <summary>オブジェクトが 次オブジェクトを循環参照し続けるかどうか検査します。</summary>
		public static bool ExistsReferenceLoop<T>(T obj, Func<T, T> getNextObj) where T : class {
			// A null step function is a caller error, but a null start object is simply a chain
			// with no loop.
			ArgumentNotNull(getNextObj);

			if (obj == null) return false;

			// Two-pointer cycle search: pre moves one link per pass and next moves two, so in a
			// loop next eventually lands on pre. Example A→B→A: pre=A, next=B, no match; pre=B,
			// next=A, then the loop step makes next=B, which equals pre, so the result is true.
			T pre = obj;
			// getNextObj must return the same successor each time it is called on an object,
			// because pre walks the same links that next has already walked.
			for (T next = getNextObj(obj); next != null; next = getNextObj(next)) {
				if (object.ReferenceEquals(pre, next)) {
					return true;
				}
				pre = getNextObj(pre);
				next = getNextObj(next);

				// Reaching a null from either pointer means the chain ends, so there can be no
				// loop; for example, A→B→null returns false.
				if (pre == null || next == null) break;
			}
			return false;
		}
		#endregion
		#region Checker

		/// <summary>
		/// A null object is reported as an InvalidOperationException through StateTrue, not as a
		/// NullReferenceException. The object is returned so the check can be chained inline.
		/// </summary>
		public static T ShouldNotBeNull<T>(this T obj, int skipTrace = 1, string message = null) where T : class {
			StateTrue(obj != null, skipTrace + 1, message);
			return obj;
		}

		/// <summary>
		/// The exception is returned rather than thrown so callers write throw
		/// Checker.NotSupported(). Its frames are captured here, not where it is thrown.
		/// </summary>
		public static Exception NotSupported(int skipTrace = 1, string message = null) {
			if (message == null) {
				return new TraceNotSupportedException(skipTrace + 1);
			} else {
				return new TraceNotSupportedException(skipTrace + 1, message);
			}
		}

		/// <summary>指定した条件を満たすかどうか見ます。</summary>
		public static void StateTrue(bool objState, Func<string> message, int skipTrace = default(int)) {
			// The message factory runs only when the condition fails, so building the text costs
			// nothing on success.
			if (!objState) {
				throw message == null ? new TraceInvalidOperationException(skipTrace + 1) : new TraceInvalidOperationException(skipTrace + 1, message());
			}
		}
		public static void StateTrue(bool objState, int skipTrace = 1, string message = null) {
			if (!objState) {
				throw message == null ? new TraceInvalidOperationException(skipTrace + 1) : new TraceInvalidOperationException(skipTrace + 1, message);
			}
		}
		/// <summary>
		/// Passes 2 so that the extra frame of this overload is skipped, matching a direct call to
		/// the full overload with its default.
		/// </summary>
		public static void StateTrue(bool objState, string message) { StateTrue(objState, 2, message); }

		/// <summary>指定した条件を満たさない場合例外を送出します。</summary>
		public static void NotNull<T>(this T obj, int skipTrace = 1, string message = null) where T : class {
			// Unlike ArgumentNotNull, this reports the failure as a NullReferenceException, for a
			// null receiver rather than a null argument.
			if (obj == null) {
				throw message == null ? new TraceNullReferenceException(skipTrace + 1) : new TraceNullReferenceException(skipTrace + 1, message);
			}
		}
		/// <summary>指定した条件を満たさない場合例外を送出します。</summary>
		public static void ArgumentNotNull<T>(T arg, int skipTrace = 1, string message = null) where T : class {
			if (arg == null) {
				throw message == null ? new TraceArgumentNullException(skipTrace + 1) : new TraceArgumentNullException(skipTrace + 1, message);
			}
		}
		/// <summary>指定した条件を満たさない場合例外を送出します。paramName は引数の名前です。</summary>
		public static void ArgumentNotNull<T>(T arg, string paramName) where T : class { ArgumentNotNull(arg, 2, paramName); }
		/// <summary>指定した条件を満たさない場合例外を送出します。</summary>
		public static void ArgumentTrue(bool argValue, int skipTrace = 1, string message = null) {
			if (!argValue) {
				throw message == null ? new TraceArgumentException(skipTrace + 1) : new TraceArgumentException(skipTrace + 1, message);
			}
		}
		/// <summary>
		/// The text lands in ArgumentException's message slot, not in ParamName.
		/// </summary>
		public static void ArgumentTrue(bool argValue, string paramName) { ArgumentTrue(argValue, 2, paramName); }

		/// <summary>Dictionaryに指定した要素があるか調べます。</summary>
		public static void ArgumentInnerRange<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey argKey, int skipTrace = 1, string message = null) {
			// A null dictionary raises ArgumentNullException with the same message, before any key
			// lookup.
			ArgumentNotNull(dict, skipTrace + 1, message);

			if (dict.ContainsKey(argKey)) return;

			throw message == null ? new TraceArgumentOutOfRangeException(skipTrace + 1) : new TraceArgumentOutOfRangeException(skipTrace + 1, message);
		}
		/// <summary>配列に指定した要素があるか調べます。</summary>
		public static void ArgumentInnerRange<T>(IList<T> array, int argIndex, int skipTrace = 1, string message = null) {
			ArgumentNotNull(array, skipTrace + 1, message);

			// A list that is also keyed by int is checked by key, so sparse indexes are accepted.
			// A plain list needs 0 <= index < Count; for example, with Count 3, index 3 throws.
			var dict = array as IDictionary<int, T>;
			if (dict != null) {
				if (dict.ContainsKey(argIndex)) return;
			} else {
				if (0 <= argIndex && argIndex < array.Count) return;
			}

			throw message == null ? new TraceArgumentOutOfRangeException(skipTrace + 1) : new TraceArgumentOutOfRangeException(skipTrace + 1, message);
		}
		/// <summary>配列に指定した要素があるか調べます。</summary>
		public static void ArgumentInnerRange(int length, IndexRange argRange, int skipTrace = 1, string message = null) {
			// argRange must lie inside the range built from length.
			if (!IndexRange.FromLength(length).Contains(argRange)) {
				throw message == null ? new TraceArgumentOutOfRangeException(skipTrace + 1) : new TraceArgumentOutOfRangeException(skipTrace + 1, message);
			}
		}
		public static void ArgumentInnerRange(int length, IndexRange argRange, string paramName) { ArgumentInnerRange(length, argRange, 2, paramName); }
		/// <summary>配列に指定した要素があるか調べます。</summary>
		public static void ArgumentInnerRange(int listLength, int argIndex, int skipTrace = 1, string message = null) {
			// The valid indexes are 0 to listLength-1, so a listLength of 0 rejects every index.
			if (argIndex < 0 || listLength <= argIndex) {
				throw message == null ? new TraceArgumentOutOfRangeException(skipTrace + 1) : new TraceArgumentOutOfRangeException(skipTrace + 1, message);
			}
		}
		/// <summary>文字列中に指定した文字があるかを検査します。</summary>
		public static void ArgumentInnerRange(string text, int argIndex, int skipTrace = 1, string message = null) {
			// Null text fails before its Length is read; after that, the index must fall within 0
			// to Length-1.
			ArgumentNotNull(text, skipTrace + 1, message);
			ArgumentInnerRange(text.Length, argIndex, skipTrace + 1, message);
		}
		/// <summary>行列に指定した要素があるかを検査します。</summary>
		public static void ArgumentInnerRange<T>(T[,] matrix, int argIndexL, int argIndexR, int skipTrace = 1, string message = null) {
			ArgumentNotNull(matrix, skipTrace + 1, message);
			// The left index is checked against dimension 0 (rows) and the right against dimension
			// 1. For a 2×3 matrix, (1,2) passes and (2,0) throws.
			ArgumentInnerRange(matrix.GetLength(0), argIndexL, skipTrace + 1, message);
			ArgumentInnerRange(matrix.GetLength(1), argIndexR, skipTrace + 1, message);
		}

		#endregion
	}


	internal partial class TraceAssertionException : Exception {
		/// <summary>
		/// Frames captured at construction; StackTrace formats these.
		/// </summary>
		private readonly System.Diagnostics.StackFrame[] _stack;
		private readonly object _result;
		/// <summary>
		/// The result is kept both in Result and in Data["TestResult"], so it also shows up in
		/// generic exception logging.
		/// </summary>
		internal TraceAssertionException(int skipFrames, string message, object result)
			: base(message) {
			this._stack = ModuleInfo.GetStackFrames(skipFrames + 1);
			this._result = result;
			Data["TestResult"] = result;
		}
		/// <summary>
		/// Reuses the inner exception's message and keeps it as InnerException.
		/// </summary>
		internal TraceAssertionException(int skipFrames, Exception inner, object result)
			: base(inner.Message, inner) {
			this._stack = ModuleInfo.GetStackFrames(skipFrames + 1);
			this._result = result;
			Data["TestResult"] = result;
		}

		public object Result { get { return _result; } }

		public override string StackTrace {
			get { return this._stack.ToInformationLines().ToSingleStringLines(); }
		}
	}
	internal partial class TraceArgumentException : ArgumentException {
		private readonly System.Diagnostics.StackFrame[] _stack;
		internal TraceArgumentException(int skipFrames) : base() { this._stack = ModuleInfo.GetStackFrames(skipFrames + 1); }
		internal TraceArgumentException(int skipFrames, string message) : base(message) { this._stack = ModuleInfo.GetStackFrames(skipFrames + 1); }

		public override string StackTrace {
			get { return this._stack.ToInformationLines().ToSingleStringLines(); }
		}
	}
	internal partial class TraceArgumentOutOfRangeException : ArgumentOutOfRangeException {
		private readonly System.Diagnostics.StackFrame[] _stack;
		internal TraceArgumentOutOfRangeException(int skipFrames) : base() { this._stack = ModuleInfo.GetStackFrames(skipFrames + 1); }
		internal TraceArgumentOutOfRangeException(int skipFrames, string message) : base(message) { this._stack = ModuleInfo.GetStackFrames(skipFrames + 1); }

		public override string StackTrace {
			get { return this._stack.ToInformationLines().ToSingleStringLines(); }
		}
	}
	internal partial class TraceArgumentNullException : ArgumentNullException {
		private readonly System.Diagnostics.StackFrame[] _stack;
		/// <summary>
		/// ArgumentNullException's single-string base constructor takes a parameter name, so the
		/// text passed by ArgumentNotNull becomes ParamName.
		/// </summary>
		internal TraceArgumentNullException(int skipFrames) : base() { this._stack = ModuleInfo.GetStackFrames(skipFrames + 1); }
		internal TraceArgumentNullException(int skipFrames, string message) : base(message) { this._stack = ModuleInfo.GetStackFrames(skipFrames + 1); }

		public override string StackTrace {
			get { return this._stack.ToInformationLines().ToSingleStringLines(); }
		}
	}
	internal partial class TraceNullReferenceException : NullReferenceException {
		private readonly System.Diagnostics.StackFrame[] _stack;
		internal TraceNullReferenceException(int skipFrames) : base() { this._stack = ModuleInfo.GetStackFrames(skipFrames + 1); }
		internal TraceNullReferenceException(int skipFrames, string message) : base(message) { this._stack = ModuleInfo.GetStackFrames(skipFrames + 1); }

		public override string StackTrace {
			get { return this._stack.ToInformationLines().ToSingleStringLines(); }
		}
	}
	internal partial class TraceNotSupportedException : NotSupportedException {
		private readonly System.Diagnostics.StackFrame[] _stack;
		internal TraceNotSupportedException(int skipFrames) : base() { this._stack = ModuleInfo.GetStackFrames(skipFrames + 1); }
		internal TraceNotSupportedException(int skipFrames, string message) : base(message) { this._stack = ModuleInfo.GetStackFrames(skipFrames + 1); }

		public override string StackTrace {
			get { return this._stack.ToInformationLines().ToSingleStringLines(); }
		}
	}
	internal partial class TraceInvalidOperationException : InvalidOperationException {
		private readonly System.Diagnostics.StackFrame[] _stack;
		internal TraceInvalidOperationException(int skipFrames) : base() { this._stack = ModuleInfo.GetStackFrames(skipFrames + 1); }
		internal TraceInvalidOperationException(int skipFrames, string message) : base(message) { this._stack = ModuleInfo.GetStackFrames(skipFrames + 1); }

		public override string StackTrace {
			get { return this._stack.ToInformationLines().ToSingleStringLines(); }
		}
	}
}
