using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
	/// <summary>文字列を指定した書式で解析するメソッドを表します。</summary>
	/// <typeparam name="T">解析結果の型。</typeparam>
	/// <param name="s">解析する文字列。</param>
	/// <param name="format">書式。</param>
	/// <param name="result">解析結果。</param>
	/// <returns>解析できた場合は true。</returns>
	public delegate bool Parser<T>(string s, NumberFormat format, out T result);
}
