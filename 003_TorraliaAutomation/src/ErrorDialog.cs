/*
 * Shows a fixed-size dialog for a km3Exception. The constructor joins the inner message, source
 * tag, parameter info and location into one multiline text and keeps the inner exception's
 * HelpLink. The buttons open that link, copy the text or close the dialog with OK.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;

namespace Torralia.Automation
{
    internal class ErrorDialog : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button btnMoreInfo;
        private TextBox txtInfo;
        private Button btnOkay;
        private Button btnCopy;

        private string url;

        public ErrorDialog(km3Exception e)
        {
            InitializeComponent();

            txtInfo.Text = "Error: " + e.InnerException.Message + Environment.NewLine + Environment.NewLine;

            // A TagIndex of -1 marks an exception built from a tag string, so a name is looked up
            // only for a real index.
            if (e.TagIndex != -1)
                txtInfo.Text += "Source:  " + KaraokeMaker.Tags[e.TagIndex].Name + Environment.NewLine;
            else
                txtInfo.Text += "Source:  " + e.Tag + Environment.NewLine;

            // Param 0 means no single parameter is blamed; then the whole Params text is shown,
            // and nothing at all when it is empty.
            if (e.Param != 0)
                txtInfo.Text += "Info: The " + PNum.ToOrdinalNumber(e.Param) + " parameter in '[...," + e.Params + "]' was linked to this error." + Environment.NewLine + Environment.NewLine;
            else if (e.Params != string.Empty)
                txtInfo.Text += "Info: " + e.Params + Environment.NewLine + Environment.NewLine;

            txtInfo.Text += "Location: " + e.Location;

            url = e.InnerException.HelpLink;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnMoreInfo = new Button();
            this.txtInfo = new TextBox();
            this.btnOkay = new Button();
            this.btnCopy = new Button();
            this.SuspendLayout();
            // 
            // btnMoreInfo
            // 
            this.btnMoreInfo.Location = new Point(0, 174);
            this.btnMoreInfo.Name = "btnMoreInfo";
            this.btnMoreInfo.Size = new Size(85, 24);
            this.btnMoreInfo.TabIndex = 0;
            this.btnMoreInfo.Text = "More Info";
            this.btnMoreInfo.UseVisualStyleBackColor = true;
            this.btnMoreInfo.Click += new EventHandler(this.btnMoreInfo_Click);
            // 
            // txtInfo
            // 
            this.txtInfo.Location = new Point(0, 0);
            this.txtInfo.Multiline = true;
            this.txtInfo.Name = "txtInfo";
            this.txtInfo.Size = new Size(400, 171);
            this.txtInfo.TabIndex = 1;
            // 
            // btnOkay
            // 
            this.btnOkay.Location = new Point(315, 174);
            this.btnOkay.Name = "btnOkay";
            this.btnOkay.Size = new Size(85, 24);
            this.btnOkay.TabIndex = 2;
            this.btnOkay.Text = "Okay";
            this.btnOkay.UseVisualStyleBackColor = true;
            this.btnOkay.Click += new EventHandler(this.btnOkay_Click);
            // 
            // btnCopy
            // 
            this.btnCopy.Location = new Point(91, 174);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new Size(111, 24);
            this.btnCopy.TabIndex = 3;
            this.btnCopy.Text = "Copy To Clipboard";
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new EventHandler(this.btnCopy_Click);
            // 
            // ErrorDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(401, 199);
            this.Controls.Add(this.btnCopy);
            this.Controls.Add(this.btnOkay);
            this.Controls.Add(this.txtInfo);
            this.Controls.Add(this.btnMoreInfo);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorDialog";
            this.Text = "An error has occurred while generating your karaoke!";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnMoreInfo_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(url))
                Process.Start(url);
        }

        private void btnOkay_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a form shown with ShowDialog closes it and returns OK to the
            // caller.
            this.DialogResult = DialogResult.OK;
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(this.txtInfo.Text);
        }
    }
}
