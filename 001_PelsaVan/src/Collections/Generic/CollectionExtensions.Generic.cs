/*
 * Adds a capacity helper to CollectionExtensions and declares the single-type-argument
 * GridCollectionCore over its two-argument base.
 */
#pragma warning disable 1591// 警告：「パブリック表示されている型またはメンバーに、コードに関するドキュメント コメントがありません: 0000」//How to switch off annoying warning
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Analysis;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Linq;
namespace PelsaVan.Collections.Generic
{
	public static partial class CollectionExtensions
	{
		#region Optimize//numerability
		public static int Optimize(int n)
		{
			// Doubles n and clamps it to 64..32768: n=10 gives 64, n=100 gives 200, n=20000 gives
			// 32768.
			return System.Math.Max(64, System.Math.Min(1 << 15, n * 2));
		}
		#endregion
	}
}
namespace PelsaVan.Collections.Generic
{
	public abstract partial class GridCollectionCore<T> : GridCollectionCore<IEnumerable<T>, IEnumerable<T>>, IGridCollection<T>
	{
	}
}
