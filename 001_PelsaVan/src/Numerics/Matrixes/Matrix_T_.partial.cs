using System.Collections;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PelsaVan.Collections.Generic;

#if !PCL
#endif

namespace PelsaVan.Numerics.Matrixes
{
   partial class Matrix<T>
   {
      private partial class ReadonlyVectorCollection : VectorCollectionCore<T>
      {
         private readonly Matrix<T> _owner;
         private readonly IKeyValueCollection<int, T> _owner_getter;

         public ReadonlyVectorCollection(Matrix<T> owner)
         {
            _owner = owner;
            _owner_getter = owner as IKeyValueCollection<int, T>;
         }

         protected sealed override T GetImpl(int index) => _owner_getter[index];
         protected sealed override int CountImpl() => _owner.DimI * _owner.DimJ;
         protected sealed override IEnumerable GetBaseCollection() => _owner;

         public sealed override string ToString() => _owner.ToString();
      }

      private sealed class EditableVectorCollection : VectorAssignableCollectionCore<T>
      {
         private readonly Matrix<T> _owner;
         private readonly IKeyValueCollection<int, T> _owner_getter;
         private readonly IKeyValueSetter<int, T> _owner_setter;

         public Matrix<T> CompositeBase { get { return _owner; } }

         public EditableVectorCollection(Matrix<T> owner)
         {
            _owner = owner;
            _owner_getter = owner as IKeyValueCollection<int, T>;
            _owner_setter = owner as IKeyValueSetter<int, T>;
         }

         protected sealed override T GetImpl(int index) => _owner_getter[index];
         protected sealed override int CountImpl() => _owner.DimI * _owner.DimJ;

         protected sealed override void SetImpl(int key, T value) => _owner_setter[key] = value;
         protected sealed override bool IsReadOnlyImpl() => false;

         protected sealed override IEnumerable GetBaseCollection() => _owner;

         public sealed override string ToString() => _owner.ToString();
      }
   }
}
