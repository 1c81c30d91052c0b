/*
 * Dialog that collects a tag blink count between 0 and 30. The text box is bound one way to
 * TagBlinkCount and pushes each edit back through its TextChanged handler, where the setter
 * validates it. The Set button checks the raw text again before closing with a true DialogResult,
 * so a true result means the text box held a valid count.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using ValbeVia.Logging;

namespace ValbeVia
{
  /// <summary>
  /// Interaction logic for SetBlinkCountWindow.xaml
  /// </summary>
  public partial class SetBlinkCountWindow : Window, INotifyPropertyChanged
  {
    #region Private Class Fields
    /// <summary>
    /// Backing text for TagBlinkCount; it stays null when the default constructor is used.
    /// </summary>
    private string _tagBlinkCount;
    private ILogger _logger = LogManager.GetCurrentLogger();
    #endregion Private Class Fields

    #region Constructors
    /// <summary>
    /// Default Constructor.
    /// </summary>
    public SetBlinkCountWindow()
    {
      InitializeComponent();
      _logger.Event("EventType=PopupDialog, Name={0}", this.Name);
}

    /// <summary>
    /// Constructor that takes the Blink Count value, set the DataContext here so the text boxes will update when changed.
    /// </summary>
    /// <param name="tagBlinkCount"></param>
    public SetBlinkCountWindow(ushort tagBlinkCount)
    {
      InitializeComponent();
      this.DataContext = this;

      // Setting the count updates the bound text box, whose TextChanged handler writes the same
      // string back; the equality check in the setter ends that round trip.
      this.TagBlinkCount = tagBlinkCount.ToString();
      _logger.Event("EventType=PopupDialog, Name={0}", this.Name);
    }
    #endregion Constructors

    #region Public Properties

    public string TagBlinkCount
    {
      get { return _tagBlinkCount; }
      set
      {
        if (value == _tagBlinkCount)
        {
          return;
        }
        // validate the input
        if (ValidateBlinkCountValue(value))
        {
          _tagBlinkCount = value;
          RaisePropertyChanged("TagBlinkCount");
        }
        // reset to zero if not correct
        else
        {
          // No change notification is raised, so the text box keeps the typed text while the
          // property reads "0"; for example typing "45" leaves "45" on screen and "0" in
          // TagBlinkCount.
          _tagBlinkCount = "0";
        }
      }
    }

    #endregion Public Properties

    #region Private Functions
    private void Button_Set_Click(object sender, RoutedEventArgs e)
    {

      _logger.Event("EventType=ButtonPress, Name={0}", ((System.Windows.Controls.Button)sender).Name);
      // verify the value is a valid number
      if (ValidateBlinkCountValue(tb_BlinkCount.Text))
      {
        this.DialogResult = true;
        this.Close();
      }
      else
      {
        MessageBox.Show("You entered an invalid value. Valid values are 0 - 30.");
      }
    }

    private bool ValidateBlinkCountValue(object value)
    {
      int val;
      // Accepts whole numbers 0 to 30 inclusive: "30" passes, while "31", "-1" and "abc" fail.
      if (!int.TryParse(value.ToString(), out val) || val < 0 || val > 30)
      {
        return false;
      }
      return true;
    }
    
    private void Button_Cancel_Click(object sender, RoutedEventArgs e)
    {
      _logger.Event("EventType=ButtonPress, Name={0}", ((System.Windows.Controls.Button)sender).Name);
      this.DialogResult = false;
      this.Close();
    }

    private void tb_BlinkCount_TextChanged(object sender, TextChangedEventArgs e)
    {
      TagBlinkCount = ((TextBox)sender).Text;
    }

    private void TagBlinkCountWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      _logger.Event("EventType=CloseDialog, Name={0}", this.Name);
    }
    #endregion Private Functions

    #region Event Handlers
    // Standard handler from INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;

    // Standard method to update UI when changes occur (from INotifyPropertyChanged)
    private void RaisePropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion Event Handlers
  }
}
