/*
 * Base for an endpoint's effect pages. A page applies when the endpoint's jack type and data flow
 * match its own, reads driver values through GlobalClass with the profile default as fallback, and
 * writes or restores them as a profile APO element. m_PropertySet lists the page's properties with
 * their type and default, and EnablePropertyName picks the on/off properties that also drive the
 * status panel. EndpointObject must be set before any read or write, because every driver call
 * uses its DevInfo.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using CommonUIObject;

namespace APO_CPL
{
    /// <summary>
    /// An effect page of one endpoint. Its profile XML is
    /// &lt;APO Name="page Name"&gt;&lt;Property Name=".." Value=".."/&gt;&lt;/APO&gt;.
    /// </summary>
    public class IAPOInterface : ISkinUIElement
    {
        public IEndpointInterface EndpointObject;
        public EDataFlow m_DataFlow;
        public FormFactor m_JackType;
        // Row i: { enable property, status name in the status panel (or null) }
        public string[,] EnablePropertyName;
        public Button m_TitleBtn;

        /// <summary>
        /// Jack type and data flow must both match; a subclass can override the test.
        /// </summary>
        public virtual bool IsSupported(DEVICEINFO DevInfo)
        {
            return DevInfo.JackType == m_JackType && DevInfo.DataFlow == m_DataFlow;
        }

        public override int EventHandlerMapping()
        {
            // TitleBtn is a resource rather than a named element; MainWindow recognizes it by
            // reference as the sender of JackPopupMenu_Click.
            m_TitleBtn = (Button)m_UI.Resources["TitleBtn"];
            return base.EventHandlerMapping();
        }

        /// <summary>
        /// Shows the state of each enable property under its status name in the status panel.
        /// </summary>
        public virtual void EffectSync(int ComponentType, int EventId)
        {
            // Does nothing while the status panel is missing or when this page does not apply to
            // its endpoint.
            if (GlobalClass.StatusPanel == null || GlobalClass.StatusPanel.m_UI == null || !IsSupported(EndpointObject.DevInfo))
            {
                return;
            }
            for (int i = 0; i < EnablePropertyName.GetLength(0); i++)
            {
                // Rows with no status name are skipped, and so are names that the panel does not
                // contain.
                FrameworkElement status = (EnablePropertyName[i, 1] == null) ? null :
                    GlobalClass.StatusPanel.m_UI.FindName(EnablePropertyName[i, 1]) as FrameworkElement;
                if (status != null)
                {
                    // Any nonzero driver value enables the element: "0" disables it, while "1" or
                    // "3" enables it.
                    status.IsEnabled = Convert.ToUInt32(DriverValue(EnablePropertyName[i, 0]), GlobalClass.NumberFormatBy_enUS) != 0;
                }
            }
        }

        private ProfilePropertySet FindProperty(string Name)
        {
            // Linear search by Name; the first match wins, and null means not found.
            foreach (ProfilePropertySet property in m_PropertySet.Values)
            {
                if (property.Name == Name)
                {
                    return property;
                }
            }
            return null;
        }

        // The value the driver holds, or the install value when it holds none.
        private Object DriverValue(string Name)
        {
            ProfilePropertySet property = FindProperty(Name);
            Object value = null;
            // Read with the entry's declared type and its default value.
            GlobalClass.GetPropertyValue(EndpointObject.DevInfo, Name, null, ref value, property.ValueType, property.DefaultValue, false);
            return value;
        }

        private string GenerateXMLString(IEnumerable<string> Names)
        {
            // The page's own name, each property name and each value are all XML-escaped.
            string xml = "\t\t<APO Name=\"" + GlobalClass.XamlEncoder(Name) + "\">\r\n";
            foreach (string name in Names)
            {
                // Values are formatted in en-US, so 0.5 is written "0.5" and reads back under the
                // same rules in SetPropertyValue.
                xml += "\t\t\t<Property Name=\"" + GlobalClass.XamlEncoder(name) + "\" Value=\"" +
                       GlobalClass.XamlEncoder(Convert.ToString(DriverValue(name), GlobalClass.NumberFormatBy_enUS)) + "\" />\r\n";
            }
            return xml + "\t\t</APO>\r\n";
        }

        public string GenerateXMLPropertyString()
        {
            // The full profile: every property of the page.
            List<string> names = new List<string>();
            foreach (ProfilePropertySet property in m_PropertySet.Values)
            {
                names.Add(property.Name);
            }
            return GenerateXMLString(names);
        }

        public string GenerateXMLUIFunctionString()
        {
            // Only the enable properties, taken from column 0 of EnablePropertyName.
            List<string> names = new List<string>();
            for (int i = 0; i < EnablePropertyName.GetLength(0); i++)
            {
                names.Add(EnablePropertyName[i, 0]);
            }
            return GenerateXMLString(names);
        }

        /// <summary>
        /// Writes the values of one &lt;APO&gt; element of a profile to the driver.
        /// </summary>
        public void SetPropertyValue(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced in the text are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            foreach (XmlElement element in doc.DocumentElement.GetElementsByTagName("Property"))
            {
                // Names the page does not know are skipped, so a profile that lists extra
                // properties still loads.
                ProfilePropertySet property = FindProperty(element.GetAttribute("Name"));
                if (property != null)
                {
                    // The text is converted to the declared type with en-US rules, so "0.5"
                    // becomes the double 0.5; text that does not parse makes ChangeType throw out
                    // of this method.
                    GlobalClass.SetPropertyValue(EndpointObject.DevInfo, property.Name,
                        Convert.ChangeType(element.GetAttribute("Value"), property.ValueType, GlobalClass.NumberFormatBy_enUS), null);
                }
            }
        }
    }
}
