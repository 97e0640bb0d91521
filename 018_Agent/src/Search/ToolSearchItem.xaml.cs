/*
 * A WPF user control for one result row in the tool search list, showing a tool's title, icon and
 * description taken from a ToolInfo. The group name and selection flag are plain properties for
 * the code that owns the list. setSelected keeps the flag and the UIKit selected state in step,
 * and the constructor sets the text colour of both labels to white.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ToolboxCommon;

namespace Agent.Search
{
    public partial class ToolSearchItem : UserControl
    {
        public static readonly DependencyProperty ToolTitleProperty =
         DependencyProperty.Register("ToolTitle", typeof(string),
             typeof(ToolSearchItem), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty ToolIconProperty =
            DependencyProperty.Register("ToolIcon", typeof(ImageSource),
                typeof(ToolSearchItem), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ToolDescriptionProperty =
             DependencyProperty.Register("ToolDescription", typeof(string),
                typeof(ToolSearchItem), new UIPropertyMetadata(string.Empty));

        public string ToolTitle
        {
            get
            {
                return (string)GetValue(ToolTitleProperty);
            }
            set
            {
                SetValue(ToolTitleProperty, value);
            }
        }

        public ImageSource ToolIcon
        {
            get
            {
                return (ImageSource)GetValue(ToolIconProperty);
            }
            set
            {
                SetValue(ToolIconProperty, value);
            }
        }

        public string ToolDescription
        {
            get
            {
                return (string)GetValue(ToolDescriptionProperty);
            }
            set
            {
                SetValue(ToolDescriptionProperty, value);
            }
        }

        /// <summary>
        /// Copied from the tool's group and not bound to the UI, so it only serves code that holds
        /// the item.
        /// </summary>
        public string GroupName { get; set; }

        public bool IsSelected { get; set; }

        public ToolSearchItem(ToolInfo tool, int index, bool isInvariant = false)
        {
            InitializeComponent();
            this.ToolTitle = tool.toolName;
            this.ToolIcon = tool.image;
            this.ToolDescription = tool.description;
            this.GroupName = tool.group;

            setUIKitProperties();
         }

        /// <summary>
        /// Sets both the CLR flag that code reads and the UIKit attached value on the control, so
        /// the two stay in step as long as callers go through this method rather than setting
        /// IsSelected directly.
        /// </summary>
        public void setSelected(bool isSelected)
        {
            this.IsSelected = isSelected;
            UIKit.SetIsSelected(this, isSelected);
        }

        /// <summary>
        /// Sets the normal-state foreground of the title and description elements to white; the
        /// elements must already exist, so this runs after InitializeComponent.
        /// </summary>
        void setUIKitProperties()
        {
            UIKit.SetNormalForeground(_toolTitle, Brushes.White);
            UIKit.SetNormalForeground(_toolDesc, Brushes.White);
        }
    }
}
