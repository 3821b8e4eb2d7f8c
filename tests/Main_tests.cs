/*
 * Drives the program's WinForms window in-process and checks its image cropping and its log list.
 * Each test gets a fresh instance of this class, so each test also gets its own shown `Main` form
 * and its own random temp directory, and both are removed when the test ends. The helpers reach
 * private members by reflection: the log list's items, the `log` field, the `Cut_off` method, and
 * the list box's `OnDrawItem`. `Drawn_colour` renders one log row into a bitmap so that a test can
 * check the colour used for each level.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The tests share one WinForms UI, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Padding_remover.Tests
{
    public class Main_tests : IDisposable
    {
        /// <summary>
        /// Private instance members of `Main` and `ListBox` are reached with these flags.
        /// </summary>
        private const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly Main main = new Main();
        /// <summary>
        /// A random name under the temp path, so files from one test never meet those of another.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Main_tests()
        {
            Directory.CreateDirectory(dir);
            main.Show();
        }

        public void Dispose()
        {
            // The form is disposed before the directory is deleted.
            main.Dispose();
            Directory.Delete(dir, true);
        }

        private T Find<T>(string name) where T : Control
        {
            // Looks the control up by name among the form's direct child controls only.
            return (T)main.Controls[name];
        }

        private Log Main_log()
        {
            return (Log)typeof(Main).GetField("log", PRIVATE).GetValue(main);
        }

        private string[] Entries()
        {
            // Each list item is turned into its display string, so the tests compare text such as
            // `[INFO]first`.
            return Find<ListBox>("Log_list_box").Items.Cast<object>().Select(item => item.ToString()).ToArray();
        }

        // Select runs Cut_off on each chosen file with the alpha box's value.
        private bool Cut_off(string path)
        {
            // The value is read from the form's own box, so the call gets the default 63 unless a
            // test changes the box.
            byte reduce_transparent = (byte)Find<NumericUpDown>("Reduce_transparent_numbox").Value;
            return (bool)typeof(Main).GetMethod("Cut_off", PRIVATE).Invoke(main, new object[] { path, reduce_transparent });
        }

        // The colour of the darkest pixel of a row drawn on white: a glyph pixel fully covered by the
        // text.
        private Color Drawn_colour(int index)
        {
            ListBox list_box = Find<ListBox>("Log_list_box");
            Color darkest = Color.White;

            using (Bitmap bitmap = new Bitmap(400, 20))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                DrawItemEventArgs args = new DrawItemEventArgs(graphics, list_box.Font, new Rectangle(0, 0, 400, 20), index, DrawItemState.None, Color.Black, Color.White);
                // `OnDrawItem` is protected, so it is invoked by reflection with a white 400x20
                // target. The row is drawn there instead of on screen.
                typeof(ListBox).GetMethod("OnDrawItem", PRIVATE).Invoke(list_box, new object[] { args });

                for (int x = 0; x < bitmap.Width; x++)
                {
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        Color pixel = bitmap.GetPixel(x, y);
                        if (pixel.R + pixel.G + pixel.B < darkest.R + darkest.G + darkest.B)
                        {
                            darkest = pixel;
                        }
                    }
                }
            }

            return darkest;
        }

        [Fact]
        public void Start_shows_the_window_with_its_defaults()
        {
            Assert.True(Find<CheckBox>("Log_level_error_checkbox").Checked);
            Assert.True(Find<CheckBox>("Log_level_warn_checkbox").Checked);
            Assert.True(Find<CheckBox>("Log_level_info_checkbox").Checked);
            Assert.False(Find<CheckBox>("Log_level_debug_checkbox").Checked);
            Assert.Equal("v0.0.1 (1)", Find<Label>("Version_label").Text);
            Assert.Equal(63, Find<NumericUpDown>("Reduce_transparent_numbox").Value);
            Assert.Equal("Select", Find<Button>("Select_files_button").Text);
            Assert.NotNull(Find<ProgressBar>("Progress_bar"));
            Assert.NotNull(main.Icon);
        }

        [Fact]
        public void Cut_off_crops_to_the_content_columns_and_raises_alpha()
        {
            string path = Path.Combine(dir, "image.png");
            // With DEBUG checked, the success entry tested at the end is kept in the list.
            Find<CheckBox>("Log_level_debug_checkbox").Checked = true;

            using (Bitmap image = new Bitmap(20, 10))
            {
                // A pixel with alpha 0 but a colour still counts as content.
                image.SetPixel(5, 0, Color.FromArgb(0, 1, 2, 3));
                image.SetPixel(7, 4, Color.FromArgb(200, 10, 20, 30));
                image.SetPixel(9, 9, Color.FromArgb(100, 40, 50, 60));
                image.Save(path, ImageFormat.Png);
            }

            // Content occupies columns 5 to 9 only. The result is 7 wide: those five columns plus
            // one transparent column on each side, which is checked below. The full height of 10
            // is kept.
            Assert.True(Cut_off(path));

            using (Bitmap image = new Bitmap(path))
            {
                // The pixels shift left by 4: x=5 becomes 1, x=7 becomes 3, and x=9 becomes 5.
                Assert.Equal(new Size(7, 10), image.Size);
                Assert.Equal(0, image.GetPixel(1, 0).A);
                // The alpha of 200 plus 63 is 263, which is capped at 255.
                Assert.Equal(Color.FromArgb(255, 10, 20, 30), image.GetPixel(3, 4));
                // The alpha of 100 plus 63 gives 163.
                Assert.Equal(Color.FromArgb(163, 40, 50, 60), image.GetPixel(5, 9));
                for (int y = 0; y < image.Height; y++)
                {
                    // Columns 0 and 6 are the added margin. They must be fully transparent black
                    // in every row.
                    Assert.Equal(0, image.GetPixel(0, y).ToArgb());
                    Assert.Equal(0, image.GetPixel(6, y).ToArgb());
                }
            }

            Assert.Equal("[DEBUG]" + path + "...20x10->7x10 : Success.", Entries().Last());
        }

        [Fact]
        public void Cut_off_skips_a_narrow_image_and_logs_a_file_that_is_no_image()
        {
            string narrow = Path.Combine(dir, "narrow.png");
            string text = Path.Combine(dir, "text.png");

            using (Bitmap image = new Bitmap(2, 5))
            {
                image.Save(narrow, ImageFormat.Png);
            }
            File.WriteAllText(text, "not an image");

            // A width of 2 is rejected with a WARN entry, and `Cut_off` returns false without
            // writing anything.
            Assert.False(Cut_off(narrow));
            Assert.Equal("[WARN]" + narrow + "...2x5 : Skipped because it's too small.", Entries().Last());
            // Unreadable input yields false and an ERROR entry holding the exception text.
            Assert.False(Cut_off(text));
            Assert.StartsWith("[ERROR]" + text + "...An exception occured : ", Entries().Last());
            // The failed call must leave the file's bytes untouched.
            Assert.Equal("not an image", File.ReadAllText(text));
        }

        [Fact]
        public void Log_prefixes_filters_and_colours_each_level()
        {
            Log log = Main_log();

            // DEBUG is still unchecked here, so this entry is dropped when it is added. Checking
            // the box later does not bring it back.
            log.Add("debug dropped", Log.Level.DEBUG);
            Find<CheckBox>("Log_level_debug_checkbox").Checked = true;
            log.Add("debug", Log.Level.DEBUG);
            // With no level given, the entry is filed as INFO.
            log.Add("info");
            log.Add("warn", Log.Level.WARN);
            log.Add("error", Log.Level.ERROR);

            Assert.Equal(new[] { "[DEBUG]debug", "[INFO]info", "[WARN]warn", "[ERROR]error" }, Entries());
            // The rows are indexed as listed above: DEBUG, INFO, WARN and ERROR.
            Assert.Equal(Color.ForestGreen.ToArgb(), Drawn_colour(0).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), Drawn_colour(1).ToArgb());
            Assert.Equal(Color.DarkOrange.ToArgb(), Drawn_colour(2).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), Drawn_colour(3).ToArgb());
        }

        [Fact]
        public void Dump_logs_writes_every_entry_to_a_timestamped_file()
        {
            string working_directory = Environment.CurrentDirectory;
            Main_log().Add("first");
            Main_log().Add("second", Log.Level.WARN);

            // The dump writes into a `logs` folder relative to the working directory. The
            // directory is pointed at the temp folder and restored in `finally`, so a failed click
            // cannot leave later tests in the wrong directory.
            Environment.CurrentDirectory = dir;
            try
            {
                Find<Button>("Dump_logs_button").PerformClick();
            }
            finally
            {
                Environment.CurrentDirectory = working_directory;
            }

            string file = Assert.Single(Directory.GetFiles(Path.Combine(dir, "logs")));
            // Four digits followed by five underscore-separated two-digit fields, then the
            // program's name.
            Assert.Matches(@"^\d{4}(_\d\d){5}_Padding_remover\.log$", Path.GetFileName(file));
            // The dump holds only the two entries added before the click. Its own completion entry
            // goes to the list afterwards, as the next assertion checks.
            Assert.Equal(new[] { "[INFO]first", "[WARN]second" }, File.ReadAllLines(file));
            Assert.Equal("[INFO]Dump logs done. Out : logs/" + Path.GetFileName(file), Entries().Last());
        }

        [Fact]
        public void Clear_logs_empties_the_list()
        {
            Main_log().Add("entry");

            Find<Button>("Clear_logs_button").PerformClick();

            Assert.Empty(Entries());
        }
    }
}
