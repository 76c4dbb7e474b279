/*
 * Builds display names for saved forms. One form is the form name plus a timestamp read from the
 * start of a file name. The other is a format string whose {name} placeholders are filled with
 * user-area values. Both format overloads first collect placeholder names with the shared pattern,
 * then replace each one in a StringBuilder copy of the format. One overload reads values from the
 * form XML by user_area name. The other walks the save file's page instances and reads the text of
 * the matching control on the form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace DataManager
{
    class PadDisplayFormat
    {
        /// <summary>
        /// Group 1 captures a placeholder name of letters, digits, hyphens and underscores, so
        /// "{client}" yields "client".
        /// </summary>
        static string pattern = @"\{([a-zA-Z0-9\-_]+)\}";
        private PadDisplayFormat() { }
        public static string getDisplayName(FormProperties formProperties, string filename)
        {
            // The first 17 characters must hold a timestamp from year down to milliseconds; if
            // they don't parse, the current time is used, and a shorter file name makes Substring
            // throw.
            if(!DateTime.TryParseExact(filename.Substring(0, "yyyyMMddHHmmssfff".Length),
                "yyyyMMddHHmmssfff", null, DateTimeStyles.None, out DateTime dateTime))
                dateTime  = DateTime.Now;
  
            // The DateTime is formatted with the current culture, and the result ends with a
            // trailing space.
            return $"{formProperties.getFormName()} {dateTime} ";
        }
  
        public static string getDisplayName(XmlDocument xml, string format, SaveFileProperties savefileProperties)
        {
            var localnames = new List<string>();

            var regex = new Regex(pattern);

            // Names are collected in order of appearance; a placeholder used twice is listed
            // twice, but Replace already handled every copy on the first pass.
            for (var match = regex.Match(format); match.Success; match = match.NextMatch())
            {
                localnames.Add(match.Groups[1].Value);
            }

            // Replace the placeholders with the user area values
            var result = new StringBuilder(format);
            foreach (var localname in localnames)
            {
                Console.WriteLine(localname);
                var xpathSelector = "/form/pages/page/user_area[@name='" + localname + "']";
                // SelectSingleNode gives the first user_area with this name across all pages, or
                // null when none exists.
                var valueNode = xml.SelectSingleNode(xpathSelector);

                if (valueNode != null)
                {
                    result.Replace(@"{" + localname + @"}", valueNode.InnerText);
                }
                else
                {
                    // Placeholders with no matching user area are removed, so no braces remain in
                    // this result.
                    result.Replace(@"{" + localname + @"}", "");
                }
            }

            return result.ToString();
        }

        public static string getDisplayName(PadForm padForm, string format, SaveFileProperties savefileProperties)
        {
            var localnames = new List<string>();

            var regex = new Regex(pattern);

            for (var match = regex.Match(format); match.Success; match = match.NextMatch())
            {
                localnames.Add(match.Groups[1].Value);
            }

            var result = new StringBuilder(format);

            foreach (var localname in localnames)
            {
                // Page instances are searched in order, and the first matching control supplies
                // the value; found then stops the search over later pages.
                foreach (var pageInstance in savefileProperties.getPageInstances())
                {
                    bool found = false;
                    foreach (var userArea in pageInstance.getPage().getUserAreas())
                    {
 			if (localname.Equals(userArea.PageName))
                        {
                            // The control name is the instance namespace plus the user area name,
                            // so namespace 0 and "client" give "0.client".
                            var controlName = pageInstance.getLocalName(userArea.PageName);
                            var valueControl = padForm.findControl(controlName);

                            // With no such control the search goes on through later areas and
                            // pages, and a placeholder that never matches keeps its braces in the
                            // result.
                            if (valueControl != null)
                            {
                                // Make sure to use client name if set. This is a special case
                                if(controlName == "0.client" && valueControl.Text == "")
                                {
				    result.Replace(@"{" + localname + @"}", valueControl.Text);
				    found = true;
				    break;
				}
				result.Replace(@"{" + localname + @"}", valueControl.Text);
				found = true;
				break;
                            }
                        }
                    }

                    if (found)
                    {
                        break;
                    }
                }
            }

            return result.ToString();
        }
    }
}
