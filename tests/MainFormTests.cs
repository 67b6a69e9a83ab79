/*
 * Tests a shown MainForm from end to end. xUnit creates a fresh instance per test, so each test
 * gets its own form. The tests reach the form's private tree, property grid, menu items and status
 * label by reflection. They act through selection changes, menu clicks and raised grid or key
 * events. Helpers select a node before each click, so every command acts on that node. AddItems
 * renames each new entry through a raised grid change so the tests can check titles. Parallel runs
 * are turned off for the assembly because Answer searches every open form other than this test's,
 * so forms from tests running at the same time could supply its buttons.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JalsaVik;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalsaVik.Tests
{
    // Drives a shown MainForm through its menu items, as a user would.
    public class MainFormTests : IDisposable
    {
        private readonly MainForm form = new MainForm();

        public MainFormTests()
        {
            // Show raises the form's Load event and creates its window handles before any test
            // step runs. The exit test later reads Visible to see whether the form stayed open.
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>
        /// A misspelt private field name makes GetField return null and the call throw
        /// NullReferenceException. A wrong T throws InvalidCastException.
        /// </summary>
        private T Field<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private TreeView Tree { get { return Field<TreeView>("treeView"); } }

        /// <summary>
        /// The tests expect a fresh form to hold exactly one top-level node, titled Top.
        /// </summary>
        private CustomTreeNodeClass Root { get { return (CustomTreeNodeClass)Tree.Nodes[0]; } }

        private ToolStripMenuItem Item(string name)
        {
            return Field<ToolStripMenuItem>(name);
        }

        // Selects the node and clicks the menu item on it.
        private void Click(TreeNode node, string menuItem)
        {
            // The menu handlers act on the tree's selection, so the node is selected before the
            // click is raised.
            Tree.SelectedNode = node;
            Item(menuItem).PerformClick();
        }

        private CustomTreeNodeClass Node(TreeNode parent, int index)
        {
            return (CustomTreeNodeClass)parent.Nodes[index];
        }

        private string Titles(TreeNode parent)
        {
            // Joins the BtnTitle of each direct child with commas; for example, children titled A,
            // C and B give "A,C,B". The cast throws if any child is a plain TreeNode.
            return string.Join(",", parent.Nodes.Cast<CustomTreeNodeClass>().Select(n => n.itemProperty.BtnTitle));
        }

        // Adds items titled by the names into the parent, as the grid would rename them.
        private void AddItems(TreeNode parent, params string[] titles)
        {
            foreach (string title in titles)
            {
                Click(parent, "itemToolStripMenuItem");
                // Adding with a folder selected appends, so the new item is the parent's last
                // child.
                CustomTreeNodeClass added = Node(parent, parent.Nodes.Count - 1);
                // The new node is selected so that the grid change raised below applies to it.
                Tree.SelectedNode = added;
                added.itemProperty.BtnTitle = title;
                // Lets the form react to the new title as it would to an edit in the grid.
                ChangeProperty();
            }
        }

        private void ChangeProperty()
        {
            PropertyGrid grid = Field<PropertyGrid>("propertyGrid");
            // Calls the grid's protected OnPropertyValueChanged, which raises
            // PropertyValueChanged. The changed item and old value are null, so the handler only
            // learns that the selected node changed.
            typeof(PropertyGrid).GetMethod("OnPropertyValueChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(grid, new object[] { new PropertyValueChangedEventArgs(null, null) });
        }

        /// <summary>
        /// For example, "items : 5 / 1000" for the root plus four added entries.
        /// </summary>
        private string Counter { get { return Field<ToolStripStatusLabel>("toolLabel_TotalItemCounter").Text; } }

        // Clicks the buttons, one a tick, in the dialogs that open over the form.
        private void Answer(params string[] buttons)
        {
            // Position in buttons of the next one to click. It advances only when a matching
            // button is found, so a dialog that has not opened yet is retried on a later tick.
            int next = 0;
            // A Windows Forms timer ticks on the UI thread, so it also fires inside a modal
            // dialog's message loop while the caller's click is still blocked.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Looks only at buttons placed directly on each other open form; buttons nested in
                // panels are missed. The first button whose text matches wins.
                Button button = Application.OpenForms.Cast<Form>().Where(f => f != form)
                    .SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.Text == buttons[next]);
                if (button != null)
                {
                    // Disposing stops the timer before the last click. A further tick would read
                    // buttons[next] past the end of the array.
                    if (++next == buttons.Length)
                    {
                        timer.Dispose();
                    }
                    button.PerformClick();
                }
            };
            // Started before the caller's blocking click, so the first tick runs only once a
            // dialog loop pumps messages.
            timer.Start();
        }

        [Fact]
        public void StartShowsTheTopEntryAndTheCounter()
        {
            Assert.Equal("Top", Root.Text);
            // A fresh form counts only the root and has no file name yet.
            Assert.Equal("items : 1 / 1000", Counter);
            Assert.Equal("Untitled", form.Text);
        }

        [Fact]
        public void AddAppendsIntoFoldersAndInsertsBeforeLeaves()
        {
            Click(Root, "folderToolStripMenuItem");
            CustomTreeNodeClass folder = Node(Root, 0);
            // A folder gets the menu command, and the first change marks the title with [*].
            Assert.Equal("New Folder", folder.Text);
            Assert.Equal("menu", folder.itemProperty.Command);
            Assert.Equal("[*]Untitled", form.Text);

            Click(folder, "itemToolStripMenuItem");
            Click(folder, "itemToolStripMenuItem");
            // With a folder selected, adding appends, so the second item sits at index 1.
            Assert.Equal("exec", Node(folder, 1).itemProperty.Command);

            // With a leaf selected, the new folder is inserted before it, at the leaf's old index.
            Click(Node(folder, 1), "folderToolStripMenuItem");
            Assert.Equal("New Item,New Folder,New Item", Titles(folder));
            // The count is five: the root, the folder and the three entries inside it.
            Assert.Equal("items : 5 / 1000", Counter);
        }

        [Fact]
        public void MoveUpAndDownKeepTheEntry()
        {
            AddItems(Root, "A", "B", "C");
            CustomTreeNodeClass c = Node(Root, 2);
            c.itemProperty.Command = "disable";

            Click(c, "upToolStripMenuItem");
            Assert.Equal("A,C,B", Titles(Root));
            // The selection follows the moved entry, and its options move with it.
            Assert.Equal("disable", ((CustomTreeNodeClass)Tree.SelectedNode).itemProperty.Command);
            // The moved entry's icon is recomputed for its new position.
            Assert.Equal(22, Node(Root, 1).ImageIndex);

            Click(Node(Root, 0), "downToolStripMenuItem");
            Assert.Equal("C,A,B", Titles(Root));
            Tree.SelectedNode = Node(Root, 0);
            // Up is disabled on the first sibling and down on the last.
            Assert.False(Item("upToolStripMenuItem").Enabled);
            Assert.True(Item("downToolStripMenuItem").Enabled);

            Tree.SelectedNode = Node(Root, 2);
            Assert.False(Item("downToolStripMenuItem").Enabled);
            Assert.True(Item("upToolStripMenuItem").Enabled);
        }

        [Fact]
        public void PastedCopyIsIndependentOfTheOriginal()
        {
            Click(Root, "folderToolStripMenuItem");
            CustomTreeNodeClass folder = Node(Root, 0);
            AddItems(folder, "Child");
            AddItems(Root, "Leaf");

            Click(folder, "copyToolStripMenuItem");
            // Pasting with the root selected puts the copy at index 0, ahead of the original.
            Click(Root, "pasteToolStripMenuItem");
            CustomTreeNodeClass copy = Node(Root, 0);
            Assert.NotSame(folder, copy);
            Assert.Equal("New Folder,New Folder,Leaf", Titles(Root));
            Assert.Equal("Child", Titles(copy));

            // Edits to the copy and its child leave the original untouched. This rests on Clone
            // giving every node, children included, options of its own.
            copy.itemProperty.BtnTitle = "Renamed";
            Node(copy, 0).itemProperty.Command = "blank";
            Assert.Equal("New Folder", folder.itemProperty.BtnTitle);
            Assert.Equal("exec", Node(folder, 0).itemProperty.Command);

            // Pasting with the leaf selected inserts before it, and the new entry is titled New
            // Folder. So the clipboard still holds its own unrenamed copy rather than the node
            // pasted first.
            Click(Node(Root, 2), "pasteToolStripMenuItem");
            Assert.Equal("Renamed,New Folder,New Folder,Leaf", Titles(Root));
            // The count is eight: the root, Leaf, and three folders with one child each.
            Assert.Equal("items : 8 / 1000", Counter);
        }

        [Fact]
        public void DeleteKeyCutsTheLastEntryAndPastePutsItBack()
        {
            AddItems(Root, "A", "B");
            Tree.SelectedNode = Node(Root, 1);
            // Raises the tree's KeyUp through Control's protected OnKeyUp, as a released Delete
            // key would.
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Tree, new object[] { new KeyEventArgs(Keys.Delete) });
            Assert.Equal("A", Titles(Root));
            Assert.Equal("items : 2 / 1000", Counter);

            // The cut entry is on the clipboard. Pasting with the root selected puts it first, and
            // A's icon is recomputed at index 1.
            Click(Root, "pasteToolStripMenuItem");
            Assert.Equal("B,A", Titles(Root));
            Assert.Equal(12, Node(Root, 1).ImageIndex);

            Tree.SelectedNode = Root;
            // The root itself can't be cut.
            Assert.False(Item("cutToolStripMenuItem").Enabled);
        }

        [Fact]
        public void EditingPropertiesUpdatesTheTree()
        {
            AddItems(Root, "A", "B");
            CustomTreeNodeClass b = Node(Root, 1);
            Tree.SelectedNode = b;
            // The option is set on the node, then the raised grid event makes the form restyle it
            // with gray text and another icon.
            b.itemProperty.Command = "disable";
            ChangeProperty();
            Assert.Equal(Color.Gray, b.ForeColor);
            Assert.Equal(22, b.ImageIndex);

            Tree.SelectedNode = Root;
            PropertyGrid grid = Field<PropertyGrid>("propertyGrid");
            ((MenuPropertyClass)grid.SelectedObject).TopMenuName = "Main";
            ChangeProperty();
            Assert.Equal("Main", Root.Text);

            PropertyDescriptor name = TypeDescriptor.GetProperties(grid.SelectedObject)["TopMenuName"];
            // The description must be filled in and must differ from the literal DESP_TopMenuName.
            Assert.False(string.IsNullOrEmpty(name.Description));
            Assert.NotEqual("DESP_TopMenuName", name.Description);
        }

        [Fact]
        public void SavedMenuReadsBackIntoTheSameTree()
        {
            Click(Root, "folderToolStripMenuItem");
            AddItems(Node(Root, 0), "X", "Y");
            AddItems(Root, "Z");
            string path = Path.GetTempFileName();
            try
            {
                // With a path already set, save writes straight to that file. The title then shows
                // the path without the [*] mark.
                typeof(MainForm).GetField("m_strFilePath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, path);
                Item("saveToolStripMenuItem").PerformClick();
                Assert.Equal(path, form.Text);

                MenuDataClass read = new MenuDataClass();
                read.ReadXML(path);
                Assert.Equal("Top", read.GetTopMenuName());
                // Each level adds two digits: the folder is 01, so its children are 0101 and 0102.
                Assert.Equal(new[] { "0101", "0102" }, read.SelectDataSet("01").Rows.Cast<System.Data.DataRow>().Select(r => r["Address"].ToString()));

                typeof(MainForm).GetField("menuData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, read);
                CustomTreeNodeClass rebuilt = new CustomTreeNodeClass("Top");
                // Rebuilds a tree from the read data, starting from the empty address that selects
                // top-level entries.
                typeof(MainForm).GetMethod("TreeNodeBuild", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { "", rebuilt });
                Assert.Equal("New Folder,Z", Titles(rebuilt));
                Assert.Equal("X,Y", Titles(rebuilt.Nodes[0]));
                Assert.Equal("exec", Node(rebuilt.Nodes[0], 1).itemProperty.Command);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ExitKeepsTheWindowWhenTheSaveFails()
        {
            Click(Root, "folderToolStripMenuItem");
            // The temp directory is a folder, so writing to it as a file fails.
            typeof(MainForm).GetField("m_strFilePath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, Path.GetTempPath());
            // Queued before the blocking exit click: Yes in the first dialog, then OK in the
            // second.
            Answer("Yes", "OK");
            Item("exitToolStripMenuItem").PerformClick();
            Assert.True(form.Visible);
            // After the failed save, the form stays open and still marked unsaved.
            Assert.StartsWith("[*]", form.Text);
        }

        [Fact]
        public void FallbackIconsPastNineOrAtDepthFiveDisableAddAndPaste()
        {
            TreeNode parent = Root;
            // Builds five nested folders, each the first child of the one above.
            for (int level = 1; level <= 5; level++)
            {
                Click(parent, "folderToolStripMenuItem");
                parent = parent.Nodes[0];
                Assert.Equal(1, parent.ImageIndex);
            }
            AddItems(parent, "deep");
            // An item inside the fifth nested folder gets icon 20.
            Assert.Equal(20, parent.Nodes[0].ImageIndex);

            // The root now has ten children: the chain's top folder and nine items.
            AddItems(Root, "2", "3", "4", "5", "6", "7", "8", "9", "10");
            Click(Node(Root, 1), "copyToolStripMenuItem");
            // The ninth child still gets its own icon, and paste stays enabled on the second
            // child.
            Assert.Equal(19, Node(Root, 8).ImageIndex);
            Assert.True(Item("pasteToolStripMenuItem").Enabled);

            CustomTreeNodeClass tenth = Node(Root, 9);
            // For each command, the tenth child gets the listed icon, and add and paste stay
            // disabled on it.
            foreach (var expected in new[] { Tuple.Create("exec", 20), Tuple.Create("menu", 10), Tuple.Create("disable", 30), Tuple.Create("blank", 40) })
            {
                Tree.SelectedNode = tenth;
                tenth.itemProperty.Command = expected.Item1;
                ChangeProperty();
                Assert.Equal(expected.Item2, tenth.ImageIndex);
                Tree.SelectedNode = Root;
                // Selecting away and back makes the form re-evaluate the menu for the tenth entry.
                Tree.SelectedNode = tenth;
                Assert.False(Item("addToolStripMenuItem").Enabled);
                Assert.False(Item("pasteToolStripMenuItem").Enabled);
            }
        }

        [Fact]
        public void CounterTurnsRedAboveOneThousand()
        {
            // Nodes are added straight into the tree, so only the next click's refresh counts
            // them: 1 root, 998 added nodes and 1 new item make 1000.
            for (int i = 0; i < 998; i++)
            {
                Root.Nodes.Add(new CustomTreeNodeClass());
            }
            Click(Root, "itemToolStripMenuItem");
            Assert.Equal("items : 1000 / 1000", Counter);
            Assert.Equal(Color.Black, Field<ToolStripStatusLabel>("toolLabel_TotalItemCounter").ForeColor);

            // At 1001 entries the count is above the limit, and the label turns red.
            Click(Root, "itemToolStripMenuItem");
            Assert.Equal(Color.Red, Field<ToolStripStatusLabel>("toolLabel_TotalItemCounter").ForeColor);
        }

        [Fact]
        public void AboutShowsTheVersionAndOkCloses()
        {
            // Opens its own VersionForm. It checks that some control's text contains the assembly
            // version, then clicks the only button, which closes and hides the window.
            using (VersionForm about = new VersionForm())
            {
                about.Show();
                string version = typeof(MainForm).Assembly.GetName().Version.ToString();
                Assert.Contains(about.Controls.Cast<Control>(), c => c.Text.Contains(version));
                about.Controls.OfType<Button>().Single().PerformClick();
                Assert.False(about.Visible);
            }
        }
    }
}
