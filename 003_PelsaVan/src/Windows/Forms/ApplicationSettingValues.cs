/*
 * Saves and restores the values of properties tagged with ApplicationSettingAttribute in a
 * per-object file, using one shared XML file reader and writer. Export builds a snapshot struct
 * and writes it. For a plain object, the snapshot reads the tagged string, Color, bool, int and
 * double properties into five dictionaries keyed ".Property". For a Control, it walks named child
 * controls and strip items, keys each by its dotted name path, stores their Text, and stores their
 * tagged properties under "Path.Property". Import reads the file back if it exists, and SetTo
 * writes every key that still matches a property. Unmatched keys and unmatched properties are
 * skipped on both sides.
 */
namespace PelsaVan.Windows.Forms
{
    using PelsaVan.IO;
    using PelsaVan.Text;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    [Serializable]
    public struct ApplicationSettingValues
    {
        /// <summary>
        /// ForSubItems excludes this key, along with null and empty keys.
        /// </summary>
        public const string IgnoreKey = "_";

        /// <summary>
        /// There is one map per supported property type. A default instance leaves these null, and
        /// IsValid checks for that before any SetTo writes values.
        /// </summary>
        private readonly Dictionary<string, Color> ColorData;
        private readonly Dictionary<string, bool> CheckData;
        private readonly Dictionary<string, int> NumberData;
        private readonly Dictionary<string, double> RealData;
        private readonly Dictionary<string, string> TextData;


        /// <summary>
        /// These hide the inherited static helpers from editor member lists. Both forward unchanged
        /// to Object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(Object objA, Object objB)
        {
            return Object.Equals(objA, objB);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(Object objA, Object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }


        public static FileInfo ToFile(object obj, object sub)
        {
            return ToFile(obj, sub, ".Setting");
        }

        /// <summary>
        /// The name is ToFileName(obj), then "." and ToFileName(sub) when sub is given, then ext.
        /// For example, a Profile object whose ToString is "Slot2", with no sub, gives
        /// "Profile.Slot2.Setting".
        /// </summary>
        internal static FileInfo ToFile(object obj, object sub, string ext)
        {
            Checker.ArgumentNotNull(obj, 2, null);

            var name = ToFileName(obj);
            if (sub != null)
            {
                name += "." + ToFileName(sub);
            }
            var file = Files.InitializerFile(name + ext);
            return file;
        }

        /// <summary>
        /// The ToString text is appended only if it is shorter than 32 characters, is not already
        /// part of the type name, and has only letters and digits. A default ToString such as
        /// "PelsaVan.Profile" contains dots, so only the type name is used.
        /// </summary>
        private static string ToFileName(object obj)
        {
            var name = obj.GetType().Name;
            var tip = obj.ToString();
            if (tip.Length < 32 && !name.Contains(tip))
            {
                if (tip.All(c => Char.IsLetter(c) || Char.IsNumber(c)))
                {
                    name += "." + tip;
                }
            }
            return name;
        }

        /// <summary>
        /// With no file present, nothing is changed. The object keeps its current values.
        /// </summary>
        public static void Import(object obj)
        {
            Checker.ArgumentNotNull(obj, 1, null);


            var file = ToFile(obj, null);
            if (file.Exists)
            {
                __io.Load(file).SetTo(obj);
            }
        }


        /// <summary>
        /// When no file is passed, the same name that Export(Control) uses is derived from the
        /// control, so the two calls match by default.
        /// </summary>
        public static void Import(Control control, FileInfo file = null)
        {
            Checker.ArgumentNotNull(control, 1, null);


            file = file ?? ToFile(control, null);

            if (file.Exists)
            {
                __io.Load(file).SetTo(control);
            }
        }

        /// <summary>
        /// FileOpenOptions.Override is passed, so each export replaces the previous file for the
        /// same derived name.
        /// </summary>
        public static void Export(object obj)
        {
            Checker.ArgumentNotNull(obj, 1, null);


            __io.Save(new ApplicationSettingValues(obj), ToFile(obj, null), FileOpenOptions.Override, true);
        }

        public static void Export(Control control, FileInfo file = null)
        {
            Checker.ArgumentNotNull(control, 1, null);


            __io.Save(new ApplicationSettingValues(control), file ?? ToFile(control, null), FileOpenOptions.Override, true);
        }

        /// <summary>
        /// A single reader and writer is shared by every Import and Export for this struct.
        /// </summary>
        private static readonly IFileIO<ApplicationSettingValues> __io = Files.SerialXml<ApplicationSettingValues>();

        /// <summary>
        /// The object is wrapped as a pair with an empty key, so a tagged property "int Volume"
        /// becomes NumberData[".Volume"]. SetTo(object) rebuilds the same empty key to find it
        /// again.
        /// </summary>
        private ApplicationSettingValues(object obj)
        {
            Checker.ArgumentNotNull(obj, 1, null);

            var item = obj.Cache().WithKey("");
            TextData = new Dictionary<string, string>(ToAttributedData<string>(item).ToDictionary());
            ColorData = new Dictionary<string, Color>(ToAttributedData<Color>(item).ToDictionary());
            CheckData = new Dictionary<string, bool>(ToAttributedData<bool>(item).ToDictionary());
            NumberData = new Dictionary<string, int>(ToAttributedData<int>(item).ToDictionary());
            RealData = new Dictionary<string, double>(ToAttributedData<double>(item).ToDictionary());
        }

        /// <summary>
        /// ForSubItems runs first because it assigns the components sequence that the other four
        /// maps read. Keys are deduplicated before each dictionary is built, because ToDictionary
        /// would otherwise fail when two components produce the same path.
        /// </summary>
        private ApplicationSettingValues(Control control)
        {
            Checker.ArgumentNotNull(control, 1, null);

            IEnumerable<KeyValuePair<string, object>> components;
            this.TextData = new Dictionary<string, string>(ForSubItems(control, out components, null).Distinct(pair => pair.Key).ToDictionary());
            ColorData = ToDictionary<Color>(components);
            CheckData = ToDictionary<bool>(components);
            NumberData = ToDictionary<int>(components);
            RealData = ToDictionary<double>(components);
        }

        /// <summary>
        /// Flattens the tagged T properties of every component into "Key.Property" pairs, then
        /// deduplicates them by key.
        /// </summary>
        private static Dictionary<string, T> ToDictionary<T>(IEnumerable<KeyValuePair<string, object>> components)
        {
            var dict = new Dictionary<string, T>(components.SelectMany(ToAttributedData<T>).Distinct(pair => pair.Key).ToDictionary());
            return dict;
        }

        /// <summary>
        /// The type must match exactly, so a Color? or a derived type is not picked up.
        /// GetGetMethod and GetSetMethod return only public accessors, so a property with a private
        /// setter is excluded.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetAttributedProperty<T>(object item)
        {
            var props = item.GetType().GetProperties()
                .Where(prop => prop.PropertyType == typeof(T) && prop.GetGetMethod() != null && prop.GetSetMethod() != null && prop.GetCustomAttributes(typeof(ApplicationSettingAttribute), true).Any());
            return props;
        }

        /// <summary>
        /// Each value is read through the getter at enumeration time. Key "Panel1.Slider" with
        /// property Level gives "Panel1.Slider.Level".
        /// </summary>
        private static IEnumerable<KeyValuePair<string, T>> ToAttributedData<T>(KeyValuePair<string, object> pair)
        {
            var props = GetAttributedProperty<T>(pair.Value)
                .Select(prop => (pair.Key + "." + prop.Name).Cache().WithValue((T)prop.GetGetMethod().Invoke(pair.Value, null)));
            return props;
        }

        /// <summary>
        /// There are two modes. With setNames null, it returns key-to-Text pairs for reading.
        /// Otherwise it assigns Text from setNames by key and returns null. Either way, components
        /// receives the keyed controls and strip items as objects. Unnamed items have a null key
        /// and are filtered out.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> ForSubItems(Control control, out IEnumerable<KeyValuePair<string, object>> components, IDictionary<string, string> setNames)
        {
            var controls = DesktopGraphicUserInterfaces.Controls(control, true).ZipKey(x => MakeKey(x, control)).Where(x => !String.IsNullOrEmpty(x.Key) && x.Key.Length > 0 && x.Key != IgnoreKey);
            var strips = control.StripItems(true).ZipKey(x => MakeKey(x, control)).Where(x => !String.IsNullOrEmpty(x.Key) && x.Key.Length > 0 && x.Key != IgnoreKey);
            // This sequence is lazy. Each later enumeration walks the control tree again and
            // evaluates the keys afresh.
            components = controls.SelectValues(a => (object)a).Concat(strips.SelectValues(a => (object)a));

            if (setNames == null)
            {
                return controls.SelectValues(value => value.Text).Concat(strips.SelectValues(value => value.Text));
            }
            // Keys absent from setNames leave that control's Text untouched.
            foreach (var pair in controls)
            {
                string text;
                if (setNames.TryGetValue(pair.Key, out text))
                {
                    pair.Value.Text = text;
                }
            }
            foreach (var pair in strips)
            {
                string text;
                if (setNames.TryGetValue(pair.Key, out text))
                {
                    pair.Value.Text = text;
                }
            }

            return null;
        }

        /// <summary>
        /// Becomes false for a default instance whose dictionaries were never created.
        /// </summary>
        private bool IsValid
        {
            get { return ColorData != null && CheckData != null && NumberData != null && RealData != null && TextData != null; }
        }

        private void SetTo(object obj)
        {
            if (!IsValid || obj == null)
            {
                return;
            }

            // The empty key matches the ".Property" form that the object constructor produced.
            var item = obj.Cache().WithKey("");
            SetAttributedData(item, TextData);
            SetAttributedData(item, ColorData);
            SetAttributedData(item, CheckData);
            SetAttributedData(item, NumberData);
            SetAttributedData(item, RealData);
        }
        /// <summary>
        /// Text is written first through ForSubItems. Then each keyed component receives its tagged
        /// values of the other four types.
        /// </summary>
        private void SetTo(Control control)
        {
            if (!IsValid || control == null)
            {
                return;
            }

            IEnumerable<KeyValuePair<string, object>> components;
            ForSubItems(control, out components, TextData);
            foreach (var pair in components)
            {
                SetAttributedData(pair, ColorData);
                SetAttributedData(pair, CheckData);
                SetAttributedData(pair, NumberData);
                SetAttributedData(pair, RealData);
            }
        }

        /// <summary>
        /// Only properties whose "Key.Property" entry is present are set, through the public
        /// setter. The others keep their current values.
        /// </summary>
        private static void SetAttributedData<T>(KeyValuePair<string, object> pair, IDictionary<string, T> dict)
        {
            T temp;
            foreach (var prop in GetAttributedProperty<T>(pair.Value))
            {
                if (dict.TryGetValue(pair.Key + "." + prop.Name, out temp))
                {
                    prop.GetSetMethod().Invoke(pair.Value, new object[] { temp });
                }
            }
        }
        /// <summary>
        /// A control without a Name returns a null key, which ForSubItems then drops.
        /// </summary>
        private static string MakeKey(Control control, Control owner)
        {
            Checker.ArgumentNotNull(control, 1, null);

            if (String.IsNullOrEmpty(control.Name))
            {
                return null;
            }
            return MakeKey(NameTreeReverse(control, owner));
        }
        private static string MakeKey(ToolStripItem strip, Control owner)
        {
            Checker.ArgumentNotNull(strip, 1, null);

            if (String.IsNullOrEmpty(strip.Name))
            {
                return null;
            }
            return MakeKey(NameTreeReverse(strip, owner));
        }

        /// <summary>
        /// nameTree runs from the leaf upward, so it is reversed to put the outermost name first.
        /// Empty names are dropped, each first letter is capitalised, the names are joined with
        /// ".", and every underscore is removed. For example, "text_box" inside "panel1" below the
        /// owner gives "Panel1.Textbox".
        /// </summary>
        private static string MakeKey(IEnumerable<string> nameTree)
        {
            var temp = StaticStringBuilder.Take();
            foreach (var name in nameTree.Where(name => name != null && name.Length > 0).Reverse())
            {
                temp.Append(name.Substring(0, 1).ToUpper()).Append(name.Substring(1)).Append(".");
            }
            if (temp.Length > 0)
            {
                temp.Remove(temp.Length - 1, 1);
            }
            temp.Replace("_", "");
            return temp.ReturnString();
        }

        /// <summary>
        /// Combines the item's own name with the names walked up from its Container cast to
        /// Control. When Container is not a Control, the walk yields nothing and only the item name
        /// is used.
        /// </summary>
        private static IEnumerable<string> NameTreeReverse(ToolStripItem strip, Control owner)
        {
            return NameTreeReverse(strip.Container as Control, owner).ConcatInFirst(strip.Name);
        }

        /// <summary>
        /// The owner's name is used only when the control is the owner itself. Otherwise names are
        /// yielded from the control up to, but not including, the owner. If the owner is not an
        /// ancestor, the walk continues to the top-level parent.
        /// </summary>
        private static IEnumerable<string> NameTreeReverse(Control control, Control owner)
        {
            if (ReferenceEquals(control, owner))
            {
                yield return control.Name;
                yield break;
            }
            while (control != null && !ReferenceEquals(control, owner))
            {
                yield return control.Name;
                control = control.Parent;
            }
        }
    }
}
