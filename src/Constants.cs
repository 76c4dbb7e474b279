/*
 * Holds the element and attribute names the program uses to read and write its XML files, grouped
 * by file kind, plus two background colours and HTTP request strings. Each string converts
 * implicitly to an XName without a namespace, so these names match only unqualified elements and
 * attributes. XName values are atomized: fields with the same local name, such as the three
 * "user_area" fields, compare equal and can be used interchangeably in Element and Attribute
 * lookups.
 */
using System.Drawing;
using System.Xml.Linq;

namespace DataManager
{
    /// <summary>
    /// XML names of the form definition, pad, autocomplete, update and saved form files, and the
    /// colours and HTTP strings the program shares.
    /// </summary>
    public static class Constants
    {
        // form definition
        public static readonly XName xform = "form";
        public static readonly XName xformName = "form_name";
        public static readonly XName xclientDisplay = "client_display";
        public static readonly XName xEnabled = "enabled";
        public static readonly XName xautoComplete = "autocomplete";
        public static readonly XName xsequence_number = "sequence_number";
        public static readonly XName xsequence_prefix = "sequence_prefix";
        public static readonly XName xform_icon = "form_icon";
        public static readonly XName xform_icon_Name = "name";
        public static readonly XName x_coord = "x";
        public static readonly XName y_coord = "y";
        public static readonly XName width = "width";
        public static readonly XName xpads = "pads";
        public static readonly XName xpad = "pad";
        /// <summary>
        /// This has the same local name as attrFilename in the saved form group, so the two fields
        /// are equal.
        /// </summary>
        public static readonly XName xfilename = "filename";
        public static readonly XName repeat_elements = "repeat_elements";
        public static readonly XName repeat_page = "repeat_page";
        public static readonly XName repeat_parent = "repeat_parent";
        public static readonly XName repeat_children = "repeat_children";
        public static readonly XName repeat_child = "repeat_child";
        public static readonly XName maxoccurs = "maxoccurs";
        public static readonly XName minoccurs = "minoccurs";
        public static readonly XName verticalpadding = "verticalpadding";
        public static readonly XName background = "background";
        public static readonly XName header = "header";
        public static readonly XName taborder = "taborder";
        /// <summary>
        /// This is equal to xuserarea and xUser_area; changing one string does not change the
        /// others.
        /// </summary>
        public static readonly XName userarea = "user_area";

        // pad file
        public static readonly XName xpages = "pages";
        public static readonly XName xpage = "page";
        public static readonly XName xlayout = "layout";
        public static readonly XName xdrawingarea = "drawing_area";
        public static readonly XName xuserarea = "user_area";
        public static readonly XName xapplication_info = "application_info";
        public static readonly XName attrAddress = "address";
        public static readonly XName attrImage = "image";
        public static readonly XName attrName = "name";
        public static readonly XName attrValue = "value";
        public static readonly XName attrSource = "source";
        public static readonly XName attrLeft = "left";
        public static readonly XName attrTop = "top";
        public static readonly XName attrWidth = "width";
        public static readonly XName attrHeight = "height";
        /// <summary>
        /// These are equal to attrName and attrValue but are declared separately, so each must be
        /// edited on its own.
        /// </summary>
        public static readonly XName formulaName = "name";
        public static readonly XName formulaValue = "value";
        public static readonly XName formulatype = "type";

        // autocomplete file
        public static readonly XName xLookup_data = "lookup_data";
        /// <summary>
        /// Static fields are initialised in textual order, so an alias like this must stay below
        /// its source field; placed above it, the alias would be null.
        /// </summary>
        public static readonly XName xLookupData = xLookup_data;
        public static readonly XName xDefaults = "defaults";
        public static readonly XName xdefault = "default";
        public static readonly XName xGroups = "groups";
        public static readonly XName xGroup = "group";
        public static readonly XName xvalue = "value";
        public static readonly XName xsource = "source";
        public static readonly XName xdisplay = "display";
        public static readonly XName xLookups = "lookups";
        public static readonly XName xLookUp = "lookup";
        public static readonly XName xtarget = "target";
        public static readonly XName xUser_area = "user_area";
        /// <summary>
        /// This alias and the ones below it are the same object as their source, so renaming the
        /// source changes both names.
        /// </summary>
        public static readonly XName attrUserArea = xUser_area;
        public static readonly XName xLookUpgroupName = "group";
        public static readonly XName attrAutocompleteGroup = xLookUpgroupName;
        public static readonly XName xConstrained = "constrained";
        public static readonly XName attrConstrained = xConstrained;

        // update payload
        public static readonly XName xfiles = "files";
        public static readonly XName xfile = "file";
        public static readonly XName xmd5 = "md5";

        // saved form
        public static readonly XName xformfile = "formfile";
        public static readonly XName xcompleted = "completed";
        public static readonly XName ximages = "images";
        public static readonly XName ximage = "image";
        public static readonly XName attrFilename = "filename";
        public static readonly XName xmachine = "machine";
        public static readonly XName xversion = "version";
        public static readonly XName xstrokes = "strokes";
        public static readonly XName xstroke = "stroke";
        public static readonly XName attrFirstStroke = "first_stroke";

        /// <summary>
        /// Alpha 255 makes the required-field colour fully opaque, while REGULAR_BACKGROUND is
        /// transparent and lets the parent's background show through.
        /// </summary>
        public static readonly Color REQUIRED_BACKGROUND = Color.FromArgb(255, 255, 228, 196);
        public static readonly Color REGULAR_BACKGROUND = Color.Transparent;

        public const string USER_AGENT = "DataManager";
        public const string METHOD_POST = "POST";
        /// <summary>
        /// A form-urlencoded body is made of name=value pairs joined by '&amp;', with the values
        /// percent-escaped.
        /// </summary>
        public const string CONTENT_TYPE_URLENCODED = "application/x-www-form-urlencoded";
    }
}
