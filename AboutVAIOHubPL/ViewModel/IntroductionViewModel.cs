using System.ComponentModel.Composition;
using System.Windows;
using WelbeLio.BaseClasses;

namespace AboutVAIOHubPL.ViewModel
{
    /// <summary>
    /// The introduction page: its picture fitted to the display the page is shown on.
    /// </summary>
    [Export]
    public class IntroductionViewModel : BaseViewModel
    {
        private double _imageWidth;
        private double _imageHeight;

        public IntroductionViewModel()
        {
            ChangeLayout();
        }

        public double ImageWidth
        {
            get { return _imageWidth; }
            set { _imageWidth = value; OnPropertyChanged("ImageWidth"); }
        }

        public double ImageHeight
        {
            get { return _imageHeight; }
            set { _imageHeight = value; OnPropertyChanged("ImageHeight"); }
        }

        /// <summary>
        /// Lays the page out for the current display: the picture takes half of the work area's
        /// width and height, so it fits the full-size shell on any display.
        /// </summary>
        public void ChangeLayout()
        {
            Rect workArea = SystemParameters.WorkArea;
            ImageWidth = workArea.Width / 2;
            ImageHeight = workArea.Height / 2;
        }
    }
}
