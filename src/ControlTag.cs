using System;
using System.Collections.Generic;

namespace DataManager
{
    /// <summary>
    /// This is basically a pictuer frame.
    /// </summary>
    public class ControlTag
    {
        /// <summary>
        /// Page Instance this ControlTag is tied to
        /// </summary>
        public PageInstance PageInstance { get; set; }

        /// <summary>
        /// User Area (metadata) this ControlTag is tied to
        /// </summary>
        public UserArea UserArea { get; set; }

        /// <summary>
        /// Repeat group this control belongs to, if any; repeatIndex is its position within that
        /// group.
        /// </summary>
        public RepeatGroup repeatGroup { get; set; }

        /// <summary>
        /// User Area Group associated with the User Area
        /// </summary>
        public UserAreaGroup UserAreaGroup { get; set; }

        public int repeatIndex { get; set; }

        /// <summary>
        /// This is a dictionary, because for a time, there was not a viable
        /// way to change the structure of pad files.  Therefore, flags or tokens,
        /// and as such, UI options, need to be called out in the comments.
        /// 
        /// Common properties are:
        /// 
        /// Format: defines a format to use on text; currently it is only used to describe date format        
        /// XordY:     defines an early/late placeholder value for a date control 
        /// Type:      classifies into categories, such as SIGNATURE
        /// 
        /// 
        /// </summary>
        public Dictionary<String,String> extraData { get; set; }

    }
}
