/*
 * Reads an XML stream in two ways: GetOwnerDocument loads the whole stream into an XmlDocument
 * once, and until then GetChildNodes streams every node through an XmlReader as lightweight
 * snapshots. Each snapshot copies the reader's current node and its ancestor chain, because the
 * reader moves on, and it asks the owner to load the document only when a real XmlNode is needed.
 * Reader walks the stream with a stack of ancestors. A snapshot that is still the reader's current
 * node can read its descendants ahead and cache them, and GetNodesCore then replays those so the
 * flat sequence stays complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml;
using PelsaVan;
using PelsaVan.IO;
using PelsaVan.Collections.Generic;
using PelsaVan.Xml;

namespace PelsaVan.Xml
{
    class XmlChainReader : XmlChain
    {
        /// <summary>
        /// Holds the loaded document; it is null until GetOwnerDocument runs, and once it is set
        /// GetChildNodes reads from the document instead of streaming.
        /// </summary>
        private XmlNode _owner;
        private readonly StreamInfo _stream;

        internal XmlChainReader(StreamInfo stream)
        {
            _stream = stream;
        }

        sealed protected internal override XmlDocument GetOwnerDocument()
        {
            if (_owner == null)
            {
                var doc = new XmlDocument();
                // With a null resolver the load does not fetch external DTDs or entities.
                doc.XmlResolver = null;
                // 遅延読みならいや
                using (var reader = _stream.GetReader())
                {
                    doc.Load(reader);
                }
                _owner = doc;
            }
            return (_owner as XmlDocument) ?? _owner.OwnerDocument;
        }

        sealed protected internal override XmlNode GetCurrentNode()
        {
            var node = GetCurrentNodeCore(this);
            return node;
        }
        /// <summary>
        /// Maps a chain back to a document node: the loaded document when self equals it, otherwise
        /// the first child or attribute of the document that equals self, whose own current node is
        /// returned. First throws when nothing matches. The document is loaded on first use.
        /// </summary>
        XmlNode GetCurrentNodeCore(XmlChain self)
        {
            XmlChain owner = (XmlChain)(XmlNode)GetOwnerDocument();
            if (self.Equals(owner)) return owner.GetCurrentNode();
            XmlNode current = (from child in owner.GetChildNodes().Concat(owner.Attributes)
                               where self.Equals(child)
                               select child).First().GetCurrentNode();
            return current;
        }

        sealed public override IEnumerable<XmlChain> GetChildNodes()
        {
            if (_owner != null)
            {
                XmlChain owner = (XmlChain)(XmlNode)_owner;
                return owner.GetChildNodes();
            }
            return XmlChainReadCache.Reader.GetNodesCore(this);
        }

        // 読み取りタイミングを遅延処理する
        class XmlChainValueCache : XmlChain
        {
            protected readonly XmlChainReader _owner;
            private readonly ReadOnlyVector<XmlChain> _parents;
            private readonly ReadOnlyVector<XmlChain> _attributes;
            private readonly bool _IsEmptyElement;
            private readonly string _LocalName;
            private readonly string _Name;
            private readonly string _NamespaceURI;
            private readonly string _Prefix;
            private readonly string _Value;
            private readonly Type _ValueType;
            private readonly XmlNodeType _NodeType;

            /// <summary>
            /// Copies the reader's current node into fields because the XmlReader moves off it on
            /// the next read. Value and ValueType stay null for nodes without a value, and the
            /// parent chain is copied into a new array so later changes to the caller's stack do
            /// not reach it.
            /// </summary>
            protected XmlChainValueCache(XmlChainReader owner, XmlReader reader, ReadOnlyVector<XmlChain> parents, bool addAttribute = true)
            {
                _owner = owner;
                _parents = parents.ToArray().ToReadOnlyVector();
                _IsEmptyElement = reader.IsEmptyElement;
                _LocalName = reader.LocalName;
                _Name = reader.Name;
                _NamespaceURI = reader.NamespaceURI;
                _NodeType = reader.NodeType;
                _Prefix = reader.Prefix;
                _Value = reader.HasValue ? reader.Value : null;
                _ValueType = reader.HasValue ? reader.ValueType : null;
                // Attributes are read only for the node itself; attribute snapshots are built with
                // false, so they never look for attributes of their own, and nodes without
                // attributes use the base list.
                if (addAttribute && reader.AttributeCount > 0)
                {
                    var list = new List<XmlChain>(reader.AttributeCount);
                    // Attributes get this node in front of the parent chain, so their depth is one
                    // below the element.
                    var chain = parents.ConcatInFirst<XmlChain>(this).ToArray().ToReadOnlyVector();
                    // 遅延読みで自身に譲渡する
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.NodeType == XmlNodeType.Attribute)
                            list.Add(new XmlChainValueCache(owner, reader, chain, false));
                    }
                    _attributes = list.ToReadOnlyVector();
                }
                else _attributes = base.Attributes;
            }
            sealed public override ReadOnlyVector<XmlChain> Parents { get { return _parents; } }
            sealed public override ReadOnlyVector<XmlChain> Attributes { get { return _attributes; } }
            sealed public override bool IsEmptyElement { get { return _IsEmptyElement; } }
            sealed public override string LocalName { get { return _LocalName; } }
            sealed public override string Name { get { return _Name; } }
            sealed public override string NamespaceURI { get { return _NamespaceURI; } }
            sealed public override string Prefix { get { return _Prefix; } }
            sealed public override string Value { get { return _Value; } }
            sealed public override Type ValueType { get { return _ValueType; } }
            sealed public override XmlNodeType NodeType { get { return _NodeType; } }
            /// <summary>
            /// Snapshots of this type report no children.
            /// </summary>
            public override IEnumerable<XmlChain> GetChildNodes() {
                return XmlChain.__null_list;
            }
            protected internal override XmlDocument GetOwnerDocument()
            {
                var doc = _owner.GetOwnerDocument();
                return doc;
            }
            sealed protected internal override XmlNode GetCurrentNode()
            {
                var node = _owner.GetCurrentNodeCore(this);
                return node;
            }
        }

        class XmlChainReadCache : XmlChainValueCache, IDisposable
        {
            #region XmlReader 社は読み取るごとにデータを削除するのでキャッシュしておく
            /// <summary>
            /// The Reader that made this snapshot, kept only while the snapshot is still the
            /// reader's current node; MoveNext clears it when the reader moves on.
            /// </summary>
            private Reader _reader;
            private ReadOnlyVector<XmlChain> _child_nodes;
            sealed public override IEnumerable<XmlChain> GetChildNodes()
            {
                // Children are found once, in one of three ways: from the cache, by reading ahead
                // while this is still the current node, or by rescanning the stream.
                if (_child_nodes != null) return _child_nodes;
                if (_reader != null) if (_reader.SetChildren(this)) return _child_nodes;
                var check = Parents.ConcatInFirst<XmlChain>(this).ToArray();
                // Fallback takes every streamed node whose parent chain ends with this node's, the
                // same descendants SetChildren gives, and restarts reading from the beginning.
                var xChno = from node in _owner.GetChildNodes()
                            where node.Parents.Count >= check.Length && node.Parents.Skip(node.Parents.Count - check.Length).SequenceEqual(check)
                            select node;
                return xChno;
            }
            private XmlChainReadCache(XmlChainReader owner, XmlReader reader, IEnumerable<XmlChain> parents)
                : base(owner, reader, parents.ToArray().ToReadOnlyVector()) { }
            /// <summary>
            /// Disposes the attached Reader, if any, and detaches it.
            /// </summary>
            void IDisposable.Dispose()
            {
                var reader = _reader;
                if (reader != null) reader.Dispose();
                _reader = null;
            }
            internal class Reader : IDisposable
            {
                readonly XmlChainReader _owner;
                readonly XmlReader _reader;
                XmlChainReadCache _cache;
                public static IEnumerable<XmlChain> GetNodesCore(XmlChainReader owner)
                {
                    var pending = false;
                    // Example with <a><b/></a>: a is yielded; if the consumer asks a for its
                    // children, SetChildren reads b and then a's end tag, so b comes from the
                    // cache and the end tag, already current, follows without another read.
                    using (var xml = new Reader(owner))
                        while (pending || xml.MoveNext())
                        {
                            var current = xml._cache;
                            yield return current;
                            // 前の子がキャッシュされていたら回す
                            pending = current._child_nodes != null;
                            if (pending)
                            {
                                foreach (var child in current._child_nodes) yield return child;
                                // The node that ended the scan is already read, so the next pass
                                // yields it without moving the reader.
                                pending = xml._cache != null;
                            }
                        }
                }
                /// <summary>
                /// Works only on the reader's current node. It reads forward while each new node
                /// has more ancestors than this one, so the queue holds all descendants, not only
                /// direct ones. It stops at the first node at the same or shallower depth and
                /// leaves that node as _cache, or null at the end of input.
                /// </summary>
                public bool SetChildren(XmlChainReadCache cache)
                {
                    if (!ReferenceEquals(_cache, cache)) return false;
                    var view = new Queue<XmlChain>();
                    var size = _cache.Parents.Count;
                    while (MoveNext() && size < _cache.Parents.Count)
                    {
                        view.Enqueue(_cache);
                    }
                    cache._child_nodes = view.ToArray().ToReadOnlyVector();
                    return true;
                }

                /// <summary>
                /// Ancestors of the current node with the nearest on top; enumerating the stack
                /// gives the parent chain with the nearest first.
                /// </summary>
                readonly Stack<XmlChain> _stack = new Stack<XmlChain>();
                private Reader(XmlChainReader owner)
                {
                    _owner = owner;
                    // Each Reader opens a new reader over the stream, so every streamed pass
                    // starts at the beginning.
                    _reader = XmlReader.Create(owner._stream.GetReader());
                }
                /// <summary>
                /// The previous node is detached and pushed as a possible ancestor. After Read,
                /// entries are popped until their count equals the new Depth, which leaves exactly
                /// the new node's ancestors. Example: reading a sibling at depth 1 after a child at
                /// depth 1 pushes the child and pops it again.
                /// </summary>
                private bool MoveNext()
                {
                    // キャッシュがある場合
                    if (_cache != null)
                    {
                        _cache._reader = null;
                        _stack.Push(_cache);
                        _cache = null;
                    }
                    if (!_reader.Read()) return false;
                    while (_reader.Depth < _stack.Count) _stack.Pop();
                    _cache = new XmlChainReadCache(_owner, _reader, _stack);
                    _cache._reader = this;
                    return true;
                }
                /// <summary>
                /// Closes the underlying XmlReader; the using in GetNodesCore calls this when
                /// enumeration ends or is abandoned.
                /// </summary>
                public void Dispose()
                {
                    _reader.Close();
                    ((IDisposable) _reader).Dispose();
                }
            }
            #endregion
        }
    }
}
