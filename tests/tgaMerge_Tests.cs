using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace tgaMerge.Tests
{
  /// <summary>
  /// The merge jobs, run through the program's own windows, and the rules they rest on.
  /// The windows run one test at a time, so they all stand in this class.
  /// </summary>
  public class tgaMerge_Tests
  {
    const int red = unchecked((int)0xFFFF0000), green = unchecked((int)0xFF00FF00), blue = unchecked((int)0xFF0000FF), white = -1;

    #region Jobs
    [Fact]
    public void command_line_merges_the_folder_in_name_order_and_closes()
    {
      string dir = new_folder();
      File.WriteAllBytes(Path.Combine(dir, "B.TGA"), tga(2, 1, 1, 24, 0, 255, 0, 0));
      File.WriteAllBytes(Path.Combine(dir, "a.tga"), tga(2, 1, 1, 24, 0, 0, 0, 255));
      File.WriteAllText(Path.Combine(dir, "notes.txt"), "not a tile");
      string output = Path.Combine(dir, "out.tga");
      tgaMerge_Form form = new tgaMerge_Form(dir, output, 1);
      // The window is enabled again and closed on its own thread, not on the one that waits for the merge
      Thread ui_thread = Thread.CurrentThread;
      bool touched_from_another_thread = false;
      form.EnabledChanged += delegate { touched_from_another_thread |= Thread.CurrentThread != ui_thread; };
      form.FormClosed += delegate { touched_from_another_thread |= Thread.CurrentThread != ui_thread; };
      Assert.True(run(form));
      Assert.False(touched_from_another_thread);
      // Type 2, 1 x 2, 32 bits, 8 alpha bits, bottom-left origin: B.TGA's blue row is stored first
      Assert.Equal(new byte[] { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 2, 0, 32, 8, 255, 0, 0, 255, 0, 0, 255, 255 }, File.ReadAllBytes(output));
    }

    [Fact]
    public void merge_button_fills_with_the_chosen_bg_color_and_gives_the_window_back()
    {
      string dir = new_folder();
      File.WriteAllBytes(Path.Combine(dir, "a.tga"), tga(2, 2, 1, 24, 0x20, 0, 0, 255, 0, 0, 255));
      File.WriteAllBytes(Path.Combine(dir, "b.tga"), tga(2, 1, 2, 24, 0x20, 255, 0, 0, 255, 0, 0));
      File.WriteAllBytes(Path.Combine(dir, "c.tga"), tga(2, 1, 1, 24, 0x20, 0, 255, 0));
      string output = Path.Combine(dir, "out.tga");
      tgaMerge_Form form = new tgaMerge_Form();
      ((TextBox)field(form, "source_textbox")).Text = dir;
      ((TextBox)field(form, "output_textbox")).Text = output;
      ((NumericUpDown)field(form, "segment_size")).Value = 2;
      ((ComboBox)field(form, "bgcolor")).SelectedIndex = 1; // White
      bool enabled_after_merge = false;
      form.Shown += delegate
      {
        ((Button)field(form, "merge_button")).PerformClick();
        Thread waiter = (Thread)field(form, "waiter");
        new Thread(delegate()
        {
          waiter.Join();
          form.BeginInvoke(new MethodInvoker(delegate
          {
            enabled_after_merge = form.Enabled;
            ((Button)field(form, "exit_button")).PerformClick();
          }));
        }).Start();
      };
      Assert.True(run(form));
      Assert.True(enabled_after_merge);
      int width, height;
      int[] pixels = Progress_Form.read_tga(output, out width, out height);
      // 2 x 2 cells, 2 across: a, b on the first row, c and an empty cell on the last
      Assert.Equal(new int[] { red, red, blue, white,
                               white, white, blue, white,
                               green, white, white, white,
                               white, white, white, white }, pixels);
    }
    #endregion

    #region Rules
    [Fact]
    public void read_tga_decodes_run_length_packets_both_origins_and_both_depths()
    {
      string dir = new_folder();
      // Type 10, 3 x 1, 32 bits, top-left, after a 2 byte image ID and a 2 entry 24 bit colour map:
      // a run packet of 2 pixels, then a raw packet of 1
      File.WriteAllBytes(Path.Combine(dir, "rle.tga"), new byte[] { 2, 1, 10, 0, 0, 2, 0, 24, 0, 0, 0, 0, 3, 0, 1, 0, 32, 0x28,
                                                                     9, 9, 0, 0, 0, 0, 0, 0, 0x81, 1, 2, 3, 4, 0x00, 5, 6, 7, 8 });
      // Type 2, 1 x 2, 24 bits, bottom-left: the bottom row is stored first
      File.WriteAllBytes(Path.Combine(dir, "raw.tga"), tga(2, 1, 2, 24, 0, 1, 2, 3, 4, 5, 6));
      int width, height;
      Assert.Equal(new int[] { 0x04030201, 0x04030201, 0x08070605 }, Progress_Form.read_tga(Path.Combine(dir, "rle.tga"), out width, out height));
      Assert.Equal(new int[] { unchecked((int)0xFF060504), unchecked((int)0xFF030201) }, Progress_Form.read_tga(Path.Combine(dir, "raw.tga"), out width, out height));
      Assert.Equal(2, height);
    }

    [Fact]
    public void merge_fails_naming_the_cause_and_writes_nothing()
    {
      string empty = new_folder();
      File.WriteAllText(Path.Combine(empty, "notes.txt"), "not a tile");
      Assert.Contains("No .TGA files", merge_error(empty));
      string bad = new_folder();
      File.WriteAllBytes(Path.Combine(bad, "a.tga"), tga(2, 1, 1, 24, 0, 0, 0, 255));
      File.WriteAllBytes(Path.Combine(bad, "bad.tga"), tga(1, 1, 1, 8, 0, 0)); // Colour-mapped
      Assert.Contains("bad.tga", merge_error(bad));
    }
    #endregion

    #region Helpers
    // Runs the form as Main does; false when it had to be closed after 30 seconds
    static bool run(Form form)
    {
      bool closed_by_itself = true;
      System.Windows.Forms.Timer watchdog = new System.Windows.Forms.Timer();
      watchdog.Interval = 30000;
      watchdog.Tick += delegate
      {
        watchdog.Stop();
        closed_by_itself = false;
        for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
          Application.OpenForms[i].Close();
      };
      watchdog.Start();
      Application.Run(form);
      watchdog.Dispose();
      return closed_by_itself;
    }

    static string merge_error(string dir)
    {
      string output = Path.Combine(dir, "out.tga");
      using (Progress_Form progress = new Progress_Form(dir, output, 2, Color.Black))
      {
        IntPtr handle = progress.Handle; // merge() shows its steps through Invoke
        Exception error = Assert.ThrowsAny<Exception>(() => progress.merge());
        Assert.False(File.Exists(output));
        return error.Message;
      }
    }

    static object field(object form, string name)
    {
      return form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    static string new_folder()
    {
      return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    }

    // An 18 byte TGA header with no image ID or colour map, then the pixel data
    static byte[] tga(byte image_type, byte width, byte height, byte bits, byte descriptor, params byte[] data)
    {
      byte[] file = new byte[18 + data.Length];
      file[2] = image_type;
      file[12] = width;
      file[14] = height;
      file[16] = bits;
      file[17] = descriptor;
      data.CopyTo(file, 18);
      return file;
    }
    #endregion
  }
}
