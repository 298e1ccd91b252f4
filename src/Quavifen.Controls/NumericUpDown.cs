/*
 * A WPF user control that holds an integer within an inclusive minimum and maximum, edited either
 * by typing into the tbValue text box or by clicking the sbUpDown scroll bar. The value field
 * holds the number and the textBoxValue property mirrors it into the text box. Each path that
 * changes one writes the other: typed text is parsed and clamped, spin clicks step by the
 * increment and clamp, and the property setters update both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Quavifen.Controls
{
    /// <summary>
    /// Interaction logic for NumericUpDown.xaml
    /// </summary>
    public partial class NumericUpDown : UserControl
    {       
        #region Events

        /// <summary>
        /// Raised only from tbValue_TextChanged, after text is accepted or clamped and when empty
        /// text resets to the minimum, but not when unparsable text is rejected.
        /// </summary>
        public event EventHandler ValueChanged;
        

        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of <see cref="NumericUpDown"/>
        /// </summary>
        public NumericUpDown()
        {
            // Must run before the assignments below, because writing textBoxValue sets
            // tbValue.Text.
            InitializeComponent();
            this.minimum = 0;
            this.maximum = 100;
            this.value = 0;
            this.textBoxValue = 0;
            this.increment = 5;
        }

        #endregion

        #region Methods
       
        /// <summary>
        /// Text in range becomes the value; out-of-range text is clamped and rewritten, e.g. with
        /// maximum 100, typing 150 leaves value and text at 100.
        /// </summary>
        private void tbValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            Int32 tempValue;
            if (tbValue.Text.Length > 0)
            {
                try
                {
                    // Convert.ToInt32 throws on non-numeric or overflowing text; the catch then
                    // puts back the text of the last accepted value and skips ValueChanged.
                    tempValue = Convert.ToInt32(tbValue.Text);
                    if (tempValue <= this.maximum && tempValue >= this.minimum)
                    {
                        this.value = tempValue;
                    }
                    else
                    {
                        if (tempValue > this.maximum)
                        {
                            this.value = this.maximum;
                            this.textBoxValue = this.maximum;
                        }
                        else
                        {
                            this.value = this.minimum;
                            this.textBoxValue = this.minimum;
                        }
                    }
                    if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
                }
                catch
                {
                    this.textBoxValue = this.value;
                }
            }
            else
            {
                // Empty text, e.g. after deleting every digit, is treated as the minimum and
                // written back so the box is never left blank.
                this.value = this.minimum;
                this.textBoxValue = this.minimum;
                if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The scroll bar acts as a three-state spinner: 0 steps up, 2 steps down, and 1 is the
        /// resting position. Each step is clamped to the bounds, e.g. value 98, increment 5,
        /// maximum 100 gives 100 rather than 103.
        /// </summary>
        private void sbUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sbUpDown.Value == 0)
            {
                if (this.value + this.increment <= this.maximum)
                {
                    this.value += this.increment;
                    this.textBoxValue = this.value;
                }
                else
                {
                    this.value = this.maximum;
                    this.textBoxValue = this.maximum;
                }
            }
            else
            {
                if (sbUpDown.Value == 2)
                {
                    if (this.value - this.increment >= this.minimum)
                    {
                        this.value -= this.increment;
                        this.textBoxValue = this.value;
                    }
                    else
                    {
                        this.value = this.minimum;
                        this.textBoxValue = this.minimum;
                    }
                }
            }
            // Resetting to 1 lets the next click in either direction register as a change; a call
            // that sees 1 matches neither branch and changes nothing.
            sbUpDown.Value = 1;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value representing the minimum of the control.
        /// </summary>
        public Int32 MinValue
        {
            get
            {
                return this.minimum;
            }
            // Compares against the number parsed from the text box, not the value field. It raises
            // both only when they fall below the new minimum, e.g. 3 becomes 10 when MinValue is
            // set to 10.
            set
            {
                this.minimum = value;
                if (this.textBoxValue < this.minimum)
                {
                    this.textBoxValue = this.minimum;
                    this.value = this.minimum;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value representing the maximum of the control.
        /// </summary>
        public Int32 MaxValue
        {
            get
            {
                return this.maximum;
            }
            // Lowers the text and value to the new maximum when the parsed text exceeds it.
            set
            {
                this.maximum = value;
                if (this.textBoxValue > this.maximum)
                {
                    this.textBoxValue = this.maximum;
                    this.value = this.maximum;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value representing the value of the control.
        /// </summary>
        public Int32 Value
        {
            get
            {
                return this.value;
            }
            set
            {
                // Out-of-range input throws ArgumentOutOfRangeException and leaves the value and
                // text unchanged.
                if (value >= this.minimum && value <= this.maximum)
                {
                    this.value = value;
                    this.textBoxValue = value;
                }
                else
                    throw new ArgumentOutOfRangeException("Value", "Value is not in available range");
            }
        }

        /// <summary>
        /// Gets or sets a value representing the incrementation of the value
        /// </summary>
        public Int32 Increment
        {
            get
            {
                return this.increment;
            }
            set
            {
                this.increment = value;
            }
        }

        /// <summary>
        /// Gets or sets text of the related textbox, the value is only set if it is valid (conversion, etc)
        /// </summary>
        private Int32 textBoxValue
        {
            // Parses the current text, so empty or non-numeric text throws.
            get
            {
                return Convert.ToInt32(this.tbValue.Text);
            }
            set
            {
                // Exceptions from writing the text are swallowed, so a failed write leaves the old
                // text in place.
                try
                {
                    this.tbValue.Text = value.ToString();
                }
                catch { }
            }
        }

        #endregion

        #region Members

        private Int32 minimum;
        private Int32 maximum;
        private Int32 value;
        private Int32 increment;

        #endregion

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Scales the text with the control, e.g. a height of 30 gives font size 15.
            this.FontSize = this.ActualHeight / 2;
        }
    }
}
