/*
 * Abstract base whose internal constructor keeps subclasses inside this assembly. ToString is
 * sealed to the type string, and Assign returns an int whose meaning each subclass defines.
 */
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Numerics.Matrixes
{
	public abstract class MatrixAssignManagerCore : NonElement
	{
		internal MatrixAssignManagerCore() { }

		public sealed override string ToString()
		{ return ToTypeString(); }

		public abstract int Assign();
	}
}
