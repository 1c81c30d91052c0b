/*
 * Dialog for choosing a tag type header and a three-character hexadecimal ID. The combo box lists
 * PCHeaderDictionary pairs, showing the tag model and storing its header string in SelectedKey.
 * The ID box sends each edit to UID through TextChanged for validation. Given an existing EPC, the
 * constructor preselects its header, and Set closes with a true result whenever SelectedKey is
 * non-empty.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

using ValbeVia.Logging;
using ValbeVia.Wrappers;

namespace ValbeVia
{
  /// <summary>
  /// WriteEPCWindow.xaml in Windows folder
  /// </summary>
  public partial class WriteEPCWindow : Window, INotifyPropertyChanged
  {
    #region Fields
    private string OldEPC = "";
    /// <summary>
    /// Not a key of PCHeaderDictionary, so the combo box starts with nothing selected unless the
    /// constructor finds a header.
    /// </summary>
    private string _selectedKey = "Please Select";
    private string _uid = "000";
    private ILogger _logger = LogManager.GetCurrentLogger();
    #endregion Fields

    #region Constructors
    public WriteEPCWindow()
    {
      InitializeComponent();
      this.DataContext = this;
      // The list copies the dictionary pairs; Key is the header string and Value the model,
      // matching the combo box SelectedValuePath and DisplayMemberPath.
      EPCOptionList = new List<KeyValuePair<string, ProgramConstants.PrivevelTagType>>(ProgramConstants.PCHeaderDictionary);
    }

    public WriteEPCWindow(string oldEPC)
    {
      InitializeComponent();
      this.DataContext = this;
      OldEPC = oldEPC;
      EPCOptionList = new List<KeyValuePair<string, ProgramConstants.PrivevelTagType>>(ProgramConstants.PCHeaderDictionary);
      if (TagInfoWrapper.EPCContainsPCHeader(OldEPC))
      {
        // The model read from the old EPC is turned back into its header string, which selects the
        // matching combo box entry.
        SelectedKey = ProgramConstants.PCInvertedHeaderDictionary[TagInfoWrapper.GetTagTypeFromEPC(OldEPC)];
      }
    }
    #endregion Constructors

    #region Properties

    public List<KeyValuePair<string, ProgramConstants.PrivevelTagType>> EPCOptionList { get; }

    public string SelectedKey
    {
      get { return _selectedKey; }
      set { _selectedKey = value; RaisePropertyChanged("SelectedKey"); }
    }
    
    public string UID
    {
      get
      {
        return _uid;
      }
      set
      {
        if (ValidateUIDValue(value))
        {
          _uid = value;
          RaisePropertyChanged("UID");
        }
        else
        {
          // No notification is raised, so the box keeps the typed text while UID reads "000";
          // typing "1", "1A", "1A2" gives "000", "000", then "1A2".
          _uid = "000";
        }
      }
    }
    #endregion Properties
    #region Methods
    private bool ValidateUIDValue(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        return false;
      }
      if (value.Length != 3)
      {
        return false;
      }
      // With the length fixed at three, the pattern requires every character to be a hex digit:
      // "1aF" passes, "12G" fails.
      return Regex.IsMatch(value, "\\A\\b[0-9A-Fa-f]+\\b\\Z");
    }

    /// <summary>
    /// set the epc with a privacy conscious uid which will be parsed when the epc is written.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_Set_Click(object sender, RoutedEventArgs e)
    {
      _logger.Event("EventType=ButtonPress, Name={0}", ((System.Windows.Controls.Button)sender).Name);
      if (ProgramConstants.PCHeaderDictionary.ContainsKey(this.SelectedKey ?? string.Empty))
      {
        this.DialogResult = true;
      }
      else
      {
        this.DialogResult = false;
      }
      this.Close();
    }

    private void Button_Cancel_Click(object sender, RoutedEventArgs e)
    {
      _logger.Event("EventType=ButtonPress, Name={0}", ((System.Windows.Controls.Button)sender).Name);
      this.DialogResult = false;
      this.Close();
    }

    private void WriteEPCWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      _logger.Event("EventType=CloseDialog, Name={0}", this.Name);
    }

    private void tb_UID_TextChanged(object sender, TextChangedEventArgs e)
    {
      UID = ((TextBox)sender).Text;
    }
    #endregion Methods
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
