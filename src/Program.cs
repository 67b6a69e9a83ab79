/*
 * Starts a Windows Forms application with MainForm and defines the objects a PropertyGrid edits
 * for a menu entry and for the top menu. Each property carries a category, a type converter and a
 * description attribute whose text is a resource key. ItemPropertyClass's converters read the
 * Command value of the object being edited: when it is "menu" (any case), Command loses its
 * drop-down list and the other converted fields can't take typed text. The description attribute
 * swaps its key for the looked-up resource text the first time Description is read.
 */
using System;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Resources;

namespace JalsaVik
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread for COM-based features
        /// such as the clipboard and common dialogs.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Visual styles are enabled before the first form is constructed, so its controls are
            // created with the themed look.
            Application.EnableVisualStyles();
            // Blocks in the message loop until MainForm closes, which then ends Main.
            Application.Run(new MainForm());
        }
    }

    // プロパティグリッドにメニュー項目のプロパティを設定するためのクラス
    class ItemPropertyClass
    {
		// メニューの読み方
        [System.ComponentModel.Category("Option")]
        [MenuDescription.SRDescription("DESP_Reading")]
        public string Reading
        {
            get
            {
                return strReading;
            }
            set
            {
                strReading = value;
            }
        }
        /// <summary>
        /// Every string field starts empty rather than null, so a fresh item shows blank cells in
        /// the grid.
        /// </summary>
        private string strReading = "";

        // パッケージ名
        [System.ComponentModel.Category("Option")]
        [MenuDescription.SRDescription("DESP_PackageName")]
        [System.ComponentModel.TypeConverter(typeof(MenuItemConverter))]
        public string PackageName
        {
            get
            {
                return strPackageName;
            }
            set
            {
                strPackageName = value;
            }
        }
        private string strPackageName = "";

        // コマンド
        [System.ComponentModel.Category("Option")]
        [MenuDescription.SRDescription("DESP_Command")]
        [System.ComponentModel.TypeConverter(typeof(MenuTypeConverter))]
        public string Command
        {
            get
            {
                return strCommand;
            }
            set
            {
                strCommand = value;
            }
        }
        /// <summary>
        /// Command starts as "", which is not "menu", so a new item shows the exec/disable/blank
        /// list and keeps its other converted fields editable.
        /// </summary>
        private string strCommand = "";
        
        // インテント
        [System.ComponentModel.Category("Option")]
        [MenuDescription.SRDescription("DESP_Intent")]
        [System.ComponentModel.TypeConverter(typeof(MenuItemConverter))]
        public string Intent
        {
            get
            {
                return strIntent;
            }
            set
            {
                strIntent = value;
            }
        }
        private string strIntent = "";

        // 認証情報
        [System.ComponentModel.Category("Option")]
        [MenuDescription.SRDescription("DESP_Authority")]
        public string Authority
        {
            get
            {
                return strAuthority;
            }
            set
            {
                strAuthority = value;
            }
        }
        private string strAuthority = "";

        // ボタンタイトル
        [System.ComponentModel.Category("Option")]
        [MenuDescription.SRDescription("DESP_BtnTitle")]
        public string BtnTitle
        {
            get
            {
                return strBtnTitle;
            }
            set
            {
                strBtnTitle = value;
            }
        }
        private string strBtnTitle = "";

        // 入力ファイルのタイプ
        [System.ComponentModel.Category("Option")]
        [MenuDescription.SRDescription("DESP_MimeType")]
        [System.ComponentModel.TypeConverter(typeof(MenuItemConverter))]
        public string MimeType
        {
            get
            {
                return strMimeType;
            }
            set
            {
                strMimeType = value;
            }
        }
        private string strMimeType = "";

		// 引数
        [System.ComponentModel.Category("Option")]
        [MenuDescription.SRDescription("DESP_Arguments")]
        [System.ComponentModel.TypeConverter(typeof(MenuItemConverter))]
        public string Arguments
        {
            get
            {
                return strArguments;
            }
            set
            {
                strArguments = value;
            }
        }
        private string strArguments = "";

		// 引数にキーワードを使いたいときは、{}付に変換されて保存される
        [System.ComponentModel.Category("Option")]
        [MenuDescription.SRDescription("DESP_ArgumentsKey")]
        [System.ComponentModel.TypeConverter(typeof(MenuItemConverter))]
        public string ArgumentsKey
        {
            get
            {
                return strArgumentsKey;
            }
            set
            {
                strArgumentsKey = value;
            }
        }
        private string strArgumentsKey = "";
        
		// コマンドが"menu"のときは、リストを表示しない
        public class MenuTypeConverter : System.ComponentModel.TypeConverter
        {

            //Item Converter
            public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
            {
                // context.Instance is cast straight to ItemPropertyClass, so this converter only
                // works on properties of that class being edited in the grid.
                ItemPropertyClass CommandProp = (ItemPropertyClass)context.Instance;
                // ToLower makes the check case-insensitive: a Command of "Menu" or "MENU" also
                // turns the list off.
                if (CommandProp.Command.ToLower() == "menu")
                {
                    return false;
                }
                return true;
            }

            //リストを固定
            public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context)
            {
                // Exclusive means the user can only pick from the list, not type another word;
                // this only matters while the list is enabled above.
                return true;
            }

            //3種類のリストを作る。
            public override StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
            {
                // "menu" is not among these values, so once the list is showing, Command can't be
                // set back to "menu" from it.
                return new StandardValuesCollection(new string[] { "exec", "disable", "blank" });
            }

        }

		// コマンドが"menu"のときは、ほかのパラメーターは編集できないようにする
        public class MenuItemConverter : System.ComponentModel.StringConverter
        {

            //Item Converter
            public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
            {
                // Same cast as in MenuTypeConverter: the edited object must be an
                // ItemPropertyClass.
                ItemPropertyClass CommandProp = (ItemPropertyClass)context.Instance;
                if (CommandProp.Command.ToLower() == "menu")
                {
                    // Returning false says typed text can't be turned into a value, so the grid
                    // does not accept edits to this field while Command is "menu".
                    return false;
                }

                // For any other command, StringConverter's normal string handling applies and the
                // field is editable.
                return true;
            }

        }

    }

	// プロパティグリッドにメニューのプロパティを設定するためのクラス
    class MenuPropertyClass
    {

        /// <summary>
        /// TopMenuName sits in the same "Option" category as the item properties, with its
        /// description taken from the DESP_TopMenuName resource.
        /// </summary>
        [System.ComponentModel.Category("Option")]
        [MenuDescription.SRDescription("DESP_TopMenuName")]
        public string TopMenuName
        {
            get
            {
                return strTopMenuName;
            }
            set
            {
                strTopMenuName = value;
            }
        }
        private string strTopMenuName = "";
    }

}

namespace MenuDescription
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class SRDescriptionAttribute : System.ComponentModel.DescriptionAttribute
    {
        private bool _localized;
        /// <summary>
        /// Shared by every instance; resources are looked up under the
        /// "JalsaVik.Properties.Resources" base name in the assembly that defines this attribute.
        /// </summary>
        public static System.Resources.ResourceManager rm = new System.Resources.ResourceManager("JalsaVik.Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// The text passed in is a resource key such as "DESP_Reading", not the text shown to the
        /// user.
        /// </summary>
        public SRDescriptionAttribute(string text)
            : base(text)
        {
            _localized = false;
        }

        public override string Description
        {
            get
            {
                // The key is resolved only on the first read; after that the flag keeps the
                // resolved text from being looked up again as if it were a key.
                if (!_localized)
                {
                    _localized = true;
                    // Example: "DESP_Command" is replaced by that key's string from the resources;
                    // if the key is absent, ResourceManager returns null and so does Description.
                    DescriptionValue = GetString(DescriptionValue);
                }
                return base.Description;
            }
        }

        public static string GetString(string name)
        {
            // The lookup uses the current UI culture, so descriptions follow the user's language
            // when a localized resource set exists.
            return rm.GetString(name);
        }
    }
}
