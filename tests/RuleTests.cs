/*
 * Checks MenuDataClass and the grid converters apart from the menu flows. Entry builds entries
 * directly in a bare TreeView, and a MenuDataClass built from that tree is queried by address.
 * ReadXML is fed a file with a DTD. Only the converter test shows a MainForm, so it can reach the
 * grid items of a selected folder.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using JalsaVik;
using Xunit;

namespace JalsaVik.Tests
{
    // The rules that saving, opening and the property grid rest on.
    public class RuleTests
    {
        /// <summary>
        /// Adds the entry as the last child and returns it, so calls can nest to build deeper
        /// levels.
        /// </summary>
        private static CustomTreeNodeClass Entry(TreeNode parent, string command)
        {
            CustomTreeNodeClass node = new CustomTreeNodeClass();
            node.itemProperty.Command = command;
            parent.Nodes.Add(node);
            return node;
        }

        [Fact]
        public void SelectDataSetKeepsDirectChildrenOnly()
        {
            TreeView tree = new TreeView();
            tree.Nodes.Add(new CustomTreeNodeClass("Top"));
            CustomTreeNodeClass folder = Entry(tree.Nodes[0], "menu");
            Entry(tree.Nodes[0], "exec");
            // The folder's subfolder is 0101 and its exec child is 010101; the blank entry then
            // becomes 0102.
            Entry(Entry(folder, "menu"), "exec");
            Entry(folder, "blank");

            MenuDataClass data = new MenuDataClass(new MenuPropertyClass(), tree);
            Func<string, string> addresses = a => string.Join(",", data.SelectDataSet(a).Rows.Cast<DataRow>().Select(r => r["Address"]));
            // The empty address selects top-level entries. Each query returns only the direct
            // children of the given address, never deeper ones.
            Assert.Equal("01,02", addresses(""));
            Assert.Equal("0101,0102", addresses("01"));
            Assert.Equal("010101", addresses("0101"));
        }

        [Fact]
        public void ReadXmlRefusesAFileWithADtd()
        {
            string path = Path.GetTempFileName();
            try
            {
                // An internal DTD subset that declares an entity; reading must throw rather than
                // expand it.
                File.WriteAllText(path, "<?xml version=\"1.0\"?><!DOCTYPE MenuDataSet [<!ENTITY x \"y\">]><MenuDataSet><Ver TopMenuName=\"&x;\" /></MenuDataSet>");
                Assert.Throws<XmlException>(() => new MenuDataClass().ReadXML(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ConvertersLockTheOptionsOfAFolder()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                TreeView tree = (TreeView)typeof(MainForm).GetField("treeView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                PropertyGrid grid = (PropertyGrid)typeof(MainForm).GetField("propertyGrid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                // The command is written "Menu" with a capital M, and the options are still
                // expected to lock as for a folder.
                CustomTreeNodeClass folder = Entry(tree.Nodes[0], "Menu");
                tree.SelectedNode = folder;
                // The selected object's items are reached through the selected item's parent, then
                // looked up by property name.
                GridItemCollection items = grid.SelectedGridItem.Parent.GridItems;
                ITypeDescriptorContext command = (ITypeDescriptorContext)items["Command"];
                ITypeDescriptorContext intent = (ITypeDescriptorContext)items["Intent"];

                Assert.False(command.PropertyDescriptor.Converter.GetStandardValuesSupported(command));
                Assert.False(intent.PropertyDescriptor.Converter.CanConvertFrom(intent, typeof(string)));

                // No reselection follows. The converters give exec, disable and blank as the only
                // choices and let Intent take text, so they read the current command each time
                // they are asked.
                folder.itemProperty.Command = "exec";
                Assert.True(command.PropertyDescriptor.Converter.GetStandardValuesSupported(command));
                Assert.True(command.PropertyDescriptor.Converter.GetStandardValuesExclusive(command));
                Assert.Equal(new[] { "exec", "disable", "blank" }, command.PropertyDescriptor.Converter.GetStandardValues(command).Cast<string>());
                Assert.True(intent.PropertyDescriptor.Converter.CanConvertFrom(intent, typeof(string)));
            }
        }
    }
}
