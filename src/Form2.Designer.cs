namespace Quick_Shifter_Settingtool
{
    using System.Windows.Forms;

    public partial class Form2 : Form
    {
        private void InitializeComponent()
        {
            KMhz_textBox = new System.Windows.Forms.TextBox();
            OK_button = new System.Windows.Forms.Button();
            Cancel_button = new System.Windows.Forms.Button();
            SuspendLayout();
            //
            // KMhz_textBox
            //
            KMhz_textBox.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            KMhz_textBox.Location = new System.Drawing.Point(16, 16);
            KMhz_textBox.Name = "KMhz_textBox";
            KMhz_textBox.Size = new System.Drawing.Size(248, 32);
            KMhz_textBox.TabIndex = 0;
            //
            // OK_button
            //
            OK_button.DialogResult = System.Windows.Forms.DialogResult.OK;
            OK_button.Location = new System.Drawing.Point(16, 60);
            OK_button.Name = "OK_button";
            OK_button.Size = new System.Drawing.Size(120, 35);
            OK_button.TabIndex = 1;
            OK_button.Text = "OK";
            OK_button.UseVisualStyleBackColor = true;
            //
            // Cancel_button
            //
            Cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Cancel_button.Location = new System.Drawing.Point(144, 60);
            Cancel_button.Name = "Cancel_button";
            Cancel_button.Size = new System.Drawing.Size(120, 35);
            Cancel_button.TabIndex = 2;
            Cancel_button.Text = "Cancel";
            Cancel_button.UseVisualStyleBackColor = true;
            //
            // Form2
            //
            AcceptButton = OK_button;
            CancelButton = Cancel_button;
            ClientSize = new System.Drawing.Size(280, 110);
            Controls.Add(KMhz_textBox);
            Controls.Add(OK_button);
            Controls.Add(Cancel_button);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Form2";
            Text = "Speed rate";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
