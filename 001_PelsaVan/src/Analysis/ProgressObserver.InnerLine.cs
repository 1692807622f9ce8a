/*
 * Exposes a chain of nested progress observers as a lazy sequence: this observer first, then each
 * InnerTask in turn until one is null.
 */
using System.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Numerics;

namespace PelsaVan.Analysis
{
	public abstract partial class ProgressObserver : PelsaVanCore.NonElement
	{
		public abstract partial class UpdatingCore : ProgressObserver
		{
			public IEnumerable<UpdatingCore> InnerLine
			{
				get
				{
					yield return this;

					for (var it = this.InnerTask; it != null; it = it.InnerTask) yield return it;
				}
			}
		}
	}
}
