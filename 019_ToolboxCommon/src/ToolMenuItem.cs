/*
 * Serializable menu entry whose title is its content's text, or empty when the content is null. It
 * also holds an action, the action's arguments and sub-items, which start as an empty collection.
 */
using System;
using System.Collections.ObjectModel;

namespace ToolboxCommon
{
	[Serializable]
	public class ToolMenuItem
	{
		public ToolMenuItem() { }

        public object Content { get; set; }
		public string Title {get { return (Content != null) ? Content.ToString() : ""; } }
		public CustomRunActions.RunAction Action { get; set; }
		public string ActionArguments { get; set; }
		public Collection<ToolMenuItem> SubItems { get; set; } = new Collection<ToolMenuItem>();
	}
}
