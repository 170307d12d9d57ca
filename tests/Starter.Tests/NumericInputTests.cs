/*
 * Drives NumericInput through its protected handlers, called by reflection, and checks the text
 * each one leaves behind. Leave sets Text and raises OnLostFocus, and Accepts raises OnKeyPress
 * and reports whether the key got through. Expected strings are written with comma grouping and
 * dot decimals, and Number turns them into the current culture's separators so the checks hold
 * under any culture.
 */
using Starter.Controls;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Starter.Tests
{
    /// <summary>
    /// NumericInput's rules, through the control's own events (typing, entering and leaving the field)
    /// </summary>
    public class NumericInputTests
    {
        private static readonly NumberFormatInfo Format = CultureInfo.CurrentCulture.NumberFormat;
        private static string Number(string text) => text.Replace(",", "\u0001").Replace(".", Format.NumberDecimalSeparator).Replace("\u0001", Format.NumberGroupSeparator);

        private static void Raise(NumericInput input, string method, System.EventArgs args)
        {
            // The handlers are protected, so they are looked up by name among the non-public
            // instance methods.
            typeof(NumericInput).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(input, new object[] { args });
        }

        private static bool Accepts(NumericInput input, char key)
        {
            var args = new KeyPressEventArgs(key);
            Raise(input, "OnKeyPress", args);
            // The control refuses a key by setting Handled, so an accepted key is one left
            // unhandled.
            return !args.Handled;
        }

        private static string Leave(NumericInput input, string typed)
        {
            input.Text = typed;
            Raise(input, "OnLostFocus", System.EventArgs.Empty);
            return input.Text;
        }

        [Fact]
        public void LeavingTheFieldFormatsThousandsDecimalsAndTheMaximum()
        {
            var input = new NumericInput { CasasDecimais = 2, ValorMaximo = 999999 };
            // Extra decimals are cut, not rounded: 12345.678 with two places gives 12,345.67.
            // 1234567 is above ValorMaximo and becomes 999,999.00, and .5 gets its leading zero.
            Assert.Equal(Number("12,345.67"), Leave(input, Number("12345.678")));
            Assert.Equal(Number("999,999.00"), Leave(input, "1234567"));
            Assert.Equal(Number("0.50"), Leave(input, Number(".5")));

            input.CasasDecimais = 0;
            Assert.Equal(Number("1,234"), Leave(input, Number("1234.9")));
            // Entering removes the group separators again, leaving 1234 to edit.
            Raise(input, "OnEnter", System.EventArgs.Empty);
            Assert.Equal("1234", input.Text);
        }

        [Fact]
        public void EnterClickKeysAndLeavingReachTheSubscribers()
        {
            var input = new NumericInput { CasasDecimais = 2, ValorMaximo = 99999 };
            var raised = new System.Collections.Generic.List<string>();
            input.Enter += (s, e) => raised.Add("Enter " + input.Text);
            input.Click += (s, e) => raised.Add("Click");
            input.KeyPress += (s, e) => raised.Add("KeyPress " + e.KeyChar);
            input.LostFocus += (s, e) => raised.Add("LostFocus " + input.Text);

            input.Text = Number("1,234.50");
            Raise(input, "OnEnter", System.EventArgs.Empty);
            Raise(input, "OnClick", System.EventArgs.Empty);
            Accepts(input, '7');
            Raise(input, "OnLostFocus", System.EventArgs.Empty);
            // Subscribers see the plain text on Enter and the formatted text on LostFocus, so the
            // control rewrites Text before it raises each base event.
            Assert.Equal(new[] { "Enter " + Number("1234.50"), "Click", "KeyPress 7", "LostFocus " + Number("1,234.50") }, raised);
        }

        [Fact]
        public void ValueIsReadAndWrittenWithItsSignAndColour()
        {
            var input = new NumericInput { CasasDecimais = 3, AceitaNegativo = true, ValorMaximo = 99999 };
            input.Valor = -1234.5;
            Assert.Equal(Number("-1,234.500"), input.Text);
            Assert.Equal(-1234.5, input.Valor);
            // A negative value turns the text red, and a positive one brings back CorPositivo.
            Assert.Equal(Color.Red, input.ForeColor);

            input.Valor = 42;
            Assert.Equal(input.CorPositivo, input.ForeColor);
        }

        [Fact]
        public void TypingKeepsDigitsOneSeparatorAndTogglesTheSign()
        {
            var input = new NumericInput { CasasDecimais = 2, AceitaNegativo = true, ValorMaximo = 99999 };
            input.Text = "12";
            Assert.True(Accepts(input, '7'));
            Assert.False(Accepts(input, 'a'));
            Assert.True(Accepts(input, '\b'));
            Assert.All(new[] { '\u0001', '\u0003', '\u0016', '\u0018' }, key => Assert.True(Accepts(input, key))); // Ctrl+A, C, V, X
            Assert.True(Accepts(input, Format.NumberDecimalSeparator[0]));
            input.Text = Number("12.5");
            Assert.False(Accepts(input, Format.NumberDecimalSeparator[0]));

            // The minus key is consumed, yet it flips the sign already in the text and the colour.
            // A second press takes the sign off.
            Assert.False(Accepts(input, '-'));
            Assert.Equal(Number("-12.5"), input.Text);
            Assert.Equal(Color.Red, input.ForeColor);
            Accepts(input, '-');
            Assert.Equal(Number("12.5"), input.Text);

            var integer = new NumericInput { ValorMaximo = 999 };
            integer.Text = "12";
            // Without CasasDecimais set the separator is refused, and without AceitaNegativo the
            // minus key leaves the text as it was.
            Assert.False(Accepts(integer, Format.NumberDecimalSeparator[0]));
            Accepts(integer, '-');
            Assert.Equal("12", integer.Text);
            integer.Text = "999";
            // The digit would make 9991, which is above ValorMaximo 999, so it is refused while
            // typing.
            Assert.False(Accepts(integer, '1'));
        }
    }
}
