/*
 * Shows one duplicate set as a row with its name, total size, selected and total counts, and an
 * icon. Assigning Item moves the RefreshData subscription from the old set to the new one, so
 * update reruns whenever the set asks for a refresh. detachItem drops the subscription when the
 * row is discarded.
 */
using System.Windows;
using System.Windows.Controls;
using FindDuplicates.Properties;
using ToolboxCommon;

namespace FindDuplicates
{
	public partial class GroupItem : ColorizedListViewItem
	{
		Duplicates _item;

		public GroupItem()
		{
			InitializeComponent();
		}

		internal GroupItem( Duplicates dups ) : this()
		{
			Item = dups;
		}

		internal Duplicates Item
		{
			get { return _item; }
			set
			{
				detachItem();
				_item = value;
				if ( _item != null )
				{
					_item.RefreshData += update;
					// Tries each file's icon in turn and keeps the first non-null one; a lookup
					// that throws just moves on to the next file.
					for ( int i = 0; i < _item.files.Count; i++ )
					{
                        try
                        {
                            icon.Source = App.Icons[_item.files[i].filenameWin];
                            if ( icon.Source != null )
                                break;
                        }
                        catch
                        {
                        }
                    }
					update();
				}
			}
		}

		internal void update()
		{
			fileName.Text = _item.name;
			// The total is the size of one copy times the copy count, so three copies of 2 MB show
			// 6 MB.
			totalSize.Text = string.Format( Strings.totalFmt, App.amountToString( _item.size * _item.files.Count ) );
			selectedCount.Text = _item.Selected.ToString();
			totalCount.Text = _item.total.ToString();
			string text = string.Format( Strings.selToRemoveText, _item.Selected, _item.total );
			selectedCount.ToolTip = divider.ToolTip = totalCount.ToolTip = text;
		}

		internal void detachItem()
		{
			if ( _item != null )
				_item.RefreshData -= update;
		}

		public override ListView getParent()
		{
			return App.MainWnd.ResultPanel.groupsList;
		}
	}
}
