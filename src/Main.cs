/*
 * Hosts a Log bound to the form's list box and checkboxes, and trims PNG files chosen in a dialog,
 * rewriting each one in place. For each file, Cut_off finds the first and last columns that hold
 * any non-zero pixel and copies that span into a new bitmap with one empty column on each side. It
 * raises every non-zero alpha by the numeric box value, capped at 255, and saves the result over
 * the source file. The batch runs on the UI thread with the inputs disabled, and pumps messages
 * every 16 files. The dump button writes every list box line to a timestamped file under a
 * relative logs folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Padding_remover
{
    public partial class Main : Form
    {
        public const int DEF_APP_VER = 1;
        public readonly string DEF_APP_NAME = "Padding_remover";
        public readonly string DEF_APP_VER_STRING = "v0.0.1";

        private Log log = null;


        public Main()
        {
            InitializeComponent();

            log = new Log(this, Log_list_box, Log_level_error_checkbox, Log_level_warn_checkbox, Log_level_info_checkbox, Log_level_debug_checkbox);

            // Shows, for example, "v0.0.1 (1)".
            Version_label.Text = DEF_APP_VER_STRING + " (" + DEF_APP_VER.ToString() + ")";
        }

        /// <summary>
        /// Returns true only after the file is saved; a skip or any exception is logged and returns
        /// false, so the batch goes on to the next file.
        /// </summary>
        private bool Cut_off(string image_path, byte reduce_transparent)
        {
            Bitmap in_image = null;
            Bitmap out_image = null;

            try
            {
                // Int32.MinValue marks "no content column found yet".
                int start = Int32.MinValue;
                int end = Int32.MinValue;
                int x = 0;
                int out_x = 1;
                int in_width = 0;
                int in_height = 0;
                int out_width = 0;
                int out_height = 0;
                in_image = new Bitmap(image_path);

                in_width = in_image.Width;
                in_height = in_image.Height;

                if (in_image.Width < 3)
                {
                    log.Add(image_path + "..." + in_width.ToString() + "x" + in_height.ToString() + " : Skipped because it's too small.", Log.Level.WARN);
                    in_image.Dispose();
                    return false;
                }

                // Scans left to right and each column top down. A pixel counts as content when its
                // whole ARGB value is non-zero, so a pixel with alpha 0 but a non-zero colour
                // still counts.
                for (int x1 = 0; x1 < in_image.Width; x1++)
                {
                    for (int y1 = 0; y1 < in_image.Height; y1++)
                    {
                        if (in_image.GetPixel(x1, y1).ToArgb() != 0)
                        {
                            start = x1;
                            break;
                        }
                    }

                    if (start != Int32.MinValue)
                    {
                        break;
                    }
                }

                // Mirrors the left scan from the right edge to find the last content column.
                for (int x2 = in_image.Width - 1; x2 >= 0; x2--)
                {
                    for (int y2 = in_image.Height - 1; y2 >= 0; y2--)
                    {
                        if (in_image.GetPixel(x2, y2).ToArgb() != 0)
                        {
                            end = x2;
                            break;
                        }
                    }

                    if (end != Int32.MinValue)
                    {
                        break;
                    }
                }

                // Both markers stay unset only when every pixel is zero, and then the full width
                // is kept.
                if (start == Int32.MinValue)
                {
                    start = 0;
                }

                if (end == Int32.MinValue)
                {
                    end = in_image.Width - 1;
                }


                // Example: width 10 with content in columns 3..6 gives 4 columns plus 2 border
                // columns, so 6 wide; the height is unchanged.
                out_image = new Bitmap((end - start + 1) + 2, in_image.Height);

                // Every pixel starts as transparent black, so output column 0 and the last column
                // stay empty.
                for (int out_x1 = 0; out_x1 < out_image.Width; out_x1++)
                {
                    for (int out_y1 = 0; out_y1 < out_image.Height; out_y1++)
                    {
                        out_image.SetPixel(out_x1, out_y1, Color.FromArgb(0, 0, 0, 0));
                    }
                }

                x = start;
                // Starting at 1 leaves border column 0; input columns start..end land in
                // 1..end-start+1.
                out_x = 1;
                while (x <= end)
                {
                    for (int out_y = 0; out_y < in_image.Height; out_y++)
                    {
                        byte alpha = 0;

                        // Pixels with alpha 0 stay at 0. With a box value of 63, alpha 100 becomes
                        // 163 and alpha 200 would be 263, so it is capped at 255. RGB is copied
                        // unchanged.
                        if (in_image.GetPixel(x, out_y).A != 0)
                        {
                            if ((in_image.GetPixel(x, out_y).A + reduce_transparent) > 255)
                            {
                                alpha = 255;
                            }
                            else
                            {
                                alpha = (byte)(in_image.GetPixel(x, out_y).A + reduce_transparent);
                            }
                        }

                        out_image.SetPixel(out_x, out_y, Color.FromArgb(alpha, in_image.GetPixel(x, out_y).R, in_image.GetPixel(x, out_y).G, in_image.GetPixel(x, out_y).B));
                    }

                    x++;
                    out_x++;
                }

                out_width = out_image.Width;
                out_height = out_image.Height;

                // A Bitmap opened from a path keeps that file locked, so the input is disposed
                // before it is overwritten.
                in_image.Dispose();
                out_image.Save(image_path, System.Drawing.Imaging.ImageFormat.Png);
                out_image.Dispose();

                log.Add(image_path + "..." + in_width.ToString() + "x" + in_height.ToString() + "->" + out_width.ToString() + "x" + out_height.ToString() + " : Success.", Log.Level.DEBUG);

                return true;
            }
            catch (Exception e)
            {
                // Releases an image left open, so its file is unlocked. A second Dispose does nothing.
                if (in_image != null)
                {
                    in_image.Dispose();
                }
                if (out_image != null)
                {
                    out_image.Dispose();
                }
                log.Add(image_path + "...An exception occured : " + e, Log.Level.ERROR);
                return false;
            }
        }

        private void Change_ui_state(bool enable)
        {
            Select_files_button.Enabled = enable;
            Reduce_transparent_numbox.Enabled = enable;

            // The forced update scrolls and repaints the log at once, skipping the 50 ms throttle.
            log.Update_ui(true);
        }

        private void Dump_logs_button_Click(object sender, EventArgs e)
        {
            Change_ui_state(false);

            string path = "";
            StreamWriter dump_textfile = null;

            try
            {
                // The path is relative to the current working directory. A second dump within the
                // same second overwrites the same file.
                Directory.CreateDirectory("logs");

                path = "logs/" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + "_" + DEF_APP_NAME + ".log";
                dump_textfile = File.CreateText(path);

                for (int log_item = 0; log_item < Log_list_box.Items.Count; log_item++)
                {
                    // Writes every item with its prefix, whatever is selected or filtered on
                    // screen.
                    dump_textfile.WriteLine(Log_list_box.Items[log_item].ToString());
                }

                // This line is added after writing, so it is not part of the dump.
                log.Add("Dump logs done. Out : " + path, Log.Level.INFO);
            }
            catch (Exception exception)
            {
                log.Add("An error occurred in IO operation!!!!!", Log.Level.ERROR);
                log.Add(exception.Message, Log.Level.ERROR);
            }

            // Disposal flushes and closes the file whether or not the try block failed.
            if (dump_textfile != null)
            {
                dump_textfile.Dispose();
            }

            Change_ui_state(true);
        }

        private void Clear_logs_button_Click(object sender, EventArgs e)
        {
            log.Clear();
        }

        private void Select_files_button_Click(object sender, EventArgs e)
        {
            OpenFileDialog file_dialog = new OpenFileDialog();

            // Inputs stay disabled during the dialog and the whole batch, and are re-enabled at
            // the end even if the dialog is cancelled.
            Change_ui_state(false);

            file_dialog.Multiselect = true;
            file_dialog.Filter = "png files (*.png)|*.png|All files (*.*)|*.*";
            file_dialog.FilterIndex = 1;
            file_dialog.RestoreDirectory = true;


            if (file_dialog.ShowDialog() == DialogResult.OK)
            {
                // The designer limits the box to 0..255, so the value fits in a byte.
                byte reduce_transparent = (byte)Reduce_transparent_numbox.Value;
                UInt32 pending_progress = 0;
                UInt32 success_count = 0;
                UInt32 failure_count = 0;
                string[] file_strs = file_dialog.FileNames;

                Progress_bar.Maximum = file_strs.Length;
                Progress_bar.Value = 0;

                for (int i = 0; i < file_strs.Length; i++)
                {
                    if (Cut_off(file_strs[i], reduce_transparent) == true)
                    {
                        success_count++;
                    }
                    else
                    {
                        failure_count++;
                    }

                    pending_progress++;

                    if (pending_progress >= 16)
                    {
                        Progress_bar.Value += (int)pending_progress;
                        pending_progress = 0;
                        Application.DoEvents();
                    }
                }

                Progress_bar.Value += (int)pending_progress;

                // The failure count includes images skipped for being too narrow.
                log.Add("Proceeded " + (success_count + failure_count).ToString() + " file(s), success " + success_count.ToString() + ", failure/skip " + failure_count.ToString() + "!!!!!", Log.Level.INFO);
            }

            Change_ui_state(true);
        }
    }
}
