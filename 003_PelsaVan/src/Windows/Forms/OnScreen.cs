/*
 * Drags an IOnScreen with the mouse. On press it caches the window and cursor positions, and on
 * each move it adds the cursor's movement to the cached window point and assigns it. For example,
 * a window at (100,100) with the cursor moving from (500,300) to (520,310) ends up at (120,110).
 * OnScreenAero adds snapping at screen edges: left and right edges fill half of the working area,
 * and while snapped the cache is frozen.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Drawing;

namespace PelsaVan.Windows.Forms
{
	public class OnScreenMove : NonElement
	{
		private readonly IOnScreen _form;
		private Boolean _draging;
		private Point _form_point = Point.Empty;
		private Point _cursor_point = Point.Empty;

		public OnScreenMove(IOnScreen form)
		{
			Checker.ArgumentNotNull(form);
			this._form = form;
		}

		protected Point FormPointCache => this._form_point;
		protected Point CursorPointCache => this._cursor_point;

		/// <summary>
		/// When this is false, OnMouseDown and OnMouseMove keep the cached points unchanged.
		/// </summary>
		protected virtual Boolean CacheChangable => true;

		protected virtual void OnMouseDowned() { }
		protected virtual void OnMouseMoved()
		{
			this._form.OnScreenPoint = this._form_point;
		}

		public void OnMouseDown()
		{
			if (this.CacheChangable)
			{
				this._form_point = this._form.OnScreenPoint;
				this._cursor_point = Cursor.Position;
			}
			this.OnMouseDowned();
			this._draging = true;
		}

		public void OnMouseMove()
		{
			if (!this._draging) return;
			if (this.CacheChangable)
			{
				this._form_point = this._form_point.Add(Cursor.Position.Minus(this._cursor_point));
				this._cursor_point = Cursor.Position;
			}
			this.OnMouseMoved();
		}

		public void OnMouseUp()
		{
			this._draging = false;
		}

		public void SetEvent(Control control)
		{
			Checker.ArgumentNotNull(control);
			var ignore_once_right = false;
			var ignore_count_leave_max = 16;
			var ignore_count_leave = 0;
			// Child cursors are captured before the parent's cursor is changed and then assigned
			// back explicitly, so children keep the cursor they showed before.
			var cursors = control.Controls.OfType<Control>().ZipKey(c => c.Cursor).ToArray();
			control.Cursor = Cursors.SizeAll;
			foreach (var c in cursors) c.Value.Cursor = c.Key;
			control.MouseDown += (a, e) =>
			{
				// A press during a drag ends it, so a drag whose release was ignored is stopped by
				// the next click.
				if (this._draging)
				{
					this.OnMouseUp();
					return;
				}
				// After a right-button press, the following release is ignored, so the drag
				// continues until another press or leave.
				if (e.Button == MouseButtons.Right) ignore_once_right = true;
				// A press gives the drag 16 credits. Each move adds one up to 16, and each leave
				// costs two. With no moves in between, the eighth leave leaves 0 and keeps
				// dragging, while the ninth leaves -2 and ends it.
				ignore_count_leave = ignore_count_leave_max;
				this.OnMouseDown();
			};
			control.MouseUp += (a, _) =>
			{
				if (ignore_once_right)
				{
					ignore_once_right = false;
					return;
				}
				this.OnMouseUp();
			};
			control.MouseMove += (a, _) =>
			{
				ignore_count_leave = Math.Min(ignore_count_leave_max, ignore_count_leave + 1);
				this.OnMouseMove();
			};
			control.MouseLeave += (a, _) =>
			{
				ignore_count_leave -= 2;
				if (ignore_count_leave >= 0)
				{
					this.OnMouseMove();
					return;
				}
				this.OnMouseUp();
			};
		}

		/// <summary>
		/// The result is the window title followed by "Move".
		/// </summary>
		public override String ToString() => this._form.Title + "Move";
	}


	public class OnScreenAero : OnScreenMove
	{
		private readonly IWindow _window;
		private Boolean _maximized;
		private Int32 _edge_width = 1;
		private Size _form_size = Size.Empty;

		public OnScreenAero(IWindow window) : base(window)
		{
			Checker.ArgumentNotNull(window);
			this._window = window;
		}

		public Int32 EdgeWidth
		{
			get
			{
				return this._edge_width;
			}
			set
			{
				this._edge_width = value.LimitMin(0);
			}
		}

		/// <summary>
		/// While snapped, the cached point and size stay as they were before snapping.
		/// </summary>
		protected override Boolean CacheChangable => !this._maximized;

		protected override void OnMouseDowned()
		{
			if (this.CacheChangable) this._form_size = this._window.OnScreenSize;
		}

		protected override void OnMouseMoved()
		{
			Screen screen;
			var kind = ScreenLocater.IsScreenEdge(Cursor.Position, this._edge_width, out screen);
			if (kind.IsEdge())
			{
				this._window.IsMaximized = true;
				this._maximized = true;
				// Top and bottom edges only set IsMaximized; left and right edges take the
				// matching half of that screen's working area.
				if (kind.Top() || kind.Bottom()) return;
				var area = screen.WorkingArea;
				if (kind.Left())
					area = area.DivX(2, 0);
				else if (kind.Right())
					area = area.DivX(2, 1);
				this._window.OnScreenSize = area.Size;
				this._window.OnScreenPoint = area.Location;
				return;
			}
			// Leaving an edge restores the size cached at mouse-down, and the base method restores
			// the last cached point.
			this._window.IsMaximized = false;
			this._maximized = false;
			this._window.OnScreenSize = this._form_size;
			base.OnMouseMoved();
		}

		public override String ToString() => this._window.Title + "Aero";
	}
}
