using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Linq.Expressions;
using System.Xml;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Text;
using PelsaVan.Collections.Generic;
using PelsaVan.IO;

namespace PelsaVan.Xml
{
    /// <summary>
    /// 文字列を扱うオーナー派生クラスの XmlDocument クラスに対し、継承による特殊メンバアクセスの仕様制限を緩和しつつストリーム・ファイル IO から取得したタグをチェインのように繋げて応用とするクラスを表します。
    /// </summary>
    public abstract class XmlChain : ElementValue<XmlChain>
    {
        /// <summary>
        /// This is one shared empty list used as the default for parents and attributes, so no new
        /// list is made for nodes without them.
        /// </summary>
        internal static ReadOnlyVector<XmlChain> __null_list = new XmlChain[0].ToReadOnlyVector();

        #region メソッド - モノ

        /// <summary>
        /// 発信元オーナーの XmlDocument を格納する新しいインスタンスを取得します。
        /// </summary>
        /// <returns>発信元オーナーの XmlDocument を格納する新しいインスタンス。</returns>
        protected abstract internal XmlDocument GetOwnerDocument();

        /// <summary>
        /// 発信元オーナーの XmlNode を格納する新しいインスタンスを取得します。
        /// </summary>
        /// <returns>発信元オーナーの XmlNode を格納する新しいインスタンス。</returns>
        protected abstract internal XmlNode GetCurrentNode();

        /// <summary>
        /// 子孫の XmlChain を格納する新しいインスタンスを取得します。
        /// </summary>
        /// <returns>子孫の XmlChain を格納する新しいインスタンス。</returns>
        public abstract IEnumerable<XmlChain> GetChildNodes();

        // OPT 暗黙変換

        /// <summary>
        /// XmlNode から XmlChain 変換を実行します。
        /// </summary>
        /// <param name="owner">格納する XmlNode。</param>
        public static implicit operator XmlChain(XmlNode owner) { return new XmlChainCache(owner); }

        // OPT static 静的メンバ
        
        /// <summary>
        /// 現バージョンの xml 形式のドキュメント定形を作成します。
        /// </summary>
        /// <param name="encoding">ドキュメントのエンコード。</param>
        /// <returns>現バージョンの xml 形式のドキュメント定形。</returns>
        public static XmlChain NewDocument(Encoding encoding = null)
        {
            XmlDocument myDocument = new XmlDocument();
            // A null encoding leaves the declaration without an encoding attribute; otherwise the
            // web name is used in upper case, so UTF-8 gives "UTF-8".
            myDocument.AppendChild(myDocument.CreateXmlDeclaration("1.0", encoding == null ? null : encoding.WebName.ToUpper(), null));
            // The document goes back through the implicit conversion, so the result wraps the
            // document node itself and added tags become root elements.
            return myDocument;
        }

        /// <summary>
        /// xml ファイルを解析して XmlChain を取得します。
        /// </summary>
        /// <param name="stream">xml を読み取るストリーム。</param>
        /// <returns>作成された XmlChain のインスタンス。</returns>
        public static XmlChain LoadDocument(StreamInfo stream) { return new XmlChainReader(stream); }

        /// <summary>
        /// The element is created from the owning document and appended to the current node; this
        /// method returns the new element, while the public methods return this chain.
        /// </summary>
        private XmlElement AddNodeCore(string name)
        {
            Checker.ArgumentNotNull(name, 2);

            XmlDocument myDocument = this.GetOwnerDocument();
            XmlElement myNewElement = myDocument.CreateElement(name);
            this.GetCurrentNode().AppendChild(myNewElement);
            return myNewElement;
        }
            
        /// <summary>
        /// ドキュメントまたは対象ノードへタグを 1 つ追加します。
        /// </summary>
        /// <param name="name">タグ名。</param>
        /// <param name="innerFunction">タグの中に入れる内容に関する処理。</param>
        /// <returns>自身のインスタンス。</returns>
        public XmlChain AddNode(string name, Action<XmlChain> innerFunction = null)
        {
            XmlElement newElement = this.AddNodeCore(name);
            // The new element is passed through the implicit conversion, so innerFunction adds
            // content inside the new tag, not beside it.
            if (innerFunction != null) innerFunction(newElement);

            return this;
        }

        /// <summary>
        /// ドキュメントまたは対象ノードへタグを 2 階層を 1 つ追加します。
        /// </summary>
        /// <param name="name">タグ名。（1 階層）</param>
        /// <param name="nameSub">タグ名。（2 階層）</param>
        /// <param name="subInnerFunction">タグの中に入れる内容に関する処理。</param>
        /// <returns>自身のインスタンス。</returns>
        public XmlChain AddNode(string name, string nameSub, Action<XmlChain> subInnerFunction = null)
        {
            // This nests nameSub inside name; for ("a", "b") it produces <a><b/></a> under the
            // current node.
            this.AddNode(name, inner => inner.AddNode(nameSub, subInnerFunction));
            return this;
        }

        /// <summary>
        /// ドキュメントまたは対象ノードへ値付きのタグを 1 つ追加します。
        /// </summary>
        /// <param name="name">タグ名。</param>
        /// <param name="text">値。</param>
        /// <returns>自身のインスタンス。</returns>
        public XmlChain AddNode(string name, string text)
        {
            XmlElement newElement = this.AddNodeCore(name);
            // A null text still creates the element, and a text node is still appended to it.
            newElement.AppendChild(this.GetOwnerDocument().CreateTextNode(text));
            return this;
        }

        /// <summary>
        /// ドキュメントまたは対象ノードへ値付きのタグを列挙数分追加します。
        /// </summary>
        /// <param name="textValues">値。</param>
        /// <returns>自身のインスタンス。</returns>
        public XmlChain AddNodes(IEnumerable<KeyValuePair<string, string>> textValues)
        {
            // A null sequence adds nothing; this differs from the generic overload below, which
            // rejects null.
            if (textValues != null) foreach (KeyValuePair<string, string> kvp in textValues) this.AddNode(kvp.Key, kvp.Value);
            return this;
        }

        /// <summary>
        /// ドキュメントまたは対象ノードへ値付きのタグを列挙数分追加します。
        /// </summary>
        /// <typeparam name="T">値の型。ToXmlString を利用するので ICachableToXmlString の派生型が好ましい。</typeparam>
        /// <param name="source">値。</param>
        /// <param name="innerFunction">タグの中に入れる内容に関する処理。</param>
        /// <returns>自身のインスタンス。</returns>
        public XmlChain AddNodes<T>(IEnumerable<KeyValuePair<string, T>> source, Action<XmlChain, T> innerFunction = null)
        {
            Checker.ArgumentNotNull(source, 1);

            foreach (KeyValuePair<string, T> item in source)
            {
                XmlElement newElement = this.AddNodeCore(item.Key);
                // Only the element is created here; the value is written only when innerFunction
                // writes it, otherwise the tag stays empty.
                if (innerFunction != null) innerFunction(newElement, item.Value);
            }

            return this;
        }

        /// <summary>
        /// ドキュメントまたは対象ノードへ一つのタグに付随するように属性行を列挙数分追加します。
        /// </summary>
        /// <param name="attributes">属性行。</param>
        /// <returns>自身のインスタンス。</returns>
        public XmlChain AddAttributes(IEnumerable<KeyValuePair<string, string>> attributes)
        {
            if (attributes != null) foreach (KeyValuePair<string, string> kvp in attributes) this.AddAttribute(kvp.Key, kvp.Value);
            return this;
        }
        
        /// <summary>
        /// ドキュメントまたは対象ノードへ一つのタグに付随する属性行を追加します。
        /// </summary>
        /// <param name="name">属性行の一列目。</param>
        /// <param name="value">属性行の２列目。</param>
        /// <returns>自身のインスタンス。</returns>
        public XmlChain AddAttribute(string name, string value)
        {
            Checker.ArgumentNotNull(name, 1);
            // A null value adds no attribute and returns quietly instead of creating an empty one.
            if (value == null) return this;

            XmlDocument myDocument = this.GetOwnerDocument();
            XmlAttribute newAttribute = myDocument.CreateAttribute(name);
            newAttribute.Value = value;
            // Attributes go on the current node; on a chain wrapping the document itself that node
            // has no attribute collection.
            this.GetCurrentNode().Attributes.Append(newAttribute);

            return this;
        }
        
        /// <summary>
        /// ドキュメントの xml をファイルに保存します。
        /// </summary>
        /// <param name="file">保存するファイルのパス。指定しない場合はファイルの選択が行われる。</param>
        public void Save(FileInfo file = null)
        {
            FileOpenOptions options = FileOpenOptions.SaveDefault;
            // When no file is passed the user is asked to choose one with the default save
            // options.
            file = file ?? Files.Xml().GetFile(options);
            using (Stream stream = file.ToStream(options).GetWriter())
                this.GetOwnerDocument().Save(stream);
        }

        /// <summary>
        /// ドキュメントの xml を System.IO.TextWriter へ保存します。
        /// </summary>
        /// <param name="writer">保存を適用する System.IO.TextWriter。</param>
        public void Write(TextWriter writer) { this.GetOwnerDocument().Save(writer); }

        #endregion

        #region プロパティ - モノ、派生クラスが親を参照しない理由によりこれらは単体では利用できないのに注意

        /// <summary>
        /// 親リストを親からの順番で新しいコレクションとして取得します。
        /// </summary>
        public virtual ReadOnlyVector<XmlChain> Parents { get { return __null_list; } }

        /// <summary>
        /// 発信元オーナーの XmlNode の属性情報一覧を格納する新しいインスタンスを取得します。
        /// </summary>
        public virtual ReadOnlyVector<XmlChain> Attributes { get { return __null_list; } }

        /// <summary>
        /// 値が空かどうかを表す値を取得します。
        /// </summary>
        public virtual bool IsEmptyElement { get { return false; } }

        /// <summary>
        /// 読み出し元オーナーの XmlNode の現在のノードのローカル名を取得します。
        /// </summary>
        public virtual string LocalName { get { return ""; } }

        /// <summary>
        /// 読み出し元オーナーの XmlNode の記述子を取得します。
        /// </summary>
        public virtual string Name { get { return ""; } }

        /// <summary>
        /// 読み出し元オーナーの XmlNode の現在のノードの名前空間の URI を取得します。
        /// </summary>
        public virtual string NamespaceURI { get { return ""; } }

        /// <summary>
        /// 現在のノードに定められたプレフィックスを取得します。
        /// </summary>
        public virtual string Prefix { get { return ""; } }

        /// <summary>
        /// 読み出し元オーナーの XmlNode の現在のノードの値を取得します。
        /// </summary>
        public virtual string Value { get { return null; } }

        /// <summary>
        /// 値の XmlNodeReader クラスに対するデータ型を取得します。
        /// </summary>
        public virtual Type ValueType { get { return null; } }

        /// <summary>
        /// 現在のノードのタイプを表す値を取得します。
        /// </summary>
        public virtual XmlNodeType NodeType { get { return XmlNodeType.None; } }

        #endregion

        #region プロパティ・メソッド - モノ

        /// <summary>
        /// 値が存在するかどうかを表す値を取得します。
        /// </summary>
        public bool HasValue { get { return this.Value != null && this.ValueType != null; } }

        /// <summary>
        /// 親の数を取得します。
        /// </summary>
        public int Depth { get { return this.Parents.Count; } }

        /// <summary>
        /// 指定した名前付き属性のを取得します。
        /// </summary>
        /// <param name="name">指定する属性の名前。</param>
        /// <param name="namespaceURI">指定する名前空間の URI。</param>
        /// <returns>指定した属性の値。</returns>
        public string GetAttribute(string name, string namespaceURI = null)
        {
            // A null namespaceURI matches any namespace; when nothing matches the result is null.
            string myResult = this.Attributes.Where(att => att.Name == name && (namespaceURI == null || att.NamespaceURI == namespaceURI)).Select(att => att.Value).FirstOrDefault();
            return myResult;
        }

        /// <summary>
        /// 指定した名前付きタグの値を変換オブジェクトへ変換して取得します。
        /// </summary>
        /// <typeparam name="T">変換先のオブジェクトの型。</typeparam>
        /// <param name="name">指定する属性の名前。</param>
        /// <param name="default">属性が無かった場合に変換して返すオブジェクト。</param>
        /// <returns>指定した属性の値。</returns>
        public T ValueAs<T>(string name, T @default)
        {
            Checker.ArgumentNotNull(name, 1);

            // 自身の属性を対象とする
            IEnumerable<T> results = this.Attributes.Where(ch => ch.Name == name).Select(ch => ch.Value.To(@default));
            // Only the first attribute with the given name counts, and an attribute takes priority
            // over child tags of the same name.
            foreach (T res in results) return res;

            // 子孫を対象にした暗黙的な値を列記するものを対象とする
            // IMP 現在は直系タグのみ修正
            string myTag = "";
            // Only direct children are searched; the text of every child tag named name is joined
            // into one string before conversion.
            bool matchFlag = false;
            foreach (XmlChain item in this.GetChildNodes())
                switch (item.NodeType)
                {
                    case XmlNodeType.Element:
                        if (item is XmlChainCache) { if (item.Name == name) myTag += item.GetCurrentNode().InnerText; }
                        else if (item.Name == name) matchFlag = true;
                        break;

                    case XmlNodeType.Text:
                        if (matchFlag) myTag += item.Value;
                        break;

                    // EndElement nodes show up only in streamed child sequences; in the DOM-based
                    // cache they never appear, so element text is read there directly instead.
                    case XmlNodeType.EndElement:
                        matchFlag = false;
                        break;

                    default:
                        break;
                }

            // With no attribute and no matching child tag the empty string is converted, so the
            // result then depends on how To treats an empty string with the default.
            T myResult = myTag.To(@default);
            return myResult;
        }

        /// <summary>
        /// 呼吸しているかのように（親が指定タグであるかのように）入れ子になっているタグを名前で指定し列挙します。
        /// </summary>
        /// <param name="names">名前。</param>
        /// <returns>指定の名前順に列挙されたタグ。</returns>
        public IEnumerable<XmlChain> ChildrenAs(params string[] names)
        {
            // With no names nothing is returned rather than every child.
            if (names == null || names.Length == 0) return Enumerable.Empty<XmlChain>();

            int base_parent_count = this.Parents.Count;
            int parent_count = base_parent_count + names.Length;
            // A child matches when it has at least names.Length parents below this node's own
            // depth and its ancestors, read from this level downward, match names in order; a null
            // entry matches any name.
            IEnumerable<XmlChain> results = this.GetChildNodes()
                .ZipKey(sub_node => sub_node.Parents)
                .Where(pair => pair.Key.Count >= parent_count && pair.Key.Reverse().Skip(base_parent_count).Zip(names, (n, name) => name == null || name == n.Name).All())
                .SelectValue();
            return results;
        }

        /// <summary>
        /// 指定された System.Object が、現在の System.Object と等しいかどうかを判断します。
        /// （確証が無い場合は継承せず正常に動作しないメソッドを隠して利用してください）
        /// </summary>
        /// <param name="obj">現在の System.Object と比較する System.Object。</param>
        /// <returns>指定された Objectが、現在の Object と等しい場合は true。それ以外の場合は false。</returns>
        public sealed override bool Equals(XmlChain obj)
        {
            if (obj == null) return false;

            // Two chains are equal only if all node properties match and they have the same chain
            // of parents, so identical tags in different places are not equal.
            bool myResult = this.Name == obj.Name && this.NodeType == obj.NodeType && this.LocalName == obj.LocalName && this.NamespaceURI == obj.NamespaceURI && this.Prefix == obj.Prefix && this.ValueType == obj.ValueType && this.Value == obj.Value
                && this.Parents.Count == obj.Parents.Count && this.Parents.SequenceEqual(obj.Parents);
            return myResult;
        }

        /// <summary>
        /// このインスタンスのハッシュ コードを返します。
        /// （確証が無い場合は継承せず正常に動作しないメソッドを隠して利用してください）
        /// </summary>
        /// <returns>このインスタンスのハッシュ コード。</returns>
        public sealed override int GetHashCode()
        {
            // Parents are left out of the hash while Equals compares them; this is allowed because
            // equal chains still get equal hashes.
            int myResult = this.Name.GetHashCode() ^ this.NodeType.GetHashCode() ^ this.LocalName.GetHashCode() ^ this.NamespaceURI.GetHashCode() ^ this.Prefix.GetHashCode() ^ (this.ValueType == null ? 0 : this.ValueType.GetHashCode()) ^ (this.Value == null ? 0 : this.Value.GetHashCode());
            return myResult;
        }
        
        /// <summary>
        /// 文字列形式のクラス情報を取得します。
        /// （確証が無い場合は継承せず正常に動作しないメソッドを隠して利用してください）
        /// </summary>
        /// <returns>文字列。</returns>
        public sealed override string ToString()
        {
            // For example, an element "id" with value "3" gives "id=3"; a node with no name or
            // value falls back to its node type.
            if (!string.IsNullOrWhiteSpace(this.Name))
            {
                if (!string.IsNullOrWhiteSpace(this.Value)) return this.Name + "=" + this.Value;
                else return this.Name;
            }
            else if (!string.IsNullOrWhiteSpace(this.Value)) return this.Value;
            else return this.NodeType.ToString();
        }

        #endregion
    }

    /// <summary>
    /// This wraps a DOM XmlNode directly, so every property reads the live node and later changes
    /// to the document show up at once.
    /// </summary>
    internal class XmlChainCache : XmlChain
    {
        private readonly XmlNode _owner;

        internal XmlChainCache(XmlNode owner) { this._owner = owner; }

        /// <summary>
        /// A document node has no OwnerDocument, so the node itself is used when it is the
        /// document.
        /// </summary>
        protected sealed internal override XmlDocument GetOwnerDocument() { return this._owner as XmlDocument ?? this._owner.OwnerDocument; }

        protected sealed internal override XmlNode GetCurrentNode() { return this._owner; }

        public sealed override IEnumerable<XmlChain> GetChildNodes()
        {
            // Children are wrapped lazily by index on each enumeration; adding or removing
            // children while enumerating changes what is yielded.
            IEnumerable<XmlChain> results = Enumerable.Range(0, this._owner.ChildNodes.Count).Select(i => (XmlChain) this._owner.ChildNodes[i]);
            return results;
        }

        #region プロパティ - モノ、上の理由により隠しメソッドの仕様範囲内に含まれません

        /// <summary>
        /// The first entry from ParentNodes is skipped, and the list is rebuilt on every read.
        /// </summary>
        public sealed override ReadOnlyVector<XmlChain> Parents { get { return Xmls.ParentNodes(this._owner).Skip(1).Select(node => (XmlChain) node).ToArray().ToReadOnlyVector(); } }

        /// <summary>
        /// Each read builds a new array; a node with no attribute collection, such as a document,
        /// gives the shared empty list.
        /// </summary>
        public sealed override ReadOnlyVector<XmlChain> Attributes { get { return this._owner.Attributes == null ? __null_list : Enumerable.Range(0, this._owner.Attributes.Count).Select(i => (XmlChain) (XmlNode) this._owner.Attributes[i]).ToArray().ToReadOnlyVector(); } }

        public sealed override string LocalName { get { return this._owner.LocalName; } }

        public sealed override string Name { get { return this._owner.Name; } }

        public sealed override string NamespaceURI { get { return this._owner.NamespaceURI; } }

        public sealed override string Prefix { get { return this._owner.Prefix; } }

        public sealed override string Value { get { return this._owner.Value; } }

        /// <summary>
        /// The value type is always string, even for nodes whose Value is null, so HasValue rests
        /// on Value alone here.
        /// </summary>
        public sealed override Type ValueType { get { return typeof(string); } }

        public sealed override XmlNodeType NodeType { get { return this._owner.NodeType; } }

        #endregion
    }
}
