/*
 * Loads element type and template definitions from one XML config into CustomizationCache, then
 * reads two element XML files and gives both element arrays to dgmComparer1 as the two sides of
 * the comparison. The config must be imported before the element files are read, because
 * GetElements builds every element through CustomizationCache.CreateElement. Double-clicked
 * elements are reported on the console.
 */
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MelveRel.Controls.DiagramComparer.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            LoadFile();
            dgmComparer1.DoubleClickedElement += DgmComparer1_DoubleClickedElement; ;
        }
        void LoadFile()
        {
            string xmlAppConfig = $@"D:\SydevikProjectsSVN__Dev\GraphicMap\GraphicMap3.0\dll\ElementConfig.xml";
            CustomizationCache.ImportElementType(xmlAppConfig);
            CustomizationCache.ImportTemplate(xmlAppConfig);

            string path = "/root/elements/element";
            // Both files are read with the same XPath, so only element nodes directly under root
            // are taken.
            var element = GetElements($@"D:\111_1.xml", path);
            var element1 = GetElements($@"D:\111_2.xml", path);
            dgmComparer1.AddElements(element.ToArray(), element1.ToArray());
        }
        private List<IElement> GetElements(string xmlFileName, string xmlPath)
        {
            List<IElement> elements = new List<IElement>();
            // A missing file yields an empty list, so that side of the comparison is empty rather
            // than failing.
            if (!File.Exists(xmlFileName)) return elements;
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(xmlFileName);
            var root = xmlDocument.SelectSingleNode("root");
            // A document without a top-level root node, or with an empty one, also yields an empty
            // list.
            if (root == null || root.ChildNodes.Count == 0) return elements;
            XmlNodeList nodeList = xmlDocument.SelectNodes(xmlPath);
            if (nodeList != null
                && nodeList.Count > 0)
            {
                foreach (XmlElement node in nodeList)
                {
                    IElement ielement = null;
                    // GetAttribute returns an empty string when typeID is absent, so such nodes
                    // take the else branch.
                    if (!string.IsNullOrEmpty(node.GetAttribute("typeID")))
                    {
                        var attr = node.Attributes["typeID"];
                        if (attr != null)
                        {
                            string typeID = attr.Value;
                            ielement = CustomizationCache.CreateElement(typeID, node.OuterXml);
                        }
                    }
                    else
                    {
                        // Nodes without a typeID are still created, using an empty type ID and
                        // their full XML.
                        ielement = CustomizationCache.CreateElement(string.Empty, node.OuterXml);
                    }
                    // Nodes the cache returns null for are dropped.
                    if (ielement != null) elements.Add(ielement);
                }
            }
            return elements;
        }
        private void DgmComparer1_DoubleClickedElement(IDiagram arg1, string arg2, string arg3)
        {
            // For example, arguments "a" and "b" print "a/b".
            Console.WriteLine(arg2 + "/" + arg3);
        }
    }
}
