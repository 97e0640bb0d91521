/*
 * Animates a panel between collapsed and expanded by driving the ExpandPosition dependency
 * property from its current value to 1 or 0 over a fixed 0.3 seconds whenever IsExpanded changes,
 * then raises AnimationComplete. Template parts are looked up in OnApplyTemplate, so Presenter and
 * updateHeight depend on the template having been applied first.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Agent {
    public partial class ExpandablePanel : UserControl {
        /// <summary>
        /// Raised when an expand or collapse animation finishes; not raised when IsExpanded changes
        /// while ExpandPosition already equals the target, because no animation starts then.
        /// </summary>
        public event EventHandler AnimationComplete;

        public static readonly DependencyProperty IsExpandedProperty =
           DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ExpandablePanel),
                                       new UIPropertyMetadata(true, IsExpandedChangedCallback));

        /// <summary>
        /// Duration in seconds of every animation, even a partial one that starts midway.
        /// </summary>
        private static readonly double fullExpandTime = .3;

        private ScrollViewer _expander;
        private ContentPresenter _presenter;

        public static readonly DependencyProperty ExpandPositionProperty =
           DependencyProperty.Register("ExpandPosition", typeof(double), typeof(ExpandablePanel), new PropertyMetadata(1.0));

        public ExpandablePanel()
            : base() {
            this.InitializeComponent();
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // FindName gives null if the template has no part of that name, and the as cast gives
            // null for a different type; updateHeight uses _expander without a check.
            _expander = this.Template.FindName("expander", this) as ScrollViewer;
            _presenter= this.Template.FindName("expanderContent", this) as ContentPresenter;
        }
        public ContentPresenter Presenter {
            get { return _presenter; }
        }
        /// <summary>
        /// Measuring with unbounded size yields the child's natural height, which becomes the
        /// scroll viewer's fixed height; nothing happens while collapsed or when Content is not a
        /// ContentPresenter.
        /// </summary>
        public void updateHeight() {
            var expanderContent = this.Content	as ContentPresenter;
            if(!IsExpanded || expanderContent == null) return;
            var childPanel = expanderContent.Content as FrameworkElement;
            if (childPanel != null) {				
				childPanel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				_expander.Height = childPanel.DesiredSize.Height;
			}
        }
        public double ExpandPosition {
            get { return (double)GetValue(ExpandPositionProperty); }
            set { SetValue(ExpandPositionProperty, value); }
        }

        /// <summary>
        /// Gets or sets a boolean value indicating if the expander is 
        /// currently expanded.
        /// </summary>
        /// <value>Accepts and returns Boolean values, true indicates 
        /// that the expander is expanded.</value>
        public bool IsExpanded {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        #region Private Methods

        // Occurs when the expander is expanded or collapsed.
        private static void IsExpandedChangedCallback(DependencyObject depObj,
                                                      DependencyPropertyChangedEventArgs args) {
            ExpandablePanel expander = depObj as ExpandablePanel;

            // Despite the names, fromPos is the target (1 for expanded, 0 for collapsed) and toPos
            // is the current, possibly mid-animation, position; they are passed in that order.
            double fromPos = true.Equals(args.NewValue) ? 1 : 0;
            double toPos = expander.ExpandPosition;

            expander.animateToPosition(toPos, fromPos);
        }

        private void animateToPosition(double curPos, double endPos) {
            if(curPos == endPos)return;
            var _da = new DoubleAnimation(curPos, endPos, new Duration(TimeSpan.FromSeconds(fullExpandTime)));
            _da.Completed+= new EventHandler(anim_Completed);
            // Starting a new animation on the property replaces any one still running, so
            // reversing midway continues from the current value, e.g. from 0.4 back to 1.
            BeginAnimation(ExpandPositionProperty, _da);
        }

        void anim_Completed(object sender, EventArgs e) {
            if (AnimationComplete != null) AnimationComplete.Invoke(sender, e);
        }
        #endregion
                
    }
}
