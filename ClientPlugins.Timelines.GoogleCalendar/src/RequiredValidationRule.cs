/*
 * Rejects a bound value that is null or whose text form is empty, giving the shared required-field
 * message; any other value passes.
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
            // Mapping null to an empty string keeps ToString from throwing and makes null fail the
            // check.
            var val = value ?? string.Empty;
            if (val.ToString().Length <= 0)
            {
                result = new ValidationResult(false, Finkit.ManicTime.Common.Resources.Resources.FieldIsRequired);
            }
            return result;
        }
    }
}
