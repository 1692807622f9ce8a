/*
 * Named values of T behind a single abstract Value, stored in a field, a fixed constant, a getter
 * and setter pair, or an array slot. Create picks the storage from the arguments it is given, and
 * equality and hashing use only the name. The nested Manager hands out variables by name, each
 * first holding its value in its own one-slot array. Finialize then copies all values into one
 * array and rebinds every variable to its slot there, so later reads and writes go through that
 * returned array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Analysis.Estimation
{
    public abstract partial class ModelVariable<T> : PelsaVanCore.ElementValue<IModelVariable>, IModelVariable<T>
    {
        /// <summary>
        /// Shared constant named "zero"; assignments to it are ignored.
        /// </summary>
        private static readonly ModelVariable<T> __const_zero = new Constant("zero", OperationInfo.Zero<T>());
        public static ModelVariable<T> Zero { get { return __const_zero; } }

        public abstract T Value { get; set; }
        public abstract string Name { get; }

        protected ModelVariable()
        { }

        private sealed class Simple : ModelVariable<T>
        {
            public readonly string _name;
            public T _value;
            public Simple(string name)
            {
                _name = name;
            }
            public sealed override T Value
            {
                get { return _value; }
                set { _value = value; }
            }
            public sealed override string Name { get { return _name; } }
        }
        private sealed class Constant : ModelVariable<T>
        {
            public readonly string _name;
            public readonly T _value;
            public Constant(string name, T value)
            {
                _name = name;
                _value = value;
            }
            public sealed override T Value
            {
                get { return _value; }
                // Setting a constant is ignored rather than rejected.
                set { }
            }
            public sealed override string Name { get { return _name; } }
        }
        private sealed class Function : ModelVariable<T>
        {
            public readonly string _name;
            public readonly Func<T> _get;
            public readonly Action<T> _set;
            public Function(string name, Func<T> getter, Action<T> setter) 
            {
                _name = name;
                _get = getter;
                _set = setter;
            }
            public sealed override T Value 
            {
                // Create builds this kind only when both the getter and the setter are non-null.
                get { return _get(); }
                set { _set(value); }
            }
            public sealed override string Name { get { return _name; } }
        }
        private sealed class Array : ModelVariable<T>
        {
            public readonly string _name;
            public readonly T[] _array;
            public readonly int _index;
            public Array(string name, T[] array, int index) 
            {
                _name = name;
                _array = array;
                _index = index;
            }
            public sealed override T Value
            {
                // Reads and writes go to the caller's array, so changes made on either side are
                // visible to the other.
                get { return _array[_index]; }
                set { _array[_index] = value; }
            }
            public sealed override string Name { get { return _name; } }
        }

        public static ModelVariable<T> CreateConstant(string name, T value)
        {
            return new Constant(name, value);
        }
        /// <summary>
        /// Order of choice: an array slot if the array is non-empty and the index is in range; a
        /// constant holding array[0] if the index is out of range; getter and setter delegates if
        /// both are given; otherwise a plain field. Example: an array {4, 7} with index 5 gives a
        /// constant of value 4.
        /// </summary>
        public static ModelVariable<T> Create(
            string name, T[] array = null, int index = -1, Func<T> getter = null, Action<T> setter = null)
        {
            if (array != null && 0 < array.Length)
            {
                if (0 <= index && index < array.Length)
                    return new Array(name, array, index);
                else
                    return new Constant(name, array[0]);
            }
            else if (getter != null && setter != null)
                return new Function(name, getter, setter);
            else
                return new Simple(name);
        }

        /// <summary>
        /// Variables compare equal on name alone, whatever their kind or value.
        /// </summary>
        public sealed override bool Equals(IModelVariable other)
        {
            if (other == null)
                return false;
            else
                return Name == other.Name;
        }
        public sealed override int GetHashCode()
        {
            return Name.GetHashCode();
        }
        public sealed override string ToString()
        {
            // Formats as the name followed by the value in parentheses, for example x(3).
            return Name + "(" + Value + ")";
        }

        public abstract partial class Manager : PelsaVanCore.NonElement
        {
            public static Manager Create()
            {
                return new ArrayManaged.ManagerImpl();
            }

            public abstract ModelVariable<T> GetVariable(string name);
            public abstract ModelVariable<T> GetExistingVariable(string name);
            public T[] Finialize(IEnumerable<string> order = null)
            {
                ModelVariable<T>[] arrayCast;
                return Finialize(out arrayCast, order);
            }
            public abstract T[] Finialize(out ModelVariable<T>[] arrayCast, IEnumerable<string> order = null);

            internal Manager() { }

            public sealed override string ToString()
            {
                return ToTypeString();
            }


            private partial class ArrayManaged : ModelVariable<T>
            {
                /// <summary>
                /// Each variable starts with a private one-slot array until Finialize replaces it
                /// with the shared result array and the variable's position in it.
                /// </summary>
                private T[] _array = new T[1];
                private int _index;
                private readonly string _name;

                public ArrayManaged(string name)
                {
                    _name = name;
                }

                public sealed override string Name { get { return _name; } }
                public sealed override T Value
                {
                    get { return _array[_index]; }
                    set { _array[_index] = value; }
                }

                internal partial class ManagerImpl : Manager
                {
                    private readonly LinedUpDictionary<string, ArrayManaged> _list;

                    internal ManagerImpl() 
                    {
                        _list = new LinedUpDictionary<string, ArrayManaged>(null, -1);
                    }
                    public sealed override ModelVariable<T> GetVariable(string name)
                    {
                        return GetVariableCore(name);
                    }
                    public sealed override ModelVariable<T> GetExistingVariable(string name)
                    {
                        Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(name), 1);
                        ArrayManaged result;
                        // Unlike GetVariable, an unknown name is rejected here instead of creating
                        // a new variable.
                        Checker.ArgumentTrue(_list.TryGetValue(name, out result), 1, name + " is not exist");
                        return result;
                    }
                    /// <summary>
                    /// Returns the variable already registered under the name, or registers a new
                    /// one. Blank names are rejected.
                    /// </summary>
                    private ArrayManaged GetVariableCore(string name)
                    {
                        Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(name), 1);

                        ArrayManaged result;
                        if (_list.TryGetValue(name, out result))
                            return result;
                        else
                        {
                            _list[name] = result = new ArrayManaged(name);
                            return result;
                        }
                    }
                    public sealed override T[] Finialize(out ModelVariable<T>[] arrayCast, IEnumerable<string> order = null)
                    {
                        ArrayManaged[] vars;
                        // With no order, variables keep their registration order. With an order,
                        // the named variables come first in that order, created if absent, and the
                        // remaining ones follow. Example: registered a, b, c with order {c, x}
                        // gives c, x, a, b.
                        if (order == null)
                            vars = _list.SelectValue().ToArray();
                        else
                        {
                            var orderArray = order.ToArray();
                            vars = orderArray.Select(GetVariableCore).ToArray();
                            foreach (var k in orderArray)
                                _list.RemoveAt(k);
                            vars = vars
                                .Concat(_list.SelectValue())
                                .ToArray();
                        }
                        // Clearing the list means later GetVariable calls create fresh variables
                        // that are not bound to this result.
                        _list.Clear();

                        // Values are read from each variable's old slot before rebinding, so
                        // values set before finalizing carry over.
                        var result = vars.Select(v => v.Value).ToArray();
                        foreach (var pair in vars.Indexed())
                        {
                            // After this, each variable's Value reads and writes the result array
                            // at its own index, and arrayCast lists the variables in the same
                            // order.
                            pair.Element._array = result;
                            pair.Element._index = pair.Index;
                        }

                        arrayCast = vars;
                        return result;
                    }
                }
            }
        }
    }
}
