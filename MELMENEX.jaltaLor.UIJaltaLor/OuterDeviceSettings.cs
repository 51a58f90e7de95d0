/*
 * Dialog that shows an outer device's room read-only and lets the user edit its installation place
 * and physical address, handing the results back through three read-only properties. The
 * constructor copies the device's current values into working fields, Load replaces the designer
 * texts with localized ones and fills the boxes, and leaving the address box runs a format check
 * and then a uniqueness check. OK copies the edited text into the working fields only when place
 * or address differ from the device. Addresses move between a 16-bit number and dotted
 * area.line.device text through ConvertToString and ConvertToInt32.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System;
using MELMENEX.jaltaLor.GeneralLogic;

namespace MELMENEX.jaltaLor.UIJaltaLor
{
    /// <summary>
    /// A dialog for editing the address, room, location of the selected outer
    /// devices.
    /// </summary>
    public class OuterDeviceSettings : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.GroupBox groupOutDeviceBoxSettings;
        private System.Windows.Forms.TextBox tbLocation;
        private System.Windows.Forms.TextBox tbRoom;
        private System.Windows.Forms.Label lbAddress;
        private System.Windows.Forms.Label lbLocation;
        private System.Windows.Forms.Label lbRaum;
        private System.Windows.Forms.Label lbAddressRange;
        private System.Windows.Forms.TextBox tbAddress;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        #region protected Members

        /// <summary>
        /// Values handed back through the properties. Only btnOK_Click changes them after
        /// construction.
        /// </summary>
        protected OuterDevice outerDevice;
        /// <summary>
        /// physicalAddress is the dotted text and address the numeric form of the same address; the
        /// constructor and btnOK_Click always set both together, so they stay in step.
        /// </summary>
        protected string physicalAddress;
        protected ushort address;
        protected string installationPlace;

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose call, not when called from a
            // finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() 
        {
            this.groupOutDeviceBoxSettings = new System.Windows.Forms.GroupBox();
            this.lbAddressRange = new System.Windows.Forms.Label();
            this.tbAddress = new System.Windows.Forms.TextBox();
            this.tbLocation = new System.Windows.Forms.TextBox();
            this.tbRoom = new System.Windows.Forms.TextBox();
            this.lbAddress = new System.Windows.Forms.Label();
            this.lbLocation = new System.Windows.Forms.Label();
            this.lbRaum = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupOutDeviceBoxSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupOutDeviceBoxSettings
            // 
            this.groupOutDeviceBoxSettings.Controls.Add(this.lbAddressRange);
            this.groupOutDeviceBoxSettings.Controls.Add(this.tbAddress);
            this.groupOutDeviceBoxSettings.Controls.Add(this.tbLocation);
            this.groupOutDeviceBoxSettings.Controls.Add(this.tbRoom);
            this.groupOutDeviceBoxSettings.Controls.Add(this.lbAddress);
            this.groupOutDeviceBoxSettings.Controls.Add(this.lbLocation);
            this.groupOutDeviceBoxSettings.Controls.Add(this.lbRaum);
            this.groupOutDeviceBoxSettings.Location = new System.Drawing.Point(21, 12);
            this.groupOutDeviceBoxSettings.Name = "groupOutDeviceBoxSettings";
            this.groupOutDeviceBoxSettings.Size = new System.Drawing.Size(329, 125);
            this.groupOutDeviceBoxSettings.TabIndex = 0;
            this.groupOutDeviceBoxSettings.TabStop = false;
            this.groupOutDeviceBoxSettings.Text = "groupOutDeviceBoxSettings";
            // 
            // lbAddressRange
            // 
            this.lbAddressRange.AutoSize = true;
            this.lbAddressRange.Location = new System.Drawing.Point(217, 90);
            this.lbAddressRange.Name = "lbAddressRange";
            this.lbAddressRange.Size = new System.Drawing.Size(88, 13);
            this.lbAddressRange.TabIndex = 6;
            this.lbAddressRange.Text = "[1.1.0 - 7.15.254]";
            // 
            // tbAddress
            // 
            this.tbAddress.Location = new System.Drawing.Point(137, 87);
            this.tbAddress.Name = "tbAddress";
            this.tbAddress.Size = new System.Drawing.Size(74, 20);
            this.tbAddress.TabIndex = 5;
            this.tbAddress.Validating += new System.ComponentModel.CancelEventHandler(this.tbAddress_Validating);
            // 
            // tbLocation
            // 
            this.tbLocation.Location = new System.Drawing.Point(137, 57);
            this.tbLocation.Name = "tbLocation";
            this.tbLocation.Size = new System.Drawing.Size(168, 20);
            this.tbLocation.TabIndex = 4;
            // 
            // tbRoom
            // 
            this.tbRoom.Enabled = false;
            this.tbRoom.Location = new System.Drawing.Point(137, 27);
            this.tbRoom.Name = "tbRoom";
            this.tbRoom.ReadOnly = true;
            this.tbRoom.Size = new System.Drawing.Size(168, 20);
            this.tbRoom.TabIndex = 3;
            // 
            // lbAddress
            // 
            this.lbAddress.Location = new System.Drawing.Point(21, 91);
            this.lbAddress.Name = "lbAddress";
            this.lbAddress.Size = new System.Drawing.Size(77, 22);
            this.lbAddress.TabIndex = 2;
            this.lbAddress.Text = "Adresse";
            // 
            // lbLocation
            // 
            this.lbLocation.Location = new System.Drawing.Point(21, 59);
            this.lbLocation.Name = "lbLocation";
            this.lbLocation.Size = new System.Drawing.Size(110, 18);
            this.lbLocation.TabIndex = 1;
            this.lbLocation.Text = "Einbauort";
            // 
            // lbRaum
            // 
            this.lbRaum.Location = new System.Drawing.Point(21, 29);
            this.lbRaum.Name = "lbRaum";
            this.lbRaum.Size = new System.Drawing.Size(77, 22);
            this.lbRaum.TabIndex = 0;
            this.lbRaum.Text = "Raum";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(174, 143);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(79, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(273, 143);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(79, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Abbrechen";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // OuterDeviceSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(373, 182);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.groupOutDeviceBoxSettings);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OuterDeviceSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "OutDeviceSettings";
            this.Load += new System.EventHandler(this.OnLoad);
            this.groupOutDeviceBoxSettings.ResumeLayout(false);
            this.groupOutDeviceBoxSettings.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region Konstruktoren & Destruktoren

        /// <summary>
        /// Takes the device's current values up front, so the properties return them unchanged on
        /// cancel or when nothing was edited.
        /// </summary>
        public OuterDeviceSettings(OuterDevice outerDevice)
        {
            // outerDevice must not be null: it is read here and again on Load, in IsUnique and in
            // btnOK_Click.
            this.outerDevice = outerDevice;
            this.physicalAddress = ConvertToString(outerDevice.PhysicalAddress);
            this.address = outerDevice.PhysicalAddress;
            this.installationPlace = outerDevice.InstallationPlace;
            // The controls exist only after this call; their localized texts and values arrive
            // later, on Load.
            InitializeComponent();
        }
        #endregion

        #region private Members

        /// <summary>
        /// Each label and button text is replaced by a resource string looked up by key,
        /// overwriting the designer defaults.
        /// </summary>
        private void LocalizeStrings()
        {
            this.btnOK.Text = StringResources.LoadString("{C3032C9D-5C20-4219-B7F9-5556744AF19C}");
            this.btnCancel.Text = StringResources.LoadString("{9262E376-B458-490a-82A3-DF44A286BDAF}");
            this.Text = StringResources.LoadString("{8AB793C4-1C71-4e80-AA93-F496A1B3B6A9}");
            this.lbRaum.Text = StringResources.LoadString("{453EC349-0DF6-4902-B8DC-8BA793313DE4}");
            this.lbLocation.Text = StringResources.LoadString("{FD056E85-6800-44a7-A7CB-91C43BAB3AE8}");
            this.lbAddress.Text = StringResources.LoadString("{C7A38841-0AA3-46a3-85F2-538B9CCA882F}");
            this.lbAddressRange.Text = StringResources.LoadString("{F88B5855-732E-4533-A1C6-E5546DADE5EB}");
            this.groupOutDeviceBoxSettings.Text = StringResources.LoadString("{758B690E-DD09-49fa-8BB8-A71833D6F12D}");
            // The text boxes are filled on Load, after the localized labels, from the device
            // rather than the working copies.
            this.tbRoom.Text = outerDevice.ActualRoomName;
            this.tbLocation.Text = outerDevice.InstallationPlace;
            this.tbAddress.Text = this.ConvertToString(outerDevice.PhysicalAddress);
        }

        #endregion



        #region Event Handler

        /// <summary>
        /// Hooked to the form's Load event in InitializeComponent.
        /// </summary>
        private void OnLoad(object sender, System.EventArgs e)
        {
            LocalizeStrings();
        }

        /// <summary>
        /// Dotted form, e.g. "1.2.3".
        /// </summary>
        public string PhysicalAddress
        {
            get
            {
                return physicalAddress;
            }
        }

        public string InstallationPlace
        {
            get
            {
                return installationPlace;
            }
        }

        /// <summary>
        /// Numeric form of the same address, e.g. 4611 for "1.2.3"; IsUnique also uses it to
        /// restore the device's value after a check.
        /// </summary>
        public ushort Address
        {
            get
            {
                return address;
            }
        }

        /// <summary>
        /// btnOK has DialogResult OK, so the dialog closes with OK after this handler, whether or
        /// not the fields were updated.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // If neither place nor address changed, the working copies keep the constructor's
            // values.
            if (outerDevice.InstallationPlace.Equals(tbLocation.Text) && ConvertToString(outerDevice.PhysicalAddress).Equals(tbAddress.Text))
                return;
            
            // Depends on tbAddress_Validating having accepted the text; ConvertToInt32 throws on
            // non-numeric parts.
            address = (ushort)ConvertToInt32(tbAddress.Text);
            // Place and address are written together even when only one of them changed.
            installationPlace = tbLocation.Text;
            physicalAddress = tbAddress.Text;
        }
       


        #endregion
        /// <summary>
        /// True when the active control is a button whose DialogResult is Cancel. Address
        /// validation uses this so the dialog can still be left with Cancel.
        /// </summary>
        protected bool FocusOnCancelButton()
        {
            // Only the form's ActiveControl is examined.
            Control myControl = this.ActiveControl;
            if (myControl != null && myControl is Button)
            {
                Button button = (Button)myControl;
                if (button.DialogResult == DialogResult.Cancel)
                    return true;
            }
            return false;
        }

        private void tbAddress_Validating(object sender, CancelEventArgs e)
        {
            // Returning without setting e.Cancel lets focus move to the Cancel button even with
            // invalid text in the box.
            if (FocusOnCancelButton())
                return;
            
            string text = tbAddress.Text;
            // The format check runs first, so IsUnique only ever parses well-formed text.
            if(!IsValid(text))
            {
                // Cancelling keeps focus in tbAddress until the address is both valid and unique.
                e.Cancel = true;
                ShowMessage(StringResources.LoadString("{38882533-31D0-41fb-A456-DD9E8D59302D}"));
                return;
            }
            if(!IsUnique(text))
            {
                e.Cancel = true;
                ShowMessage(StringResources.LoadString("{05A6B8F0-8CAF-4cff-8C4C-2EB146582C00}"));
            }
        }

        

        private bool IsUnique(string address)
        {
            // Writes the candidate into the device for the duration of the check, then restores
            // the value from the Address property. The return value of
            // SaveOuterDeviceSettings(false) is taken as the uniqueness result.
            outerDevice.PhysicalAddress = (UInt16)ConvertToInt32(address);
            bool check = Project.HostApplication.SaveOuterDeviceSettings(false);
            outerDevice.PhysicalAddress = Address;
            return check;
        }

        private void ShowMessage(string msg)
        {
            // Both warnings share this caption.
            string caption = StringResources.LoadString("{D2147142-586C-499f-9C55-A9C01A1B6F85}");
            MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // Selects the whole entry so the user can retype it at once.
            tbAddress.Select(0,tbAddress.Text.Length);
        }


        /// <summary>
        /// Splits a 16-bit address into area (bits 12-15), line (bits 8-11) and device (bits 0-7),
        /// e.g. 0x1203 = 4611 gives "1.2.3". Bits above 15 are dropped.
        /// </summary>
        public string ConvertToString(int address)
        {
            byte device = (byte)(address & 0x00FF);
            byte line = (byte)((address >> 8) & 0x000F);
            // Four bits allow an area up to 15, so 0xFFFF gives "15.15.255", which IsValid would
            // reject.
            byte area = (byte)((address >> 12) & 0x000F);
            return String.Format("{0}.{1}.{2}", area, line, device);
        }
        /// <summary>
        /// Inverse of ConvertToString: "1.2.3" gives 1*4096 + 2*256 + 3 = 4611. Missing parts count
        /// as 0. More than three parts throw IndexOutOfRangeException, and a part outside 0-255
        /// throws from Byte.Parse.
        /// </summary>
        public int ConvertToInt32(string address)
        {
            char[] delimiter = new char[] { '.' };
            string[] addressAsString = address.Split(delimiter);
            // Parts that are absent stay 0, so "1.2" gives 1*4096 + 2*256 = 4608.
            byte[] addressAsByte = new byte[3];

            for (int i = 0; i < addressAsString.Length; i++)
            {
                addressAsByte[i] = Byte.Parse(addressAsString[i],
                             System.Globalization.NumberStyles.AllowLeadingWhite |
                             System.Globalization.NumberStyles.AllowTrailingWhite);
            }
            // For text accepted by IsValid the largest result is 7.15.254 = 28672 + 3840 + 254 =
            // 32766, so the casts to ushort in btnOK_Click and IsUnique keep the value.
            return addressAsByte[0] * 4096 + addressAsByte[1] * 256 + addressAsByte[2];

        }

        public bool IsValid(string address)
        {
            // Null or empty text is rejected before Split is called.
            if (address == null || address.Length == 0)
                return false;

            char[] delimiter = new char[] { '.' };
            string[] parts = address.Split(delimiter);
            if (parts.Length != 3)
                return false;

            try
            {
                byte[] values = new byte[3];
                for (int i = 0; i < parts.Length; i++)
                {
                    values[i] = Byte.Parse(parts[i],
                                 System.Globalization.NumberStyles.AllowLeadingWhite |
                                 System.Globalization.NumberStyles.AllowTrailingWhite);

                }
                if (values[0] > 7 || values[0] < 1
                    || values[1] > 15 || values[1] < 0
                    || values[0] == 7 && values[1] == 15 && values[2] == 255)
                    return false;
                else
                    return true;
            }
            catch (Exception)
            {
                // Any parse failure, such as a part above 255, an empty part in "1..3" or a
                // letter, ends here as invalid instead of throwing.
                return false;
            }

        }
    }
}
