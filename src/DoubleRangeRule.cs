/*
 * Validates text as a non-negative decimal with at most one digit after the point that lies within
 * Min and Max inclusive. The checks run in order (characters, parsing, decimal places, range), and
 * the first one to fail returns its message.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace CalleVan
{
    /// <summary>
    /// Double型の数値かチェックする検証規則
    /// </summary>
    public class DoubleRangeRule : ValidationRule
    {
        public double Min { get; set; }
        public double Max { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double number = 0;
            string valStr = (string)value;

            // Only digits and one optional point pass, so a minus sign, comma or exponent is
            // reported as illegal characters. An empty string or a lone "." also passes here and
            // then fails in double.Parse.
            Regex regex = new Regex(@"^\d*\.?\d*$");
            if (!regex.IsMatch(valStr))
            {
                return new ValidationResult(false, "Illegal characters");
            }

            try
            {

                number = double.Parse(valStr, CultureInfo.InvariantCulture);
                // Scaling by ten gives a whole number only when there is at most one decimal
                // place: 2.5 gives 25 and passes, while 2.55 gives 25.5 and is rejected.
                double multiplier = number * 10.0f;
                if (multiplier != Math.Floor(multiplier))
                {
                    return new ValidationResult(false, "At most 1 decimal place is allowed");
                }
            }
            catch (Exception e)
            {
                return new ValidationResult(false, e.Message);
            }
            double mul = number * 10.0f;
            if (mul != Math.Floor(mul))
            {
                return new ValidationResult(false, "At most 1 decimal place is allowed");
            }

            if (number < Min || number > Max)
            {
                return new ValidationResult(false,
                    "Please enter a value in the range: " + Min + " - " + Max + ".");
            }

            return new ValidationResult(true, null);
        }
    }
}
