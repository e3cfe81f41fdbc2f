/*
 * A user control that pairs a path text box with the btnBrowse control and keeps three things in
 * step: the typed text, btnBrowse.Value, and the two-way bindable PathValue dependency property.
 * Typing text that resolves to a path assigns Value. Value pushes the string to btnBrowse and
 * PathValue, then raises ValueChanged. A PathValue change coming from a binding goes through
 * OnValuePropertyChanged back into Value. Re-setting PathValue to the same string raises no second
 * change callback, so the cycle stops there. Filter, FileBrowse and CheckFileExists only forward
 * to btnBrowse.
 */
namespace PelsaRex.UI.Controls;

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for FolderBrowse.xaml.
/// </summary>
public partial class FolderBrowse : UserControl
{
    /// <summary>
    /// The dependency property is registered as "PathValue", so bindings must use that name rather
    /// than the field name. It binds two-way by default, so a user edit flows back to the bound
    /// source.
    /// </summary>
    public static DependencyProperty ValueProperty =
    DependencyProperty.Register("PathValue",
                                typeof(string),
                                typeof(FolderBrowse),
                                new FrameworkPropertyMetadata(string.Empty,
                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                    OnValuePropertyChanged));

    /// <summary>
    /// The property is typed object but always holds a bool here. Outside code can only read it,
    /// because the CLR setter is private.
    /// </summary>
    public static readonly DependencyProperty HasFilePathProperty =
        DependencyProperty.Register("HasFilePath",
                                    typeof(object),
                                    typeof(FolderBrowse),
                                    new FrameworkPropertyMetadata(false));

    private string filter = string.Empty;

    public FolderBrowse()
    {
        this.InitializeComponent();
        this.HasFilePath = false;
        this.txtProfileFileLocation.TextChanged += this.txtProfileFileLocation_TextChanged;
    }

    /// <summary>
    /// Gets or sets a value indicating whether input is enabled.
    /// </summary>
    public bool InputEnabled
    {
        get { return this.txtProfileFileLocation.IsEnabled; }
        set { this.txtProfileFileLocation.IsEnabled = value; }
    }

    public string Filter
    {
        get => this.filter;
        set
        {
            this.filter = value;
            this.btnBrowse.Filter = this.filter;
        }
    }

    /// <summary>
    /// For example, "C:\data\a.txt" gives the directory "C:\data", so hasPath is true. A bare
    /// "report" has an empty directory, so it falls back to GetFullPath against the current
    /// directory and is also true. Empty or malformed text makes these Path calls throw, giving
    /// false. When hasPath is false, the previous Value is kept unchanged.
    /// </summary>
    private void txtProfileFileLocation_TextChanged(object sender, TextChangedEventArgs e)
    {
        bool hasPath;
        try
        {
            string dir = Path.GetDirectoryName(this.txtProfileFileLocation.Text);
            _ = Path.GetFileName(this.txtProfileFileLocation.Text);
            dir = string.IsNullOrEmpty(dir)
                      ? Path.GetFullPath(this.txtProfileFileLocation.Text)
                      : dir;
            hasPath = !string.IsNullOrEmpty(dir);
        }
        catch
        {
            hasPath = false;
        }

        this.HasFilePath = hasPath;

        if (hasPath)
        {
            this.Value = this.txtProfileFileLocation.Text;
        }
    }

    /// <summary>
    /// Nulling PathValue fires OnValuePropertyChanged, which sets Value to null and raises
    /// ValueChanged.
    /// </summary>
    private void btnClear_Click(object sender, RoutedEventArgs e)
    {
        this.btnBrowse.Value = null;
        this.PathValue = null;
    }

    /// <summary>
    /// Gets or sets a value indicating whether file browse.
    /// </summary>
    public bool FileBrowse
    {
        get { return this.btnBrowse.FileBrowse; }
        set { this.btnBrowse.FileBrowse = value; }
    }

    private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        FolderBrowse slider = d as FolderBrowse;
        slider.Value = (string)e.NewValue;
    }

    private static string OnCoerceValuePropertyChanged(DependencyObject sender, object value)
    {
        return (string)value;
    }

    public string PathValue
    {
        get { return (string)this.GetValue(ValueProperty); }
        set { this.SetValue(ValueProperty, value); }
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    public string Value
    {
        // Reads from btnBrowse, not from PathValue; the two agree only after Value's setter has
        // run.
        get => this.btnBrowse.Value;
        set
        {
            this.btnBrowse.Value = value;
            this.PathValue       = value;
            this.OnValueChanged();
        }
    }

    /// <summary>
    /// Raised on every Value assignment, including ones triggered by PathValue changes, even when
    /// the string is unchanged.
    /// </summary>
    public event EventHandler ValueChanged;

    /// <summary>
    /// Gets or sets a value indicating whether check file exists.
    /// </summary>
    public bool CheckFileExists
    {
        get { return this.btnBrowse.CheckFileExists; }
        set { this.btnBrowse.CheckFileExists = value; }
    }

    public object HasFilePath
    {
        get => this.GetValue(HasFilePathProperty);
        private set => this.SetValue(HasFilePathProperty, value);
    }

    private void OnValueChanged()
    {
        this.ValueChanged?.Invoke(this, new EventArgs());
    }
}
