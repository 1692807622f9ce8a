using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Windows.Forms
{
    /// <summary>値を保持し、値が変わったときに ValueChanged を発生させます。結び付けたオブジェクトを記録します。</summary>
    /// <typeparam name="T">値の型。</typeparam>
    public class ValueWatcher<T>
    {
        private T _value;
        private readonly List<object> _bindings = new List<object>();
        private int _event_off;

        /// <summary>既定値で初期化します。</summary>
        public ValueWatcher()
            : this(default(T))
        {
        }

        /// <summary>指定した値で初期化します。</summary>
        /// <param name="value">初期値。</param>
        public ValueWatcher(T value)
        {
            _value = value;
        }

        /// <summary>
        /// 値を取得または設定します。
        /// The value set goes through Coerce first; ValueChanged is raised only when the stored
        /// value changes, so two-way bindings settle.
        /// </summary>
        public T Value
        {
            get { return _value; }
            set
            {
                var coerced = Coerce(value);
                if (EqualityComparer<T>.Default.Equals(_value, coerced)) return;
                _value = coerced;
                if (_event_off == 0) OnValueChanged();
            }
        }

        /// <summary>ValueChanged を発生させずに指定した動作を行います。</summary>
        public void DoOffEventTask(Action task)
        {
            _event_off++;
            try { task(); }
            finally { _event_off--; }
        }

        /// <summary>設定される値を変換します。既定では値をそのまま返します。</summary>
        protected virtual T Coerce(T value)
        {
            return value;
        }

        /// <summary>値が変わったときに発生します。</summary>
        public event Action ValueChanged;

        /// <summary>ValueChanged を発生させます。</summary>
        public void OnValueChanged()
        {
            var changed = ValueChanged;
            if (changed != null) changed();
        }

        /// <summary>指定したオブジェクトを結び付けたものとして記録します。</summary>
        public void Bind(object target)
        {
            if (!IsBinding(target)) _bindings.Add(target);
        }

        /// <summary>指定したオブジェクトが結び付けられているかを取得します。</summary>
        public bool IsBinding(object target)
        {
            return _bindings.Any(each => ReferenceEquals(each, target));
        }

        /// <summary>結び付けたすべてのオブジェクトに指定した解除動作を行い、記録を消します。</summary>
        public void UnbindAll(Action<object> unbind)
        {
            var bindings = _bindings.ToArray();
            _bindings.Clear();
            foreach (var each in bindings)
            {
                unbind(each);
            }
        }

        public override string ToString()
        {
            return Convert.ToString(_value);
        }
    }

    /// <summary>設定される値を指定した関数で変換して保持する ValueWatcher です。</summary>
    /// <typeparam name="T">値の型。</typeparam>
    public class ValueWatcherFunc<T> : ValueWatcher<T>
    {
        private readonly Func<T, T> _func;

        /// <summary>
        /// 初期値と変換関数で初期化します。The initial value is kept as given; the function applies
        /// to values set later.
        /// </summary>
        public ValueWatcherFunc(T value, Func<T, T> func)
            : base(value)
        {
            _func = func;
        }

        protected override T Coerce(T value)
        {
            return _func == null ? value : _func(value);
        }
    }
}
