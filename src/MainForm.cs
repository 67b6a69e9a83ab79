/*
 * Hosts the main window of an editor for a menu tree whose nodes carry command properties such as
 * exec, menu, disable and blank. Data loaded through MenuDataClass is turned into
 * CustomTreeNodeClass nodes by TreeNodeBuild, and ReNumberlingNodes with TreeNodeStatusCheck
 * derive each node's label, colour and icon from its command, position and depth. Selecting a node
 * runs ReBuildContextMenu, which binds the property grid and sets which edit menus are enabled,
 * and the add, cut, copy, paste and move handlers depend on those flags. Edits call
 * SetDirty(true), the new, open and exit paths offer to save first, and a save writes a new
 * MenuDataClass built from the current tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace JalsaVik
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Root of the tree view; it is replaced whenever a menu is loaded, and its text is the top
        /// menu name rather than a BtnTitle.
        /// </summary>
        private CustomTreeNodeClass treeNodeMain = new CustomTreeNodeClass("Root Name");
        /// <summary>
        /// Object shown in the property grid while the root is selected; its TopMenuName is the
        /// root's label and is passed to MenuDataClass when saving.
        /// </summary>
        private MenuPropertyClass propertyMenu = new MenuPropertyClass();
        /// <summary>
        /// Source data for building the tree; new and open replace it with a fresh instance before
        /// reading.
        /// </summary>
        private MenuDataClass menuData = new MenuDataClass();
        /// <summary>
        /// Set in the constructor to the folder that contains the running assembly.
        /// </summary>
        private string strCurrentDir = "";

        /// <summary>
        /// An empty string means the menu has no file yet, so saving falls through to save-as and
        /// the title shows Untitled.
        /// </summary>
        private string m_strFilePath = "";    //file path when  save

        public MainForm()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();

            // Taken from the assembly's own location, so it does not depend on the process working
            // directory.
            strCurrentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Loads the data before any tree is built, because both the root name and the child
            // rows come from menuData.
            menuData.ReadXML("");
            propertyMenu.TopMenuName = menuData.GetTopMenuName();

            //初回読み込みして表示
            treeView.Nodes.Clear();
            treeNodeMain = new CustomTreeNodeClass(menuData.GetTopMenuName());
            // The empty address selects the top-level rows; TreeNodeBuild recurses from there into
            // every nested menu.
            TreeNodeBuild("", treeNodeMain);
            // Index 0 is the root icon; child nodes get their icons from TreeNodeStatusCheck
            // instead.
            treeNodeMain.ImageIndex = 0;
            treeNodeMain.SelectedImageIndex = 0;
            treeView.Nodes.Add(treeNodeMain);

            // Runs after the root is added so the count covers the whole loaded tree.
            RenewTotalItemCounter();
        }

        /// <summary>
        /// Recursively creates one child node per row that SelectDataSet returns for
        /// strRootAddress, copying each column into the node's itemProperty. A row whose Command is
        /// menu in any letter case gets its own children built from its Address before it is
        /// attached, so the whole subtree is complete when the call returns.
        /// </summary>
        private void TreeNodeBuild(string strRootAddress, TreeNode parentNode)
        {
            // Row fields are read with ToString, so a DBNull cell becomes an empty string instead
            // of throwing.
            DataTable dtNode = menuData.SelectDataSet(strRootAddress);
            CustomTreeNodeClass treeNode;
            foreach (DataRow dr in dtNode.Rows)
            {
                //ノードにプロパティ追加
                treeNode = new CustomTreeNodeClass();
                treeNode.itemProperty.Reading = dr["Reading"].ToString();
                treeNode.itemProperty.Authority = dr["Authority"].ToString();
                treeNode.itemProperty.Command = dr["Command"].ToString();
                treeNode.itemProperty.Intent = dr["Intent"].ToString();
                treeNode.itemProperty.PackageName = dr["PackageName"].ToString();
                treeNode.itemProperty.BtnTitle = dr["BtnTitle"].ToString();
                treeNode.itemProperty.MimeType = dr["MimeType"].ToString();
                treeNode.itemProperty.Arguments = dr["Arguments"].ToString();
                treeNode.itemProperty.ArgumentsKey = dr["ArgumentsKey"].ToString();

                // The child subtree is filled before the node is added to its parent, and the
                // recursive call renumbers that subtree itself.
                if (dr["Command"].ToString().ToLower() == "menu") { TreeNodeBuild(dr["Address"].ToString(), treeNode); }
                parentNode.Nodes.Add(treeNode);
            }
            //子ノードまで繰り返してreturn後に番号を表示
            ReNumberlingNodes(parentNode);
        }

        /// <summary>
        /// Sets a node's colour, icon and text from its command, its 1-based position nIndex among
        /// its siblings and nLevel, the depth of its parent. Each command has a range of numbered
        /// icons for positions 1 to 9 plus one fallback icon for positions past 9 or a parent depth
        /// of 5 or more. For example, the third exec child of the root gives nIndex 3 and nLevel 0,
        /// so ImageIndex is 3 + 10 = 13. An unknown command keeps whatever icon it already had.
        /// </summary>
        private void TreeNodeStatusCheck(CustomTreeNodeClass tn, int nIndex, int nLevel)
        {
            // Writes the depth to the trace listeners only; nothing else reads this output.
            Trace.WriteLine(nLevel);

            //処理漏れで文字が消えないようとりあえず黒文字に
            tn.ForeColor = Color.Black;

            //disable表記の確認
            if ( tn.itemProperty.Command.ToLower() == "disable" ){ tn.ForeColor = Color.Gray; }

            // The comparison lowercases the command, so Exec and EXEC take the same branch as
            // exec.
            switch (tn.itemProperty.Command.ToLower())
            {
                //NOPのパターン
                case "disable":
                    // Disabled nodes use icons 21 to 29, with 30 as the fallback; 30 is also one
                    // of the values ReBuildContextMenu treats as a no-add, no-paste node.
                    if ((nIndex <= 9) && (nLevel < 5))
                    {
                        tn.ImageIndex = nIndex + 20;
                        tn.SelectedImageIndex = nIndex + 20;
                    }
                    else
                    {
                        tn.ImageIndex = 30;
                        tn.SelectedImageIndex = 30;
                    }
                    break;

                //Execのパターン
                case "exec":
                    // Exec nodes use icons 11 to 19, with 20 as the fallback.
                    if ((nIndex <= 9) && (nLevel < 5))
                    {
                        tn.ImageIndex = nIndex + 10;
                        tn.SelectedImageIndex = nIndex + 10;
                    }
                    else
                    {
                        tn.ImageIndex = 20;
                        tn.SelectedImageIndex = 20;
                    }
                    break;

                case "menu":
                    //フォルダのパターン
                    if ((nIndex <= 9) && (nLevel < 5))
                    {
                        // Folder icons run from 1 to 9 because nIndex starts at 1, so they never
                        // collide with the root's icon 0.
                        tn.ImageIndex = nIndex;
                        tn.SelectedImageIndex = nIndex;
                    }
                    else
                    {
                        tn.ImageIndex = 10;
                        tn.SelectedImageIndex = 10;
                    }
                    break;

                case "blank":
                    //Blankのパターン
                    if ((nIndex <= 9) && (nLevel < 5))
                    {
                        // Blank nodes use icons 31 to 39, with 40 as the fallback.
                        tn.ImageIndex = nIndex + 30;
                        tn.SelectedImageIndex = nIndex + 30;
                    }
                    else
                    {
                        tn.ImageIndex = 40;
                        tn.SelectedImageIndex = 40;
                    }
                    break;

                default:
                    break;
            }
            // The label is always refreshed from BtnTitle, so edits made in the property grid show
            // up in the tree.
            tn.Text = tn.itemProperty.BtnTitle;
        }

        /// <summary>
        /// Enables every edit item, then narrows the set for the selected node e: the root loses
        /// move, cut, copy, paste and the up and down moves; a first or last child loses up or
        /// down; paste needs a copied node. The property grid is bound to the root's propertyMenu
        /// or to the node's itemProperty. The order matters, because each later step overrides the
        /// flags set by the earlier ones.
        /// </summary>
        private void ReBuildContextMenu(TreeNode e)
        {
            //何か選んでいるとき全メニュー無効の状態から初期化
            addToolStripMenuItem.Enabled = true;
            moveToolStripMenuItem.Enabled = true;
            cutToolStripMenuItem.Enabled = true;
            copyToolStripMenuItem.Enabled = true;
            pasteToolStripMenuItem.Enabled = true;
            downToolStripMenuItem.Enabled = true;
            upToolStripMenuItem.Enabled = true;
            newContStripMenuItem.Enabled = true;
            moveContStripMenuItem.Enabled = true;
            cutContStripMenuItem.Enabled = true;
            copyContStripMenuItem.Enabled = true;
            pasteContStripMenuItem.Enabled = true;
            downContStripMenuItem.Enabled = true;
            upContStripMenuItem.Enabled = true;

            //選んでいない場合全メニュー無効の状態になるので上書き
            try
            {
                // When nothing is selected, SelectedNode is null, reading Parent throws, and the
                // empty catch leaves the flags exactly as set above.
                if (treeView.SelectedNode.Parent == null)
                {
                    addToolStripMenuItem.Enabled = true;
                    moveToolStripMenuItem.Enabled = false;
                    cutToolStripMenuItem.Enabled = false;
                    copyToolStripMenuItem.Enabled = false;
                    pasteToolStripMenuItem.Enabled = false;
                    downToolStripMenuItem.Enabled = false;
                    upToolStripMenuItem.Enabled = false;
                    newContStripMenuItem.Enabled = true;
                    moveContStripMenuItem.Enabled = false;
                    cutContStripMenuItem.Enabled = false;
                    copyContStripMenuItem.Enabled = false;
                    pasteContStripMenuItem.Enabled = false;
                    downContStripMenuItem.Enabled = false;
                    upContStripMenuItem.Enabled = false;
                }
            }
            catch { }

            //プロパティの更新
            if (e.Parent == null)
            {
                // The root has no itemProperty of its own to edit, so the grid shows the top menu
                // name object instead.
                propertyGrid.SelectedObject = propertyMenu;
            }
            else
            {
                propertyGrid.SelectedObject = ((CustomTreeNodeClass)e).itemProperty;
            }

            // The root has no siblings, so the up and down limits only apply to child nodes.
            if (e.Parent != null)
            {
                //移動等の制限調整   
                if (e.Index == 0)
                {
                    upToolStripMenuItem.Enabled = false;
                    upContStripMenuItem.Enabled = false;
                }  //上へは非表示
                // With three siblings, the node at Index 2 is last because 3 == 2 + 1, so it
                // cannot move down.
                if (e.Parent.Nodes.Count == (e.Index + 1))
                {
                    downToolStripMenuItem.Enabled = false;
                    downContStripMenuItem.Enabled = false;
                } //下へは非表示
            }

            // This overrides the paste flags set earlier, so paste depends only on whether
            // something has been copied or cut.
            if (copyTreeNodes != null)
            {
                pasteToolStripMenuItem.Enabled = true;
                pasteContStripMenuItem.Enabled = true;
            }
            else
            {
                pasteToolStripMenuItem.Enabled = false;
                pasteContStripMenuItem.Enabled = false;
            }
            //コピーペースト制限調整   
            if ((e.ImageIndex == 10) || (e.ImageIndex == 20) || (e.ImageIndex == 30) || (e.ImageIndex == 40))
            {
                pasteToolStripMenuItem.Enabled = false;
                pasteContStripMenuItem.Enabled = false;

                addToolStripMenuItem.Enabled = false;
                newContStripMenuItem.Enabled = false;
            } //leafは貼り付け不可
        }

        /// <summary>
        /// Node painted as highlighted when the tree last lost focus; its colours are restored on
        /// the next selection.
        /// </summary>
        TreeNode previousSeletedNode = null;
        /// <summary>
        /// Undoes the manual highlight left by treeView_Validating before the menus are rebuilt for
        /// the new selection.
        /// </summary>
        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            //選択解除で反転表示を元に戻す
            if (previousSeletedNode != null)
            {
                previousSeletedNode.BackColor = treeView.BackColor;
                previousSeletedNode.ForeColor = treeView.ForeColor;
                if (previousSeletedNode.Parent != null)
                {
                    // The arguments match what ReNumberlingNodes passes, since Index + 1 is the
                    // node's 1-based position and Level - 1 is its parent's depth, so the node
                    // gets back the same icon and its gray or black text.
                    TreeNodeStatusCheck((CustomTreeNodeClass)previousSeletedNode, previousSeletedNode.Index + 1, previousSeletedNode.Level - 1);
                }
            }

            ReBuildContextMenu(e.Node);
        }

        /// <summary>
        /// Right clicks do not move the selection by default, so the clicked node is selected first
        /// and the menu is then opened at the click point.
        /// </summary>
        private void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                //右マウスで選んだノードをコンテキストに含むよう対処
                e.Node.ContextMenuStrip = contextMenuStrip;
                // Setting the selection fires AfterSelect, which rebuilds the menu flags for this
                // node before the menu is shown.
                treeView.SelectedNode = e.Node;

                //右マウスクリック直後もリスト表示するように対処
                e.Node.ContextMenuStrip.Show(treeView, e.X, e.Y);
            }
        }

        private void contextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void treeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
        }

        /// <summary>
        /// Adds a folder node with command menu: on the root or a folder it is appended as the last
        /// child, and on any other node it is inserted just before that node among its siblings.
        /// </summary>
        private void folderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CustomTreeNodeClass treeNode = new CustomTreeNodeClass();
            treeNode.itemProperty.BtnTitle = "New Folder"; // トップ階層下のフォルダ
            treeNode.itemProperty.Authority = "";
            treeNode.itemProperty.Command = "menu";
            treeNode.itemProperty.Intent = "";
            treeNode.itemProperty.PackageName = "";
            treeNode.itemProperty.Reading = "";
            // Reading SelectedNode.Parent requires a selection; the root test comes first so the
            // cast is only evaluated for child nodes.
            if ((treeView.SelectedNode.Parent == null) || (((CustomTreeNodeClass)treeView.SelectedNode).itemProperty.Command.ToLower() == "menu"))
            {
                treeView.SelectedNode.Nodes.Add(treeNode);
                // Renumbering refreshes the icons of every sibling, since the new node can push
                // later siblings past position 9.
                ReNumberlingNodes(treeView.SelectedNode);
                SetDirty(true);
                RenewTotalItemCounter();
            }
            else
            {
                // Inserting at the selected node's Index puts the new node in front of it and
                // shifts the selected node down by one.
                treeView.SelectedNode.Parent.Nodes.Insert(treeView.SelectedNode.Index, treeNode);
                ReNumberlingNodes(treeView.SelectedNode.Parent);
                SetDirty(true);
                RenewTotalItemCounter();
            }
           
        }
        /// <summary>
        /// Adds an exec item with every property cleared, using the same placement rules as a new
        /// folder.
        /// </summary>
        private void menuItemToolStripMenuItem_Click(object sender, EventArgs e)
        {

            CustomTreeNodeClass treeNode = new CustomTreeNodeClass();
            treeNode.itemProperty.BtnTitle = "New Item"; //トップ階層下のアイテム
            treeNode.itemProperty.Authority = "";
            treeNode.itemProperty.Command = "exec";
            treeNode.itemProperty.Intent = "";
            treeNode.itemProperty.PackageName = "";
            treeNode.itemProperty.Reading = "";
            treeNode.itemProperty.MimeType = "";
            treeNode.itemProperty.Arguments = "";
            treeNode.itemProperty.ArgumentsKey = "";
            if ((treeView.SelectedNode.Parent == null) || (((CustomTreeNodeClass)treeView.SelectedNode).itemProperty.Command.ToLower() == "menu"))
            {
                treeView.SelectedNode.Nodes.Add(treeNode);
                ReNumberlingNodes(treeView.SelectedNode);
                SetDirty(true);
                RenewTotalItemCounter();
            }
            else
            {
                treeView.SelectedNode.Parent.Nodes.Insert(treeView.SelectedNode.Index, treeNode);
                ReNumberlingNodes(treeView.SelectedNode.Parent);
                SetDirty(true);
                RenewTotalItemCounter();
            }
        }
        private void propertyGrid_CausesValidationChanged(object sender, EventArgs e)
        {
        }

        private void propertyGrid_ContextMenuStripChanged(object sender, EventArgs e)
        {
        }

        private void propertyGrid_SelectedObjectsChanged(object sender, EventArgs e)
        {
        }

        private void propertyGrid_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
        /// <summary>
        /// Keeps the dirty flag and the window title in step; an unsaved change is shown as a [*]
        /// prefix before the file path or Untitled.
        /// </summary>
        private void SetDirty(bool bDirty)
        {
            if (bDirty)
            {
                m_bDirty = true;
                if (m_strFilePath == "")
                {
                    Text = "[*]Untitled";
                }
                else
                {
                    Text = "[*]" + m_strFilePath;
                }
            }
            else
            {
                m_bDirty = false;
                if (m_strFilePath == "")
                {
                    Text = "Untitled";
                }
                else
                {
                    Text = m_strFilePath;
                }
            }
        }
        /// <summary>
        /// The new, open and exit handlers read this after a save attempt to tell whether the save
        /// really finished.
        /// </summary>
        private bool GetDirty()
        {
            return m_bDirty;
        }

        /// <summary>
        /// Marks the document changed on any grid edit, then refreshes the edited node's label,
        /// colour and icon.
        /// </summary>
        private void propertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            SetDirty(true);
            //タイトルが入力されているならツリーのテキスト表示変更
            if (treeView.SelectedNode != null)
            {
                if (treeView.SelectedNode.Parent == null)
                {
                    // The root's label comes from TopMenuName, because the grid is bound to
                    // propertyMenu while the root is selected.
                    treeView.SelectedNode.Text = propertyMenu.TopMenuName;
                }
                else
                {
                    // Re-running the status check picks up a changed command or BtnTitle at once,
                    // using the same position and depth values that renumbering would pass.
                    TreeNodeStatusCheck((CustomTreeNodeClass)treeView.SelectedNode,
                        treeView.SelectedNode.Index + 1, treeView.SelectedNode.Level - 1);
                }
            }
        }
        private bool m_bDirty;

        /// <summary>
        /// Keeps the selected node visibly highlighted after the tree loses focus, and records it
        /// so AfterSelect can undo the colours later.
        /// </summary>
        private void treeView_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                //ツリー内で反転表示してる状態でフォーカスを外したら元の状態に戻す
                treeView.SelectedNode.BackColor = SystemColors.Highlight;
                // When nothing is selected, this access throws and the empty catch leaves
                // previousSeletedNode as it was.
                treeView.SelectedNode.ForeColor = Color.Black;
                //選択解除で反転表示を元に戻す用
                previousSeletedNode = treeView.SelectedNode;
            }
            catch { }
        }

        //cut,copyの時にクローン用入れ物を処理
        CustomTreeNodeClass copyTreeNodes = null;
        /// <summary>
        /// Stores a clone of the selected node as the clipboard, removes the original, and
        /// renumbers the siblings it leaves behind.
        /// </summary>
        private void cutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only the previous clipboard clone loses its children; it is no longer in the tree,
            // so the visible nodes are not affected.
            if (copyTreeNodes != null) { copyTreeNodes.Nodes.Clear(); }
            copyTreeNodes = (CustomTreeNodeClass)treeView.SelectedNode.Clone();
            // The parent must be captured before Remove, because a removed node no longer has a
            // Parent.
            TreeNode parentNode = treeView.SelectedNode.Parent;
            treeView.SelectedNode.Remove();
            SetDirty(true);
            RenewTotalItemCounter();
            //ツリー番号を更新
            ReNumberlingNodes(parentNode);
        }

        /// <summary>
        /// Copies without changing the tree, then rebuilds the menus so that paste becomes enabled
        /// right away.
        /// </summary>
        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (copyTreeNodes != null) { copyTreeNodes.Nodes.Clear(); }
            copyTreeNodes = (CustomTreeNodeClass)treeView.SelectedNode.Clone();
            //ツリー番号は更新しない
            ReBuildContextMenu(treeView.SelectedNode);
        }

        /// <summary>
        /// Pastes a new clone of the clipboard each time, so one cut or copy can be pasted several
        /// times without the pasted nodes sharing one instance.
        /// </summary>
        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (copyTreeNodes != null)
            {
                // The root or a folder takes the paste as its first child; any other node gets it
                // inserted just before itself in its own parent.
                if ((treeView.SelectedNode.Parent == null) || (((CustomTreeNodeClass)treeView.SelectedNode).itemProperty.Command.ToLower() == "menu")) //挿入位置がトップor子を持っているメニューなら
                {
                    treeView.SelectedNode.Nodes.Insert(0, (CustomTreeNodeClass)copyTreeNodes.Clone());
                    ReNumberlingNodes(treeView.SelectedNode);
                    SetDirty(true);
                    RenewTotalItemCounter();
                }
                else
                {
                    treeView.SelectedNode.Parent.Nodes.Insert(treeView.SelectedNode.Index, (CustomTreeNodeClass)copyTreeNodes.Clone());
                    ReNumberlingNodes(treeView.SelectedNode.Parent);
                    SetDirty(true);
                    RenewTotalItemCounter();
                }
            }
        }
        /// <summary>
        /// Walks the direct children of parentNode only, giving them the 1-based positions 1, 2, 3
        /// and so on, and refreshes each text and icon from that position and the parent's depth. A
        /// null parentNode is ignored, which covers cutting a node whose Parent was null.
        /// </summary>
        private void ReNumberlingNodes(TreeNode parentNode)
        {
            if (parentNode != null)
            {
                int i = 0;
                // Every child is cast to CustomTreeNodeClass, so only nodes of that type may be
                // added under a renumbered parent.
                foreach (CustomTreeNodeClass item in parentNode.Nodes)
                {
                    i++;
                    item.Text = item.itemProperty.BtnTitle;
                    TreeNodeStatusCheck(item, i, parentNode.Level);
                }
            }
        }
        //新規作成
        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            toolStripErrorLabel.Text = "";

            // Unsaved changes get a Yes, No or Cancel prompt; Yes saves first, No discards them,
            // and Cancel stops the new command.
            if (GetDirty())
            {
                DialogResult dResult = MessageBox.Show(Properties.Resources.MSG_CHANGE, Properties.Resources.TITLE_WARNING, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1);

                switch (dResult)
                {
                    case DialogResult.No:
                        //保存せず履行
                        break;
                    case DialogResult.Yes:
                        //保存して履行
                        saveToolStripMenuItem_Click(null, null);
                        // A failed or cancelled save leaves the changes unsaved, so stop here.
                        if (GetDirty()) { return; }
                        break;
                    case DialogResult.Cancel:
                        //処理終了
                        return;
                }
            }

            // Nothing is replaced unless a file name is picked; cancelling the dialog keeps the
            // current tree and its dirty state.
            if (createFileDialog.ShowDialog() == DialogResult.OK)
            {
                menuData = new MenuDataClass();

                try
                {
                    // Reads the data the same way the form does at startup, while the chosen name
                    // only becomes the path used by the next save.
                    menuData.ReadXML("");
                    m_strFilePath = createFileDialog.FileName;

                    //入力元画面Originalのタイトルを取得（表示用の名前で）
                    propertyMenu.TopMenuName = menuData.GetTopMenuName();

                    //初回読み込みして表示
                    treeView.Nodes.Clear();
                    treeNodeMain = new CustomTreeNodeClass(menuData.GetTopMenuName());
                    TreeNodeBuild("", treeNodeMain);
                    treeView.Nodes.Add(treeNodeMain);

                    // The new tree counts as clean even though the chosen file has not been
                    // written yet; the path is still shown in the title.
                    SetDirty(false);
                    RenewTotalItemCounter();
                }
                catch (Exception ex)
                {
                    // If reading fails, menuData has already been replaced, and the old tree stays
                    // on screen only when Clear had not yet run.
                    MessageBox.Show(this, ex.Message, Properties.Resources.TITLE_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }
            }
        }
        //開く
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            toolStripErrorLabel.Text = "";

            // Uses the same Yes, No and Cancel handling as the new command before any file is
            // opened.
            if (GetDirty())
            {
                DialogResult dResult = MessageBox.Show(Properties.Resources.MSG_CHANGE, Properties.Resources.TITLE_WARNING, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1);

                switch (dResult)
                {
                    case DialogResult.No:
                        //保存せず履行
                        break;
                    case DialogResult.Yes:
                        //保存して履行
                        saveToolStripMenuItem_Click(null, null);
                        // A failed or cancelled save leaves the changes unsaved, so stop here.
                        if (GetDirty()) { return; }
                        break;
                    case DialogResult.Cancel:
                        //処理終了
                        return;
                }
            }

            openFileDialog.Title = Properties.Resources.TITLE_OPENFILE;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                menuData = new MenuDataClass();

                try
                {
                    // The path is recorded only after ReadXML returns, so a read that throws
                    // leaves m_strFilePath unchanged.
                    menuData.ReadXML(openFileDialog.FileName);
                    m_strFilePath = openFileDialog.FileName;

                    //入力元画面Originalのタイトルを取得（表示用の名前で）
                    propertyMenu.TopMenuName = menuData.GetTopMenuName();

                    //初回読み込みして表示
                    treeView.Nodes.Clear();
                    treeNodeMain = new CustomTreeNodeClass(menuData.GetTopMenuName());
                    TreeNodeBuild("", treeNodeMain);
                    treeView.Nodes.Add(treeNodeMain);

                    SetDirty(false);
                    RenewTotalItemCounter();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, Properties.Resources.TITLE_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }
            }
        }

        /// <summary>
        /// Shows the number of nodes in the whole tree, root included, against a limit of 1000; the
        /// label turns red only above 1000, so exactly 1000 is still black.
        /// </summary>
        private void RenewTotalItemCounter()
        {
            toolLabel_TotalItemCounter.Text = "items : "
                                                  + treeView.GetNodeCount(true) 
                                                  + " / 1000";
            //1000以上なら赤文字
            if (treeView.GetNodeCount(true) > 1000) 
            {
                toolLabel_TotalItemCounter.ForeColor = Color.Red; 
            }
            else { toolLabel_TotalItemCounter.ForeColor = Color.Black; }
        }

        //上書き保存
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            toolStripErrorLabel.Text = "";

            // A menu that has never been saved has no path, so it goes through save-as and its
            // file dialog instead.
            if (m_strFilePath != "")
            {
                //1000アイテム以上なら処理中断
                if (treeView.GetNodeCount(true) > 1000)
                {
                    MessageBox.Show(this, Properties.Resources.MSG_1000OVER, Properties.Resources.TITLE_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }
                else
                {
                    // A new MenuDataClass is built from the current tree and propertyMenu, so the
                    // save reflects the screen and not the data that was loaded.
                    MenuDataClass menuData = new MenuDataClass(propertyMenu, treeView);
                    try
                    {
                        menuData.WriteXML(m_strFilePath);
                        // Reached only when WriteXML does not throw, so a failed write leaves the
                        // document dirty, and the callers in new, open and exit then stop.
                        SetDirty(false);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, ex.Message, Properties.Resources.TITLE_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    }
                }
            }
            else
            { saveAsToolStripMenuItem_Click(null, null); }
        }

        //名前を付けて保存
        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            toolStripErrorLabel.Text = "";

            //1000アイテム以上なら処理中断
            if (treeView.GetNodeCount(true) > 1000)
            {
                MessageBox.Show(this, Properties.Resources.MSG_1000OVER, Properties.Resources.TITLE_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            else
            {
                saveFileDialog.Title = Properties.Resources.TITLE_SAVEAS;
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    MenuDataClass menuData = new MenuDataClass(propertyMenu, treeView);
                    try
                    {
                        menuData.WriteXML(saveFileDialog.FileName);
                        // The path changes only after a successful write, so a failed save-as
                        // keeps the old path and the dirty flag.
                        m_strFilePath = saveFileDialog.FileName;
                        SetDirty(false);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, ex.Message, Properties.Resources.TITLE_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    }
                }
            }
        }

        //終了
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            toolStripErrorLabel.Text = "";

            // Uses the same save prompt as new and open, and closes the form only if the changes
            // were saved or discarded.
            if (GetDirty())
            {
                DialogResult dResult = MessageBox.Show(Properties.Resources.MSG_CHANGE, Properties.Resources.TITLE_WARNING, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1);

                switch (dResult)
                {
                    case DialogResult.No:
                        //保存せず履行
                        break;
                    case DialogResult.Yes:
                        //保存して履行
                        saveToolStripMenuItem_Click(null, null);
                        // A failed or cancelled save leaves the changes unsaved, so stop here.
                        if (GetDirty()) { return; }
                        break;
                    case DialogResult.Cancel:
                        //処理終了
                        return;
                }
            }
            Close();
        }

        private void treeView_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
        }

        private void treeView_AfterCollapse(object sender, TreeViewEventArgs e)
        {
        }

        /// <summary>
        /// Gives the children fresh labels and icons before they become visible.
        /// </summary>
        private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            //展開前に番号を更新
            ReNumberlingNodes(e.Node);
        }

        private void treeView_AfterExpand(object sender, TreeViewEventArgs e)
        {
        }

        private void treeView_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Delete works as cut, so the removed node goes to the clipboard; the enabled check stops
        /// the root from being deleted.
        /// </summary>
        private void treeView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                if ((cutToolStripMenuItem.Enabled) == true)
                {
                    cutToolStripMenuItem_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Moves the selected node one place up by inserting a clone before its previous sibling
        /// and then removing the original. For example, with the node at Index 2, the clone goes to
        /// Index 1 and the original moves to 3, so removing it leaves the clone at 1.
        /// </summary>
        private void upToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //Appの場合途中でボタン照合用の制御が抜けたりフォルダが作れない場合があるので無効化 #4364
            if (upToolStripMenuItem.Enabled == true)
            {
                CustomTreeNodeClass tmpNode = (CustomTreeNodeClass)treeView.SelectedNode.Clone();
                treeView.SelectedNode.Parent.Nodes.Insert(treeView.SelectedNode.PrevNode.Index, tmpNode);
                treeView.SelectedNode.Remove();
                // The clone becomes the selection, so the moved node stays selected and the menus
                // are rebuilt for its new place.
                treeView.SelectedNode = tmpNode;
                ReNumberlingNodes(treeView.SelectedNode.Parent);
                SetDirty(true);
            }
        }

        /// <summary>
        /// Moves the selected node one place down by inserting a clone after its next sibling and
        /// removing the original. For example, with the node at Index 2 and NextNode at 3, the
        /// clone goes to Index 4, and removing the original at 2 leaves the clone at 3.
        /// </summary>
        private void downToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //Appの場合途中でボタン照合用の制御が抜けたりフォルダが作れない場合があるので無効化 #4364
            if (downToolStripMenuItem.Enabled == true)
            {
                CustomTreeNodeClass tmpNode = (CustomTreeNodeClass)treeView.SelectedNode.Clone();
                treeView.SelectedNode.Parent.Nodes.Insert(treeView.SelectedNode.NextNode.Index + 1, tmpNode);
                treeView.SelectedNode.Remove();
                treeView.SelectedNode = tmpNode;
                ReNumberlingNodes(treeView.SelectedNode.Parent);
                SetDirty(true);
            }
        }

        private void aboutJalsaVikToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The about window is shown modally, so the editor waits until it is closed.
            VersionForm VF = new VersionForm();
            VF.ShowDialog();
        }
    }
}
