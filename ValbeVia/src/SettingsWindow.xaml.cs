/*
 * Window for choosing the reader type and editing every application setting. The constructor
 * clears App.settingsSet, wraps each entry of Properties.Settings.Default in a SettingsWrapper,
 * and binds the window to itself; the item template edits each wrapper's Value two-way. Save walks
 * the same wrappers, validates and converts changed values, and persists them. It then finds the
 * App._deviceComms entry whose DeviceType matches the selected combo text to set
 * App.SelectedCommType, and only after that sets App.settingsSet. With NoCancel the window stays
 * on top and cannot close until a save succeeds.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using wf = System.Windows.Forms;

using ValbeVia.Logging;
using ValbeVia.Xml;


namespace ValbeVia
{
  /// <summary>
  /// SettingsWindow
  /// </summary>
  public partial class SettingsWindow : Window, System.ComponentModel.INotifyPropertyChanged
  {
    #region Private Class Fields
    /// <summary>
    /// Bound to the ItemsControl; it holds the same wrapper objects as _settingsList, so edits in
    /// the UI are what Save reads.
    /// </summary>
    private ObservableCollection<SettingsWrapper> _settingsListInfo;
    private string _deviceTypeForComms;
    private ObservableCollection<string> _deviceList;
    private List<SettingsWrapper> _settingsList = new List<SettingsWrapper>();
    private string _devicePreset = string.Empty;
    private ILogger _logger = LogManager.GetCurrentLogger();
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor that takes the current comms and a device list
    /// </summary>
    public SettingsWindow(string commsToUse, ObservableCollection<string> devices = null, bool NoCancel = false)
    {
      InitializeComponent();
      // invalidate the settings so caller will know
      App.settingsSet = false;

      // disable the cancel button if it is the mandatory first time through
      if (NoCancel)
      {
        Button_Cancel.IsEnabled = false;
        this.Topmost = true;
      }

      // set class properties
      DeviceList = devices;
      // Bound one way to the combo box SelectedValue, so this string preselects the matching
      // device when it appears in DeviceList.
      DevicePreset = commsToUse;
      // data context is the class for interactivity
      this.DataContext = this;

      // populate the list of settings
      CreateSettingsList();
      _logger.Event("EventType=PopupDialog, Name={0}", this.Name);
    }
    #endregion

    #region public Properties
    /// <summary>
    /// List of settings to list in the UI.  This is a wrapper around the configuration settings for the application.
    /// </summary>
    public ObservableCollection<SettingsWrapper> SettingsInfoList
    {
      get { return _settingsListInfo; }
      set
      {
        if (_settingsListInfo == value)
        {
          return;
        }
        _settingsListInfo = value;
        RaisePropertyChanged("SettingsInfoList");
      }
    }
    /// <summary>
    /// Publically accessable method to get the device type needed to select the correct 
    /// Comms enum.
    /// </summary>
    public string DeviceTypeForComms
    {
      get { return _deviceTypeForComms; }
      set
      {
        if (_deviceTypeForComms == value)
        {
          return;
        }
        _deviceTypeForComms = value;
        RaisePropertyChanged("DeviceTypeForComms");
      }
    }
    /// <summary>
    /// Collection used to populate the combo box in the window
    /// </summary>
    public ObservableCollection<string> DeviceList
    {
      get { return _deviceList; }
      set
      {
        if (_deviceList == value)
        {
          return;
        }
        _deviceList = value;
        RaisePropertyChanged("DeviceList");
      }
    }
    /// <summary>
    /// The string of the device to select when the window opens.
    /// </summary>
    public string DevicePreset
    {
      get { return _devicePreset; }
      set
      {
        if (_devicePreset == value)
        {
          return;
        }
        _devicePreset = value;
        RaisePropertyChanged("DevicePreset");
      }
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// Selects the first combo item whose ToString equals selectedDevice; with no match the
    /// selection is left as it was.
    /// </summary>
    public void SetSelectedDevice(string selectedDevice)
    {
      foreach(var Item in this.cmbDevices.Items)
      {
        if(Item.ToString() == selectedDevice)
        {
          this.cmbDevices.SelectedValue = Item;
          break;
        }
      }
    }
    #endregion

    #region Private Functions
    private void CreateSettingsList()
    {
      foreach(var setting in Properties.Settings.Default.Properties)
      {
        // Each wrapper starts with the object read from settings, which Save later compares by
        // reference to detect edits.
        _settingsList.Add(new SettingsWrapper(((System.Configuration.SettingsProperty)setting).Name, Properties.Settings.Default[((System.Configuration.SettingsProperty)setting).Name]));
      }
      // Copies the references into a new collection, so the wrappers are shared with _settingsList
      // rather than duplicated.
      this.SettingsInfoList = new System.Collections.ObjectModel.ObservableCollection<SettingsWrapper>(_settingsList);
    }

    private void Button_Cancel_Click(object sender, RoutedEventArgs e)
    {
      // just close the window.
      this.Close();
    }

    private void Button_Save_Click(object sender, RoutedEventArgs e)
    {
      // make sure we have a comms type to move forward with.
      if (this.cmbDevices.SelectedValue == null)
      {
        wf.MessageBox.Show("Please Select A Reader Type!");
        return;
      }

      // attempt to save each setting.
      foreach (var setting in _settingsList)
      {
        try
        {
          // get the current value for comparison
          var currentValue = Properties.Settings.Default[setting.Name];
          // if the values are equal, don't bother with the assignment
          if(currentValue == setting.Value)
          {
            continue;
          }
          // validate the value is acceptable
          if (ValidateEntry(setting))
          {
            _logger.Info("Setting: {0} changed from {1} to {2}", setting.Name, currentValue, setting.Value);
            // type conversion - most are string but wanted to allow for ints and bool at least
            if (currentValue.GetType().Equals(typeof(int)))
            {
              Properties.Settings.Default[setting.Name] = int.Parse(setting.Value.ToString());
            }
            else
            {
              Properties.Settings.Default[setting.Name] = (String)setting.Value;
            }
          }
          else
          {
            wf.MessageBox.Show("One of your settings is not correctly formatted!");
            return;
          }
        }
        catch (Exception ex)
        {
          wf.MessageBox.Show("One of your settings is not correctly formatted!");
          _logger.Exception(ex, "Exception caught in settings save function.");
          // Returns before Save, so nothing is persisted, although assignments made earlier in the
          // loop remain in the in-memory settings.
          return;
        }
      }
      // save all settings
      Properties.Settings.Default.Save();
      // get the correct comms type to store
      foreach (var device in App._deviceComms.Device)
      {
        // the selected value for the combo is the device type which is in the comms list and is
        // used to verify settings are correct to save.
        if (device.DeviceType.Equals(this.cmbDevices.SelectedValue.ToString()))
        {
          // The first device whose DeviceType equals the combo text supplies the CommsType name
          // parsed into App.CommTypes; if none matches, App.SelectedCommType keeps its previous
          // value.
          App.SelectedCommType = (App.CommTypes) Enum.Parse(typeof(App.CommTypes), device.CommsType);
          break;
        }
      }
      App.settingsSet = true;
      // Cancel is re-enabled before Close because Window_Closing cancels any close while it is
      // disabled.
      this.Button_Cancel.IsEnabled = true;
      this.Topmost = false;
      this.Close();
    }

    /// <summary>
    /// Since we only have a nice UI based on the value data items we need to be careful
    /// and check validation on the few we know about.
    /// </summary>
    /// <param name="setting"></param>
    /// <returns></returns>
    private bool ValidateEntry(SettingsWrapper setting)
    {
      // Only LogLevel and Timeout are checked; every other name is accepted as is.
      switch (setting.Name)
      {
        case "LogLevel":
          {
            int val;
            if (!int.TryParse((string)setting.Value, out val))
            {
              return false;
            }
            else if(val > 5 || val < 0)
            {
              return false;
            }
            break;
          }
        case "Timeout":
          {
            int val;
            if (!int.TryParse((string)setting.Value, out val))
            {
              return false;
            }
            else if(val <= 0)

            {
              return false;
            }
            break;
          }
        default:
          break;
      }
      return true;
    }
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      _logger.Event("EventType=CloseDialog, Name={0}", this.Name);
      // Cancel is disabled only in the NoCancel case until Save succeeds, so this also blocks
      // closing from the title bar.
      if(!this.Button_Cancel.IsEnabled)
      {
        e.Cancel = true;
      }
    }
    #endregion Private Functions

    #region Event Handlers
    // Standard handler from INotifyPropertyChanged
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    // Standard method to update UI when changes occur (from INotifyPropertyChanged)
    private void RaisePropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion Event Handlers
  }
}
