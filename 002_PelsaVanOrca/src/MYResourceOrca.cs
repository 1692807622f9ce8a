/*
 * Gives typed access to the icon and image stored in this class's resources. Each is looked up by
 * name through one shared ComponentResourceManager, and a missing entry yields null.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PelsaVan;
using PelsaVan.Windows.Forms;

namespace PelsaVan.Orca
{
	static class MYResourceOrca
	{
		public static Icon Icon
		{
			get
			{
				return (Icon)GetObject("PelsaVanOrca.Icon");
			}
		}
		public static Image Image
		{
			get
			{
				return (Image)GetObject("PelsaVanOrca.Image");
			}
		}

		static readonly ComponentResourceManager __resources
			= new ComponentResourceManager(typeof(MYResourceOrca));

		static object GetObject(string name)
		{
			var ret = __resources.GetObject(name);

			return ret;
		}
	}
}
