using System.Windows.Forms;

namespace MELMENEX.jaltaLor.UIControls
{
    partial class AddChangeActionDlg : Form
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.roomNameLabel = new System.Windows.Forms.Label();
            this.numberLabel = new System.Windows.Forms.Label();
            this.actionNameLabel = new System.Windows.Forms.Label();
            this.functionLabel = new System.Windows.Forms.Label();
            this.eibTypeLabel = new System.Windows.Forms.Label();
            this.OKButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.roomComboBox = new System.Windows.Forms.ComboBox();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.functionComboBox = new System.Windows.Forms.ComboBox();
            this.eibTypeComboBox = new System.Windows.Forms.ComboBox();
            this.intervalLabel = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.countLabel = new System.Windows.Forms.Label();
            this.countNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.acceptDefaultNamesCheckBox = new System.Windows.Forms.CheckBox();
            this.numberTextBox = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.countNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // roomNameLabel
            // 
            this.roomNameLabel.AutoSize = true;
            this.roomNameLabel.Location = new System.Drawing.Point(23, 21);
            this.roomNameLabel.Name = "roomNameLabel";
            this.roomNameLabel.Size = new System.Drawing.Size(35, 13);
            this.roomNameLabel.TabIndex = 0;
            this.roomNameLabel.Text = "Room";
            // 
            // numberLabel
            // 
            this.numberLabel.AutoSize = true;
            this.numberLabel.Location = new System.Drawing.Point(23, 47);
            this.numberLabel.Name = "numberLabel";
            this.numberLabel.Size = new System.Drawing.Size(44, 13);
            this.numberLabel.TabIndex = 1;
            this.numberLabel.Text = "Number";
            // 
            // actionNameLabel
            // 
            this.actionNameLabel.AutoSize = true;
            this.actionNameLabel.Location = new System.Drawing.Point(23, 74);
            this.actionNameLabel.Name = "actionNameLabel";
            this.actionNameLabel.Size = new System.Drawing.Size(37, 13);
            this.actionNameLabel.TabIndex = 2;
            this.actionNameLabel.Text = "Action";
            // 
            // functionLabel
            // 
            this.functionLabel.AutoSize = true;
            this.functionLabel.Location = new System.Drawing.Point(23, 100);
            this.functionLabel.Name = "functionLabel";
            this.functionLabel.Size = new System.Drawing.Size(48, 13);
            this.functionLabel.TabIndex = 3;
            this.functionLabel.Text = "Function";
            // 
            // eibTypeLabel
            // 
            this.eibTypeLabel.AutoSize = true;
            this.eibTypeLabel.Location = new System.Drawing.Point(23, 127);
            this.eibTypeLabel.Name = "eibTypeLabel";
            this.eibTypeLabel.Size = new System.Drawing.Size(47, 13);
            this.eibTypeLabel.TabIndex = 4;
            this.eibTypeLabel.Text = "EIB-type";
            // 
            // OKButton
            // 
            this.OKButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.OKButton.Location = new System.Drawing.Point(302, 219);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 5;
            this.OKButton.Text = "OK";
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(26, 219);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // roomComboBox
            // 
            this.roomComboBox.FormattingEnabled = true;
            this.roomComboBox.Location = new System.Drawing.Point(92, 18);
            this.roomComboBox.Name = "roomComboBox";
            this.roomComboBox.Size = new System.Drawing.Size(285, 21);
            this.roomComboBox.TabIndex = 7;
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new System.Drawing.Point(93, 71);
            this.nameTextBox.MaxLength = 256;
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(284, 20);
            this.nameTextBox.TabIndex = 9;
            // 
            // functionComboBox
            // 
            this.functionComboBox.FormattingEnabled = true;
            this.functionComboBox.Location = new System.Drawing.Point(93, 97);
            this.functionComboBox.Name = "functionComboBox";
            this.functionComboBox.Size = new System.Drawing.Size(284, 21);
            this.functionComboBox.TabIndex = 10;
            // 
            // eibTypeComboBox
            // 
            this.eibTypeComboBox.FormattingEnabled = true;
            this.eibTypeComboBox.Location = new System.Drawing.Point(93, 124);
            this.eibTypeComboBox.Name = "eibTypeComboBox";
            this.eibTypeComboBox.Size = new System.Drawing.Size(284, 21);
            this.eibTypeComboBox.TabIndex = 11;
            // 
            // intervalLabel
            // 
            this.intervalLabel.AutoSize = true;
            this.intervalLabel.Location = new System.Drawing.Point(191, 47);
            this.intervalLabel.Name = "intervalLabel";
            this.intervalLabel.Size = new System.Drawing.Size(80, 13);
            this.intervalLabel.TabIndex = 12;
            this.intervalLabel.Text = "[0/1...15/2047]";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // countLabel
            // 
            this.countLabel.AutoSize = true;
            this.countLabel.Location = new System.Drawing.Point(23, 153);
            this.countLabel.Name = "countLabel";
            this.countLabel.Size = new System.Drawing.Size(35, 13);
            this.countLabel.TabIndex = 13;
            this.countLabel.Text = "Count";
            // 
            // countNumericUpDown
            // 
            this.countNumericUpDown.Location = new System.Drawing.Point(93, 151);
            this.countNumericUpDown.Name = "countNumericUpDown";
            this.countNumericUpDown.Size = new System.Drawing.Size(92, 20);
            this.countNumericUpDown.TabIndex = 14;
            // 
            // acceptDefaultNamesCheckBox
            // 
            this.acceptDefaultNamesCheckBox.AutoSize = true;
            this.acceptDefaultNamesCheckBox.Location = new System.Drawing.Point(26, 181);
            this.acceptDefaultNamesCheckBox.Name = "acceptDefaultNamesCheckBox";
            this.acceptDefaultNamesCheckBox.Size = new System.Drawing.Size(155, 17);
            this.acceptDefaultNamesCheckBox.TabIndex = 15;
            this.acceptDefaultNamesCheckBox.Text = "Accept name for all Actions";
            this.acceptDefaultNamesCheckBox.UseVisualStyleBackColor = true;
            // 
            // numberTextBox
            // 
            this.numberTextBox.Location = new System.Drawing.Point(93, 45);
            this.numberTextBox.Name = "numberTextBox";
            this.numberTextBox.Size = new System.Drawing.Size(92, 20);
            this.numberTextBox.TabIndex = 16;
            this.numberTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.numberTextBox_Validating);
            // 
            // AddChangeActionDlg
            // 
            this.AcceptButton = this.OKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(417, 254);
            this.Controls.Add(this.numberTextBox);
            this.Controls.Add(this.acceptDefaultNamesCheckBox);
            this.Controls.Add(this.countNumericUpDown);
            this.Controls.Add(this.countLabel);
            this.Controls.Add(this.intervalLabel);
            this.Controls.Add(this.eibTypeComboBox);
            this.Controls.Add(this.functionComboBox);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.roomComboBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.eibTypeLabel);
            this.Controls.Add(this.functionLabel);
            this.Controls.Add(this.actionNameLabel);
            this.Controls.Add(this.numberLabel);
            this.Controls.Add(this.roomNameLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddChangeActionDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add/Change action";
            this.Load += new System.EventHandler(this.OnLoad);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.countNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label roomNameLabel;
        private System.Windows.Forms.Label numberLabel;
        private System.Windows.Forms.Label actionNameLabel;
        private System.Windows.Forms.Label functionLabel;
        private System.Windows.Forms.Label eibTypeLabel;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.ComboBox roomComboBox;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.ComboBox functionComboBox;
        private System.Windows.Forms.ComboBox eibTypeComboBox;
        private System.Windows.Forms.Label intervalLabel;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Label countLabel;
        private System.Windows.Forms.NumericUpDown countNumericUpDown;
        private System.Windows.Forms.CheckBox acceptDefaultNamesCheckBox;
        private System.Windows.Forms.TextBox numberTextBox;
    }
}
