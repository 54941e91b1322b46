/*
 * Wraps a text block inside a scroll viewer as a reusable intro box, exposes the text as
 * Introduction, and restyles the scroll bar to match the skin color on request.
 */
using System.Windows;
using System.Windows.Controls;

namespace CldStn
{
    public partial class ucIntroBox : UserControl
    {
        public ucIntroBox()
        {
            InitializeComponent();
        }

        public string Introduction
        {
            get
            {
                return txb_Intro.Text;
            }

            set
            {
                txb_Intro.Text = value;
            }
        }

        public void ChgScrViewColor()
        {
            // Each skin index from 0 to 3 maps to its own ScrollViewer style resource; any other
            // value leaves the current style in place.
            switch (App.skin_color)
            {
                case 0:
                    scrollViewer1.Style = this.FindResource("ScrollViewerControlTemplate") as Style;
                    break;
                case 1:
                    scrollViewer1.Style = this.FindResource("ScrollViewerControlTemplate1") as Style;
                    break;
                case 2:
                    scrollViewer1.Style = this.FindResource("ScrollViewerControlTemplate2") as Style;
                    break;
                case 3:
                    scrollViewer1.Style = this.FindResource("ScrollViewerControlTemplate3") as Style;
                    break;
            }
        }
    }
}
