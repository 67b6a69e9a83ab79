/*
 * Keeps a menu tree as a DataSet of two tables. "Ver" holds the top menu name; "Menu" holds one
 * row per item. Each item's place in the tree is an Address string made of two-digit segments, one
 * per level: "01" is the first top item and "0102" is that item's second child. The tree
 * constructor walks a TreeView depth first to fill these rows. ReadXML and WriteXML load and save
 * the DataSet as XML, and SelectDataSet rebuilds one level of the tree by Address prefix and
 * length. Both constructors call Initialization first, since every other member relies on the
 * tables it creates.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml;

namespace JalsaVik
{
	// *******************************************************
	// RootクラスからXML読み取りクラス管理
	internal class MenuDataClass
	{
		/// <summary>
		/// Holds both tables; every other method finds them by name through this DataSet.
		/// </summary>
		private DataSet dataSetMenu;
		/// <summary>
		/// The column fields below are used only inside Initialization; other code reaches columns
		/// by name.
		/// </summary>
		private DataTable dataVerTable;
		private DataColumn dataNumberColumn;
		private DataColumn dataTopMenuNameColumn;
		private DataTable dataMenuTable;
		private DataColumn dataMenuBtnTitleColumn;
		private DataColumn dataMenuReadingColumn;
		private DataColumn dataMenuAddressColumn;
		private DataColumn dataMenuPackageNameColumn;
		private DataColumn dataMenuCommandColumn;
		private DataColumn dataMenuIntentColumn;
		private DataColumn dataMenuAuthorityColumn;
		private DataColumn dataMenuMimeTypeColumn;
		private DataColumn dataMenuArgumentsColumn;
		private DataColumn dataMenuArgumentsKeyColumn;

		// 初期化
		private void Initialization()
		{
			// Builds new objects every time, so calling it on a filled instance would drop all
			// rows.
			this.dataSetMenu = new DataSet();
			this.dataVerTable = new DataTable();
			this.dataNumberColumn = new DataColumn();
			this.dataTopMenuNameColumn = new DataColumn();
			this.dataMenuTable = new DataTable();
			this.dataMenuAddressColumn = new DataColumn();
			this.dataMenuBtnTitleColumn = new DataColumn();
			this.dataMenuReadingColumn = new DataColumn();
			this.dataMenuPackageNameColumn = new DataColumn();
			this.dataMenuCommandColumn = new DataColumn();
			this.dataMenuIntentColumn = new DataColumn();
			this.dataMenuAuthorityColumn = new DataColumn();
			this.dataMenuMimeTypeColumn = new DataColumn();
			this.dataMenuArgumentsColumn = new DataColumn();
			this.dataMenuArgumentsKeyColumn = new DataColumn();
			// 
			// dataSetMenu
			// 
			this.dataSetMenu.DataSetName = "MenuDataSet";
			this.dataSetMenu.Namespace = "";
			this.dataSetMenu.Prefix = "";
			this.dataSetMenu.SchemaSerializationMode = SchemaSerializationMode.IncludeSchema;
			this.dataSetMenu.Tables.AddRange(new System.Data.DataTable[]{
				this.dataVerTable,
				this.dataMenuTable});

			// 
			// dataVerTable
			// 
			this.dataVerTable.Columns.AddRange(new System.Data.DataColumn[]{
				this.dataNumberColumn,
				this.dataTopMenuNameColumn});
			this.dataVerTable.DisplayExpression = "";
			this.dataVerTable.Prefix = "";
			this.dataVerTable.TableName = "Ver";
			// 
			// dataNumberColumn
			// 
			this.dataNumberColumn.ColumnMapping = MappingType.Attribute;
			this.dataNumberColumn.ColumnName = "Number";
			this.dataNumberColumn.DataType = typeof(string);
			this.dataNumberColumn.DateTimeMode = DataSetDateTime.UnspecifiedLocal;
			// NewRow fills this default, and no code here sets Number, so a Ver row written from a
			// tree carries Number "2.00".
			this.dataNumberColumn.DefaultValue = "2.00";
			this.dataNumberColumn.Expression = "";
			this.dataNumberColumn.Prefix = "";
			// 
			// dataTopMenuNameColumn
			// 
			this.dataTopMenuNameColumn.ColumnMapping = MappingType.Attribute;
			this.dataTopMenuNameColumn.ColumnName = "TopMenuName";
			this.dataTopMenuNameColumn.DataType = typeof(string);
			this.dataTopMenuNameColumn.DateTimeMode = DataSetDateTime.UnspecifiedLocal;
			this.dataTopMenuNameColumn.DefaultValue = "Root Name";
			this.dataTopMenuNameColumn.Expression = "";
			this.dataTopMenuNameColumn.Prefix = "";
			// 
			// dataMenuTable
			// 
			this.dataMenuTable.Columns.AddRange(new System.Data.DataColumn[]{
				this.dataMenuAddressColumn,
				this.dataMenuBtnTitleColumn,
				this.dataMenuReadingColumn,
				this.dataMenuPackageNameColumn,
				this.dataMenuCommandColumn,
				this.dataMenuIntentColumn,
				this.dataMenuAuthorityColumn,
				this.dataMenuMimeTypeColumn,
				this.dataMenuArgumentsColumn,
				this.dataMenuArgumentsKeyColumn});
			this.dataMenuTable.DisplayExpression = "";
			this.dataMenuTable.Prefix = "";
			this.dataMenuTable.TableName = "Menu";
			// 
			// dataMenuBtnTitleColumn
			// 
			this.dataMenuBtnTitleColumn.ColumnMapping = MappingType.Element;
			this.dataMenuBtnTitleColumn.ColumnName = "BtnTitle";
			this.dataMenuBtnTitleColumn.DataType = typeof(string);
			this.dataMenuBtnTitleColumn.DateTimeMode = DataSetDateTime.UnspecifiedLocal;
			// With "" as default, an unassigned column in a new row holds an empty string rather
			// than DBNull.
			this.dataMenuBtnTitleColumn.DefaultValue = "";
			this.dataMenuBtnTitleColumn.Expression = "";
			this.dataMenuBtnTitleColumn.Prefix = "";
			// 
			// dataMenuReadingColumn
			// 
			this.dataMenuReadingColumn.ColumnMapping = MappingType.Element;
			this.dataMenuReadingColumn.ColumnName = "Reading";
			this.dataMenuReadingColumn.DataType = typeof(string);
			this.dataMenuReadingColumn.DateTimeMode = DataSetDateTime.UnspecifiedLocal;
			this.dataMenuReadingColumn.DefaultValue = "";
			this.dataMenuReadingColumn.Expression = "";
			this.dataMenuReadingColumn.Prefix = "";
			// 
			// dataMenuAddressColumn
			// 
			this.dataMenuAddressColumn.ColumnMapping = MappingType.Element;
			this.dataMenuAddressColumn.ColumnName = "Address";
			this.dataMenuAddressColumn.DataType = typeof(string);
			this.dataMenuAddressColumn.DateTimeMode = DataSetDateTime.UnspecifiedLocal;
			this.dataMenuAddressColumn.DefaultValue = "";
			this.dataMenuAddressColumn.Expression = "";
			this.dataMenuAddressColumn.Prefix = "";
			// 
			// dataMenuPackageNameColumn
			// 
			this.dataMenuPackageNameColumn.ColumnMapping = MappingType.Element;
			this.dataMenuPackageNameColumn.ColumnName = "PackageName";
			this.dataMenuPackageNameColumn.DataType = typeof(string);
			this.dataMenuPackageNameColumn.DateTimeMode = DataSetDateTime.UnspecifiedLocal;
			this.dataMenuPackageNameColumn.DefaultValue = "";
			this.dataMenuPackageNameColumn.Expression = "";
			this.dataMenuPackageNameColumn.Prefix = "";
			// 
			// dataMenuCommandColumn
			// 
			this.dataMenuCommandColumn.ColumnMapping = MappingType.Element;
			this.dataMenuCommandColumn.ColumnName = "Command";
			this.dataMenuCommandColumn.DataType = typeof(string);
			this.dataMenuCommandColumn.DateTimeMode = DataSetDateTime.UnspecifiedLocal;
			this.dataMenuCommandColumn.DefaultValue = "";
			this.dataMenuCommandColumn.Expression = "";
			this.dataMenuCommandColumn.Prefix = "";
			// 
			// dataMenuIntentColumn
			// 
			this.dataMenuIntentColumn.ColumnMapping = MappingType.Element;
			this.dataMenuIntentColumn.ColumnName = "Intent";
			this.dataMenuIntentColumn.DataType = typeof(string);
			this.dataMenuIntentColumn.DateTimeMode = DataSetDateTime.UnspecifiedLocal;
			this.dataMenuIntentColumn.DefaultValue = "";
			this.dataMenuIntentColumn.Expression = "";
			this.dataMenuIntentColumn.Prefix = "";
			// 
			// dataMenuAuthorityColumn
			// 
			this.dataMenuAuthorityColumn.ColumnMapping = MappingType.Element;
			this.dataMenuAuthorityColumn.ColumnName = "Authority";
			this.dataMenuAuthorityColumn.DataType = typeof(string);
			this.dataMenuAuthorityColumn.DateTimeMode = DataSetDateTime.UnspecifiedLocal;
			this.dataMenuAuthorityColumn.DefaultValue = "";
			this.dataMenuAuthorityColumn.Expression = "";
			this.dataMenuAuthorityColumn.Prefix = "";
			// 
			// dataMenuMimeTypeColumn
			// 
			this.dataMenuMimeTypeColumn.ColumnMapping = MappingType.Element;
			this.dataMenuMimeTypeColumn.ColumnName = "MimeType";
			this.dataMenuMimeTypeColumn.DataType = typeof(string);
			this.dataMenuMimeTypeColumn.DateTimeMode = DataSetDateTime.UnspecifiedLocal;
			this.dataMenuMimeTypeColumn.DefaultValue = "";
			this.dataMenuMimeTypeColumn.Expression = "";
			this.dataMenuMimeTypeColumn.Prefix = "";
			// 
			// dataMenuArgumentsColumn
			// 
			this.dataMenuArgumentsColumn.ColumnMapping = MappingType.Element;
			this.dataMenuArgumentsColumn.ColumnName = "Arguments";
			this.dataMenuArgumentsColumn.DataType = typeof(string);
			this.dataMenuArgumentsColumn.DateTimeMode = DataSetDateTime.UnspecifiedLocal;
			this.dataMenuArgumentsColumn.DefaultValue = "";
			this.dataMenuArgumentsColumn.Expression = "";
			this.dataMenuArgumentsColumn.Prefix = "";
			// 
			// dataMenuArgumentsKeyColumn
			// 
			this.dataMenuArgumentsKeyColumn.ColumnMapping = MappingType.Element;
			this.dataMenuArgumentsKeyColumn.ColumnName = "ArgumentsKey";
			this.dataMenuArgumentsKeyColumn.DataType = typeof(string);
			this.dataMenuArgumentsKeyColumn.DateTimeMode = DataSetDateTime.UnspecifiedLocal;
			this.dataMenuArgumentsKeyColumn.DefaultValue = "";
			this.dataMenuArgumentsKeyColumn.Expression = "";
			this.dataMenuArgumentsKeyColumn.Prefix = "";
		}

		// 新規作成用
		public MenuDataClass()
		{
			// Leaves both tables empty; GetTopMenuName returns "" until a Ver row is added, for
			// example by ReadXML.
			this.Initialization();
		}

		// ツリーからXML作成用
		public MenuDataClass(MenuPropertyClass propertyMenu,
							 TreeView tv)
		{
			this.Initialization();

			// Rootのセット
			DataRow rVer = this.dataSetMenu.Tables["Ver"].NewRow();
			rVer["TopMenuName"] = propertyMenu.TopMenuName;
			this.dataSetMenu.Tables["Ver"].Rows.Add(rVer);

			int Count = 0;
			// Only the children of the first root node become rows. An empty TreeView throws here,
			// because Nodes[0] does not exist.
			foreach(CustomTreeNodeClass treeNode in tv.Nodes[0].Nodes)
			{
				// Any exception while building one node's row is swallowed. Count has already gone
				// up, so if the second node fails before its row is added, the third node still
				// gets "03".
				try
				{
					Count++;
					DataRow rMenu = this.dataSetMenu.Tables["Menu"].NewRow();
					rMenu["BtnTitle"]		= treeNode.itemProperty.BtnTitle;
					rMenu["Reading"]		= treeNode.itemProperty.Reading;
					// D2 pads to two digits: Count 1 gives "01" and 12 gives "12". At 100 the
					// segment grows to three digits, so the length test in SelectDataSet no longer
					// lists that row.
					rMenu["Address"]		= string.Format("{0:D2}", Count);
					rMenu["PackageName"]	= treeNode.itemProperty.PackageName;
					rMenu["Intent"]			= treeNode.itemProperty.Intent;
					rMenu["Command"]		= treeNode.itemProperty.Command;
					rMenu["Authority"]		= treeNode.itemProperty.Authority;
					rMenu["MimeType"]		= treeNode.itemProperty.MimeType;
					rMenu["Arguments"]		= treeNode.itemProperty.Arguments;
					rMenu["ArgumentsKey"]	= treeNode.itemProperty.ArgumentsKey;

					this.dataSetMenu.Tables["Menu"].Rows.Add(rMenu);

					// Recurses with this row's Address so that the children's addresses extend it.
					if(treeNode.Nodes.Count > 0)
					{
						this.ConvertTreeToTable(rMenu["Address"].ToString(),
												 treeNode);
					}
				}
				catch
				{
				}
			}
		}

		// ツリー構造をテーブルに変換
		private void ConvertTreeToTable(string strAddress,
										CustomTreeNodeClass treeNode)
		{
			// Count restarts for each parent, so every level numbers its children from 01.
			int Count = 0;
			foreach(CustomTreeNodeClass nt in treeNode.Nodes)
			{
				try
				{
					Count++;
					DataRow rMenu = this.dataSetMenu.Tables["Menu"].NewRow();
					rMenu["BtnTitle"]		= nt.itemProperty.BtnTitle;
					rMenu["Reading"]		= nt.itemProperty.Reading;
					// Appends the child's segment to the parent's Address; the third child of "01"
					// becomes "0103".
					rMenu["Address"]		= strAddress + string.Format("{0:D2}", Count);
					rMenu["PackageName"]	= nt.itemProperty.PackageName;
					rMenu["Intent"]			= nt.itemProperty.Intent;
					rMenu["Command"]		= nt.itemProperty.Command;
					rMenu["Authority"]		= nt.itemProperty.Authority;
					rMenu["MimeType"]		= nt.itemProperty.MimeType;
					rMenu["Arguments"]		= nt.itemProperty.Arguments;
					rMenu["ArgumentsKey"]	= nt.itemProperty.ArgumentsKey;

					this.dataSetMenu.Tables["Menu"].Rows.Add(rMenu);

					if(nt.Nodes.Count > 0)
					{
						this.ConvertTreeToTable(rMenu["Address"].ToString(), nt);
					}
				}
				catch
				{
				}
			}

		}

		// XML読み出し
		public void ReadXML(string strPath)
		{
			// With an empty path, adds a Ver row named "Top" without clearing first. A second such
			// call adds a second Ver row, and GetTopMenuName still reads Rows[0].
			if(strPath == "")
			{
				DataRow rVer = this.dataSetMenu.Tables["Ver"].NewRow();
				rVer["TopMenuName"] = "Top";
				this.dataSetMenu.Tables["Ver"].Rows.Add(rVer);
				return;
			}

			// Clear removes the rows but keeps the columns, so ReadXml loads into the schema
			// Initialization built.
			this.dataSetMenu.Clear();
			XmlReaderSettings settings = new XmlReaderSettings();
			// With DTDs prohibited, a file that contains a DOCTYPE makes the reader throw
			// XmlException. With no resolver, no external resource is fetched.
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;
			using(XmlReader reader = XmlReader.Create(strPath, settings))
			{
				// The reader is disposed when the using block ends, even if ReadXml throws, and
				// the exception goes on to the caller.
				this.dataSetMenu.ReadXml(reader);
			}

			// 読み込み直後の検索
			this.SelectDataSet("01");
		}

		// XML書き出し
		public void WriteXML(string strPath)
		{
			// An empty path does nothing. Otherwise WriteXml(string) writes the current data
			// without the schema and overwrites any existing file.
			if(strPath != "")
			{
				this.dataSetMenu.WriteXml(strPath);
			}
		}

		// TopMenuName取得
		public string GetTopMenuName()
		{
			try
			{
				// Catching here turns a missing Ver table or row into "". A DBNull value also
				// gives "", since its ToString is empty.
				return this.dataSetMenu.Tables["Ver"].Rows[0]["TopMenuName"].ToString();
			}
			catch
			{
				return "";
			}
		}

		// TreeViewから指定したアドレス配下のRowだけを抽出する
		public DataTable SelectDataSet(string strFolderAddress)
		{
			DataTable dataSetTemp;

			// Clone copies only the columns, so the returned table is detached and editing it
			// leaves dataSetMenu unchanged.
			dataSetTemp = this.dataMenuTable.Clone();

			// Commits pending changes in both tables, not just Menu, so afterwards every row's
			// RowState is Unchanged.
			this.dataSetMenu.AcceptChanges();

			DataRow[] selectRow;
			// The trailing * makes LIKE match any Address that starts with the prefix. Quotes are
			// doubled for the filter syntax, so "01" becomes "Address Like '01*'". An empty prefix
			// gives "Address Like '*'", which matches every row.
			string strExp = "Address Like '" + (strFolderAddress ?? "").Replace("'", "''") + "*'";
			selectRow = this.dataSetMenu.Tables["Menu"].Select(strExp);

			for(int i = 0;i < selectRow.Length;i++)
			{
				// Keeps only rows exactly one level below the prefix. For "01" (length 2) it keeps
				// "0103" (length 4) but drops "01" itself and "010302". For "" it keeps the
				// top-level items.
				if(selectRow[i]["Address"].ToString().Length == (strFolderAddress.Length + 2))
				{
					DataRow row = dataSetTemp.NewRow();
					// Copies values by position, which works because the Clone has the same column
					// order.
					row.ItemArray = selectRow[i].ItemArray;
					dataSetTemp.Rows.Add(row);
				}
			}

			// If nothing matches, the table has columns but no rows.
			return dataSetTemp;
		}
	}
}
