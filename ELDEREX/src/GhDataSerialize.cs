/*
 * Captures the current value of four kinds of Grasshopper input objects (value list, panel, number
 * slider and boolean toggle), stores it as XML and later writes it back onto a canvas object. Each
 * subclass is built in one of two ways. From a live object, its constructor sets Type and calls
 * GetFromObject to copy the guid, nickname, value and pivot. From an XmlNode, ReadXml fills only
 * Name, Guid and Value. WriteXml appends one element named after the kind, with name, guid and
 * value attributes, and ReadXml expects that same element name and those attributes. Set pushes
 * the stored value onto an object of the matching exact type and expires its solution so the
 * definition recomputes.
 */
using System;
using System.Linq;
using System.Xml;
using System.Globalization;
using System.Drawing;
using Rhino;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.Collections;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

using ELDEREX;

namespace ELDEREX
{
    /// <summary>
    /// DataSerialize generalize is abstract with a serialize function
    /// it is used to serialize and deserliaze thus data in the XML
    /// mostly used by the component DataXmlComposeCustomSerialize
    /// </summary>
    public abstract class GhDataSerialize : IXmlInterface
    {
        public Guid Guid { get; set; }
        public String Name { get; set; }
        /// <summary>
        /// Element name for this kind. Only the constructors that read a live object set it, so an
        /// instance built from XML keeps it null.
        /// </summary>
        public String Type;
        /// <summary>
        /// True only after GetFromObject accepted an object. It is neither written to nor read from
        /// XML.
        /// </summary>
        public bool IsValid { get; set; }
        /// <summary>
        /// Canvas pivot of the captured object. It is kept in memory only; no WriteXml here writes
        /// it.
        /// </summary>
        public PointF PointF { get; set; }


        /// <summary>
        /// Implementations compare the object's exact runtime type, so a subclass of the expected
        /// component type is rejected. On rejection they return false and leave IsValid false.
        /// </summary>
        public abstract bool GetFromObject(IGH_ActiveObject activeObject, string arg_specialCharacter, bool arg_IsSpecialCharacterInData);
        /// <summary>
        /// Implementations return false and change nothing when the object is not of their exact
        /// type. They do not compare Guid or Name, so the caller must pass the object that matches
        /// the stored data.
        /// </summary>
        public abstract bool Set(IGH_ActiveObject activeObject);

        /// <summary>
        /// Implementations append one child element to arg_rootNode and never reassign the ref
        /// parameter.
        /// </summary>
        public abstract void WriteXml(XmlDocument arg_xmlDocument, ref XmlNode arg_rootNode);
        public abstract void ReadXml(XmlNode arg_XmlNode);

    }

    /// <summary>
    /// Serliaze on data from ValueList GhComponent
    /// </summary>
    public class GhDataSerializeList : GhDataSerialize
    {
        public string Value;


        /// <summary>
        /// Only Name, Guid and Value are filled, so Type, IsValid and PointF keep their defaults.
        /// </summary>
        public GhDataSerializeList(XmlNode arg_XmlNode)
        {
            ReadXml(arg_XmlNode);
        }
        /// <summary>
        /// Type is set only on this path. WriteXml writes the literal element name rather than
        /// Type.
        /// </summary>
        public GhDataSerializeList(IGH_ActiveObject gH_ActiveObject, string arg_specialCharacter, bool arg_IsSpecialCharacterInData)
        {
            Type = "list";
            // The constructor discards GetFromObject's result. Check IsValid afterwards to know
            // whether the object was accepted.
            GetFromObject(gH_ActiveObject, arg_specialCharacter, arg_IsSpecialCharacterInData);
        }

        public override bool Set(IGH_ActiveObject activeObject)
        {
            bool valid = false;

            //----------------- LIST
            if (activeObject.GetType() == typeof(GH_ValueList))
            {
                valid = true;
                GH_ValueList component = activeObject as GH_ValueList;

                object currentvalue = component.SelectedItems[0];
                // Items are matched by the text of their Value, not their display name. For items
                // with values 1, 2 and 3 and a stored Value of "2", id becomes 1. The first match
                // wins when values repeat.
                int id = -1;
                for (int i = 0; i < component.ListItems.Count; i++)
                {
                    if (component.ListItems[i].Value.ToString() == Value)
                    {
                        id = i;
                        break;
                    }
                }
                // A value missing from the list throws rather than returning false, so callers
                // must handle both an exception and a false result.
                if (id == -1) throw new InvalidOperationException("DataSerializeList it wasn't possible to find the same number in the list of ");
                component.SelectItem(id);
                // Recomputes the list so downstream components receive the newly selected item.
                component.ExpireSolution(true);
            }
            return valid;
        }

        public override bool GetFromObject(IGH_ActiveObject activeObject, string arg_specialCharacter, bool arg_IsSpecialCharacterInData)
        {
            // The nickname filter keeps objects whose nickname contains arg_specialCharacter when
            // arg_IsSpecialCharacterInData is true, and objects without it when false. For
            // example, with "#" and true, a list named "#width" is captured and one named "width"
            // is skipped.
            bool valid = false;
            this.IsValid = false;

            //----------------- LIST
            if (activeObject.GetType() == typeof(GH_ValueList)
                && activeObject.NickName.Contains(arg_specialCharacter) == arg_IsSpecialCharacterInData)
            {
                valid = true;
                this.IsValid = true;
                GH_ValueList component = activeObject as GH_ValueList;
                this.Guid = activeObject.InstanceGuid;
                this.Name = activeObject.NickName;
                // Only the first selected item is recorded, as the text of its Value, which is
                // what Set compares against.
                this.Value = component.SelectedItems[0].Value.ToString();
                this.PointF = component.Attributes.Pivot;

            }
            return valid;
        }

        public override string ToString()
        {
            return "Component " + this.Type + " named " + this.Name
                + " with value =" + this.Value.ToString();
        }

        public override void ReadXml(XmlNode arg_XmlNode)
        {
            // Any other element name is ignored silently and leaves the fields unset. A matching
            // element must carry all three attributes, or InvalidOperationException is thrown.
            if (arg_XmlNode.Name.Equals("list"))
            {
                //name
                XmlAttribute xmlAttribute = arg_XmlNode.Attributes["name"];
                if (xmlAttribute != null)
                {
                    this.Name = xmlAttribute.Value;
                }
                else
                {
                    throw new InvalidOperationException("DataSerializeSlider node :  'name' not found.");
                }
                //guid
                xmlAttribute = arg_XmlNode.Attributes["guid"];
                if (xmlAttribute != null)
                {
                    string t = xmlAttribute.Value;
                    // new Guid throws FormatException when the attribute text is not a guid.
                    this.Guid = new Guid(t);
                }
                else
                {
                    throw new InvalidOperationException("DataSerializeList node :  'guid' not found.");
                }
                //value
                xmlAttribute = arg_XmlNode.Attributes["value"];
                if (xmlAttribute != null)
                {
                    this.Value = xmlAttribute.Value;
                }
                else
                {
                    throw new InvalidOperationException("DataSerializeList node : 'value' not found.");
                }
            }
        }


        public override void WriteXml(XmlDocument arg_xmlDocument, ref XmlNode arg_rootNode)
        {
            //create rootNode to appen all elemnt of this class
            XmlNode rootNodeList = arg_xmlDocument.CreateElement("list");
            //attribut name
            XmlAttribute xmlAttribute = arg_xmlDocument.CreateAttribute("name");
            // Attribute names here must stay identical to those ReadXml looks up, or reading back
            // throws.
            xmlAttribute.Value = this.Name;
            rootNodeList.Attributes.Append(xmlAttribute);
            //attribut guid
            xmlAttribute = arg_xmlDocument.CreateAttribute("guid");
            xmlAttribute.Value = this.Guid.ToString();
            rootNodeList.Attributes.Append(xmlAttribute);
            //attribut value
            xmlAttribute = arg_xmlDocument.CreateAttribute("value");
            // The value is written as stored text, so Set later matches it against item values
            // exactly as captured.
            xmlAttribute.Value = Value.ToString();
            rootNodeList.Attributes.Append(xmlAttribute);

            //link the inner to outter node
            arg_rootNode.AppendChild(rootNodeList);

        }
    }

    /// <summary>
    /// Serliaze on data from Panel GhComponent
    /// </summary>
    public class GhDataSerializePanel : GhDataSerialize
    {
        public string Value;
        public GhDataSerializePanel(XmlNode arg_XmlNode)
        {
            ReadXml(arg_XmlNode);
        }
        public GhDataSerializePanel(IGH_ActiveObject gH_ActiveObject, string arg_specialCharacter, bool arg_IsSpecialCharacterInData)
        {
            // The constructor does not use GetFromObject's result; IsValid records whether the
            // panel was accepted.
            Type = "panel";
            GetFromObject(gH_ActiveObject, arg_specialCharacter, arg_IsSpecialCharacterInData);
        }


        public override string ToString()
        {
            return "Component " + this.Type + " named " + this.Name
                  + " with value =" + this.Value.ToString();
        }

        public override bool Set(IGH_ActiveObject activeObject)
        {
            bool valid = false;

            if (activeObject.GetType() == typeof(GH_Panel))
            {
                valid = true;
                GH_Panel c = activeObject as GH_Panel;

                // Replaces the panel's typed text with the stored string.
                c.UserText = this.Value;
                c.ExpireSolution(true);
            }


            return valid;
        }

        public override bool GetFromObject(IGH_ActiveObject activeObject, string arg_specialCharacter, bool arg_IsSpecialCharacterInData)
        {
            bool valid = false;
            this.IsValid = false;

            //----------------- argument panel
            if (activeObject.GetType() == typeof(GH_Panel))
            {


                var c = (activeObject as GH_Panel);

                // Only panels with no wired sources, non-empty typed text and a non-empty nickname
                // qualify, so panels that show upstream data are skipped. The same nickname filter
                // as the other kinds follows.
                if (c.SourceCount == 0
                    && c.UserText != null && c.UserText.Length > 0
                    && activeObject.NickName.Length > 0
                    && activeObject.NickName.Contains(arg_specialCharacter) == arg_IsSpecialCharacterInData
                    )
                {
                    valid = true;
                    this.IsValid = true;
                    this.Guid = activeObject.InstanceGuid;
                    this.Name = activeObject.NickName;
                    // Stores the typed UserText, which Set writes back unchanged.
                    this.Value = c.UserText;
                    this.PointF = c.Attributes.Pivot;
                }
            }
            return valid;
        }

        public override void ReadXml(XmlNode arg_XmlNode)
        {
            // Same contract as the list reader: other element names are ignored, and a missing
            // attribute throws InvalidOperationException.
            if (arg_XmlNode.Name.Equals("panel"))
            {
                //name
                XmlAttribute xmlAttribute = arg_XmlNode.Attributes["name"];
                if (xmlAttribute != null)
                {
                    this.Name = xmlAttribute.Value;
                }
                else
                {
                    throw new InvalidOperationException("DataSerializePanel node :  'name' not found.");
                }
                //guid
                xmlAttribute = arg_XmlNode.Attributes["guid"];
                if (xmlAttribute != null)
                {
                    string t = xmlAttribute.Value;
                    this.Guid = new Guid(t);
                }
                else
                {
                    throw new InvalidOperationException("DataSerializePanel node :  'guid' not found.");
                }
                xmlAttribute = arg_XmlNode.Attributes["value"];
                if (xmlAttribute != null)
                {
                    this.Value = xmlAttribute.Value;
                }
                else
                {
                    throw new InvalidOperationException("DataSerializePanel node :  'value' not found.");
                }
            }

        }

        public override void WriteXml(XmlDocument arg_xmlDocument, ref XmlNode arg_rootNode)
        {
            //create rootNode to appen all elemnt of this class
            XmlNode rootNodeList = arg_xmlDocument.CreateElement("panel");
            //attribut name
            XmlAttribute xmlAttribute = arg_xmlDocument.CreateAttribute("name");
            xmlAttribute.Value = this.Name;
            rootNodeList.Attributes.Append(xmlAttribute);
            //attribut guid
            xmlAttribute = arg_xmlDocument.CreateAttribute("guid");
            xmlAttribute.Value = this.Guid.ToString();
            rootNodeList.Attributes.Append(xmlAttribute);
            //attribut value
            xmlAttribute = arg_xmlDocument.CreateAttribute("value");
            xmlAttribute.Value = Value.ToString();
            rootNodeList.Attributes.Append(xmlAttribute);



            //link the inner to outter node
            arg_rootNode.AppendChild(rootNodeList);

        }


    }
    /// <summary>
    /// Serliaze on data from Slider GhComponent
    /// </summary>
    public class GhDataSerializeSlider : GhDataSerialize
    {
        /// <summary>
        /// Decimal, the type of the slider's own Value, so capture and Set assign it without
        /// conversion.
        /// </summary>
        public decimal Value;



        public GhDataSerializeSlider(XmlNode arg_XmlNode)
        {
            ReadXml(arg_XmlNode);
        }
        public GhDataSerializeSlider(IGH_ActiveObject gH_ActiveObject, string arg_specialCharacter, bool arg_IsSpecialCharacterInData)
        {
            Type = "slider";
            GetFromObject(gH_ActiveObject, arg_specialCharacter, arg_IsSpecialCharacterInData);
        }

        public override bool Set(IGH_ActiveObject activeObject)
        {
            bool valid = false;

            //--------------------------- SLIDER
            if (activeObject.GetType() == typeof(GH_NumberSlider))
            {
                valid = true;
                GH_NumberSlider c = activeObject as GH_NumberSlider;
                c.Slider.Value = Value;
                // Expiring with recompute makes downstream components use the restored number.
                c.ExpireSolution(true);

            }

            return valid;
        }

        public override bool GetFromObject(IGH_ActiveObject activeObject, string arg_specialCharacter, bool arg_IsSpecialCharacterInData)
        {
            bool valid = false;
            this.IsValid = false;


            //-------------------- NUMBERd SLIDER
            if (activeObject.GetType() == typeof(GH_NumberSlider)
                && activeObject.NickName.Contains(arg_specialCharacter) == arg_IsSpecialCharacterInData
                )
            {
                // Same exact-type check and nickname filter as the other kinds.
                valid = true;
                this.IsValid = true;
                GH_NumberSlider c = activeObject as GH_NumberSlider;
                this.Guid = activeObject.InstanceGuid;
                this.Name = activeObject.NickName;
                this.Value = c.Slider.Value;
                this.PointF = c.Attributes.Pivot;
            }



            return valid;

        }

        public override string ToString()
        {
            return "Component " + this.Type + " named " + this.Name
                + " with value =" + this.Value.ToString();
        }

        public override void ReadXml(XmlNode arg_XmlNode)
        {
            // Ignores other element names and throws on a missing name, guid or value attribute,
            // like the list and panel readers.
            if (arg_XmlNode.Name.Equals("slider"))
            {
                //name
                XmlAttribute xmlAttribute = arg_XmlNode.Attributes["name"];
                if (xmlAttribute != null)
                {
                    this.Name = xmlAttribute.Value;
                }
                else
                {
                    throw new InvalidOperationException("DataSerializeSlider node :  'name' not found.");
                }
                //guid
                xmlAttribute = arg_XmlNode.Attributes["guid"];
                if (xmlAttribute != null)
                {
                    string t = xmlAttribute.Value;
                    this.Guid = new Guid(t);
                }
                else
                {
                    throw new InvalidOperationException("DataSerializeSlider node :  'guid' not found.");
                }
                //value
                xmlAttribute = arg_XmlNode.Attributes["value"];
                if (xmlAttribute != null)
                {
                    string valStr = xmlAttribute.Value;
                    try
                    {
                        // The value is written with the invariant culture. Text that does not read
                        // that way is read with the current culture, as older files were written.
                        decimal parsed;
                        // Example: "1.5" parses here as 1.5. "1,5" fails, since NumberStyles.Float
                        // allows no group separator, and falls through to Convert.ToDecimal. In a
                        // culture with a comma decimal separator, that also gives 1.5.
                        if (decimal.TryParse(valStr, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                            this.Value = parsed;
                        else
                            this.Value = Convert.ToDecimal(valStr);
                    }
                    catch (System.OverflowException)
                    {
                        // Conversion failures are only logged to the console. Value keeps what it
                        // held, 0 for an object built from XML, and no exception reaches the
                        // caller.
                        System.Console.WriteLine(
                            "The conversion from string to decimal overflowed.");
                    }
                    catch (System.FormatException)
                    {
                        System.Console.WriteLine(
                            "The string is not formatted as a decimal.");
                    }
                    catch (System.ArgumentNullException)
                    {
                        System.Console.WriteLine(
                            "The string is null.");
                    }

                }
                else
                {
                    throw new InvalidOperationException("DataSerializeSlider node :  'value' not found.");
                }
            }
        }


        public override void WriteXml(XmlDocument arg_xmlDocument, ref XmlNode arg_rootNode)
        {
            //create rootNode to appen all elemnt of this class 
            XmlNode rootNodeSlider = arg_xmlDocument.CreateElement("slider");
            //attribut name
            XmlAttribute xmlAttribute = arg_xmlDocument.CreateAttribute("name");
            xmlAttribute.Value = this.Name;
            rootNodeSlider.Attributes.Append(xmlAttribute);
            //attribut guid
            xmlAttribute = arg_xmlDocument.CreateAttribute("guid");
            xmlAttribute.Value = this.Guid.ToString();
            rootNodeSlider.Attributes.Append(xmlAttribute);
            //attribut value
            xmlAttribute = arg_xmlDocument.CreateAttribute("value");
            // Invariant output uses a point decimal separator, so ReadXml's first, invariant parse
            // reads it back in any culture.
            xmlAttribute.Value = Value.ToString(CultureInfo.InvariantCulture);
            rootNodeSlider.Attributes.Append(xmlAttribute);


            //link the inner to outter node
            arg_rootNode.AppendChild(rootNodeSlider);

        }

    }
    /// <summary>
    /// Serliaze on data from Toggle GhComponent
    /// </summary>
    public class GhDataSerializeToggle : GhDataSerialize
    {
        public bool Value;

        public GhDataSerializeToggle(XmlNode arg_XmlNode)
        {
            ReadXml(arg_XmlNode);
        }
        public GhDataSerializeToggle(IGH_ActiveObject gH_ActiveObject, string arg_specialCharacter, bool arg_IsSpecialCharacterInData)
        {
            // Type is set only when capturing from a live toggle.
            Type = "toggle";
            GetFromObject(gH_ActiveObject, arg_specialCharacter, arg_IsSpecialCharacterInData);
        }

        public override string ToString()
        {
            return "Component " + this.Type + " named " + this.Name
                + " with value =" + this.Value.ToString();
        }

        public override bool GetFromObject(IGH_ActiveObject activeObject, string arg_specialCharacter, bool arg_IsSpecialCharacterInData)
        {
            bool valid = false;
            this.IsValid = false;

            //----------------- BOOLEAN TOGGLE 
            if (activeObject.GetType() == typeof(GH_BooleanToggle)
                && activeObject.NickName.Contains(arg_specialCharacter) == arg_IsSpecialCharacterInData
                )
            {
                // Same exact-type check and nickname filter as the other kinds.
                valid = true;
                this.IsValid = true;
                GH_BooleanToggle c = activeObject as GH_BooleanToggle;
                this.Guid = activeObject.InstanceGuid;
                this.Name = activeObject.NickName;
                this.Value = c.Value;
                this.PointF = c.Attributes.Pivot;
            }
            return valid;
        }



        public override bool Set(IGH_ActiveObject activeObject)
        {
            bool valid = false;
            if (activeObject.GetType() == typeof(GH_BooleanToggle))
            {
                valid = true;
                GH_BooleanToggle c = activeObject as GH_BooleanToggle;
                c.Value = this.Value;
                // Expiring with recompute propagates the restored state downstream.
                c.ExpireSolution(true);
            }

            return valid;
        }
        public override void ReadXml(XmlNode arg_XmlNode)
        {
            // Ignores other element names and throws on a missing attribute, like the other
            // readers.
            if (arg_XmlNode.Name.Equals("toggle"))
            {
                //name
                XmlAttribute xmlAttribute = arg_XmlNode.Attributes["name"];
                if (xmlAttribute != null)
                {
                    this.Name = xmlAttribute.Value;
                }
                else
                {
                    throw new InvalidOperationException("DataSerializeSlider node :  'name' not found.");
                }
                //guid
                xmlAttribute = arg_XmlNode.Attributes["guid"];
                if (xmlAttribute != null)
                {
                    string t = xmlAttribute.Value;
                    this.Guid = new Guid(t);
                }
                else
                {
                    throw new InvalidOperationException("DataSerializeSlider node :  'guid' not found.");
                }
                //value
                xmlAttribute = arg_XmlNode.Attributes["value"];
                if (xmlAttribute != null)
                {
                    string valStr = xmlAttribute.Value;
                    try
                    {
                        // Convert.ToBoolean accepts "True" or "False" in any letter case, which
                        // covers what bool.ToString writes in WriteXml.
                        this.Value = Convert.ToBoolean(valStr);
                    }
                    catch (System.Exception)
                    {
                        // A failed conversion is only logged. Value stays as it was, false for an
                        // object built from XML.
                        Console.WriteLine(
                            "The conversion from string to bool not worked");
                    }

                }
                else
                {
                    throw new InvalidOperationException("DataSerializeToggle node :  'value' not found.");
                }
            }

        }
        public override void WriteXml(XmlDocument arg_xmlDocument, ref XmlNode arg_rootNode)
        {
            //create rootNode to appen all elemnt of this class
            XmlNode rootNodeData = arg_xmlDocument.CreateElement("toggle");
            //attribut name
            XmlAttribute xmlAttribute = arg_xmlDocument.CreateAttribute("name");
            xmlAttribute.Value = this.Name;
            rootNodeData.Attributes.Append(xmlAttribute);
            //attribut guid
            xmlAttribute = arg_xmlDocument.CreateAttribute("guid");
            xmlAttribute.Value = this.Guid.ToString();
            rootNodeData.Attributes.Append(xmlAttribute);
            //attribut value
            xmlAttribute = arg_xmlDocument.CreateAttribute("value");
            // bool.ToString writes "True" or "False", which Convert.ToBoolean reads back.
            xmlAttribute.Value = Value.ToString();
            rootNodeData.Attributes.Append(xmlAttribute);

            //link the inner to outter node
            arg_rootNode.AppendChild(rootNodeData);
        }
    }
}
