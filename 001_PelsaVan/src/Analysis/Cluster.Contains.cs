/*
 * Lets a cluster report whether a given cluster is one of its direct sub-clusters, using a linear
 * membership test over SubClusters.
 */
using System;
using System.Collections.Generic;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Text;
using System.Collections;
namespace PelsaVan.Analysis
{
	/// <summary>
	/// 割り当てたクラスタを表現するクラスです。
	/// </summary>
	/// <typeparam name="T">クラスタの要素に割り当てる値の型</typeparam>
	public partial class Cluster<T> : ElementValue<Cluster<T>>, IComparable<Cluster<T>>
	{
		/// <summary>
		/// 指定したクラスタが直接の子クラスタであるかを取得します。
		/// </summary>
		public bool Contains(Cluster<T> cluster)
		{
			// Only SubClusters itself is searched, so a grandchild cluster gives false; matching
			// follows the equality that Cluster<T> and the SubClusters collection apply.
			return System.Linq.Enumerable.Contains(SubClusters, cluster);
		}

		/// <summary>
		/// クラスタリングを行うためのクラスです。
		/// </summary>
		public partial class Observer : NonElement, IComparer<T>
		{
		}
	}
}
