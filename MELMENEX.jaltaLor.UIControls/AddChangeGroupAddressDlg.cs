/*
 * A modal dialog for adding or changing a group address: the user gives the number and name, and
 * when adding, also a count and whether one name is used for all. The constructor only stores the
 * item, the add/change mode and whether the address is internal. OnLoad reads the item and sets
 * captions, the allowed range, the count limits and which controls appear, chosen from the item's
 * concrete type and group level. OKButton_Click writes an accepted number and any non-empty name
 * back into the same item, then stores Count, AcceptDefaultName and DefaultName for the caller to
 * read after the dialog closes. The text-change and Validating handlers enable or disable OK while
 * the user types.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using MELMENEX.jaltaLor.GeneralLogic;

namespace MELMENEX.jaltaLor.UIControls {
	public class AddChangeGroupAddressDlg : System.Windows.Forms.Form {
	#region Fields
		/// <summary>
		/// The item being edited, changed in place by OKButton_Click, so the caller sees the new
		/// number and name through the Address property.
		/// </summary>
		Item address;

		/// <summary>
		/// Picks add mode (count, its label and the checkbox shown) or change mode (they are
		/// hidden) in OnLoad.
		/// </summary>
		DlgAction dlgAction;
		/// <summary>
		/// When true, the item is treated as an internal address numbered 0..16383 and its parent
		/// is cast to Project; otherwise the item's type, Address or ETSAddress, decides the range.
		/// </summary>
		bool isInternal;

		/// <summary>
		/// Set only by OKButton_Click, so it stays 0 if the dialog is cancelled.
		/// </summary>
		int count;

		/// <summary>
		/// Set from the checkbox when OK is clicked; together with defaultName it is read by the
		/// caller through the properties.
		/// </summary>
		bool acceptDefaultName;
		/// <summary>
		/// Holds the name text when OK is clicked, or the item's DefaultName when the checkbox is
		/// ticked and the name box is empty.
		/// </summary>
		string defaultName;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Label addressLabel;
		private System.Windows.Forms.Label intervalLabel;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.TextBox addressTxtBox;
		private System.Windows.Forms.TextBox nameTxtBox;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.NumericUpDown countNumericUpDown;
		private System.Windows.Forms.Label countLabel;
		private System.Windows.Forms.CheckBox acceptDefaultNamesCheckBox;
	#endregion Fields

	#region Constructors
		/// <summary>
		/// The item is not read here; OnLoad reads it when the Load event fires, so it must be
		/// ready before the form is shown.
		/// </summary>
		public AddChangeGroupAddressDlg(Item address, DlgAction dlgAction, bool isInternal) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.address = address;
			this.dlgAction = dlgAction;
			this.isInternal = isInternal;
		}
	#endregion Constructors

	#region Callbacks
		/// <summary>
		/// DialogResult is not set here, but the designer gives this button DialogResult.Cancel, so
		/// ShowDialog returns Cancel and the item stays as it was.
		/// </summary>
		private void cancelButton_Click(object sender, System.EventArgs e) {
			Close();
		}

		/// <summary>
		/// Reads the controls into fields and closes the form with DialogResult.OK; a number that
		/// does not parse or that IsValid rejects keeps it open with the error shown.
		/// </summary>
		private void OKButton_Click(object sender, System.EventArgs e) {
			// These three values are stored before the number is checked, so they are kept even
			// when an invalid number returns early; the next OK click overwrites them.
			count = (int)countNumericUpDown.Value;

			acceptDefaultName = acceptDefaultNamesCheckBox.Checked;
			defaultName = nameTxtBox.Text;

			if(isInternal) {
				ushort newNumber;
				bool parsed = System.UInt16.TryParse(addressTxtBox.Text, out newNumber);

				// The number is only reassigned when it differs from the current one, so an
				// unchanged number is accepted without calling IsValid; text that does not parse,
				// such as "" or "70000", always reaches the error branch.
				if(!parsed || ((AddressBase)address).Number != newNumber) {
					if(parsed && ((AddressBase)address).IsValid(newNumber)) {
						((AddressBase)address).Number = newNumber;
					}
					else {
						// Returning without setting DialogResult keeps the dialog open, because
						// the designer gives the OK button DialogResult.None.
						this.errorProvider.SetError(this.addressTxtBox, StringResources.LoadString("{F7892898-1DBD-460c-AEE9-602957925CDE}"));
						this.addressTxtBox.Focus();
						return;
					}
				}

				// An empty name leaves the item's existing name untouched.
				if(nameTxtBox.Text != null && !nameTxtBox.Text.Equals(""))
				{
					((AddressBase)address).SetName(nameTxtBox.Text);

					if(acceptDefaultNamesCheckBox.Checked)
					{
						defaultName = nameTxtBox.Text;
					}
				}

				// Example: with the box ticked and the name empty, defaultName becomes the item's
				// DefaultName; with the box cleared it stays "".
				if(acceptDefaultName && defaultName == "") {
					defaultName = ((AddressBase)address).DefaultName;
				}
			}
			else {
				// The typed number is applied only to a new item or to one that is internal now;
				// for an existing normal address OnLoad disables the text box and the number is
				// left alone.
				if(Address.IsNew || ((AddressBase)Address).IsInternal) {
					// Add new address or changing an internal address to a normal one

					ushort newAddress;

					if(System.UInt16.TryParse(addressTxtBox.Text, out newAddress) && ((AddressBase)address).IsValid(newAddress)) {
						// An ETSAddress keeps the value in Number and an Address keeps it in
						// SubGroup.
						if(address is ETSAddress) {
							((AddressBase)address).Number = newAddress;
						}
						else if(address is Address) {
							((Address)address).SubGroup = newAddress;
						}
					}
					else {
						this.errorProvider.SetError(this.addressTxtBox, StringResources.LoadString("{F7892898-1DBD-460c-AEE9-602957925CDE}"));
						this.addressTxtBox.Focus();
						return;
					}
				}

				if(nameTxtBox.Text != null && !nameTxtBox.Text.Equals(""))
				{
					((AddressBase)address).SetName(nameTxtBox.Text);

					if(acceptDefaultNamesCheckBox.Checked)
					{
						defaultName = nameTxtBox.Text;
					}
				}

				if(acceptDefaultName && defaultName == "") {
					defaultName = ((AddressBase)address).DefaultName;
				}
			}
			// Setting DialogResult on a modal form closes it; control reaches this line only after
			// any number check has passed.
			this.DialogResult = DialogResult.OK;
		}

		private void OnLoad(object sender, System.EventArgs e) {
			int groupOffset;

			// The resource base is pointed at this assembly before any caption is loaded below.
			StringResources.AssemblyName = System.Reflection.Assembly.GetExecutingAssembly().Location;
			StringResources.RootName = System.IO.Path.GetFileNameWithoutExtension(StringResources.AssemblyName);

			//
			// Label names
			//
			this.nameLabel.Text				= StringResources.LoadString("{742F468F-DE2F-4e54-8F83-F475330D5EC4}" /* Name */);
			this.addressLabel.Text			= StringResources.LoadString("{6F7E4B26-1301-4e2e-A8DA-7ED85041E070}" /* Address */);
	
			//
			// Button names
			//
			this.OKButton.Text				= StringResources.LoadString("{48BEC3E1-A442-4416-B16E-6282A6C17846}" /* OK */);
			this.cancelButton.Text			= StringResources.LoadString("{10F95EF0-FCF0-4f96-B746-4FB1A1078E96}" /* Cancel */);
			this.countLabel.Text			= StringResources.LoadString("{BBB39D79-DEAD-4407-ABD2-743D4824F79F}");


			// With only a default name, the box starts empty, and since OK skips empty names, the
			// item keeps its name unless the user types one.
			if(((AddressBase)address).HasDefaultName)
			{
				nameTxtBox.Text = "";
			}
			else
			{
				nameTxtBox.Text = address.Name;
			}

			this.OKButton.Select();

			//
			// Range boundary & Dialog message
			//
			if(isInternal) {
				switch(dlgAction) {
					case DlgAction.AddNew:
						this.Text						= StringResources.LoadString("{7FEA19B6-BDE4-4441-BD94-2055D880F5B4}");
						countNumericUpDown.Visible		= true;
						countLabel.Visible				= true;
						acceptDefaultNamesCheckBox.Visible	= true;
						break;
					case DlgAction.Change:
						this.Text						= StringResources.LoadString("{1DEAFB96-4CDB-472c-B23E-F3A8118A507D}");
						countNumericUpDown.Visible		= false;
						countLabel.Visible				= false;
						acceptDefaultNamesCheckBox.Visible	= false;
						break;
				}
				// Internal addresses always show the fixed range 0..16383, whatever the mode.
				this.intervalLabel.Text					= "[" + 0 + "..." + 16383 + "]";
				this.addressTxtBox.Text					= ((AddressBase)address).Number.ToString();
				acceptDefaultNamesCheckBox.Text				= StringResources.LoadString("{81468FEF-1C51-4111-AF07-3319A0D2205E}");
				// Caps the batch by the free numbers of the range. With 100 existing, the maximum is
				// 16384 - 100 = 16284.
				countNumericUpDown.Maximum					= 16384-((Project)address.Parent).InternalAddresses.Count;

			}
			else {	// Normal addresses
				// The lowest allowed number, 0 or 1, from BeginWith; it is used only in the range
				// labels below.
				groupOffset = BeginWith();

				if((address as Address)!=null) {
					acceptDefaultNamesCheckBox.Text		= StringResources.LoadString("{DFA39F86-EB9B-465a-93EE-8C9905BEB9C6}");

					// For an Address, the count maximum is the top of the range (255 or 2047) and
					// does not subtract existing addresses.
					if(Project.AddressLevel==GeneralLogic.Address.Level.ThreeLevels) {
						intervalLabel.Text = "[" + groupOffset + "...255]";
						countNumericUpDown.Maximum = 255;
					}
					else {
						intervalLabel.Text = "[" + groupOffset + "...2047]";
						countNumericUpDown.Maximum = 2047;
					}
					addressTxtBox.Text						= ((Address)address).SubGroup.ToString();

					switch(dlgAction) {
						case DlgAction.AddNew:
							this.Text						= StringResources.LoadString("{2FB06D56-DFC5-4b92-B3CA-FFA2A81BF20B}");
							countNumericUpDown.Visible		= true;
							countLabel.Visible				= true;
							acceptDefaultNamesCheckBox.Visible	= true;
							break;
						case DlgAction.Change:
							this.Text						= StringResources.LoadString("{274D6903-52A2-4100-89AD-386382DD7729}");
							countNumericUpDown.Visible		= false;
							countLabel.Visible				= false;
							acceptDefaultNamesCheckBox.Visible	= false;

							// In change mode an existing address's number is locked, matching
							// OKButton_Click, which applies a number only to new or internal
							// items.
							if(!Address.IsNew)
								addressTxtBox.Enabled = false;
							break;
					}
				}
				else if((address as ETSAddress)!=null) {
					addressTxtBox.Text	= ((AddressBase)address).Number.ToString();
					// Only the three ETS levels handled here set a range and a caption; any other
					// level leaves the designer defaults.
					switch(((ETSAddress)address).GroupLevel) {
						case ETSGroupLevel.MainGroup: 
							acceptDefaultNamesCheckBox.Text		= StringResources.LoadString("{590B5388-0B5C-4c42-8300-FDB1DC3B4EC2}");
							intervalLabel.Text = "[" + groupOffset + "...15]";
							// Caps the count at the free slots left under the parent: a parent
							// with 3 sub-addresses gives 16 - 3 = 13.
							countNumericUpDown.Maximum			= 16 - ((ETSAddress)address.Parent).SubAddresses.Length;

							switch(dlgAction) {
								case DlgAction.AddNew:
									this.Text						= StringResources.LoadString("{BB72C965-F76B-4070-963A-476E69C95643}");
									countNumericUpDown.Visible		= true;
									countLabel.Visible				= true;
									acceptDefaultNamesCheckBox.Visible	= true;
									break;
								case DlgAction.Change:
									this.Text						= StringResources.LoadString("{24D97002-6469-4f8e-9B63-B42922A9519A}");
									countNumericUpDown.Visible		= false;
									countLabel.Visible				= false;
									acceptDefaultNamesCheckBox.Visible	= false;

									if(!Address.IsNew)
										addressTxtBox.Enabled = false;
									break;
							}
							break;
						case ETSGroupLevel.MediumGroup: 
							intervalLabel.Text = "[" + groupOffset + "...7]";
							// Same rule for the range 0..7: a parent with 5 sub-addresses gives 8
							// - 5 = 3.
							countNumericUpDown.Maximum			= 8 - ((ETSAddress)address.Parent).SubAddresses.Length;
							acceptDefaultNamesCheckBox.Text		= StringResources.LoadString("{51E17AE1-2F8C-4e7c-AC82-CE61D7C7A080}");

							switch(dlgAction) {
								case DlgAction.AddNew:
									this.Text						= StringResources.LoadString("{72750154-F995-4eb2-8AA8-C17F8D8D64D5}");
									countNumericUpDown.Visible		= true;
									countLabel.Visible				= true;
									acceptDefaultNamesCheckBox.Visible	= true;
									break;
								case DlgAction.Change:
									this.Text						= StringResources.LoadString("{6A0C786A-130F-402e-9088-CE6D3C8DF29F}");
									countNumericUpDown.Visible		= false;
									countLabel.Visible				= false;
									acceptDefaultNamesCheckBox.Visible	= false;

									if(!Address.IsNew)
										addressTxtBox.Enabled = false;
									break;
							}
							break;
						case ETSGroupLevel.SingleFan:
							acceptDefaultNamesCheckBox.Text		= StringResources.LoadString("{DFA39F86-EB9B-465a-93EE-8C9905BEB9C6}");
							ETSAddress etsAddress = (ETSAddress)address;
							if(Project.AddressLevel==GeneralLogic.Address.Level.ThreeLevels) {
								intervalLabel.Text =  "[" + groupOffset + "...255]";
								// When the parent and grandparent are both numbered 0, number 0 is
								// excluded (BeginWith returns 1), so the range holds 255 numbers,
								// not 256. Example with 10 siblings: 255 - 10 + 0 = 245 there,
								// otherwise 255 - 10 + 1 = 246.
								countNumericUpDown.Maximum			= (255 - ((ETSAddress)address.Parent).SubAddresses.Length 
									+ (((ETSAddress)etsAddress.Parent).Number==0 && ((ETSAddress)((ETSAddress)etsAddress.Parent).Parent).Number==0 ? 0 : 1));
							}
							else {
								intervalLabel.Text =  "[" + groupOffset + "...2047]";
								// With two levels only the parent's number is checked: parent 0
								// and 4 siblings gives 2047 - 4 = 2043.
								countNumericUpDown.Maximum			= (2047 - ((ETSAddress)address.Parent).SubAddresses.Length 
									+ (((ETSAddress)etsAddress.Parent).Number==0 ? 0 : 1));
							}

							switch(dlgAction) {
								case DlgAction.AddNew:
									this.Text						= StringResources.LoadString("{2FB06D56-DFC5-4b92-B3CA-FFA2A81BF20B}");
									countNumericUpDown.Visible		= true;
									countLabel.Visible				= true;
									acceptDefaultNamesCheckBox.Visible	= true;
									break;
								case DlgAction.Change:
									this.Text						= StringResources.LoadString("{274D6903-52A2-4100-89AD-386382DD7729}");
									countNumericUpDown.Visible		= false;
									countLabel.Visible				= false;
									acceptDefaultNamesCheckBox.Visible	= false;

									if(!Address.IsNew)
										addressTxtBox.Enabled = false;
									break;
							}
							break;
					}
				}
			}
			// Set after every branch, so the count is at least 1 in every mode.
			countNumericUpDown.Minimum			= 1;
			// Runs last, so focus ends on the name box and not on the OK button selected earlier.
			nameTxtBox.Select();
		}
	#endregion Callbacks

	#region Methods
		/// <summary>
		/// For an Address, returns 0 if IsValid(0) accepts 0, else 1. For a single-fan ETSAddress,
		/// returns 1 when the parent is numbered 0 (two levels) or when the parent and grandparent
		/// are both 0 (three levels). Every other case returns 0. Example: three levels, main 0,
		/// middle 0, so the range starts at 1.
		/// </summary>
		public ushort BeginWith() {
			ushort result = 0;

			if(address as Address!=null) {
				result = ((AddressBase)address).IsValid(0) ? (ushort)0 : (ushort)1;
			}
			else if(address as ETSAddress!=null && ((ETSAddress)address).GroupLevel == ETSGroupLevel.SingleFan) {
				ETSAddress etsAddress = (ETSAddress)address;
				
				if(Project.AddressLevel == GeneralLogic.Address.Level.TwoLevels && ((ETSAddress)etsAddress.Parent).Number==0) {
					result = 1;
				}
				if(Project.AddressLevel == GeneralLogic.Address.Level.ThreeLevels && ((ETSAddress)etsAddress.Parent).Number==0 && ((ETSAddress)((ETSAddress)etsAddress.Parent).Parent).Number == 0) {
					result = 1;
				}
			}
			return result;
		}
		#endregion Methods

	#region Properties
		/// <summary>
		/// Returns the same instance that was passed to the constructor, with any changes OK made
		/// to it.
		/// </summary>
		public Item Address {
			get {
				return address;
			}
		}

		/// <summary>
		/// 0 until OK has been clicked.
		/// </summary>
		public int Count {
			get {
				return count;
			}
		}

		public bool AcceptDefaultName {
			get {
				return acceptDefaultName;
			}
		}

		public string DefaultName {
			get {
				return defaultName;
			}
		}
	#endregion Properties

		/// <summary>
		/// Runs when the address box loses focus. Both branches use the same IsValid test, and text
		/// that fails UInt16.Parse (empty, letters, above 65535) lands in the catch. e.Cancel is
		/// never set, so a rejected number is blocked by disabling OK rather than by holding focus.
		/// </summary>
		private void addressTxtBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
			try {
				ushort address = System.UInt16.Parse(addressTxtBox.Text);
		
				if(isInternal)
				{
					if(((AddressBase)this.address).IsValid(address))
					{
						errorProvider.SetError(addressTxtBox, "");
						OKButton.Enabled = true;
					}
					else
					{
						errorProvider.SetError(addressTxtBox, StringResources.LoadString("{F7892898-1DBD-460c-AEE9-602957925CDE}"));
						addressTxtBox.Focus();
						OKButton.Enabled = false;
					}
				}
				else
				{
					if(((AddressBase)this.address).IsValid(address))
					{
						errorProvider.SetError(addressTxtBox, "");
						OKButton.Enabled = true;
					}
					else
					{
						errorProvider.SetError(addressTxtBox, StringResources.LoadString("{F7892898-1DBD-460c-AEE9-602957925CDE}"));
						addressTxtBox.Focus();
						OKButton.Enabled = false;
					}
				}
			}
			catch(Exception) {
				errorProvider.SetError(addressTxtBox, StringResources.LoadString("{F7892898-1DBD-460c-AEE9-602957925CDE}"));
				addressTxtBox.Focus();
				OKButton.Enabled = false;
			}
		}

		private void nameTxtBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
		}

		/// <summary>
		/// Each keystroke runs Validate, which only tests for empty text; the range check waits for
		/// Validating or for OK.
		/// </summary>
		private void nameTxtBox_TextChanged(object sender, System.EventArgs e) {
			Validate(this.nameTxtBox);
		}

		private void addressTxtBox_TextChanged(object sender, System.EventArgs e) {
			Validate(this.addressTxtBox);
		}

		/// <summary>
		/// Empty text shows the error and disables OK, and any non-empty text clears it and enables
		/// OK. OKButton_Click checks the number again, so enabling OK here does not skip the range
		/// test.
		/// </summary>
		private void Validate(Control control) {
			string text = control.Text;

			if(text==null || text.Equals("")) {
				this.errorProvider.SetError(control, StringResources.LoadString("{F7892898-1DBD-460c-AEE9-602957925CDE}"));
				control.Focus();
				this.OKButton.Enabled = false;
			}
			else {
				this.errorProvider.SetError(control, "");	
				this.OKButton.Enabled = true;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components holds the ErrorProvider created in InitializeComponent, so it is disposed
			// with the form.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.cancelButton = new System.Windows.Forms.Button();
			this.OKButton = new System.Windows.Forms.Button();
			this.addressLabel = new System.Windows.Forms.Label();
			this.intervalLabel = new System.Windows.Forms.Label();
			this.nameLabel = new System.Windows.Forms.Label();
			this.addressTxtBox = new System.Windows.Forms.TextBox();
			this.nameTxtBox = new System.Windows.Forms.TextBox();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.countLabel = new System.Windows.Forms.Label();
			this.countNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.acceptDefaultNamesCheckBox = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.countNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(26, 142);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 0;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// OKButton
			// 
			this.OKButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.OKButton.Location = new System.Drawing.Point(169, 142);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(75, 23);
			this.OKButton.TabIndex = 1;
			this.OKButton.Text = "OK";
			this.OKButton.UseVisualStyleBackColor = true;
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// addressLabel
			// 
			this.addressLabel.AutoSize = true;
			this.addressLabel.Location = new System.Drawing.Point(23, 21);
			this.addressLabel.Name = "addressLabel";
			this.addressLabel.Size = new System.Drawing.Size(45, 13);
			this.addressLabel.TabIndex = 2;
			this.addressLabel.Text = "Address";
			// 
			// intervalLabel
			// 
			this.intervalLabel.AutoSize = true;
			this.intervalLabel.Location = new System.Drawing.Point(198, 21);
			this.intervalLabel.Name = "intervalLabel";
			this.intervalLabel.Size = new System.Drawing.Size(46, 13);
			this.intervalLabel.TabIndex = 3;
			this.intervalLabel.Text = "[0...255]";
			// 
			// nameLabel
			// 
			this.nameLabel.AutoSize = true;
			this.nameLabel.Location = new System.Drawing.Point(23, 47);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(35, 13);
			this.nameLabel.TabIndex = 4;
			this.nameLabel.Text = "Name";
			// 
			// addressTxtBox
			// 
			this.addressTxtBox.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.errorProvider.SetIconPadding(this.addressTxtBox, 3);
			this.addressTxtBox.Location = new System.Drawing.Point(83, 18);
			this.addressTxtBox.Name = "addressTxtBox";
			this.addressTxtBox.Size = new System.Drawing.Size(100, 20);
			this.addressTxtBox.TabIndex = 5;
			this.addressTxtBox.TextChanged += new System.EventHandler(this.addressTxtBox_TextChanged);
			this.addressTxtBox.Validating += new System.ComponentModel.CancelEventHandler(this.addressTxtBox_Validating);
			// 
			// nameTxtBox
			// 
			this.nameTxtBox.Location = new System.Drawing.Point(83, 44);
			this.nameTxtBox.MaxLength = 256;
			this.nameTxtBox.Name = "nameTxtBox";
			this.nameTxtBox.Size = new System.Drawing.Size(161, 20);
			this.nameTxtBox.TabIndex = 6;
			this.nameTxtBox.TextChanged += new System.EventHandler(this.nameTxtBox_TextChanged);
			this.nameTxtBox.Validating += new System.ComponentModel.CancelEventHandler(this.nameTxtBox_Validating);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// countLabel
			// 
			this.countLabel.AutoSize = true;
			this.countLabel.Location = new System.Drawing.Point(23, 72);
			this.countLabel.Name = "countLabel";
			this.countLabel.Size = new System.Drawing.Size(35, 13);
			this.countLabel.TabIndex = 8;
			this.countLabel.Text = "Count";
			// 
			// countNumericUpDown
			// 
			this.countNumericUpDown.Location = new System.Drawing.Point(83, 70);
			this.countNumericUpDown.Name = "countNumericUpDown";
			this.countNumericUpDown.Size = new System.Drawing.Size(70, 20);
			this.countNumericUpDown.TabIndex = 9;
			// 
			// acceptDefaultNamesCheckBox
			// 
			this.acceptDefaultNamesCheckBox.AutoSize = true;
			this.acceptDefaultNamesCheckBox.Location = new System.Drawing.Point(26, 96);
			this.acceptDefaultNamesCheckBox.Name = "acceptDefaultNamesCheckBox";
			this.acceptDefaultNamesCheckBox.Size = new System.Drawing.Size(169, 17);
			this.acceptDefaultNamesCheckBox.TabIndex = 10;
			this.acceptDefaultNamesCheckBox.Text = "Accept name for all Addresses";
			this.acceptDefaultNamesCheckBox.UseVisualStyleBackColor = true;
			// 
			// AddChangeGroupAddressDlg
			// 
			this.AcceptButton = this.OKButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(272, 177);
			this.Controls.Add(this.acceptDefaultNamesCheckBox);
			this.Controls.Add(this.countNumericUpDown);
			this.Controls.Add(this.countLabel);
			this.Controls.Add(this.nameTxtBox);
			this.Controls.Add(this.addressTxtBox);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.intervalLabel);
			this.Controls.Add(this.addressLabel);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddChangeGroupAddressDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add/Change group address";
			this.Load += new System.EventHandler(this.OnLoad);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.countNumericUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
