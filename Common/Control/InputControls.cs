/*
 * Provides text box subclasses that filter or cap what the user types, plus a slider subclass that
 * adds nothing to the base slider. NumericTextBox rejects a whole typed composition if any
 * character is not a digit or '.', or is a '-' while IsOnlyPlus is set.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// 数値だけを入力できるテキストボックス(数字、'-'、'.')
    /// </summary>
    public class NumericTextBox : TextBox
    {
        /// <summary>正の数だけを入力させるか('-' を受け付けない)</summary>
        public bool IsOnlyPlus { get; set; }

        /// <summary>数値にならない文字の入力を捨てる</summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            foreach (char c in e.Text)
            {
                // '-' passes only while IsOnlyPlus is false; e.g. with IsOnlyPlus true, typing
                // "-5" is dropped whole because of its first character.
                if (!char.IsDigit(c) && c != '.' && (c != '-' || this.IsOnlyPlus))
                {
                    // Marking the event handled keeps the text from reaching the box.
                    e.Handled = true;
                    return;
                }
            }
            base.OnPreviewTextInput(e);
        }
    }

    /// <summary>
    /// カメラに保存できる長さ(32文字)までの文字を入力できるテキストボックス
    /// </summary>
    public class InputLimitationTextBox : TextBox
    {
        /// <summary>
        /// 入力できる長さを 32 文字にして作成する
        /// </summary>
        public InputLimitationTextBox()
        {
            this.MaxLength = 32;
        }
    }

    /// <summary>
    /// ツールのスライダー(範囲は XAML で指定する)
    /// </summary>
    public class Slider : System.Windows.Controls.Slider
    {
    }
}
