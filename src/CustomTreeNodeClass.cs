using System;
using System.Windows.Forms;

namespace JalsaVik
{
    // A tree node that carries the options of one menu entry
    class CustomTreeNodeClass : TreeNode
    {
        public ItemPropertyClass itemProperty = new ItemPropertyClass();

        public CustomTreeNodeClass()
        {
        }

        public CustomTreeNodeClass(string text)
            : base(text)
        {
        }

        /// <summary>
        /// The base clone copies the children through this method, so every cloned node gets
        /// options of its own.
        /// </summary>
        public override object Clone()
        {
            CustomTreeNodeClass node = (CustomTreeNodeClass)base.Clone();
            node.itemProperty = new ItemPropertyClass();
            node.itemProperty.Reading = itemProperty.Reading;
            node.itemProperty.PackageName = itemProperty.PackageName;
            node.itemProperty.Command = itemProperty.Command;
            node.itemProperty.Intent = itemProperty.Intent;
            node.itemProperty.Authority = itemProperty.Authority;
            node.itemProperty.BtnTitle = itemProperty.BtnTitle;
            node.itemProperty.MimeType = itemProperty.MimeType;
            node.itemProperty.Arguments = itemProperty.Arguments;
            node.itemProperty.ArgumentsKey = itemProperty.ArgumentsKey;
            return node;
        }
    }
}
