using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace NORVELOR.Behaviors
{
    /// <summary>
    /// Input mask for an Entry: each 'X' of Mask takes one digit, every other character is
    /// written as it stands. With "(XXX)XXX-XXXX", typing 5555550100 shows (555)555-0100, and
    /// that masked text is the Entry's Text.
    /// </summary>
    public class MaskedBehavior : Behavior<Entry>
    {
        public string Mask { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnEntryTextChanged;
            ApplyMask(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            ApplyMask((Entry)sender);
        }

        /// <summary>
        /// Lays the digits of the text into the mask; literals are written only while digits are
        /// left, so deleting the last digit also drops the literals before it. Digits beyond the
        /// mask are dropped.
        /// </summary>
        private void ApplyMask(Entry entry)
        {
            if (string.IsNullOrEmpty(Mask) || string.IsNullOrEmpty(entry.Text))
            {
                return;
            }

            var digits = entry.Text.Where(char.IsDigit).ToList();
            var masked = new StringBuilder();
            var next = 0;
            foreach (var slot in Mask)
            {
                if (next == digits.Count)
                {
                    break;
                }
                masked.Append(slot == 'X' ? digits[next++] : slot);
            }

            var text = masked.ToString();
            if (entry.Text != text)
            {
                entry.Text = text;
            }
        }
    }
}
