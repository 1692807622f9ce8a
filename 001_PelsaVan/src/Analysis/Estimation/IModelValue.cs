/*
 * Read-only description of a model value: its model, name and type.
 */
using System;

namespace PelsaVan.Analysis.Estimation
{
	public interface IModelValue
	{
		ModelScheme Model { get; }
		string Name { get; }
		Type ParameterType { get; }
	}
}
