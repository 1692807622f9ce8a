/*
 * Compiles C# statement text into a static method that returns T and exposes it as a Func<T>.
 * Statements can be read from the console line by line. ToReturnCode completes them with a return
 * statement, choosing the form from IsBlockCode and IsInputCode applied to the last statement.
 * CreateCode wraps the body in the class and method named at construction, and CompileFunction
 * compiles it through the base compiler. CompiledValue runs that chain and invokes the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Linq.Expressions;
using System;
using System.Text.RegularExpressions; //RegexOptions


namespace PelsaVan.Reflection {

	/// <summary>
	/// C#コードをコンパイルして実行する 読み取り専用クラス
	/// </summary>
	/// 
	public partial class CSharpFunctionCompiler<T> : CSharpDLLCompiler {
		private readonly string _class_name;
		private readonly string _method_name;

		public CSharpFunctionCompiler(string assemblyName = null, CompilerOptions  options = CompilerOptions.CompoundSimple, string className = "MethodClass", string methodName = "MethodFunction") : base(assemblyName, options) {
			Checker.ArgumentNotNull(className);
			Checker.ArgumentNotNull(methodName);
			Checker.ArgumentTrue(className.Length > 0);
			Checker.ArgumentTrue(methodName.Length > 0);
			_class_name = className;
			_method_name = methodName;
		}
		
		//初期化時に指定
		public string ClassName{ get{ return _class_name;} }
		public string MethodName{ get{ return _method_name;} }

		/// <summary>
		/// コードを行単位に入力する。
		/// WindowsForms等では利用不能。
		/// </summary>
		/// <returns>The code.</returns>
		/// <param name="header">各行の入力前に出力する文字列</param>
		public static string ReadStatement(string header = ""){
			header = header ?? "";
			// Joins the lines and collapses each run of whitespace and semicolons that ends in a
			// semicolon into a single ';', so "x = 1;  ;;" becomes "x = 1;".
			var items = ReadInnerStatements(header).ToSingleStringLines().ReplaceByRegexWithoutTags(@"([\s\r\n]*;+)+", ";", RegexOptions.None);

			return items;
		}
		/// <summary>
		/// Keeps prompting until every '(' and '{' read so far is closed and the last non-empty
		/// line ends with ';' or '}'. Blank lines are dropped and leave the continuation flag
		/// unchanged. For example, "if (a) {" raises the brace level to 1, so reading goes on until
		/// the matching '}'.
		/// </summary>
		private static IEnumerable<string> ReadInnerStatements(string header){
			int level_parenthesis = 0;
			int level_curly = 0;
			bool continue_state = false;
			do{
				System.Console.Write(header);
				var line = System.Console.ReadLine().TrimEnd();
				level_parenthesis += line.Count(c => c == '(');
				level_parenthesis -= line.Count(c => c == ')');
				level_curly += line.Count(c => c == '{');
				level_curly -= line.Count(c => c == '}');
				if (line.Length > 0){
					yield return line;
					continue_state = !line.EndsWith(";") && !line.EndsWith("}");
				}
			}while(level_parenthesis > 0 || level_curly > 0 || continue_state);
		}

		/// <summary>
		/// StatementsにReturnが含まれるかに関わらず、
		/// Returnを含まないStatementsにReturnを含む文を追加する。
		/// ※ReturnのためのStatementが、１行として入力されるのを許容している。
		/// </summary>
		/// <returns>The return code.</returns>
		/// <param name="statements">Statements.</param>
		public static string ToReturnCode(IEnumerable<string> statements){
			Checker.ArgumentNotNull(statements);
			var items = 
				statements.
				Where().
				Select(statement => 
					statement.Trim(' ', '\t', '\r', '\n')).
				Where( statement => 
					statement.Length > 0). ToArray();
			statements = items;
			// A return is only recognised when the statement starts with "return " plus a space,
			// so a bare "return;" falls through to the block test and gets a default return
			// appended.
			if (!statements.Any(statement => statement.StartsWith("return "))){
				var type_name = typeof(T).FullName;
				var last = items.LastOrDefault("");
				// Example with T as int: a last statement "x = 5;" is an assignment, so "return
				// default(System.Int32);" is appended, while "x + 1;" is replaced by "return
				// (System.Int32)(x + 1);". The replacement writes into items, which statements
				// still refers to at that point.
				if (IsBlockCode(last) || IsInputCode(last)){
					//処理文や オブジェクト代入文だ。何らかの方法で return 文を追加してやる。
					statements = statements.ConcatItem("return default(" + type_name + ");");
				}else{
					//最後が return文でなく、ブロック文でも代入文でもないものは、
					//" return (型名)( 最後の文=演算子等のない演算はすべて数値演算化？し文字列化すると元がかけるも ) "
					//型名が謎だがそのため都度変える必要があり、 return文を強制的に入れることが困難なことがある。
					items[items.Length - 1] = "return (" + type_name + ")(" + last.TrimEnd(';') + ");";
				}
			}
			return statements.ToSingleStringLines();
		}
		/// <summary>
		/// 行の先頭の記号から判断し
		/// ブロック文である場合は真。
		/// ブロック文でない場合は偽。
		/// </summary>
		/// <param name="statement">Statement.</param>
		public static bool IsBlockCode(string statement) {
			Checker.ArgumentNotNull(statement);
			// A keyword only counts when the next character cannot continue an identifier, so "format(x)" does not match "for".
			var keywords = new string[]{"{", "if", "for", "while", "do", "switch", "return"};
			foreach(var keyword in keywords){
				if (statement.StartsWith(keyword) && (keyword == "{" || statement.Length == keyword.Length || !(char.IsLetterOrDigit(statement[keyword.Length]) || statement[keyword.Length] == '_'))){
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// 行に "=" を含みかつ"==" でないものが存在するのならば、
		/// 代入文であり、真となる。
		/// 代入文でない場合は偽。
		/// </summary>
		/// <returns><c>true</c>, if input code was ise, <c>false</c> otherwise.</returns>
		/// <param name="statement">Statement.</param>
		public static bool IsInputCode(string statement) {
			Checker.ArgumentNotNull(statement);
			// Needs an '=' that is not preceded by '=', '!', '<' or '>' (unless preceded by << or
			// >>) and is followed by something other than '=' or '>'. So "x += 1" and "y <<= 2"
			// match, while "a == b", "a <= b" and "x => x" do not; block statements are excluded
			// first.
			var result = (!CSharpFunctionCompiler<object>.IsBlockCode(statement)) && statement.ContainsMatch(@"([^=!<>]|<<|>>)=[^=>]");
			return result;
		}

		public string CreateCode(string methodInnerCode, bool usingAllNameSpace = true){
			Checker.ArgumentNotNull(methodInnerCode);
			IEnumerable<string> using_strings = Enumerable.Empty<string>();
			if (usingAllNameSpace){
				// Each distinct namespace of the referenced assemblies becomes a using directive,
				// so the body can name their types unqualified.
				using_strings = ReferencedAssemblies.SelectMany(a => a.GetNamespaces()).Distinct().ToArray();
			}
			// Produces the using lines, then public static class ClassName holding public static T
			// MethodName() with methodInnerCode as its body verbatim; no namespace is emitted.
			StringBuilder sb = new StringBuilder(using_strings.Select( ns => "using " + ns + ";").ToSingleStringLines())
				.AppendLine()
				.Append("public static class ").AppendLine(ClassName)
				.AppendLine("{")
				.Append("public static ").Append(typeof(T).ToTypeString(TypeStringFormats.WithNamespace)).Append(" ").Append(MethodName).AppendLine("()")
				.AppendLine("{")
				.AppendLine(methodInnerCode)
				.AppendLine("}")
				.AppendLine("}")
			;
			var text = sb.ToString();
			return text;
		}

		public Func<T> CompileFunction(string methodInnerCode, bool usingAllNameSpace = true, System.IO.TextWriter writer = null){
			Checker.ArgumentNotNull(methodInnerCode);
			var text = CreateCode(methodInnerCode, usingAllNameSpace);
			// The class is looked up by ClassName alone because the generated code declares no
			// namespace; the delegate is built only when Compile yields an assembly and the method
			// is found.
			var result = Compile(writer, new []{ text}).Cache().IfNotNull(
				asm => asm.GetType(ClassName).GetMethod(MethodName).Cache().IfNotNull(
					method => ExpressionForDelegates.ToDelegate<Func<T>>(method)));
			return result;
		}
		
		public virtual T CompiledValue(string methodInnerCode, bool usingAllNameSpace = true){
			var function = this.CompileFunction(methodInnerCode, usingAllNameSpace);
			// Checker rejects a null delegate here, before the call, when compilation produced
			// nothing.
			Checker.NotNull(function);
			return function();
		}
	}
}
