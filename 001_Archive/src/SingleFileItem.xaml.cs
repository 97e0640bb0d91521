/*
 * Represents one entry in the drop panel's file list. It keeps the full path for archiving while
 * displaying only the file name and the file's icon.
 */
using System.IO;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System;
using ToolboxCommon;

namespace Archive
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    public partial class SingleFileItem
    {
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(SingleFileItem), new UIPropertyMetadata(String.Empty));

        public readonly string FullFilePath;

        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        public SingleFileItem(string fileName)
        {
            InitializeComponent();
            
            // FullFilePath is what addSingleItem compares to reject duplicates and what the
            // archive button passes on.
            this.FullFilePath = fileName;

            this.FileName = Path.GetFileName(fileName);

            this.fileIcon.Source = Utils.extractIcon(fileName, true);
        }
    }
}
