/*
 * A user control that shows an image the user can zoom with the mouse wheel, keeping the point
 * under the cursor fixed, and pan by dragging with the left button. Both gestures change one
 * TransformGroup that holds a scale followed by a translation, which is exposed as TransGroup and
 * announced through PropertyChanged. A mouse press stores the pointer position and the current
 * offset, and later moves with the button held add the drag distance to that stored offset.
 * ScaleStr gives the zoom as a percentage of the source image's width, using the rendered width
 * that the size-changed handler keeps in Size.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DORVITRO.View.Controls
{
    /// <summary>
    /// Scale_DragImage.xaml 的交互逻辑
    /// </summary>
    public partial class Scale_DragImage : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ImageSourceProperty =
DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(Scale_DragImage));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public static readonly DependencyProperty SizeProperty =
DependencyProperty.Register("Size", typeof(System.Drawing.Point), typeof(Scale_DragImage));

        public System.Drawing.Point Size
        {
            get { return (System.Drawing.Point)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        public static readonly DependencyProperty IsShowScaleTextProperty =
DependencyProperty.Register("IsShowScaleText", typeof(bool), typeof(Scale_DragImage));

        public bool IsShowScaleText
        {
            get { return (bool)GetValue(IsShowScaleTextProperty); }
            set
            {
                SetValue(IsShowScaleTextProperty, value);
                // The setter also shows or collapses ScaleTB directly.
                if (value)
                {
                    ScaleTB.Visibility = Visibility.Visible;
                }
                else
                {
                    ScaleTB.Visibility = Visibility.Collapsed;
                }
            }
        }

        Point mousePosition = new Point();
        Point contentCtlPosition = new Point();
        /// <summary>
        /// Child 0 must be the ScaleTransform and child 1 the TranslateTransform, because every
        /// method reads them by index.
        /// </summary>
        TransformGroup transGroup = new TransformGroup();


        public Scale_DragImage()
        {
            InitializeComponent();
            // Bindings inside MainGrid then resolve against this control's own properties.
            MainGrid.DataContext = this;
            transGroup.Children.Add(new ScaleTransform());
            transGroup.Children.Add(new TranslateTransform());
        }

        private void ToOriginPos()
        {
            ScaleTransform scale = transGroup.Children[0] as ScaleTransform;
            scale.ScaleX = 1;
            scale.ScaleY = 1;
            TranslateTransform translate = transGroup.Children[1] as TranslateTransform;
            translate.X = translate.Y = 0;
        }

        private string scaleStr;

        public string ScaleStr
        {
            get { return scaleStr; }
            set
            {
                scaleStr = value;
                OnPropertyChanged("ScaleStr");
            }
        }

        private void ZoomImage(TransformGroup group, Point point, double scale)
        {

            // Maps the cursor back into untransformed content coordinates, so it can be placed
            // under the cursor again after scaling.
            Point p_scale = (group.Inverse as MatrixTransform).Matrix.Transform(point);
            ScaleTransform scaletransform = group.Children[0] as ScaleTransform;
            // The step is added, not multiplied, and any step that would take the scale below 0.05
            // is ignored.
            if (scaletransform.ScaleX + scale < 0.05) return;
            scaletransform.ScaleX += scale;
            scaletransform.ScaleY += scale;

            TranslateTransform transT = group.Children[1] as TranslateTransform;
            // Keeps that content point under the cursor. For example, with no prior transform,
            // cursor (100,50) and step 0.24, the scale becomes 1.24 and X becomes -(124-100) =
            // -24, so 100×1.24−24 = 100.
            transT.X = -1 * ((p_scale.X * scaletransform.ScaleX) - point.X);
            transT.Y = -1 * ((p_scale.Y * scaletransform.ScaleY) - point.Y);
            if (IsShowScaleText)
            {
                // With a rendered width of 400, a scale of 1.5 and a source width of 600, this
                // gives 100 and the text "100%". The fraction is truncated by the UInt16 cast.
                ScaleStr = (UInt16)((Size.X * scaletransform.ScaleX) * 100 / ImageSource.Width) + "%";
            }
            OnPropertyChanged("TransGroup");
        }

        public TransformGroup TransGroup
        {
            get { return transGroup; }
            set
            {
                transGroup = value;
                OnPropertyChanged("TransGroup");
            }
        }

        private void ContentControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Control ctl = e.Source as Control;
            mousePosition = e.GetPosition(ctl);
            var translate = TransGroup.Children[1] as TranslateTransform;
            // Stores the offset at press time so that mouse move works from a fixed base rather
            // than adding up small deltas.
            contentCtlPosition = new Point(translate.X, translate.Y);
        }

        private void ContentControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Control ctl = e.Source as Control;
                Point mouseMovePosition = e.GetPosition(ctl);
                var translate = transGroup.Children[1] as TranslateTransform;
                translate.X = contentCtlPosition.X + (mouseMovePosition.X - mousePosition.X);
                translate.Y = contentCtlPosition.Y + (mouseMovePosition.Y - mousePosition.Y);
                OnPropertyChanged("TransGroup");
            }
        }

        private void ContentControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Control ctl = e.Source as Control;
            Point pos = e.GetPosition(ctl);
            // One standard wheel notch of 120 changes the scale by 0.24, and scrolling the other
            // way gives a negative step.
            var scale = e.Delta * 0.002;
            ZoomImage(transGroup, pos, scale);
        }

        private void ImgCtl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int w = (int)e.NewSize.Width;
            int h = (int)e.NewSize.Height;
            // The size is truncated to whole units. ZoomImage uses its X value as the rendered
            // width.
            Size = new System.Drawing.Point(w, h);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected internal virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ToOriginPos();
            if (IsShowScaleText)
            {
                // After 400 ms the scale and the percentage text are set again on the UI thread.
                // Dispatcher.Invoke is needed because these transforms can only be changed from
                // the thread that owns them.
                Task.Run(() =>
                {
                    Thread.Sleep(400);
                    this.Dispatcher.Invoke(() =>
                    {
                        var scale = transGroup.Children[0] as ScaleTransform;
                        scale.ScaleX = 1;
                        ScaleStr = (UInt16)((Size.X * scale.ScaleX) * 100 / ImageSource.Width) + "%";
                    });
                });
            }
        }
    }
}
