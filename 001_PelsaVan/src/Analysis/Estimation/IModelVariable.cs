/*
 * Named model element that can be compared for equality with other variables.
 */
using System;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// モデルの構成要素として振舞いにより影響を与える数値要素。
	/// </summary>
	public interface IModelVariable : IEquatable<IModelVariable>
	{
		string Name { get; }
	}
}
