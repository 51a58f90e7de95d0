/*
 * Shows one bitmap, chosen from a set held by the grid cell being edited, next to a drop-down
 * button that opens an owner-drawn list of every bitmap in that set. The set is read from the edit
 * cell's SymbolParameter tag through Editor, so Editor must be set and its EditCell must be a real
 * cell before the list or the selected image is used. The chosen position is kept in
 * SelectedIndex. Setting EditObject finds that position by matching the image. A choice made in
 * the drop-down updates the picture and raises SelectedIndexChanged.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SourceGrid2.VisualModels;
using SourceGrid2.DataModels;
using MELMENEX.jaltaLor.GeneralLogic;
using SourceGrid2;
using SourceLibrary.Windows.Forms;

namespace MELMENEX.jaltaLor.UIControls
{
	public class BitmapComboBox : UserControl
    {
        private System.Windows.Forms.Button btDown;
		private PictureBox pictureBox;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Data model whose edit cell supplies the bitmaps; it also gives the grid used to place
        /// the drop-down.
        /// </summary>
        private IDataModel editor;
        /// <summary>
        /// Last image assigned through EditObject.
        /// </summary>
        private Image oldValue;
        /// <summary>
        /// Holds the list box only while the drop-down is open. It is reset to null after
        /// ShowDropDown returns.
        /// </summary>
        private ListBox listBox;
        private EventHandler DropDownClosedEvent;
        private EventHandler SelectedIndexChangedEvent;
        /// <summary>
        /// Set by any key other than Return in the list box, so the selection change caused by that
        /// key, such as an arrow moving the highlight, is ignored. Return then applies the
        /// highlighted item. Example: Down sets the flag, and the next SelectedIndexChanged clears
        /// it and returns without touching the picture.
        /// </summary>
        private bool keyDown;

        public BitmapComboBox(EditorControlBase editor)
        {
            // The editor is stored before the designer code runs. The constructor argument is
            // taken as an IDataModel.
            this.Editor = editor;

            InitializeComponent();
            btDown.BackColor = SystemColors.Control;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BitmapComboBox));
			this.pictureBox = new System.Windows.Forms.PictureBox();
            this.btDown = new System.Windows.Forms.Button();
            this.SuspendLayout();
			// 
			// pictureBox
			// 
			this.pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox.Location = new System.Drawing.Point(0, 0);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(264, 64);
			this.pictureBox.TabIndex = 0;
			this.pictureBox.TabStop = false;
            this.pictureBox.BackColor = System.Drawing.Color.White;
            // 
            // btDown
            // 
            this.btDown.Image = ((System.Drawing.Image)(resources.GetObject("btDown.Image")));
            this.btDown.Location = new System.Drawing.Point(264, 0);
            this.btDown.Name = "btDown";
            this.btDown.Size = new System.Drawing.Size(18, 64);
            this.btDown.TabIndex = 1;
            this.btDown.Click += new System.EventHandler(this.btDown_Click);
            // 
            // BitmapComboBox
            // 
            this.Controls.Add(this.btDown);
			this.Controls.Add(this.pictureBox);
			this.Name = "BitmapComboBoxBase";
			this.Size = new System.Drawing.Size(282, 64);
            this.ResumeLayout(false);
		}
		#endregion
		#region public methods and properties

        public IDataModel Editor
        {
			get {return editor;}
            set {editor = value;}
        }

		/// <summary>
		/// -1 means no bitmap is chosen. Setting the value does not change the picture;
		/// RefreshControlWithSelecIndex updates both.
		/// </summary>
		private int selectedIndex = -1;
		public int SelectedIndex
		{
			get 
			{
				return selectedIndex;
			}
			set
			{
				selectedIndex = value;
			}
		}

        public PictureBox PictureBox
		{
			get
			{
				return pictureBox;
			}
		}

		
		/// <summary>
		/// Refresh the ComboBox with the new selected Index
		/// </summary>
		/// <param name="index">selectedIndex</param>
		protected void RefreshControlWithSelecIndex(int index)
		{
			// A negative index, such as -1 from a list box with nothing selected, leaves the
			// current index and picture unchanged.
			if ((index>= 0))
			{
				selectedIndex = index;
				pictureBox.Image = GetImage(SelectedIndex);
			}
		}
		/// <summary>
		/// return image from the list
		/// </summary>
		/// <param name="index">image index</param>
		/// <returns></returns>
		private Image GetImage(int index)
		{
            return this.ImageList[index];
        }

		public Bitmap[] ImageList
        {
			get 
			{	
                // Evaluated on every access, so each call casts the edit cell again and takes the
                // symbols from its tag.
                SourceGrid2.Cells.Real.Cell cell = (SourceGrid2.Cells.Real.Cell)Editor.EditCell;
                SymbolParameter param = cell.Tag as SymbolParameter;
				return param.Symbols;
			}
		}


		/// <summary>
		/// The Image object being edited.
		/// </summary>
		private Image OldValue
		{
			get {return this.oldValue;}
			set {this.oldValue = value;}
		}

		/// <summary>
		/// Assigning shows the image at once. When the image equals a list entry, or both are null,
		/// SelectedIndex moves to the first such entry; with no match the old index stays. Reading
		/// returns the entry at SelectedIndex, so SelectedIndex must lie within the list.
		/// </summary>
		public Image EditObject
		{
			set
			{
				this.pictureBox.Image = value; 
                
				if (this.ImageList != null)
                { 
					for (int i = 0; i < this.ImageList.Length; i++)
					{
						if ((this.ImageList[i] == null && value == null) ||
							(this.ImageList[i] != null && this.ImageList[i].Equals(value)))
						{
							this.SelectedIndex = i;
							break;
						}
					}
				}
				OldValue = value;
			}

			get 
			{
				return this.ImageList[this.SelectedIndex];
			}
		}

        public void FillControl()
		{
            // The button keeps an 18 px width at the right edge and the picture takes the rest.
            // With the designer size 282 x 64, the button sits at x 264 and the picture is 264 x
            // 64.
            btDown.Size = new System.Drawing.Size(18, this.Height);
            btDown.Location = new System.Drawing.Point(this.Width - btDown.Width, 0);                 
            pictureBox.Location = new System.Drawing.Point(0, 0);
			pictureBox.Size = new System.Drawing.Size(this.Width - btDown.Width, this.Height);
		}

        private void btDown_Click(object sender, EventArgs e)
        {
            this.ShowListBox();
        }


		/// <summary>
		/// On SIze changed update Picturebox size
		/// </summary>
		/// <param name="args"></param>
		protected override void OnSizeChanged(EventArgs args)
		{
            base.OnSizeChanged(args);
            this.FillControl();
		}

        public ListBox ListBox
        {
            get { return listBox; }
        }

        public virtual void ShowListBox()
        {
            if (Editor == null)
                throw new ApplicationException("Editor is null");

            // Both the drop-down and the list box are disposed when this block ends.
            using (DropDownCustom dropDown = new DropDownCustom())
            using (ListBox lb = new ListBox())
            {
                dropDown.InnerControl = lb;
                dropDown.ParentControl = this;

                lb.BorderStyle = BorderStyle.FixedSingle;
                lb.DrawMode = DrawMode.OwnerDrawVariable;
                lb.Sorted = false;
                lb.DrawItem += new DrawItemEventHandler(lb_DrawItem);
                lb.MeasureItem += new MeasureItemEventHandler(lb_MeasureItem);
                lb.IntegralHeight = true;
                Bitmap[] bitmaps = this.ImageList;
                if (bitmaps != null)
                {
                    for (int i = 0; i < bitmaps.Length; i++)
                    {
                        // The items are the bitmap indices. lb_DrawItem and lb_MeasureItem look up
                        // each bitmap by item index.
                        lb.Items.Add(i);
                    }
                }

                SourceGrid2.Grid grid = (SourceGrid2.Grid)Editor.EditCell.Grid;
                Rectangle r = grid.RectangleRelativeToAbsolute(grid.ClientRectangle);

                SourceGrid2.Cells.Real.Cell cell = (SourceGrid2.Cells.Real.Cell)Editor.EditCell;
                // y1 is the vertical middle of the edited row and y2 the middle of the grid's
                // visible area. When the row's middle lies below the grid's middle, the list is as
                // tall as the space from the grid top to the row top. Otherwise it is as tall as
                // the space from the row bottom to the grid bottom.
                int y1 = cell.Grid.Rows[cell.Row].Bottom - cell.Grid.Rows[cell.Row].Height / 2;
                int y2 = r.Bottom - r.Height / 2;
                if (y1 > y2)
                {
                    lb.Height = cell.Grid.Rows[cell.Row].Top - r.Top;
                }
                else
                {
                    lb.Height = r.Bottom - cell.Grid.Rows[cell.Row].Bottom;
                }

                // The width becomes that of the widest bitmap, capped at 255 px. With no items it
                // stays -1 and the list box keeps its default width.
                int width = -1;
                for (int i = 0; i < lb.Items.Count; i++)
                {
                    GraphicsUnit gu = GraphicsUnit.Pixel;
                    RectangleF rit = bitmaps[i].GetBounds(ref gu);
                    if ((int)rit.Width > width)
                        width = (int)rit.Width;
                }

                if (width > -1)
                    lb.Width = Math.Min(255, width);

                // The current choice is highlighted only when it is a valid item index.
                if (SelectedIndex >= 0 && SelectedIndex < lb.Items.Count)
                     lb.SelectedIndex = SelectedIndex;

                this.listBox = lb;

				// Because these handlers are attached after the initial highlight is set, setting
				// that highlight does not run ListBox_SelectedChange.
				lb.SelectedIndexChanged += new EventHandler(this.ListBox_SelectedChange);
				lb.Click += new EventHandler(this.ListBox_Click);
				lb.KeyDown += new KeyEventHandler(listBox_KeyDown);

				dropDown.ShowDropDown();

                // This early return skips removing the handlers and raising DropDownClosed.
                if (this.listBox == null)
                    return;

				lb.Click -= new EventHandler(this.ListBox_Click);
				lb.SelectedIndexChanged-= new EventHandler(this.ListBox_SelectedChange);
				lb.KeyDown -= new KeyEventHandler(listBox_KeyDown);
                this.listBox = null;
                

                lb.DrawItem -= new DrawItemEventHandler(lb_DrawItem);
                lb.MeasureItem -= new MeasureItemEventHandler(lb_MeasureItem);
                this.OnDropDownClosed(EventArgs.Empty);
            }
        }

        public event EventHandler DropDownClosed
        {
            add 
            {
                this.DropDownClosedEvent += value;
            }
            remove 
            {
                this.DropDownClosedEvent -= value;
            }
        }

        protected virtual void OnDropDownClosed(EventArgs e)
        {
            if (this.DropDownClosedEvent != null)
                this.DropDownClosedEvent(this, e);
        }

        public event EventHandler SelectedIndexChanged
        {
            add
            {
                this.SelectedIndexChangedEvent += value;
            }
            remove
            {
                this.SelectedIndexChangedEvent -= value;
            }
        }

        protected virtual void OnSelectedIndexChanged(EventArgs e)
        {
            if (this.SelectedIndexChangedEvent != null)
                this.SelectedIndexChangedEvent(this, e);
        }

        /// <summary>
        /// Applies a selection not caused by a key: it updates the picture, moves focus to the
        /// picture and raises SelectedIndexChanged.
        /// </summary>
        void ListBox_SelectedChange(object sender, EventArgs e)
		{
            if (keyDown)
            {
                keyDown = false;
                return;
            }

            ListBox aLB = (ListBox)sender;

			RefreshControlWithSelecIndex(aLB.SelectedIndex);

			this.PictureBox.Focus();

            this.OnSelectedIndexChanged(EventArgs.Empty);
		}

		private void listBox_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Return)
			{
                ListBox aLB = (ListBox)sender;
				RefreshControlWithSelecIndex(aLB.SelectedIndex);
				this.PictureBox.Focus();

                this.OnSelectedIndexChanged(EventArgs.Empty);
                return;
            }

            this.keyDown = true;
        }

		private void ListBox_Click(object sender, System.EventArgs e)
		{
			this.PictureBox.Focus();
		}

        private void lb_DrawItem(object sender, DrawItemEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("lb_DrawItem {0}", e.Index));

            // The index is negative when there is no item to draw.
            if (e.Index < 0)
                return;

            e.DrawBackground();
            Bitmap bit = this.ImageList[e.Index];
            GraphicsUnit gu = GraphicsUnit.Pixel;
            RectangleF rb = bit.GetBounds(ref gu);

            // The bitmap keeps its own width, with its height capped at 255 to match
            // lb_MeasureItem. It is drawn at the item's top-left corner.
            rb.Height = Math.Min(255, rb.Height);
            rb.X = e.Bounds.X;
            rb.Y = +e.Bounds.Y;

            e.Graphics.DrawImage(bit, rb);
        }

        private void lb_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("lb_MeasureItem {0}", e.Index));

            Bitmap bit = this.ImageList[e.Index];
            GraphicsUnit gu = GraphicsUnit.Pixel;
            RectangleF rb = bit.GetBounds(ref gu);
            
            // The item height is the bitmap height capped at 255; a bitmap 300 px tall gets an
            // item 255 px tall.
            e.ItemHeight = Math.Min(255, (int)(rb.Height));
        }

        private int GetItemHeight()
        {
            // Height of the first bitmap, capped at 255 like the list items; this needs at least
            // one bitmap.
            Bitmap bit = this.ImageList[0];

             GraphicsUnit gu = GraphicsUnit.Pixel;
            RectangleF rb = bit.GetBounds(ref gu);
             return Math.Min(255, (int)rb.Height);
        }
        #endregion
    }
}
