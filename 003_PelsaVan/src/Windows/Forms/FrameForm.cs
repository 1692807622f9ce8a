using System;
using System.Drawing;
using System.Windows.Forms;
namespace PelsaVan.Windows.Forms {
	/// <summary>
	/// A frame on the screen: a coloured border around a see-through inside. PanelClient gives the
	/// inside, which is the area the camera takes.
	/// </summary>
	public sealed class FrameForm: DialogFormCore {
		private const int __border = 4;

		public FrameForm() {
			this.Text = "Frame";
			this.TopMost = true;
			this.ControlBox = true;
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.BackColor = Color.Red;
			this.Padding = new Padding(__border);
			var inside = new Panel { Dock = DockStyle.Fill, BackColor = Color.Lime, Name = "_inside" };
			this.Controls.Add(inside);
			this.TransparencyKey = inside.BackColor;
		}

		protected override int InValidClientTop { get { return __border; } }
		protected override int InValidClientBottom { get { return __border; } }
		protected override int InValidClientLeft { get { return __border; } }
		protected override int InValidClientRight { get { return __border; } }
	}
}
