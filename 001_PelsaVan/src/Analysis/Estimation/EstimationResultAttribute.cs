/*
 * Attribute for methods and properties that carries an integer Index and an ExpOutput flag, both
 * plain settable values with no checks; overriding members inherit it and it can be serialized.
 */
using System;

namespace PelsaVan.Analysis.Estimation
{
    /// <summary>
    /// 任意のプロパティまたはメソッドに対して、そのデータの結果を意味するマークを付与し、
    /// パラメータの属性を表します。これはSimultaneousModel クラスの拡張情報取得でのみ使用されます。
    /// 「モデル名:変数名」または「モデル名:変数名:パラメータ」の名称に依存しているため、必ず指定してください。
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property, Inherited = true)]
    [Serializable]
    public sealed class EstimationResultAttribute : Attribute
    {
        private int _index;
        private bool _exp;

        public int Index { get { return _index; } set { _index = value; } }

        public bool ExpOutput { get { return _exp; } set { _exp = value; } }
    }
}
