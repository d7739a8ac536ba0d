// Stand-in for the calculator core that App's core_* members front, which can't be had here: a
// small working replacement, a part of the partial class App, that talks to the shell functions
// alone. It keeps a four-level RPN stack (X, Y, Z, T) and computes from the keys typed. bSum,
// bXeq, bSto, bRcl, bBst, bSst, bRS and an unshifted bExit have no effect here, and no program runs.
using System;
using System.Globalization;

namespace WP7Sliders
{
    public partial class App
    {
        /// <summary>
        /// The digit keys' codes, each at the index of its digit.
        /// </summary>
        static readonly int[] CORE_DIGIT_KEYS = { 34, 29, 30, 31, 24, 25, 26, 19, 20, 21 };

        static double core_x, core_y, core_z, core_t;

        /// <summary>
        /// The number being typed into X, or null while none is.
        /// </summary>
        static string core_entry;

        /// <summary>
        /// False after ENTER and after X is cleared, so the next number replaces X instead of
        /// lifting the stack.
        /// </summary>
        static bool core_lift = true;

        static bool core_shift;

        /// <summary>
        /// An error text, shown in place of Y until the next key.
        /// </summary>
        static string core_message;

        public static void core_init()
        {
            core_entry = null;
            core_lift = true;
            core_set_shift(false);
        }

        /// <summary>
        /// Turns the calculator on. Returns 0: no program runs.
        /// </summary>
        public static int core_powercycle()
        {
            core_entry = null;
            core_message = null;
            core_set_shift(false);
            redisplay();
            return 0;
        }

        public static void hard_reset()
        {
            core_x = core_y = core_z = core_t = 0;
            core_entry = null;
            core_lift = true;
        }

        /// <summary>
        /// Shows Y, or an error text, above X or the number being typed.
        /// </summary>
        public static void redisplay()
        {
            shell_display((core_message ?? core_format(core_y)) + "\n"
                + (core_entry == null ? core_format(core_x) : core_entry + "_"));
        }

        /// <summary>
        /// Does what the key (a find_key code) does. Key 0, no key, changes nothing. Returns 0: no
        /// program runs, so no key is queued or repeated.
        /// </summary>
        public static int core_keydown(int key, ref int enqueued, ref int repeat)
        {
            if (key == 0)
                return 0;
            core_message = null;
            bool shift = core_shift;
            core_set_shift(key == 28 && !shift);
            if (shift && key == 33)
            {
                core_entry = null;
                shell_powerdown();
                return 0;
            }
            if (shift && key == 32)
            {
                core_entry = null;
                shell_print(core_format(core_x));
                redisplay();
                return 0;
            }
            switch (key)
            {
                case 35: // bDot
                    if (core_entry == null || (core_entry.IndexOf('.') < 0 && core_entry.IndexOf('E') < 0))
                        core_type(".");
                    break;
                case 16: // bE
                    if (core_entry == null || core_entry.IndexOf('E') < 0)
                        core_type(core_entry == null || core_entry.TrimStart('-') == "" ? "1E" : "E");
                    break;
                case 15: // bSign
                    if (core_entry == null)
                    {
                        core_x = -core_x;
                    }
                    else
                    {
                        // the sign of the exponent once one is typed, else of the number
                        int at = core_entry.IndexOf('E') + 1;
                        if (at < core_entry.Length && core_entry[at] == '-')
                            core_entry = core_entry.Remove(at, 1);
                        else
                            core_entry = core_entry.Insert(at, "-");
                        core_x = core_parse(core_entry);
                    }
                    break;
                case 17: // bClr
                    if (core_entry != null && core_entry.Length > 1)
                    {
                        core_entry = core_entry.Substring(0, core_entry.Length - 1);
                        core_x = core_parse(core_entry);
                    }
                    else
                    {
                        core_entry = null;
                        core_x = 0;
                        core_lift = false;
                    }
                    break;
                case 13: // bEnter
                    core_entry = null;
                    core_t = core_z;
                    core_z = core_y;
                    core_y = core_x;
                    core_lift = false;
                    break;
                case 14: // bExch
                    core_entry = null;
                    double x = core_x;
                    core_x = core_y;
                    core_y = x;
                    core_lift = true;
                    break;
                case 9: // bPi
                    core_entry = null;
                    core_put(Math.PI);
                    break;
                case 37: core_binary(core_y + core_x, null); break;
                case 32: core_binary(core_y - core_x, null); break;
                case 27: core_binary(core_y * core_x, null); break;
                case 22: core_binary(core_y / core_x, core_x == 0 ? "Divide by 0" : null); break;
                case 2: core_unary(1 / core_x, core_x == 0 ? "Divide by 0" : null); break;
                case 3: core_unary(Math.Sqrt(core_x), core_x < 0 ? "Invalid Data" : null); break;
                case 4: core_unary(Math.Log10(core_x), core_x <= 0 ? "Invalid Data" : null); break;
                case 5: core_unary(Math.Log(core_x), core_x <= 0 ? "Invalid Data" : null); break;
                case 10: core_unary(Math.Sin(core_x * Math.PI / 180), null); break;
                case 11: core_unary(Math.Cos(core_x * Math.PI / 180), null); break;
                case 12: core_unary(Math.Tan(core_x * Math.PI / 180), null); break;
                default:
                    int digit = Array.IndexOf(CORE_DIGIT_KEYS, key);
                    if (digit >= 0)
                        core_type(digit.ToString(CultureInfo.InvariantCulture));
                    break;
            }
            redisplay();
            return 0;
        }

        /// <summary>
        /// A key's release: no program runs, so it starts none. Returns 0.
        /// </summary>
        public static int core_keyup()
        {
            return 0;
        }

        static void core_set_shift(bool shift)
        {
            core_shift = shift;
            shell_annunciators(shift ? 1 : 0);
        }

        /// <summary>
        /// Adds text to the number being typed, starting one in X if none is.
        /// </summary>
        static void core_type(string text)
        {
            if (core_entry == null)
            {
                core_put(0);
                core_entry = "";
            }
            core_entry += text;
            core_x = core_parse(core_entry);
        }

        /// <summary>
        /// Puts value into X, lifting the stack first unless that is off.
        /// </summary>
        static void core_put(double value)
        {
            if (core_lift)
            {
                core_t = core_z;
                core_z = core_y;
                core_y = core_x;
            }
            core_x = value;
            core_lift = true;
        }

        /// <summary>
        /// Replaces Y and X by result and drops the stack; on an error leaves them as they are.
        /// </summary>
        static void core_binary(double result, string error)
        {
            core_unary(result, error);
            if (error == null)
            {
                core_y = core_z;
                core_z = core_t;
            }
        }

        /// <summary>
        /// Replaces X by result; on an error leaves it as it is.
        /// </summary>
        static void core_unary(double result, string error)
        {
            core_entry = null;
            if (error != null)
            {
                core_error(error);
                return;
            }
            core_x = result;
            core_lift = true;
        }

        static void core_error(string message)
        {
            core_message = message;
            shell_beeper(10);
        }

        /// <summary>
        /// The value of a number as typed; an exponent not yet typed counts as none.
        /// </summary>
        static double core_parse(string entry)
        {
            double value;
            double.TryParse(entry.TrimEnd('E', '-'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            return value;
        }

        static string core_format(double value)
        {
            return value.ToString("G10", CultureInfo.InvariantCulture);
        }
    }
}
