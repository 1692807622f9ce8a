/*
 * Builds and names a tree of clusters for the hierarchical clustering of elements of type T. Leaf
 * clusters come from Observer.CreateElement or Observer.Load. Merged clusters come from Combine,
 * CombineZero or Load, and each wraps the Tree nodes of its children, so branches, leaves and the
 * parent are all read from one shared tree. Each cluster keeps an Observer, and a merged cluster
 * takes it from a child. The Observer orders elements and hands out unique names from a single
 * name set, while merge cost drives CompareTo and DivideTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Linq;
using PelsaVan.Runtime.Serialization;
namespace PelsaVan.Analysis
{
  #region 聚类层次化记录
  /// <summary>
  /// 表示一个可被层次化聚类的元素以及当前聚类的信息
  /// </summary>
  /// <typeparam name="T">元素类型</typeparam>
  public partial class Cluster<T> : PelsaVan.ComponentModel.PelsaVanCore.ElementValue<Cluster<T>>, IComparable<Cluster<T>>
  {
    Cluster(T element, double cost, double size)
    {
      // A NaN cost becomes 0, and a NaN size then takes the cleaned cost. Both are clamped to zero
      // or more, so cost -2 with size NaN gives cost 0 and size 0.
      if (Double.IsNaN(cost)) cost = 0;
      if (Double.IsNaN(size)) size = cost;
      _cost = Math.Max(0, cost);
      _size = Math.Max(0, size);
      _element = element;
    }
    Cluster(T element, double cost, double size, string name, params Cluster<T>[] clusters)
      : this(element, cost, size)
    {
      Checker.ArgumentNotNull(clusters);
      // Nulls are dropped before the count check, so one real cluster plus a null still fails the
      // at-least-two rule.
      clusters = clusters.Where(_ => _ != null).ToArray();
      Checker.ArgumentTrue(clusters.Length >= 2);
      // Children are ordered by the observer's comparison of their first base elements, which sets
      // the branch order that the indexer and CompareTo see.
      Array.Sort(clusters, delegate(Cluster<T> a, Cluster<T> b) { return clusters[0]._observer.Compare(a.BaseElements.First(), b.BaseElements.First()); });
      // The tree and the observer must be assigned before Naming runs, because Naming reads IsEnd
      // to pick the "+" suffix and records the name in the observer's set.
      this._tree = Tree.Create(clusters.Select(cls => cls._tree), this);
      this._observer = clusters[0]._observer;
      this._name = _observer.Naming(name, this, false);
    }
    Cluster(string name, T element, Observer observer)
      : this(element, 0, 0)
    {
      Checker.ArgumentNotNull(observer);
      // A leaf owns a tree node with no branches, so IsEnd is true for it.
      this._tree = Tree.Create<Cluster<T>>(this);
      this._observer = observer;
      this._name = _observer.Naming(name, this, false);
    }

    /// <summary>
    /// 重命名
    /// </summary>
    /// <param name="name"></param>
    public void Rename(string name)
    {
      // The old name is released from the observer's set only when both it and the new name are
      // non-null. A null name keeps the old one reserved and derives a fresh name.
      _name = _observer.Naming(name, this, true);
    }

    /// <summary>
    /// Supplies element comparison and the set of names already taken. Merged clusters share the
    /// observer of their first sorted child.
    /// </summary>
    readonly Observer _observer;
    readonly T _element;
    readonly Tree<Cluster<T>> _tree;

    /// <summary>聚类合并时的代价</summary>
    readonly double _cost;
    /// <summary>聚类的尺寸，可用来直接表示聚类的大小</summary>
    readonly double _size;
    /// <summary>聚类的名称</summary>
    string _name;

    #region 公共方法和属性

    /// <summary>
    /// 获取当前聚类的第i个子聚类，i 越小代价越小，直到 Count - 1。
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public Cluster<T> this[int index]
    {
      get { return _tree.Branches[index].Item; }
    }

    /// <summary>
    /// 获取所有含有自身节点的子聚类，不含节点仅含一个子节点的子聚类。
    /// </summary>
    public IEnumerable<Cluster<T>> SubAllClusters
    {
      get
      {
        return _tree.AllBranches.Select(c => c.Item);
      }
    }

    /// <summary>
    /// 获取所有含大于两个真子节点的子聚类。
    /// </summary>
    public IEnumerable<Cluster<T>> SubClusters
    {
      get
      {
        return _tree.Branches.Select(c => c.Item);
      }
    }

    /// <summary>
    /// 获取子聚类的个数。
    /// </summary>
    public int SubClustersCount
    {
      get
      {
        return _tree.Branches.Count;
      }
    }

    /// <summary>
    /// 获取聚类包含的元素
    /// </summary>
    public T Element
    {
      get { return _element; }
    }

    /// <summary>
    /// 获取聚类是否已经为末节聚类
    /// </summary>
    public bool IsEnd
    {
      get
      {
        return _tree.Branches.Count == 0;
      }
    }

    /// <summary>
    /// 获取当前聚类在最小聚类单元下所有可枚举实体
    /// </summary>
    public IEnumerable<Cluster<T>> BaseClusters
    {
      get
      {
        return _tree.LeafItems;
      }
    }

    /// <summary>
    /// 获取当前聚类在最小聚类单元下所有可枚举元素
    /// </summary>
    public IEnumerable<T> BaseElements
    {
      get
      {
        return _tree.LeafItems.Select(c => c.Element);
      }
    }

    /// <summary>
    /// 获取聚类的名称
    /// </summary>
    public string Name
    {
      get { return _name; }
    }

    /// <summary>
    /// 获取聚类的尺寸
    /// </summary>
    public double Size
    {
      get { return _size; }
    }

    /// <summary>
    /// 获取聚类合并时的代价，实际上仅与子聚类的最小代价及父聚类的相似程度有关
    /// </summary>
    public double CombiningCost
    {
      get { return _cost; }
    }

    /// <summary>
    /// 获取聚类的父聚类。
    /// </summary>
    public Cluster<T> Parent
    {
      get
      {
        var parent = _tree.Parent;
        if (parent == null) return null;
        return parent.Item;
      }
    }

    /// <summary>划分当前聚类为n个聚类</summary>
    /// <param name="divideCount">划分的聚类个数</param>
    /// <param name="dividable">指定的聚类必须被分割,为null则不限制</param>
    /// <param name="dividedCluster">如果不为null，则该参数保存分割时未被聚类的子节点</param>
    /// <returns></returns>
    public Cluster<T>[] DivideTo(int divideCount, Predicate<Cluster<T>> dividable = null, Queue<Cluster<T>> dividedCluster = null)
    {
      // The caller's predicate on clusters is adapted to the tree nodes that Tree.DivideTo works
      // on. A null predicate leaves the splitting unrestricted.
      Predicate<Tree<Cluster<T>>> f = null;
      if (dividable != null)
        f = tree => dividable(tree.Item);
      // A tree-level queue is made only when the caller asked for leftovers. Its nodes are copied
      // into dividedCluster after the division ends, and the tree is split using CombiningCost as
      // the key.
      var queue = dividedCluster == null ? null : new Queue<Tree<Cluster<T>>>();
      var subTree = _tree.DivideTo(divideCount, cls => cls.Item.CombiningCost, divideWhile: f, dividedTree: queue);
      var array = subTree.Select(tree => tree.Item).ToArray();
      if (dividedCluster != null) foreach (var item in queue)
          dividedCluster.Enqueue(item.Item);
      return array;
    }
    #endregion
    #region IComparable<Cluster<T>> Members

    public int CompareTo(Cluster<T> other)
    {
      // Any cluster sorts after null. Clusters are ordered by cost first. When costs are equal and
      // the trees differ, base elements are compared pairwise by the observer, with this side
      // extended by a sequence built from default(T). The first nonzero result is returned, or 0
      // if every pair ties.
      if (other == null) return 1;
      int d;
      if ((d = _cost.CompareTo(other._cost)) != 0) return d;
      if (this.Equals(other)) return 0;
      return BaseElements.Concat(TypeInference.Cache(default(T)).Repeat(-1)).Zip(other.BaseElements, _observer.Compare).Where(i => i != 0).FirstOrDefault(0);
    }

    #endregion
    #region IEquatable<Cluster<T>> Members

    public sealed override bool Equals(Cluster<T> other)
    {
      if (other == null) return false;
      // Equality and hashing both delegate to the tree node, so they stay consistent with each
      // other.
      return this._tree.Equals(other._tree);
    }

    public sealed override int GetHashCode()
    {
      return _tree.GetHashCode();
    }

    #endregion
    #region Object override
    public override string ToString()
    {
      // Shows the name and the leaf count. A cluster without an element lists at most three
      // subcluster names joined by "&". Otherwise it shows the element and the cost in E3 form, so
      // 1234.5 prints as 1.235E+003.
      return Name + "[" + BaseClusters.Count() + "]:" + (_element == null ? SubClusters.Select((c, i) => i >= 3 ? "..." : c.Name).Take(3).ToSingleString("&") : _element.ToString() + ":" + _cost.ToString("E3"));
    }
    #endregion
    #region 组合方法

    /// <summary>
    /// Size defaults to NaN so that the constructor uses the cost as the size.
    /// </summary>
    internal Cluster<T> Combine(Cluster<T> b, T element, double cost, double size = Double.NaN, string name = null)
    {
      var cluster = new Cluster<T>(element, cost, size, name, this, b);
      return cluster;
    }

    internal static Cluster<T> CombineZero(T element, Cluster<T>[] sameElements, string name = null)
    {
      // Merges two or more clusters at zero cost and zero size.
      var cluster = new Cluster<T>(element, 0, 0, name, sameElements);
      return cluster;
    }
    #endregion 

    #region 层次型聚类元的命名器
    /// <summary>
    /// 表示一个聚类系统的命名器，并且作为元素的比较器
    /// </summary>
    public partial class Observer : PelsaVan.ComponentModel.PelsaVanCore.NonElement, IComparer<T>
    {
      readonly IComparer<T> _comparer;
      readonly System.Collections.Generic.HashSet<string> _name_set;
      public Observer(IComparer<T> comparer = null)
        : base()
      {
        _name_set = new HashSet<string>();
        // Without a comparer, elements are ordered by OperationInfo.CompareByString.
        this._comparer = comparer ?? ((Comparison<T>)delegate(T a, T b) { return OperationInfo.CompareByString(a, b); }).ToComparer();
      }

      /// <summary>
      /// Counter used for generated names and for disambiguating duplicates. It is shared across
      /// all names this observer issues.
      /// </summary>
      int _max_index = 0;

      #region IComparer<T> Members

      public int Compare(T x, T y)
      {
        return _comparer.Compare(x, y);
      }

      #endregion

      /// <summary>
      /// 构造一个以自身为观察对象的聚类元素
      /// </summary>
      /// <param name="element"></param>
      /// <param name="name"></param>
      /// <returns></returns>
      public Cluster<T> CreateElement(T element, string name = null)
      {
        var cluster = new Cluster<T>(name, element, this);
        return cluster;
      }

      /// <summary>
      /// 命名聚类名称
      /// </summary>
      /// <param name="name"></param>
      /// <param name="cluster"></param>
      /// <param name="change"></param>
      /// <returns></returns>
      internal string Naming(string name, Cluster<T> cluster, bool change)
      {
        Checker.ArgumentNotNull(cluster);
        if (change && name != null && cluster._name != null) _name_set.Remove(cluster._name);
        // An element that implements IDataHead supplies its own Name when none is given.
        if (name == null && cluster.Element is IDataHead) name = ((IDataHead)cluster.Element).Name;
        var operator_name = cluster.IsEnd ? "" : "+";
        // The fallback order is the given name, then the element's text, then the next counter
        // value with "+" for a non-leaf. For example, a non-leaf with no element and counter 4
        // gets "5+".
        name = name ?? (cluster.Element != null ? cluster.Element.ToString() : null) ?? (++_max_index).ToString() + operator_name;
        Match m;
        // The counter is reset from the first digit run in the chosen name, so "5+" leaves it at
        // 5.
        if ((m = Regex.Match(name, @"[0-9]+")).Success) _max_index = m.Value.To<int>(_max_index);
        // A duplicate gets the next counter value, inserted before the suffix or appended. For
        // example, "a" with counter 7 becomes "a8".
        if (_name_set.Contains(name))
        {
          if (name.EndsWith("+")) name = name.Substring(0, name.Length - operator_name.Length) + (++_max_index) + operator_name;
          else name = name + (++_max_index);
        }
        // If the name is still taken, every digit run is replaced by "@" plus a new counter value
        // until the name is unused.
        while (_name_set.Contains(name))
          name = Regex.Replace(name, @"[0-9]+", _ => "@" + (++_max_index));
        _name_set.Add(name);
        return name;
      }

      /// <summary>
      /// 从一组描述数据结构的集合中，分析出每个数据的结构并制定聚类信息，其中可能包含并行操作。
      /// </summary>
      /// <typeparam name="TSource"></typeparam>
      /// <param name="data">描述数据结构的集合，集合元素包含层级信息、名称信息等</param>
      /// <param name="elementSelector">为层级数据项创造一个核心元素对象</param>
      /// <param name="clusterNameSelector">从集合元素获取名称，如果集合元素为null或返回null则表示当前元素不存在</param>
      /// <param name="subclusterNameSelector">从集合元素获取次级聚类的名称集合，如果集合元素为null或返回null则表示当前元素为E端即不含子层级描述</param>
      /// <param name="costSelector">获取结构元素的下级中各结构的合并代价</param>
      /// <param name="sizeSelector">获取结构的尺寸，默认为合并代价</param>
      /// <returns></returns>
      public IEnumerable<Func<Cluster<T>>> Load<TSource>(IEnumerable<TSource> data, Func<TSource, string, T> elementSelector, Func<TSource, string> clusterNameSelector, Func<TSource, IEnumerable<string>> subclusterNameSelector, Func<TSource, double> costSelector = null, Func<TSource, double> sizeSelector = null)
      {
        // Without a cost selector every cost is NaN, which the constructor turns into cost 0 and
        // size 0. Size falls back to the cost selector.
        costSelector = costSelector ?? (_ => Double.NaN);
        sizeSelector = sizeSelector ?? costSelector;
        return Tree.CreateTrees<TSource, Cluster<T>>(
          data,
          clusterNameSelector,
          subclusterNameSelector,
          (item, id, subTrees) =>
          {
            // Only a node with two or more subtrees becomes a merged cluster named by its id. A
            // node with zero or one subtree becomes a leaf cluster under this observer, and a lone
            // subtree is not attached to it.
            if (subTrees.Length >= 2)
              return new Cluster<T>(elementSelector(item, id), costSelector(item), sizeSelector(item), id,
                subTrees.Select(sub => sub.Item).ToArray()
                );
            else
              return new Cluster<T>(id, elementSelector(item, id), this);
          },
          cls => cls._tree//分支获取，原样返回
        ).Select(f => TypeInference.Func(() => f().Item));//实体获取，获取树的节点
      }

      public override string ToString()
      {
        return ToTypeString();
      }
    }
    #endregion
  }
  #endregion
}
