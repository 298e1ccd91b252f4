/*
 * Edits a SvenssonConfiguration through six text boxes for Beta0 to Beta3, Gamma and Gamma2. Each
 * box's TextChanged handler parses its text as a double, writes a success straight into the shared
 * configuration object and records per-field success in a flag. CheckValidity then combines the
 * six flags and raises ValidityChanged only when the combined result flips. ClearInputs saves the
 * texts before emptying them, so that RestoreInputs can put them back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using HullWhiteModel.Configuration;

namespace HullWhiteModel
{
    /// <summary>
    /// Interaction logic for SvenssonControl.xaml
    /// </summary>
    public partial class SvenssonControl : UserControl
    {
        private SvenssonConfiguration svensson;
        /// <summary>
        /// False until all six per-field flags below are true; only CheckValidity changes it.
        /// </summary>
        private bool isValid;

        /// <summary>
        /// One flag per text box, set by that box's TextChanged handler; it is true when the box's
        /// current text parsed as a double.
        /// </summary>
        private bool b0;
        private bool b1;
        private bool b2;
        private bool b3;
        private bool gamma;
        private bool gamma2;

        public event Action<bool> ValidityChanged;

        /// <summary>
        /// Texts saved by MemorizeInputs in the order Beta0, Beta1, Beta2, Beta3, Gamma, Gamma2,
        /// which RestoreInputs reads back by position.
        /// </summary>
        private List<string> tempMemory = new List<string>();

        public SvenssonControl()
        {
            InitializeComponent();
            svensson = new SvenssonConfiguration();
            tbBeta0.ToolTip = Localization.Beta0Tooltip;
            tbBeta1.ToolTip = Localization.Beta1Tooltip;
            tbBeta2.ToolTip = Localization.Beta2Tooltip;
            tbBeta3.ToolTip = Localization.Beta3Tooltip;
            tbGamma.ToolTip = Localization.GammaTooltip;
            tbGamma2.ToolTip = Localization.Gamma2Tooltip;
        }

        public SvenssonConfiguration Configuration
        {
            get { return svensson; }
            // Replaces the edited object and copies its values into the text boxes; from then on
            // the handlers write into the new object.
            set
            {
                svensson = value;
                UpdateValues();
            }
        }

        public void UpdateValues()
        {
            tbBeta0.Text = svensson.Beta0.ToString();
            tbBeta1.Text = svensson.Beta1.ToString();
            tbBeta2.Text = svensson.Beta2.ToString();
            tbBeta3.Text = svensson.Beta3.ToString();
            tbGamma.Text = svensson.Gamma.ToString();
            tbGamma2.Text = svensson.Gamma2.ToString();
        }

        public bool IsValidConfiguration
        {
            get { return isValid; }
        }

        private void tbBeta0_TextChanged(object sender, TextChangedEventArgs e)
        {
            double newValue;
            // A failed parse, such as an empty box, leaves Beta0 at its last parsed value and only
            // clears the flag. The configuration can therefore still hold old numbers while
            // IsValidConfiguration is false.
            if (double.TryParse(tbBeta0.Text, out newValue))
            {
                svensson.Beta0 = newValue;
                b0 = true;
            }
            else b0 = false;
            CheckValidity();
        }

        private void CheckValidity()
        {
            bool wasValid = isValid;

            if (b0 && b1 && b2 && b3 && gamma && gamma2)
                isValid = true;
            else
                isValid = false;

            // Fires on transitions only. A further valid edit while already valid raises nothing,
            // and the first moment all six boxes parse raises true once.
            if (ValidityChanged != null)
                if (wasValid != isValid)
                    ValidityChanged(isValid);
        }

        private void tbBeta1_TextChanged(object sender, TextChangedEventArgs e)
        {
            double newValue;
            if (double.TryParse(tbBeta1.Text, out newValue))
            {
                svensson.Beta1 = newValue;
                b1 = true;
            }
            else b1 = false;
            CheckValidity();
        }

        private void tbBeta2_TextChanged(object sender, TextChangedEventArgs e)
        {
            double newValue;
            if (double.TryParse(tbBeta2.Text, out newValue))
            {
                svensson.Beta2 = newValue;
                b2 = true;
            }
            else b2 = false;
            CheckValidity();
        }

        private void tbBeta3_TextChanged(object sender, TextChangedEventArgs e)
        {
            double newValue;
            if (double.TryParse(tbBeta3.Text, out newValue))
            {
                svensson.Beta3 = newValue;
                b3 = true;
            }
            else b3 = false;
            CheckValidity();
        }

        private void tbGamma_TextChanged(object sender, TextChangedEventArgs e)
        {
            double newValue;
            if (double.TryParse(tbGamma.Text, out newValue))
            {
                svensson.Gamma = newValue;
                gamma = true;
            }
            else gamma = false;
            CheckValidity();
        }

        private void tbGamma2_TextChanged(object sender, TextChangedEventArgs e)
        {
            double newValue;
            if (double.TryParse(tbGamma2.Text, out newValue))
            {
                svensson.Gamma2 = newValue;
                gamma2 = true;
            }
            else gamma2 = false;
            CheckValidity();
        }

        /// <summary>
        /// Emptying the boxes runs each TextChanged handler and clears every flag, so a valid
        /// control raises ValidityChanged(false) once. The configuration keeps its previous
        /// numbers.
        /// </summary>
        public void ClearInputs()
        {
            MemorizeInputs();
            tbBeta0.Text = "";
            tbBeta1.Text = "";
            tbBeta2.Text = "";
            tbBeta3.Text = "";
            tbGamma.Text = "";
            tbGamma2.Text = "";
        }

        private void MemorizeInputs()
        {
            tempMemory.Clear();
            tempMemory.Add(tbBeta0.Text);
            tempMemory.Add(tbBeta1.Text);
            tempMemory.Add(tbBeta2.Text);
            tempMemory.Add(tbBeta3.Text);
            tempMemory.Add(tbGamma.Text);
            tempMemory.Add(tbGamma2.Text);
        }

        /// <summary>
        /// Needs an earlier ClearInputs; with nothing saved, the list indexer throws
        /// ArgumentOutOfRangeException. Setting the texts reruns the handlers of the boxes that
        /// change, so parsed values flow back into the configuration and validity is recomputed.
        /// </summary>
        public void RestoreInputs()
        {
            tbBeta0.Text = tempMemory[0];
            tbBeta1.Text = tempMemory[1];
            tbBeta2.Text = tempMemory[2];
            tbBeta3.Text = tempMemory[3];
            tbGamma.Text = tempMemory[4];
            tbGamma2.Text = tempMemory[5];
        }
    }
}
