/*
 * Frames arbitrary content with optional shadow strips on its top, left, bottom and right edges,
 * chosen by a space-separated SonyShadowPosition string such as "top left". All the work happens
 * in OnRender, which looks up named template parts on each call: a Grid "_area1" with five rows
 * and five columns, four shadow Rectangles and a ContentPresenter "Presenter". It first collapses
 * the edge tracks of the grid and every shadow rectangle to zero. It then reopens the track and
 * rectangle for each listed side at a fixed 15 units, and finally copies Content into the
 * presenter. The control template must supply all of these parts under exactly these names.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace MiteVel.Common.Controls
{
    public class SonyCustomContent : ContentControl
    {
        /// <summary>
        /// Registered with type object and empty metadata, so it defaults to null; OnRender does
        /// not read it.
        /// </summary>
        public static readonly DependencyProperty TopShadowHeightProperty = DependencyProperty.Register("TopShadowHeight", typeof(object), typeof(SonyCustomContent), new UIPropertyMetadata());
        /// <summary>
        /// Holds the side list that OnRender parses; it is registered in the static constructor
        /// with no default, so it starts null and the shadow layout is left alone until a value is
        /// set.
        /// </summary>
        public static readonly DependencyProperty SonyShadowPositionProperty;

        static SonyCustomContent()
        {
            SonyShadowPositionProperty = DependencyProperty.Register("SonyShadowPosition", typeof(string), typeof(SonyCustomContent), new UIPropertyMetadata());
            // Makes WPF look up a default style keyed by this type instead of ContentControl's,
            // and that style's template is where the named parts must come from.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SonyCustomContent), new FrameworkPropertyMetadata(typeof(SonyCustomContent)));
        }

        public string SonyShadowPosition
        {
            get { return (string)GetValue(SonyShadowPositionProperty); }
            set { SetValue(SonyShadowPositionProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            SonyCustomContent custConentPlaceHolder = this;

            // A null position skips all grid and rectangle changes, so the layout stays as the
            // template defined it; the content is still copied into Presenter afterwards.
            if (SonyShadowPosition != null)
            {
                char[] delimiterChars = { ' ' };

                // Only spaces separate tokens and empty entries are dropped: "top  right" gives
                // ["top", "right"], an empty string gives no tokens so every shadow stays
                // collapsed, and "top,right" is a single token that matches no case.
                String[] shadowPositions = SonyShadowPosition.ToString().Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

                // Clears the DataContext of all five column and five row definitions; the indexers
                // require the grid to have at least five of each, or an
                // ArgumentOutOfRangeException is thrown.
                if (custConentPlaceHolder.GetTemplateChild("_area1") != null)
                    (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[0].DataContext = null;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[1].DataContext = null;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[2].DataContext = null;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[3].DataContext = null;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[4].DataContext = null;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[0].DataContext = null;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[1].DataContext = null;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[2].DataContext = null;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[3].DataContext = null;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[4].DataContext = null;


                (custConentPlaceHolder.GetTemplateChild("_RectangleTopShadow") as Rectangle).Height = 0;
                (custConentPlaceHolder.GetTemplateChild("_RectangleTopShadow") as Rectangle).MaxHeight = 0;
                (custConentPlaceHolder.GetTemplateChild("_RectangleBottomShadow") as Rectangle).Height = 0;
                (custConentPlaceHolder.GetTemplateChild("_RectangleBottomShadow") as Rectangle).MaxHeight = 0;
                (custConentPlaceHolder.GetTemplateChild("_RectangleLeftShadow") as Rectangle).Width = 0;
                (custConentPlaceHolder.GetTemplateChild("_RectangleLeftShadow") as Rectangle).MaxWidth = 0;
                (custConentPlaceHolder.GetTemplateChild("_RectangleRightShadow") as Rectangle).Width = 0;
                (custConentPlaceHolder.GetTemplateChild("_RectangleRightShadow") as Rectangle).MaxWidth = 0;

                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[0].Width = new GridLength(0);
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[0].MaxWidth = 0;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[4].Width = new GridLength(0);
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[4].MaxWidth = 0;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[0].Height = new GridLength(0);
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[0].MaxHeight = 0;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[4].Height = new GridLength(0);
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[4].MaxHeight = 0;

                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[1].Width = new GridLength(0);
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[1].MaxWidth = 0;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[3].Width = new GridLength(0);
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[3].MaxWidth = 0;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[1].Height = new GridLength(0);
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[1].MaxHeight = 0;
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[3].Height = new GridLength(0);
                (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[3].MaxHeight = 0;

                // Every side was collapsed just above, so each render shows exactly the current
                // tokens: changing "top left" to "left" closes the top track again. Tracks 1 and 3
                // in both directions are zeroed above and never reopened here, and a repeated
                // token just repeats the same assignments.
                foreach (string shadowPosition in shadowPositions)
                {
                    // Matching ignores case, so "Top" and "TOP" both count; tokens other than the
                    // four side names fall through the switch and change nothing.
                    switch (shadowPosition.ToLowerInvariant())
                    {
                        // Setting MaxHeight as well as Height pins row 0 and the top rectangle at
                        // 15 units; each side below sets the same pair.
                        case "top":

                            (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[0].Height = new GridLength(15);
                            (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[0].MaxHeight = 15;
                            (custConentPlaceHolder.GetTemplateChild("_RectangleTopShadow") as Rectangle).Height = 15;
                            (custConentPlaceHolder.GetTemplateChild("_RectangleTopShadow") as Rectangle).MaxHeight = 15;
                            break;

                        // Left uses column 0 and sizes the rectangle by width instead of height.
                        case "left":

                            (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[0].Width = new GridLength(15);
                            (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[0].MaxWidth = 15;
                            (custConentPlaceHolder.GetTemplateChild("_RectangleLeftShadow") as Rectangle).Width = 15;
                            (custConentPlaceHolder.GetTemplateChild("_RectangleLeftShadow") as Rectangle).MaxWidth = 15;
                            break;

                        // Bottom mirrors top on the last row, index 4.
                        case "bottom":

                            (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[4].Height = new GridLength(15);
                            (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).RowDefinitions[4].MaxHeight = 15;
                            (custConentPlaceHolder.GetTemplateChild("_RectangleBottomShadow") as Rectangle).Height = 15;
                            (custConentPlaceHolder.GetTemplateChild("_RectangleBottomShadow") as Rectangle).MaxHeight = 15; ;
                            break;


                        // Right mirrors left on the last column, index 4.
                        case "right":

                            (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[4].Width = new GridLength(15);
                            (custConentPlaceHolder.GetTemplateChild("_area1") as Grid).ColumnDefinitions[4].MaxWidth = 15;
                            (custConentPlaceHolder.GetTemplateChild("_RectangleRightShadow") as Rectangle).Width = 15;
                            (custConentPlaceHolder.GetTemplateChild("_RectangleRightShadow") as Rectangle).MaxWidth = 15;
                            break;

                            
                    }

                }
            }
            (GetTemplateChild("Presenter") as ContentPresenter).Content = Content;
            // The presenter's Content is refreshed from Content on every render, whether or not
            // SonyShadowPosition is set, before base rendering runs. A template without a
            // ContentPresenter named "Presenter" makes that assignment throw.
            base.OnRender(drawingContext);
        }

        void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            
        }
    }
}
