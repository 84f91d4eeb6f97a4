/*
 * WPF validation rule that fails any value whose string form is empty, and reports a fixed
 * message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);

            // Null becomes an empty string, so null input fails the rule instead of throwing on
            // ToString.
            var valueStr = value ?? string.Empty;
            if (valueStr.ToString().Length <= 0)
                result = new ValidationResult(false , "Required information not found");

            return result;
        }
    }
}
