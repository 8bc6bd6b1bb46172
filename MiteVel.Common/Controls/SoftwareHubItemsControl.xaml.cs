/*
 * A tile-style control that pushes its Sony* dependency property values into named parts of its
 * XAML. OnRender builds a title line, a small spacer and the short description inside
 * PART_ShortDescription, and copies SonyDescription into PART_Description. SonyImage chooses the
 * background: the key "TalkToSomeoneKey" is looked up as a Brush resource for
 * _BackgroundRectangle, and any other value is loaded as an image URI into _BackgroudImage.
 * UserControl_LayoutUpdated repeats that image step on layout passes, also skipping blank strings.
 * Failures while loading images are written to the console and otherwise ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;

namespace MiteVel.Common.Controls
{
   /// <summary>
    /// Interaction logic for SoftwareHubItemsControl.xaml
    /// </summary>
    public partial class SoftwareHubItemsControl : UserControl
    {
        public SoftwareHubItemsControl()
        {
            InitializeComponent();
            // Adds one null entry per Sony* name; Dictionary.Add throws ArgumentException if the
            // same key is added twice.
            _properties.Add("SonyTitle",null);
            _properties.Add("SonyDescription", null);
            _properties.Add("SonyShortDescription", null);
            _properties.Add("SonyImage", null);
            _properties.Add("SonyCommand", null);
        }

        #region Public Properties

        public string SonyTitle
        {
            get { return (string)GetValue(SonyTitleProperty); }
            set { SetValue(SonyTitleProperty, value); }
        }

        public string SonyDescription
        {
            get { return (string)GetValue(SonyDescriptionProperty); }
            set { SetValue(SonyDescriptionProperty, value); }
        }

        public string SonyShortDescription
        {
            get { return (string)GetValue(SonyShortDescriptionProperty); }
            set { SetValue(SonyShortDescriptionProperty, value); }
        }

        public string SonyImage
        {
            get { return (string)GetValue(SonyImageProperty); }
            set { SetValue(SonyImageProperty, value); }
        }

        public string SonyCommand
        {
            get { return (string)GetValue(SonyCommandProperty); }
            set { SetValue(SonyCommandProperty, value); }
        }

        private Dictionary<String, Object> _properties = new Dictionary<String,Object>();
       

        #endregion

        #region Dependency Properties

        /// <summary>
        /// These are registered without an AffectsRender flag, so changing a value does not itself
        /// request a render; the text parts update only when OnRender runs for some other reason.
        /// </summary>
        public static readonly DependencyProperty SonyTitleProperty = DependencyProperty.Register("SonyTitle", typeof(string), typeof(SoftwareHubItemsControl), new UIPropertyMetadata());
        public static readonly DependencyProperty SonyDescriptionProperty = DependencyProperty.Register("SonyDescription", typeof(string), typeof(SoftwareHubItemsControl), new UIPropertyMetadata());
        public static readonly DependencyProperty SonyShortDescriptionProperty = DependencyProperty.Register("SonyShortDescription", typeof(string), typeof(SoftwareHubItemsControl), new UIPropertyMetadata());
        public static readonly DependencyProperty SonyImageProperty = DependencyProperty.Register("SonyImage", typeof(string), typeof(SoftwareHubItemsControl), new UIPropertyMetadata());
        public static readonly DependencyProperty SonyCommandProperty = DependencyProperty.Register("SonyCommand", typeof(string), typeof(SoftwareHubItemsControl), new UIPropertyMetadata());


        #endregion

        #region Overidden Methods


        protected override void OnRender(DrawingContext drawingContext)
        {

            // All three values must be non-null, although this block uses only the title and the
            // short description.
            if (this.SonyTitle != null && this.SonyShortDescription !=  null && this.SonyDescription != null)
            {
                
                 // Example: title "Home" and short description "Tips" produce "Home" at size 16, a
                 // transparent size-4 "." line that acts as a small gap, and then "Tips" on the
                 // next line.
                 Run firstLine = new Run(this.SonyTitle) { FontSize = 16 } ;
                        Run secondLine = new Run("\n.")
                        {
                            FontSize = 4,
                            Foreground = Brushes.Transparent
                        };
                        // Clearing Text first removes the inlines added by an earlier render, so
                        // repeated renders do not keep appending runs.
                        this.PART_ShortDescription.Text = "";
                        this.PART_ShortDescription.Inlines.Add(firstLine);
                        this.PART_ShortDescription.Inlines.Add(secondLine);
                        this.PART_ShortDescription.Inlines.Add(new Run("\n" + this.SonyShortDescription));
            }

            if (this.SonyDescription != null)
            {
                
                this.PART_Description.Text= this.SonyDescription;
            }


            
            if (this.SonyImage !=  null)
            {
                try
                {
                    // "TalkToSomeoneKey" is the only value treated as a resource key; every other
                    // string is parsed as a relative or absolute URI.
                    switch(this.SonyImage)
                    {
                        case "TalkToSomeoneKey":
                            {
                                this._BackgroundRectangle.Fill = (System.Windows.Media.Brush)this.FindResource(this.SonyImage);
                                break;
                            }
                        default:
                            {
                                var ImagePath = this.SonyImage.ToString();
                                var myBitmapImage1 = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagePath, UriKind.RelativeOrAbsolute));
                                this._BackgroudImage.Source = myBitmapImage1;
                                break;
                            }
                    }
                }
                catch (Exception e)
                {
                    // A missing resource, a non-Brush resource, a malformed URI or a failed image
                    // load ends up here, and the previous background stays in place.
                    System.Console.WriteLine(e.Message);
                }
            }
       
            base.OnRender(drawingContext);
        }

        #endregion

        /// <summary>
        /// Runs on layout passes and builds a new BitmapImage each time. Unlike OnRender, it skips
        /// empty or whitespace-only SonyImage values.
        /// </summary>
        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
           var st = this.SonyTitle;
            var ss = this.SonyShortDescription; 
            var sd = this.SonyDescription;
            if (this.SonyImage != null && this.SonyImage.Trim() != "")
            {
                try
                {
                    if (this.SonyImage == "TalkToSomeoneKey")
                    {
                        this._BackgroundRectangle.Fill = (System.Windows.Media.Brush)this.FindResource(this.SonyImage);
                    }
                    else
                    {
                        var ImagePath = this.SonyImage.ToString();
                        var myBitmapImage1 = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagePath, UriKind.RelativeOrAbsolute));
                        this._BackgroudImage.Source = myBitmapImage1;
                    }
                    
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }

            }
        }

        private void _area1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        
    }
}
