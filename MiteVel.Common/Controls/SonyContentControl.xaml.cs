/*
 * A content wrapper that places its own Content property into Presenter inside the grid _area1,
 * using tracks 0 to 4 in both directions. SonyShadowPosition holds a space-separated list of side
 * names. On each layout pass UserControl_LayoutUpdated collapses every edge track and then opens a
 * 15-unit shadow strip and rectangle for each listed side. TopShadowHeight is applied after that
 * step, so it decides the top row height. ShadowPadding fixes the size of the inner tracks 1 and
 * 3, but only from its CLR setter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace MiteVel.Common.Controls
{
    /// <summary>
    /// Interaction logic for SonyContentControl.xaml
    /// </summary>
    [ContentProperty("Content")] 
    public partial class SonyContentControl : UserControl
    {
        public SonyContentControl()
        {
            InitializeComponent();
        }

        #region Public Properties
        /// <summary>
        /// Hides the inherited Content, so values set through this type go to MyTextProperty and
        /// leave the base Content untouched; OnRender forwards the value to Presenter.
        /// </summary>
        public new object Content
        {
            get { return GetValue(MyTextProperty); }
            set { SetValue(MyTextProperty, value); }
        }

        /// <summary>
        /// XAML attributes and bindings set a dependency property through SetValue without calling
        /// this setter, so the grid sizing below runs only when ShadowPadding is assigned from
        /// code.
        /// </summary>
        public object ShadowPadding
        {
            get { return GetValue(ShadowPaddingProperty); }
            set {

                SetValue(ShadowPaddingProperty, value);

                try
                {
                    // The value must be a boxed double. Example: 5.0 fixes columns 1 and 3 and
                    // rows 1 and 3 at 5, while an int 5 throws InvalidCastException, which is
                    // swallowed, so nothing is resized.
                    this._area1.ColumnDefinitions[1].MinWidth = (double)value;
                    this._area1.ColumnDefinitions[1].MaxWidth = (double)value;
                    this._area1.ColumnDefinitions[3].MinWidth = (double)value;
                    this._area1.ColumnDefinitions[3].MaxWidth = (double)value;

                    this._area1.RowDefinitions[1].MinHeight = (double)value;
                    this._area1.RowDefinitions[1].MaxHeight = (double)value;
                    this._area1.RowDefinitions[3].MinHeight = (double)value;
                    this._area1.RowDefinitions[3].MaxHeight = (double)value;

                }
                catch (Exception)
                {

                }
            }
        }

        public object TopShadowHeight
        {
            get { return GetValue(TopShadowHeightProperty); }
            set {
                SetValue(TopShadowHeightProperty, value);
                try
                {
                    // Only a boxed GridLength takes effect here. UserControl_LayoutUpdated also
                    // accepts other values whose text parses as a number.
                    this._area1.RowDefinitions[0].Height = (GridLength)value;
                }
                catch (Exception)
                {

                }
            }

        }

        public string SonyShadowPosition
        {
            get { return (string)GetValue(SonyShadowPositionProperty); }
            set { SetValue(SonyShadowPositionProperty, value); }
        }
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Registered under the name "Content" with AffectsRender, so each change triggers a new
        /// render and OnRender passes the new value on to Presenter.
        /// </summary>
        public static readonly DependencyProperty MyTextProperty = DependencyProperty.Register("Content", typeof(object), typeof(SonyContentControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Typed as object, so any value is accepted; the casts happen in the CLR setters.
        /// </summary>
        public static readonly DependencyProperty ShadowPaddingProperty = DependencyProperty.Register("ShadowPadding", typeof(object), typeof(SonyContentControl), new UIPropertyMetadata());
        public static readonly DependencyProperty TopShadowHeightProperty = DependencyProperty.Register("TopShadowHeight", typeof(object), typeof(SonyContentControl), new UIPropertyMetadata());
        public static readonly DependencyProperty SonyShadowPositionProperty = DependencyProperty.Register("SonyShadowPosition", typeof(string), typeof(SonyContentControl), new UIPropertyMetadata());

        #endregion

        #region Overidden Methods

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Copied on every render so that Presenter always shows the current Content.
            this.Presenter.Content = this.Content;
            base.OnRender(drawingContext);
        }

        #endregion

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            
                // When SonyShadowPosition is null, every edge track keeps its current size and
                // only the TopShadowHeight step below runs.
                if (this.SonyShadowPosition != null )
                {

                    char[] delimeters = { ' ' };
                    // Example: "Top  left" splits into "Top" and "left", the double space being
                    // dropped; matching ignores case, unknown words are ignored, and an empty
                    // string leaves every side collapsed.
                    string[] shadows = this.SonyShadowPosition.Split(delimeters, StringSplitOptions.RemoveEmptyEntries);
                    this._area1.ColumnDefinitions[0].DataContext = null;
                    this._area1.ColumnDefinitions[1].DataContext = null;
                    this._area1.ColumnDefinitions[2].DataContext = null;
                    this._area1.ColumnDefinitions[3].DataContext = null;
                    this._area1.ColumnDefinitions[4].DataContext = null;
                    this._area1.RowDefinitions[0].DataContext = null;
                    this._area1.RowDefinitions[1].DataContext = null;
                    this._area1.RowDefinitions[2].DataContext = null;
                    this._area1.RowDefinitions[3].DataContext = null;
                    this._area1.RowDefinitions[4].DataContext = null;

                    // Everything is collapsed first, so only the sides listed in the current
                    // string reopen, and removing a word from the list hides that side on the next
                    // pass.
                    this._RectangleTopShadow.Height = 0;
                    this._RectangleTopShadow.MaxHeight = 0;
                    this._RectangleBottomShadow.Height = 0;
                    this._RectangleBottomShadow.MaxHeight = 0;
                    this._RectangleLeftShadow.Width = 0;
                    this._RectangleLeftShadow.MaxWidth = 0;
                    this._RectangleRightShadow.Width = 0;
                    this._RectangleRightShadow.MaxWidth = 0;

                    this._area1.ColumnDefinitions[0].Width = new GridLength(0);
                    this._area1.ColumnDefinitions[0].MaxWidth = 0;
                    this._area1.ColumnDefinitions[4].Width = new GridLength(0);
                    this._area1.ColumnDefinitions[4].MaxWidth = 0;
                    this._area1.RowDefinitions[0].Height = new GridLength(0);
                    this._area1.RowDefinitions[0].MaxHeight = 0;
                    this._area1.RowDefinitions[4].Height = new GridLength(0);
                    this._area1.RowDefinitions[4].MaxHeight = 0;
                    // Tracks 1 and 3, the ones ShadowPadding sizes, are also set to 0 here
                    // whenever SonyShadowPosition is non-null.
                    this._area1.ColumnDefinitions[1].Width = new GridLength(0);
                    this._area1.ColumnDefinitions[1].MaxWidth = 0;
                    this._area1.ColumnDefinitions[3].Width = new GridLength(0);
                    this._area1.ColumnDefinitions[3].MaxWidth = 0;
                    this._area1.RowDefinitions[1].Height = new GridLength(0);
                    this._area1.RowDefinitions[1].MaxHeight = 0;
                    this._area1.RowDefinitions[3].Height = new GridLength(0);
                    this._area1.RowDefinitions[3].MaxHeight = 0;
                    

                    foreach (var element in shadows)
                    {
                        switch (element.ToLowerInvariant())
                        {
                            case "top":
                                // Each listed side sets both its grid track and its rectangle to
                                // 15, and a repeated word applies the same values again.
                                this._area1.RowDefinitions[0].Height = new GridLength(15);
                                this._area1.RowDefinitions[0].MaxHeight = 15;
                                this._RectangleTopShadow.Height = 15;
                                this._RectangleTopShadow.MaxHeight = 15;
                                break;
                            case "left":
                                this._area1.ColumnDefinitions[0].Width = new GridLength(15);
                                this._area1.ColumnDefinitions[0].MaxWidth = 15;
                                this._RectangleLeftShadow.Width = 15;
                                this._RectangleLeftShadow.MaxWidth = 15;
                                break;
                            case "bottom":
                                this._area1.RowDefinitions[4].Height = new GridLength(15);
                                this._area1.RowDefinitions[4].MaxHeight = 15;
                                this._RectangleBottomShadow.Height = 15;
                                this._RectangleBottomShadow.MaxHeight = 15;
                                break;
                            case "right":
                                this._area1.ColumnDefinitions[4].Width = new GridLength(15);
                                this._area1.ColumnDefinitions[4].MaxWidth = 15;
                                this._RectangleRightShadow.Width = 15;
                                this._RectangleRightShadow.MaxWidth = 15;
                                break;
                        }
                    }
                }
            // Runs after the side list and overrides the top row height; a non-GridLength value whose
            // text is not a number throws FormatException.
            if (this.TopShadowHeight is GridLength)
            {
                this._area1.RowDefinitions[0].Height = (GridLength)this.TopShadowHeight;
            }
            else if (this.TopShadowHeight != null)
            {
                // double.Parse uses the current culture. Example: "20" gives a 20-pixel top row,
                // but "7.5" parses as 7.5 only where '.' is the decimal separator.
                this._area1.RowDefinitions[0].Height = new GridLength(double.Parse(this.TopShadowHeight.ToString()));
            }
        }
    }
}
