/*
 * Names eight kinds of value a label can hold, from a plain note to an autocomplete entry.
 */
namespace DataManager
{
public enum LabelType { Note, Numeric, AlphaNumeric, Decimal, Date, Time, Email, Autocomplete }
}
