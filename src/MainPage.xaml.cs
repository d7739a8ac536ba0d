/*
 * Runs the app's main pivot page. Every keypad button shares one press handler, which maps the
 * button's name to a key code and passes it to App's shell, and a release handler that sends the
 * matching key-up. After load, two dispatcher timers run side by side. One drains App.tones by
 * playing wav assets one at a time and uses a completion timer to clear App.prgm_block once the
 * queue is empty. The other keeps calling App.core_keydown with key 0 while the calculator is on.
 * In trial mode, a popup with a count-down Continue button is shown again two minutes after each
 * dismissal, and the application bar is rebuilt for each pivot item and hidden while any popup is
 * open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media.Animation;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

using System.IO;
using System.ComponentModel;

namespace WP7Sliders
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Polls the tone queue every 33 ms. It is static, so a newly constructed page replaces the
        /// shared instance.
        /// </summary>
        private static DispatcherTimer AudioCheck;
        /// <summary>
        /// Set when PlaySound starts a sound and cleared by AudioComplete_Tick. AudioCheck_Tick
        /// starts nothing while it is true, so queued tones play strictly one after another.
        /// </summary>
        private static bool AudioPlaying;
        /// <summary>
        /// Ticks every 50 ms to give the core another step through a key-0 keydown.
        /// </summary>
        private static DispatcherTimer prgm_cont;

        /// <summary>
        /// Recreated on every PlaySound call, with its interval set to the sound's duration, so its
        /// first tick marks the end of playback.
        /// </summary>
        private static DispatcherTimer AudioComplete;

        /// <summary>
        /// Once-a-second timer that re-enables the trial popup's Continue button. countdown holds
        /// the seconds still to wait.
        /// </summary>
        DispatcherTimer tcountdown = new DispatcherTimer();
        int countdown;

        /// <summary>
        /// Static, so the one-time core setup in PostLoadInit runs only once per process, even if
        /// the page is constructed again.
        /// </summary>
        static public bool load_complete = false;

        /// <summary>
        /// One-shot timer: it stops itself on tick and shows the trial popup again.
        /// CloseTry_Completed restarts it after each dismissal.
        /// </summary>
        private static DispatcherTimer TrialNag = new DispatcherTimer();
        /// <summary>
        /// Two minutes (hours, minutes, seconds).
        /// </summary>
        private static TimeSpan NAG_INTERVAL = new TimeSpan(0, 2, 0);
        /// <summary>
        /// With 10, the button reads "Continue (10)" when the count starts, drops by one each
        /// second down to "Continue (1)", then reads "Continue" and becomes enabled.
        /// </summary>
        private static int NAG_COUNTDOWN = 10;

        /// <summary>
        /// Picks the closing animation: CloseTryUp on the first press of Continue, CloseTry after
        /// that. Both end in CloseTry_Completed.
        /// </summary>
        private bool firstDisp = true;
        //interface elements
        static ApplicationBarIconButton abClearPrint;
        /// <summary>
        /// Application bar buttons are static and are only created in the constructor. setAppBar
        /// swaps them into ApplicationBar.Buttons according to the selected pivot item.
        /// </summary>
        static ApplicationBarIconButton abInfo;
        static ApplicationBarIconButton abSync;
        static ApplicationBarIconButton abDisconnect;
        static ApplicationBarIconButton abRate;
        static ApplicationBarIconButton abFeedback;

        /// <summary>
        /// Runs the short delay that keeps the loading splash up.
        /// </summary>
        BackgroundWorker backroundWorker;

        public MainPage()
        {
            InitializeComponent();

            // Unless App.wasLaunched is set, the pivot stays invisible behind the indeterminate
            // progress bar until SetPage or Pivot_LoadingPivotItem reveals it.
            if (App.wasLaunched == false)
            {
                pivotCtrl.Opacity = 0;
            }

            pProgressBar.IsIndeterminate = true;

            InfoPopup.IsOpen = false;

            Microsoft.Phone.Marketplace.LicenseInformation li = new Microsoft.Phone.Marketplace.LicenseInformation();

            // Opening the trial popup here does not run OpenTry, so no countdown starts for this
            // first display. The countdown only begins when TrialNag reopens the popup through
            // ShowTry.
            TrialPopup.IsOpen = App.trialMode;

            if (App.showSplash)
            {
                // The splash closes by itself once the background worker's delay has finished.
                ShowLoadingSplash(); //does CloseSplash.Begin();
            }

            //mouse handlers
            bSum.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            // Like bSum above, each key is hooked with handledEventsToo set to true. A Button
            // normally marks mouse-down as handled, and without this flag the shared handler would
            // never see the press.
            bInv.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bSqrt.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bLog.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bLn.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bXeq.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bSto.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bRcl.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bPi.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bSin.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bCos.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bTan.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bEnter.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bExch.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bSign.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bE.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bClr.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bBst.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            b7.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            b8.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            b9.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bDiv.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bSst.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            b4.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            b5.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            b6.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bMul.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bShift.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            b1.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            b2.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            b3.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bSub.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bExit.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bOn.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            b0.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bDot.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bRS.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);
            bAdd.AddHandler(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(Button_MouseLeftButtonDown), true);


            //handles on appbar
            abClearPrint = new ApplicationBarIconButton(new Uri("/icons/appbar.cancel.rest.png", UriKind.Relative));
            // These buttons are only built here. setAppBar decides which of them appear on the
            // bar.
            abClearPrint.Text = "clear";
            abClearPrint.Click += abClearPrint_Click;

            abInfo = new ApplicationBarIconButton(new Uri("/icons/appbar.info.png", UriKind.Relative));
            abInfo.Text = "app info";
            abInfo.Click += abInfo_Click;

            abRate = new ApplicationBarIconButton(new Uri("/icons/appbar.favs.rest.png", UriKind.Relative));
            abRate.Text = "rate app";
            abRate.Click += abRate_Click;

            abFeedback = new ApplicationBarIconButton(new Uri("/icons/appbar.feature.email.rest.png", UriKind.Relative));
            abFeedback.Text = "get support";
            abFeedback.Click += abFeedback_Click;

            piPrint.Height = 535;

            // At full master volume, the volume passed to each Play call in PlaySound alone sets
            // the loudness.
            SoundEffect.MasterVolume = 1;

            AudioPlaying = false;

            // Fresh queue of tone codes. Other code appends codes, and PlayTone always consumes
            // from index 0.
            App.tones = new List<int>();

            AudioCheck = new DispatcherTimer();
            // About 30 ticks per second. Each tick also pumps FrameworkDispatcher.Update, which
            // XNA audio needs when it runs inside a Silverlight app.
            AudioCheck.Interval = new TimeSpan(0, 0, 0, 0, 33);
            AudioCheck.Tick += AudioCheck_Tick;

            // Created here but only started in PostLoadInit, after the core has been initialized.
            prgm_cont = new DispatcherTimer();
            prgm_cont.Interval = new TimeSpan(0, 0, 0, 0, 50);
            prgm_cont.Tick += prgm_cont_Tick;

            CloseSplash.Completed += CloseSplash_Completed;
            CloseInfo.Completed += CloseInfo_Completed;

            OpenTry.Completed += OpenTry_Completed;

            tcountdown.Tick += countdown_Tick;

            // Both closing animations share one completion handler, so either way of closing
            // restarts the nag cycle.
            CloseTry.Completed += CloseTry_Completed;
            CloseTryUp.Completed += CloseTry_Completed;

            TrialNag.Tick += TrialNag_Tick;
        }

        /// <summary>
        /// Stops first, so the popup appears once per interval rather than repeatedly while it is
        /// still open.
        /// </summary>
        void TrialNag_Tick(object sender, EventArgs e)
        {
            TrialNag.Stop();
            ShowTry();
        }

        /// <summary>
        /// Disables Continue and hides the bar before OpenTry plays. When the animation completes,
        /// OpenTry_Completed starts the countdown that re-enables the button.
        /// </summary>
        private void ShowTry()
        {
            TrialPopup.IsOpen = true;
            ApplicationBar.IsVisible = false;
            bContinue.IsEnabled = false;
            OpenTry.Begin();
        }

        void OpenTry_Completed(object sender, EventArgs e)
        {
            continueEnCountdown();
        }

        /// <summary>
        /// Resets the count to NAG_COUNTDOWN every time, so each display of the popup makes the
        /// user wait the full time.
        /// </summary>
        void continueEnCountdown()
        {
            countdown = NAG_COUNTDOWN;
            bContinue.Content = string.Format("Continue ({0})", countdown);
            tcountdown.Interval = new TimeSpan(0, 0, 1);
            tcountdown.Start();
        }

        /// <summary>
        /// Counts down one step per tick. On reaching zero it stops the timer and enables Continue.
        /// Any other value just updates the label.
        /// </summary>
        void countdown_Tick(object sender, EventArgs e)
        {
            countdown--;

            if (countdown == 0)
            {
                tcountdown.Stop();
                bContinue.Content = "Continue";
                bContinue.IsEnabled = true;
                return;
            }
            else
            {
                bContinue.Content = string.Format("Continue ({0})", countdown);
            }
        }

        private void bBuy_Click(object sender, RoutedEventArgs e)
        {
            doBuy();
        }

        private void bInfoBuy_Click(object sender, RoutedEventArgs e)
        {
            doBuy();
        }

        /// <summary>
        /// Opens the marketplace detail page through the phone's task launcher. Both buy buttons
        /// come through here.
        /// </summary>
        private void doBuy()
        {
            // Launch market place to buy this app.
            Microsoft.Phone.Tasks.MarketplaceDetailTask _marketPlaceDetailTask = new Microsoft.Phone.Tasks.MarketplaceDetailTask();
            
            _marketPlaceDetailTask.ContentIdentifier = null;
            _marketPlaceDetailTask.Show();
        }

        /// <summary>
        /// CloseTryUp is used only the first time this page instance handles Continue.
        /// </summary>
        private void bContinue_Click(object sender, RoutedEventArgs e)
        {
            if (firstDisp)
            {
                firstDisp = false;
                CloseTryUp.Begin();
            }
            else
            {
                CloseTry.Begin();
            }
        }

        /// <summary>
        /// The popup must be closed before setAppBar runs, because setAppBar keeps the bar hidden
        /// while a popup is open. The two-minute nag timer is then re-armed.
        /// </summary>
        void CloseTry_Completed(object sender, EventArgs e)
        {
            TrialPopup.IsOpen = false;

            setAppBar();

            TrialNag.Interval = NAG_INTERVAL;
            TrialNag.Start();
        }

        /// <summary>
        /// Opens the splash and starts its closing animation at once, with no loading delay.
        /// </summary>
        private void ShowSplash()
        {
            SplashPopup.IsOpen = true;
            CloseSplash.Begin();
        }

        void CloseSplash_Completed(object sender, EventArgs e)
        {
            SplashPopup.IsOpen = false;
        }

        /// <summary>
        /// Closes the popup before setAppBar so that the bar can reappear.
        /// </summary>
        void CloseInfo_Completed(object sender, EventArgs e)
        {
            InfoPopup.IsOpen = false;

            setAppBar();
        }

        /// <summary>
        /// A 500 ms sleep runs on a worker thread, so the UI thread keeps constructing and loading
        /// the page while the splash is showing.
        /// </summary>
        void ShowLoadingSplash()
        {
            SplashPopup.IsOpen = true;

            backroundWorker = new BackgroundWorker();
            backroundWorker.DoWork += backroundWorker_DoWork;
            backroundWorker.RunWorkerCompleted += backroundWorker_RunWorkerCompleted;
            backroundWorker.RunWorkerAsync();
        }

        void backroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Queues the start of the storyboard on the page's dispatcher, because the animation
            // belongs to the UI thread.
            Dispatcher.BeginInvoke(() => { CloseSplash.Begin(); });
        }

        void backroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Thread.Sleep(new TimeSpan(0, 0, 0, 0, 500));
        }

        /// <summary>
        /// Core setup in PostLoadInit runs before the printout is rebuilt from App.printLog.
        /// </summary>
        private void ContentGrid_Loaded(object sender, RoutedEventArgs e)
        {
            PostLoadInit();
            BuildPrintStack();
        }

        /// <summary>
        /// Rebuilds printStack from App.printLog, resetting App.imgNum to 0 before the items are
        /// rendered. scrollPrint makes setAppBar scroll to the bottom the next time the print page
        /// is shown.
        /// </summary>
        public void BuildPrintStack()
        {
            printStack.Children.Clear();
            App.imgNum = 0;
            foreach (App.printItem pi in App.printLog)
            {
                App.internal_render_printItem(pi);
            }
            App.scrollPrint = true;
        }

        /// <summary>
        /// Everything inside the load_complete guard runs once per process. Taking focus, starting
        /// the timers and selecting the page happen on every load.
        /// </summary>
        public void PostLoadInit()
        {
            IsTabStop = true;
            Focus();

            if (!load_complete)
            {
                // hook the display to the application
                App.Disp = Disp;
                // App needs these references to the display and page before the reset, redisplay
                // or core calls below run.
                App.Main = this;

                // A pending hard reset is applied before core_init, so the core starts from the
                // reset state.
                if (App.doHardReset)
                {
                    App.hard_reset();
                }

                // Redraws when the previous session was a trial but the app is no longer one.
                if (App.prefPrevTrialMode && !App.trialMode)
                {
                    App.redisplay();
                }

                // initialize the core
                App.core_init();
                // A non-zero result from the power cycle marks the core as running, so
                // prgm_cont_Tick keeps stepping it.
                if (App.core_powercycle() != 0)
                    App.running = 1;

                // Loads the saved preferences into the settings controls. Their change handlers
                // write any later edits back to App.
                vsBeep.Value = App.prefBeepVol;
                vsKeyClick.Value = App.prefKeyClickVol;
                tsHighlight.IsChecked = App.prefKeyHighlightEn;
                tsClearPrintout.IsChecked = App.prefClearPrintoutOnExit;

                load_complete = true;
            }

            // Both timers start only now, after the core exists. Before this, queued tones and
            // program steps wait.
            AudioCheck.Start(); //starts iteration timer for playing tones.
            prgm_cont.Start(); // Timer for when running a program, continue process stuff.
            // A fresh launch always opens on the keypad page. Otherwise the page saved in
            // App.prefCurrentPage is restored.
            if (App.wasLaunched)
                App.prefCurrentPage = App.Pages.HP42s;
            SetPage(App.prefCurrentPage);
        }

         /// <summary>
         /// Only the HP42s case reveals the pivot and stops the progress bar. For the other pages,
         /// Pivot_LoadingPivotItem does that once load_complete is set. Unknown values leave the
         /// selection as it is.
         /// </summary>
         private void SetPage(App.Pages page)
        {
            switch (page)
            {
                default:
                    break;
                case App.Pages.HP42s:
                    pivotCtrl.SelectedItem = pi42s;
                    pProgressBar.IsIndeterminate = false;
                    pivotCtrl.Opacity = 1;
                    break;
                case App.Pages.Printout:
                    pivotCtrl.SelectedItem = piPrint;
                    break;
                case App.Pages.Settings:
                    pivotCtrl.SelectedItem = piSettings;
                    break;
            }
        }

        /// <summary>
        /// While the calculator is on, this sends a key-0 keydown every 50 ms and keeps the
        /// returned value as App.running. The two ref outputs are discarded.
        /// </summary>
        void prgm_cont_Tick(object sender, EventArgs e)
        {
            if (App.calc_off == false)
            {
                int dummy1 = 0, dummy2 = 0;
                App.running = App.core_keydown(0, ref dummy1, ref dummy2);
            }
        }

        /// <summary>
        /// Starts the next tone only when the queue is non-empty and no sound is playing, so at
        /// most one PlaySound is in flight.
        /// </summary>
        void AudioCheck_Tick(object sender, EventArgs e)
        {
            FrameworkDispatcher.Update();
            if (App.tones.Count > 0 && !AudioPlaying)
                PlayTone();
        }

        /// <summary>
        /// Codes 0 to 10 play at the beep volume and code 11 at the key-click volume. A code whose
        /// volume is zero or below, or any unknown code, is dropped without sound. For example,
        /// with queue [11, 3], click volume 0 and beep volume 0.5, one tick drops 11, and the next
        /// tick plays tone3.wav at 0.5.
        /// </summary>
        private void PlayTone()
        {
            if (App.tones.Count == 0)
                return;

            //check tone levels
            if ((App.tones[0] <= 10 && App.prefBeepVol <= 0)
                || (App.tones[0] == 11 && App.prefKeyClickVol <= 0))
            {
                // The queue still holds entries here or not. prgm_block is released only when the
                // queue ends up empty.
                App.tones.RemoveAt(0);

                AudioPlaying = false;

                //this is the branch that lets us fall back thru without any sound
                if (App.tones.Count == 0)
                    App.prgm_block = false;


                return;
            }

            String sFilename = String.Empty;
            double volume = App.prefBeepVol;
            switch(App.tones[0])
            {
                case 0: sFilename = @"Assets/tone0.wav"; break;
                case 1: sFilename = @"Assets/tone1.wav"; break;
                case 2: sFilename = @"Assets/tone2.wav"; break;
                case 3: sFilename = @"Assets/tone3.wav"; break;
                case 4: sFilename = @"Assets/tone4.wav"; break;
                case 5: sFilename = @"Assets/tone5.wav"; break;
                case 6: sFilename = @"Assets/tone6.wav"; break;
                case 7: sFilename = @"Assets/tone7.wav"; break;
                case 8: sFilename = @"Assets/tone8.wav"; break;
                case 9: sFilename = @"Assets/tone9.wav"; break;
                case 10: sFilename = @"Assets/squeak.wav"; break;
                case 11: 
                    sFilename = @"Assets/click.wav";
                    volume = App.prefKeyClickVol;
                    break;
                default: 
                    App.tones.RemoveAt(0);

                    AudioPlaying = false;

                    //this is the branch that lets us fall back thru without any sound
                    if (App.tones.Count == 0)
                        App.prgm_block = false;

                    return;
            }
            if (sFilename != String.Empty)
            {
                // The code is removed before playback. Setting prgm_block holds up program
                // execution until AudioComplete_Tick finds the queue empty.
                App.tones.RemoveAt(0);

                AudioPlaying = true;

                App.prgm_block = true;

                PlaySound(sFilename, volume);
            }
        }

        /// <summary>
        /// Loads the wave asset into a SoundEffect and plays it with no pitch shift and centre pan.
        /// A new one-shot timer, set to the sound's duration, then stands in for a
        /// playback-finished event.
        /// </summary>
        private void PlaySound(string soundFile, double volume)
        {
            using (Stream fileStream = TitleContainer.OpenStream(soundFile))
            {
                //since SoundEffect doesn't have a 'playback complete' event, we start a timer to wait till it's done
                AudioComplete = new DispatcherTimer();
                AudioComplete.Tick += AudioComplete_Tick;

                SoundEffect soundEffect = SoundEffect.FromStream(fileStream);
                // Tying disposal to the timer's tick keeps the effect alive for its whole duration
                // before it is released.
                AudioComplete.Tick += delegate { soundEffect.Dispose(); };
                FrameworkDispatcher.Update();
                soundEffect.Play((float)volume, 0.0f, 0.0f);
                AudioComplete.Interval = soundEffect.Duration;
                AudioComplete.Start();
            }
        }

        /// <summary>
        /// Stops at once so it fires only once. If more tones are queued, prgm_block stays set and
        /// the next AudioCheck tick plays the following one.
        /// </summary>
        void AudioComplete_Tick(object sender, EventArgs e)
        {
            AudioComplete.Stop();
            AudioPlaying = false;

            //this is the branch that gets us out of the execution 'pause'
            if (App.tones.Count == 0)
                App.prgm_block = false;
        }

        /// <summary>
        /// Switches to the ShowOn visual state and disables the keys. hide_on reverses both.
        /// </summary>
        public void show_on()
        {
            VisualStateManager.GoToState(this, "ShowOn", true);
            set_keys_power_state(false);
        }

        public void hide_on()
        {
            VisualStateManager.GoToState(this, "Normal", true);
            set_keys_power_state(true);
        }

        /// <summary>
        /// bExit and bOn are not in this list, so they stay enabled when the other keys are
        /// switched off.
        /// </summary>
        public void set_keys_power_state(bool s)
        {
            bSum.IsEnabled = s;
            bInv.IsEnabled = s;
            bSqrt.IsEnabled = s;
            bLog.IsEnabled = s;
            bLn.IsEnabled = s;
            bXeq.IsEnabled = s;
            bSto.IsEnabled = s;
            bRcl.IsEnabled = s;
            bPi.IsEnabled = s;
            bSin.IsEnabled = s;
            bCos.IsEnabled = s;
            bTan.IsEnabled = s;
            bEnter.IsEnabled = s;
            bExch.IsEnabled = s;
            bSign.IsEnabled = s;
            bE.IsEnabled = s;
            bClr.IsEnabled = s;
            bBst.IsEnabled = s;
            b7.IsEnabled = s;
            b8.IsEnabled = s;
            b9.IsEnabled = s;
            bDiv.IsEnabled = s;
            bSst.IsEnabled = s;
            b4.IsEnabled = s;
            b5.IsEnabled = s;
            b6.IsEnabled = s;
            bMul.IsEnabled = s;
            bShift.IsEnabled = s;
            b1.IsEnabled = s;
            b2.IsEnabled = s;
            b3.IsEnabled = s;
            bSub.IsEnabled = s;
            b0.IsEnabled = s;
            bDot.IsEnabled = s;
            bRS.IsEnabled = s;
            bAdd.IsEnabled = s;
        }

        /// <summary>
        /// Maps a button's Name to its key code in keyboard order, from 1 to 37. bExit and bOn both
        /// give 33, and any other name gives 0, which the callers treat as no key. The shift
        /// argument does not affect the result.
        /// </summary>
        public int find_key(string name, bool shift)
        {
            switch (name)
            {
                case ("bSum"): return 1;
                case ("bInv"): return 2;
                case ("bSqrt"): return 3;
                case ("bLog"): return 4;
                case ("bLn"): return 5;
                case ("bXeq"): return 6;
                case ("bSto"): return 7;
                case ("bRcl"): return 8;
                case ("bPi"): return 9;
                case ("bSin"): return 10;
                case ("bCos"): return 11;
                case ("bTan"): return 12;
                case ("bEnter"): return 13;
                case ("bExch"): return 14;
                case ("bSign"): return 15;
                case ("bE"): return 16;
                case ("bClr"): return 17;
                case ("bBst"): return 18;
                case ("b7"): return 19;
                case ("b8"): return 20;
                case ("b9"): return 21;
                case ("bDiv"): return 22;
                case ("bSst"): return 23;
                case ("b4"): return 24;
                case ("b5"): return 25;
                case ("b6"): return 26;
                case ("bMul"): return 27;
                case ("bShift"): return 28;
                case ("b1"): return 29;
                case ("b2"): return 30;
                case ("b3"): return 31;
                case ("bSub"): return 32;
                case ("bExit"): return 33;
                case ("bOn"): return 33;
                case ("b0"): return 34;
                case ("bDot"): return 35;
                case ("bRS"): return 36;
                case ("bAdd"): return 37;
                default: return 0;
            }
        }

        /// <summary>
        /// The code is kept in App.ckey for the shell. mouse_key marks that this press came from
        /// the on-screen keys, so Button_Release knows a key-up is due.
        /// </summary>
        private void Button_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            App.ckey = find_key(((Button)sender).Name, App.ann_shift != 0);
            if (App.ckey != 0)
            {
                App.shell_keydown();
                App.mouse_key = true;
            }
        }

        /// <summary>
        /// Focus returns to the page. A key-up is sent only when a keydown was registered for this
        /// press.
        /// </summary>
        private void Button_Release(object sender, RoutedEventArgs e)
        {
            Focus();
            if (App.ckey != 0 && App.mouse_key == true)
                App.shell_keyup();
        }

        /// <summary>
        /// Ends the manipulation at once, so a touch on a key produces no further manipulation
        /// events for containers such as the pivot.
        /// </summary>
        private void Keys_ManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            e.Complete();
        }

        /// <summary>
        /// During a first, unfinished load, the pivot stays hidden. Otherwise it is revealed, and
        /// the selected item, matched by its header, is saved as the current page so it can be
        /// restored later.
        /// </summary>
        private void Pivot_LoadingPivotItem(object sender, PivotItemEventArgs e)
        {
            if ((App.wasLaunched == false) && (load_complete == false))
            {
                pivotCtrl.Opacity = 0;
            }
            else
            {
                pProgressBar.IsIndeterminate = false;
                pivotCtrl.Opacity = 1;

                if (((PivotItem)pivotCtrl.SelectedItem).Header == pi42s.Header)
                {
                    App.prefCurrentPage = App.Pages.HP42s;
                }
                else if (((PivotItem)pivotCtrl.SelectedItem).Header == piPrint.Header)
                {
                    App.prefCurrentPage = App.Pages.Printout;
                }
                else if (((PivotItem)pivotCtrl.SelectedItem).Header == piSettings.Header)
                {
                    App.prefCurrentPage = App.Pages.Settings;
                }
            }
            setAppBar();
        }

        /// <summary>
        /// While the trial or info popup is open, the bar stays hidden. The print page gets only
        /// the clear button, the settings page gets info, support and rate, and the keypad page
        /// shows no bar.
        /// </summary>
        private void setAppBar()
        {
            if (TrialPopup.IsOpen || InfoPopup.IsOpen)
            {
                ApplicationBar.IsVisible = false;
                return;
            }

            if (((PivotItem)pivotCtrl.SelectedItem).Header == piPrint.Header)
            {
                ApplicationBar.Buttons.Clear();
                ApplicationBar.Buttons.Add(abClearPrint);
                ApplicationBar.IsVisible = true;

                if (App.scrollPrint == true)
                {
                    printStack.UpdateLayout();
                    // UpdateLayout first makes newly added print items count toward the scroll
                    // extent. The very large offset then lands at the bottom of the printout.
                    printScroll.ScrollToVerticalOffset(1000000);
                    App.scrollPrint = false;
                }
            }
            else if (((PivotItem)pivotCtrl.SelectedItem).Header == piSettings.Header)
            {
                ApplicationBar.Buttons.Clear();
                ApplicationBar.Buttons.Add(abInfo);
                ApplicationBar.Buttons.Add(abFeedback);
                ApplicationBar.Buttons.Add(abRate);
                ApplicationBar.IsVisible = true;
            }
            else
            {
                ApplicationBar.IsVisible = false;
            }
        }

        /// <summary>
        /// Back closes the info popup instead of leaving the page. If the trial popup is also open,
        /// the back press is not cancelled.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (InfoPopup.IsOpen && !TrialPopup.IsOpen)
            {
                CloseInfo.Begin();

                e.Cancel = true;
            }
        }

        private void vsBeep_ValueChanged(object sender, EventArgs e)
        {
            // Read by PlayTone when choosing a tone's volume. A value of zero or below silences
            // codes 0 to 10.
            App.prefBeepVol = ((RSlider)sender).Value;
        }

        private void vsKeyClick_ValueChanged(object sender, EventArgs e)
        {
            // Read by PlayTone for code 11. A value of zero or below silences the key click.
            App.prefKeyClickVol = ((RSlider)sender).Value;
        }

        private void tsHighlight_Changed(object sender, RoutedEventArgs e)
        {
            App.prefKeyHighlightEn = tsHighlight.IsChecked ?? false;
            // Annunciators are redrawn at once so the new highlight setting shows immediately.
            App.update_annunciators();
        }

        private void tsClearPrintout_Changed(object sender, RoutedEventArgs e)
        {
            App.prefClearPrintoutOnExit = tsClearPrintout.IsChecked ?? false;
        }

        /// <summary>
        /// bInfoBuy sits inside the popup's child content, so it is found by walking the visual
        /// tree and is shown only in trial mode.
        /// </summary>
        void abInfo_Click(object sender, EventArgs e)
        {
            ApplicationBar.IsVisible = false;

            InfoPopup.IsOpen = true;

            Button button = FindVisualChildByName<Button>(InfoPopup.Child, "bInfoBuy");
            if (button != null)
            {
                button.Visibility = App.trialMode ? Visibility.Visible : Visibility.Collapsed;
            }

            OpenInfo.Begin();
        }

        void abRate_Click(object sender, EventArgs e)
        {
            Microsoft.Phone.Tasks.MarketplaceReviewTask marketplaceReviewTask = new Microsoft.Phone.Tasks.MarketplaceReviewTask();

            marketplaceReviewTask.Show();
        }

        void abFeedback_Click(object sender, EventArgs e)
        {
            Microsoft.Phone.Tasks.EmailComposeTask emailComposeTask = new Microsoft.Phone.Tasks.EmailComposeTask();
            emailComposeTask.To = "support@calcvendor.example";
            emailComposeTask.Show();
        }

        /// <summary>
        /// Searches depth-first, checking each child before its descendants, and returns the first
        /// element whose Name matches. If that element is not a T, the result is null and the
        /// search stops there.
        /// </summary>
        public static T FindVisualChildByName<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                string nameOfControl = child.GetValue(FrameworkElement.NameProperty) as string;
                if (nameOfControl == name)
                {
                    return child as T;
                }
                var result = FindVisualChildByName<T>(child, name);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
        
        void abClearPrint_Click(object sender, EventArgs e)
        {
            clearPrintPage();
        }

        /// <summary>
        /// Clears the rendered items, the image counter and App.printLog together, so a later
        /// BuildPrintStack has nothing to rebuild.
        /// </summary>
        public void clearPrintPage()
        {
            printStack.Children.Clear();
            App.imgNum = 0;
            App.printLog.Clear();
        }

        /// <summary>
        /// While synced, only abDisconnect is usable and the whole pivot is disabled.
        /// </summary>
        void abSync_Click(object sender, EventArgs e)
        {
            abSync.IsEnabled = false;
            abDisconnect.IsEnabled = true;
            pivotCtrl.IsEnabled = false;
        }

        /// <summary>
        /// Restores the state that abSync_Click changed.
        /// </summary>
        void abDisconnect_Click(object sender, EventArgs e)
        {
            abSync.IsEnabled = true;
            abDisconnect.IsEnabled = false;
            pivotCtrl.IsEnabled = true;
        }
    }
}
