/*
 * Carries the text, icon and translation tag of one outcome and compares by value: Equals matches
 * all three strings with ordinal ==, and GetHashCode folds the same three fields so equal
 * responses hash alike.
 */
using System.Collections.Generic;

namespace UiPath.Integration.OfficeExtensions
{
    public class ExecutionResponse
    {
        public ExecutionResponse()
        {
        }

        public ExecutionResponse(string text,
                                 string icon = null,
                                 string tag = null)
        {
            Text = text;
            Icon = icon;
            Tag = tag;
        }

        public string Text { get; set; }

        public string Icon { get; set; }

        public string Tag { get; set; }

        public override bool Equals(object obj)
        {
            // Any object of another type, including null, is unequal; null fields compare equal to
            // null fields.
            if (!(obj is ExecutionResponse response))
            {
                return false;
            }

            return response.Tag == Tag && response.Icon == Icon && response.Text == Text;
        }

        public override int GetHashCode()
        {
            // Null strings hash to 0 through the default comparer, so responses with unset fields
            // still hash without throwing.
            var hashCode = -1675666431;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Text);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Icon);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Tag);
            return hashCode;
        }
    }
}
