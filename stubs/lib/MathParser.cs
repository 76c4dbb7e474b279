// Stand-in for the MathParserTK library (not served on NuGet): only Parse(string, bool), which
// RepeatArea calls for time formulas. It evaluates numbers, + - * /, parentheses and unary minus.
using System;
using System.Globalization;

namespace MathParserTK
{
    public class MathParser
    {
        private string text;
        private int pos;

        /// <summary>
        /// Throws FormatException for text that is not such an expression. isRadians is taken for
        /// the caller's sake; no function here uses angles.
        /// </summary>
        public double Parse(string expression, bool isRadians)
        {
            text = expression.Replace(" ", "");
            pos = 0;
            double value = Sum();
            if (pos != text.Length)
            {
                throw new FormatException("Unexpected '" + text[pos] + "' in " + expression);
            }
            return value;
        }

        private double Sum()
        {
            double value = Product();
            while (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
            {
                value = text[pos++] == '+' ? value + Product() : value - Product();
            }
            return value;
        }

        private double Product()
        {
            double value = Unary();
            while (pos < text.Length && (text[pos] == '*' || text[pos] == '/'))
            {
                value = text[pos++] == '*' ? value * Unary() : value / Unary();
            }
            return value;
        }

        private double Unary()
        {
            if (pos < text.Length && (text[pos] == '-' || text[pos] == '+'))
            {
                return text[pos++] == '-' ? -Unary() : Unary();
            }
            if (pos < text.Length && text[pos] == '(')
            {
                pos++;
                double value = Sum();
                if (pos >= text.Length || text[pos] != ')')
                {
                    throw new FormatException("Missing ')' in " + text);
                }
                pos++;
                return value;
            }
            int start = pos;
            while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
            {
                pos++;
            }
            return double.Parse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
