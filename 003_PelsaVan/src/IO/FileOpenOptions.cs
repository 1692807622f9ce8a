using System;

namespace PelsaVan.IO
{
    [Flags]
    public enum FileOpenOptions
    {
        /// <summary>
        /// Select, Load and zero are the same value and cannot be told apart.
        /// </summary>
        Select = Load, Load = 0,
        /// <summary>
        /// Override, New and Add each contain the Save bit, so a Save test also matches them.
        /// </summary>
        Save = 0x1, Override = 0x3, New = 0x5, Add = 0x9, ChangeName = 0x10,
        Backup = 0x20,

        /* Option */
        LastAccess = 0x100,
        Unselectable = 0x200,
        
        InitialLoadDefault = 0x300,
        SelectDefault = LastAccess,
        /// <summary>
        /// Combines to 0x2F.
        /// </summary>
        SaveDefault = Save | Backup | New | Override,

        /// <summary>
        /// Other names the callers use: Nothing and None are Load, Write is Save, WriteOverwrite is
        /// Override, and CreateIfNotExist is Save, which creates a missing file.
        /// </summary>
        Nothing = Load, None = Load, Write = Save, WriteOverwrite = Override, CreateIfNotExist = Save,
        /// <summary>
        /// Lets a dialog take several files.
        /// </summary>
        MultiSelect = 0x400,
    }
}
