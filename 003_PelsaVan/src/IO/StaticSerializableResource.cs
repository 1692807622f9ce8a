/*
 * Keeps one shared instance of T in step with an XML file named after T. The static constructor
 * loads it on first use of the closed type, Data can reload it, Export writes it back, and Dispose
 * writes a copy whose name ends in ".bac". After deserialization, every public field left null is
 * filled from the shared instance or from a new T.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;
using System.Xml.Serialization;
using PelsaVan.ComponentModel;

namespace PelsaVan.IO
{
    /// <summary>
    /// 提供可以同步靜態資源設定且可序列化的資源類別。
    /// </summary>
    [Serializable]
    public abstract class StaticSerializableResource<T> : StaticInstance<T>, IDisposable, IDeserializationCallback
        where T : StaticSerializableResource<T>, new()
    {
        #region Property

        /// <summary>
        /// 取得靜態資料。
        /// </summary>
        public new static T Data
        {
            get
            {
                // When TryMakeNewInstance is true, the file is read again before ItemCore is
                // returned.
                if (TryMakeNewInstance)
                    Import();
                return ItemCore;
            }
        }

        #endregion

        #region Common

        static StaticSerializableResource()
        {
            Import();
        }

        /// <summary>
        /// 導入靜態資料。
        /// </summary>
        public static void Import()
        {
            try
            {
                var fi = Files.InitializerFile(typeof(T).Name);
                // A missing file, or a load that yields default(T), leaves a fresh new T, so
                // ItemCore is non-null after a successful import. An exception is only reported,
                // and ItemCore keeps its earlier value.
                ItemCore = (!fi.Exists)
                    ? null
                    : FileSystemExtensions.Load(Files.SerialXml<T>(), fi,
                              FileOpenOptions.InitialLoadDefault,
                              default(T)
                    );
                if (ItemCore == null)
                    ItemCore = new T();
            }
            catch (Exception ec)
            {
                Checker.Inform(ec);
            }
        }
        /// <summary>
        /// 匯出靜態資料。
        /// </summary>
        public static void Export()
        {
            // A null extension appends nothing, so the file name is T's name alone. Nothing is
            // written while ItemCore is null.
            Export(null);
        }
        private static void Export(String additionalExtension)
        {
            if (!ItemCoreIsNull)
                FileSystemExtensions.Save(Files.SerialXml<T>(), ItemCore, Files.InitializerFile(typeof(T).Name + additionalExtension),
                              FileOpenOptions.Override);
        }
        void IDisposable.Dispose()
        {
            Export('.' + "bac");
        }
        void IDeserializationCallback.OnDeserialization(Object sender)
        {
            // Fields read from the stream keep their values. Only null fields take the value from
            // the shared instance or from a new T. A failure on one field is reported and the loop
            // moves on to the next.
            var newIns = ItemCoreIsNull ? new T() : (T)ItemCore;
            foreach (var f in GetType().GetFields())
                try
                {
                    if (f.GetValue(this) == null)
                        f.SetValue(this, f.GetValue(newIns));
                }
                catch (System.Xml.XmlException ex)
                {
                    Checker.Inform(ex, Consoles.ErrorInternal);
                }
                catch (Exception ec)
                {
                    Checker.Inform(ec);
                }
        }
        #endregion
    }
}
