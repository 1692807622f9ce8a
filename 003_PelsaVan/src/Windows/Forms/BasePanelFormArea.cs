/*
 * Adapts a Windows Forms Form to IPanel, passing handle, selection, closing, title, location, size
 * and added controls straight through to the wrapped form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PelsaVan.ComponentModel;
using PelsaVan.Text;
namespace PelsaVan.Windows.Forms {
	internal class BasePanelFormArea: PelsaVanCore.NonElement, IPanel {
		private readonly Form _form;
		protected Form FormCore {
			get {
				return this._form;
			}
		}
		/// <summary>
		/// The form must be non-null, since every member below dereferences it.
		/// </summary>
		public BasePanelFormArea(Form form) {
			Checker.ArgumentNotNull(form);
			this._form = form;
		}
		public IntPtr Handle {
			get {
				return _form.Handle;
			}
		}
		public void Select() {
			_form.Select();
		}
		public void Close() {
			_form.Close();
		}

		/// <summary>
		/// Maximized state is not tracked: the getter reports false and the setter ignores the
		/// value unless a subclass overrides it.
		/// </summary>
		public virtual bool IsMaximized {
			get {
				//void
				return false;
			}
			set {
				//void
			}
		}
		public string Title {
			get {
				return _form.Text;
			}
			set {
				_form.Text = value;
			}
		}
		/// <summary>
		/// Virtual so a subclass can report a region other than the whole form, as FormCore's
		/// client panel does.
		/// </summary>
		public virtual Point OnScreenPoint {
			get {
				return _form.Location;
			}
			set {
				_form.Location = value;
			}
		}
		public virtual Size OnScreenSize {
			get {
				return _form.Size;
			}
			set {
				_form.Size = value;
			}
		}
		public virtual void AddControl(Control control) {
			_form.Controls.Add(control);
		}
		public override string ToString() {
			return this.Title.ToCatched("[]");
		}
	}
}
