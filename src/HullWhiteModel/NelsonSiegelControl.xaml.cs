/*
 * Edits the four parameters of a Nelson-Siegel configuration through text boxes. Assigning
 * Configuration writes its values into the boxes, which fires the TextChanged handlers. Each
 * handler parses its box, copies a successful result into the configuration object and records a
 * per-field success flag. CheckValidity combines the four flags and raises ValidityChanged only
 * when the combined result flips. ClearInputs saves the current texts before blanking them, and
 * RestoreInputs writes them back.
 */
using HullWhiteModel.Configuration;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace HullWhiteModel
{
    /// <summary>
    /// Interaction logic for NelsonSiegelControl.xaml
    /// </summary>
    public partial class NelsonSiegelControl : UserControl
    {
        /// <summary>
        /// Handlers update this object in place, while the Configuration setter swaps in a
        /// different instance.
        /// </summary>
        private NelsonSiegelConfiguration nelson;
        private bool isValid;
        /// <summary>
        /// Each flag is true only while its box's latest text parsed as a double. All start false,
        /// so the control reports invalid until every box has parsed once.
        /// </summary>
        private bool b0, b1, b2, gamma;
        /// <summary>
        /// Holds the four texts in the order Beta0, Beta1, Beta2, Gamma, which RestoreInputs reads
        /// back by index.
        /// </summary>
        private List<String> tempMemory = new List<string>();
        private Action<bool> validityChanged;

        public NelsonSiegelControl()
        {
            InitializeComponent();
            this.nelson = new NelsonSiegelConfiguration();

            tbBeta0.ToolTip = Localization.Beta0Tooltip;
            tbBeta1.ToolTip = Localization.Beta1Tooltip;
            tbBeta2.ToolTip = Localization.Beta2Tooltip;
            tbGamma.ToolTip = Localization.GammaTooltip;
        }

        public NelsonSiegelConfiguration Configuration
        {
            get
            {
                return nelson;
            }
            set
            {
                nelson = value;
                // Setting the box texts triggers the TextChanged handlers, which re-parse the
                // values into the new object and recompute validity.
                UpdateValues();
            }
        }

        public void UpdateValues()
        {
            this.tbBeta0.Text = this.nelson.Beta0.ToString();
            this.tbBeta1.Text = this.nelson.Beta1.ToString();
            this.tbBeta2.Text = this.nelson.Beta2.ToString();
            this.tbGamma.Text = this.nelson.Gamma.ToString();
        }

        public Boolean IsValidConfiguration
        {
            get{
                return isValid;
            }
        }

        private void tbBeta0_TextChanged(object sender, TextChangedEventArgs e)
        {
            double temp;
            // TryParse follows the current culture. On failure the configuration keeps its
            // previous Beta0 and only the flag drops, so typing "abc" leaves the old number in
            // place.
            if(double.TryParse(tbBeta0.Text, out temp)){
                nelson.Beta0 = temp;
                b0 = true;
            } else {
                b0 = false;
            }
            CheckValidity();
        }

        private void CheckValidity()
        {
            bool oldValue = isValid;
            if(b0 && b1 && b2 && gamma){
                isValid = true;
            } else {
                isValid = false;
            }
            // The event fires only on a change of state. A second box failing while the control is
            // already invalid raises nothing.
            if (validityChanged != null && oldValue != isValid) validityChanged(isValid);
        }

        private void tbBeta1_TextChanged(object sender, TextChangedEventArgs e)
        {
            double temp;
            if(double.TryParse(tbBeta1.Text, out temp)){
                nelson.Beta1 = temp;
                b1 = true;
            } else {
                b1 = false;
            }
            CheckValidity();
        }

        private void tbBeta2_TextChanged(object sender, TextChangedEventArgs e)
        {
            double temp;
            if(double.TryParse(tbBeta2.Text, out temp)){
                nelson.Beta2 = temp;
                b2 = true;
            } else {
                b2 = false;
            }
            CheckValidity();
        }

        private void tbGamma_TextChanged(object sender, TextChangedEventArgs e)
        {
            double temp;
            if(double.TryParse(tbGamma.Text, out temp)){
                nelson.Gamma = temp;
                gamma = true;
            } else {
                gamma = false;
            }
            CheckValidity();
        }

        public void ClearInputs()
        {
            // Saving must come before blanking. The empty texts fail to parse and clear every
            // flag, which can raise ValidityChanged(false).
            MemorizeInputs();
            tbBeta0.Text = "";
            tbBeta1.Text = "";
            tbBeta2.Text = "";
            tbGamma.Text = "";
        }

        private void MemorizeInputs()
        {
            tempMemory.Clear();
            tempMemory.Add(tbBeta0.Text);
            tempMemory.Add(tbBeta1.Text);
            tempMemory.Add(tbBeta2.Text);
            tempMemory.Add(tbGamma.Text);
        }

        public void RestoreInputs()
        {
            // This needs an earlier ClearInputs call, because the list is empty until then and
            // index 0 would throw. The restored texts are parsed again by the handlers.
            tbBeta0.Text = tempMemory[0];
            tbBeta1.Text = tempMemory[1];
            tbBeta2.Text = tempMemory[2];
            tbGamma.Text = tempMemory[3];
        }

        public event Action<bool> ValidityChanged
        {
            add
            {
                // CheckValidity invokes this private delegate.
                validityChanged += value;
            }
            remove
            {
                validityChanged -= value;
            }
        }
    }
}
