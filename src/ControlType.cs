/*
 * Enumerates the form control kinds, from text fields and radio groups to signatures.
 */
using System.Windows.Forms;
namespace DataManager
{
    using Syrevo;

    enum ControlType { EditText, RadioGroup, RadioButton, CheckBox, Signature, DatePicker, DatePickerEntry, AutocompleteText }
}
