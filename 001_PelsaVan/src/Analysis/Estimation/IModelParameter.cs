using System;
using System.Collections.Generic;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// モデルパラメータのガッガリ。
	/// </summary>
	public interface IModelParameter : IModelVariable, IEquatable<IModelParameter>
	{
		/// <summary>
		/// 関連づいているモデル。
		/// </summary>
		ModelScheme Model { get; }

		/// <summary>
		/// 値の型
		/// </summary>
		Type ParameterType { get; }

		/// <summary>
		/// その用途。
		/// </summary>
		ParameterUsage Usage { get; }

		/// <summary>
		/// 使用する箇所を集約。
		/// </summary>
		IEnumerable<IDataHead> CoefficientTargets { get; }
	}
}
