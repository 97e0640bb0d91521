using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ToolboxCommon
{
    public class PanelSwitchArgs : EventArgs
    {
        public PanelSwitchArgs(PanelTypes previous, PanelTypes next)
        {
            Previous = previous;
            Next = next;
        }

        public PanelTypes Previous { get; private set; }
        public PanelTypes Next { get; private set; }
    }

    /// <summary>
    /// A registered panel and its button in the window's top panel.
    /// </summary>
    public class ToolPanel
    {
        internal ToolPanel(int id, FrameworkElement panel, Button button, object image, object imagePressed)
        {
            Id = id;
            Panel = panel;
            Button = button;
            Image = image;
            ImagePressed = imagePressed;
        }

        public int Id { get; private set; }
        public FrameworkElement Panel { get; private set; }
        public Button Button { get; private set; }
        internal object Image { get; private set; }
        internal object ImagePressed { get; private set; }
    }

    /// <summary>
    /// The panels of a ToolMainWindow, filled by its preparePanels. Panels keep the order they are
    /// added in; an id is a PanelTypes value or a tool's own number.
    /// </summary>
    public class ToolPanelCollection
    {
        private readonly ToolMainWindow _owner;
        internal readonly List<ToolPanel> Items = new List<ToolPanel>();

        internal ToolPanelCollection(ToolMainWindow owner)
        {
            _owner = owner;
        }

        public ToolPanel add(PanelTypes id, FrameworkElement panel, string tooltip = null)
        {
            return add((int)id, panel, null, null, tooltip);
        }

        /// <summary>
        /// image and imagePressed are the button's content when the panel is not shown and when it
        /// is (an ImageSource or any element); without them the button shows a symbol.
        /// </summary>
        public ToolPanel add(int id, FrameworkElement panel, object image, object imagePressed, string tooltip = null)
        {
            var item = new ToolPanel(id, panel, _owner.createTopPanelButton(id, image, tooltip), image, imagePressed ?? image);
            item.Button.Click += (s, e) => _owner.showPanel(id);
            Items.Add(item);
            return item;
        }

        public void setPanelMaxHeight(FrameworkElement panel, double height)
        {
            panel.MaxHeight = height;
        }

        public void setPanelMaxWidth(FrameworkElement panel, double width)
        {
            panel.MaxWidth = width;
        }
    }

    /// <summary>
    /// Main window of a tool: a title bar, a top panel with one button per panel, and the shown
    /// panel below. Switching panels animates the window height to the new panel.
    /// </summary>
    public class ToolMainWindow : Window
    {
        protected Image LogoImage;
        protected Button _minimizeButton;
        protected Button _maximizeButton;
        protected Button _closeButton;
        protected DockPanel _topPanel;
        protected Border _content;
        /// <summary>
        /// Index (not id) of the shown panel, -1 when there is none.
        /// </summary>
        protected int _currentPanel = -1;

        private readonly ToolPanelCollection _panels;
        private static ResourceDictionary _commonResources;

        public event EventHandler<PanelSwitchArgs> PanelSwitch;

        public ToolMainWindow(PanelTypes startPanel) : this((int)startPanel)
        {
        }

        /// <summary>
        /// startPanel is the id of the first panel shown; an id that was not added shows the first
        /// panel.
        /// </summary>
        public ToolMainWindow(int startPanel)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.CanMinimize;
            SizeToContent = SizeToContent.Height;
            Width = 300;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SetBinding(BackgroundProperty, new Binding(nameof(Theme.WindowBrush)) { Source = Theme.Current });
            SetBinding(ForegroundProperty, new Binding(nameof(Theme.Foreground)) { Source = Theme.Current });
            BorderThickness = new Thickness(1);
            SetBinding(BorderBrushProperty, new Binding(nameof(Theme.WindowBorderBrush)) { Source = Theme.Current });
            Content = createChrome();

            _panels = new ToolPanelCollection(this);
            preparePanels(_panels);
            foreach (var p in _panels.Items)
            {
                if (p.Id == (int)PanelTypes.About || p.Id == (int)PanelTypes.Preferences)
                    DockPanel.SetDock(p.Button, Dock.Right);
                _topPanel.Children.Add(p.Button);
            }
            if (_panels.Items.Count > 0)
            {
                _currentPanel = Math.Max(0, indexOf(startPanel));
                _content.Child = _panels.Items[_currentPanel].Panel;
                updateTopPanelButtons(_currentPanel);
            }
            Loaded += (s, e) => heightAnimationCompleted();
        }

        private UIElement createChrome()
        {
            LogoImage = new Image { Width = 16, Height = 16, Margin = new Thickness(8, 0, 8, 0) };
            LogoImage.SetBinding(Image.SourceProperty, new Binding(nameof(Icon)) { Source = this });
            var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(Title)) { Source = this });
            _minimizeButton = titleButton("\uE921", (s, e) => WindowState = WindowState.Minimized);
            _maximizeButton = titleButton("\uE922", (s, e) => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized);
            _closeButton = titleButton("\uE8BB", closeButtonClick);

            var titleBar = new DockPanel { Height = 32, Background = Brushes.Transparent };
            titleBar.MouseLeftButtonDown += (s, e) => { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); };
            foreach (var b in new[] { _closeButton, _maximizeButton, _minimizeButton })
            {
                DockPanel.SetDock(b, Dock.Right);
                titleBar.Children.Add(b);
            }
            titleBar.Children.Add(LogoImage);
            titleBar.Children.Add(title);

            _topPanel = new DockPanel { LastChildFill = false, Height = 40 };
            _topPanel.SetBinding(Panel.BackgroundProperty, new Binding(nameof(Theme.TopPanelBrush)) { Source = Theme.Current });
            _content = new Border();

            var root = new DockPanel();
            DockPanel.SetDock(titleBar, Dock.Top);
            DockPanel.SetDock(_topPanel, Dock.Top);
            root.Children.Add(titleBar);
            root.Children.Add(_topPanel);
            root.Children.Add(_content);
            return root;
        }

        private static Button titleButton(string symbol, RoutedEventHandler click)
        {
            var b = new Button { Content = symbol, FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 10, Width = 46,
                                 Background = Brushes.Transparent, BorderThickness = new Thickness(0), Focusable = false };
            b.SetBinding(ForegroundProperty, new Binding(nameof(Theme.Foreground)) { Source = Theme.Current });
            b.Click += click;
            return b;
        }

        internal Button createTopPanelButton(int id, object image, string tooltip)
        {
            var b = new Button { Width = 48, Background = Brushes.Transparent, BorderThickness = new Thickness(0), ToolTip = tooltip };
            if (image == null)
            {
                b.FontFamily = new FontFamily("Segoe MDL2 Assets");
                b.FontSize = 16;
                b.SetBinding(ForegroundProperty, new Binding(nameof(Theme.Foreground)) { Source = Theme.Current });
                b.Content = id == (int)PanelTypes.Progress ? "\uE896" : id == (int)PanelTypes.About ? "\uE946"
                          : id == (int)PanelTypes.Preferences ? "\uE713" : "\uE80F";
            }
            return b;
        }

        /// <summary>
        /// Adds the tool's panels; called once from the constructor, before the derived class's
        /// constructor body runs.
        /// </summary>
        protected virtual void preparePanels(ToolPanelCollection panels)
        {
        }

        /// <summary>
        /// Images shared by tools for their own top panel buttons.
        /// </summary>
        protected ResourceDictionary CommonResources
        {
            get
            {
                if (_commonResources == null)
                {
                    var normal = Theme.Current.Foreground ?? Brushes.Gray;
                    var pressed = Theme.Current.TopPanelSelectedBtnBrush ?? Brushes.SteelBlue;
                    _commonResources = new ResourceDictionary
                    {
                        { "MainBreakImg", symbolImage("\uE916", normal) },
                        { "MainBreakImgPressed", symbolImage("\uE916", pressed) },
                        { "MainButtonImg", symbolImage("\uE8FD", normal) },
                        { "MainButtonPressedImg", symbolImage("\uE8FD", pressed) },
                    };
                }
                return _commonResources;
            }
        }

        private static BitmapSource symbolImage(string symbol, Brush brush)
        {
            var text = new TextBlock { Text = symbol, FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 16, Foreground = brush };
            text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            text.Arrange(new Rect(text.DesiredSize));
            var bmp = new RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(text.DesiredSize.Width)), Math.Max(1, (int)Math.Ceiling(text.DesiredSize.Height)), 96, 96, PixelFormats.Pbgra32);
            bmp.Render(text);
            bmp.Freeze();
            return bmp;
        }

        private int indexOf(int id)
        {
            return _panels.Items.FindIndex(p => p.Id == id);
        }

        private ToolPanel find(int id)
        {
            int idx = indexOf(id);
            return idx < 0 ? null : _panels.Items[idx];
        }

        public T getPanel<T>(PanelTypes id) where T : class
        {
            return getPanel<T>((int)id);
        }

        public T getPanel<T>(int id) where T : class
        {
            return find(id)?.Panel as T;
        }

        /// <summary>
        /// Id of the panel at the given index, or Undefined (-1) when there is none.
        /// </summary>
        public int getPanelIdByIndex(int index)
        {
            return index >= 0 && index < _panels.Items.Count ? _panels.Items[index].Id : (int)PanelTypes.Undefined;
        }

        public int getCurrentPanelID()
        {
            return getPanelIdByIndex(_currentPanel);
        }

        public void enableTopPanelButton(PanelTypes id, bool enable)
        {
            var p = find((int)id);
            if (p != null)
                p.Button.IsEnabled = enable;
        }

        /// <summary>
        /// Shows or hides the row of panel buttons.
        /// </summary>
        public void switchTopPanel(bool show)
        {
            _topPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        public void showPanel(PanelTypes id)
        {
            showPanel((int)id);
        }

        /// <summary>
        /// Switches to the panel with this id; an unknown id or the shown panel does nothing.
        /// </summary>
        public void showPanel(int id)
        {
            int next = indexOf(id);
            if (next < 0 || next == _currentPanel)
                return;
            int prev = _currentPanel;
            PanelSwitch?.Invoke(this, new PanelSwitchArgs((PanelTypes)getPanelIdByIndex(prev), (PanelTypes)id));
            updateTopPanelButtons(next);
            if (!beforeSwitchAnimation(prev, next))
                return;
            if (!IsLoaded)
            {
                _currentPanel = next;
                heightAnimationCompleted();
                return;
            }
            // The height moves from the old panel's to the new one's; the chrome above stays.
            double from = ActualHeight;
            double chrome = from - _content.ActualHeight;
            SizeToContent = SizeToContent.Manual;
            _content.Child = _panels.Items[next].Panel;
            _content.Measure(new Size(_content.ActualWidth, double.PositiveInfinity));
            double to = chrome + _content.DesiredSize.Height;
            Height = to;
            var animation = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(200)) { FillBehavior = FillBehavior.Stop };
            animation.Completed += (s, e) =>
            {
                _currentPanel = next;
                heightAnimationCompleted();
            };
            BeginAnimation(HeightProperty, animation);
        }

        /// <summary>
        /// Called before a switch from index prevIdx to nextIdx. Returning false means the derived
        /// window has applied the switch itself and no animation runs.
        /// </summary>
        protected virtual bool beforeSwitchAnimation(int prevIdx, int nextIdx)
        {
            return true;
        }

        /// <summary>
        /// Called when a switch ends (and once when the window is loaded): puts the current panel in
        /// place and sizes the window to it.
        /// </summary>
        protected virtual void heightAnimationCompleted()
        {
            if (_currentPanel < 0)
                return;
            var panel = _panels.Items[_currentPanel].Panel;
            if (_content.Child != panel)
                _content.Child = panel;
            makeSizeToContentAfterSwitch(_currentPanel);
        }

        protected virtual void makeSizeToContentAfterSwitch(int panelIndex)
        {
            SizeToContent = SizeToContent.Height;
        }

        protected virtual void closeButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Brings the window back from the taskbar and to the front.
        /// </summary>
        public void restoreAndActivate()
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Show();
            Activate();
        }

        private void updateTopPanelButtons(int selected)
        {
            for (int i = 0; i < _panels.Items.Count; i++)
            {
                var p = _panels.Items[i];
                if (i == selected)
                    p.Button.SetBinding(BackgroundProperty, new Binding(nameof(Theme.TopPanelSelectedBtnBrush)) { Source = Theme.Current });
                else
                    p.Button.Background = Brushes.Transparent;
                if (p.Image != null)
                    p.Button.Content = asContent(i == selected ? p.ImagePressed : p.Image);
            }
        }

        private static object asContent(object image)
        {
            return image is ImageSource source ? new Image { Source = source, Stretch = Stretch.None } : image;
        }
    }
}
