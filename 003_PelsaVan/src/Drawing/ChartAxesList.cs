/*
 * Holds a mutable dictionary of per-axis values together with a default value. It can look keys up
 * exactly or through fixed chains of related axes. Writes go through the indexer or Set into one
 * dictionary. TryGetValue reads that dictionary exactly, while TryGetValueSurroundings tries
 * several related keys in a fixed order. Surroundings and CreateUpdateItemSet expose either lookup
 * as a ChartAxesItems view. The instance supports custom serialization and cloning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using PelsaVan.ComponentModel;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Drawing
{
	[Serializable]
	public class ChartAxesList<T> : ChartAxesValues<T>, ISerializable, ICloneable<ChartAxesList<T>>
	{
		#region ' GetObjectData '
		private const string __default = "DefaultValue";
		private const string __list = "List";


		/// <summary>
		/// Writes the default value and a snapshot array of the dictionary's pairs. The key names
		/// must match the ones the deserializing constructor reads.
		/// </summary>
		[SecurityPermission( SecurityAction.Demand, SerializationFormatter = true )]
		void ISerializable.GetObjectData( SerializationInfo info, StreamingContext context )
		{
			info.AddValue( __default, DefaultValue, typeof( T ) );
			info.AddValue( __list, this._list.ToArray(), typeof( KeyValuePair<ChartAxisType, T>[] ) );
		}

		/// <summary>
		/// Rebuilds the dictionary from the serialized pair array and passes the stored default to
		/// the base constructor.
		/// </summary>
		private ChartAxesList( SerializationInfo info, StreamingContext context )
			: base( info.Get<T>( __default ) )
		{
			this._list = info.Get<KeyValuePair<ChartAxisType, T>[]>( __list ).ToDictionary();
		} 
		#endregion

		#region ' Clone '
		public ChartAxesList<T> Clone()
		{
			return new ChartAxesList<T>( this );
		}

		/// <summary>
		/// Copies the pairs this instance enumerates into a new dictionary. The copy then shares no
		/// dictionary with the source.
		/// </summary>
		private ChartAxesList( ChartAxesList<T> copy )
			: base( copy.DefaultValue )
		{
			this._list = copy.AsEnumerable().ToDictionary();
			this._surroundings = null;
		}
		#endregion

		/// <summary>
		/// An initial capacity of 32 only presizes the dictionary; more keys can still be added.
		/// </summary>
		public ChartAxesList( T @default = default( T ) )
			: base( @default )
		{
			this._list = new Dictionary<ChartAxisType, T>( 32 );
		}


		/// <summary>
		/// For example, three stored entries give "3AxesData".
		/// </summary>
		public override string ToString()
		{
			return this._list.Count + "AxesData";
		}

		#region ' Properties '
		private readonly IDictionary<ChartAxisType, T> _list;
		private ChartAxesValues<T> _surroundings;


		/// <summary>
		/// Reads go through the base indexer. Writes store under key &amp; SubTime rather than the
		/// raw key.
		/// </summary>
		public new T this[ ChartAxisType key ]
		{
			get { return base[ key ]; }
			set { this._list[ key & ChartAxisType.SubTime ] = value; }
		}

		public int Count { get { return this._list.Count; } }
		#endregion

		#region ' Methods '
		public sealed override bool TryGetValue( ChartAxisType type, out T value )
		{
			return this._list.TryGetValue( type, out value );
		}

		/// <summary>
		/// Picks a fallback chain and returns the first dictionary hit along it. If the whole chain
		/// misses, it returns false with value at its default.
		/// </summary>
		private bool TryGetValueSurroundings( ChartAxisType type, out T value )
		{
			// The chain is chosen from the masked key, but every lookup in it uses the unmasked
			// type or values derived from it.
			switch ( type & ChartAxisType.SubTime )
			{
				case ChartAxisType.X:
				case ChartAxisType.Y:
					return this._list.TryGetValue( type, out value )
						|| this._list.TryGetValue( type.ToSub(), out value )
						|| this._list.TryGetValue( ChartAxisType.Default, out value );

				// For Z, the chain is Z, then Default, then Color, then Z.ToSub(), then
				// Color.ToSub(). Default is tried here before the paired axis.
				case ChartAxisType.Z:
				case ChartAxisType.Color:
					return this._list.TryGetValue( type, out value )
						|| this._list.TryGetValue( ChartAxisType.Default, out value )
						|| this._list.TryGetValue( XYZ2Color( type ), out value )
						|| this._list.TryGetValue( type.ToSub(), out value )
						|| this._list.TryGetValue( XYZ2Color( type ).ToSub(), out value );

				case ChartAxisType.SubZ:
				case ChartAxisType.SubColor:
					return this._list.TryGetValue( type, out value )
						|| this._list.TryGetValue( XYZ2Color( type ), out value );


				// Color is tried before Default here, the reverse of the order used in the Z and
				// Color chain.
				case ChartAxisType.PlotColor:
				case ChartAxisType.LineColor:
					return this._list.TryGetValue( type, out value )
						|| this._list.TryGetValue( ChartAxisType.Color, out value )
						|| this._list.TryGetValue( ChartAxisType.Default, out value )
						|| this._list.TryGetValue( ChartAxisType.Z, out value )
						|| this._list.TryGetValue( type.ToSub(), out value )
						|| this._list.TryGetValue( ChartAxisType.SubColor, out value )
						|| this._list.TryGetValue( ChartAxisType.SubZ, out value );

				// For PlotType, XYZ2Color gives Z, so the chain is PlotType, PlotType.ToSub(), Z,
				// Z.ToSub().
				case ChartAxisType.PlotType:
				case ChartAxisType.LineType:
					return this._list.TryGetValue( type, out value )
						|| this._list.TryGetValue( type.ToSub(), out value )
						|| this._list.TryGetValue( XYZ2Color( type ), out value )
						|| this._list.TryGetValue( XYZ2Color( type ).ToSub(), out value );


				case ChartAxisType.PlotSubType:
				case ChartAxisType.PlotSubColor:
				case ChartAxisType.LineSubType:
				case ChartAxisType.LineSubColor:
					return this._list.TryGetValue( type, out value )
						|| this._list.TryGetValue( XYZ2Color( type ).ToSub(), out value );


				case ChartAxisType.LineStartX:
				case ChartAxisType.LineStartY:
					return this._list.TryGetValue( type, out value )
						|| this._list.TryGetValue( type.ToSub(), out value )
						|| this._list.TryGetValue( XYZ2Color( type ), out value );

				case ChartAxisType.LineEndX:
				case ChartAxisType.LineEndY:
					return this._list.TryGetValue( type, out value )
						|| this._list.TryGetValue( type.ToSub(), out value )
						|| this._list.TryGetValue( XYZ2Color( type ).ToSub(), out value );

				// For LineSubStartY, XYZ2Color gives Y, so the chain is LineSubStartY, then
				// Y.ToSub().
				case ChartAxisType.LineStartZ:
				case ChartAxisType.LineSubStartY:
					return this._list.TryGetValue( type, out value )
						|| this._list.TryGetValue( XYZ2Color( type ).ToSub(), out value );


				// These keys fall back only to their own sub form from ToSub.
				case ChartAxisType.Default:
				case ChartAxisType.PlotSize:
				case ChartAxisType.LineWidth:
				case ChartAxisType.Time:
					return this._list.TryGetValue( type, out value )
						|| this._list.TryGetValue( type.ToSub(), out value )
						;

				// SubTime and any unlisted key are matched exactly, with no fallback.
				case ChartAxisType.SubTime:
				default:
					return this._list.TryGetValue( type, out value );
			}
		}

		/// <summary>
		/// Maps an axis to the related key used in fallback chains. Z and Color swap with each
		/// other, as do SubZ and SubColor. Plot and line shape and size keys go to Z, color keys go
		/// to Color, and line X and Y coordinate keys go to X and Y. Any other key is returned
		/// unchanged.
		/// </summary>
		private static ChartAxisType XYZ2Color( ChartAxisType type )
		{
			switch ( type )
			{
				case ChartAxisType.Z: return ChartAxisType.Color;
				case ChartAxisType.Color: return ChartAxisType.Z;
				case ChartAxisType.SubZ: return ChartAxisType.SubColor;
				case ChartAxisType.SubColor: return ChartAxisType.SubZ;
				
				case ChartAxisType.PlotType: case ChartAxisType.PlotSize:
				case ChartAxisType.LineType: case ChartAxisType.LineWidth:
				case ChartAxisType.PlotSubType: case ChartAxisType.PlotSubSize:
				case ChartAxisType.LineSubType: case ChartAxisType.LineSubWidth:
					return ChartAxisType.Z;

				case ChartAxisType.PlotColor:
				case ChartAxisType.LineColor:
				case ChartAxisType.PlotSubColor:
				case ChartAxisType.LineSubColor:
					return ChartAxisType.Color;

				case ChartAxisType.LineStartX:
				case ChartAxisType.LineEndX:
				case ChartAxisType.LineStartZ:
				case ChartAxisType.LineEndZ:
					return ChartAxisType.X;

				case ChartAxisType.LineStartY:
				case ChartAxisType.LineEndY:
				case ChartAxisType.LineSubStartY:
				case ChartAxisType.LineSubEndY:
					return ChartAxisType.Y;

				default:
					return type;
			}
		}


		public void Clear()
		{
			this._list.Clear();
		}

		/// <summary>
		/// Snapshots every enumerated pair except key, then clears the dictionary and re-adds them
		/// through Set. Each kept key therefore passes through the indexer's mask again.
		/// </summary>
		public bool Remove( ChartAxisType key )
		{
			var arr = this.Where( pair => pair.Key != key ).ToArray();
			this._list.Clear();
			arr.Eval( Set );
			return true;
		}

		/// <summary>
		/// Keeps only the enumerated pairs whose key is in keys and re-adds them through Set after
		/// clearing. An empty keys array leaves the dictionary empty.
		/// </summary>
		public void Where( params ChartAxisType[] keys )
		{
			var arr = this.Where( pair => keys.Contains( pair.Key ) ).ToArray();
			this._list.Clear();
			arr.Eval( Set );
		}


		/// <summary> Key의 값을 변경합니다. </summary>
		public void Set( ChartAxisType key, T value )
		{
			this[key] = value;
		}

		/// <summary> Key의 값을 변경합니다. </summary>
		public void Set( KeyValuePair<ChartAxisType, T> item )
		{
			this[item.Key] = item.Value;
		}
		#endregion

		#region ' Surroundings '
		public ChartAxesValues<T> Surroundings
		{
			get
			{
				if ( this._surroundings == null )
				{
					// Built on first access and cached. It captures the DefaultValue present at
					// that moment; a clone builds its own instance on its first access.
					this._surroundings = FromDelegate( this.TryGetValueSurroundings, this.DefaultValue );
				}
				return this._surroundings;
			}
		}

		#region ' CreateUpdateItemSet '
		/// <summary>
		/// If typeJustMatch is true, misses are decided by exact lookup; otherwise they are decided
		/// by the fallback chains. In both cases itemMaker supplies the value for a miss.
		/// </summary>
		internal ChartAxesItems<T> CreateUpdateItemSet( Func<ChartAxisType, T> itemMaker, bool typeJustMatch )
		{
			return typeJustMatch
					? ChartAxesItems<T>.FromDelegate( this.TryGetValue, itemMaker )
					: ChartAxesItems<T>.FromDelegate( this.TryGetValueSurroundings, itemMaker )
				;
		}
		#endregion CreateUpdateItemSet

		#endregion ' Surroundings '
	}
}
