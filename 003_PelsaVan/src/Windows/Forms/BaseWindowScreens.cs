/*
 * Presents the union of all monitors as one read-only screen area, built from the
 * Screen.AllScreens snapshot taken at construction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Windows.Forms
{
	internal sealed class BaseWindowScreens : NonElement, IOnScreen
	{
		private readonly Screen[] _screens;

		internal BaseWindowScreens()
		{
			this._screens = Screen.AllScreens;
		}

		public String Title
		{
			get
			{
				// For example, two monitors give "2 Screens".
				return this._screens.Length + " Screens";
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public Point OnScreenPoint
		{
			get
			{
				// The smallest left and top edges over all monitors give the origin, which can be
				// negative for monitors placed left of or above the primary one.
				var point = new Point
				(
					this._screens.Select(s => s.Bounds.Left).Min(),
					this._screens.Select(s => s.Bounds.Top).Min()
				);
				return point;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public Size OnScreenSize
		{
			get
			{
				var before_point = this.OnScreenPoint;
				var after_point = new Point
				(
					this._screens.Select(s => s.Bounds.Right).Max(),
					this._screens.Select(s => s.Bounds.Bottom).Max()
				);
				// For example, monitors at (0,0) sized 1920x1080 and at (1920,-200) sized
				// 1280x1024 give origin (0,-200), far corner (3200,1080) and size 3200x1280.
				var size = new Size
				(
					after_point.X - before_point.X,
					after_point.Y - before_point.Y
				);
				return size;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override String ToString() => "DeskTop";
	}
}
