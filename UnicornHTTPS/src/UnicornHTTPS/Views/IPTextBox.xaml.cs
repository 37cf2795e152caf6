/*
 * Edits an IPv4 address as four TextBox segments and keeps them in step with the two-way Address
 * property, a string array with one entry per segment. Key, paste and text-change handlers limit
 * input to digits and a few editing keys, clamp each segment to 0–255, and move focus between
 * segments when a segment fills or the caret crosses its edge. Every accepted edit rebuilds
 * Address from the four texts. An Address set from outside is copied back into the segments under
 * the _addressUpdate flag, so that copy is not re-validated or written back. Leaving a segment
 * through the focus helpers trims its leading zeros.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace UnicornHTTPS.Views
{
    public partial class IPTextBox
    {
        /// <summary>
        /// True only while AddressChanged copies values into the segments; HandleTextChanged checks
        /// it to skip clamping and rebuilding Address for those writes.
        /// </summary>
        private bool _addressUpdate;
        /// <summary>
        /// The four segment boxes in left-to-right order, filled in the constructor; AddressChanged
        /// indexes it by array position and MoveFocusToPreviousSegment uses it to find the box
        /// before the current one.
        /// </summary>
        private readonly List<TextBox> _segments = new List<TextBox>();
        /// <summary>
        /// Two-way by default, so typing in any segment flows back to a bound source as a fresh
        /// four-element array.
        /// </summary>
        public static readonly DependencyProperty AddressProperty =
           DependencyProperty.Register(
               "Address",
               typeof(string[]),
               typeof(IPTextBox),
               new FrameworkPropertyMetadata(
                   null,
                   AddressChanged)
               { BindsTwoWayByDefault = true});

        public IPTextBox()
        {
            InitializeComponent();

            _segments.Add(this.First);
            _segments.Add(this.Second);
            _segments.Add(this.Third);
            _segments.Add(this.Fourth);

        }

        /// <summary>
        /// Copies the new array into the segments by position, element 0 into First and so on; a
        /// null array leaves the segments untouched. Setting _addressUpdate around the loop stops
        /// each Text write from re-running the clamp and writing Address again.
        /// </summary>
        private static void AddressChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var ipTextBox = dependencyObject as IPTextBox;

            if (ipTextBox != null)
            {
                var stringArray = e.NewValue as string[];
                if (stringArray != null)
                {
                    ipTextBox._addressUpdate = true;
                    int i = 0;
                    foreach (var item in stringArray)
                    {
                        ipTextBox._segments[i].Text = item;
                        i++;
                    }
                    ipTextBox._addressUpdate = false;
                }
            }
        }

        public string[] Address
        {
            get { return (string[])GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        //IPアドレス入力用判定
        private void HandlePreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A digit goes in unless the segment already holds three characters with the caret at
            // the end and nothing selected; in that one case the key is marked handled and focus
            // moves to the next segment.
            if (Key.D0 <= e.Key && e.Key <= Key.D9 || Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9) //数字
            {
                e.Handled = ShouldCancelDigitKeyPress();
                HandleDigitPress();
            }
            else if (e.Key == Key.Left)
            {
                // Left is cancelled only at caret 0, where focus instead goes to the end of the
                // previous segment.
                e.Handled = ShouldCancelBackwardKeyPress();
                HandleBackwardKeyPress();
            }
            else if (e.Key == Key.Right)
            {
                // Right is cancelled only at caret 3, but HandleForwardKeyPress moves focus
                // whenever the caret is at the end of the text, so with "12" and the caret at 2
                // focus moves while the key stays unhandled.
                e.Handled = ShouldCancelForwardKeyPress();
                HandleForwardKeyPress();
            }
            else if (e.Key == Key.Back)
            {
                // Backspace is never marked handled; at caret 0 with no selection it only moves
                // focus to the previous segment.
                HandleBackspaceKeyPress();
            }
            else if (e.Key == Key.OemPeriod)
            {
                // The period itself is never entered; it acts as a separator that jumps to the
                // next segment when the current one is non-empty and the caret is at its end.
                e.Handled = true;
                HandlePeriodKeyPress();
            }
            else if (e.Key == Key.Tab && (e.KeyboardDevice.Modifiers & ModifierKeys.Shift) != 0)
            {
                // Shift+Tab and Tab are always marked handled here, so focus cycles only within
                // the four segments: from First or Fourth the move helpers leave focus where it
                // is.
                var focusedElement = FocusManager.GetFocusedElement(this) as TextBox;
                MoveFocusToPreviousSegment(focusedElement);
                var element = FocusManager.GetFocusedElement(this) as TextBox;
                // Selects the whole newly focused segment so typing replaces it, since
                // MoveFocusToPreviousSegment itself only places the caret at the end.
                element.SelectAll();

                e.Handled = true;
            }
            else if (e.Key == Key.Tab)
            {
                var focusedElement = FocusManager.GetFocusedElement(this) as TextBox;
                MoveFocusToNextSegment(focusedElement);

                e.Handled = true;
            }
            else
            {
                // Any key not accepted by AreOtherAllowedKeysPressed, such as letters, space or
                // minus, is swallowed.
                e.Handled = !AreOtherAllowedKeysPressed(e);
            }
        }

        /// <summary>
        /// Names the non-digit keys let through to the TextBox: the Ctrl+C, Ctrl+V, Ctrl+A and
        /// Ctrl+X shortcuts plus Delete, Escape and Return.
        /// </summary>
        private bool AreOtherAllowedKeysPressed(KeyEventArgs e)
        {
            bool result = false;

            if (e.Key == Key.C && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
            {
                result = true;
            }
            else if (e.Key == Key.V && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
            {
                result = true;
            }
            else if (e.Key == Key.A && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
            {
                result = true;
            }
            else if (e.Key == Key.X && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
            {
                result = true;
            }
            else if (e.Key == Key.Tab)
            {
                result = true;
            }
            else if (e.Key == Key.Delete)
            {
                result = true;
            }
            else if (e.Key == Key.Escape)
            {
                result = true;
            }
            else if (e.Key == Key.Return)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Selects the entire segment on focus so a new value overwrites the old one.
        /// </summary>
        private void HandleGotFocus(object sender, RoutedEventArgs e)
        {
            var sen = sender as TextBox;
            if (sen != null)
            {
                sen.SelectAll();
            }
        }

        private void HandleDigitPress()
        {
            var focusedElement = FocusManager.GetFocusedElement(this) as TextBox;

            // check for an unhandled digit that was typed at the end of a segment.  in
            // this case, we advance focus to the next segment. 
            if (focusedElement != null)
            {
                if (focusedElement.Text.Length == 3
                    && focusedElement.CaretIndex == 3
                    && focusedElement.SelectedText.Length == 0)
                {
                    MoveFocusToNextSegment(focusedElement);
                }
            }
        }

        /// <summary>
        /// True for a full three-character segment with the caret after the last character and no
        /// selection, the one case where a further digit has nowhere to go.
        /// </summary>
        private bool ShouldCancelDigitKeyPress()
        {
            var focusedElement = FocusManager.GetFocusedElement(this) as TextBox;

            return focusedElement != null
                && focusedElement.Text.Length == 3
                && focusedElement.CaretIndex == 3
                && focusedElement.SelectedText.Length == 0;
        }

        /// <summary>
        /// Validates the changed segment, publishes the new Address and advances focus once a
        /// segment is full. Example: typing "300" parses above 255 and becomes "255" with the caret
        /// at 3; pasting "12345" into an empty segment ends the same way.
        /// </summary>
        private void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_addressUpdate)
            {
                var tb = (TextBox)e.Source;

                try
                {
                    // Text that does not parse (empty, non-numeric, or too large for an int) lands
                    // in the catch below.
                    if (int.Parse(tb.Text) > 255)
                    {
                        tb.Text = "255";
                        tb.CaretIndex = 3;
                    }
                }
                catch
                {
                    // Clearing the text raises TextChanged again; that nested call sees an empty
                    // segment and publishes Address itself, so this call returns to avoid a second
                    // write.
                    if (tb.Text != string.Empty)
                    {
                        tb.Text = string.Empty;

                        return;
                    }

                    tb.CaretIndex = 1;
                }

                // A new array is assigned each time, which raises AddressChanged; that callback
                // writes the same texts back under _addressUpdate.
                this.Address = new[] { First.Text, Second.Text, Third.Text, Fourth.Text };
            }

            // Runs for every change, including writes made under _addressUpdate; typing the third
            // digit of "192" leaves the caret at 3 and moves focus on.
            var focusedElement = FocusManager.GetFocusedElement(this) as TextBox;

            if (focusedElement != null)
            {
                if (focusedElement.Text.Length == 3 && focusedElement.CaretIndex == 3)
                {
                    MoveFocusToNextSegment(focusedElement);
                }
            }
        }

        private bool ShouldCancelBackwardKeyPress()
        {
            var focusedElement = FocusManager.GetFocusedElement(this) as TextBox;

            return focusedElement != null && focusedElement.CaretIndex == 0;
        }

        private void HandleBackspaceKeyPress()
        {
            var focusedElement = FocusManager.GetFocusedElement(this) as TextBox;

            if (focusedElement != null)
            {
                if (focusedElement.CaretIndex == 0 && focusedElement.SelectedText.Length == 0)
                {
                    MoveFocusToPreviousSegment(focusedElement);
                }
            }
        }

        private void HandleBackwardKeyPress()
        {
            var focusedElement = FocusManager.GetFocusedElement(this) as TextBox;

            if (focusedElement != null)
            {
                if (focusedElement.CaretIndex == 0)
                {
                    MoveFocusToPreviousSegment(focusedElement);
                }
            }
        }

        private bool ShouldCancelForwardKeyPress()
        {
            var focusedElement = FocusManager.GetFocusedElement(this) as TextBox;

            return focusedElement != null && focusedElement.CaretIndex == 3;
        }

        private void HandleForwardKeyPress()
        {
            var focusedElement = FocusManager.GetFocusedElement(this) as TextBox;

            if (focusedElement != null)
            {
                if (focusedElement.CaretIndex == focusedElement.Text.Length)
                {
                    MoveFocusToNextSegment(focusedElement);
                }
            }
        }

        private void HandlePeriodKeyPress()
        {
            var focusedElement = FocusManager.GetFocusedElement(this) as TextBox;

            if (focusedElement != null)
            {
                // An empty segment keeps focus, so a period cannot skip over an unfilled segment.
                if (focusedElement.Text.Length > 0)
                {
                    if (focusedElement.CaretIndex == focusedElement.Text.Length)
                    {
                        MoveFocusToNextSegment(focusedElement);
                    }
                }
            }
        }

        private void MoveFocusToPreviousSegment(TextBox currentTextBox)
        {
            // First has no earlier segment, so focus stays there, though its text is still trimmed
            // below.
            if (currentTextBox != First)
            {
                // Index of the segment that should receive focus, taken before the move while
                // currentTextBox is still the reference point.
                int i = _segments.FindIndex(box => box == currentTextBox) - 1;

                currentTextBox.SelectionLength = 255;
                // MoveFocus with Previous follows the tab order from the XAML, and _segments[i] is
                // expected to be the box that receives focus, so that tab order has to match the
                // order in _segments.
                currentTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                // Puts the caret at the end of the previous segment so Left or Backspace carries
                // on from its last character.
                _segments[i].CaretIndex = _segments[i].Text.Length;
            }

            // Leading zeros are trimmed when leaving a segment: "007" becomes "7", and "0" or
            // "000" becomes "0".
            if (currentTextBox.Text != "0" && currentTextBox.Text != string.Empty)
            {
                string trim = currentTextBox.Text.TrimStart('0');
                currentTextBox.Text = trim == string.Empty ? "0" : trim;
            }

        }

        /// <summary>
        /// Moves to the next segment and selects all its text; Fourth has no next segment and keeps
        /// focus. The segment being left is then trimmed as in MoveFocusToPreviousSegment, and a
        /// changed text raises TextChanged, which republishes Address.
        /// </summary>
        private void MoveFocusToNextSegment(TextBox currentTextBox)
        {
            if (currentTextBox != this.Fourth)
            {
                currentTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                var element = FocusManager.GetFocusedElement(this) as TextBox;
                element.SelectAll();
            }

            if (currentTextBox.Text != "0" && currentTextBox.Text != string.Empty)
            {
                string trim = currentTextBox.Text.TrimStart('0');
                currentTextBox.Text = trim == string.Empty ? "0" : trim;
            }            
        }

        private void HandleDataObjectPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                e.CancelCommand();
            }
            else
            {
                int number;
                if (!int.TryParse(e.SourceDataObject.GetData(DataFormats.UnicodeText) as string, out number))
                {
                    e.CancelCommand();
                }
            }
        }
    }
}
