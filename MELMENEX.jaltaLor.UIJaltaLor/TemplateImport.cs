/*
 * A fixed-size dialog that asks whether a template import should include addresses. Two labels
 * explain the options, two radio buttons make the choice, and OK and Cancel close the form with
 * the matching DialogResult. On Load the designer placeholder texts are replaced with localized
 * strings and the option without addresses is preselected. Callers read ImportWithAddress after
 * the dialog closes. Because the texts come from StringResources, its root name and assembly must
 * be set before the form is shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MELMENEX.jaltaLor.UIJaltaLor
{
    public class TemplateImport : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelImportWithoutAddress;
        private System.Windows.Forms.Label labelImportWithAddress;
        private System.Windows.Forms.RadioButton radioBtnWithoutAddress;
        private System.Windows.Forms.RadioButton radioBtnWithAddress;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Initialisierung

        /// <summary>
        /// Initialize form.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelImportWithoutAddress = new System.Windows.Forms.Label();
            this.labelImportWithAddress = new System.Windows.Forms.Label();
            this.radioBtnWithoutAddress = new System.Windows.Forms.RadioButton();
            this.radioBtnWithAddress = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelImportWithoutAddress
            // 
            this.labelImportWithoutAddress.Location = new System.Drawing.Point(13, 13);
            this.labelImportWithoutAddress.Name = "labelImportWithoutAddress";
            this.labelImportWithoutAddress.Size = new System.Drawing.Size(411, 65);
            this.labelImportWithoutAddress.TabIndex = 0;
            this.labelImportWithoutAddress.Text = "label1";
            // 
            // labelImportWithAddress
            // 
            this.labelImportWithAddress.Location = new System.Drawing.Point(12, 87);
            this.labelImportWithAddress.Name = "labelImportWithAddress";
            this.labelImportWithAddress.Size = new System.Drawing.Size(411, 110);
            this.labelImportWithAddress.TabIndex = 1;
            this.labelImportWithAddress.Text = "label1";
            // 
            // radioBtnWithoutAddress
            // 
            this.radioBtnWithoutAddress.AutoSize = true;
            this.radioBtnWithoutAddress.Location = new System.Drawing.Point(16, 204);
            this.radioBtnWithoutAddress.Name = "radioBtnWithoutAddress";
            this.radioBtnWithoutAddress.Size = new System.Drawing.Size(85, 17);
            this.radioBtnWithoutAddress.TabIndex = 2;
            this.radioBtnWithoutAddress.TabStop = true;
            this.radioBtnWithoutAddress.Text = "radioButton1";
            this.radioBtnWithoutAddress.UseVisualStyleBackColor = true;
            // 
            // radioBtnWithAddress
            // 
            this.radioBtnWithAddress.AutoSize = true;
            this.radioBtnWithAddress.Location = new System.Drawing.Point(16, 227);
            this.radioBtnWithAddress.Name = "radioBtnWithAddress";
            this.radioBtnWithAddress.Size = new System.Drawing.Size(85, 17);
            this.radioBtnWithAddress.TabIndex = 3;
            this.radioBtnWithAddress.TabStop = true;
            this.radioBtnWithAddress.Text = "radioButton2";
            this.radioBtnWithAddress.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(108, 262);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(245, 262);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Abbrechen";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // TemplateImport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(423, 297);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.radioBtnWithAddress);
            this.Controls.Add(this.radioBtnWithoutAddress);
            this.Controls.Add(this.labelImportWithAddress);
            this.Controls.Add(this.labelImportWithoutAddress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "TemplateImport";
            this.Text = "Vorlage Importieren";
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Konstruktoren

        public TemplateImport()
        {
            InitializeComponent();
        }

        #endregion

        #region private Members

        /// <summary>
        /// This runs from the Load handler rather than the constructor, so a resource failure
        /// surfaces when the form is shown, not when it is created.
        /// </summary>
        private void LocalizeStrings()
        {
            this.btnOK.Text = StringResources.LoadString("{C3032C9D-5C20-4219-B7F9-5556744AF19C}");
            this.btnCancel.Text = StringResources.LoadString("{9262E376-B458-490a-82A3-DF44A286BDAF}");
            this.Text = StringResources.LoadString("{FDC4F2BD-A5D5-44f5-9C27-6181A110F811}");
            this.radioBtnWithoutAddress.Text = StringResources.LoadString("{D6104928-46EF-4eac-81E6-E28F72D6BEB2}");
            this.radioBtnWithAddress.Text = StringResources.LoadString("{A9F8305F-9CA0-4ce4-BCF5-E9D11FAAE464}");
            this.labelImportWithoutAddress.Text = StringResources.LoadString("{09EF9E70-1087-4790-8057-19C84419C28D}");
            this.labelImportWithAddress.Text = StringResources.LoadString("{C3408A43-B1DC-4881-B809-CF89751B88EA}");
        }
        #endregion

        #region Event Handler

        private void OnLoad(object sender, System.EventArgs e)
        {
            LocalizeStrings();
            // Preselecting this option means ImportWithAddress is false unless the user picks the
            // other button.
            this.radioBtnWithoutAddress.Checked = true;
        }
     
        #endregion

        #region Properties


        /// <summary>
        /// This reads the radio state whether OK or Cancel closed the dialog.
        /// </summary>
        public bool ImportWithAddress
        {
            get { return radioBtnWithAddress.Checked; }
        }  
        
        #endregion




    }
}
