/*
 * Name and value pair for one application setting, raising change notifications so the Settings
 * window's item template can edit Value two-way.
 */
using System;

namespace ValbeVia
{
  /// <summary>
  /// Wrapper class around the configuration settings for presentation in the Settings window
  /// </summary>
  public class SettingsWrapper : System.ComponentModel.INotifyPropertyChanged
  {
    #region internal members
    private string _name = String.Empty;
    /// <summary>
    /// Holds whatever object the settings returned, then the string the bound text box writes after
    /// an edit.
    /// </summary>
    private object _value;
    #endregion internal members

    #region Constructors
    public SettingsWrapper(string name, object value)
    {
      // Assigned through the properties, so notifications fire during construction, before any
      // listener can be attached.
      this.Name = name;
      this.Value = value;
    }
    #endregion
    #region public data
    // Under use dispallay data members
    public string Name
    {
      get { return this._name; }
      set {
        if (this._name == value)
        {
          return;
        }
        this._name = value;
        RaisePropertyChanged("Name");
      }
    }

    public object Value
    {
      get { return this._value;}
      set {
        // Compares object references, so assigning an equal but separate string still stores it
        // and raises the notification.
        if (this._value == value)
        {
          return;
        }
        this._value = value;
        RaisePropertyChanged("Value");
      }
    }
    #endregion public data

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
