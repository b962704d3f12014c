/*
 * Windows Forms front end for merging TGA files. It gathers a source directory, an output file, a
 * segment size (1 to 16, default 8) and a background colour, then passes them to Progress_Form and
 * starts the merge there. A second thread joins the progress form's merge_thread so the UI thread
 * never blocks, then re-enables this window through Invoke. With three command-line arguments, a
 * timer starts the same merge once the message loop runs, and the window closes when the merge
 * ends.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using tgaMerge;
using System.Threading;

namespace tgaMerge
{
	/// <summary>
	/// Main window of the TGA merger.
	/// </summary>
	public class tgaMerge_Form : System.Windows.Forms.Form
  {
    // Form controls
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.GroupBox groupBox3;
    private System.Windows.Forms.TextBox source_textbox;
    private System.Windows.Forms.Button browse_source_button;
    private System.Windows.Forms.TextBox output_textbox;
    private System.Windows.Forms.Button browse_output_button;
    private System.Windows.Forms.Button merge_button;
    private System.Windows.Forms.Button exit_button;
    private System.Windows.Forms.GroupBox groupBox4;
    private System.Windows.Forms.ComboBox bgcolor;
    private System.Windows.Forms.NumericUpDown segment_size;
    // Merger progress
    private Progress_Form progress_form; // Merger window
    /// <summary>
    /// Holds the thread that does the blocking Join, which keeps the UI thread free to pump
    /// messages while the merge runs.
    /// </summary>
    private System.Threading.Thread waiter; // Thread that waits for the merge to finish
    private System.Windows.Forms.Timer start_timer = new System.Windows.Forms.Timer();
    // Other
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Set only by the three-argument constructor; wait_merge reads it to decide whether to close
    /// the window after merging.
    /// </summary>
    private bool fast_merge = false; // Close after merge?

    #region Form Functions
    /// <summary>
    /// Constructors
    /// </summary>
    public tgaMerge_Form()
    {
      InitializeComponent();
    }
    public tgaMerge_Form(string source, string output, int segments)
    {
      InitializeComponent();
      source_textbox.Text = source;
      output_textbox.Text = output;
      segment_size.Value = segments;
      fast_merge = true;
      // The merge starts from the first tick, once Application.Run has shown the form, rather than
      // inside the constructor.
      start_timer.Interval = 10;
      start_timer.Enabled = true;
      start_timer.Tick += new EventHandler(auto_start);
    }
    public void auto_start(object sender, EventArgs e)
    {
      // Stopped first so that no second tick can start another merge while do_merge shows message
      // boxes and pumps messages.
      start_timer.Enabled = false;
      do_merge();
    }
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
          components.Dispose();
      }
      base.Dispose( disposing );
    }
    /// <summary>
    /// Main
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      if (args.Length == 3) // Arguments specified in console
      {
        try
        {
          // A non-numeric segment count makes Convert.ToInt32 throw, and so does a value outside 1
          // to 16 when it is assigned to segment_size; "dir out.tga 20" ends here. Any exception
          // escaping Application.Run lands in the same catch.
          Application.Run(new tgaMerge_Form(args[0],args[1],Convert.ToInt32(args[2])));
        }
        catch
        {
          MessageBox.Show("Invalid Arguments Specified");
        }
      }
      else
      {
        // One, two or more than three arguments show the usage text and exit without opening the
        // window.
        if (args.Length>0) // Not the correct number of args
        {
          MessageBox.Show("tgaMerge - Merges many .TGA files together into one .TGA file\nConsole usage: tgaMerge \"source_directory\" \"output_filename\" segments\n\nUse quotes around paths if they contain spaces!\n","Invalid Number of Arguments");
          return;
        }
        else // Run normally
        {
          Application.Run(new tgaMerge_Form());
        }
      }
    }
    /// <summary>
    /// Initializes the Form
    /// </summary>
    private void InitializeComponent()
    {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(tgaMerge_Form));
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.browse_source_button = new System.Windows.Forms.Button();
      this.source_textbox = new System.Windows.Forms.TextBox();
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.segment_size = new System.Windows.Forms.NumericUpDown();
      this.groupBox3 = new System.Windows.Forms.GroupBox();
      this.browse_output_button = new System.Windows.Forms.Button();
      this.output_textbox = new System.Windows.Forms.TextBox();
      this.merge_button = new System.Windows.Forms.Button();
      this.exit_button = new System.Windows.Forms.Button();
      this.groupBox4 = new System.Windows.Forms.GroupBox();
      this.bgcolor = new System.Windows.Forms.ComboBox();
      this.groupBox1.SuspendLayout();
      this.groupBox2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.segment_size)).BeginInit();
      this.groupBox3.SuspendLayout();
      this.groupBox4.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                            this.browse_source_button,
                                                                            this.source_textbox});
      this.groupBox1.Location = new System.Drawing.Point(8, 8);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(328, 48);
      this.groupBox1.TabIndex = 0;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Source Directory";
      // 
      // browse_source_button
      // 
      this.browse_source_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.browse_source_button.Location = new System.Drawing.Point(264, 16);
      this.browse_source_button.Name = "browse_source_button";
      this.browse_source_button.Size = new System.Drawing.Size(56, 20);
      this.browse_source_button.TabIndex = 1;
      this.browse_source_button.Text = "Browse";
      this.browse_source_button.Click += new System.EventHandler(this.browse_source_button_Click);
      // 
      // source_textbox
      // 
      this.source_textbox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.source_textbox.Location = new System.Drawing.Point(8, 16);
      this.source_textbox.Name = "source_textbox";
      this.source_textbox.ReadOnly = true;
      this.source_textbox.Size = new System.Drawing.Size(248, 20);
      this.source_textbox.TabIndex = 0;
      this.source_textbox.Text = "<None Selected>";
      // 
      // groupBox2
      // 
      this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                            this.segment_size});
      this.groupBox2.Location = new System.Drawing.Point(8, 120);
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.Size = new System.Drawing.Size(128, 48);
      this.groupBox2.TabIndex = 1;
      this.groupBox2.TabStop = false;
      this.groupBox2.Text = "TGA Segment Size";
      // 
      // segment_size
      // 
      this.segment_size.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.segment_size.Location = new System.Drawing.Point(8, 16);
      this.segment_size.Maximum = new System.Decimal(new int[] {
                                                                 16,
                                                                 0,
                                                                 0,
                                                                 0});
      this.segment_size.Minimum = new System.Decimal(new int[] {
                                                                 1,
                                                                 0,
                                                                 0,
                                                                 0});
      this.segment_size.Name = "segment_size";
      this.segment_size.Size = new System.Drawing.Size(112, 20);
      this.segment_size.TabIndex = 0;
      this.segment_size.Value = new System.Decimal(new int[] {
                                                               8,
                                                               0,
                                                               0,
                                                               0});
      // 
      // groupBox3
      // 
      this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                            this.browse_output_button,
                                                                            this.output_textbox});
      this.groupBox3.Location = new System.Drawing.Point(8, 64);
      this.groupBox3.Name = "groupBox3";
      this.groupBox3.Size = new System.Drawing.Size(328, 48);
      this.groupBox3.TabIndex = 2;
      this.groupBox3.TabStop = false;
      this.groupBox3.Text = "Output Filename";
      // 
      // browse_output_button
      // 
      this.browse_output_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.browse_output_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.browse_output_button.Location = new System.Drawing.Point(264, 16);
      this.browse_output_button.Name = "browse_output_button";
      this.browse_output_button.Size = new System.Drawing.Size(56, 20);
      this.browse_output_button.TabIndex = 1;
      this.browse_output_button.Text = "Browse";
      this.browse_output_button.Click += new System.EventHandler(this.browse_output_button_Click);
      // 
      // output_textbox
      // 
      this.output_textbox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.output_textbox.Location = new System.Drawing.Point(8, 16);
      this.output_textbox.Name = "output_textbox";
      this.output_textbox.ReadOnly = true;
      this.output_textbox.Size = new System.Drawing.Size(248, 20);
      this.output_textbox.TabIndex = 0;
      this.output_textbox.Text = "<None Selected>";
      // 
      // merge_button
      // 
      this.merge_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.merge_button.Location = new System.Drawing.Point(272, 120);
      this.merge_button.Name = "merge_button";
      this.merge_button.Size = new System.Drawing.Size(56, 20);
      this.merge_button.TabIndex = 3;
      this.merge_button.Text = "Merge";
      this.merge_button.Click += new System.EventHandler(this.merge_button_Click);
      // 
      // exit_button
      // 
      this.exit_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.exit_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.exit_button.Location = new System.Drawing.Point(272, 144);
      this.exit_button.Name = "exit_button";
      this.exit_button.Size = new System.Drawing.Size(56, 20);
      this.exit_button.TabIndex = 4;
      this.exit_button.Text = "Exit";
      this.exit_button.Click += new System.EventHandler(this.exit_button_Click);
      // 
      // groupBox4
      // 
      this.groupBox4.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                            this.bgcolor});
      this.groupBox4.Location = new System.Drawing.Point(144, 120);
      this.groupBox4.Name = "groupBox4";
      this.groupBox4.Size = new System.Drawing.Size(120, 48);
      this.groupBox4.TabIndex = 5;
      this.groupBox4.TabStop = false;
      this.groupBox4.Text = "Default BG Color";
      // 
      // bgcolor
      // 
      this.bgcolor.Items.AddRange(new object[] {
                                                 "Black",
                                                 "White",
                                                 "Red",
                                                 "Green",
                                                 "Blue"});
      this.bgcolor.Location = new System.Drawing.Point(8, 16);
      this.bgcolor.Name = "bgcolor";
      this.bgcolor.Size = new System.Drawing.Size(104, 21);
      this.bgcolor.TabIndex = 0;
      this.bgcolor.Text = "Black";
      // 
      // tgaMerge_Form
      // 
      this.AcceptButton = this.merge_button;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.exit_button;
      this.ClientSize = new System.Drawing.Size(344, 174);
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                  this.groupBox4,
                                                                  this.exit_button,
                                                                  this.merge_button,
                                                                  this.groupBox3,
                                                                  this.groupBox2,
                                                                  this.groupBox1});
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "tgaMerge_Form";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "TGA Merge";
      this.groupBox1.ResumeLayout(false);
      this.groupBox2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.segment_size)).EndInit();
      this.groupBox3.ResumeLayout(false);
      this.groupBox4.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion

    #region Local functions
    // Starts the merging process
    private void do_merge()
    {
      Color bg_color;
      // "<None Selected>" is the placeholder from InitializeComponent. If a check fails in
      // command-line mode, the window stays open, because only wait_merge closes it.
      if (source_textbox.Text=="" || source_textbox.Text=="<None Selected>")
      {
        MessageBox.Show("Please select a source directory!");
        return;
      }
      if (output_textbox.Text=="" || output_textbox.Text=="<None Selected>")
      {
        MessageBox.Show("Please select an output filename!");
        return;
      }
      // Translate the text combobox data into the color value
      switch (bgcolor.SelectedIndex >= 0 ? bgcolor.Items[bgcolor.SelectedIndex].ToString() : bgcolor.Text)
      {
        case "Black":
          bg_color = Color.FromArgb(0,0,0);
          break;
        case "White":
          bg_color = Color.FromArgb(255,255,255);
          break;
        case "Red":
          bg_color = Color.FromArgb(255,0,0);
          break;
        case "Green":
          bg_color = Color.FromArgb(0,255,0);
          break;
        case "Blue":
          bg_color = Color.FromArgb(0,0,255);
          break;
        default:
          bg_color = Color.FromArgb(0,0,0);
          break;
      }
      // Start the merge
      this.Enabled = false;
      // The window was just disabled so that no second merge can start until wait_merge re-enables
      // it.
      progress_form = new Progress_Form(source_textbox.Text,output_textbox.Text,(int)segment_size.Value,bg_color);
      progress_form.Show();
      progress_form.start_merge();
      // Relies on start_merge having created merge_thread, because wait_merge joins it without a
      // null check.
      waiter = new Thread(new ThreadStart(wait_merge));
      waiter.Start();
    }
    // Waits for the merge thread to finish
    private void wait_merge()
    {
      progress_form.merge_thread.Join();
      // The form is touched on the UI thread that owns it, not on this one.
      this.Invoke(new MethodInvoker(delegate
      {
        this.Enabled=true;
        // Closing the main form ends Application.Run, so a command-line run exits when its merge
        // finishes.
        if (fast_merge)
          this.Close();
      }));
    }
    #endregion

    #region Control functions
    /// <summary>
    /// Also reached by Escape, because this button is the form's CancelButton.
    /// </summary>
    private void exit_button_Click(object sender, System.EventArgs e)
    {
      this.Close();
    }

    private void browse_source_button_Click(object sender, System.EventArgs e)
    {

      CP.Windows.Forms.ShellFolderBrowser browse_folder = new CP.Windows.Forms.ShellFolderBrowser();
      browse_folder.Title = "Select Source Directory:";
      // ShowDialog returns a bool here; on cancel the earlier path stays in the box.
      if (browse_folder.ShowDialog())
        source_textbox.Text = browse_folder.FolderPath;
    }

    private void browse_output_button_Click(object sender, System.EventArgs e)
    {
      SaveFileDialog browse_output = new SaveFileDialog();
      browse_output.Title="Select Output Filename";
      browse_output.Filter = "TGA File (*.tga)|*.tga";
      browse_output.CheckPathExists = true;
      browse_output.OverwritePrompt = true;
      browse_output.DereferenceLinks = true;
      browse_output.ShowHelp = false;
      // OverwritePrompt has already asked before an existing file is chosen; cancelling keeps the
      // previous name.
      if (browse_output.ShowDialog()==DialogResult.OK)
        output_textbox.Text = browse_output.FileName;
    }

    /// <summary>
    /// Also reached by Enter, because this button is the form's AcceptButton.
    /// </summary>
    private void merge_button_Click(object sender, System.EventArgs e)
    {
      do_merge();
    }
    #endregion


	}
}
