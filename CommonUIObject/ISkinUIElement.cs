using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using APO_CPL;

namespace CommonUIObject
{
    /// <summary>
    /// A part of the screen whose look is loose XAML in the current skin folder.
    /// </summary>
    public class ISkinUIElement
    {
        /// <summary>
        /// One effect property a page saves in a profile: its driver name, value type and install value.
        /// </summary>
        public class ProfilePropertySet
        {
            public string Name;
            public Type ValueType;
            public Object DefaultValue;

            public ProfilePropertySet(string Name, string Value, Type ValueType, Object DefaultValue)
            {
                this.Name = Name;
                this.ValueType = ValueType;
                this.DefaultValue = DefaultValue;
            }

            // Nothing reads the UI name and type, so they are not kept.
            public ProfilePropertySet(string Name, string Value, Type ValueType, Object DefaultValue, string UIName, Type UIType)
                : this(Name, Value, ValueType, DefaultValue)
            {
            }
        }

        public string Name;
        public string m_UIFileName;
        public FrameworkElement m_UI = null;
        public bool m_CanClose = false;
        public Dictionary<int, ProfilePropertySet> m_PropertySet;

        /// <summary>
        /// Loads the UI from the current skin; a second call (after a skin change) unloads the old one first.
        /// </summary>
        public virtual void MakeUp()
        {
            if (m_UI != null)
            {
                UnloadUI(this, null);
            }
            m_UI = (FrameworkElement)LoadUIFromXAML(GlobalClass.SkinPath + m_UIFileName);
            if (m_UI != null)
            {
                EventHandlerMapping();
            }
        }

        public virtual void GetUIValue(Object arg1, Object arg2)
        {
        }

        public virtual void UnloadUI(Object sender, RoutedEventArgs e)
        {
            if (m_UI is Window)
            {
                ((Window)m_UI).Closing -= Window_Closing;
            }
            RemoveFromVisualTree(m_UI);
            m_UI = null;
        }

        public virtual int EventHandlerMapping()
        {
            if (m_UI is Window)
            {
                ((Window)m_UI).Closing += Window_Closing;
            }
            return 0;
        }

        /// <summary>
        /// A window of this element that is closed while m_CanClose is false hides instead.
        /// </summary>
        protected void Window_Closing(Object sender, CancelEventArgs e)
        {
            if (!m_CanClose)
            {
                e.Cancel = true;
                ((Window)sender).Hide();
            }
        }

        /// <summary>
        /// The object a XAML file describes, or null when it can't be loaded.
        /// </summary>
        public static Object LoadUIFromXAML(string path)
        {
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    return XamlReader.Load(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A deep copy of an element, such as a jack item from the main window's resources.
        /// </summary>
        public static Object CloneUIObject(Object source)
        {
            return XamlReader.Parse(XamlWriter.Save(source));
        }

        public static void RemoveFromVisualTree(FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }
            if (element.Parent is Panel)
            {
                ((Panel)element.Parent).Children.Remove(element);
            }
            else if (element.Parent is ContentControl)
            {
                ((ContentControl)element.Parent).Content = null;
            }
            else if (element.Parent is Decorator)
            {
                ((Decorator)element.Parent).Child = null;
            }
        }
    }
}
