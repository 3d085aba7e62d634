/*
 * Shows the purchase text and checks a registration code the user types in. The constructor builds
 * the XAML controls and then fills the description block. The register handler trims both inputs,
 * asks TUPRegCode for the expected code for the fixed program name and the user name, and compares
 * it with the typed code. On a match it disables the register button, shows a thank-you line and
 * calls TUPRegCode.DoRegistration; otherwise it shows a resource message.
 */
using System;
using System.Windows;

using System.Diagnostics; //Process Start

namespace XpsToImage
{
    public partial class WindowRegister : System.Windows.Window
    {
        private string BuyReg = "The price is $14.99 US dollars. You can pay for it with your \r\n" +
            "credit card via PayPal. You don't have to setup a PayPal account.\r\n" +
            "\r\nNo any credit card or personal information will be kept by \r\n" +
            "http://www.vendor.example or this software.\r\n" +
            "\r\n" +
            "After we receive your payment, we will email you the user name \r\n" +
            "and registration code to register the software. ";

        public WindowRegister()
        {
            // This runs first because textBlockBuyDesc stays unassigned until the XAML is loaded
            // here.
            InitializeComponent();

            textBlockBuyDesc.Text = BuyReg;
        }

        private void Windows_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void NavigateToGarteRio(object sender, EventArgs e)
        {
            Process.Start("http://www.vendor.example");
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonRegister_Click(object sender, RoutedEventArgs e)
        {
            string UserName = this.textBoxUserName.Text.Trim();
            string RegCode = this.textBoxRegisterCode.Text.Trim();

            // If either box is empty after trimming, the click does nothing and shows no message.
            if ((UserName.Length == 0) || (RegCode.Length == 0))
            {
                return;
            }

            // The expected code is built from this text, so changing it changes the valid code for
            // every user name.
            string ProgramName = "XPS To Image";
            // It starts empty, and GenerateRegCode writes the expected code into it through ref.
            string RegCodeGen = "";

            TUPRegCode.GenerateRegCode(ProgramName, UserName, ref RegCodeGen);

            if (RegCode.CompareTo(RegCodeGen) == 0)
            {
                this.buttonRegister.IsEnabled = false;
                this.textBlockThank.Text = "You have registered the software. Thank you!";
                TUPRegCode.DoRegistration();
            }
            else
            {
                MessageBox.Show(ResourceXpsImage.RegCodeNotCorrect);
            }
        }

        private void buttonTest_Click(object sender, RoutedEventArgs e)
        {
            string ProgramName = "XPS To Image";
            string UserName = "Test User";
            string RegCodeGen = "";

            TUPRegCode.GenerateRegCode(ProgramName, UserName, ref RegCodeGen);

            this.textBoxUserName.Text = UserName;
            this.textBoxRegisterCode.Text = RegCodeGen;
        }
    }
}
