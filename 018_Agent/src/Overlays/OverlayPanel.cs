/*
 * Base for overlay panels. show() and hide() track IsShown, proceed() asks Overlay to show the
 * panel only while it is not shown, and closeClicked raises OnCloseClicked. closeOverlayOnClick
 * defaults to true, and subclasses override these hooks.
 */
using ToolboxCommon;
using System;
using System.Windows;
using System.Windows.Controls;
using Agent.Views;

namespace Agent.Overlays
{
	public abstract class OverlayPanel : UserControl
	{
		internal abstract OverlayPanels OverlayType { get; }

		internal bool IsShown { get; private set; }

		public object Argument { get; set; }

		internal event Action OnCloseClicked;

		internal virtual bool show()
		{
			IsShown = true;
			return true;
		}
		internal virtual void hide()
		{
			IsShown = false;
		}

		internal virtual void proceed()
		{
			if (!IsShown)
				Overlay.show(this);
		}

		protected virtual void closeClicked()
		{
			raiseCloseClicked();
		}

		protected virtual void raiseCloseClicked()
		{
			OnCloseClicked?.Invoke();
		}

		internal virtual bool closeOverlayOnClick(object element)
		{
			return true;
		}

		internal virtual void start() { }
		internal virtual void finish() { }
	}
}
