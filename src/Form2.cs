using System.Windows.Forms;

namespace Quick_Shifter_Settingtool {
	/// <summary>
	/// スピードレート編集ウインドウ: shows the speed rate handed in and lets it be edited.
	/// </summary>
	public partial class Form2 : Form {
		TextBox KMhz_textBox;
		Button OK_button;
		Button Cancel_button;

		public Form2(int kmhz) {
			InitializeComponent();
			KMhz_textBox.Text = kmhz.ToString();
		}

		/// <summary>
		/// The edited speed rate, read once the dialog has closed with OK.
		/// </summary>
		public string KMhz_form2 {
			get { return KMhz_textBox.Text; }
		}
	}
}
