/*
 * Implements a modal file and folder picker that lists one folder's subfolders and the files with
 * a single extension, plus a side list of the user's home folder and the ready drives. LoadDir
 * rebuilds Files and CurrentPath on each navigation, and LoadPlaces fills Places. Selecting a file
 * copies its name into CurrentFileName through that property's validating setter. AcceptDialog
 * turns the current folder and name into a path: it navigates into folders, requires an existing
 * file for Open and asks before overwriting for Save. Callers read CurrentPath after DialogResult
 * becomes true, and DirMode makes the dialog return a folder.
 */
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Interop;
using Pelbemex.GarleDor.Properties;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Pelbemex.GarleDor.Dialogs
{
    /// <summary>
    /// Interaction logic for CustomFileDialog.xaml
    /// </summary>
    public partial class CustomFileDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Types of dialog window
        /// </summary>
        public enum DialogType
        {
            Open = 0,
            Save = 1
        }

        string currentFileName = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public CustomFileDialog(DialogType dt, string filterExt) : this(dt, filterExt, false) { }

        /// <summary>
        /// Absolute path of the folder being listed; LoadDir always replaces it, and callers read
        /// it once the dialog closes.
        /// </summary>
        public string CurrentPath = "";

        ObservableCollection<FileItem> files;
        FileItem selectedPlace;
        FileItem selectedFile;

        DialogType dialogType;
        /// <summary>
        /// Only the CurrentFileName setter sets this to true, so the OK button does nothing until a
        /// name has been accepted.
        /// </summary>
        bool filenameValid = false;
        public string DefaultButtonText { set; get; }

        public ObservableCollection<FileItem> Files {
            get
            {
                return files;
            }

            set
            {
                files = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Files"));
            }
        }

        public FileItem SelectedPlace {
            get
            {
                return selectedPlace;
            }

            set
            {
                selectedPlace = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedPlace"));
            }
        }

        public ObservableCollection<FileItem> Places { get; set; }


        /// <summary>
        /// Notify for binding.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public FileItem SelectedFile {
            get
            {
                return selectedFile;
            }

            set
            {
                selectedFile = value;
                // Goes through the validating setter before either notification, so a name with an
                // invalid character throws and no change is announced.
                CurrentFileName = selectedFile.Name;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedFile"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentFileName"));
            }
        }

        public string CurrentFileName
        {
            get
            {
                return currentFileName;
            }

            set
            {
                // Cleared before the check, so a rejected name leaves filenameValid false and
                // currentFileName unchanged.
                filenameValid = false;
                foreach (char ch in Path.GetInvalidFileNameChars())
                {
                    if (value.IndexOf(ch) != -1)
                    {
                        throw new Exception("Invalid chacracter: " + ch);
                    }
                }
                filenameValid = true;
                currentFileName = value;
            }
        }

        public string FilterExtension
        {
            get;set;
        }

        public bool DirMode
        {
            get; set;
        }

        /// <summary>
        /// Construtor with directory only mode.
        /// </summary>
        /// <param name="dt">DialogType enum type</param>
        public CustomFileDialog(DialogType dt, string filterExt, bool dirMode)
        {
            DirMode = dirMode;
            // FilterExtension must be set before LoadDir below, which compares every file's
            // extension with it; a null filter becomes "", which matches only files without an
            // extension.
            if (filterExt != null)
            {
                FilterExtension = filterExt;
            }
            else
            {
                FilterExtension = "";
            }
            // Both lists are filled before InitializeComponent, so the first binding pass already
            // finds them; the first folder shown is the process's current directory.
            LoadDir();
            LoadPlaces();

            dialogType = dt;
            // Yields "Open" or "Save" from the enum member name.
            DefaultButtonText = dt.ToString();

            this.DataContext = this;
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        public void LoadDir()
        {
            LoadDir(Directory.GetCurrentDirectory());
        }

        public static ImageSource GetIcon(string path)
        {
            if (path == null)
            {
                return null;
            }

            try
            {
                using (Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(path))
                {
                    // Copies the icon's handle into a 32-by-32 WPF bitmap before the using block
                    // disposes the Icon.
                    return Imaging.CreateBitmapSourceFromHIcon(
                            icon.Handle,
                            new Int32Rect(0, 0, 32, 32),
                            BitmapSizeOptions.FromEmptyOptions());
                }
            }
            catch(IOException)
            {
                // IOException and its subclasses yield null; other exceptions reach the caller.
                return null;
            }
        }

        public void LoadDir(string path)
        {
            try
            {
                // GetFullPath resolves a relative path against the process's current directory; a
                // path it rejects falls back to that directory itself.
                CurrentPath = Path.GetFullPath(path);
            }
            catch (Exception)
            {
                CurrentPath = Directory.GetCurrentDirectory();
            }

            // Assigning through the setter raises Files, so the view rebinds to the fresh list.
            Files = new ObservableCollection<FileItem>();

            DirectoryInfo parent = null;
            try
            {
                parent = Directory.GetParent(CurrentPath);
            }
            catch (NullReferenceException)
            {

            }
            // A drive root has no parent, so the "..." entry appears everywhere except at the top
            // of a drive.
            if (parent != null)
            {
                Files.Add(new FileItem(parent.FullName, true, "..."));
            }
            try
            {
                foreach (string d in Directory.GetDirectories(CurrentPath))
                {
                    Files.Add(new FileItem(d, true));
                }
                foreach (string f in Directory.GetFiles(CurrentPath))
                {
                    // The match is exact and case-sensitive: with filter ".clxp", "a.clxp" is
                    // listed but "a.CLXP" and "a.txt" are not, while folders above are listed
                    // unfiltered.
                    if (Path.GetExtension(f) == FilterExtension)
                    {
                        Files.Add(new FileItem(f));
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // A folder that can't be read lists only "...", the way back out.
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Files"));
        }

        public void LoadPlaces()
        {
            Places = new ObservableCollection<FileItem>();
            // Joins the two variables, e.g. "C:" and "\Users\name" give "C:\Users\name", shown
            // under its last segment, "name".
            string userHome = Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%");
            Places.Add(new FileItem(userHome, true, Path.GetFileName(userHome)));

            try
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    // A drive that is not ready, e.g. an empty optical drive, has no label to read
                    // and is skipped.
                    if (!drive.IsReady) continue;
                    // An unlabeled drive shows just its root, such as "D:\"; a labeled one adds
                    // the label, as "D:\ [Data]".
                    if (drive.VolumeLabel == "")
                    {
                        Places.Add(new FileItem(drive.Name, true, drive.Name));
                    }
                    else
                    {
                        Places.Add(new FileItem(drive.Name, true, drive.Name + " [" + drive.VolumeLabel + "]"));
                    }

                }
            }
            catch (IOException)
            {

            }
            // Places is a plain auto-property, so its notification is raised here; an IOException
            // while enumerating drives stops the loop but keeps the places already added.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Places"));
        }


        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click on an entry runs the same accept logic as the button, without the
            // filenameValid check.
            if (e.ClickCount == 2)
            {
                AcceptDialog();
            }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            if (!filenameValid)
            {
                return;
            }

            AcceptDialog();

            // In folder mode the dialog closes even when AcceptDialog only navigated: with a
            // folder selected, AcceptDialog first loads that folder, so CurrentPath becomes the
            // chosen folder and is what the caller receives.
            if (DirMode)
            {
                DialogResult = true;
            }
        }

        public void AcceptDialog()
        {
            // A selected folder means navigate rather than accept; the dialog stays open.
            if (SelectedFile != null && SelectedFile.IsDir)
            {
                LoadDir(SelectedFile.PathName);
                return;
            }

            if (CurrentPath == null || CurrentFileName == null)
            {
                return;
            }
            string fullPath;
            // File.Exists is false for a folder, so in folder mode the Open case below never
            // closes the dialog; button_Click does that instead.
            if (DirMode)
            {
                fullPath = CurrentPath;
            }
            else
            {
                // The extension is forced to .clxp whatever was typed: folder "C:\work" with name
                // "plan.txt" or "plan" both give "C:\work\plan.clxp"; fullPath is not stored and
                // serves only the checks below.
                fullPath = Path.ChangeExtension(Path.Combine(CurrentPath, CurrentFileName), ".clxp");
            }

            switch (dialogType)
            {
                case DialogType.Open:
                    // A missing file leaves the dialog open with no message.
                    if (File.Exists(fullPath))
                    {
                        DialogResult = true;
                    }
                    return;
                case DialogType.Save:
                    if (File.Exists(fullPath))
                    {
                        // Custom dialog type message box
                        var customDialog = new CustomDialog2("Are you sure you want to overwrite file?", CustomDialog2.YesNoButtons);

                        // Any result other than true, including false or null, keeps the Save
                        // dialog open.
                        if ((Application.Current.MainWindow as MainWindow).ShowDimDialog(customDialog) != true)
                        {
                            return;
                        }
                    }
                    DialogResult = true;
                    return;
            }
        }

        private void StackPanel_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                // A double-click in the places list only navigates; it never accepts.
                if (SelectedPlace != null && SelectedPlace.IsDir)
                {
                    LoadDir(SelectedPlace.PathName);
                }
            }
        }


        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the background moves keyboard focus to MainGrid, away from any input
            // control.
            MainGrid.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
