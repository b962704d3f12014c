// Stand-in for CP.Windows.Forms.ShellFolderBrowser, an outside folder browser that no package
// registry serves. It holds only the members tgaMerge calls and hands on to Windows Forms' own
// FolderBrowserDialog.
using System.Windows.Forms;

namespace CP.Windows.Forms
{
  /// <summary>
  /// Lets the user pick a folder.
  /// </summary>
  public class ShellFolderBrowser
  {
    public string Title { get; set; } // Text shown above the folder tree
    public string FolderPath { get; private set; } // The folder picked

    /// <summary>
    /// Shows the browser; true when a folder was picked.
    /// </summary>
    public bool ShowDialog()
    {
      using (FolderBrowserDialog browse_folder = new FolderBrowserDialog())
      {
        browse_folder.Description = Title;
        if (browse_folder.ShowDialog() != DialogResult.OK)
          return false;
        FolderPath = browse_folder.SelectedPath;
        return true;
      }
    }
  }
}
