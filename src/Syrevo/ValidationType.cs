/*
 * Enumerates the input validation kinds and the Word, Line and Multi validation modes.
 */
using System;
using System.Windows.Forms;

namespace Syrevo
{
    using DataManager;

    internal enum ValidationType { Numeric, AlNum, DateTime, Decimal, Notes }
    internal enum ValidationMode { Word, Line, Multi }
}
