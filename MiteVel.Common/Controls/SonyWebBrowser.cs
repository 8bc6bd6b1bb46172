/*
 * Shows the contents of a local file inside the control by reading it into a FlowDocument and
 * handing that to a FlowDocumentPageViewer. Source holds the file path, and DataFormat names how
 * the file is parsed, defaulting to "Text". All loading happens in OnRender. Each render opens the
 * file, loads it through a TextRange over a new document, swaps that document into the one shared
 * viewer and places the viewer in the template's ContentPresenter named "Presenter". The change
 * callbacks do nothing, so a new Source or DataFormat is read only on the next render pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media;
using System.Windows.Documents;

namespace MiteVel.Common.Controls
{
    public class SonyWebBrowser : ContentControl
    {
        /// <summary>
        /// Created once per control and reused; each successful render replaces only its Document.
        /// </summary>
        FlowDocumentPageViewer _browser = new FlowDocumentPageViewer();

        #region Source
        public static readonly DependencyProperty SourceProperty;
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }
        #endregion
        #region DataFormat
        public static readonly DependencyProperty DataFormatProperty;
        public string DataFormat
        {
            get { return (string)GetValue(DataFormatProperty); }
            set { SetValue(DataFormatProperty, value); }
        }
        private static void OnDataFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }
        #endregion

        static SonyWebBrowser()
        {
            SourceProperty = DependencyProperty.Register("Source", typeof(string), typeof(SonyWebBrowser), new UIPropertyMetadata(OnSourcePropertyChanged));
            // Defaults to "Text", which OnRender maps to DataFormats.Text.
            DataFormatProperty = DependencyProperty.Register("DataFormat", typeof(string), typeof(SonyWebBrowser), new UIPropertyMetadata("Text", OnDataFormatPropertyChanged));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SonyWebBrowser), new FrameworkPropertyMetadata(typeof(SonyWebBrowser)));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            FileStream fileStream = null;
            try
            {

                // Opened read-only with FileShare.Read, so other readers can keep the file open at
                // the same time; a null, missing or locked path throws here and lands in the catch
                // below.
                fileStream = File.Open(Source, FileMode.Open, FileAccess.Read, FileShare.Read);


                FlowDocument flowDocument = new FlowDocument();

                // The range spans the whole empty document, so Load fills the document with the
                // file's contents.
                TextRange range = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);


                // Names are matched against the DataFormats field names regardless of case, so
                // "RTF" or "rtf" selects DataFormats.Rtf; any name not listed falls back to text.
                switch (DataFormat.ToLowerInvariant())
                {
                    case "bitmap":
                        range.Load(fileStream, DataFormats.Bitmap);
                        break;
                    case "commaseparatedvalue":
                        range.Load(fileStream, DataFormats.CommaSeparatedValue);
                        break;
                    case "dib":
                        range.Load(fileStream, DataFormats.Dib);
                        break;
                    case "dif":
                        range.Load(fileStream, DataFormats.Dif);
                        break;
                    case "enhancedmetafile":
                        range.Load(fileStream, DataFormats.EnhancedMetafile);
                        break;
                    case "filedrop":
                        range.Load(fileStream, DataFormats.FileDrop);
                        break;
                    case "html":
                        range.Load(fileStream, DataFormats.Html);
                        break;
                    case "locale":
                        range.Load(fileStream, DataFormats.Locale);
                        break;
                    case "metafilepicture":
                        range.Load(fileStream, DataFormats.MetafilePicture);
                        break;
                    case "oemtext":
                        range.Load(fileStream, DataFormats.OemText);
                        break;
                    case "palette":
                        range.Load(fileStream, DataFormats.Palette);
                        break;
                    case "pendata":
                        range.Load(fileStream, DataFormats.PenData);
                        break;
                    case "riff":
                        range.Load(fileStream, DataFormats.Riff);
                        break;
                    case "rtf":
                        range.Load(fileStream, DataFormats.Rtf);
                        break;
                    case "serializable":
                        range.Load(fileStream, DataFormats.Serializable);
                        break;
                    case "stringformat":
                        range.Load(fileStream, DataFormats.StringFormat);
                        break;
                    case "symboliclink":
                        range.Load(fileStream, DataFormats.SymbolicLink);
                        break;
                    case "text":
                        range.Load(fileStream, DataFormats.Text);
                        break;
                    case "tiff":
                        range.Load(fileStream, DataFormats.Tiff);
                        break;
                    case "unicodetext":
                        range.Load(fileStream, DataFormats.UnicodeText);
                        break;
                    case "waveaudio":
                        range.Load(fileStream, DataFormats.WaveAudio);
                        break;
                    case "xaml":
                        range.Load(fileStream, DataFormats.Xaml);
                        break;
                    case "xamlpackage":
                        range.Load(fileStream, DataFormats.XamlPackage);
                        break;
                    default:
                        range.Load(fileStream, DataFormats.Text);
                        break;

                }
                // Closes the file as soon as it is loaded, before the viewer work; the finally
                // block covers the paths where an exception comes first.
                fileStream.Dispose();

                _browser.Document = flowDocument;

                (GetTemplateChild("Presenter") as ContentPresenter).Content = _browser;
                // The presenter receives the viewer, and base rendering runs, only after a
                // successful load. On any exception the empty catch ends the method, leaving the
                // presenter's previous content and skipping base.OnRender.
                base.OnRender(drawingContext);
            }
            catch
            { }
            finally
            {
                if (fileStream != null)
                    fileStream.Dispose();
            }
        }
    }
}
