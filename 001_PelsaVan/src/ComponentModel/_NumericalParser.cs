using System;
using PelsaVan.Text;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.ComponentModel
{
    /// <summary>
    /// 数值解析器的基类，用于对数值类型进行解析。
    /// </summary>
    /// <typeparam name="T">进行解析的数值类型。</typeparam>
    [Serializable]
    public abstract class NumericalParser<T> : NonElement
    {
        /// <summary>
        /// 16进制字符串的前缀。
        /// </summary>
        public virtual string HexPrefix { get { return "0x"; } }

        /// <summary>
        /// 尝试将指定的16进制的字符串解析成等价的数值，并返回操作是否被成功执行。
        /// </summary>
        /// <param name="s">要解析的16进制字符串。</param>
        /// <param name="format">
        /// 标识字符串的已知格式编号。如果该参数的值为 Unknown，则以最大能力解析该字符串。
        /// </param>
        /// <param name="result">一个输出参数。用于返回等价的数值。</param>
        /// <returns>操作被成功执行则为 true，否则为 false。</returns>
        public virtual bool TryParseHex(string s, NumberFormat format, out T result) { result = default(T); return false; }

        /// <summary>
        /// 尝试将指定的8进制的字符串解析成等价的数值，并返回操作是否被成功执行。
        /// </summary>
        /// <param name="s">要解析的8进制字符串。</param>
        /// <param name="format">
        /// 标识字符串的已知格式编号。如果该参数的值为 Unknown，则以最大能力解析该字符串。
        /// </param>
        /// <param name="result">一个输出参数。用于返回等价的数值。</param>
        /// <returns>操作被成功执行则为 true，否则为 false。</returns>
        public virtual bool TryParseOct(string s, NumberFormat format, out T result) { result = default(T); return false; }

        /// <summary>
        /// 尝试将指定的2进制的字符串解析成等价的数值，并返回操作是否被成功执行。
        /// </summary>
        /// <param name="s">要解析的2进制字符串。</param>
        /// <param name="format">
        /// 标识字符串的已知格式编号。如果该参数的值为 Unknown，则以最大能力解析该字符串。
        /// </param>
        /// <param name="result">一个输出参数。用于返回等价的数值。</param>
        /// <returns>操作被成功执行则为 true，否则为 false。</returns>
        public virtual bool TryParseWord(string s, NumberFormat format, out T result) { result = default(T); return false; }

        /// <summary>
        /// 尝试将指定的失真2进制的字符串解析成等价的数值，并返回操作是否被成功执行。
        /// </summary>
        /// <param name="s">要解析的失真2进制字符串。</param>
        /// <param name="format">
        /// 标识字符串的已知格式编号。如果该参数的值为 Unknown，则以最大能力解析该字符串。
        /// </param>
        /// <param name="result">一个输出参数。用于返回等价的数值。</param>
        /// <returns>操作被成功执行则为 true，否则为 false。</returns>
        public virtual bool TryParseWord5(string s, NumberFormat format, out T result) { result = default(T); return false; }

        /// <summary>
        /// 尝试将指定的1位2进制的字符串解析成等价的数值，并返回操作是否被成功执行。
        /// </summary>
        /// <param name="s">要解析的1位2进制字符串。</param>
        /// <param name="format">
        /// 标识字符串的已知格式编号。如果该参数的值为 Unknown，则以最大能力解析该字符串。
        /// </param>
        /// <param name="result">一个输出参数。用于返回等价的数值。</param>
        /// <returns>操作被成功执行则为 true，否则为 false。</returns>
        public virtual bool TryParseBit(string s, NumberFormat format, out T result) { result = default(T); return false; }

        /// <summary>
        /// 尝试将指定的数值转换为等价的16进制的字符串。
        /// </summary>
        /// <param name="value">要进行转换的数值。</param>
        /// <param name="separator">(可选)每两个字符串之间的分隔符。默认值为半角空格。</param>
        /// <returns>16进制的字符串。</returns>
        public virtual string ToHexString(T value, string separator = " ") { return null; }

        /// <summary>
        /// 尝试将指定的数值转换为等价的8进制的字符串。
        /// </summary>
        /// <param name="value">要进行转换的数值。</param>
        /// <returns>8进制的字符串。</returns>
        public virtual string ToOctString(T value) { return null; }

        /// <summary>
        /// 尝试将指定的数值转换为等价的2进制的字符串。
        /// </summary>
        /// <param name="value">要进行转换的数值。</param>
        /// <returns>2进制的字符串。</returns>
        public virtual string ToWordString(T value) { return null; }

        /// <summary>
        /// 尝试将指定的数值转换为等价的失真2进制的字符串。
        /// </summary>
        /// <param name="value">要进行转换的数值。</param>
        /// <returns>失真2进制的字符串。</returns>
        public virtual string ToWord5String(T value) { return null; }

        /// <summary>
        /// 尝试将指定的数值转换为等价的1位2进制的字符串。
        /// </summary>
        /// <param name="value">要进行转换的数值。</param>
        /// <param name="format">
        /// 标识字符串的格式编号。
        /// </param>
        /// <returns>1位2进制的字符串。</returns>
        public virtual string ToBitString(T value, NumberFormat format) { return null; }

        /// <summary>
        /// 返回当前实例表示的数值类型的格式化信息示意字符串。
        /// </summary>
        /// <returns>当前实例表示的数值类型的格式化信息示意字符串。</returns>
        public override string ToString() { return this.ToTypeString(); }
    }
}
