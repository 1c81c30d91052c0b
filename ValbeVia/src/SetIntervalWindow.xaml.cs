/*
 * Dialog that collects a sensor sample interval and shows its duration beside the entry. Each edit
 * reaches SensorInterval through the TextChanged handler, which stores the text unconditionally
 * and then runs ValidateIntervalValue. That refreshes IntervalTime and, for valid input,
 * IntervalValue. Set repeats the validation and closes with its result as DialogResult, so a true
 * result means IntervalValue matches the entered text.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using ValbeVia.Logging;
using ValbeVia.TagMemory;

namespace ValbeVia
{
  /// <summary>
  /// Interaction logic for SetIntervalWindow.xaml
  /// </summary>
  public partial class SetIntervalWindow : Window, INotifyPropertyChanged
  {
    #region Private Class Fields
    private string _sensorSampleInterval;
    private string _intervalTime;
    /// <summary>
    /// Last interval that validated; it is not cleared when later text is invalid.
    /// </summary>
    private ushort _intervalValue;
    private ILogger _logger = LogManager.GetCurrentLogger();
    #endregion Private Class Fields

    #region Constructors
    /// <summary>
    /// Default Constructor.
    /// </summary>
    public SetIntervalWindow()
    {
      // Sets neither DataContext nor SensorInterval, and logs no popup event, unlike the other
      // constructor.
      InitializeComponent();
    }

    /// <summary>
    /// Constructor that takes the sample interval, set the DataContext here so the text boxes will update when changed.
    /// </summary>
    /// <param name="sensorSampleInterval"></param>
    public SetIntervalWindow(ushort sensorSampleInterval)
    {
      InitializeComponent();
      this.DataContext = this;

      // Triggers validation, so IntervalTime and IntervalValue are filled for the starting
      // interval as well.
      this.SensorInterval = sensorSampleInterval.ToString();
      _logger.Event("EventType=PopupDialog, Name={0}", this.Name);
    }
    #endregion Constructors

    #region Public Properties
    public string SensorInterval
    {
      get { return _sensorSampleInterval; }
      set
      {
        if (value == _sensorSampleInterval)
        {
          return;
        }
        _sensorSampleInterval = value;
        RaisePropertyChanged("SensorInterval");
        // refresh the displayed interval time
        ValidateIntervalValue();
      }
    }

    public string IntervalTime
    {
      get { return _intervalTime; }
      set
      {
        if (value == _intervalTime)
        {
          return;
        }
        _intervalTime = value;
        RaisePropertyChanged("IntervalTime");
      }
    }

    /// <summary>
    /// Read-only; only ValidateIntervalValue writes the backing field.
    /// </summary>
    public ushort IntervalValue
    {
      get { return _intervalValue; }
    }
    #endregion Public Properties

    #region Private Functions
    private void Button_Set_Click(object sender, RoutedEventArgs e)
    {
      _logger.Event("EventType=ButtonPress, Name={0}", ((System.Windows.Controls.Button)sender).Name);
      // Unlike the blink-count dialog, an invalid entry still closes the window, with a false
      // result.
      this.DialogResult = ValidateIntervalValue();
      this.Close();
    }

    private void Button_Cancel_Click(object sender, RoutedEventArgs e)
    {
      _logger.Event("EventType=ButtonPress, Name={0}", ((System.Windows.Controls.Button)sender).Name);
      this.DialogResult = false;
      this.Close();
    }

    private void tb_Interval_TextChanged(object sender, TextChangedEventArgs e)
    {
      SensorInterval = ((TextBox)sender).Text;
    }

    private bool ValidateIntervalValue()
    {
      ushort val;
      // Non-numeric text or a number outside 0 to 65535 fails here; for example "70000" shows
      // "(Invalid)".
      if (ushort.TryParse(_sensorSampleInterval, out val))
      {
        // The duration text from MemoryConversion doubles as the validity check: any result
        // containing "Invalid" is rejected and leaves IntervalValue unchanged.
        IntervalTime = "(" + MemoryConversion.GetWakeupDurationStr(val) + ")";
        if (!IntervalTime.Contains("Invalid"))
        {
          _intervalValue = val;
          return true;
        }
      }
      IntervalTime = "(Invalid)";
      return false;
    }

    private void SensorIntervalWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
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
