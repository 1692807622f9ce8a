/*
 * Entry point: it sets up Windows Forms rendering on an STA thread and shows a splash window. It
 * then runs a tab-page window titled "File Renamer Orca" whose pages are FileRenamerMenuSet.
 */
using System;
using System.Windows.Forms;

using PelsaVan.Windows.Forms;

namespace PelsaVan.Orca
{
	static class _PelsaVanFileRenamerOrca
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			WindowForms.ShowSplashWindow();

			Application.Run(
				WindowForms.TabPage(pageInfo => new FileRenamerMenuSet(pageInfo), "File Renamer Orca", false)
			);
		}
	}
}
