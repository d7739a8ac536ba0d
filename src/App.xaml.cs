using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;

namespace WP7Sliders
{
    /// <summary>
    /// The application: its lifecycle and saved state, and the shell that joins the calculator
    /// core to MainPage.
    /// </summary>
    public partial class App : Application
    {
        public enum Pages { HP42s, Printout, Settings }

        /// <summary>
        /// One printed line of the printout.
        /// </summary>
        public class printItem
        {
            public string text;

            public printItem(string text)
            {
                this.text = text;
            }
        }

        const string STATE_FILE = "state.txt";

        public static MainPage Main;
        public static TextBlock Disp;

        /// <summary>
        /// The tones waiting to be played (MainPage.PlayTone's codes).
        /// </summary>
        public static List<int> tones;
        public static bool prgm_block;

        public static List<printItem> printLog = new List<printItem>();
        public static bool scrollPrint;
        public static int imgNum;

        /// <summary>
        /// The key pressed (a find_key code, 0 for none), and whether a touch pressed it.
        /// </summary>
        public static int ckey;
        public static bool mouse_key;

        public static int ann_shift;
        public static int running;
        public static bool calc_off;

        public static bool wasLaunched;
        public static bool showSplash;
        public static bool trialMode;
        public static bool doHardReset;

        public static double prefBeepVol;
        public static double prefKeyClickVol;
        public static bool prefKeyHighlightEn;
        public static bool prefClearPrintoutOnExit;
        public static Pages prefCurrentPage;
        public static bool prefPrevTrialMode;

        public App()
        {
            InitializeComponent();

            PhoneApplicationService.Current.Launching += Application_Launching;
            PhoneApplicationService.Current.Activated += Application_Activated;
            PhoneApplicationService.Current.Deactivated += Application_Deactivated;
            PhoneApplicationService.Current.Closing += Application_Closing;
        }

        void Application_Launching(object sender, EventArgs e)
        {
            wasLaunched = true;
            showSplash = true;
            load_state();
        }

        /// <summary>
        /// A resume: the page last shown comes back.
        /// </summary>
        void Application_Activated(object sender, EventArgs e)
        {
            wasLaunched = false;
            load_state();
        }

        void Application_Deactivated(object sender, EventArgs e)
        {
            save_state();
        }

        void Application_Closing(object sender, EventArgs e)
        {
            if (prefClearPrintoutOnExit)
                printLog.Clear();
            save_state();
        }

        /// <summary>
        /// Reads the settings, the last trial mode and the printout saved by save_state. A first
        /// run, or a file that can't be read, takes the defaults and asks for a hard reset.
        /// </summary>
        static void load_state()
        {
            trialMode = new LicenseInformation().IsTrial();
            printLog.Clear();
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (StreamReader reader = new StreamReader(store.OpenFile(STATE_FILE, FileMode.Open)))
                {
                    prefBeepVol = double.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                    prefKeyClickVol = double.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                    prefKeyHighlightEn = bool.Parse(reader.ReadLine());
                    prefClearPrintoutOnExit = bool.Parse(reader.ReadLine());
                    prefCurrentPage = (Pages)Enum.Parse(typeof(Pages), reader.ReadLine());
                    prefPrevTrialMode = bool.Parse(reader.ReadLine());
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        printLog.Add(new printItem(line));
                }
            }
            catch (Exception)
            {
                prefBeepVol = 0.5;
                prefKeyClickVol = 0.5;
                prefKeyHighlightEn = false;
                prefClearPrintoutOnExit = false;
                prefCurrentPage = Pages.HP42s;
                prefPrevTrialMode = false;
                printLog.Clear();
                doHardReset = true;
            }
        }

        static void save_state()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.CreateFile(STATE_FILE)))
            {
                writer.WriteLine(prefBeepVol.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine(prefKeyClickVol.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine(prefKeyHighlightEn);
                writer.WriteLine(prefClearPrintoutOnExit);
                writer.WriteLine(prefCurrentPage);
                writer.WriteLine(trialMode);
                foreach (printItem item in printLog)
                    writer.WriteLine(item.text);
            }
        }

        /// <summary>
        /// A key press: queues the key click, then turns the calculator on if it is off and the key
        /// is ON, or else hands the key to the core.
        /// </summary>
        public static void shell_keydown()
        {
            tones.Add(11);
            if (calc_off && ckey == 33)
            {
                calc_off = false;
                core_powercycle();
                Main.hide_on();
            }
            else
            {
                int enqueued = 0, repeat = 0;
                running = core_keydown(ckey, ref enqueued, ref repeat);
            }
        }

        public static void shell_keyup()
        {
            running = core_keyup();
            ckey = 0;
            mouse_key = false;
        }

        static void shell_display(string text)
        {
            Disp.Text = text;
        }

        static void shell_beeper(int tone)
        {
            tones.Add(tone);
        }

        static void shell_annunciators(int shift)
        {
            ann_shift = shift;
            update_annunciators();
        }

        /// <summary>
        /// Shows the shift annunciator while shift is on and, with key highlight on, highlights
        /// the shift key then.
        /// </summary>
        public static void update_annunciators()
        {
            Main.annShift.Visibility = ann_shift != 0 ? Visibility.Visible : Visibility.Hidden;
            if (prefKeyHighlightEn && ann_shift != 0)
                Main.bShift.Background = (Brush)Current.Resources["PhoneAccentBrush"];
            else
                Main.bShift.ClearValue(Control.BackgroundProperty);
        }

        static void shell_powerdown()
        {
            calc_off = true;
            Main.show_on();
        }

        static void shell_print(string text)
        {
            printItem item = new printItem(text);
            printLog.Add(item);
            internal_render_printItem(item);
            scrollPrint = true;
        }

        /// <summary>
        /// Adds a printed line to the printout page.
        /// </summary>
        public static void internal_render_printItem(printItem item)
        {
            Main.printStack.Children.Add(new TextBlock { Text = item.text });
            imgNum++;
        }
    }
}
