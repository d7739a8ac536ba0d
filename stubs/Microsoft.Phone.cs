// Stand-in for the Windows Phone 7 platform and store (Microsoft.Phone.*), which can't be had off
// the phone: plain WPF classes with only the members WP7Sliders calls. The phone's shell draws the
// application bar and raises its buttons' Click; this stand-in draws none. The tasks open nothing,
// and the store always answers that the app is a trial.
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// A page. Escape, the desktop's back key, raises BackKeyPress.
    /// </summary>
    public class PhoneApplicationPage : UserControl
    {
        public IApplicationBar ApplicationBar { get; set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape && BackKeyPress != null)
            {
                CancelEventArgs args = new CancelEventArgs();
                BackKeyPress(this, args);
                e.Handled = args.Cancel;
            }
            base.OnKeyDown(e);
        }
    }

    /// <summary>
    /// Raises LoadingPivotItem each time an item is selected.
    /// </summary>
    public class Pivot : TabControl
    {
        public event EventHandler<PivotItemEventArgs> LoadingPivotItem;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (e.AddedItems.Count > 0 && LoadingPivotItem != null)
            {
                LoadingPivotItem(this, new PivotItemEventArgs());
            }
        }
    }

    public class PivotItem : TabItem
    {
    }

    public class PivotItemEventArgs : EventArgs
    {
    }

    public class ToggleSwitch : ToggleButton
    {
    }
}

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        bool IsVisible { get; set; }

        IList Buttons { get; }
    }

    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; }

        public IList Buttons { get; } = new ArrayList();
    }

    public class ApplicationBarIconButton
    {
        public ApplicationBarIconButton(Uri iconUri)
        {
        }

        public string Text { get; set; }

        public bool IsEnabled { get; set; }

        public event EventHandler Click;
    }

    /// <summary>
    /// The phone's lifecycle. On the desktop, Launching comes at Application.Startup and Closing at
    /// Application.Exit; Activated and Deactivated only the phone raises.
    /// </summary>
    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; } = new PhoneApplicationService();

        public event EventHandler Launching;
        public event EventHandler Activated;
        public event EventHandler Deactivated;
        public event EventHandler Closing;

        PhoneApplicationService()
        {
            Application.Current.Startup += delegate
            {
                if (Launching != null)
                    Launching(this, EventArgs.Empty);
            };
            Application.Current.Exit += delegate
            {
                if (Closing != null)
                    Closing(this, EventArgs.Empty);
            };
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }

        public void Show()
        {
        }
    }

    public class MarketplaceReviewTask
    {
        public void Show()
        {
        }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }

        public void Show()
        {
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public class LicenseInformation
    {
        /// <summary>
        /// The store stand-in answers unpaid: always a trial.
        /// </summary>
        public bool IsTrial()
        {
            return true;
        }
    }
}
