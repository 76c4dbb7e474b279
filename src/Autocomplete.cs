using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.IO ;

namespace DataManager
{
	/// <summary>
	/// Manages autocomplete data, organized into groups and fields.
	/// </summary>
	public class AutocompleteData {
		/// <summary>
		/// Returns true if this autocomplete data has a field with the specified name.
		/// </summary>
		/// <param name="fieldName"></param>
		/// <returns></returns>
		public bool hasField( string fieldName ) {
			// Matching is exact and case-sensitive, because the dictionary uses the default string
			// comparer.
			return fields.ContainsKey( fieldName ) ;
		}
		/// <summary>
		/// Returns true if this autocomplete data has a group with the specified name.
		/// </summary>
		/// <param name="groupName"></param>
		/// <returns></returns>
		public bool hasGroup( string groupName ) {
			return groups.ContainsKey( groupName ) ;
		}
		/// <summary>
		/// Adds an autocomplete field to this autocomplete data.
		/// </summary>
		/// <param name="field"></param>
		public void add( AutocompleteField field ) {
			// Dictionary.Add throws ArgumentException when a field with the same name already
			// exists, so a duplicate name fails instead of replacing the earlier field.
			fields.Add( field.getFieldName(), field ) ;
		}
		/// <summary>
		/// Adds an autocomplete group to this autocomplete data.
		/// </summary>
		/// <param name="group"></param>
		public void add( AutocompleteGroup group ) {
			// A duplicate group name throws ArgumentException rather than overwriting the earlier
			// group.
			groups.Add( group.getName(), group ) ;
		}
		/// <summary>
		/// Returns the autocomplete field in this autocomplete data with the specified field name.
		/// </summary>
		/// <param name="fieldName"></param>
		/// <returns></returns>
		public AutocompleteField getField( string fieldName ) {
			// The indexer throws KeyNotFoundException for an unknown name, so callers check
			// hasField first.
			return fields[fieldName] ;
		}
		/// <summary>
		/// Returns the autocomplete group in this autocomplete data wiith the specified group name.
		/// </summary>
		/// <param name="groupName"></param>
		/// <returns></returns>
		public AutocompleteGroup getGroup( string groupName ) {
			// An unknown group name throws KeyNotFoundException, so callers check hasGroup first.
			return groups[groupName];
		}
		/// <summary>A mapping of User Area names to AutocompleteFields</summary>
		private IDictionary<string, AutocompleteField> fields = new Dictionary<string, AutocompleteField>();
		/// <summary>A mapping of names (user defined) to AutocompleteGroups</summary>
		private IDictionary<string, AutocompleteGroup> groups = new Dictionary<string, AutocompleteGroup>();
	}
	/// <summary>
	/// A field portion of autocomplete data.
	/// </summary>
	public class AutocompleteField {
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="fieldName"></param>
		/// <param name="constrained"></param>
		/// <param name="groupName"></param>
		public AutocompleteField( string fieldName, bool constrained, string groupName ) {
			this.fieldName = fieldName ;
			this.constrained = constrained ;
			this.groupName = groupName ;
		}
		/// <summary>
		/// Returns the field name of this autocomplete field.
		/// </summary>
		/// <returns></returns>
		public string getFieldName() {
			return fieldName ;
		}
		/// <summary>
		/// Returns true if the autocomplete field is constrained, to a set of values.
		/// That the field is constrained indicates that unrecognized values cannot be entered.
		/// </summary>
		/// <returns></returns>
		public bool isConstrained() {
			return constrained ;
		}
		/// <summary>
		/// Returns the group name (the autocomplete group name) for this autocomplete field.
		/// </summary>
		/// <returns></returns>
		public string getGroupName() {
			return groupName ;
		}
		/// <summary>Field name</summary>
		private readonly string fieldName ;
		/// <summary>Whether or not the field is constrained</summary>
		private readonly bool constrained ;
		/// <summary>Autocomplete grop name</summary>
		private readonly string groupName ;
	}
	/// <summary>
	/// A group of values that are part of an autocomplete.
	/// </summary>
	public class AutocompleteGroup {
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="values"></param>
		public AutocompleteGroup( string name, SortedSet<string> values ) {
			this.name = name;
			// Copying the set means later changes to the caller's set leave this group unchanged.
			this.values = new SortedSet<string>(values);
		}
		/// <summary>
		/// Returns the name of this autocomplete group.
		/// </summary>
		/// <returns></returns>
		public string getName() {
			return name;
		}
		/// <summary>
		/// Returns the values associated with this autocomplete group.
		/// </summary>
		/// <returns></returns>
		public SortedSet<string> getValues() {
			// This is the group's own set, not a copy, so changes made through it alter the group.
			return values ;
		}
		/// <summary> Name of this autocomplete group </summary>
		private readonly string name;
		/// <summary> Values for this autocomplete group, sorted and distinct </summary> 
		private readonly SortedSet<string> values;
	}

	/// <summary>
	/// Reads autocomplete data from a autocompelte file.
	/// </summary>
	public class AutocompleteDataReader {
		/// <summary>
		/// Reads the autocomplete data in the paddir, and returns it as an
		/// AutocompleteData object.
		/// </summary>
		/// <param name="paddir"></param>
		/// <returns></returns>
		public static AutocompleteData read( DirectoryInfo paddir, FormProperties formProperties ) {

			// that the form doesn't even have autocomplete, make sure we
			// immediately return empty the AutocompleteData
			if (!formProperties.hasAutoComplete()) {
				// EMPTY is one shared instance, so anything added to a returned EMPTY would show
				// up for every caller that gets it.
				return EMPTY ;
			}

			// that the form actually does have autocomplete
			// but we cannot successfully retrieve the autocomplete data
			// should be cause for alarm, but we cannot prevent
			// deployment because of this limation.
			string filename = formProperties.getFilename();
			// Only digits followed by ".xml" are accepted, with optional surrounding whitespace.
			// For example, "123.xml" passes, while "form1.xml" and "123.xml.bak" do not.
			if (!new Regex(@"^\s*\d+\.xml\s*$").IsMatch(filename)) {
				AppEventLog.Log(string.Format("Failed to obtain form id from filename {0}", filename));
				return EMPTY ;
			}
			int indexDot = filename.IndexOf('.');
			string formId = filename.Substring(0, indexDot);
			// For "123.xml" the id is "123", which gives "123.autocomplete" in paddir.
			FileInfo autocompleteFile = new FileInfo( Path.Combine( paddir.FullName, formId + ".autocomplete" )) ;
			// A read-only file is read like any other; only a missing one gives empty settings.
			if (!autocompleteFile.Exists) {
				AppEventLog.Log(string.Format("Missing or unable to read autocomplete file {0}", autocompleteFile.Name));
				// unable to continue anyway so return immediately
				return EMPTY;
			}
			AutocompleteData data = new AutocompleteData();
	
			// load the xml document
			XDocument document;
			try {
				// Only XmlException is caught here, so I/O or access errors still propagate to the
				// caller.
				document = XDocument.Load(autocompleteFile.FullName);
			} catch (XmlException e) {
				AppEventLog.Log(string.Format("XmlException trying to load {0}: {1}", autocompleteFile.FullName, e.Message));
				return EMPTY;
			}
	
			// A document without the expected root yields a new, empty data object rather than
			// EMPTY.
			XElement root = document.Element(Constants.xLookupData);
			if (root != null) {
				XElement groups = root.Element(Constants.xGroups);
				if (groups != null) {
					foreach (XElement groupElement in groups.Elements()) {
						// A group without a name attribute throws NullReferenceException, and a
						// repeated name throws when the group is added.
						var name = groupElement.Attribute(Constants.attrName).Value; 
						var values = new SortedSet<string>() ;
						foreach (XElement item in groupElement.Elements(Constants.xvalue)) {
							// Repeated values collapse into one entry, and the set keeps them
							// ordered with the default string comparer.
							values.Add(item.Value) ;
						}
						data.add(new AutocompleteGroup(name, values));
					}
				}
				XElement lookups = root.Element(Constants.xLookups);
				if (lookups != null) {
					foreach (XElement lookupElement in lookups.Elements()) {
						// Each lookup must carry all three attributes, otherwise .Value on a null
						// attribute throws.
						var userArea = lookupElement.Attribute(Constants.attrUserArea).Value;
						var constrained = lookupElement.Attribute(Constants.attrConstrained).Value;
						var groupName = lookupElement.Attribute(Constants.attrAutocompleteGroup).Value;
						// Only the exact lowercase "true" marks a field as constrained; "True" or
						// a missing value gives an unconstrained field.
						var autocompleteField = new AutocompleteField(userArea, "true".Equals(constrained), groupName);
						data.add(autocompleteField);
					}
				}
			}
			return data ;
		}

		/// <summary> Contains EMPTY information </summary>
		public static readonly AutocompleteData EMPTY = new AutocompleteData();
	}
}
