/*
 * Marks a public read-write property whose value ApplicationSettingValues saves and restores.
 */
namespace PelsaVan.Windows.Forms
{
    using System;

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class ApplicationSettingAttribute : Attribute
    {
    }
}
