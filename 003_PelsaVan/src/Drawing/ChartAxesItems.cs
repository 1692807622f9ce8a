/*
 * Exposes per-axis values of type T keyed by ChartAxisType. A lookup first asks TryGetValue and,
 * on a miss, falls back to CreateNew. Subclasses supply both operations. FromDelegate and Select
 * wrap plain delegates in the private ImplDelegate subclass. The named accessors, ContainsKey and
 * enumeration are all built on those two operations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Collections.Generic;
using Class = PelsaVan.ComponentModel.PelsaVanCore.NonElement;

namespace PelsaVan.Drawing
{
	[Serializable]
	public abstract class ChartAxesItems<T> : Class, IEnumerable<KeyValuePair<ChartAxisType, T>>
	{
		#region ' FromDelegate '

		/// <summary>
		/// TryGetValue reports only a stored hit. CreateNew produces the value Get hands back on a
		/// miss; Get returns that value without keeping it.
		/// </summary>
		public abstract bool TryGetValue( ChartAxisType type, out T value );
		protected abstract T CreateNew( ChartAxisType type );

		/// <summary>
		/// Both delegates are checked before wrapping. The result reads through them on every call,
		/// so it reflects later changes in whatever they consult.
		/// </summary>
		public static ChartAxesItems<T> FromDelegate( TryGetValue<ChartAxisType, T> getter,
			Func<ChartAxisType, T> @default )
		{
			getter.ArgumentNotNull( 1 );
			@default.ArgumentNotNull( 1 );

			return new ImplDelegate( getter, @default );
		}
		#endregion

		/// <summary>
		/// Builds a lazy view in which every hit and every fallback value from this instance is
		/// passed through selector. Nothing is copied, so the view follows later changes to this
		/// instance.
		/// </summary>
		internal ChartAxesItems<TResult> Select<TResult>( Func<T, TResult> selector )
		{
			return new ChartAxesItems<TResult>.ImplDelegate(
					( ChartAxisType t, out TResult value ) =>
					{
						T val;
						if ( this.TryGetValue( t, out val ) )
						{
							value = selector( val );
							return true;
						}
						value = default( TResult );
						return false;
					},
					t => selector( this.CreateNew( t ) )
				);
		}

		#region ' Overrides '
		public override string ToString()
		{
			return base.ToTypeString();
		}


		/// <summary>
		/// Casts the integer straight to ChartAxisType and resolves it like any other key.
		/// </summary>
		public T Get( Int32 type )
		{
			return this.Get( (ChartAxisType)type );
		}

		/// <summary>
		/// For example, if TryGetValue has no entry for Y, the caller gets CreateNew(Y) instead of
		/// a failure.
		/// </summary>
		public T Get( ChartAxisType type )
		{
			T ret;
			if( this.TryGetValue( type, out ret ) )
			{
				return ret;
			}
			return this.CreateNew( type );
		}
		#endregion

		#region ' Typed Properties '
		public T Default() { return this.Get( ChartAxisType.Default ); }
		public T Series() { return this.Get( ChartAxisType.Series ); }
		
		public T X() { return this.Get( ChartAxisType.X ); }
		public T Y() { return this.Get( ChartAxisType.Y ); }
		public T Z() { return this.Get( ChartAxisType.Z ); }
		public T Color() { return this.Get( ChartAxisType.Color ); }
		public T Time() { return this.Get( ChartAxisType.Time ); }

		public T SubX() { return this.Get( ChartAxisType.SubX ); }
		public T SubY() { return this.Get( ChartAxisType.SubY ); }
		public T SubZ() { return this.Get( ChartAxisType.SubZ ); }
		public T SubColor() { return this.Get( ChartAxisType.SubColor ); }
		public T SubTime() { return this.Get( ChartAxisType.SubTime ); }


		public T PlotColor() { return this.Get( ChartAxisType.PlotColor ); }
		public T PlotSize() { return this.Get( ChartAxisType.PlotSize ); } // 너비
		/// <summary>
		/// PlotWidth reads the same key as PlotSize, while PlotHeight reads PlotSubSize.
		/// </summary>
		public T PlotWidth() { return this.Get( ChartAxisType.PlotSize ); } 
		public T PlotHeight() { return this.Get( ChartAxisType.PlotSubSize ); } // 높이
		public T PlotType() { return this.Get( ChartAxisType.PlotType ); }
		public T PlotSubColor() { return this.Get( ChartAxisType.PlotSubColor ); }
		public T PlotSubType() { return this.Get( ChartAxisType.PlotSubType ); }

		public T LineColor() { return this.Get( ChartAxisType.LineColor ); }
		public T LineStartX() { return this.Get( ChartAxisType.LineStartX ); }
		public T LineStartY() { return this.Get( ChartAxisType.LineStartY ); }
		public T LineEndX() { return this.Get( ChartAxisType.LineEndX ); }
		public T LineEndY() { return this.Get( ChartAxisType.LineEndY ); }
		public T LineWidth() { return this.Get( ChartAxisType.LineWidth ); }
		public T LineType() { return this.Get( ChartAxisType.LineType ); }
		public T LineSubColor() { return this.Get( ChartAxisType.LineSubColor ); }
		/// <summary>
		/// LineSubStartLocation and LineSubStartX read LineSubStartX, and LineSubEndLocation and
		/// LineSubEndX read LineSubEndX.
		/// </summary>
		public T LineSubStartLocation() { return Get( ChartAxisType.LineSubStartX ); }
		public T LineSubStartX() { return this.Get( ChartAxisType.LineSubStartX ); }
		public T LineSubStartY() { return this.Get( ChartAxisType.LineSubStartY ); }
		public T LineSubEndLocation() { return Get( ChartAxisType.LineSubEndX ); }
		public T LineSubEndX() { return this.Get( ChartAxisType.LineSubEndX ); }
		public T LineSubEndY() { return this.Get( ChartAxisType.LineSubEndY ); }
		public T LineSubWidth() { return this.Get( ChartAxisType.LineSubWidth ); }
		public T LineSubType() { return this.Get( ChartAxisType.LineSubType ); }

		/// <summary>
		/// Answers through TryGetValue, so a delegate-backed instance reports true for whatever its
		/// getter resolves, including fallback hits.
		/// </summary>
		public Boolean ContainsKey( ChartAxisType key )
		{
			T val;
			return this.TryGetValue( key, out val );
		}
		#endregion

		#region ' Non-Enumerable '
		/// <summary>
		/// Yields a pair for each axis type in ChartAxesValues&lt;T&gt;.AxisTypes, as SelectPair
		/// produces them from TryGetValue. CreateNew values are never enumerated.
		/// </summary>
		public IEnumerator<KeyValuePair<ChartAxisType, T>> GetEnumerator()
		{
			IEnumerator<KeyValuePair<ChartAxisType, T>> enumerator = CollectionExtensions.SelectPair<ChartAxisType, T>( this.TryGetValue, ChartAxesValues<T>.AxisTypes ).GetEnumerator();
			return enumerator;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		} 
		#endregion

		#region ' ImplDelegate '
		/// <summary>
		/// Forwards both abstract operations to the stored delegates. Its overrides are sealed, so
		/// further subclasses cannot change that.
		/// </summary>
		private class ImplDelegate : ChartAxesItems<T>
		{
			private readonly TryGetValue<ChartAxisType, T> _getter;
			private readonly Func<ChartAxisType, T> _default;

			public ImplDelegate( TryGetValue<ChartAxisType, T> getter, Func<ChartAxisType, T>  @default )
			{
				this._getter = getter;
				this._default = @default;
			}

			public sealed override bool TryGetValue( ChartAxisType type, out T value )
			{
				return this._getter( type, out value );
			}

			protected sealed override T CreateNew( ChartAxisType type )
			{
				return this._default( type );
			}
		}
		#endregion
	}
}
