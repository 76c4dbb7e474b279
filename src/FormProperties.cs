/*
 * Reads a form definition xml once, in the constructor, and exposes its settings through getters:
 * name, client display, enabled and autocomplete flags, sequence number and prefix, icon
 * placement, pad file list and repeat-group layout. Blank or missing simple elements fall back to
 * defaults. The icon and repeat sections require their attributes and child elements, and the
 * constructor throws when one is missing or not numeric. The sequence number is the only value
 * written back: incrementSequenceNumber stores it in a ".seq" file beside the form, and the
 * constructor takes the larger of that file and the form's own value. The remaining classes are
 * plain holders filled during parsing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Xml.Linq;
using System.Text;

namespace DataManager
{
  public class FormProperties
  {

    /// <summary>
    /// Keyed by the address attribute of each repeat page; each value lists that page's repeat
    /// parents in document order.
    /// </summary>
    public Dictionary<String, List<RepeatGroup>> repeatGroupsDict;
    private readonly String formName;
    private readonly String filename;
    private String form_icon_Name;
    private readonly String AutoFileName = "";
    private readonly int xCoord;
    private readonly int yCoord;
    private readonly int width;
    private readonly String clientDisplay;
    private readonly bool autoComplete;
    private int sequenceNumber = 0;
    private readonly List<String> padfiles = new List<String>();
    private readonly List<AutoCompletePadMap> autoPadMap = new List<AutoCompletePadMap>();
    private readonly String fullFilename;
    private readonly String sequencePrefix;
    /// <summary>
    /// True when the form has a non-blank sequence element or a .seq file exists for it.
    /// </summary>
    public readonly bool HasSequenceNo;
    public readonly bool enabled;

    /// <summary>
    /// The file name must contain a dot, since the suffix is taken up to the last one; "order.xml"
    /// gives the suffix "order".
    /// </summary>
    public FormProperties(FileInfo formfile)
    {
      XDocument xdoc = XDocument.Load(formfile.FullName);
      this.fullFilename = formfile.FullName;
      this.filename = formfile.Name;
      string myFormfile = formfile.Name;
      String suffix = myFormfile.Substring(0, myFormfile.LastIndexOf(".")).Trim();
      repeatGroupsDict = new Dictionary<string, List<RepeatGroup>>();

      XElement form = xdoc.Element(Constants.xform);
      //GET FORM_NAME
      if (form != null && form.Element(Constants.xformName) != null && !String.Empty.Equals(form.Element(Constants.xformName).Value.Trim()))
      {
        this.formName = form.Element(Constants.xformName).Value;
      }
      else
      {
        // With no form element, or a blank name element, the file name itself is used, so a form
        // in "order.xml" is listed as "order.xml".
        this.formName = formfile.Name;
      }
      if (form != null && form.Element(Constants.xclientDisplay) != null && !String.Empty.Equals(form.Element(Constants.xclientDisplay).Value.Trim()))
      {
        this.clientDisplay = form.Element(Constants.xclientDisplay).Value;
      }
      else
      {
        this.clientDisplay = String.Empty;
      }
      if (form != null && form.Attribute(Constants.xEnabled) != null && !String.Empty.Equals(form.Attribute(Constants.xEnabled).Value.Trim()))
      {
        // Only the exact text "true" enables the form, so "True" disables it; an absent or blank
        // attribute leaves it enabled.
        this.enabled = form.Attribute(Constants.xEnabled).Value.Equals("true");
      }
      else
      {
        this.enabled = true;
      }
      if (form != null && form.Element(Constants.xautoComplete) != null && !String.Empty.Equals(form.Element(Constants.xautoComplete).Value.Trim()))
      {
        // As with enabled, only the exact text "true" turns autocomplete on; anything else leaves
        // it off.
        this.autoComplete = "true".Equals(form.Element(Constants.xautoComplete).Value);
      }
      else
      {
        this.autoComplete = false;
      }
      int savedSequenceNumber = 0;
      int sequencenumber = 0;
      this.HasSequenceNo = false;
      //GET FORM_SEQUENCE_NUMBER
      if (form != null && form.Element(Constants.xsequence_number) != null && !String.Empty.Equals(form.Element(Constants.xsequence_number).Value.Trim()))
      {
        // Non-numeric text makes Convert.ToInt32 throw, which aborts the constructor.
        sequencenumber = Convert.ToInt32(form.Element(Constants.xsequence_number).Value);
        this.HasSequenceNo = true;
      }
      else
      {
        // A form with no sequence element starts at 1, unless its .seq file holds more.
        sequencenumber = 1;
      }
      string seqFilename = fullFilename + ".seq";
      if (System.IO.File.Exists(seqFilename))
      {
        savedSequenceNumber = Convert.ToInt32(System.IO.File.ReadAllText(seqFilename));
        this.HasSequenceNo = true;
      }
      // A form value of 5 with a .seq file holding 12 gives 12; a form value of 5 with 3 gives 5;
      // neither gives 1.
      this.sequenceNumber = Math.Max(savedSequenceNumber, sequencenumber);

      //GET FORM_SEQUENCE_PREFIX
      if (form != null && form.Element(Constants.xsequence_prefix) != null && !String.Empty.Equals(form.Element(Constants.xsequence_prefix).Value.Trim()))
      {
        this.sequencePrefix = form.Element(Constants.xsequence_prefix).Value;
      }
      else
      {
        this.sequencePrefix = String.Empty;
      }

      //GET FORM_ICON TEXT
      if (form != null && form.Element(Constants.xform_icon) != null)
      {
        // A form_icon element must carry the name, x, y and width attributes; without the element
        // the name is empty, the coordinates stay 0 and hasFormIcon is false.
        this.form_icon_Name = null;

        var iconName = form.Element(Constants.xform_icon).Attribute(Constants.xform_icon_Name).Value;
        if (iconName != null)
        {
          form_icon_Name = iconName;
        }

        this.xCoord = Convert.ToInt32(form.Element(Constants.xform_icon).Attribute(Constants.x_coord).Value);
        this.yCoord = Convert.ToInt32(form.Element(Constants.xform_icon).Attribute(Constants.y_coord).Value);
        this.width = Convert.ToInt32(form.Element(Constants.xform_icon).Attribute(Constants.width).Value);
      }
      else
      {
        this.form_icon_Name = String.Empty;
      }

      //GET PAD_FILE
      if (form != null && form.Element(Constants.xpads) != null && form.Element(Constants.xpads).Element(Constants.xpad) != null && !String.Empty.Equals(form.Element(Constants.xpads).Element(Constants.xpad).Value.Trim()))
      {
        // The outer test checks only that the first pad element is non-blank. Each pad with a
        // non-blank filename is then added, trimmed. With autocomplete on, the loop stops after
        // the first one and maps it to "<suffix>.autocomplete": pads a and b in order.xml give
        // padfiles [a] and a map from a to order.autocomplete, and without autocomplete they give
        // [a, b].
        foreach (XElement element in form.Element(Constants.xpads).Elements(Constants.xpad))
        {
          if (element.Element(Constants.xfilename) != null && !String.Empty.Equals(element.Element(Constants.xfilename).Value.Trim()))
          {
            this.padfiles.Add(element.Element(Constants.xfilename).Value.Trim());
            if (this.autoComplete)
            {
              AutoFileName = suffix + ".autocomplete";
              addAutoCompleteMap(new AutoCompletePadMap(element.Element(Constants.xfilename).Value.Trim(), AutoFileName));
              break;
            }
          }
        }
      }

      //GET FORM_REPEAT_ELEMENTS
      if (form != null && form.Element(Constants.repeat_elements) != null && form.Element(Constants.repeat_elements).Element(Constants.repeat_page) != null)
      {
        //Metadata format
        foreach (XElement repeatEle in form.Element(Constants.repeat_elements).Elements(Constants.repeat_page))
        {
          //for each any number of Repeat parents for the same address
          string key = repeatEle.Attribute(Constants.attrAddress).Value;
          // Numbers the repeat parents of one address from 0 in document order.
          int index = 0;
          List<RepeatGroup> parentsList = new List<RepeatGroup>();
          foreach (XElement repeatParent in repeatEle.Elements(Constants.repeat_parent))
          {
            RepeatGroup repeatEleGroup = new RepeatGroup();
            repeatEleGroup.setAddress(key);
            repeatEleGroup.setIndex(index);
            index++;
            // Reading Value from a missing attribute throws inside each try, so a missing or
            // non-numeric maxoccurs becomes 0, verticalpadding becomes 0 and minoccurs becomes 1.
            try
            {
              if (repeatParent.Attribute(Constants.maxoccurs).Value != null)
              {
                repeatEleGroup.setMaxOccurs(Convert.ToInt32(repeatParent.Attribute(Constants.maxoccurs).Value));
              }
            }
            catch
            {
              repeatEleGroup.setMaxOccurs(0);
            }

            try
            {
              if (repeatParent.Attribute(Constants.verticalpadding).Value != null)
              {
                repeatEleGroup.setVerticalPadding(Convert.ToInt32(repeatParent.Attribute(Constants.verticalpadding).Value));
              }
            }
            catch
            {
              repeatEleGroup.setVerticalPadding(0);
            }

            try
            {
              if (repeatParent.Attribute(Constants.minoccurs).Value != null)
              {
                repeatEleGroup.setMinOccurs(Convert.ToInt32(repeatParent.Attribute(Constants.minoccurs).Value));
              }
            }
            catch
            {
              repeatEleGroup.setMinOccurs(1);
            }
            // A background element marks the group as background; otherwise the header element is
            // required and supplies the same left, top, width and height, and the group is marked
            // as a header.
            XElement background = repeatParent.Element(Constants.background);

            if (background != null)
            {
              repeatEleGroup.setLeft(Convert.ToInt32(background.Attribute(Constants.attrLeft).Value));
              repeatEleGroup.setTop(Convert.ToInt32(background.Attribute(Constants.attrTop).Value));
              repeatEleGroup.setWidth(Convert.ToInt32(background.Attribute(Constants.attrWidth).Value));
              repeatEleGroup.setHeight(Convert.ToInt32(background.Attribute(Constants.attrHeight).Value));
              repeatEleGroup.setIsBackground(true);

            }
            else
            {
              background = repeatParent.Element(Constants.header);
              repeatEleGroup.setLeft(Convert.ToInt32(background.Attribute(Constants.attrLeft).Value));
              repeatEleGroup.setTop(Convert.ToInt32(background.Attribute(Constants.attrTop).Value));
              repeatEleGroup.setWidth(Convert.ToInt32(background.Attribute(Constants.attrWidth).Value));
              repeatEleGroup.setHeight(Convert.ToInt32(background.Attribute(Constants.attrHeight).Value));
              repeatEleGroup.setIsBackground(false);
              repeatEleGroup.setIsHeader(true);
            }

            // The repeat_children element is required, and each child needs a numeric taborder and
            // a userarea.
            XElement repeatChildren = repeatParent.Element(Constants.repeat_children);
            List<RepeatChild> recsList = new List<RepeatChild>();
            foreach (XElement child in repeatChildren.Elements(Constants.repeat_child))
            {
              RepeatChild repeatChild = new RepeatChild();
              repeatChild.setTabOrder(Convert.ToInt32(child.Attribute(Constants.taborder).Value));
              repeatChild.setUserArea(child.Attribute(Constants.userarea).Value);
              recsList.Add(repeatChild);
            }
            repeatEleGroup.setRepeatChildren(recsList);
            parentsList.Add(repeatEleGroup);
          }
          // A second repeat page with the same address makes Dictionary.Add throw.
          repeatGroupsDict.Add(key, parentsList);
        }
      }
    }

    /// <summary>
    /// Lists that display these objects show the form name.
    /// </summary>
    public override String ToString()
    {
      return formName;
    }

    public String getFilename()
    {
      return filename;
    }

    public String getAutoFileName()
    {
      return AutoFileName;
    }

    public List<String> getPadfiles()
    {
      return padfiles;
    }

    public List<AutoCompletePadMap> getAutoPadMap()
    {
      return autoPadMap;
    }

    public String getFormName()
    {
      return formName;
    }

    /// <summary>
    /// Blank or missing client display elements were stored as empty, so this is false for them.
    /// </summary>
    public bool hasClientDisplay()
    {
      return clientDisplay != null && clientDisplay.Length > 0;
    }

    public bool getEnabled()
    {
      return enabled;
    }

    public String getClientDisplay()
    {
      return clientDisplay;
    }

    public int getSequenceNumber()
    {
      return this.sequenceNumber;
    }

    /// <summary>
    /// Persists the new value at once, so the next FormProperties built for this file sees at least
    /// this number through Math.Max; 12 becomes 13 and the .seq file then holds "13".
    /// </summary>
    public void incrementSequenceNumber()
    {
      this.sequenceNumber++;
      System.IO.File.WriteAllText(fullFilename + ".seq", this.sequenceNumber.ToString());
    }

    public String getSequencePrefix()
    {
      return this.sequencePrefix;
    }

    public bool hasAutoComplete()
    {
      return this.autoComplete;
    }

    public String getFormIconName()
    {
      return form_icon_Name;
    }

    /// <summary>
    /// True for any name other than the empty string, which only a form without form_icon gets
    /// unless setFormIconName changes it.
    /// </summary>
    public bool hasFormIcon()
    {
        if (form_icon_Name.Equals(""))
            return false;
        else
            return true;
    }

    public void setFormIconName(String iconName)
    {
      this.form_icon_Name = iconName;
    }

    public int getXCoord()
    {
      return xCoord;
    }

    public int getYCoord()
    {
      return yCoord;
    }

    public int getWidth()
    {
      return width;
    }

    private void addAutoCompleteMap(AutoCompletePadMap map)
    {
      autoPadMap.Add(map);
    }
  }

  /// <summary>
  /// Links a pad filename to the autocomplete file built from the form's suffix; the constructor
  /// takes the pad first.
  /// </summary>
  public class AutoCompletePadMap
  {
    private readonly String autoComplete;
    private readonly String pad;

    public AutoCompletePadMap(String pad, String autoComplete)
    {
      this.autoComplete = autoComplete;
      this.pad = pad;
    }

    public String getAutoComplete()
    {
      return autoComplete;
    }

    public String getPad()
    {
      return pad;
    }
  }

  /// <summary>
  /// Layout of one repeat parent. The FormProperties constructor fills index, address, occurrence
  /// limits, padding, the bounding box, the flags and the children; right, bottom and the
  /// first-child coordinates stay 0 unless set elsewhere.
  /// </summary>
  public class RepeatGroup
  {
    private int index;
    private int left;
    private int top;
    private int width;
    private int height;
    private int right;
    private int bottom;
    private int topFirstChild;
    private int leftFirstChild;
    private int maxOccurs;
    private int minOccurs;
    private int verticalPadding;
    private String address;
    private List<RepeatChild> repeatChildren;
    private bool isBackground;
    private bool isHeader;

    public int getIndex()
    {
      return index;
    }

    public void setIndex(int index)
    {
      this.index = index;
    }

    public int getLeft()
    {
      return left;
    }

    public void setLeft(int left)
    {
      this.left = left;
    }

    public int getRight()
    {
      return right;
    }

    public void setRight(int right)
    {
      this.right = right;
    }

    public int getLeftFirstChild()
    {
      return leftFirstChild;
    }

    public void setLeftFirstChild(int leftFirstChild)
    {
      this.leftFirstChild = leftFirstChild;
    }

    public int getTopFirstChild()
    {
      return topFirstChild;
    }

    public void setTopFirstChild(int topFirst)
    {
      this.topFirstChild = topFirst;
    }

    public int getBottom()
    {
      return bottom;
    }

    public void setBottom(int bottom)
    {
      this.bottom = bottom;
    }

    public bool getIsBackground()
    {
      return isBackground;
    }

    public void setIsBackground(bool background)
    {
      this.isBackground = background;
    }

    public bool getIsHeader()
    {
      return isHeader;
    }

    public void setIsHeader(bool header)
    {
      this.isHeader = header;
    }

    public int getTop()
    {
      return top;
    }

    public void setTop(int top)
    {
      this.top = top;
    }

    public int getWidth()
    {
      return width;
    }

    public void setWidth(int width)
    {
      this.width = width;
    }

    public int getHeight()
    {
      return height;
    }

    public void setHeight(int height)
    {
      this.height = height;
    }

    public int getMaxOccurs()
    {
      return maxOccurs;
    }

    public void setMaxOccurs(int maxOccurs)
    {
      this.maxOccurs = maxOccurs;
    }

    public int getVerticalPadding()
    {
      return verticalPadding;
    }

    public void setVerticalPadding(int verticalPadding)
    {
      this.verticalPadding = verticalPadding;
    }

    public int getMinOccurs()
    {
      return minOccurs;
    }

    public void setMinOccurs(int minOccurs)
    {
      this.minOccurs = minOccurs;
    }

    public String getAddress()
    {
      return address;
    }

    public void setAddress(String address)
    {
      this.address = address;
    }

    public List<RepeatChild> getRepeatChildren()
    {
      return repeatChildren;
    }

    public void setRepeatChildren(List<RepeatChild> repeatChildren)
    {
      this.repeatChildren = repeatChildren;
    }

    /// <summary>
    /// Prefixes the name with the index and a dot: name "street" with i 2 gives "2.street".
    /// </summary>
    public string getRepeatLocalName(string name, int i)
    {
      return new StringBuilder().Append(i).Append('.').Append(name).ToString();
    }
  }

  /// <summary>
  /// One repeated field: its tab order and its userarea text, both taken from a repeat_child
  /// element.
  /// </summary>
  public class RepeatChild
  {
    private int taborder;
    private String userArea;

    public int getTabOrder()
    {
      return taborder;
    }

    public void setTabOrder(int taborder)
    {
      this.taborder = taborder;
    }

    public String getUserArea()
    {
      return userArea;
    }

    public void setUserArea(String userArea)
    {
      this.userArea = userArea;
    }
  }
}
