/*
 * Writes level-tagged lines into a WinForms list box and colours each line by its text prefix when
 * it is drawn. Each public method that touches the list box first checks the owning control's
 * thread; if it is called from another thread, it replays itself there with Invoke. Add drops a
 * level whose checkbox is unchecked, where a null checkbox means the level is always on. It then
 * stores prefix plus text and calls Update_ui, which scrolls to the newest line at most about once
 * per 50 ms unless forced. Draw_item_handler later reads the prefix back from the stored string to
 * choose a colour, so each prefix must stay paired with its colours.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Padding_remover
{
    class Log
    {
        public enum Level
        {
            DEBUG, INFO, WARN, ERROR
        }

        /// <summary>
        /// Supplies the UI thread through InvokeRequired and Invoke; if this or the list box is
        /// null, every UI method returns without doing anything.
        /// </summary>
        private Control control;
        private ListBox list_box;
        /// <summary>
        /// Per-level filters read by Add and the Is_*_enabled methods; a null checkbox leaves that
        /// level enabled.
        /// </summary>
        private CheckBox error_check_box;
        private CheckBox warn_check_box;
        private CheckBox info_check_box;
        private CheckBox debug_check_box;
        /// <summary>
        /// Prefixes are written into each item and matched again in Draw_item_handler, so renaming
        /// one changes both the text and its colour lookup. No prefix is the start of another, so
        /// the order of the matching branches does not matter.
        /// </summary>
        private readonly string DEF_DEBUG_PREFIX = "[DEBUG]";
        private readonly string DEF_INFO_PREFIX = "[INFO]";
        private readonly string DEF_WARN_PREFIX = "[WARN]";
        private readonly string DEF_ERROR_PREFIX = "[ERROR]";
        private readonly string DEF_UNKNOWN_PREFIX = "[UNKNOWN]";
        private readonly Color DEF_DEBUG_COLOR = Color.ForestGreen;
        private readonly Color DEF_INFO_COLOR = Color.Black;
        private readonly Color DEF_WARN_COLOR = Color.DarkOrange;
        private readonly Color DEF_ERROR_COLOR = Color.Red;
        private readonly Color DEF_UNKNOWN_COLOR = Color.DarkCyan;
        /// <summary>
        /// Used while a row is selected and drawn over the selection background; ERROR keeps the
        /// same red in both states.
        /// </summary>
        private readonly Color DEF_DEBUG_SELECTED_COLOR = Color.LimeGreen;
        private readonly Color DEF_INFO_SELECTED_COLOR = Color.Gainsboro;
        private readonly Color DEF_WARN_SELECTED_COLOR = Color.Orange;
        private readonly Color DEF_ERROR_SELECTED_COLOR = Color.Red;
        private readonly Color DEF_UNKNOWN_SELECTED_COLOR = Color.Aqua;


        /// <summary>
        /// Start of the current 50 ms throttle window for Update_ui.
        /// </summary>
        private DateTime next_log_ui_update_time = DateTime.Now;

        public Log(Control control, ListBox list_box, CheckBox error_check_box, CheckBox warn_check_box, CheckBox info_check_box, CheckBox debug_check_box)
        {
            this.control = control;

            this.list_box = list_box;
            this.error_check_box = error_check_box;
            this.warn_check_box = warn_check_box;
            this.info_check_box = info_check_box;
            this.debug_check_box = debug_check_box;

            Init_list_box();
        }

        private void Init_list_box()
        {
            if (list_box == null || control == null)
            {
                return;
            }

            // When the object is built off the UI thread, the setup runs synchronously on that
            // thread instead.
            if (control.InvokeRequired)
            {
                control.Invoke(new Action(() => Init_list_box()));
                return;
            }

            // Owner-draw makes the list box raise DrawItem for each row, so Draw_item_handler
            // paints all text and colour.
            this.list_box.DrawMode = DrawMode.OwnerDrawFixed;
            this.list_box.DrawItem += new DrawItemEventHandler(this.Draw_item_handler);

            Clear();
        }

        public void Update_ui(bool force)
        {
            if (list_box == null || control == null)
            {
                return;
            }

            if (control.InvokeRequired)
            {
                control.Invoke(new Action<bool>((arg) => Update_ui(arg)), new object[] { force });
                return;
            }

            // Example with a window start T: a call at T+30 ms does nothing, while a call at T+60
            // ms passes. Because T+100 is at or after T+60, the start moves to T+50, which keeps a
            // steady 50 ms grid. A call at T+250 ms also passes, but the grid has fallen more than
            // 100 ms behind, so the start resets to now.
            if ((DateTime.Now >= next_log_ui_update_time.AddMilliseconds(50.0)) || force == true)
            {
                if (next_log_ui_update_time.AddMilliseconds(100.0) >= DateTime.Now)
                {
                    next_log_ui_update_time = next_log_ui_update_time.AddMilliseconds(50.0);
                }
                else
                {
                    next_log_ui_update_time = DateTime.Now;
                }

                // Puts the newest line at the top of the visible rows.
                list_box.TopIndex = list_box.Items.Count - 1;

                // Lets the window repaint and handle input while the caller keeps the UI thread
                // busy, as in the file batch loop in Main.
                Application.DoEvents();
            }
        }

        public void Clear()
        {
            if (list_box == null || control == null)
            {
                return;
            }

            if (control.InvokeRequired)
            {
                control.Invoke(new Action(() => Clear()));
                return;
            }

            list_box.Items.Clear();
        }

        public void Add(string data)
        {
            Add(data, Level.INFO);
        }

        public void Add(string data, Level level)
        {
            string prefix = DEF_DEBUG_PREFIX;

            if (list_box == null || control == null)
            {
                return;
            }

            if (control.InvokeRequired)
            {
                // Passes the arguments as an object array so the same call repeats on the UI
                // thread, where the checkbox is then read.
                control.Invoke(new Action<string, Level>((arg1, arg2) => Add(arg1, arg2)), new object[] { data, level });
                return;
            }

            // A filtered level returns before anything is stored; DEBUG is dropped by default
            // because the form leaves its box unchecked.
            if (level == Level.DEBUG)
            {
                if (debug_check_box != null)
                {
                    if (debug_check_box.Checked == false)
                    {
                        return;
                    }
                }

                prefix = DEF_DEBUG_PREFIX;
            }
            else if (level == Level.INFO)
            {
                if (info_check_box != null)
                {
                    if (info_check_box.Checked == false)
                    {
                        return;
                    }
                }

                prefix = DEF_INFO_PREFIX;
            }
            else if (level == Level.WARN)
            {
                if (warn_check_box != null)
                {
                    if (warn_check_box.Checked == false)
                    {
                        return;
                    }
                }

                prefix = DEF_WARN_PREFIX;
            }
            else if (level == Level.ERROR)
            {
                if (error_check_box != null)
                {
                    if (error_check_box.Checked == false)
                    {
                        return;
                    }
                }

                prefix = DEF_ERROR_PREFIX;
            }
            else
            {
                prefix = DEF_UNKNOWN_PREFIX;
            }

            // No separator is added, so "[INFO]" plus "Done" is stored as "[INFO]Done".
            list_box.Items.Add(prefix + data);

            Update_ui(false);
        }

        /// <summary>
        /// Formats the code as eight uppercase hex digits: ("Open failed", 255, "denied") gives
        /// "Open failed (0x000000FF) : denied". It neither logs nor touches the UI.
        /// </summary>
        public string Make_error(string error_msg, uint error_code, string detailed_error_msg)
        {
            return (error_msg + " (0x" + error_code.ToString("X8") + ") : " + detailed_error_msg);
        }

        /// <summary>
        /// Follows the same rule as Add, where a missing checkbox counts as enabled, so callers can
        /// skip building a message that would be dropped.
        /// </summary>
        public bool Is_error_enabled()
        {
            if (error_check_box == null)
            {
                return true;
            }

            return error_check_box.Checked;
        }

        public bool Is_warn_enabled()
        {
            if (warn_check_box == null)
            {
                return true;
            }

            return warn_check_box.Checked;
        }

        public bool Is_info_enabled()
        {
            if (info_check_box == null)
            {
                return true;
            }

            return info_check_box.Checked;
        }

        public bool Is_debug_enabled()
        {
            if (debug_check_box == null)
            {
                return true;
            }

            return debug_check_box.Checked;
        }


        /// <summary>
        /// Draws one row; the colour comes from the item's text prefix and the row's selected
        /// state.
        /// </summary>
        private void Draw_item_handler(object sender, DrawItemEventArgs e)
        {
            bool selected = false;
            string item = null;
            SolidBrush brush = null;
            Color color = list_box.ForeColor;


            // DrawItem can arrive with index -1, for example on an empty list, and nothing is
            // drawn for it.
            if (e.Index < 0 || e.Index >= list_box.Items.Count)
            {
                return;
            }

            selected = ((e.State & DrawItemState.Selected) == DrawItemState.Selected);
            item = list_box.Items[e.Index].ToString();


            // The length test keeps Substring from throwing on items shorter than the prefix;
            // items with no known prefix get the UNKNOWN colours.
            if (item.Length >= DEF_DEBUG_PREFIX.Length && item.Substring(0, DEF_DEBUG_PREFIX.Length) == DEF_DEBUG_PREFIX)
            {
                if (selected)
                {
                    color = DEF_DEBUG_SELECTED_COLOR;
                }
                else
                {
                    color = DEF_DEBUG_COLOR;
                }
            }
            else if (item.Length >= DEF_INFO_PREFIX.Length && item.Substring(0, DEF_INFO_PREFIX.Length) == DEF_INFO_PREFIX)
            {
                if (selected)
                {
                    color = DEF_INFO_SELECTED_COLOR;
                }
                else
                {
                    color = DEF_INFO_COLOR;
                }
            }
            else if (item.Length >= DEF_WARN_PREFIX.Length && item.Substring(0, DEF_WARN_PREFIX.Length) == DEF_WARN_PREFIX)
            {
                if (selected)
                {
                    color = DEF_WARN_SELECTED_COLOR;
                }
                else
                {
                    color = DEF_WARN_COLOR;
                }
            }
            else if (item.Length >= DEF_ERROR_PREFIX.Length && item.Substring(0, DEF_ERROR_PREFIX.Length) == DEF_ERROR_PREFIX)
            {
                if (selected)
                {
                    color = DEF_ERROR_SELECTED_COLOR;
                }
                else
                {
                    color = DEF_ERROR_COLOR;
                }
            }
            else
            {
                if (selected)
                {
                    color = DEF_UNKNOWN_SELECTED_COLOR;
                }
                else
                {
                    color = DEF_UNKNOWN_COLOR;
                }
            }

            // A new brush is made for each row and disposed right after drawing.
            brush = new SolidBrush(color);
            // Paints the normal or highlighted background for the row's state before the text goes
            // on top.
            e.DrawBackground();
            e.Graphics.DrawString(item, list_box.Font, brush, e.Bounds.Left, e.Bounds.Top);
            brush.Dispose();
        }

    }
}
