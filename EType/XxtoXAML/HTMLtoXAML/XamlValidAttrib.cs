/*
 * Builds a lookup from the short names of WPF flow-document and related element types to the names
 * of their public instance properties, then answers whether an attribute name is listed for an
 * element name. The constructor fills the table by reflection and adds "xml:space" to the
 * FlowDocument entry by hand. Callers reach the single object through Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Documents;

namespace EType.XxtoXAML.HTMLtoXAML
{
    public class XamlValidAttrib
    {
        private static XamlValidAttrib _instance;
        private XamlValidAttrib()
        {
            AddXamlAttribList(typeof(FlowDocument));
            AddXamlAttribList(typeof(Run));
            AddXamlAttribList(typeof(Span));
            AddXamlAttribList(typeof(Hyperlink));
            AddXamlAttribList(typeof(Section));
            AddXamlAttribList(typeof(List));
            AddXamlAttribList(typeof(ListItem));
            AddXamlAttribList(typeof(LineBreak));
            AddXamlAttribList(typeof(Paragraph));
            AddXamlAttribList(typeof(System.Windows.Controls.Image));
            AddXamlAttribList(typeof(InlineUIContainer));
            AddXamlAttribList(typeof(BlockUIContainer));
            AddXamlAttribList(typeof(Table));
            AddXamlAttribList(typeof(TableColumn));
            AddXamlAttribList(typeof(TableRowGroup));
            AddXamlAttribList(typeof(TableRow));
            AddXamlAttribList(typeof(TableCell));
            // The FlowDocument entry exists because it was added above; "xml:space" is not a CLR
            // property, so reflection alone would not list it.
            List<string> flowdocumentlist = _map["FlowDocument"] as List<string>;
            flowdocumentlist.Add("xml:space");
        }

        public static XamlValidAttrib Instance
        {
            get
            {
                // Created on first read; later reads return the same object.
                if (_instance == null)
                {
                    _instance = new XamlValidAttrib();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Keys are Type.Name without namespace, so the Image control is stored under "Image".
        /// </summary>
        readonly Hashtable _map = new Hashtable();
        private void AddXamlAttribList(Type type)
        {
            List<string> newlist = new List<string>();
            // Inherited public properties are included, so Run also lists properties declared on
            // its base types.
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo pi in properties)
            {
                newlist.Add(pi.Name);
            }
            _map[type.Name] = newlist;
        }

        public bool CheckXamlAttribValid(string name, string attribname)
        {
            // An unknown element name yields null here and so false; the Contains match is
            // case-sensitive, so "fontsize" fails where "FontSize" passes.
            List<string> list = _map[name] as List<string>;
            if (list == null)
            {
                return false;
            }

            return list.Contains(attribname);
        }
    }
}
