/*
 * Adapts EquivalentExpressions to the comparable-operation framework. Constants are built from a
 * value plus its source type (int or double) under the default equate options, and null serves as
 * the invalid value.
 */
namespace PelsaVan.ComponentModel
{
	internal class OperationInfoEquivalentExpressions : OperationInfoComparable<PelsaVan.Numerics.EquivalentExpressions>
	{
		public static OperationInfoEquivalentExpressions Info
		{
			get
			{
				// Runs registration on every access before reading the registered instance; the
				// as-cast yields null if another type occupies that slot.
				InformationItemSet();
				return OperationInfo<PelsaVan.Numerics.EquivalentExpressions>.Info  as OperationInfoEquivalentExpressions;
			}
		}
		public static void InformationItemSet()
		{
			OperationInfo<PelsaVan.Numerics.EquivalentExpressions>.InformationItemSet<OperationInfoEquivalentExpressions>();
		}
		public sealed override PelsaVan.Numerics.EquivalentExpressions ConstInt(int value)
		{
			var result = PelsaVan.Numerics.EquivalentExpressions.FromValue(value, typeof(int), PelsaVan.Numerics.EquateOptions.Default);
			return result;
		}
		public sealed override PelsaVan.Numerics.EquivalentExpressions ConstReal(double value)
		{
			var result = PelsaVan.Numerics.EquivalentExpressions.FromValue(value, typeof(double), PelsaVan.Numerics.EquateOptions.Default);
			return result;
		}
		public sealed override PelsaVan.Numerics.EquivalentExpressions ConstInvalid()
		{
			return null;
		}
		public sealed override bool IsValid(PelsaVan.Numerics.EquivalentExpressions value)
		{
			return value != null;
		}
	}
}
