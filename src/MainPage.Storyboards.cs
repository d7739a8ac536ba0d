using System.Windows.Media.Animation;

namespace WP7Sliders
{
    /// <summary>
    /// The storyboards of MainPage.xaml's resources, by their keys: WPF makes no field for a
    /// resource, so the page reaches them here.
    /// </summary>
    public partial class MainPage
    {
        Storyboard CloseSplash { get { return (Storyboard)Resources["CloseSplash"]; } }
        Storyboard OpenInfo { get { return (Storyboard)Resources["OpenInfo"]; } }
        Storyboard CloseInfo { get { return (Storyboard)Resources["CloseInfo"]; } }
        Storyboard OpenTry { get { return (Storyboard)Resources["OpenTry"]; } }
        Storyboard CloseTry { get { return (Storyboard)Resources["CloseTry"]; } }
        Storyboard CloseTryUp { get { return (Storyboard)Resources["CloseTryUp"]; } }
    }
}
