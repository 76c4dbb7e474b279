// Stand-in for the mXparser library (not served on NuGet): only Expression(string).calculate(),
// which RepeatArea calls for plain formulas. Like the library, it gives NaN for text it cannot
// evaluate; the arithmetic is MathParserTK's stand-in.
using System;

namespace org.mariuszgromada.math.mxparser
{
    public class Expression
    {
        private readonly string expressionString;

        public Expression(string expressionString)
        {
            this.expressionString = expressionString;
        }

        public double calculate()
        {
            try
            {
                return new MathParserTK.MathParser().Parse(expressionString, false);
            }
            catch (FormatException)
            {
                return double.NaN;
            }
        }
    }
}
