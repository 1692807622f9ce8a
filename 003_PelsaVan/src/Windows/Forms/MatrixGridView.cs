/*
 * Displays an IGridCollection as a scrolling window inside a DataGridView, creating only the rows
 * that fit the control's height. View column 0 holds row labels, view column c shows data column
 * c-1, and view row r shows data row r plus the committed index offset. The offset lives in two
 * watchers: a dynamic one that follows the vertical TrackBar and NumericUpDown as they move, and a
 * committed one. The committed one is copied from the controls on Validated or MouseLeave, and it
 * then re-reads every visible cell. Resizing, arrow keys at the grid's edges and added rows change
 * the window by inserting or removing view rows at its ends. Edits are written straight back into
 * the collection.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.Drawing;
using PelsaVan.Reflection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
namespace PelsaVan.Windows.Forms {
	public class MatrixGridView :UserControl {
		private readonly DataGridViewCellStyle _style0 =new DataGridViewCellStyle();
		private readonly DataGridViewCellStyle _style1 =new DataGridViewCellStyle();
		private readonly DataGridViewCellStyle _style_header  =new DataGridViewCellStyle();
		private readonly DataGridViewCellStyle _style_readonly=new DataGridViewCellStyle();
		/// <summary>
		/// Must run after InitializeComponent, because it wires the header style into view and
		/// ChangeCellColor also paints dataIndexBox.
		/// </summary>
		private void  InitializeCellStyle() {
			_style0.Alignment				      =DataGridViewContentAlignment.MiddleRight;
			_style1.Alignment				      =DataGridViewContentAlignment.MiddleRight;
			_style_readonly.Alignment			  =DataGridViewContentAlignment.MiddleRight;
			_style_header.Alignment		          =DataGridViewContentAlignment.MiddleCenter;
			_style0.Padding			              =new Padding(0);
			_style1.Padding			              =new Padding(0);
			view.RowHeadersDefaultCellStyle	      =_style_header;
			view.ColumnHeadersDefaultCellStyle    =_style_header;
			ChangeCellColor(Color.White,Color.Black,Color.LightSkyBlue,Color.Purple);
		}
		/// <summary>
		/// A null argument keeps that base colour, so a setter can change one colour and still
		/// rebuild every derived style. _style0 is used for even data rows and _style1 for odd
		/// rows; _style1 is the same colours shifted by -32 in HSV value. _style_readonly is
		/// shifted by -160 and is used for cells without write access. The foreground colours then
		/// pass through Colors.MakeContrast with a minimum of 64, or 192 for read-only cells.
		/// </summary>
		public  void ChangeCellColor(Color?back=null,Color?fore=null,Color?selectionBack=null,Color?selectionFore=null){
			_style0.BackColor				      =back			?? _style0.BackColor;
			_style0.ForeColor				      =fore			?? _style0.ForeColor;
			_style0.SelectionBackColor		      =selectionBack	?? _style0.SelectionBackColor;
			_style0.SelectionForeColor		      =selectionFore	?? _style0.SelectionForeColor;
			// The index box takes the base colours before the MakeContrast step below runs.
			dataIndexBox.BackColor			      =_style0.BackColor;
			dataIndexBox.ForeColor			      =_style0.ForeColor;
			_style0.BackColor.GetBrightness();
			_style0.ForeColor.GetBrightness();
			_style0.BackColor.GetSaturation();
			_style0.ForeColor.GetSaturation();
			const int darken		=-32;
			const int saturate		= 32;
			_style1.BackColor			          =Colors.AddHsv(_style0.BackColor			,hue:0,sat:0	,val:darken		);
			_style1.ForeColor			          =Colors.AddHsv(_style0.ForeColor			,hue:0,sat:0	,val:darken		);
			_style1.SelectionBackColor            =Colors.AddHsv(_style0.SelectionBackColor	,hue:0,sat:-saturate 	,val:darken		);
			_style1.SelectionForeColor            =Colors.AddHsv(_style0.SelectionForeColor	,hue:0,sat:saturate	,val:darken		);
			const int readonlyDarken		=-160;
			const int readonlySaturate		= 32;
			_style_readonly.BackColor			  =Colors.AddHsv(_style0.BackColor			,hue:0,sat:0	,val:readonlyDarken		);
			_style_readonly.ForeColor			  =Colors.AddHsv(_style0.ForeColor			,hue:0,sat:0	,val:readonlyDarken		);
			_style_readonly.SelectionBackColor    =Colors.AddHsv(_style0.SelectionBackColor	,hue:0,sat:readonlySaturate	,val:readonlyDarken		);
			_style_readonly.SelectionForeColor    =Colors.AddHsv(_style0.SelectionForeColor	,hue:0,sat:readonlySaturate	,val:readonlyDarken		);
			const int contrast		= 64;
			_style0.ForeColor				      =Colors.MakeContrast(_style1.BackColor,			_style1.ForeColor,			min:contrast,hue:0,sat:0);
			_style0.SelectionForeColor		      =Colors.MakeContrast(_style1.SelectionForeColor,	_style1.SelectionForeColor,	min:contrast,hue:0,sat:0);
			_style1.ForeColor				      =Colors.MakeContrast(_style1.BackColor,			_style1.ForeColor,			min:contrast,hue:0,sat:0);
			_style1.SelectionForeColor		      =Colors.MakeContrast(_style1.SelectionForeColor,	_style1.SelectionForeColor,	min:contrast,hue:0,sat:0);
			const int readonlyContrast		=192;
			_style_readonly.ForeColor		      =Colors.MakeContrast(_style_readonly.BackColor,			_style_readonly.ForeColor,			min:readonlyContrast,hue:0,sat:0);
			_style_readonly.SelectionForeColor    =Colors.MakeContrast(_style_readonly.SelectionForeColor,	_style_readonly.SelectionForeColor,	min:readonlyContrast,hue:contrast,sat:0);
		}
		/// <summary>
		/// Each setter goes through ChangeCellColor, so changing one colour also recomputes _style1
		/// and _style_readonly. The getters read _style0, whose foregrounds are the ones left by
		/// the MakeContrast step.
		/// </summary>
		public		Color CellBackColor				  {get{return _style0.BackColor			  ;}set{ChangeCellColor(back        :value);}}
		public		Color CellForeColor				  {get{return _style0.ForeColor			  ;}set{ChangeCellColor(fore        :value);}}
		public		Color CellSelectionBackColor	  {get{return _style0.SelectionBackColor  ;}set{ChangeCellColor(selectionBack:value);}}
		public		Color CellSelectionForeColor	  {get{return _style0.SelectionForeColor  ;}set{ChangeCellColor(selectionFore:value);}}
		/// <summary>
		/// The getter reports only the trackbar; the setter shows or hides both index controls
		/// together.
		/// </summary>
		public    bool IsIndexControlVisible		  {
			get{
				return  dataIndexBar.Visible;
			}
			set{
				       dataIndexBar.Visible  =value;
				       dataIndexBox.Visible  =value;
			}
		}
		public		ContextMenuStrip ViewContextMenuStrip		{get{return view.ContextMenuStrip		  ;}set{view.ContextMenuStrip		  =value;}}
		public		ContextMenuStrip IndexBarContextMenuStrip	{get{return dataIndexBar.ContextMenuStrip  ;}set{dataIndexBar.ContextMenuStrip  =value;}}
		public		ContextMenuStrip IndexBoxContextMenuStrip	{get{return dataIndexBox.ContextMenuStrip  ;}set{dataIndexBox.ContextMenuStrip  =value;}}
		/// <summary>
		/// Rows in the collection, with a negative count treated as 0.
		/// </summary>
		private int ValidRowCount							 =>TypeInference.LimitMin(Items.RowCount,0                                          );//行
		/// <summary>
		/// Rows actually created in the grid: as many as fit, but never more than the collection
		/// has.
		/// </summary>
		private int VisibleRowCount							 =>TypeInference.LimitMax(ShowableRowCount,ValidRowCount                            );
		/// <summary>
		/// Rows that fit the grid after one row height and a further 20 pixels are taken off its
		/// height. With view.Height 244 and RowHeight 21 this gives (244-21-20)/21 = 9.
		/// </summary>
		private int ShowableRowCount{
			get{
				int rowHeight=TypeInference.LimitMin(RowHeight,1);
				return TypeInference.LimitMin((view.Height-rowHeight-20)/rowHeight,0);
			}
		}
		/// <summary>
		/// Largest scroll offset, never below 0. With 100 rows, 9 visible and AddOnce 1 it is
		/// 100+1-9 = 92.
		/// </summary>
		private int MaxOffset								 =>TypeInference.LimitMin(ValidRowCount+AddOnce-VisibleRowCount,0                  );

		/// <summary>
		/// Leaves room to scroll one row past the end when the collection both auto-expands and
		/// accepts new rows.
		/// </summary>
		private int AddOnce=>(Items.RowAutoExpanding&&Items.RowAddable)?1:0;

		/// <summary>
		/// Keeps the leading digit and scales it to one place fewer than the value has; values
		/// under notation come back unchanged. For example, 345 gives 30, 92 gives 9 and 7 stays 7.
		/// The result is the tick step of the index controls, and notation must be above 1.
		/// </summary>
		private static int ToSinglePlace(int value,int notation){
			Checker.ArgumentTrue(notation>1,1);
			value					=Math.Abs(value);
			int cnt					=0;
			while(value/notation>0){value/=notation;cnt++;}
				while((--cnt)>0   ) value*=notation;
			return value;
		}



		private int   _height;
		/// <summary>
		/// Clamped to 5..100 and mirrored into the column-header height. UpdateCells(0,-1) touches
		/// column 0 of every view row, which is enough because UpdateCell also resets the height of
		/// the row it writes.
		/// </summary>
		public	int RowHeight{
			get{
				return _height;
			}
			set{
				_height		  =TypeInference.Limit(value,5,100);
				view.ColumnHeadersHeight=_height;
				UpdateCells(0,-1);
			}
		}

		private IGridCollection _matrix;
		/// <summary>
		/// A default string collection is created on first read, so the getter never returns null.
		/// Assigning a different instance drops all view rows and columns and rebuilds the columns;
		/// assigning the same instance does nothing.
		/// </summary>
		public  IGridCollection  Items{
			get{
				if(_matrix==null)_matrix=new GridCollection<string>(true);
				return _matrix;
			}
			set{
				if(!ReferenceEquals(_matrix,value)){
					_matrix=value;
					while(view.Rows   .Count> 0)view.Rows   .RemoveAt(0);
					while(view.Columns.Count> 0)view.Columns.RemoveAt(0);
					Restart();
				}
			}
		}


		/// <summary>
		/// Builds the label column plus the data columns, with n capped at 10 and at least 1, then
		/// recomputes the scroll range. With 3 data columns n is 4; with 20 it is 10.
		/// </summary>
		private void Restart() {
			int n=TypeInference.LimitMin(TypeInference.LimitMax(Items.ColumnCount+1,10),1);
			for(int i=0;i<n;++i)AddColumn();
			OnIndexOffsetChanged();
		}


		/// <summary>
		/// Committed offset; a change raises IndexRangeChanged and refreshes every visible cell.
		/// </summary>
		private readonly ValueWatcher<int> _index_offset;
		/// <summary>
		/// Offset that follows the index controls as they move; it is copied into the committed one
		/// when a control is validated or the mouse leaves it.
		/// </summary>
		private readonly ValueWatcher<int> _index_offset_dynamic;

		/// <summary>
		/// The trackbar value is inverted (MaxOffset minus offset) because a vertical TrackBar puts
		/// its Maximum at the top, so offset 0 sits at the top of the bar. Values pushed into
		/// either control are clamped to that control's Minimum..Maximum.
		/// </summary>
		private void InitializeIndexItem(){
			_index_offset_dynamic.ValueChanged+=()=>{
				dataIndexBar.Value=TypeInference.LimitMax(TypeInference.LimitMin(MaxOffset-_index_offset_dynamic.Value,dataIndexBar.Minimum),dataIndexBar.Maximum);
				dataIndexBox.Value=TypeInference.LimitMax(TypeInference.LimitMin(	 _index_offset_dynamic.Value,OperationInfoConverter.ToInt(dataIndexBox.Minimum)),OperationInfoConverter.ToInt(dataIndexBox.Maximum));
			};

			dataIndexBar.ValueChanged+=(_,__)=>{
				_index_offset_dynamic.Value=MaxOffset-dataIndexBar.Value;
			};
			dataIndexBox.ValueChanged+=(_,__)=>{
				_index_offset_dynamic.Value=OperationInfoConverter.ToInt(dataIndexBox.Value);
			};			_index_offset_dynamic.Value=0;
			

			_index_offset.ValueChanged+=()=>{
				OnIndexRangeChanged();
				UpdateCells();
			};
			// Because the commit happens here, dragging only moves the dynamic offset; the cells
			// are re-read once the control is validated or the mouse leaves it.
			dataIndexBox.Validated+=ControlIndexValidated;
			dataIndexBar.Validated+=ControlIndexValidated;
			dataIndexBox.MouseLeave+=ControlIndexValidated;
			dataIndexBar.MouseLeave+=ControlIndexValidated;
		}

		/// <summary>
		/// Clamps according to the direction of change: a decrease is floored at 0, an increase is
		/// capped at MaxOffset, and an unchanged value passes through. Both watchers use this as
		/// their filter, passing their own current value as before. For example, before 10, update
		/// 150 and MaxOffset 92 give 92.
		/// </summary>
		private int ToValidIndexOffset(   int before,int update){
			if(update<before){										//減らした時 新しく追加された時用
						return		TypeInference.LimitMin(update,0);
			}else if(before<update){								//増やした時 消去された時用
						return		TypeInference.LimitMax(update,MaxOffset);
			}else {
				return update;
			}
		}
		/// <summary>
		/// Call after anything that changes the row count or the visible height. It resets both
		/// controls to 0..MaxOffset and sets their tick step and increment from ToSinglePlace
		/// (MaxOffset 92 gives 9). It then re-raises the dynamic watcher's event so the controls
		/// pick up the offset within their new range.
		/// </summary>
		private void OnIndexOffsetChanged() {
dataIndexBar.Maximum=MaxOffset;
dataIndexBox.Maximum=MaxOffset;

dataIndexBar.Minimum=0;
dataIndexBox.Minimum=0;

int  one		=ToSinglePlace(MaxOffset,10);
dataIndexBar.TickFrequency	=one;
dataIndexBox.Increment=one;

		IndexOffset=ToValidIndexOffset(IndexOffset, IndexOffset);

		_index_offset_dynamic.OnValueChanged();
		}
/// <summary>
/// Commits the offset from whichever control raised the event, undoing the trackbar inversion; any
/// other sender leaves the committed value as it was.
/// </summary>
private void ControlIndexValidated(object sender, EventArgs e) {
	_index_offset.Value	
			=TypeInference.TypeSwitch<object,int>(TypeInference.Cache<object>(sender),_index_offset.Value)	

			.Case((NumericUpDown cast)=> OperationInfoConverter.ToInt(cast.Value))
			.Case((TrackBar     cast)=>MaxOffset-cast.Value)

			.Result;
}


		/// <summary>
		/// Both watchers are built first because their filters read their own values.
		/// InitializeIndexItem comes before Restart so the offset handlers are attached when
		/// Restart pushes the first range into the controls.
		/// </summary>
		public MatrixGridView() {
			_index_offset		  =new ValueWatcherFunc<int>(0,
				update=>ToValidIndexOffset(_index_offset.Value,update)
			);
			_index_offset_dynamic  =new ValueWatcherFunc<int>(0,
				update=>ToValidIndexOffset(_index_offset_dynamic.Value,update)
			);

			InitializeComponent();
			InitializeCellStyle();
			_height=view.ColumnHeadersHeight;
			// An empty DataError handler keeps DataGridView from showing its default error dialog.
			view.DataError+=(s,e)=>{};
			// Reports clicks in data coordinates: the label column arrives as column -1, and the
			// row includes the committed offset.
			view.CellClick+=(s,e)=>OnCellClicked(e.ColumnIndex-1,e.RowIndex+_index_offset.Value);
			this.BackColorChanged+=(_,__)=>{
				view.BackgroundColor	=this.BackColor;
				dataIndexBar.BackColor	=this.BackColor;
			};
			// Applies the initial BackColor once, since the handler above only fires on later
			// changes.
			this.OnBackColorChanged(null);
		
			InitializeIndexItem();	
			Restart();
		}

		/// <summary>
		/// The setter filters the value through the dynamic watcher first and then commits that
		/// filtered value, so both watchers agree.
		/// </summary>
		public int IndexOffset {
			get {
				return _index_offset.Value;

			}
			set {
				_index_offset_dynamic.Value=value;
				_index_offset.Value	=_index_offset_dynamic.Value;		//dynamicからやったほうがきれいな気がするけど
			}
		}

		/// <summary>
		/// Width counts the data columns shown, excluding the label column; height is
		/// ValidRowCount, not the number of rows created in the grid.
		/// </summary>
		public Size IndexRange {
			get {
				return new Size(view.ColumnCount-1,ValidRowCount);
			}
		}

		/// <summary>
		/// Returns X as the data column, Y as the data row, Width as the column count and Height as
		/// the row count. In full-column mode the rows default to all ValidRowCount rows from row
		/// 0. In full-row mode the columns default to every data column. Otherwise the bounds come
		/// from the selected cells: view rows 2..4 and columns 1..3 at offset 10 give
		/// Rectangle(0,12,3,3). An empty selection returns Rectangle.Empty.
		/// </summary>
		public Rectangle SelectionIndexRange {
			get {
				var ie=view.SelectedCells.Cast<DataGridViewCell>();
				if(!ie.Any())return Rectangle.Empty;

				int x=-_index_offset.Value		;int width =ValidRowCount	;
				int y=1							;int height=view.ColumnCount-1;

				if(view.SelectionMode!=DataGridViewSelectionMode.FullColumnSelect){
					x	=ie.Min(cell=>cell.RowIndex   );
					width=ie.Max(cell=>cell.RowIndex   )-x+1;
				}
				if(view.SelectionMode!=DataGridViewSelectionMode.FullRowSelect   ){
					y	=ie.Min(cell=>cell.ColumnIndex);
					height=ie.Max(cell=>cell.ColumnIndex)-y+1;
				}

				return new Rectangle(y-1,x+_index_offset.Value,height,width);		//普通に後ろに並んでるだけ 前あけるようにはならない
			}
		}



		/// <summary>
		/// Forwards to the grid's SelectionChanged, so handlers receive the DataGridView as sender.
		/// </summary>
		public event EventHandler SelectionIndexRangeChanged {
			add =>view.SelectionChanged += value;
			remove=>view.SelectionChanged -= value;
		}

		private Action<int,int> cell_clicked;
		/// <summary>
		/// Add and remove retry a compare-exchange until the field still holds the delegate they
		/// read, so concurrent subscriptions are not lost. IndexRangeChanged and ItemEdited below
		/// use the same loop.
		/// </summary>
		public  event Action<int,int>	CellClicked{
			add{
				Action<int,int> current;
				for(;;){
					if(object.ReferenceEquals(current=cell_clicked,Interlocked.CompareExchange(ref cell_clicked,(Action<int,int>)Delegate.Combine(current,value),current)))break;
				}
			}
			remove{
				Action<int,int> current;
				for(;;){
					if(object.ReferenceEquals(current=cell_clicked,Interlocked.CompareExchange(ref cell_clicked,(Action<int,int>)Delegate.Remove (current,value),current)))break;
				}
			}
		}
		private Action index_range_changed;
		public  event Action			IndexRangeChanged {
			add{
				Action current;
				for(;;){
					if(object.ReferenceEquals(current=index_range_changed,Interlocked.CompareExchange(ref index_range_changed,(Action)		 Delegate.Combine(current,value),current)))break;
				}
			}
			remove{
				Action current;
				for(;;){
					if(object.ReferenceEquals(current=index_range_changed,Interlocked.CompareExchange(ref index_range_changed,(Action)		 Delegate.Remove (current,value),current)))break;
				}
			}
		}
	
		private Action<int,int> item_edited;
		public  event Action<int,int> ItemEdited{
			add{
				Action<int,int> current;
				for(;;){
					if(object.ReferenceEquals(current=item_edited,Interlocked.CompareExchange(ref item_edited,(Action<int,int>)Delegate.Combine(current,value),current)))break;
				}
			}
			remove{
				Action<int,int> current;
				for(;;){
					if(object.ReferenceEquals(current=item_edited,Interlocked.CompareExchange(ref item_edited,(Action<int,int>)Delegate.Remove (current,value),current)))break;
				}
			}
		}

		protected	 void OnIndexRangeChanged(  ){if(index_range_changed!=null)index_range_changed();}
		/// <summary>
		/// Arguments are data coordinates, with the label column as -1.
		/// </summary>
		protected	 void OnCellClicked(		int c,int r ){if(cell_clicked!=null)cell_clicked(c,r);}
		protected	 void OnItemEdited(			int c,int r ){if(item_edited!=null)item_edited(c,r);}



		/// <summary>
		/// The first call on an empty grid creates the "Index" label column. A column beyond the
		/// collection's current columns is first added to the collection, which the
		/// Checker.StateTrue calls require to implement IGridCollectionColumns and to allow adding
		/// columns. The new column's cell type follows Items.TypeOfColumn, and existing view rows
		/// are filled at once.
		/// </summary>
		public		void AddColumn(IEnumerable<string>columnItems=null,bool readOnly=false){
			int column			=(view.ColumnCount -1);
			string	head		=view.ColumnCount==0?"Index":Items.LabelOfColumn(column);

			var col=Items as IGridCollectionColumns<IEnumerable<string>>;	
			if(Items.ColumnCount<=column){
				Checker.StateTrue(null!=col	,1);
				Checker.StateTrue(col.ColumnAddable,1);
				col.AddColumn(columnItems);
			}

			var     item=AddColumnCore(head,column<0?null:Items.TypeOfColumn(column));
			for(int j=0;j<view.RowCount;j++)UpdateCell(item.Index,j);
		}
		/// <summary>
		/// Only collections implementing IGridCollectionRows are extended; otherwise the call does
		/// nothing. No view row is added here; only the scroll range is recomputed.
		/// </summary>
		public		void AddRow(IEnumerable<string>rowItems=null){
			var row=Items as IGridCollectionRows<IEnumerable<string>>;
			if(row!=null){
				Checker.StateTrue(row.RowAddable,1);
				row.AddRow(rowItems);
				OnIndexOffsetChanged();
			}
		}



		/// <summary>
		/// Rebuilds the window from scratch with as many rows as fit. Any exception is swallowed,
		/// leaving whatever rows were added before it.
		/// </summary>
		public void RefleshAllCell(){
			try{
				view.Rows.Clear();
				AddShownRowLast(ShowableRowCount);
			}catch(Exception){}
		}
		/// <summary>
		/// Takes data coordinates; cells outside the current window are ignored by UpdateCell.
		/// </summary>
		public void RefleshCell(int c,int r){
			UpdateCell(c+1,r-_index_offset.Value);
		}

		/// <summary>
		/// column and row are view indices, and out-of-range calls return silently. The label
		/// column is always read-only; other cells take their read-only flag and visibility from
		/// Items.Access, showing null without read access. Stripes follow the data row's parity
		/// rather than the view row's, so they stay attached to the data while scrolling.
		/// </summary>
		private void UpdateCell(int column,int row){
			if(0>column||column>=view.ColumnCount)return;
			if(0>   row|| row>=view.RowCount	 )return;
			object value;
			bool   readOnly;

			int rr=row+ _index_offset.Value;
			int cc=column-1;
			if(cc<0      ){
				readOnly= true;
				value	=Items.LabelOfRow(rr);
			}else{
				var ac=Items.Access(cc,rr);
				readOnly	  =(ac&AccessTypes.Write)==0;
				value		  =(ac&AccessTypes.Read )==0?null:Items.GetItem(cc,rr);
			}
			view[column,row].Value			  =value;
			view[column,row].ReadOnly		  =readOnly;
			view[column,row].Style			  =readOnly?_style_readonly:(rr%2==0?_style0:_style1);
			view.Rows[row]	.Height			  =RowHeight;
		}
		/// <summary>
		/// A negative index means every column or every row; both negative refreshes the whole
		/// window.
		/// </summary>
		private void UpdateCells(int column=-1,int row=-1){
			if		(0<=column){
				if	(0<=   row){
					UpdateCell(column,row);
				}else{
					for(row=0;row<view.RowCount;row++)UpdateCell(column,row);
				}
			}else if(0<=   row){
				for(column=0;column<view.ColumnCount;column++)UpdateCell(column,row);
			}else{
				for(    column=0;column<view.ColumnCount;column++)
				for(row       =0;row   <view.RowCount   ;   row++)UpdateCell(column,row);
			}
		}




		/// <summary>
		/// Raises IndexRangeChanged because the width of IndexRange depends on view.ColumnCount.
		/// </summary>
		private DataGridViewColumn AddColumnCore(string label,Type type)		{
			var item=new DataGridViewColumn(
				CreateTemplate(view.Columns.Count,label,type)
			){
				HeaderText						  =label,
				Name							  =label,
			};
			view.Columns.Add(item);
			OnIndexRangeChanged();
			return item;
		}
		/// <summary>
		/// Enum types get a combo box listing every enum value, Image types get a zoomed image
		/// cell, and bool gets a check box. Anything else, including a null type, gets a text box.
		/// </summary>
		private DataGridViewCell CreateTemplate(int index,string label,Type type){		//引数は使うかも
			if(type!=null){
				if(type.IsEnum){
					var obj=new DataGridViewComboBoxCell();
					foreach(var a in type.GetEnumValues()) obj.Items.Add(a);
					return obj;
				}else if(type.Inherits(typeof(Image))){
					return new DataGridViewImageCell(){ImageLayout=DataGridViewImageCellLayout.Zoom};
				}else if(type==typeof(bool)){
					return new DataGridViewCheckBoxCell(){
						TrueValue=true,FalseValue=false
					};
				}
			}
			return new DataGridViewTextBoxCell();
		}



		/// <summary>
		/// Switches to full-column selection and selects the clicked column, which
		/// SelectionIndexRange reads as covering all rows.
		/// </summary>
		private void ViewColumnHeaderMouseClick(	 object sender,DataGridViewCellMouseEventArgs e) {	view.SelectionMode=DataGridViewSelectionMode.FullColumnSelect;	view.Columns[e.ColumnIndex].Selected=true;	}	//列全体を選択
		/// <summary>
		/// Switches to full-row selection and toggles the clicked row, so a second click deselects
		/// it.
		/// </summary>
		private void ViewRowHeaderMouseClick(		 object sender,DataGridViewCellMouseEventArgs e) {	view.SelectionMode=DataGridViewSelectionMode.FullRowSelect   ;	var rr=view.Rows[e.RowIndex];	rr.Selected=!rr.Selected; }		//行全体を選択
		private void ViewCellMouseDown(				 object sender,DataGridViewCellMouseEventArgs e) 	{	view.SelectionMode=DataGridViewSelectionMode.CellSelect      ;	}													//Cellのみ選択


		/// <summary>
		/// Writes the edited value to the collection at data coordinates, then reads it back. If
		/// the collection stored something different, the cell shows the stored value instead.
		/// ItemEdited is raised in either case.
		/// </summary>
		private void ViewCellEndEdit(object sender,DataGridViewCellEventArgs e){			//dataGridView0_CellValidated()だと正常にedit終わったあとに呼ばれない
			var item=view[e.ColumnIndex,e.RowIndex].Value;
			int column=e.ColumnIndex-1;
			int row	 =e.RowIndex +_index_offset.Value;
			this.Items.SetItem(column			,row,item		);
			var v1	 =this.Items.GetItem(				column	,row);

			if(!object.Equals(v1,item)	){
				view[e.ColumnIndex,e.RowIndex].Value=v1;
			}
			OnItemEdited(column,row);
		}

		/// <summary>
		/// The old row count is saved before OnIndexOffsetChanged runs. Rows beyond the new
		/// VisibleRowCount are removed from the bottom, and missing rows are appended. For example,
		/// with 12 rows and 9 now visible, view rows 11, 10 and 9 are removed.
		/// </summary>
		private void ViewSizeChanged(object sender, EventArgs e) {
			int  h10=view.RowCount;				   //変更前高さ?ずれるので保存しとく
			int  minh=VisibleRowCount;
			OnIndexOffsetChanged();
			for(;minh<h10;h10--					 )view.Rows.RemoveAt(h10-1);//余計な行を削除
			if(h10<minh							 )AddShownRowLast(minh-h10);//新しく余裕あるから増やせ
		}
		/// <summary>
		/// Acts only when the grid has focus and exactly one cell is selected. Up on the first view
		/// row scrolls by -1, and Down on the last view row scrolls by +1. Right on the last column
		/// adds a column when the collection auto-expands columns, then scrolls so the rightmost
		/// columns that fit are shown.
		/// </summary>
		private void ViewKeyDownMove(object sender, KeyEventArgs e){//親コンテナから十字キーでらくらく移動できるようにする
			if (!view.Focused)return;
			var cells=view.SelectedCells;int len=cells.Count;
			if (len!=1)return;
			var cell=cells[len-1];
			switch (e.KeyCode){
			case Keys.Up		:if(cell.RowIndex!=0				)return;							UpdateIndexOffset(-1);		return;
			case Keys.Right		:if(cell.ColumnIndex!=view.ColumnCount-1||!Items.ColumnAutoExpanding)		 return;			AddColumn();
								 int shown=ShownMaxColumnIndex();
						if(0<=shown){view.FirstDisplayedScrollingColumnIndex=shown;                 }				return;
			case Keys.Down		:if(cell.RowIndex!=view.RowCount-1)										 return;			UpdateIndexOffset(+1);		return;
			}
		}
		/// <summary>
		/// Walks the columns from last to first, subtracting their widths from the width beside the
		/// row headers. It returns the leftmost index that still fits, or -1 if even the last
		/// column does not. With 120 pixels and columns of 50, 60 and 70, the 70 fits (50 left) and
		/// the 60 does not, giving the last column's index.
		/// </summary>
		private		int ShownMaxColumnIndex(){
			int  w=view.Width-view.RowHeadersWidth;
			return view.Columns.Cast<DataGridViewColumn>().Reverse().TakeWhile(col=>(w-=col.Width)>=0).Select(col=>col.Index).LastOrDefault(-1);
		}
		/// <summary>
		/// Scrolls the window by indexOffsetMove data rows, with positive meaning down. A negative
		/// removeRow is the number of rows to drop from the top, and a positive one the number to
		/// insert there; addRow works the same way for the bottom. removeReal is the actual offset
		/// change after the checks below.
		/// </summary>
		private		void UpdateIndexOffset(int indexOffsetMove){	

			if(indexOffsetMove==0)return;
			//index	 :表に入ってる、伸びるデータの一番先頭の、indexのやつ
			
			//view.RowCountが減る	縮む
			int removeRow		=-indexOffsetMove;	//上のrowを削除するべき
			int addRow			= indexOffsetMove;	//下に足すべき		indexoff+indexoffmove 0以上になるように


			int removeReal=indexOffsetMove;
			// If the window has blank space at the bottom, scrolling down only fills it. With a
			// move of +1 and 2 blank rows, removeReal becomes 0, nothing is dropped from the top
			// and one row is appended.
			if(Items.RowAutoExpanding){				//autoExpandは、空白も作られる
				int blankRow=ShowableRowCount - view.RowCount;
				if(0<blankRow && 0<removeReal){	//余裕ある							底が浮いている状態				（自動追加されたことようのが入ってる	autoは１先になんかはいている
					removeReal=TypeInference.LimitMin(removeReal - blankRow,0);
					removeRow =-removeReal;
				}
			}else{						//自動拡張じゃない
				// Without auto-expansion, the move shrinks until the new bottom row (endIndex plus
				// removeReal) has read or write access in column 0, so the window stops at the
				// collection's last accessible row.
				int endIndex=IndexOffset + view.RowCount-1;
				while(0<removeReal&&(Items.Access(0,endIndex+removeReal)&(AccessTypes.Read|AccessTypes.Write))==0){
					removeReal--;
					removeRow=-removeReal;
					addRow   =+removeReal;
				}
			}

			// Keeps the offset from going below 0: at offset 0, a move of -1 becomes no change.
			if(0>IndexOffset+removeReal){
				removeReal=TypeInference.LimitMin(removeReal,-IndexOffset	);
				removeRow	=-removeReal;
				addRow		=removeReal;
			}


			// The dynamic offset moves first, through its filter, and only a real change is copied
			// into the committed offset via DoOffEventTask.
			int offsetBefore=_index_offset_dynamic.Value;
			_index_offset_dynamic.Value+=removeReal;
			if(_index_offset_dynamic.Value!=offsetBefore)_index_offset.DoOffEventTask(()=>_index_offset.Value=_index_offset_dynamic.Value);


			if(removeRow==0&&addRow==0)return;	//行動を起こす必要ない
			// Rows are dropped from the top (scrolling down) or the bottom (scrolling up) before
			// rows are inserted at the opposite end, so view indices line up with the new offset.
			for(;removeRow<0;removeRow++)view.Rows.RemoveAt(0				);//先頭から消す
			for(;addRow   <0;addRow   ++)view.Rows.RemoveAt(view.RowCount -1);//後ろから消す
			
			AddShownRowFirst(removeRow);		//上に開けるため足す
			AddShownRowLast( addRow   );		//下に開けるため足す


			OnIndexOffsetChanged();
			_index_offset_dynamic.OnValueChanged();
		}


		/// <summary>
		/// Inserts count rows at the top for data rows IndexOffset onward, so IndexOffset must
		/// already hold the new offset. Values are copied in directly with column 0 left empty, and
		/// UpdateCells then applies labels, styles and read-only flags.
		/// </summary>
		private void AddShownRowFirst(int count){
			if(count<=0)return;
			int index	=IndexOffset;
			object[]o	=new object[view.ColumnCount];		//読み込んだ行について
			for(int w=0;w<count;++w){								
				for(int niki=1;niki<o.Length;++niki)o[niki]		=Items.GetItem(niki-1,w+index);//更新処理が遅すぎなので、そのままUpdateRowsではなく,読み込んで変更しUpdateRowsしない
				view.Rows.Insert(w,o);
			}
			for(int e=0;e<count;++e)UpdateCells(-1,e);
		}
		/// <summary>
		/// Appends count rows after the last view row, starting at data row IndexOffset plus the
		/// current row count. A row in which no column has read or write access ends the append.
		/// The window then shifts up by the rows still missing, limited by the current offset, and
		/// inserts them at the top. For example, with 3 rows requested, the second unreadable and
		/// offset 5, times is min(2,5)=2: the offset drops to 3 and two rows are inserted at the
		/// top.
		/// </summary>
		private void AddShownRowLast( int count){
			if(count<=0)return;
			int s	=view.RowCount;												//総表
			int index2	=IndexOffset+s;
			object[]o	=new object[view.ColumnCount];							//読み込んだ行について
			for(int i=0;i<count	  ;++i){
				bool read=false;for(int niki=1;niki<o.Length;++niki){
					if((Items.Access(niki-1,i+index2)&(AccessTypes.Read|AccessTypes.Write))!=0){
						o[niki]		=Items.GetItem(niki-1,i+index2);//更新処理が遅すぎなので、そのままUpdateRowsではなく,読み込んで変更しUpdateRowsしない
						read=true;
					}else{
						o[niki]=null;
					}
				}
				if(!read){
					int times=TypeInference.Limit(
						count-i,
						0,
						_index_offset_dynamic.Value
					);
					_index_offset_dynamic.Value-=times;
					_index_offset.DoOffEventTask(()=>_index_offset.Value=_index_offset_dynamic.Value);

					AddShownRowFirst(times);
					count=i;break;
				}
				view.Rows.Add(   o);
			}

			for(int q=s;q<s+count;++q)UpdateCells(-1,q);
		}



		/// <summary>
		/// Disposes the designer container, when there is one, before the base control.
		/// </summary>
		protected override	void Dispose(bool disposing) {
			if(disposing&&(components!=null))components.Dispose();
			base.Dispose(disposing);
		}
		/// <summary>
		/// Lays out a 2x2 table: the grid fills the left column across both rows, the index box
		/// sits top-right in a 30-pixel row, and the vertical trackbar fills the rest of the
		/// 60-pixel right column. It also attaches the grid's edit, mouse, size and key handlers.
		/// </summary>
		private void InitializeComponent(){
			this.tableLayoutPanel0	=new System.Windows.Forms.TableLayoutPanel();
			this.view 		        =new System.Windows.Forms.DataGridView();
			this.dataIndexBar       =new System.Windows.Forms.TrackBar();
			this.dataIndexBox       =new System.Windows.Forms.NumericUpDown();
			this.tableLayoutPanel0.	SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.view		)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataIndexBar	)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataIndexBox	)).BeginInit();
			this.SuspendLayout();
			this.tableLayoutPanel0.ColumnCount=2;
			this.tableLayoutPanel0.ColumnStyles.Add(new ColumnStyle(SizeType.Percent	 ,100F));
			this.tableLayoutPanel0.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute	 ,60F ));
			this.tableLayoutPanel0.Controls.Add(this.view				 ,0,0);
			this.tableLayoutPanel0.Controls.Add(this.dataIndexBar		 ,1,1);
			this.tableLayoutPanel0.Controls.Add(this.dataIndexBox		 ,1,0);
			this.tableLayoutPanel0.Dock=System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel0.Location=new System.Drawing.Point(0, 0);
			this.tableLayoutPanel0.Name="tableLayoutPanel0";
			this.tableLayoutPanel0.RowCount=2;
			this.tableLayoutPanel0.RowStyles.Add(new RowStyle(SizeType.Absolute,30F ));
			this.tableLayoutPanel0.RowStyles.Add(new RowStyle(SizeType.Percent ,100F));
			this.tableLayoutPanel0.Size=new System.Drawing.Size(250, 250);
			this.tableLayoutPanel0.TabIndex=0;
			this.view.AllowUserToAddRows=false;
			this.view.AllowUserToDeleteRows=false;
			this.view.AllowUserToResizeRows=false;
			this.view.AutoSizeColumnsMode=System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
			this.view.BackgroundColor=System.Drawing.Color.Black;
			this.view.CellBorderStyle=System.Windows.Forms.DataGridViewCellBorderStyle.Sunken;
			this.view.ColumnHeadersHeight=20;
			this.view.ColumnHeadersHeightSizeMode=System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.view.Cursor=System.Windows.Forms.Cursors.Cross;
			this.view.Dock=System.Windows.Forms.DockStyle.Fill;
			this.view.GridColor=System.Drawing.SystemColors.ControlLight;
			this.view.Location=new System.Drawing.Point(3, 3);
			this.view.Name="matrixGridView";
			this.view.RowHeadersWidthSizeMode=System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
			this.tableLayoutPanel0.SetRowSpan(this.view, 2);
			this.view.RowTemplate.Height=21;
			this.view.SelectionMode=System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.view.Size=new System.Drawing.Size(184, 244);
			this.view.TabIndex=0;
			this.view.CellEndEdit+=new System.Windows.Forms.DataGridViewCellEventHandler(this.ViewCellEndEdit);
			this.view.CellMouseDown+=new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.ViewCellMouseDown);
			this.view.ColumnHeaderMouseClick+=new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.ViewColumnHeaderMouseClick);
			this.view.RowHeaderMouseClick+=new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.ViewRowHeaderMouseClick);
			this.view.SizeChanged+=new System.EventHandler(this.ViewSizeChanged);
			this.view.KeyDown+=new System.Windows.Forms.KeyEventHandler(this.ViewKeyDownMove);
			//dataIndexBar
			this.dataIndexBar.Cursor=System.Windows.Forms.Cursors.SizeNS;
			this.dataIndexBar.Dock=System.Windows.Forms.DockStyle.Right;
			this.dataIndexBar.Location=new System.Drawing.Point(202, 33);
			this.dataIndexBar.Name="dataIndexBar";
			this.dataIndexBar.Orientation=System.Windows.Forms.Orientation.Vertical;
			this.dataIndexBar.Size=new System.Drawing.Size(45, 214);
			this.dataIndexBar.TabIndex=2;
			this.dataIndexBar.TickStyle=System.Windows.Forms.TickStyle.TopLeft;
			this.dataIndexBox.Dock=System.Windows.Forms.DockStyle.Bottom;
			this.dataIndexBox.Location=new System.Drawing.Point(193, 8);
			this.dataIndexBox.Name="dataIndexBox";
			this.dataIndexBox.Size=new System.Drawing.Size(54, 19);
			this.dataIndexBox.TabIndex=1;
			this.AutoScaleDimensions=new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor=System.Drawing.Color.Black;
			this.Controls.Add(this.tableLayoutPanel0);
			this.Name="MatrixGridView";
			this.Size=new System.Drawing.Size(250, 250);
			this.tableLayoutPanel0.					  ResumeLayout(false);
			this.tableLayoutPanel0.					  PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.view				)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataIndexBar		)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataIndexBox		)).EndInit();
			this.ResumeLayout(false);
		}
		private System.ComponentModel.IContainer		components;
		private System.Windows.Forms.TableLayoutPanel	tableLayoutPanel0;
		private System.Windows.Forms.DataGridView		view;
		private System.Windows.Forms.TrackBar			dataIndexBar;
		private System.Windows.Forms.NumericUpDown		dataIndexBox;
	}
}
