using System;
using System.Collections;
using System.Collections.Generic;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// 最適化を行うコア
	/// </summary>
	/// <typeparam name="T">係数の値</typeparam>
	public partial class DownhillSimplexMethod<T> : NonElement, ICostMinimizationMethod<T>, ICloneable<ICostMinimizationMethod<T>>, IComparer<DownhillSimplexVector<T>>
	{
	}

}
