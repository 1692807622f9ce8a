/*
 * Saves and restores the colors and fonts of a control tree as XML files, and for forms also the
 * size, position, border, topmost setting and opacity. Export builds a nested
 * ApplicationStyleOptions from the control, with one entry per named child control and one per
 * extra tool strip item, and saves it with a shared serializer to the path from ToFile. Import
 * loads that file when it exists, and SetTo walks the live controls, matching saved entries by
 * Name. ForForm wraps a form's own entry together with its window settings. Control names are the
 * only link between a file and the controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.Drawing;
using PelsaVan.IO;

namespace PelsaVan.Windows.Forms
{
	/// <summary>
	/// アプリケーションのスタイルを保存するための構造体
	/// </summary>
	[Serializable]
	public struct ApplicationStyleOptions
	{
		/// <summary>
		/// These two members hide the inherited static Object.Equals and ReferenceEquals from
		/// editor listings and forward to Object unchanged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new Boolean Equals(Object objA, Object objB) => Object.Equals(objA, objB);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new Boolean ReferenceEquals(Object objA, Object objB) => Object.ReferenceEquals(objA, objB);

		/// <summary>
		/// アプリケーション状のスタイルを保存するオブジェクトを作成する為のファイルデータを返します。
		/// </summary>
		public static FileInfo ToFile(object obj, object sub) => ApplicationSettingValues.ToFile(obj, sub, ".Style");

		/// <summary>
		/// コントローラの情報を再帰的にインポートします。
		/// <para/>この処理はプログラムの設定に使われるコントローラに対してサポートされます。
		/// <para/>コントローラ名のプロパティは設定に使われるコントローラの仕様上、プログラムで変更しないで下さい。
		/// </summary>
		/// <param name="control">インポートするコントローラ</param>
		/// <param name="file">入力元のファイル（省略可能）</param>
		public static void Import(Control control, System.Collections.Generic.IEnumerable<ToolStripItem> additional = null, FileInfo file = null)
		{
			Checker.ArgumentNotNull(control);
			// Without a file argument, the path is derived from the control itself; a missing file
			// leaves the control unchanged.
			file = file ?? ToFile(control, null);
			if (file.Exists)
			{
				// If the loaded value is the default struct, Name and controls are null, IsValid
				// is false and SetTo changes nothing.
				FileSystemExtensions.Load<ApplicationStyleOptions>(Io, file, FileOpenOptions.InitialLoadDefault, default(ApplicationStyleOptions)).SetTo(control, additional);
			}
		}

		/// <summary>
		/// コントローラの情報を再帰的にエクスポートします。
		/// <para/>この処理はプログラムの設定に使われるコントローラに対してサポートされます。
		/// <para/>コントローラ名のプロパティは設定に使われるコントローラの仕様上、プログラムで変更しないで下さい。
		/// </summary>
		/// <param name="control">エクスポートするコントローラ</param>
		/// <param name="file">出力先のファイル（省略可能）</param>
		public static void Export(Control control, System.Collections.Generic.IEnumerable<ToolStripItem> additional = null, FileInfo file = null)
		{
			Checker.ArgumentNotNull(control);
			FileSystemExtensions.Save<ApplicationStyleOptions>(Io, new ApplicationStyleOptions(control, additional), file ?? ToFile(control, null), FileOpenOptions.Override, true);
		}

		/// <summary>
		/// フォームの情報を再帰的にインポートします。
		/// <para/>この処理はプログラムの設定に使われるフォームに対してサポートされます。
		/// <para/>フォーム名のプロパティは設定に使われるフォームの仕様上、プログラムで変更しないで下さい。
		/// </summary>
		/// <param name="form">インポートするフォーム</param>
		public static void Import(Form form)
		{
			Checker.ArgumentNotNull(form);
			var file = ToFile(form, null);
			if (file.Exists)
			{
				FileSystemExtensions.Load<ForForm>(_io_form, file, FileOpenOptions.InitialLoadDefault, default(ForForm)).SetTo(form);
			}
		}

		/// <summary>
		/// フォームの情報を再帰的にエクスポートします。
		/// <para/>この処理はプログラムの設定に使われるフォームに対してサポートされます。
		/// <para/>フォーム名のプロパティは設定に使われるフォームの仕様上、プログラムで変更しないで下さい。
		/// </summary>
		/// <param name="form">エクスポートするフォーム</param>
		public static void Export(Form form)
		{
			Checker.ArgumentNotNull(form);
			FileSystemExtensions.Save<ForForm>(_io_form, new ForForm(form), ToFile(form, null), FileOpenOptions.Override, true);
		}

		/// <summary>
		/// There is one XML serializer per struct type, created once and shared by every Import and
		/// Export call.
		/// </summary>
		private static readonly PelsaVan.IO.IFileIO<ApplicationStyleOptions> Io = PelsaVan.IO.Files.SerialXml<ApplicationStyleOptions>(null, new String[0]);
		private static readonly PelsaVan.IO.IFileIO<ApplicationStyleOptions.ForForm> _io_form = PelsaVan.IO.Files.SerialXml<ApplicationStyleOptions.ForForm>(null, new String[0]);

		private readonly String Name;
		private readonly Color _ForeColor;
		private readonly Color _BackColor;
		private readonly FigureFontStyle _font;
		private readonly ApplicationStyleOptions[] controls;

		/// <summary>
		/// This is false for default(ApplicationStyleOptions), where both reference fields are
		/// null, and every SetTo returns early on it.
		/// </summary>
		private Boolean IsValid => this.Name != null && this.controls != null;

		private void SetTo(ToolStripItem control)
		{
			if (!this.IsValid || control == null) return;
			control.ForeColor = this._ForeColor;
			control.BackColor = this._BackColor;
			control.Font = this._font.CreateFont();
		}

		private void SetTo(Control control, System.Collections.Generic.IEnumerable<ToolStripItem> additional)
		{
			if (!this.IsValid || control == null) return;
			control.ForeColor = this._ForeColor;
			control.BackColor = this._BackColor;
			control.Font = this._font.CreateFont();
			// Saved entries are keyed by Name, so matching follows names rather than child order
			// or child count.
			var style = (this.controls ?? this.controls.ToEmpty()).ZipKey(o => o.Name).ToDictionary();
			foreach (var c in EditControls(control).Where())
			{
				// This instance is passed as the fallback entry, so a child without a saved entry
				// is handled with the parent's colors and font.
				var info = style.ElementAtOrDefault(c.Name, this);
				info.SetTo(c, null);
			}
			if (additional != null)
			{
				foreach (var c in additional.Where())
				{
					// Tool strip items are looked up under the "tool;" prefix they were saved
					// with, which keeps them apart from a child control of the same name.
					style.ElementAtOrDefault("tool;" + c.Name, this).SetTo(c);
				}
			}
		}

		private ApplicationStyleOptions(ToolStripItem control)
		{
			// The prefix keeps tool item keys apart from control keys, and the empty controls
			// array keeps IsValid true.
			this.Name = "tool;" + control.Name;
			this._ForeColor = control.ForeColor;
			this._BackColor = control.BackColor;
			this._font = new FigureFontStyle();
			this._font.OverwritedBy(control.Font);
			this.controls = new ApplicationStyleOptions[0];
		}

		private ApplicationStyleOptions(Control control, System.Collections.Generic.IEnumerable<ToolStripItem> additional)
		{
			Checker.ArgumentNotNull(control);
			this.Name = control.Name;
			this._ForeColor = control.ForeColor;
			this._BackColor = control.BackColor;
			this._font = new FigureFontStyle();
			this._font.OverwritedBy(control.Font);
			// Children recurse with no extra items, so tool strip items are recorded only at the
			// top level, after the child controls.
			this.controls = EditControls(control).Where()
				.Select(c => new ApplicationStyleOptions(c, null))
				.Concat((additional ?? additional.ToEmpty()).Where().Select(c => new ApplicationStyleOptions(c)))
				.ToArray();
		}

		/// <summary>
		/// Only direct children with a non-empty name that does not start with an underscore are
		/// saved or restored; deeper levels come from the recursion.
		/// </summary>
		private static System.Collections.Generic.IEnumerable<Control> EditControls(Control control) => control.Controls.AsEnumerable()
			.Where(c => c.Name.Length > 0 && !c.Name.StartsWith("_"));

		/// <summary>
		/// This holds a form's window-level state plus its control-tree entry; opacity is stored as
		/// transparency, which is 1 minus Opacity.
		/// </summary>
		[Serializable]
		private struct ForForm
		{
			private readonly Size ClientSize;
			private readonly Point Location;
			private readonly FormBorderStyle _FormBorderStyle;
			private readonly Boolean _TopMost;
			private readonly Color _TransparencyKey;
			private readonly Double _Transparency;
			private readonly ApplicationStyleOptions control;

			[EditorBrowsable(EditorBrowsableState.Never)]
			public static new Boolean Equals(Object objA, Object objB) => Object.Equals(objA, objB);

			[EditorBrowsable(EditorBrowsableState.Never)]
			public static new Boolean ReferenceEquals(Object objA, Object objB) => Object.ReferenceEquals(objA, objB);

			/// <summary>
			/// ForForm is valid only when its nested entry is, so a default ForForm applies
			/// nothing.
			/// </summary>
			private Boolean IsValid => this.control.IsValid;

			internal void SetTo(Form form)
			{
				if (!this.IsValid || form == null) return;
				form.ClientSize = this.ClientSize;
				form.Location = this.Location;
				form.TransparencyKey = this._TransparencyKey;
				// Worked example: an Opacity of 0.8 is saved as 0.2 and restored as 1 - 0.2 = 0.8,
				// then passed through Limit(0.1, 1).
				form.Opacity = (1 - this._Transparency).Limit(0.1, 1);
				form.TopMost = this._TopMost;
				form.FormBorderStyle = this._FormBorderStyle;
				this.control.SetTo(form, null);
			}

			internal ForForm(Form form)
			{
				Checker.ArgumentNotNull(form);
				this.ClientSize = form.ClientSize;
				this.Location = form.Location;
				this._TransparencyKey = form.TransparencyKey;
				this._Transparency = 1 - form.Opacity;
				this._TopMost = form.TopMost;
				this._FormBorderStyle = form.FormBorderStyle;
				this.control = new ApplicationStyleOptions(form, null);
			}
		}
	}
}
