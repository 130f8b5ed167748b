/*
 * Defines a ToggleButton subclass that adds styling values as dependency properties: a message
 * badge background and count, pressed and mouse-over brushes, an icon string with size and margin,
 * a corner radius and text decorations for the content. Each property is a plain register-and-wrap
 * pair with no change callback, validation or coercion, so setting one only stores the value. Its
 * visual effect depends entirely on the default style selected through the static constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace FenreNex.Resource.Controls
{
    /// <summary>
    /// Adds no behavior of its own: checking, unchecking and click handling all come from
    /// ToggleButton, and the class only carries values for the template to read.
    /// </summary>
    public class FToggleButton:ToggleButton
    {
         #region DependencyProperty
        /// <summary>
        /// A default value in PropertyMetadata is one instance shared by every FToggleButton;
        /// Brushes members are frozen, so they can be shared across controls, and a caller changes
        /// a brush by setting the property, not by mutating the default.
        /// </summary>
        public static readonly DependencyProperty MessageBackgroundProperty = DependencyProperty.Register("MessageBackground", typeof(Brush), typeof(FToggleButton), new PropertyMetadata(Brushes.Red));
        /// <summary>
        /// Stored as an int with no coercion, so negative counts are accepted as they stand; every
        /// new button starts at 0.
        /// </summary>
        public static readonly DependencyProperty MessageNumberProperty = DependencyProperty.Register("MessageNumber", typeof(int), typeof(FToggleButton), new PropertyMetadata(0));
        public static readonly DependencyProperty PressedBackgroundProperty = DependencyProperty.Register("PressedBackground", typeof(Brush), typeof(FToggleButton), new PropertyMetadata(Brushes.DarkBlue));
        public static readonly DependencyProperty PressedForegroundProperty = DependencyProperty.Register("PressedForeground", typeof(Brush), typeof(FToggleButton), new PropertyMetadata(Brushes.White));
        public static readonly DependencyProperty MouseOverBackgroundProperty = DependencyProperty.Register("MouseOverBackground", typeof(Brush), typeof(FToggleButton), new PropertyMetadata(Brushes.RoyalBlue));
        public static readonly DependencyProperty MouseOverForegroundProperty = DependencyProperty.Register("MouseOverForeground", typeof(Brush), typeof(FToggleButton), new PropertyMetadata(Brushes.White));
        /// <summary>
        /// The default is a one-character string; what it shows depends on the font used where the
        /// template displays it.
        /// </summary>
        public static readonly DependencyProperty FIconProperty = DependencyProperty.Register("FIcon", typeof(string), typeof(FToggleButton), new PropertyMetadata("\ue604"));
        /// <summary>
        /// An int, so only whole sizes can be set; the default is 20.
        /// </summary>
        public static readonly DependencyProperty FIconSizeProperty = DependencyProperty.Register("FIconSize", typeof(int), typeof(FToggleButton), new PropertyMetadata(20));
        /// <summary>
        /// Thickness takes left, top, right, bottom, so the default leaves 0 on the left, 1 above
        /// and below, and 3 on the right.
        /// </summary>
        public static readonly DependencyProperty FIconMarginProperty = DependencyProperty.Register("FIconMargin", typeof(Thickness), typeof(FToggleButton), new PropertyMetadata(new Thickness(0,1,3,1)));

        /// <summary>
        /// The single-value CornerRadius constructor applies 2 to all four corners.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(FToggleButton), new PropertyMetadata(new CornerRadius(2)));

        /// <summary>
        /// 内容的修饰
        /// </summary>
        public static readonly DependencyProperty ContentDecorationsProperty = DependencyProperty.Register("ContentDecorations", typeof(TextDecorationCollection), typeof(FToggleButton), new PropertyMetadata(null));
        #endregion
        #region Property

        /// <summary>
        /// 消息圆球的背景
        /// </summary>
        public Brush MessageBackground { get { return (Brush)GetValue(MessageBackgroundProperty); } set { SetValue(MessageBackgroundProperty, value); } }

        /// <summary>
        /// 消息数量
        /// </summary>
        public int MessageNumber { get { return (int)GetValue(MessageNumberProperty); } set { SetValue(MessageNumberProperty, value); } }

        /// <summary>
        /// 按下背景
        /// </summary>
        public Brush PressedBackground { get { return (Brush)GetValue(PressedBackgroundProperty); } set { SetValue(PressedBackgroundProperty, value); } }

        /// <summary>
        /// 按下前景
        /// </summary>
        public Brush PressedForeground { get { return (Brush)GetValue(PressedForegroundProperty); } set { SetValue(PressedForegroundProperty, value); } }

        /// <summary>
        /// 鼠标覆盖背景
        /// </summary>
        public Brush MouseOverBackground { get { return (Brush)GetValue(MouseOverBackgroundProperty); } set { SetValue(MouseOverBackgroundProperty, value); } }

        /// <summary>
        /// 鼠标覆盖前景
        /// </summary>
        public Brush MouseOverForeground { get { return (Brush)GetValue(MouseOverForegroundProperty); } set { SetValue(MouseOverForegroundProperty, value); } }

        /// <summary>
        /// 图标样式
        /// </summary>
        public string FIcon { get { return (string)GetValue(FIconProperty); } set { SetValue(FIconProperty, value); } }

        /// <summary>
        /// 图标大小
        /// </summary>
        public int FIconSize { get { return (int)GetValue(FIconSizeProperty); } set { SetValue(FIconSizeProperty, value); } }

        /// <summary>
        /// 图标边距
        /// </summary>
        public Thickness FIconMargin { get { return (Thickness)GetValue(FIconMarginProperty); } set { SetValue(FIconMarginProperty, value); } }

        /// <summary>
        /// 描边角圆弧
        /// </summary>
        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }

        /// <summary>
        /// 内容的修饰
        /// </summary>
        public TextDecorationCollection ContentDecorations { get { return (TextDecorationCollection)GetValue(ContentDecorationsProperty); } set { SetValue(ContentDecorationsProperty, value); } }
#endregion
         /// <summary>
         /// A static constructor runs once, before the first instance is created or any static
         /// member is used, so the style-key override is in place before any FToggleButton looks up
         /// its style.
         /// </summary>
         static FToggleButton()
        {
            // Without this override, the control would take ToggleButton's style and ignore every
            // property above. A style keyed to typeof(FToggleButton) must exist in the resources;
            // App.xaml merges Themes/Generic.xaml, which holds it.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FToggleButton), new FrameworkPropertyMetadata(typeof(FToggleButton)));
        }
    }
}
