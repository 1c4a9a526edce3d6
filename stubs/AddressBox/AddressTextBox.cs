// Stand-in for the AddressBox library (not to be had): plain text boxes for an IPv4 address and a MAC
// address, as MainForm's board panel uses them.
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace AddressBox
{
    public class AddressTextBox : UserControl
    {
        private readonly TextBox textBox = new TextBox { BorderStyle = BorderStyle.None, Dock = DockStyle.Fill };

        public AddressTextBox()
        {
            this.Controls.Add(this.textBox);
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return this.textBox.Text; }
            set { this.textBox.Text = value; }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            return new Size(this.Width, this.textBox.PreferredHeight + this.Height - this.ClientSize.Height);
        }
    }

    public class IPv4AddressTextBox : AddressTextBox
    {
        public IPAddress IPAddress
        {
            get
            {
                IPAddress address;
                return IPAddress.TryParse(this.Text, out address) ? address : null;
            }
            set
            {
                this.Text = value == null ? string.Empty : value.ToString();
            }
        }
    }

    public class MACAddressTextBox : AddressTextBox
    {
        public bool IsColonSeperator { get; set; }

        public override string Text
        {
            get { return this.IsColonSeperator ? base.Text.Replace('-', ':') : base.Text.Replace(':', '-'); }
            set { base.Text = value; }
        }
    }
}
