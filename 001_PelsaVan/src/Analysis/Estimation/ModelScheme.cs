/*
 * Describes a named model made of its own parameters, sub-models and the data heads it uses, and
 * gathers these across the whole model tree. Identity rests only on the name: equality, hashing,
 * ordering and Combine all compare Name, so two schemes with the same name count as the same
 * model.
 */
using System;
using System.Linq;
using System.Collections.Generic;


using PelsaVan;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Collections;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis.Estimation
{
	[SerializableAttribute]
	public partial class ModelScheme : ElementValue<ModelScheme>
	{
		private readonly string _name;
		private readonly ReadOnlyVector<ModelParameter> _parameters;
		private readonly ReadOnlyVector<ModelScheme> _sub_models;
		private readonly DataHeadSet _using_data;

		public ReadOnlyVector<ModelParameter> Parameters
		{
			get { return _parameters; }
		}
		public ReadOnlyVector<ModelScheme> SubModels
		{
			get { return _sub_models; }
		}
		public DataHeadSet UsingDataHeads
		{
			get { return _using_data; }
		}

		public ModelScheme( string name, IEnumerable<IModelParameter> parameters, IEnumerable<ModelScheme> subModels = null, IEnumerable<IDataHead> usingDataHeads = null )
		{
			@Checker.ArgumentNotNull( name );
			@Checker.ArgumentTrue( name.Length > 0 );

			parameters = parameters ?? new IModelParameter[] { this as IModelParameter }.Where();

			_name = name;
			_parameters = ModelParameter.Distinct( parameters );
			_sub_models = Distinct( subModels );
			_using_data = DataCollections.ToDataHeadSetCore( usingDataHeads ?? usingDataHeads.ToEmpty(), false );
		}

		public string Name
		{
			get { return _name; }
		}
		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// A null scheme sorts before any non-null scheme; names are compared with the
		/// culture-sensitive string.Compare.
		/// </summary>
		public static int Compare( ModelScheme x, ModelScheme y )
		{
			if( x == null )
			{
				return ( y == null ? 0 : -1 );
			}
			if( y == null )
			{
				return 1;
			}
			var c = string.Compare( x.Name, y.Name );
			return c;
		}
		public static bool Equals( ModelScheme x, ModelScheme y )
		{
			if( x == null && y == null )
			{
				return true;
			}
			if( x == null || y == null )
			{
				return false;
			}
			return x.Name == y.Name;
		}
		/// <summary>
		/// Returns x only when both schemes exist and share a name; otherwise it returns null.
		/// </summary>
		public static ModelScheme Combine( ModelScheme x, ModelScheme y )
		{
			if( x == null || y == null )
			{
				return null;
			}
			return x.Equals( y ) ? x : null;
		}
		/// <summary>
		/// A null sequence is treated as empty, so the result is never null.
		/// </summary>
		public static ReadOnlyVector<TModel> Distinct<TModel>( IEnumerable<TModel> models ) where TModel : ModelScheme
		{
			return ( models ?? models.ToEmpty() ).Where().Distinct().ToArray().ToReadOnlyVector();
		}

		public sealed override bool Equals( ModelScheme other )
		{
			return Equals( this, other );
		}
		/// <summary>
		/// The hash is taken from Name to agree with name-based equality.
		/// </summary>
		public sealed override int GetHashCode()
		{
			return Name.GetHashCode();
		}
		public IEnumerable<ModelScheme> AllModels()
		{
			// Starts from this scheme and collects its sub-models through SelectAll.
			return this.Cache().Repeat( 1 ).SelectAll( m => m.SubModels );
		}
		public ReadOnlyVector<ModelParameter> AllParameters()
		{
			// Parameters shared by several models in the tree are merged by
			// ModelParameter.Distinct.
			return ModelParameter.Distinct( this.AllModels().SelectMany( m => m.Parameters ) );
		}
		public DataHeadSet AllUsingDataHeads()
		{
			return DataCollections.ToDataHeadSetCore( this.AllModels().SelectMany( m => m.UsingDataHeads ), false );
		}
	}
}
