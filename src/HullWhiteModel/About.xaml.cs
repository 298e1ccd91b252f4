using System;
using System.Windows;

namespace HullWhiteModel
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        /// <summary>
        /// Only the title and program name come from Localization. The remaining lines are fixed
        /// text and read the same in every language.
        /// </summary>
        public About()
        {
            InitializeComponent();
            this.Title = Localization.About;
            tbProgramName.Text = Localization.Company;
            tbCopyright.Text = "Copyright © 2012 BrariFen";
            tbVersion.Text = "Version: 1.0";
            tbContactHeadline.Text = "Contact:";
            tbNote.Text = "If you have questions about the Software, privacy aspects of our products or services or would like to make a complaint, please contact:";
            tbContact.Text = "BrariFen, s. r. o.\nSample Street 1\n000 00 Sample City\nwww.brariFen.example\ninfo@brarifen.example";
        }
    }
}
