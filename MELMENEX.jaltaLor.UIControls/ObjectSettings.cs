/*
 * A dialog that edits a communication object's six on/off flags and its priority in a two-column
 * grid. OnLoad builds the rows from the object's current values. Each value cell comes from
 * GetFlagStateEditor, and OnLoad keeps its row index in a field. btOK_Click reads those rows back
 * by comparing cell text with the localized on/off strings and the priority list, and writes the
 * results into the object. CommunicationObject must be assigned before the form loads. EnumCell is
 * a separate combo-box cell for items: it opens its list when editing starts, attaches the chosen
 * option when editing ends, and moves focus inside tree grids.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using SourceGrid2;
using SourceLibrary.ComponentModel.Validator;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;
using SourceGrid2.DataModels;
using SourceGrid2.VisualModels;
using SG2=SourceGrid2;
using SourceGrid2.Cells.Controllers;


namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Modal settings form; the grid rows and the fields holding their indices are only valid after
	/// OnLoad has run.
	/// </summary>
	public class ObjectSettings : System.Windows.Forms.Form
  {
    private MELMENEX.jaltaLor.UIControls.DefaultGrid grid;
    private System.Windows.Forms.Button btOK;
    private System.Windows.Forms.Button btCancel;
    private System.Windows.Forms.Panel panel1;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// The object being edited; OnLoad and GetFlagStateEditor read it, and btOK_Click writes the
    /// kept values back into it.
    /// </summary>
    private MELMENEX.jaltaLor.GeneralLogic.CommunicationObject  communicationObject;    
    
    #region Constructors
    
		public ObjectSettings()
		{			
			InitializeComponent();
		}

    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (this.components != null) 
        {
          this.components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    
    

    /// <summary>
    /// btOK has DialogResult None so clicking it does not close the form by itself; btOK_Click sets
    /// the result only after the values pass its check.
    /// </summary>
    private void InitializeComponent()
    {
      this.grid = new MELMENEX.jaltaLor.UIControls.DefaultGrid();
      this.btOK = new System.Windows.Forms.Button();
      this.btCancel = new System.Windows.Forms.Button();
      this.panel1 = new System.Windows.Forms.Panel();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // grid
      // 
      this.grid.AutoSize = true;
      this.grid.AutoSizeMinHeight = 20;
      this.grid.AutoSizeMinWidth = 20;
      this.grid.AutoStretchColumnsToFitWidth = true;
      this.grid.AutoStretchRowsToFitHeight = true;
      this.grid.BackColor = System.Drawing.Color.White;
      this.grid.ContextMenuStyle = SourceGrid2.ContextMenuStyle.None;
      this.grid.CustomSort = false;
      this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
      this.grid.FocusStyle = SourceGrid2.FocusStyle.None;
      this.grid.GridToolTipActive = true;
      this.grid.Location = new System.Drawing.Point(0, 0);
      this.grid.Name = "grid";
      this.grid.Size = new System.Drawing.Size(256, 184);
      this.grid.SpecialKeys = ((SourceGrid2.GridSpecialKeys)(((((((((SourceGrid2.GridSpecialKeys.ShiftTab | SourceGrid2.GridSpecialKeys.Tab) 
        | SourceGrid2.GridSpecialKeys.PageDown) 
        | SourceGrid2.GridSpecialKeys.PageUp) 
        | SourceGrid2.GridSpecialKeys.Arrows) 
        | SourceGrid2.GridSpecialKeys.Enter) 
        | SourceGrid2.GridSpecialKeys.Escape) 
        | SourceGrid2.GridSpecialKeys.Control) 
        | SourceGrid2.GridSpecialKeys.Shift)));
      this.grid.TabIndex = 0;
      // 
      // btOK
      // 
      this.btOK.DialogResult = System.Windows.Forms.DialogResult.None;
      this.btOK.Location = new System.Drawing.Point(213, 215);
      this.btOK.Name = "btOK";
      this.btOK.Size = new System.Drawing.Size(63, 23);
      this.btOK.TabIndex = 3;
      this.btOK.Text = "&OK";
      this.btOK.Click += new System.EventHandler(this.btOK_Click);
      // 
      // btCancel
      // 
      this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btCancel.Location = new System.Drawing.Point(133, 215);
      this.btCancel.Name = "btCancel";
      this.btCancel.Size = new System.Drawing.Size(67, 23);
      this.btCancel.TabIndex = 2;
      this.btCancel.Text = "Abbrechen";
      // 
      // panel1
      // 
      this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right));
      this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.panel1.Controls.Add(this.grid);
      this.panel1.Location = new System.Drawing.Point(13, 14);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(260, 188);
      this.panel1.TabIndex = 0;
      // 
      // ObjectSettings
      // 
      this.AcceptButton = this.btOK;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.btCancel;
      this.ClientSize = new System.Drawing.Size(294, 259);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.btOK);
      this.Controls.Add(this.btCancel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ObjectSettings";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "ObjectSettings";
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Must be set before the form is shown, because OnLoad dereferences it without a null check.
    /// </summary>
    public MELMENEX.jaltaLor.GeneralLogic.CommunicationObject CommunicationObject
    {
      get { return communicationObject; }
      set { communicationObject = value; }
    }
    ImageList imageList;
    /// <summary>
    /// Built once on first access from two embedded bitmaps, with Magenta as the transparent
    /// colour; index 1 is the Expanded image shown on the Flags header.
    /// </summary>
    private System.Windows.Forms.ImageList ImageList
    {
      get
      {
        if (imageList == null)
        {
          imageList = new System.Windows.Forms.ImageList();
          System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
          imageList.Images.Add(Image.FromStream(assembly.GetManifestResourceStream("MELMENEX.jaltaLor.UIControls.bmp.Collapsed.bmp")), Color.Magenta);
          imageList.Images.Add(Image.FromStream(assembly.GetManifestResourceStream("MELMENEX.jaltaLor.UIControls.bmp.Expanded.bmp")), Color.Magenta);
        }
        return imageList;
      }
    }

    #endregion

    #region IObjectSettingsForm
    private void btOK_Click(object sender, System.EventArgs e)
    {
      // The single-group test uses the values currently chosen in the grid, not the object's saved
      // flags, so a conflicting choice is rejected before anything is written.
      if (IsSingleGroup &&  CommunicationObject.Associations.Length > 1)
      {
        System.Windows.Forms.MessageBox.Show(StringResources.LoadString("{FAC80518-2026-4adb-90FB-929929C9C66A}"), "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
        // The dialog stays open for a correction: btOK sets DialogResult only once the values are kept.
        this.DialogResult = DialogResult.None;
        return;
      }
      // A flag becomes true only when its cell text equals stateOn; any other text, including
      // stateOff, counts as off.
      if (grid[communicationRow, 1].Value.Equals(stateOn))
        CommunicationObject.CommunicationEnable = true;
      else
        CommunicationObject.CommunicationEnable = false;
      if (grid[readRow, 1].Value.Equals(stateOn))
        CommunicationObject.ReadEnable = true;
      else
        CommunicationObject.ReadEnable = false;
      if (grid[writeRow, 1].Value.Equals(stateOn))
        CommunicationObject.WriteEnable = true;
      else
        CommunicationObject.WriteEnable = false;
      if (grid[sendRow, 1].Value.Equals(stateOn))
        CommunicationObject.TransmitEnable = true;
      else
        CommunicationObject.TransmitEnable = false;
      if (grid[receiveRow, 1].Value.Equals(stateOn))
        CommunicationObject.ResponseUpdateEnable = true;
      else
        CommunicationObject.ResponseUpdateEnable = false;
      if (grid[stateRequestRow, 1].Value.Equals(stateOn))
        CommunicationObject.ReadOnInitEnable = true;
      else
        CommunicationObject.ReadOnInitEnable = false;
      // The position in the priority list maps to the stored value: 0→0x00, 1→0x02, 2→0x01,
      // 3→0x03, the inverse of the mapping in GetFlagStateEditor. Text matching no entry leaves
      // Priority unchanged.
      string state = (string)grid[priorityRow, 1].Value;
      string[] priority = GetPriorityList();
      if (state.Equals(priority[0]))
        CommunicationObject.Priority = 0x00;
      else if (state.Equals(priority[1]))
        CommunicationObject.Priority = 0x02;
      else if (state.Equals(priority[2]))
        CommunicationObject.Priority = 0x01;
      else if (state.Equals(priority[3]))
        CommunicationObject.Priority = 0x03;
      // With a modal dialog this closes the form and returns OK to the caller.
      this.DialogResult = DialogResult.OK;
    }
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      this.Text = StringResources.LoadString("{51F38ADB-1CE5-4175-9213-E605580AF582}");
      this.btOK.Text = StringResources.LoadString("{3EE38AFA-992E-410c-849C-3599A0F912C0}");
      this.btCancel.Text = StringResources.LoadString("{AD1980AC-39B2-46b9-A74B-0E8450907261}");
      // Starts at -1 so that the first ++row inserts at 0; the resulting rows are 0 Name, 1 Flags,
      // 2–7 the six flags, 8 Priority.
      int row = -1;
      // Resets the grid to zero rows and two columns (label, value) before the rows are inserted
      // one by one.
      grid.Redim(0, 2);
      grid.Selection.SelectionMode = GridSelectionMode.Row;
      grid.AutoStretchColumnsToFitWidth = true;
      EditableMode mode = EditableMode.Focus | EditableMode.SingleClick | EditableMode.AnyKey | EditableMode.F2Key;
      bool firstColumn = true;
      bool secondColumn = false;

      //Name
      grid.Rows.Insert(++row);
      grid[row, 0] = new UIControls.ColumnHeader(StringResources.LoadString("{351EFDC3-292A-4851-9CB6-F991C76434F8}"), firstColumn, BackColor);
      grid[row, 1] = new UIControls.ColumnHeader(System.Enum.GetName(typeof(PDBEnums.ObjectType), this.CommunicationObject.Type) ,firstColumn, BackColor);
      //Flags
      grid.Rows.Insert(++row);
      grid[row, 0] = new UIControls.ColumnHeader(StringResources.LoadString("{92BFB79F-F6F1-404b-9B8D-B43A6B5388C7}"), firstColumn, BackColor);
      // Changes a clone of the header's visual model and assigns it back, so the image and bold
      // font are set on this cell's own model.
      Common visual = (Common)this.grid[row, 0].VisualModel.Clone(false);
      visual.Image = this.ImageList.Images[1];
      visual.Font = new Font(this.Font.FontFamily, this.Font.Size, FontStyle.Bold);
      this.grid[row, 0].VisualModel = visual;  
      // The Flags header spans both columns, so no value cell is placed in row 1.
      this.grid[row, 0].ColumnSpan = 2;

      //CommunicationEnable
      grid.Rows.Insert(++row);
      grid[row, 0] = new UIControls.ColumnHeader(StringResources.LoadString("{F6C1A381-A442-44de-9899-54C0476A9EC1}"), secondColumn, BackColor);
      grid[row, 1] = GetFlagStateEditor(ObjectFlagType.CommunicationEnable, mode);
      // btOK_Click and IsSingleGroup address cells through these stored row indices, so they must
      // match the insertion order.
      communicationRow = row;

      //ReadEnable
      grid.Rows.Insert(++row);
      grid[row, 0] =  new UIControls.ColumnHeader(StringResources.LoadString("{17E84E6B-0B78-430b-8ADD-1A558B153515}"),  secondColumn, BackColor);
      grid[row, 1] = GetFlagStateEditor(ObjectFlagType.ReadEnable, mode);
      readRow = row;
        
      //WriteEnable
      grid.Rows.Insert(++row);
      grid[row, 0] =  new UIControls.ColumnHeader(StringResources.LoadString("{1F3D5F5C-D5DB-4622-B3BC-F932AA1631ED}"),  secondColumn, BackColor);
      grid[row, 1] = GetFlagStateEditor(ObjectFlagType.WriteEnable, mode);
      writeRow = row;
        
      //TransmitEnable
      grid.Rows.Insert(++row);
      grid[row, 0] =  new UIControls.ColumnHeader(StringResources.LoadString("{FCE2DE15-7A0D-4eb0-A056-0EE30AA72EC0}"),  secondColumn, BackColor);
      grid[row, 1] = GetFlagStateEditor(ObjectFlagType.TransmitEnable, mode);
      sendRow = row;

      //ResponseUpdateEnable
      grid.Rows.Insert(++row);
      grid[row, 0] =  new UIControls.ColumnHeader(StringResources.LoadString("{5AF4E023-06B3-4b8f-9513-88F16C46CDE8}"),  secondColumn, BackColor);
      grid[row, 1] = GetFlagStateEditor(ObjectFlagType.ResponseUpdateEnable, mode);
      receiveRow = row;
      
      //ReadOnInitEnable
      grid.Rows.Insert(++row);
      grid[row, 0] =  new UIControls.ColumnHeader(StringResources.LoadString("{E992FBF5-6935-457a-B55E-273000522E8C}"),  secondColumn, BackColor);
      grid[row, 1] = GetFlagStateEditor(ObjectFlagType.ReadOnInitEnable, mode);
      stateRequestRow = row;
      
      //Priority
      grid.Rows.Insert(++row);
      grid[row, 0] =  new UIControls.ColumnHeader(StringResources.LoadString("{E4F6D2EE-3E69-443e-8714-F6E527829744}"),  secondColumn, BackColor);
      grid[row, 1] = GetFlagStateEditor(ObjectFlagType.Priority, mode);
      priorityRow = row;

      // Sizes to content first, then stretches columns and rows to fill the grid's area.
      grid.AutoSizeAll();
      grid.StretchColumnsToFitWidth();
      grid.StretchRowsToFitHeight();	   
    }
    
    /// <summary>
    /// Builds a cell whose data model is an enum editor listing the allowed texts, with the current
    /// value taken from CommunicationObject. The six flags use [stateOn, stateOff]; Priority uses
    /// the four-entry priority list.
    /// </summary>
    private Cell GetFlagStateEditor(ObjectFlagType flagType, EditableMode editableMode)
    {
      ObjectCell obj = new ObjectCell();
      // Sets the shared stateOn/stateOff fields on every call; btOK_Click and IsSingleGroup
      // compare against them, so they are only valid once OnLoad has built a flag cell.
      stateOn = StringResources.LoadString("{8F3C1287-602A-41ab-9DC7-1B3E7E14CE96}");
      stateOff =  StringResources.LoadString("{032F9ACC-61A0-4d27-910C-4E60449DEFAF}");
      string value;
      string[] editorList = null;
      switch (flagType)
      {
      case ObjectFlagType.CommunicationEnable:
	if (CommunicationObject.CommunicationEnable)
	  value = stateOn;
	else
	  value = stateOff;
	break;
      case ObjectFlagType.ReadEnable:
	if (CommunicationObject.ReadEnable)
	  value = stateOn;
	else
	  value = stateOff;
	break;
      case ObjectFlagType.WriteEnable:
	if (CommunicationObject.WriteEnable)
	  value = stateOn;
	else
	  value = stateOff;
	break;
      case ObjectFlagType.TransmitEnable:
	if (CommunicationObject.TransmitEnable)
	  value = stateOn;
	else
	  value = stateOff;
	break;
      case ObjectFlagType.ResponseUpdateEnable:
	if (CommunicationObject.ResponseUpdateEnable)
	  value = stateOn;
	else
	  value = stateOff;
	break;
      case ObjectFlagType.ReadOnInitEnable:
	if (CommunicationObject.ReadOnInitEnable)
	  value = stateOn;
	else
	  value = stateOff;
	break;
      // Stored priority to list position: 0x00→0, 0x02→1, 0x01→2, and any other value, 0x03
      // included, →3.
      case ObjectFlagType.Priority:
	  editorList = GetPriorityList();
	  if (CommunicationObject.Priority == 0x00)
	    value = editorList[0];
	  else if (CommunicationObject.Priority == 0x02)
	    value =  editorList[1];
	  else if (CommunicationObject.Priority == 0x01)
	    value =  editorList[2];
	  else
	    value =  editorList[3];
        break;
      // Reached only for a flag type with no case above; the cell cannot be built, so OnLoad fails
      // with this exception.
      default:
        System.Diagnostics.Trace.WriteLine("Einen Fall vergessen.");
      throw new Exception("Einen Fall vergessen.");
      }
      if (editorList == null)
      {
	editorList = new string[2];
	editorList[0] = stateOn;
	editorList[1] = stateOff;
      }
      // The third argument is passed as true; AllowStringConversion is turned off right after.
      EditorEnum editor = new EditorEnum(typeof(string), editorList, true);
      editor.AllowStringConversion = false;
      obj.Value = value;
      editor.DefaultValue = value;
      // The editor control is attached to the grid's scrollable panel, where ObjectCell.StartEdit
      // later looks up its combo box.
      editor.AttachEditorControl(grid.ScrollablePanel);
      obj.DataModel = editor;
      editor.EditableMode = editableMode;
      return obj;
    }

    /// <summary>
    /// Localized texts for the on and off states, assigned by GetFlagStateEditor.
    /// </summary>
    string stateOn;
    string stateOff;
    /// <summary>
    /// Row indices recorded by OnLoad for each value cell.
    /// </summary>
    int communicationRow;
    int readRow;
    int writeRow;
    int sendRow;
    int receiveRow;
    int stateRequestRow;
    int priorityRow;

    #endregion

    #region PriorityList

    /// <summary>
    /// Loaded once on first request; the order of the four entries fixes the priority mapping in
    /// both btOK_Click and GetFlagStateEditor.
    /// </summary>
    private string[] priorityList;
    private string[] GetPriorityList()
    {
      if (priorityList == null)
      {
	priorityList = new string[4];
	priorityList[0] = StringResources.LoadString("{7404B4D7-9BE2-4731-8E34-0104ED7BAB99}");
	priorityList[1] = StringResources.LoadString("{60FF183B-0BDA-4f2c-92A2-35068D491F14}");
	priorityList[2] = StringResources.LoadString("{A2000168-ECFC-4894-99A0-CC16A0F864CD}");
	priorityList[3] = StringResources.LoadString("{9F74AFF3-94EC-412c-9B8E-BCD814CDCD09}");
      }
      return priorityList;
    }
    #endregion
    #region ObjectCell
    /// <summary>
    /// Represents a cell where the visualization is a EnumCell editor.
    /// </summary>
    private class ObjectCell : Cell
    {
      /// <summary>
      /// Opens the list straight away when editing starts. The close handler is attached only while
      /// ShowListBox runs, so closing that list ends the edit and the cell keeps no subscription
      /// afterwards.
      /// </summary>
      public override void StartEdit(Position p_Position, object p_NewStartEditValue)
      {
        base.StartEdit (p_Position, p_NewStartEditValue);

        EditorComboBox editorComboBox = this.DataModel as EditorComboBox;
        ComboBoxEnum combobox = editorComboBox.GetEditorComboBox(this.Grid.ScrollablePanel) as ComboBoxEnum;
        combobox.DropDownClosed += new EventHandler(cb_DropDownClosed);
        combobox.ShowListBox(this);
        combobox.DropDownClosed -= new EventHandler(cb_DropDownClosed);
      }
      /// <summary>
      /// Closing the list ends editing without cancelling, so the chosen entry is kept.
      /// </summary>
      private void cb_DropDownClosed(object sender, EventArgs e)
      {
        EndEdit(false);
      }
    }
    #endregion
    
    /// <summary>
    /// Passes the grid's current communication, transmit, response-update and write values, in that
    /// order; the read and read-on-init flags do not take part.
    /// </summary>
    private bool IsSingleGroup
    {
      get { return MELMENEX.jaltaLor.GeneralLogic.CommunicationObject.IsSingleGroupObject(((string)grid[communicationRow, 1].Value).Equals(stateOn), ((string)grid[sendRow, 1].Value).Equals(stateOn) ,((string)grid[receiveRow, 1].Value).Equals(stateOn), ((string)grid[writeRow, 1].Value).Equals(stateOn) ); }
    }
  }

  /// <summary>
  /// A combo-box cell bound to an Item. The editor's StandardValues must be a string[], and the
  /// item's OptionIndex is both the starting value and the index compared when editing ends.
  /// </summary>
  public class EnumCell : SourceGrid2.Cells.Real.ComboBox
  {
    /// <summary>
    /// Screen mouse position captured in StartEdit; EndEdit shows its error hint there.
    /// </summary>
    private System.Drawing.Point mousePosition;
    /// <summary>
    /// Re-entrancy guards: a nested StartEdit returns at once, and a nested EndEdit returns true
    /// without acting, while the outer call is still running.
    /// </summary>
    bool isStartEdit;
    bool isEndEdit;

    public EnumCell(MELMENEX.jaltaLor.GeneralLogic.Item item, SourceGrid2.DataModels.DataModelBase editor)
    {
      this.Value = ((string[])editor.StandardValues)[item.OptionIndex];
      this.SetDataModel(editor);
      // Enable mode, in this case entering and exiting with the cursor keys
      this.EditableMode = SourceGrid2.EditableMode.Focus | SourceGrid2.EditableMode.SingleClick | SourceGrid2.EditableMode.AnyKey |  SourceGrid2.EditableMode.F2Key;
      // Validation is cancelled whenever the item cannot attach the selected option.
      editor.Validating += new SourceGrid2.ValidatingCellEventHandler(editor_Validating);
    }

    /// <summary>
    /// Same as the other constructor, but with a caller-supplied visual model.
    /// </summary>
    public EnumCell(MELMENEX.jaltaLor.GeneralLogic.Item item, SourceGrid2.DataModels.DataModelBase editor, SourceGrid2.VisualModels.Common visualModel)
    {
      this.Value = ((string[])editor.StandardValues)[item.OptionIndex];
      this.SetDataModel(editor);
      // Enable mode, in this case entering and exiting with the cursor keys
      this.EditableMode = SourceGrid2.EditableMode.Focus| SourceGrid2.EditableMode.SingleClick |  SourceGrid2.EditableMode.AnyKey | SourceGrid2.EditableMode.F2Key;
      this.VisualModel = visualModel;
      editor.Validating += new SourceGrid2.ValidatingCellEventHandler(editor_Validating);
    }

    /// <summary>
    /// Data management for editing
    /// </summary>
    public override void StartEdit(Position position, object newStartEditValue) 
    {
      // The finally block resets the guard even on the early returns below.
      if (isStartEdit)
        return;
      try
      {
        isStartEdit = true;
        MELMENEX.jaltaLor.GeneralLogic.Item item = this.Tag as MELMENEX.jaltaLor.GeneralLogic.Item;
        // A disabled item never enters edit mode.
        if (item != null && item.Disable)
	  return;
        mousePosition = System.Windows.Forms.Control.MousePosition;
        // Moves focus to this cell first, so only one cell holds focus while the list is open.
        if (this.Grid.FocusCellPosition != position)
          this.Grid.SetFocusCell(position);  //Focus Problem: needed to have only one focused cell

        base.StartEdit(position, newStartEditValue);
        EditorEnum enumEditor = (EditorEnum)this.DataModel;
        // Without an editor control on this panel there is no combo box to open, so the method
        // stops here.
        if(!enumEditor.IsAttached(this.Grid.PanelAtPosition(position)))
          return;

        SourceGrid2.GridSubPanel panel = this.Grid.PanelAtPosition(position);
        ComboBoxEnum cb = enumEditor.GetEditorComboBox(panel) as ComboBoxEnum;
        // The combo box's validator gets the current list of allowed values before the list is
        // shown.
        cb.Validator.StandardValues = enumEditor.StandardValues;
        cb.DropDownClosed += new EventHandler(cb_DropDownClosed);
	cb.ShowListBox(this);
        cb.DropDownClosed -= new EventHandler(cb_DropDownClosed);
      }
      finally
      {
	isStartEdit = false;
      }
    }

    /// <summary>
    /// End editing mode and validate all data. Return true if all data are valid otherwise return false.
    /// If the return value is false the focus cell remain in editing mode
    /// </summary>
    public override bool EndEdit(bool p_bCancel)
    {
      // Set at the start and cleared in finally, so focus changes made later in this method cannot
      // recurse into it.
      if (isEndEdit)
        return true;
      isEndEdit = true;
      Cursor cursor = Cursor.Current;
      Cursor.Current = Cursors.WaitCursor;
      try
      {
	SourceGrid2.Grid grid = base.Grid as SourceGrid2.Grid;
	// If the base validation fails, a hint appears at the mouse position saved in StartEdit, and
	// returning false keeps the cell in edit mode.
	if (!base.EndEdit(p_bCancel))
	{
	  ErrorHint hint = new ErrorHint(StringResources.LoadString("{05F2A549-C022-4ad1-A4C9-3CC2B72BA10F}"));
	  hint.Show(grid, mousePosition);
	  return false;
	}
	// With no grid the method returns true without attaching anything.
	MELMENEX.jaltaLor.GeneralLogic.Item item = null;
	if (grid != null)
	{
	  SourceGrid2.GridSubPanel panel = this.Grid.PanelAtPosition(new Position(this.Row, this.Column));
	  if (panel == null)
	    throw new SourceGrid2.SourceGridException("{F7520174-6BA3-44bd-9DB8-EDE9D76600C4}Invalid Cell Position, panel not found");
	  EditorEnum enumEditor = (EditorEnum)this.DataModel;
	  if(!enumEditor.IsAttached(panel))
	    return true;
	  // In a tree grid the item comes from the row's tree item; otherwise it comes from the cell's
	  // Tag.
	  if (grid is TreeGrid)
	  {
	    TreeItem treeItem = ((TreeGrid)grid).GetTreeItem(this.Row);
	    item = treeItem.Item;
	  }
	  else
	    item = grid[Row, Column].Tag as MELMENEX.jaltaLor.GeneralLogic.Item;
	  // The selected index is read before the editor control is detached from the panel.
	  ushort selIndex = enumEditor.SelectedIndex;
	  string selValue = ((string[])enumEditor.StandardValues)[selIndex];
	  enumEditor.DetachEditorControl(panel);
	  
	  // Row and column are captured before AttachOption runs; the focus step below uses these
	  // saved values.
	  int currentRow = this.Row;
	  int currentColumn = this.Column;
	  // The option is only attached when the selection actually changed, so reselecting the
	  // current option or cancelling writes and logs nothing.
	  if (!p_bCancel && item.OptionIndex != selIndex)
	  {
	    MELMENEX.jaltaLor.GeneralLogic.Logging.WriteLineStartTime(String.Format("{0}Attaching option {1} of item {2}.", "{8F99872B-EA51-46e3-AD08-1706D2506BFB}", selValue, item.Name));
	    //Item disable -> no AttachOption
	    item.AttachOption(selIndex);

	    // A Device with at least one product gets 3000 instead of 500, and this value is passed to
	    // the log call.
	    long writeTimeout = 500; //ms
	    if (item is MELMENEX.jaltaLor.GeneralLogic.Device && ((MELMENEX.jaltaLor.GeneralLogic.Device)item).Products.Length > 0)
	      writeTimeout = 3000; //ms
	    MELMENEX.jaltaLor.GeneralLogic.Logging.WriteLine("{6927F6C4-3A81-45b3-AD62-C439586B502B}Option attached.", writeTimeout);
	  }

	  if (grid is TreeGrid)
	  {
	    // Focus goes to the column left of this one, on the same row, or for a ParameterTree on
	    // the next editable row below.
	    if (currentRow > -1 && currentColumn > -1 && currentRow < grid.RowsCount)
	    {
	      this.Select = true;
	      if(grid is ParameterTree)
	      {
		int nextRow = this.GetNextEditRow((TreeGrid)grid, currentRow);
		if (nextRow != currentRow)
		  grid.SetFocusCell(grid[nextRow, currentColumn - 1]);
		else
		  grid.SetFocusCell(grid[currentRow, currentColumn - 1]);
	      }
	      else
		grid.SetFocusCell(grid[currentRow, currentColumn - 1]);
	    }
	  }
	}
	
	return true;
      }
      finally
      {
	isEndEdit = false;
	if(cursor != null)
	  Cursor.Current = cursor;
      }
    }

    /// <summary>
    /// Gets the nearest editable row under the current row
    /// </summary>
    private int GetNextEditRow(TreeGrid grid, int row)
    {
      // Walks down from the row after the given one and returns the first whose tree item has
      // EditorColumn > -1. For example, starting at row 3 with row 4 at -1 and row 5 at 2, it
      // returns 5; if none qualify, it returns the starting row.
      for (int i = row + 1; i < grid.RowsCount; i++)
      {
        TreeItem item = grid[i, grid.TagColumn].Tag as TreeItem;
        if(item.EditorColumn > -1)
          return i;
      }
      return row;
    }
     
    /// <summary>
    /// Cancels validation when the item refuses the selected index; otherwise it leaves the event
    /// untouched.
    /// </summary>
    private void editor_Validating(object sender, ValidatingCellEventArgs e)
    {
      EditorEnum editor = (EditorEnum)this.DataModel;
      MELMENEX.jaltaLor.GeneralLogic.Item item = this.Tag as MELMENEX.jaltaLor.GeneralLogic.Item;
      if (!item.CanAttachOption(editor.SelectedIndex)) 
      {
        e.Cancel = true; 
        return;
      }
    } 

    /// <summary>
    /// Closing the list commits the edit, as in ObjectCell.
    /// </summary>
    private void cb_DropDownClosed(object sender, EventArgs e)
    {
      EndEdit(false);
    }

    /// <summary>
    /// Public setter for the inherited DataModel, used by both constructors.
    /// </summary>
    public void SetDataModel(SourceGrid2.DataModels.DataModelBase editor)
    {
      base.DataModel = editor;
    }  
  }
}
