// Replacement of the XFGloss package (not served here): the gradient that MainMenuPage.xaml sets behind a page, as
// bindable properties; drawing it is the platform renderer's.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace XFGloss
{
    /// <summary>
    /// The gradient's attached property on a ContentPage.
    /// </summary>
    public static class ContentPageGloss
    {
        public static readonly BindableProperty BackgroundGradientProperty =
            BindableProperty.CreateAttached("BackgroundGradient", typeof(Gradient), typeof(ContentPageGloss), null);

        public static Gradient GetBackgroundGradient(BindableObject bindable)
        {
            return (Gradient)bindable.GetValue(BackgroundGradientProperty);
        }

        public static void SetBackgroundGradient(BindableObject bindable, Gradient value)
        {
            bindable.SetValue(BackgroundGradientProperty, value);
        }
    }

    /// <summary>
    /// A gradient turned by Rotation degrees, made of its steps.
    /// </summary>
    [ContentProperty(nameof(Steps))]
    public class Gradient : BindableObject
    {
        public static readonly BindableProperty RotationProperty =
            BindableProperty.Create(nameof(Rotation), typeof(int), typeof(Gradient), 0);

        public int Rotation
        {
            get => (int)GetValue(RotationProperty);
            set => SetValue(RotationProperty, value);
        }

        public ObservableCollection<GradientStep> Steps { get; } = new ObservableCollection<GradientStep>();
    }

    /// <summary>
    /// One colour of a gradient and where it stands (0 to 1).
    /// </summary>
    public class GradientStep : BindableObject
    {
        public static readonly BindableProperty StepColorProperty =
            BindableProperty.Create(nameof(StepColor), typeof(Color), typeof(GradientStep), Color.Default);

        public static readonly BindableProperty StepPercentageProperty =
            BindableProperty.Create(nameof(StepPercentage), typeof(double), typeof(GradientStep), 0.0);

        public Color StepColor
        {
            get => (Color)GetValue(StepColorProperty);
            set => SetValue(StepColorProperty, value);
        }

        public double StepPercentage
        {
            get => (double)GetValue(StepPercentageProperty);
            set => SetValue(StepPercentageProperty, value);
        }
    }
}
