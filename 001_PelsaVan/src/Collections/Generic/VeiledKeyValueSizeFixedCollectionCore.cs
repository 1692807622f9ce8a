/*
 * Base for wrappers whose key set cannot change: adding, clearing, removing and inserting all
 * throw, and every set passes a key-existence check before the overridable SetImplCore runs.
 * Derived classes put their write logic in SetImplCore.
 */
using System;
namespace PelsaVan.Collections.Generic
{
	[System.Serializable]
	abstract class VeiledKeyValueSizeFixedCollectionCore<TKey, TValue, T> : VeiledKeyValueCollectionCore<TKey, TValue, T>
	{
		protected VeiledKeyValueSizeFixedCollectionCore() { }
		sealed protected override bool IsSizeFixedImpl() { return true; }
		sealed protected override TKey AddKeyImpl(TKey addKeyCandicate) { throw Checker.NotSupported(2); }	//Size is fixed
		sealed protected override void ClearImpl() { throw Checker.NotSupported(2); }	//Size is fixed
		sealed protected override bool RemoveImpl(TKey key) { throw Checker.NotSupported(2); }	//Size is fixed
		sealed protected override void SetImpl(TKey key, TValue value)
		{
			// The check runs first, so no override of SetImplCore sees a key that ContainsKeyCore
			// rejects.
			Checker.ArgumentTrue(ContainsKeyCore(key));
			SetImplCore(key, value);
		}
		protected virtual void SetImplCore(TKey key, TValue value) { base.SetImpl(key, value); }
		public sealed override void Insert(TKey index, T item) { throw Checker.NotSupported(1); }
	}
}
