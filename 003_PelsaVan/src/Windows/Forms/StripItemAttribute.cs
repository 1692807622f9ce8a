using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    /// <summary>メソッドまたはプロパティを、ストリップの項目に割り当てる属性の基本クラスです。</summary>
    /// <remarks>
    /// PlaceItems is the path of the item: the leading indexes, then the base entries, then Place
    /// (a menu item's entries go from the menu bar inwards, the reverse of their given order).
    /// Base entries with a negative index are left out, except the first one of a tool strip item,
    /// which picks the tool strip and carries BaseText as its name.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true)]
    public abstract class StripItemAttribute : Attribute
    {
        private readonly int _place_index;
        private readonly StripPlace _place;
        private readonly StripIndex[] _bases;

        protected StripItemAttribute(int placeIndex, StripPlace place, IEnumerable<StripIndex> baseItems, IEnumerable<int> baseIndexes)
        {
            _place_index = placeIndex;
            _place = place;
            BaseStrip = place;
            _bases = (baseIndexes ?? Enumerable.Empty<int>()).Select(index => new StripIndex(index))
                .Concat(baseItems ?? Enumerable.Empty<StripIndex>())
                .ToArray();
        }

        /// <summary>項目の位置と名前を取得します。</summary>
        public StripIndex Place
        {
            get { return new StripIndex(_place_index, Text); }
        }

        /// <summary>ストリップから項目までの位置の並びを取得します。最後が Place です。</summary>
        public IList<StripIndex> PlaceItems
        {
            get
            {
                var keep_first = IsTool;
                var result = _bases.Where((each, i) => each.Index >= 0 || (i == 0 && keep_first)).ToList();
                // A menu item names its own submenu first and that submenu's menu after it.
                if (_place == StripPlace.Menu) result.Reverse();
                if (BaseText != null)
                {
                    if (result.Count == 0) result.Add(new StripIndex(-1, BaseText));
                    else result[0] = new StripIndex(result[0].Index, BaseText);
                }
                result.Add(Place);
                return result.AsReadOnly();
            }
        }

        /// <summary>項目を置くストリップを取得します。</summary>
        public StripPlace BaseStrip { get; protected set; }

        /// <summary>
        /// Members whose items share one strip get the same value: tool and context items by the
        /// first entry of their path, menu and status items by their place alone.
        /// </summary>
        public string BaseStripForCheck
        {
            get
            {
                if (IsTool || _place == StripPlace.Context)
                {
                    var items = PlaceItems;
                    return _place + ":" + (items.Count > 1 ? items[0].Index : -1);
                }
                return _place.ToString();
            }
        }

        /// <summary>ツールストリップの名前、又は最初の基本項目の名前を取得します。</summary>
        public string BaseText { get; protected set; }

        /// <summary>項目に表示する文字列を取得または設定します。</summary>
        public string Text { get; set; }

        /// <summary>項目のショートカットキーを取得します。</summary>
        public Keys Shortcut { get; protected set; }

        /// <summary>項目の大きさを取得します。0 の幅や高さは既定のままです。</summary>
        public Size Size { get; protected set; }

        /// <summary>項目のチェック状態を設定ファイルに書き出すかを取得または設定します。</summary>
        public bool ValueExportable { get; set; }

        private bool IsTool
        {
            get { return _place != StripPlace.Menu && _place != StripPlace.Status && _place != StripPlace.Context; }
        }

        /// <summary>
        /// 指定したメンバーを呼び出す項目を作成します。
        /// A method without parameters is called on click; a method taking a strip item is called
        /// once with the item made for it. A property holding a strip item gives that item; a bool,
        /// a ValueWatcher&lt;bool&gt; or a window gives a checked item bound to it; a
        /// ValueTextBinder or another ValueWatcher gives a text box.
        /// </summary>
        /// <param name="contains">メンバーを持つオブジェクト。</param>
        /// <param name="member">項目に割り当てるメソッドまたはプロパティ。</param>
        /// <param name="baseItem">同じ位置に既にある項目。無ければ null。</param>
        /// <returns>作成した項目。</returns>
        public ToolStripItem MakeItem(object contains, MemberInfo member, ToolStripItem baseItem = null)
        {
            var method = member as MethodInfo;
            var property = member as PropertyInfo;
            ToolStripItem result = null;

            if (method != null)
            {
                var parameters = method.GetParameters();
                if (parameters.Length == 0)
                {
                    result = NewItem(false);
                    result.Click += (_, __) => Call(() => method.Invoke(contains, null));
                }
                else if (parameters.Length == 1 && typeof(ToolStripItem).IsAssignableFrom(parameters[0].ParameterType))
                {
                    result = NewItem(parameters[0].ParameterType, false);
                    method.Invoke(contains, new object[] { result });
                }
            }
            else if (property != null && property.GetGetMethod() != null)
            {
                var type = property.PropertyType;
                if (typeof(ToolStripItem).IsAssignableFrom(type))
                {
                    result = (ToolStripItem)property.GetValue(contains, null);
                }
                else if (type == typeof(bool))
                {
                    var watcher = new ValueWatcher<bool>((bool)property.GetValue(contains, null));
                    if (property.GetSetMethod() != null)
                    {
                        watcher.ValueChanged += () => Call(() => property.SetValue(contains, watcher.Value, null));
                    }
                    result = StartChecked(NewItem(true), watcher.Value);
                    watcher.SetSyncChecked(result);
                }
                else if (typeof(ValueWatcher<bool>).IsAssignableFrom(type))
                {
                    var watcher = (ValueWatcher<bool>)property.GetValue(contains, null);
                    result = StartChecked(NewItem(true), watcher.Value);
                    watcher.SetSyncChecked(result);
                }
                else if (typeof(Form).IsAssignableFrom(type))
                {
                    var watcher = new ValueWatcher<bool>();
                    watcher.SetSyncVisible((Form)property.GetValue(contains, null));
                    result = NewItem(true);
                    watcher.SetSyncChecked(result);
                }
                else if (GenericArgument(type, typeof(ValueTextBinder<>)) != null)
                {
                    var value = property.GetValue(contains, null);
                    result = (ToolStripItem)Activator.CreateInstance(typeof(ToolStripValueTextBox<>).MakeGenericType(GenericArgument(type, typeof(ValueTextBinder<>))), value);
                    result.Text = ((ITextWatcher)value).Text;
                }
                else if (GenericArgument(type, typeof(ValueWatcher<>)) != null)
                {
                    result = (ToolStripItem)typeof(StripItemAttribute).GetMethod("MakeTextBox", BindingFlags.NonPublic | BindingFlags.Static)
                        .MakeGenericMethod(GenericArgument(type, typeof(ValueWatcher<>)))
                        .Invoke(null, new[] { property.GetValue(contains, null) });
                }
            }

            if (result == null)
            {
                return null;
            }

            if (String.IsNullOrEmpty(result.Name))
            {
                result.Name = Text ?? member.Name;
            }
            if (Text != null || String.IsNullOrEmpty(result.Text) && !(result is ToolStripTextBox))
            {
                result.Text = Text ?? member.Name;
            }
            if (Size.Width > 0) { result.AutoSize = false; result.Width = Size.Width; }
            if (Size.Height > 0) { result.AutoSize = false; result.Height = Size.Height; }

            var menu = result as ToolStripMenuItem;
            if (menu != null && Shortcut != Keys.None)
            {
                menu.ShortcutKeys = Shortcut;
            }
            return result;
        }

        private ToolStripItem NewItem(bool check)
        {
            return NewItem(typeof(ToolStripItem), check);
        }

        private ToolStripItem NewItem(Type type, bool check)
        {
            if (type.IsAbstract)
            {
                switch (_place)
                {
                    case StripPlace.Menu:
                    case StripPlace.Context:
                        type = typeof(ToolStripMenuItem);
                        break;
                    case StripPlace.Status:
                        type = check ? typeof(ToolStripButton) : typeof(ToolStripStatusLabel);
                        break;
                    default:
                        type = typeof(ToolStripButton);
                        break;
                }
            }
            // An exportable checked item stores its state through ApplicationSettingValues.
            if (check && ValueExportable)
            {
                if (type == typeof(ToolStripMenuItem)) return new ExportableMenuItem();
                if (type == typeof(ToolStripButton)) return new ExportableButton();
            }
            return (ToolStripItem)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Gives a checked item the value's state before binding, since SetSyncChecked copies the
        /// item's state into the value.
        /// </summary>
        private static ToolStripItem StartChecked(ToolStripItem item, bool value)
        {
            var menu = item as ToolStripMenuItem;
            if (menu != null) menu.Checked = value;
            var button = item as ToolStripButton;
            if (button != null) button.Checked = value;
            return item;
        }

        /// <summary>
        /// A text box showing the watcher's value; text that converts to T sets the value.
        /// </summary>
        private static ToolStripItem MakeTextBox<T>(ValueWatcher<T> watcher)
        {
            var box = new ToolStripTextBox();
            var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
            box.Text = Convert.ToString(watcher.Value);
            box.TextChanged += (_, __) =>
            {
                try { watcher.Value = (T)converter.ConvertFromString(box.Text); }
                catch (Exception) { return; }
                // The box shows the value kept, also when the watcher turns the text into the
                // value it already holds (-4 into 0).
                var text = Convert.ToString(watcher.Value);
                if (box.Text != text) box.Text = text;
            };
            watcher.ValueChanged += () =>
            {
                var text = Convert.ToString(watcher.Value);
                if (box.Text != text) box.Text = text;
            };
            return box;
        }

        private static Type GenericArgument(Type type, Type definition)
        {
            for (; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == definition)
                {
                    return type.GetGenericArguments()[0];
                }
            }
            return null;
        }

        private static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException ex)
            {
                Checker.Inform(ex.InnerException ?? ex);
            }
        }

        private sealed class ExportableMenuItem : ToolStripMenuItem
        {
            [ApplicationSetting]
            public bool CheckedValue
            {
                get { return Checked; }
                set { Checked = value; }
            }
        }

        private sealed class ExportableButton : ToolStripButton
        {
            [ApplicationSetting]
            public bool CheckedValue
            {
                get { return Checked; }
                set { Checked = value; }
            }
        }
    }
}
