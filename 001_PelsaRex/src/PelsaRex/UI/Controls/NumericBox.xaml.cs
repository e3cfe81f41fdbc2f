/*
 * A TextBox that screens typed input in PreviewTextInput, where setting Handled to true suppresses
 * the keystroke. Text that does not parse as an integer is rejected. A digit is accepted only when
 * the resulting text fits the length limit and parses within MinValue..MaxValue. When the box is
 * already at full length, typing overwrites the character at the caret instead.
 */
namespace PelsaRex.UI.Controls;

using System;
using System.Windows.Input;

using System.Windows.Controls;

public partial class NumericBox : TextBox
{
    public NumericBox()
    {
        this.InitializeComponent();
        this.PreviewTextInput += this.NumericBox_PreviewTextInput;
    }

    public int MaxValue { get; set; } = int.MaxValue - 1;

    public int MinValue { get; set; } = int.MinValue + 1;

    private void NumericBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        bool   canEnterText = true;
        string fullText;
        int    checkVal;

        if (int.TryParse(e.Text, out checkVal))
        {
            // With the defaults, MinValue's "-2147483647" is longer than MaxValue's, giving 11.
            // With MinValue 0 and MaxValue 59, the limit is 2.
            int maxLength = Math.Max(this.MaxValue.ToString().Length, this.MinValue.ToString().Length);
            if (this.Text.Length < maxLength || this.SelectionLength > 0)
            {
                // A selection is replaced; when the caret sits after the selection start, it is
                // shifted back by the removed length.
                fullText = this.SelectionLength > 0 
                               ? this.Text.Remove(this.SelectionStart, this.SelectionLength).Insert(this.CaretIndex > this.SelectionStart ? this.CaretIndex - this.SelectionLength : this.CaretIndex, e.Text) 
                               : this.Text.Insert(this.CaretIndex, e.Text);
                if (fullText.Length <= maxLength)
                {
                    if (int.TryParse(fullText, out checkVal))
                    {
                        // canEnterText becomes the Handled value, so false means accept. For
                        // example, "5" plus "9" gives 59, which lies within 0..59, so the
                        // keystroke is accepted.
                        canEnterText = checkVal < this.MinValue || checkVal > this.MaxValue;
                    }
                }
            }
            else
            {
                int exceptIndex;
                // Overwrite mode. With the caret at the end, the typed digit replaces the whole
                // text; otherwise only the character at the caret is replaced. For example, "59"
                // with the caret at 0 and "3" typed becomes "39", with the caret moved to 1.
                if (this.CaretIndex == maxLength)
                {
                    fullText    = e.Text;
                    exceptIndex = 1;
                }
                else
                {
                    fullText = this.Text.Remove(this.CaretIndex, 1).Insert(this.CaretIndex, e.Text);
                    exceptIndex = this.CaretIndex + 1;
                }

                if (int.TryParse(fullText, out checkVal) && checkVal >= this.MinValue && checkVal <= this.MaxValue)
                {
                    this.Text = fullText;
                    this.CaretIndex = exceptIndex;
                    // The text was already written directly, so the original keystroke is
                    // suppressed.
                    canEnterText = true;
                }
            }
        }

        if (!canEnterText && string.IsNullOrEmpty(this.Text + e.Text))
        {
            this.Text = "0";
            e.Handled = false;
        }
        else
            e.Handled = canEnterText;
    }
}
