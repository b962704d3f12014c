using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace tgaMerge
{
  /// <summary>
  /// Merge window: merges the .TGA files of one directory into one .TGA file and shows how far it got.
  /// </summary>
  public class Progress_Form : System.Windows.Forms.Form
  {
    // Form controls
    private System.Windows.Forms.Label file_label;
    private System.Windows.Forms.ProgressBar progress_bar;
    // Merge settings
    private string source_directory;
    private string output_filename;
    private int segments; // Tiles across each row
    private Color bg_color; // Colour where no tile covers
    public System.Threading.Thread merge_thread; // Thread that runs the merge

    #region Form Functions
    /// <summary>
    /// Constructor
    /// </summary>
    public Progress_Form(string source_directory, string output_filename, int segments, Color bg_color)
    {
      InitializeComponent();
      this.source_directory = source_directory;
      this.output_filename = output_filename;
      this.segments = segments;
      this.bg_color = bg_color;
    }
    /// <summary>
    /// Initializes the Form
    /// </summary>
    private void InitializeComponent()
    {
      this.file_label = new System.Windows.Forms.Label();
      this.progress_bar = new System.Windows.Forms.ProgressBar();
      this.SuspendLayout();
      // 
      // file_label
      // 
      this.file_label.Location = new System.Drawing.Point(8, 8);
      this.file_label.Name = "file_label";
      this.file_label.Size = new System.Drawing.Size(312, 16);
      this.file_label.Text = "Merging...";
      // 
      // progress_bar
      // 
      this.progress_bar.Location = new System.Drawing.Point(8, 32);
      this.progress_bar.Name = "progress_bar";
      this.progress_bar.Size = new System.Drawing.Size(312, 16);
      // 
      // Progress_Form
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(328, 56);
      this.ControlBox = false; // The window closes itself when the merge ends
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                  this.progress_bar,
                                                                  this.file_label});
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Name = "Progress_Form";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Merging TGA Files";
      this.ResumeLayout(false);
    }
    #endregion

    #region Merge functions
    /// <summary>
    /// Starts the merge on merge_thread
    /// </summary>
    public void start_merge()
    {
      merge_thread = new Thread(new ThreadStart(run_merge));
      merge_thread.Start();
    }
    // Body of merge_thread: merges, tells what went wrong if anything did, and closes the window
    private void run_merge()
    {
      string error = null;
      try
      {
        merge();
      }
      catch (Exception e)
      {
        error = e.Message;
      }
      this.Invoke(new MethodInvoker(delegate
      {
        if (error != null)
          MessageBox.Show(this, error, "Merge Failed");
        this.Close();
      }));
    }
    /// <summary>
    /// Merges the source directory's .TGA files, in name order, into the output file
    /// </summary>
    public void merge()
    {
      string[] files = Array.FindAll(Directory.GetFiles(source_directory), delegate(string file) { return file.EndsWith(".tga", StringComparison.OrdinalIgnoreCase); });
      if (files.Length == 0)
        throw new Exception("No .TGA files found in " + source_directory);
      Array.Sort(files, StringComparer.OrdinalIgnoreCase);
      // Read the tiles; each cell is as wide as the widest tile and as high as the highest
      int[][] tiles = new int[files.Length][];
      int[] widths = new int[files.Length], heights = new int[files.Length];
      int cell_width = 0, cell_height = 0;
      for (int i = 0; i < files.Length; i++)
      {
        string name = Path.GetFileName(files[i]);
        this.Invoke(new MethodInvoker(delegate
        {
          file_label.Text = "Merging " + name;
          progress_bar.Maximum = files.Length;
          progress_bar.Value = i;
        }));
        try
        {
          tiles[i] = read_tga(files[i], out widths[i], out heights[i]);
        }
        catch (Exception e)
        {
          throw new Exception(name + " could not be merged: " + e.Message);
        }
        cell_width = Math.Max(cell_width, widths[i]);
        cell_height = Math.Max(cell_height, heights[i]);
      }
      // Tile i goes to the top-left corner of cell (i mod segments, i / segments); bg_color fills the rest
      int width = cell_width * segments, height = cell_height * ((files.Length + segments - 1) / segments);
      int[] pixels = new int[width * height];
      for (int p = 0; p < pixels.Length; p++)
        pixels[p] = bg_color.ToArgb();
      for (int i = 0; i < files.Length; i++)
        for (int y = 0; y < heights[i]; y++)
          Array.Copy(tiles[i], y * widths[i], pixels, (i / segments * cell_height + y) * width + i % segments * cell_width, widths[i]);
      write_tga(output_filename, pixels, width, height);
    }
    /// <summary>
    /// Reads a 24 or 32 bit true-colour TGA, uncompressed (type 2) or run-length encoded (type 10),
    /// into ARGB pixels, top row first
    /// </summary>
    public static int[] read_tga(string filename, out int width, out int height)
    {
      using (BinaryReader reader = new BinaryReader(File.OpenRead(filename)))
      {
        int id_length = reader.ReadByte(), colormap_type = reader.ReadByte(), image_type = reader.ReadByte();
        reader.ReadUInt16(); // First colour map entry
        int colormap_length = reader.ReadUInt16(), colormap_entry_bits = reader.ReadByte();
        reader.ReadUInt32(); // X and y origin
        width = reader.ReadUInt16();
        height = reader.ReadUInt16();
        int bits = reader.ReadByte(), descriptor = reader.ReadByte();
        if ((image_type != 2 && image_type != 10) || (bits != 24 && bits != 32))
          throw new InvalidDataException("not a 24 or 32 bit true-colour TGA");
        reader.ReadBytes(id_length + (colormap_type == 1 ? colormap_length * ((colormap_entry_bits + 7) / 8) : 0));
        int[] pixels = new int[width * height];
        int pixel = 0, left = 0; // Pixels left in the current run-length packet
        bool repeat = false; // Whether that packet repeats one pixel
        for (int p = 0; p < pixels.Length; p++)
        {
          bool new_packet = image_type == 10 && left-- == 0;
          if (new_packet)
          {
            int packet = reader.ReadByte();
            left = packet & 0x7F;
            repeat = (packet & 0x80) != 0;
          }
          if (new_packet || !repeat)
          {
            int b = reader.ReadByte(), g = reader.ReadByte(), r = reader.ReadByte();
            pixel = (bits == 32 ? reader.ReadByte() : 255) << 24 | r << 16 | g << 8 | b;
          }
          // Bit 5 of the descriptor is set for a top-left origin, clear for bottom-left
          int y = p / width;
          pixels[((descriptor & 0x20) != 0 ? y : height - 1 - y) * width + p % width] = pixel;
        }
        return pixels;
      }
    }
    // Writes ARGB pixels, top row first, as an uncompressed 32 bit TGA with a bottom-left origin
    private static void write_tga(string filename, int[] pixels, int width, int height)
    {
      using (BinaryWriter writer = new BinaryWriter(File.Create(filename)))
      {
        writer.Write(new byte[] {0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0});
        writer.Write((ushort)width);
        writer.Write((ushort)height);
        writer.Write((byte)32);
        writer.Write((byte)8); // 8 alpha bits
        for (int y = height - 1; y >= 0; y--)
          for (int x = 0; x < width; x++)
            writer.Write(pixels[y * width + x]);
      }
    }
    #endregion
  }
}
