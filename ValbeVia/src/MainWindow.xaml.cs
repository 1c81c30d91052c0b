/*
 * Runs the main window and passes each user action to one of three reader back ends, picked by
 * App.SelectedCommType: the Symbol RFID3 API, the Impinj Octane SDK, or the LLRP manager
 * singleton. The window is its own binding source, and its properties drive the button states, the
 * tag list, the memory grid and the message log. Connecting, inventory, flag writes, interval
 * writes and memory reads each go through a dispatcher method that switches on the comm type, so a
 * new operation needs a branch for every back end. Reader callbacks arrive on worker threads. They
 * merge tag reads into a Hashtable of ListViewItem rows and then change the bound UITagInfoList
 * through the Dispatcher. A timer stops and restarts any running inventory at a fixed interval.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Timers;

using ListViewItem = System.Windows.Forms.ListViewItem;

using Symbol.RFID3;

using static ValbeVia.ProgramConstants;
using ValbeVia.EventArguments;
using ValbeVia.Logging;
using ValbeVia.TagMemory;
using ValbeVia.Xml;
using ValbeVia.Wrappers;

using Impinj.OctaneSdk;

using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.Impinj;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace ValbeVia
{
    /// <summary>
    /// Main Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Elapses on a thread-pool thread, not the UI thread. Its handler stops the timer during
        /// the stop, pause and restart, so ticks never overlap with that five-second sequence.
        /// </summary>
        private System.Timers.Timer InventoryTimeoutResetTimer;

        private string _commsToUse = "";

        /// <summary>
        /// Stays true until the first Activated event has shown the settings dialog.
        /// CloseConnection also reads it and calls StopInventory while it is set, even if no
        /// inventory has started.
        /// </summary>
        private bool FirstActivation = true;

        /// <summary>
        /// Holds one row per seen tag. On the RFID3 path the key is EPC plus memory bank plus
        /// offset; on the Octane path it is the EPC alone. Each value is a WinForms ListViewItem
        /// with sub-items 0 EPC, 1 "None", 2 antenna, 3 seen count, 4 peak RSSI, 5 phase or
        /// placeholder, 6 PC bits in hex, 7 memory data, 8 bank name, 9 offset. Reader threads
        /// reach it under SyncRoot.
        /// </summary>
        private Hashtable m_InternalTagInfoList;

        /// <summary>
        /// Running total of TagSeenCount across all reads on the RFID3 and Octane paths. On those
        /// paths it is reset only by the Clear List button.
        /// </summary>
        private uint m_TagTotalCount;

        /// <summary>
        /// EPC of the tag the next write targets. The row button handlers set it, and the RFID3
        /// write worker reads it and skips the write when it is empty.
        /// </summary>
        internal string m_SelectedTagID = "";

        /// <summary>
        /// The RFID3 write loop counts from 0 through this value inclusive, so 5 allows six
        /// WriteWait attempts before the last exception is rethrown.
        /// </summary>
        private int writeRetryCount = 5;

        /// <summary>
        /// WPF needs the UI thread in a single-threaded apartment, which STAThread gives this entry
        /// point.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Counts the processes that share this process's name. A count above one means another
            // copy is already running, so this one exits before building the App.
            string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;

            if (System.Diagnostics.Process.GetProcessesByName(processName).Length > 1)
            {
                MessageBox.Show(processName + " already running");
                return;
            }

            // The App is built and started by hand here. Run blocks until the application shuts
            // down.
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }

        public MainWindow()
        {
            InitializeComponent();

            // Every binding in the XAML (button text, enable flags, tag list, status text)
            // resolves against this window's own properties. The names passed to
            // RaisePropertyChanged must therefore match those binding paths exactly.
            DataContext = this;

            _logger.Event("EventType=ApplicationStarted");

            // Initialize runs after DataContext is set, so the property setters it calls already
            // notify the bound controls.
            Initialize();
        }

        #region Logger

        private ILogger _logger = LogManager.GetCurrentLogger();

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property names are passed as plain strings, so a misspelled name leaves the bound
        /// control stale without any error.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region PROPERTIES

        public string WindowTitleName
        {
            get
            {
                return "Privevel Tag Evaluator " + ValbeVia.Properties.Resources.VersionNumber;
            }
        }

        #region TextBox

        private string _readerAddress;
        public string ReaderAddress {
            get
            {
                return _readerAddress;
            }
            set
            {
                // This setter and the similar ones below return early on an unchanged value, so no
                // redundant PropertyChanged is raised. The address box pushes a new value on every
                // keystroke.
                if (_readerAddress == value)
                {
                    return;
                }

                _readerAddress = value;
                RaisePropertyChanged("ReaderAddress");
            }
        }
        #endregion


        #region Button
        public bool EnableOpenClose
        {
            get
            {
                return _enableOpenClose;
            }
            set
            {
                if (_enableOpenClose == value)
                {
                    return;
                }

                _enableOpenClose = value;
                RaisePropertyChanged("EnableOpenClose");
            }
        }

        /// <summary>
        /// True while any of the three back ends reports a connection. The enable getters below AND
        /// their stored flag with this, so while no reader is connected, Configure, Read and Stop
        /// stay greyed out whatever their stored flags say.
        /// </summary>
        public bool TCPConnected
        {
            get
            {
                return (Motorola_IsConnected || Impinj_IsConnected || LLRP_Is_Connected);
            }
        }

        private bool _enableOpenClose = false;

        /// <summary>
        /// The getter combines the stored flag with TCPConnected, but PropertyChanged is raised
        /// only from the setter. A change in connection state alone therefore does not refresh the
        /// button until this flag is set again.
        /// </summary>
        public bool EnableConfigButton
        {
            get
            {
                return _enableConfigButton && TCPConnected;
            }
            set
            {
                if (_enableConfigButton == value)
                {
                    return;
                }

                _enableConfigButton = value;
                RaisePropertyChanged("EnableConfigButton");
            }
        }

        private bool _enableConfigButton = false;



        /// <summary>
        /// Computed from the list count and has no setter. Code that adds to or clears
        /// UITagInfoList must raise PropertyChanged for this name itself.
        /// </summary>
        public bool EnableClearButton
        {
            get
            {
                return UITagInfoList.Count > 0;
            }
        }

        #region Checkbox

        private bool _showOnlyPrivevelTags = false;

        /// <summary>
        /// Bound to the check box. While it is true, the row template collapses every row whose
        /// TagType is UNKNOWN; the list itself is never filtered.
        /// </summary>
        public bool ShowOnlyPrivevelTags
        {
            get
            {
                return _showOnlyPrivevelTags;
            }
            set
            {
                if (_showOnlyPrivevelTags == value)
                {
                    return;
                }

                _showOnlyPrivevelTags = value;
                RaisePropertyChanged("ShowOnlyPrivevelTags");
            }
        }
        #endregion


        #region Inventory Buttons

        private bool _isReadingTags = false;
        /// <summary>
        /// Records whether an inventory is running. The timer, the flag and interval handlers,
        /// ReadSpecificTag and CloseConnection check it to decide whether to stop the inventory
        /// first.
        /// </summary>
        public bool IsReadingTags
        {
            get
            {
                return _isReadingTags;
            }
            set
            {
                if (_isReadingTags == value)
                {
                    return;
                }

                _isReadingTags = value;
                RaisePropertyChanged("IsReadingTags");
            }
        }

        private bool _enableReadButton;

        public bool EnableReadButton
        {
            get
            {
                return _enableReadButton && TCPConnected;
            }
            set
            {
                if (_enableReadButton == value)
                {
                    return;
                }

                // Stores the value ANDed with TCPConnected, so setting true while disconnected
                // stores false. For example, StopInventory after a dropped connection leaves Read
                // disabled.
                _enableReadButton = value && TCPConnected;
                RaisePropertyChanged("EnableReadButton");
            }
        }

        private bool _enableStopButton;

        public bool EnableStopButton
        {
            get
            {
                return _enableStopButton && TCPConnected;
            }
            set
            {
                if (_enableStopButton == value)
                {
                    return;
                }

                _enableStopButton = value && TCPConnected;
                RaisePropertyChanged("EnableStopButton");
            }
        }
        #endregion
        #endregion

        #region Hyperlink

        private bool _connectToLLRP = false;

        private string _OpenCloseButtonText;

        private const string OpenText = "Open";

        private const string CloseText = "Close";

        /// <summary>
        /// Also serves as state: the open/close click handler compares the button's content with
        /// OpenText to decide whether to connect or disconnect. These texts must stay in step with
        /// the handlers that set them.
        /// </summary>
        public string OpenCloseButtonText
        {
            get
            {
                return _OpenCloseButtonText;
            }
            set
            {
                if (_OpenCloseButtonText == value)
                {
                    return;
                }

                _OpenCloseButtonText = value;
                RaisePropertyChanged("OpenCloseButtonText");
            }
        }
        #endregion

        #region Statusbar

        private string _statusBarTcpStatusText = "TCP Status: Closed";

        private string _statusBarMessageText = string.Empty;

        public string TcpStatusText
        {
            get
            {
                return _statusBarTcpStatusText;
            }
            set
            {
                if (_statusBarTcpStatusText == value)
                {
                    return;
                }

                _statusBarTcpStatusText = value;
                RaisePropertyChanged("TcpStatusText");
            }
        }

        /// <summary>
        /// Holds the whole message log. AppendMessageToStatusBox rebuilds it by concatenation, and
        /// the read-only text box binds to it one way.
        /// </summary>
        public string StatusMessageText
        {
            get
            {
                return _statusBarMessageText;
            }

            set
            {
                if (_statusBarMessageText == value)
                {
                    return;
                }

                _statusBarMessageText = value;
                RaisePropertyChanged("StatusMessageText");
            }
        }

        /// <summary>
        /// Scrolls to the newest message after each change unless the box has focus, so a user
        /// scrolling back through older lines is not pulled to the end.
        /// </summary>
        private void StatusMessageTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            System.Windows.Controls.TextBox statusBox = (System.Windows.Controls.TextBox)sender;

            if (!statusBox.IsFocused)
            {
                statusBox.ScrollToEnd();
            }
        }
        #endregion

        #region Tag List

        /// <summary>
        /// Set when the Erase button starts a flag write. The LLRP write handler checks it to
        /// follow the erase with a start-time write, then clears it.
        /// </summary>
        private bool _isErasingMemory = false;

        /// <summary>
        /// Rows shown in the tag list, changed on the UI thread. Updates replace the row at an
        /// index with a new TagInfoWrapper rather than editing the old one.
        /// </summary>
        private ObservableCollection<TagInfoWrapper> _tagInfoList = new ObservableCollection<TagInfoWrapper>();

        /// <summary>
        /// Decoded memory of the last tag read. The data grid generates its columns from
        /// TagMemoryWrapper, and the collection is always replaced as a whole, never edited.
        /// </summary>
        private ObservableCollection<TagMemoryWrapper> _tagMemoryList;

        private string _tagMemoryEpc = string.Empty;

        public ObservableCollection<TagInfoWrapper> UITagInfoList
        {
            get
            {
                return _tagInfoList;
            }
            set
            {
                if (_tagInfoList == value)
                {
                    return;
                }

                _tagInfoList = value;
                RaisePropertyChanged("UITagInfoList");
            }
        }

        public ObservableCollection<TagMemoryWrapper> TagMemoryList
        {
            get
            {
                return _tagMemoryList;
            }
            set
            {
                if (_tagMemoryList == value)
                {
                    return;
                }

                _tagMemoryList = value;
                RaisePropertyChanged("TagMemoryList");
            }
        }

        public string TagMemoryEpc
        {
            get
            {
                return _tagMemoryEpc;
            }
            set
            {
                if (_tagMemoryEpc == value)
                {
                    return;
                }

                _tagMemoryEpc = value;
                RaisePropertyChanged("TagMemoryEpc");
            }
        }
        #endregion

        #endregion

        #region Initialization

        /// <summary>
        /// Loads DeviceComms.xml into App._deviceComms and fills App.devices with each DeviceType
        /// for the settings dialog. On failure App.devices stays unset, a message is shown and
        /// start-up continues.
        /// </summary>
        private void Initialize()
        {
            if (GetDevicesListFromXML())
            {
                App.devices = new ObservableCollection<string>();

                foreach (Device device in App._deviceComms.Device)
                {
                    App.devices.Add(device.DeviceType);
                }
            }
            else
            {
                MessageBox.Show("The Program is corrupt. Please contact Privevel. Error# 14290851");
            }

            // LLRP is the starting back end whatever the device list holds. The settings dialog
            // may change App.SelectedCommType later.
            App.SelectedCommType = App.CommTypes.LLRP;
            ReaderAddress = ValbeVia.Properties.Settings.Default.ReaderIP;

            // All reader buttons start disabled. The first Activated event enables Open only after
            // the settings dialog closes.
            EnableOpenClose = false;
            EnableConfigButton = false;
            EnableReadButton = false;
            EnableStopButton = false;
            IsReadingTags = false;
            OpenCloseButtonText = OpenText;

            // These subscriptions feed the LLRP manager's results into this window.
            // MainWindowView_Closing removes them in the same form; delegate equality compares
            // target and method, so the new delegates there match these.
            LLRP.LlrpManager.Instance.ReaderEventNotification += new delegateReaderEventNotification(HandleReaderEventNotification);
            LLRP.LlrpManager.Instance.TagInventoryUpdateEvent += HandleTagInventoryUpdatedEvent;
            LLRP.LlrpManager.Instance.TagMemoryReadEvent += HandleTagMemoryReadEvent;
            LLRP.LlrpManager.Instance.TagMemoryWriteEvent += HandleTagMemoryWriteEvent;

            // Only the read delegate is created. The RFID3 read and status events call the handler
            // methods directly.
            Motorola_UpdateReadHandler = new MotorolaUpdateRead(Motorola_UpdateRead);
            Motorola_IsConnected = false;

            // The state shared by the RFID3 and Octane back ends must exist before any connection
            // opens, because reader callbacks use it at once.
            m_InternalTagInfoList = new Hashtable();
            m_AccessOpResult = new AccessOperationResult();
            m_TagTotalCount = 0;

            // Default RFID3 write parameters. Motorola_SetTagFlags and Motorola_SetInterval
            // overwrite offset, length and data before each write.
            m_WriteParams = new Symbol.RFID3.TagAccess.WriteAccessParams();
            m_WriteParams.MemoryBank = MEMORY_BANK.MEMORY_BANK_USER;
            m_WriteParams.AccessPassword = 0;
            m_WriteParams.ByteOffset = 0;
            m_WriteParams.WriteDataLength = 0;

            // Each back end has one BackgroundWorker that both connects and disconnects, chosen by
            // the string argument. RunWorkerAsync throws if that worker is still busy, so an open
            // and a close on the same back end must not overlap.
            Motorola_Async_OpenCloseConnection = new BackgroundWorker();
            Motorola_Async_OpenCloseConnection.WorkerReportsProgress = true;
            Motorola_Async_OpenCloseConnection.DoWork += new DoWorkEventHandler(Motorola_Async_OpenCloseConnection_DoWork);
            Motorola_Async_OpenCloseConnection.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Motorola_Async_OpenCloseConnection_Completed);

            Motorola_Async_WriteFlagsToTag = new BackgroundWorker();
            Motorola_Async_WriteFlagsToTag.WorkerReportsProgress = true;
            Motorola_Async_WriteFlagsToTag.DoWork += new DoWorkEventHandler(Motorola_Async_WriteFlagsToTag_DoWork);
            Motorola_Async_WriteFlagsToTag.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Motorola_Async_WriteFlagsToTag_Completed);

            Impinj_Async_OpenCloseConnection = new BackgroundWorker();
            Impinj_Async_OpenCloseConnection.WorkerReportsProgress = true;
            Impinj_Async_OpenCloseConnection.DoWork += new DoWorkEventHandler(Impinj_Async_OpenCloseConnection_DoWork);
            Impinj_Async_OpenCloseConnection.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Impinj_Async_OpenCloseConnection_Completed);

            // restart a running inventory every three minutes
            InventoryTimeoutResetTimer = new System.Timers.Timer(180000);
            InventoryTimeoutResetTimer.Elapsed += OnInventoryTimeoutResetTimerTick;
            InventoryTimeoutResetTimer.AutoReset = true;
            // Runs from start-up. Ticks that arrive while no inventory is running only stop and
            // restart the timer.
            InventoryTimeoutResetTimer.Enabled = true;
        }

        /// <summary>
        /// Declared async void to match the timer event's signature. All UI work goes through
        /// Dispatcher.Invoke, because this runs off the UI thread.
        /// </summary>
        private async void OnInventoryTimeoutResetTimerTick(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer first keeps a new tick from arriving during the stop, wait and
            // restart that follow.
            InventoryTimeoutResetTimer.Stop();

            if (IsReadingTags)
            {
                // The wait cursor stays on through the stop and the pause. It is cleared just
                // before ReadInventory starts a fresh inventory.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    StopInventory();
                });

                // Waits five seconds on a pool thread between the stop and the restart, which
                // leaves the UI thread free meanwhile.
                await Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(5000);
                });

                Application.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = null;
                    ReadInventory();
                });
            }

            // Restarted even when no inventory was running, so the check repeats every interval
            // for the life of the window.
            InventoryTimeoutResetTimer.Start();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs once, on the first activation. The settings dialog is shown with NoCancel set, and
        /// Open is enabled only after the dialog closes, so no connection can start before settings
        /// are chosen.
        /// </summary>
        private void MainWindowView_Activated(object sender, System.EventArgs e)
        {
            if (FirstActivation)
            {
                EnableOpenClose = false;
                ShowSettingsDialog(true);
                EnableOpenClose = true;
            }
        }

        /// <summary>
        /// Uses two separate try blocks, so a failure during the LLRP shutdown still lets the RFID3
        /// or Octane connection close.
        /// </summary>
        private void MainWindowView_Closing(object sender, CancelEventArgs e)
        {
            _logger.Event("WindowClosed");

            try
            {
                // making sure we unsubscribe from the event
                LLRP.LlrpManager.Instance.ReaderEventNotification -= new delegateReaderEventNotification(HandleReaderEventNotification);
                LLRP.LlrpManager.Instance.TagInventoryUpdateEvent -= HandleTagInventoryUpdatedEvent;
                LLRP.LlrpManager.Instance.TagMemoryReadEvent -= HandleTagMemoryReadEvent;
                LLRP.LlrpManager.Instance.TagMemoryWriteEvent -= HandleTagMemoryWriteEvent;

                // close the connection 
                if (LLRP.LlrpManager.Instance.IsConnected)
                {
                    LLRP.LlrpManager.Instance.ReaderTimeoutMsecs = 1000; // For fast shutdown
                    LLRP.LlrpManager.Instance.StopRoSpec(null, LLRP.LlrpManager.RoSpecOperation.All);
                    LLRP.LlrpManager.Instance.CloseReaderConnection(LLRP_CloseConnection_Callback);
                }

                LLRP.LlrpManager.Instance.ShutDown();
                LogManager.Instance.ShutDown();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
            }
            
            try
            {
                // TCPConnected covers all three back ends, so this closes whichever RFID3 or
                // Octane connection is still open.
                if (TCPConnected)
                {
                    CloseConnection();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
            }

        }

        /// <summary>
        /// Dispatches on the x:Name of the clicked item. Renaming a menu item in the XAML needs a
        /// matching change to these case labels.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            _logger.Event("EventType=" + ((System.Windows.Controls.MenuItem)sender).Name);

            switch (((System.Windows.Controls.MenuItem)sender).Name)
            {
                case "MenuItem_About":
                    AboutWindow about = new AboutWindow();
                    about.Owner = App.Current.MainWindow;
                    about.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    about.ShowDialog();
                    break;

                case "MenuItem_Settings":
                    ShowSettingsDialog();
                    break;

                case "MenuItem_Exit":
                    Close();
                    break;

                default:
                    break;
            }
        }


        /// <summary>
        /// Runs the connect or disconnect on a pool task so the UI stays responsive. Open stays
        /// disabled until a back-end callback or worker completion re-enables it.
        /// </summary>
        private void Button_Open_Close_Connection_Click(object sender, RoutedEventArgs e)
        {
            _logger.Event("EventType=" + ((System.Windows.Controls.Button)sender).Name);

            // The content is read here on the UI thread, before the task starts, because the pool
            // thread cannot read the button.
            string btnstring = (string)((System.Windows.Controls.Button)sender).Content;

            EnableOpenClose = false;
            Task.Factory.StartNew(() =>
            {
                if (btnstring == OpenText)
                {
                    OpenConnection();
                }
                else
                {
                    CloseConnection();
                }
            });
        }



        /// <summary>
        /// Stops any inventory, then shows the active back end's configuration dialog modally. The
        /// dialog's ReturnMessage, such as Saved, is appended to the log.
        /// </summary>
        private void Button_ConfigureReader_Click(object sender, RoutedEventArgs e)
        {
            _logger.Event("EventType=" + ((System.Windows.Controls.Button)sender).Name);

            // Called even when no inventory is running. On the LLRP path this sends a stop for all
            // ROSpecs.
            StopInventory();
            EnableOpenClose = false;
            AppendMessageToStatusBox("Configuring Reader");

            string returnMessage;

            switch (App.SelectedCommType)
            {
                case App.CommTypes.Motorola:
                    returnMessage = Motorola_ConfigureReaderDialog();
                    break;

                case App.CommTypes.Impinj:
                    returnMessage = Impinj_ConfigureReaderDialog();
                    break;

                case App.CommTypes.LLRP:
                default:
                    returnMessage = LLRP_ConfigureReaderDialog();
                    break;
            }

            AppendMessageToStatusBox("Configure Reader " + returnMessage);

            EnableOpenClose = true;
        }


        private void Button_Read_Inventory_Click(object sender, RoutedEventArgs e)
        {
            _logger.Event("EventType=" + ((System.Windows.Controls.Button)sender).Name);

            ReadInventory();
        }

        private void Button_Stop_Inventory_Click(object sender, RoutedEventArgs e)
        {
            _logger.Event("EventType=" + ((System.Windows.Controls.Button)sender).Name);

            StopInventory();
        }

        /// <summary>
        /// On the LLRP path the manager clears its tag list and the bound list is cleared. On the
        /// other back ends this clears the local Hashtable, the seen total and the bound list.
        /// </summary>
        private void Button_ClearTagList_Click(object sender, RoutedEventArgs e)
        {
            _logger.Event("EventType=" + ((System.Windows.Controls.Button)sender).Name);

            switch (App.SelectedCommType)
            {
                case App.CommTypes.LLRP:
                    LLRP.LlrpManager.Instance.ClearTags();
                    _tagInfoList?.Clear();
                    break;

                default:
                    m_InternalTagInfoList.Clear();
                    m_TagTotalCount = 0;
                    _tagInfoList?.Clear();
                    break;
            }

            // EnableClearButton is computed from the list count, so it has to be notified by hand
            // after clearing.
            RaisePropertyChanged("EnableClearButton");
        }

        /// <summary>
        /// A ContextMenu is not part of the window's visual tree, so the row is found by walking
        /// from the MenuItem to its ContextMenu, then to PlacementTarget. That is the EPC
        /// TextBlock, whose DataContext is the row's TagInfoWrapper.
        /// </summary>
        private void Button_Copy_Click(object sender, RoutedEventArgs e)
        {
            TagInfoWrapper row = ((System.Windows.Controls.TextBlock)((System.Windows.Controls.ContextMenu)((System.Windows.Controls.MenuItem)sender).Parent).PlacementTarget).DataContext as TagInfoWrapper;

            System.Windows.Clipboard.SetText(row.Epc);
        }
        
        /// <summary>
        /// Uses the same walk as Button_Copy_Click. Only the Octane back end actually writes the
        /// EPC.
        /// </summary>
        private void Button_Write_EPC_Click(object sender, RoutedEventArgs e)
        {
            TagInfoWrapper tagInfo = ((System.Windows.Controls.TextBlock)((System.Windows.Controls.ContextMenu)((System.Windows.Controls.MenuItem)sender).Parent).PlacementTarget).DataContext as TagInfoWrapper;

            _logger.Event("EventType=EPC Change Attempt, EPC:" + tagInfo.Epc);

            ShowWriteEPCWindow( tagInfo);
        }



        /// <summary>
        /// Shows decoded tag memory in the lower grid. On LLRP the manager reads the tag and
        /// HandleTagMemoryReadEvent fills the grid later. On the other back ends, the user memory
        /// captured during inventory is decoded straight away.
        /// </summary>
        private void Button_ReadMemory_Click(object sender, RoutedEventArgs e)
        {
            //Read new tag data
            TagInfoWrapper tagInfo = ((System.Windows.Controls.Button)sender).DataContext as TagInfoWrapper;

            _logger.Event("EventType=" + ((System.Windows.Controls.Button)sender).Name + ", EPC:" + tagInfo.Epc);

            if (tagInfo == null)
            {
                return;
            }
            AppendMessageToStatusBox(string.Format("Translating Last Read {0} {1} memory",tagInfo.TagType, tagInfo.Epc));
            //READ ON THE TAG
            switch (App.SelectedCommType)
            {
                case App.CommTypes.LLRP:

                    // stop inventory only if running 
                    if (IsReadingTags)
                    {
                        StopInventory();
                    }

                    EnableOpenClose = false;

                    // Offset and count of zero are passed to the manager. Its callback re-enables
                    // Open, and the decoded memory arrives through TagMemoryReadEvent.
                    LLRP.LlrpManager.Instance.ReadTagMemory(tagInfo.Epc, tagInfo.TagType, 0, 0, LLRP_Command_Callback);
                    break;

                default:

                    List<ushort> unsignedShortData = new List<ushort>();

                    //This may not be valid... you should re-read the tag, but will depend on their design.
                    if (tagInfo.TagType == ProgramConstants.PrivevelTagType.PCT200)
                    {
                        // PCT200 tags are re-read for 80 words of user memory. Only the RFID3 back
                        // end returns data here; the others show a message and return an empty
                        // string.
                        tagInfo.Data = ReadSpecificTag(tagInfo.Epc, (int)PrivevelTagTypeReadCounts.PCT200);
                    }

                    // Strips the spaces and takes four hex digits per 16-bit word. A trailing
                    // group shorter than four digits is parsed as it stands, so "0102 0A0B 7"
                    // gives 0x0102, 0x0A0B and 0x0007.
                    string hexData = tagInfo.Data.Replace(" ", "");
                    for (int i = 0; i < hexData.Length; i += 4)
                    {
                        int curLength = 4;

                        if ((i + curLength) > hexData.Length)
                        {
                            curLength = (hexData.Length - i);
                        }

                        // Parsing hex into Int16 reads 8000 through FFFF as negative
                        // two's-complement values. The casts through char restore the unsigned
                        // word, so FFFF becomes 0xFFFF.
                        char value = (char)Int16.Parse(hexData.Substring(i, curLength), NumberStyles.AllowHexSpecifier);
                        unsignedShortData.Add((ushort)value);
                    }

                    ITagMemory tagMemory = null;

                    // Picks the memory decoder by tag type. An unknown type returns after the
                    // Translating message and leaves the grid unchanged.
                    switch (tagInfo.TagType)
                    {
                        case ProgramConstants.PrivevelTagType.PCT100:
                            tagMemory = new PCT100Memory();
                            break;


                        case ProgramConstants.PrivevelTagType.PCT200:
                            tagMemory = new PCT200Memory();
                            break;

                        case ProgramConstants.PrivevelTagType.PCT300:
                            tagMemory = new PCT300Memory();
                            break;

                        case ProgramConstants.PrivevelTagType.PCT1837:
                            tagMemory = new PCT1837Memory();
                            break;

                        case ProgramConstants.PrivevelTagType.PCTOLD100:
                            tagMemory = new PCTOLD100Memory();
                            break;

                        default:

                            return;
                    }

                    // InitializeData decodes the word list. The grid is then bound to a fresh copy
                    // of the decoder's TagMemoryList, and the header shows the EPC.
                    tagMemory.InitializeData(unsignedShortData);

                    AppendMessageToStatusBox("Translated Successfully");

                    TagMemoryEpc = "EPC: " + tagInfo.Epc;
                    TagMemoryList = new ObservableCollection<TagMemoryWrapper>(tagMemory.TagMemoryList);
                    break;
            }            
        }

        /// <summary>
        /// Shared handler for the Locate, Start, Erase and Clear row buttons. The action is chosen
        /// from the button's Content text, so changing a label in the XAML changes which flags are
        /// written.
        /// </summary>
        private void Button_SetFlags_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button button = (System.Windows.Controls.Button)sender;
            TagInfoWrapper tagInfo = button.DataContext as TagInfoWrapper;
            
            _logger.Event(string.Format("EventType=FlagsButtonPressed({0}), EPC:{1}",button.Content, tagInfo.Epc));
                        
            if (tagInfo != null)
            {
                m_SelectedTagID = tagInfo.Epc;
            }
            else
            {
                return;
            }

            //READ ON THE TAG
            if (IsReadingTags)
            {
                // Inventory is stopped before any write so that the reader can run the access
                // operation. Further down it is restarted only for some actions.
                StopInventory();

            }

            // Reset first, so a leftover Erase state cannot trigger a start-time write after a
            // different action.
            _isErasingMemory = false;

            ProgramConstants.WriteFlagActions actions;

            switch ((string)button.Content)
            {
                case "Locate":
                    AppendMessageToStatusBox(string.Format("Locating {0} {1}",tagInfo.TagType, tagInfo.Epc));
                    actions = ProgramConstants.WriteFlagActions.SetLocateFlag;
                    break;

                case "Start":
                    AppendMessageToStatusBox("Starting " + tagInfo.Epc + " sensors");
                    actions = ProgramConstants.WriteFlagActions.SetStartFlag;
                    break;

                case "Erase":
                    _isErasingMemory = true;
                    AppendMessageToStatusBox("Erasing " + tagInfo.Epc + " memory");
                    actions = ProgramConstants.WriteFlagActions.SetEraseMemoryFlag;
                    break;

                case "Update":
                    AppendMessageToStatusBox("Udating " + tagInfo.Epc + " averages");
                    actions = ProgramConstants.WriteFlagActions.SetUpdateAveragesFlag;
                    break;

                case "Clear":
                    AppendMessageToStatusBox(string.Format("Clearing {0} {1} flag",tagInfo.TagType, tagInfo.Epc));
                    actions = ProgramConstants.WriteFlagActions.ClearAllFlags;
                    break;

                default:
                    actions = ProgramConstants.WriteFlagActions.None;
                    break;
            }
            
            // SetTagFlag maps the action to the flag byte for the tag's type and passes it to the
            // active back end. The one-second sleep that follows blocks the UI thread for that
            // second.
            if (actions != ProgramConstants.WriteFlagActions.None)
            {
                SetTagFlag(tagInfo, actions);

                // give the tag a second to respond
                System.Threading.Thread.Sleep(1000);
            }

            // Always read in inventory for locate, clear or none actions
            if (actions == ProgramConstants.WriteFlagActions.SetLocateFlag ||
                actions == ProgramConstants.WriteFlagActions.ClearAllFlags ||
                actions == ProgramConstants.WriteFlagActions.None)
            {
                // Start and Erase leave the inventory stopped, so after those actions the user
                // presses Read to resume.
                ReadInventory();
            }
        }

        /// <summary>
        /// Opens the interval dialog for the clicked row. The write happens only if the dialog
        /// saves a changed value.
        /// </summary>
        private void Button_SetSensorInterval_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button button = (System.Windows.Controls.Button)sender;
            TagInfoWrapper tagInfo = button.DataContext as TagInfoWrapper;
            
            _logger.Event("EventType=ButtonPress, Name=" + button.Name);

            ShowSetIntervalWindow(tagInfo);
        }

        #endregion
        
        #region Functions

        /// <summary>
        /// Stops inventory and shows SetIntervalWindow seeded with the current interval. It writes
        /// through SetInterval only when the dialog returns true and IntervalValue differs from the
        /// current value.
        /// </summary>
        private void ShowSetIntervalWindow( TagInfoWrapper tagInfo)
        {
            if (tagInfo != null)
            {
                m_SelectedTagID = tagInfo.Epc;
            }
            else
            {
                return;
            }

            //READ ON THE TAG
            if (IsReadingTags)
            {
                StopInventory();
            }



            SetIntervalWindow window = new SetIntervalWindow(tagInfo.SensorSampleInterval);

            window.Owner = App.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var dialogResult = window.ShowDialog();

            // if hit save and the values are different then write the change
            if (dialogResult == true && tagInfo.SensorSampleInterval != window.IntervalValue)
            {
                EnableOpenClose = false;
                AppendMessageToStatusBox("Setting " + tagInfo.Epc + " Wakeup Duration=" + window.IntervalTime);
                SetInterval(tagInfo, window.IntervalValue);
            }
        }

        /// <summary>
        /// Asks for a blink count and encodes it as two hex digits for the PCT300 flag write. A
        /// cancelled dialog or text that is not an integer yields "00".
        /// </summary>
        private string ShowFindMyTagModeWindow(TagInfoWrapper tagInfo)
        {
            string newValue = "00";

            if (tagInfo != null)
            {
                m_SelectedTagID = tagInfo.Epc;
            }
            else
            {
                return newValue;
            }

            //READ ON THE TAG
            if (IsReadingTags)
            {
                StopInventory();
            }

            SetBlinkCountWindow window = new SetBlinkCountWindow();

            window.Owner = App.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var dialogResult = window.ShowDialog();

            int blinkCount = 0;

            if (dialogResult == true && int.TryParse(window.TagBlinkCount, out blinkCount))
            {
                AppendMessageToStatusBox("Setting " + tagInfo.Epc + " Blinks=" + window.TagBlinkCount);

                // The count is taken modulo 31 and formatted as two uppercase hex digits, so 25
                // gives "19", 40 gives "09" and 31 gives "00".
                int convertedValue = blinkCount % 31;
                newValue = convertedValue.ToString("X2");
            }

            return newValue;
        }

        /// <summary>
        /// Builds the new EPC from the dialog's SelectedKey followed by its UID, joined as hex
        /// text. It is written only when the dialog returns true.
        /// </summary>
        private void ShowWriteEPCWindow( TagInfoWrapper tagInfo)
        {
            if (tagInfo != null)
            {
                m_SelectedTagID = tagInfo.Epc;
            }
            else
            {
                return;
            }

            //READ ON THE TAG
            if (IsReadingTags)
            {
                StopInventory();

            }


            WriteEPCWindow window = new WriteEPCWindow(tagInfo.Epc);

            window.Owner = App.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var dialogResult = window.ShowDialog();

            // if hit save and the values are different then write the change
            if (dialogResult == true)
            {
                EnableOpenClose = false;
                AppendMessageToStatusBox("Setting EPC: " + tagInfo.Epc + " to EPC:" + window.SelectedKey);
                WriteEPC(tagInfo, window.SelectedKey + window.UID);
            }
        }

        /// <summary>
        /// Closes any open connection first, because the new settings may change the back end or
        /// the address. NoCancel is set only for the dialog shown on the first activation.
        /// </summary>
        private void ShowSettingsDialog(bool NoCancel = false)
        {
            //Close the connection since we might open up a new connection with new settings.
            CloseConnection();
            
            StatusMessageText = "";
            // Fallback label used when no device in the list has a CommsType equal to the current
            // comm type's enum name.
            string currentDevice = "Generic LLRP Comms";

            foreach (Device item in App._deviceComms.Device)
            {
                if (item.CommsType.Equals(App.SelectedCommType.ToString()))
                {
                    currentDevice = item.DeviceType;
                    break;
                }
            }

            SettingsWindow settingsWindow = new SettingsWindow(currentDevice, App.devices, NoCancel);
            settingsWindow.Owner = App.Current.MainWindow;
            settingsWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            FirstActivation = false;
            settingsWindow.ShowDialog();

            // Settings are applied only when the dialog marked them as set. The timeout setting is
            // in seconds, so 5 becomes 5000 ms for the LLRP manager.
            if (App.settingsSet)
            {
                ReaderAddress = ValbeVia.Properties.Settings.Default.ReaderIP;
                LogManager.Instance.LogLevel = ValbeVia.Properties.Settings.Default.LogLevel;
                LLRP.LlrpManager.Instance.ReaderTimeoutMsecs = ValbeVia.Properties.Settings.Default.Timeout * 1000;
            }
        }

        /// <summary>
        /// Only requests the connection. Each back end reports the result later through its worker
        /// completion or callback, which sets the button text and enable flags. An exception while
        /// requesting is only logged, and the status text stays at Connecting.
        /// </summary>
        private void OpenConnection()
        {
            AppendMessageToStatusBox("Opening TCP Connection to " + _readerAddress);
            TcpStatusText = "TCP Status: Connecting...";

            try
            {
                switch (App.SelectedCommType)
                {
                    case App.CommTypes.Motorola:
                        Motorola_OpenConnection();
                        break;

                    case App.CommTypes.Impinj:
                        Impinj_OpenConnection();
                        break;

                    case App.CommTypes.LLRP:
                    default:
                        LLRP_OpenConnection();
                        
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Event(ex.Message);
            }
        }

        /// <summary>
        /// Stops inventory if it may be running, then asks the active back end to close. The
        /// back-end completion handlers set the Open text and enable flags afterwards.
        /// </summary>
        private void CloseConnection()
        {
            try
            {
                // FirstActivation is still true while the first settings dialog opens, so that
                // first call stops inventory even though none has started.
                if (IsReadingTags || FirstActivation)
                {
                    StopInventory();
                }

                AppendMessageToStatusBox("Closing TCP Connection");
                TcpStatusText = "TCP Status: Closing...";

                switch (App.SelectedCommType)
                {
                    case App.CommTypes.Motorola:
                        Motorola_CloseConnection();
                        break;

                    case App.CommTypes.Impinj:
                        Impinj_CloseConnection();
                        break;

                    case App.CommTypes.LLRP:
                    default:
                        LLRP_CloseConnection();
                        break;
                }

                // The status shows Closed as soon as the close has been requested; the worker
                // completions and callbacks update the buttons when they finish.
                TcpStatusText = "TCP Status: Closed";

                EnableConfigButton = false;
            }
            catch (Exception ex)
            {
                _logger.Event(ex.Message);
            }
        }

        /// <summary>
        /// Puts the UI into the reading state before starting, so Read is off and Stop is on while
        /// the start request is in flight. A false result from the back end closes the connection.
        /// </summary>
        private void ReadInventory()
        {
            bool result = false;

            EnableOpenClose = false;
            EnableReadButton = false;
            EnableStopButton = true;
            IsReadingTags = true;
                        
            AppendMessageToStatusBox("Starting Inventory...");
        
            switch (App.SelectedCommType)
            {
                case App.CommTypes.Motorola:
                    result = Motorola_ReadInInventory();
                    break;

                case App.CommTypes.Impinj:
                    result = Impinj_ReadInInventory();
                    break;

                case App.CommTypes.LLRP:
                default:
                    result = LLRP_ReadInInventory();
                    break;
            }
                       

            // Open is re-enabled once the start request returns, whatever the result.
            EnableOpenClose = true;

            AppendMessageToStatusBox(result ? "Inventory Started" : "Failed To Start Inventory");

            if (result)
            {
                _logger.Event("EventType=InventoryStarted");
            }
            else
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// IsReadingTags is cleared before the stop call, so a CloseConnection on failure does not
        /// re-enter this method through its IsReadingTags check.
        /// </summary>
        private void StopInventory()
        {
            bool result = false;
            
            EnableOpenClose = false;
            EnableReadButton = true;
            EnableStopButton = false;
            IsReadingTags = false;
                        
            AppendMessageToStatusBox("Stopping Inventory...");
            
            switch (App.SelectedCommType)
            {
                case App.CommTypes.Motorola:
                    result = Motorola_StopInventory();
                    break;

                case App.CommTypes.Impinj:
                    result = Impinj_StopInventory();
                    break;

                case App.CommTypes.LLRP:
                default:
                    result = LLRP_StopInventory();
                    break;
            }

            EnableOpenClose = true;

            AppendMessageToStatusBox(result ? "Inventory Stopped" : "Inventory Failed To Stop");

            if (result)
            {
                _logger.Event("EventType=InventoryStopped");
            }
            else
            {
                CloseConnection();
            }
        }
        
        /// <summary>
        /// Must run on the UI thread, because UITagInfoList is bound. Reader-thread callers reach
        /// it through Dispatcher.BeginInvoke.
        /// </summary>
        private void AddTagToUITagInfoList(TagInfoWrapper tagInfo)
        {
            UITagInfoList.Add(tagInfo);
            RaisePropertyChanged("EnableClearButton");
        }

        /// <summary>
        /// Turns a flag action into the hex flag byte for the tag's type. PCT100 and PCTOLD100 only
        /// know locate ("01") and get "00" for any other action. PCT200 sets one bit per action,
        /// PCT300 asks the user for a blink count, and unknown types get "00".
        /// </summary>
        private void SetTagFlag( TagInfoWrapper tagInfo, WriteFlagActions flags)
        {
            string flagBits;

            switch (tagInfo.TagType)
            {
                case ProgramConstants.PrivevelTagType.PCT100:
                    flagBits = flags == WriteFlagActions.SetLocateFlag ? "01" : "00";
                    break;

                case ProgramConstants.PrivevelTagType.PCTOLD100:
                    flagBits = flags == WriteFlagActions.SetLocateFlag ? "01" : "00";
                    break;

                case ProgramConstants.PrivevelTagType.PCT200:
                    // PCT200 bit values: start 0x01, erase 0x02, locate 0x04, update averages
                    // 0x08. Clear and any other action write 0x00.
                    switch (flags)
                    {
                        case WriteFlagActions.SetLocateFlag:
                            flagBits = "04";
                            break;
                        case WriteFlagActions.SetStartFlag:
                            flagBits = "01";
                            break;
                        case WriteFlagActions.SetEraseMemoryFlag:
                            flagBits = "02";
                            break;
                        case WriteFlagActions.SetUpdateAveragesFlag:
                            flagBits = "08";
                            break;
                        default:
                            flagBits = "00";
                            break;
                    }
                    break;

                case ProgramConstants.PrivevelTagType.PCT300:

                    // For PCT300 the flag byte is the blink count from the dialog, so a cancelled
                    // dialog still writes "00", whatever button was pressed.
                    flagBits = ShowFindMyTagModeWindow(tagInfo);
                    break;

                default:
                    flagBits = "00";
                    break;
            }   
            
            // write out enable and reset flags - fastest method
            switch (App.SelectedCommType)
            {
                case App.CommTypes.Motorola:
                    Motorola_SetTagFlags(tagInfo, flags, flagBits);
                    break;

                case App.CommTypes.Impinj:
                    Impinj_SetTagFlags(tagInfo, flags, flagBits);
                    break;

                case App.CommTypes.LLRP:
                default:
                    LLRP_SetTagFlags(tagInfo, flags, flagBits);
                    break;
            }
        }

        /// <summary>
        /// The RFID3 branch passes only the interval. It writes to the tag in m_SelectedTagID,
        /// which ShowSetIntervalWindow set before calling here.
        /// </summary>
        private void SetInterval(TagInfoWrapper tagInfo, ushort sensorSampleInterval)
        {
            switch (App.SelectedCommType)
            {
                case App.CommTypes.Motorola:

                    Motorola_SetInterval(sensorSampleInterval);
                    break;

                case App.CommTypes.Impinj:
                     Impinj_SetInterval(tagInfo, sensorSampleInterval);
                    break;

                case App.CommTypes.LLRP:
                default:
                                        
                    LLRP_SetInterval(tagInfo, sensorSampleInterval);
                    break;
            }
        }

        /// <summary>
        /// Reads totalWords of user memory from one tag and returns it as a hex string. Inventory
        /// is stopped for the access and restarted afterwards only if it was running on entry.
        /// </summary>
        public string ReadSpecificTag(string epcHex, int totalWords)
        {
            // Captured before StopInventory clears IsReadingTags, so the restart below can tell
            // whether inventory was running on entry.
            bool restartInventory = IsReadingTags;
            
            //READ ON THE TAG
            if (IsReadingTags)
            {
                StopInventory();

            }
            
            _isErasingMemory = false;

            string data = "";
            switch (App.SelectedCommType)
            {
                case App.CommTypes.Motorola:

                    data = Motorola_ReadSpecificTag(epcHex, totalWords);
                    break;

                case App.CommTypes.Impinj:
                    
                    MessageBox.Show("This Feature has not been developed yet for your reader.");
                    break;

                case App.CommTypes.LLRP:
                default:

                    MessageBox.Show("This Feature has not been developed yet for your reader.");
                    break;
            }

            // read in inventory only if it was running before
            if (restartInventory)
            {
                ReadInventory();
            }

            return data;
        }

        /// <summary>
        /// Only the Octane back end writes an EPC. The other two show a message and write nothing.
        /// </summary>
        private void WriteEPC(TagInfoWrapper tagInfo, string EPC)
        {
            switch (App.SelectedCommType)
            {
                case App.CommTypes.Motorola:

                    MessageBox.Show("This Feature has not been developed yet for your reader.");
                    break;

                case App.CommTypes.Impinj:
                    Impinj_WriteEPC(tagInfo, EPC);
                    break;

                case App.CommTypes.LLRP:
                default:

                    MessageBox.Show("This Feature has not been developed yet for your reader.");
                    break;
            }
        }

        /// <summary>
        /// Prefixes each line with the local time as HH:mm:ss and two spaces and ends it with a
        /// newline, so every call adds exactly one line to the log.
        /// </summary>
        private void AppendMessageToStatusBox(string message)
        {
            string localTime = DateTime.Now.ToString("HH:mm:ss");

            StatusMessageText = StatusMessageText + localTime + "  " + message + "\n";
        }

        /// <summary>
        /// Deserializes DeviceComms.xml from the working directory into App._deviceComms. Returns
        /// false when the file has no Device entries, and also on any read or parse failure, which
        /// is logged.
        /// </summary>
        private bool GetDevicesListFromXML()
        {
            try
            {
                string file = "DeviceComms.xml";

                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(DeviceCommsList));
                StreamReader reader = new StreamReader(file);
                App._deviceComms = (DeviceCommsList)serializer.Deserialize(reader);
                reader.Close();

                if (App._deviceComms.Device.Length != 0)
                    return true;
                else
                    return false;

            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Converts hex text to bytes, two digits per byte, after removing spaces, so "01 2C" gives
        /// { 0x01, 0x2C }. Only even indexes start a pair; with an odd number of digits the last
        /// Substring runs past the end and throws.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            hex = hex.Replace(" ", "");
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }


        #endregion

        #region MOTOROLA
        /// <summary>
        /// Result object reused by every RFID3 write. The worker overwrites its fields and hands
        /// this same instance to the completed handler.
        /// </summary>
        internal AccessOperationResult m_AccessOpResult;
        /// <summary>
        /// The set-flag and set-interval methods fill these in. The write worker then sends them to
        /// m_SelectedTagID.
        /// </summary>
        internal Symbol.RFID3.TagAccess.WriteAccessParams m_WriteParams;
        /// <summary>
        /// Created on each connect and set to null on disconnect.
        /// </summary>
        private RFIDReader Motorola_ReaderAPI;
        private bool Motorola_IsConnected;
        private BackgroundWorker Motorola_Async_OpenCloseConnection;
        private BackgroundWorker Motorola_Async_WriteFlagsToTag;

        private delegate void MotorolaUpdateStatus(Symbol.RFID3.Events.StatusEventData eventData);
        private MotorolaUpdateStatus Motorola_UpdateStatusHandler;
        private delegate void MotorolaUpdateRead(Symbol.RFID3.Events.ReadEventData eventData);
        private MotorolaUpdateRead Motorola_UpdateReadHandler;

        /// <summary>
        /// On buffer-full and buffer-full-warning status events, runs the read handler to drain the
        /// tags buffered on the reader. The read handler does not use the event data, so passing
        /// null is enough.
        /// </summary>
        private void Motorola_UpdateStatus(Symbol.RFID3.Events.StatusEventData eventData)
        {
            switch (eventData.StatusEventType)
            {
                case Symbol.RFID3.Events.STATUS_EVENT_TYPE.BUFFER_FULL_WARNING_EVENT:
                case Symbol.RFID3.Events.STATUS_EVENT_TYPE.BUFFER_FULL_EVENT:
                    // drain the tags buffered on the reader
                    Motorola_UpdateRead(null);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Fetches up to 1000 buffered tags and merges each into m_InternalTagInfoList and
        /// UITagInfoList. Runs on the RFID3 event thread, so it changes the bound list only through
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private void Motorola_UpdateRead(Symbol.RFID3.Events.ReadEventData eventData)
        {
            Symbol.RFID3.TagData[] tagData = Motorola_ReaderAPI.Actions.GetReadTags(1000);

            ProgramConstants.TagSensors sensors = ProgramConstants.TagSensors.NONE;
            UInt16 sampleInterval = 0;
            UInt16 mode = 0;

            if (tagData != null)
            {
                for (int nIndex = 0; nIndex < tagData.Length; nIndex++)
                {
                    // Keeps plain inventory reports and successful read accesses. Failed reads and
                    // other access operations are skipped.
                    if ((tagData[nIndex].OpCode == ACCESS_OPERATION_CODE.ACCESS_OPERATION_NONE) ||
                         (tagData[nIndex].OpCode == ACCESS_OPERATION_CODE.ACCESS_OPERATION_READ
                            && tagData[nIndex].OpStatus == ACCESS_OPERATION_STATUS.ACCESS_SUCCESS))
                    {
                        Symbol.RFID3.TagData readEvent = tagData[nIndex];
                        String tagID = readEvent.TagID;

                        byte[] memoryBankData = StringToByteArray(readEvent.MemoryBankData);
                        string memoryBankDataString = readEvent.MemoryBankData;

                        // Sensor fields are decoded only when EPCContainsPCHeader is true and at
                        // least eight bytes of user data came back. Bytes 2-3 give the sensors, 4-5
                        // the sample interval and 6-7 the mode, each big-endian, so bytes 01 2C at
                        // 4-5 give 300.
                        if (TagInfoWrapper.EPCContainsPCHeader(tagID) && memoryBankData.Length >= 8)
                        {
                            ProgramConstants.PrivevelTagType tagType = TagInfoWrapper.GetTagTypeFromEPC(tagID);

                            sensors = (ProgramConstants.TagSensors)((memoryBankData[2] << 8) + memoryBankData[3]);
                            sampleInterval = (UInt16)((memoryBankData[4] << 8) + memoryBankData[5]);
                            mode = (UInt16)((memoryBankData[6] << 8) + memoryBankData[7]);
                                                       


                        }

                        bool processed = false;
                        string tagKey;
                        lock (m_InternalTagInfoList.SyncRoot)
                        {
                            // The key joins EPC, bank name and offset, so the same tag read from
                            // another bank or offset is kept as a separate entry.
                            tagKey = tagID + readEvent.MemoryBank.ToString() +readEvent.MemoryBankDataOffset.ToString();
                            processed = m_InternalTagInfoList.ContainsKey(tagKey);
                        }

                        if (processed == true)
                        {
                            //add new read information into list item 
                            ListViewItem listViewItem = (ListViewItem)m_InternalTagInfoList[tagKey];

                            // read previous tag count value and update it
                            uint tagCount;
                            try
                            {
                                // The running count is kept as text in sub-item 3 and parsed back
                                // on each read. Text that is not a number ends the whole tag loop
                                // through the break, so the rest of this batch is not merged.
                                tagCount = UInt32.Parse(listViewItem.SubItems[3].Text) + readEvent.TagSeenCount;
                                m_TagTotalCount += readEvent.TagSeenCount;
                            }
                            catch (FormatException ex)
                            {
                                _logger.Error(ex.Message);
                                break;
                            }

                            listViewItem.SubItems[2].Text = readEvent.AntennaID.ToString();
                            listViewItem.SubItems[3].Text = tagCount.ToString();
                            listViewItem.SubItems[4].Text = readEvent.PeakRSSI.ToString();
                            listViewItem.SubItems[5].Text = "0.0";

                            // Keeps only the part of the enum name after its last underscore, so
                            // MEMORY_BANK_USER becomes USER. A name with no underscore is kept
                            // whole.
                            string memoryDescription = readEvent.MemoryBank.ToString();
                            int index = memoryDescription.LastIndexOf('_');
                            if (index != -1)
                            {
                                memoryDescription = memoryDescription.Substring(index + 1);
                            }

                            // Update the row in the list view if memory bank data is not empty and 
                            // memory bank has changed since last scan (e.g. scanning UII - EPC memory after last scan of USER memory)
                            if (memoryBankDataString.Length > 0 && !memoryDescription.Equals(listViewItem.SubItems[6].Text))
                            {
                                // Update the memory bank info only every time it changes
                                listViewItem.SubItems[8].Text = memoryDescription;
                                listViewItem.SubItems[9].Text = readEvent.MemoryBankDataOffset.ToString();

                                // Update m_InternalTagInfoList with new key (m_InternalTagInfoList will have one listitem per memory bank)
                                lock (m_InternalTagInfoList.SyncRoot)
                                {
                                    // Removes the entry and adds it back under a key built from
                                    // the current read's bank and offset.
                                    m_InternalTagInfoList.Remove(tagKey);
                                    m_InternalTagInfoList.Add(tagID + readEvent.MemoryBank.ToString() + readEvent.MemoryBankDataOffset.ToString(), listViewItem);
                                }
                            }

                            listViewItem.SubItems[1].Text = "None";

                            // The row is replaced by a new wrapper carrying the summed read
                            // count, not edited in place.
                            var tagInfoWrap = new TagInfoWrapper(tagID, sensors, sampleInterval, mode, memoryBankDataString);
                            tagInfoWrap.ReadCount = tagCount;

                            // The bound row is found on the UI thread, where the list changes, by
                            // EPC alone, so several internal entries for one tag share one
                            // visible row.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    int listIndex = -1;

                                    foreach(TagInfoWrapper item in UITagInfoList)
                                    {
                                        if (item.Epc == tagID)
                                        {
                                            listIndex = UITagInfoList.IndexOf(item);
                                            break;
                                        }
                                    }

                                    if (listIndex != -1)
                                    {
                                        UITagInfoList[listIndex] = tagInfoWrap;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logger.Exception(ex, "Exception updating UITagInfoList");
                                }
                            }));
                        }
                        else
                        {
                            //insert new list item
                            ListViewItem listViewItem = new ListViewItem(tagID);
                            // Sub-items are appended in the fixed order that the update branch
                            // above reads by number: "None", antenna, seen count, RSSI, "0.00", PC
                            // hex, data, bank name, offset.
                            ListViewItem.ListViewSubItem listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, "None");
                            listViewItem.SubItems.Add(listViewSubItem);
                            listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, readEvent.AntennaID.ToString());
                            listViewItem.SubItems.Add(listViewSubItem);
                            listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, readEvent.TagSeenCount.ToString());
                            m_TagTotalCount += readEvent.TagSeenCount;
                            listViewItem.SubItems.Add(listViewSubItem);
                            listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, readEvent.PeakRSSI.ToString());
                            listViewItem.SubItems.Add(listViewSubItem);
                            listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, "0.00");
                            listViewItem.SubItems.Add(listViewSubItem);
                            listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, readEvent.PC.ToString("X"));
                            listViewItem.SubItems.Add(listViewSubItem);
                            listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, memoryBankDataString);
                            listViewItem.SubItems.Add(listViewSubItem);

                            string memoryDescription = readEvent.MemoryBank.ToString();
                            int index = memoryDescription.LastIndexOf('_');
                            if (index != -1)
                            {
                                memoryDescription = memoryDescription.Substring(index + 1);
                            }
                            listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, memoryDescription);
                            listViewItem.SubItems.Add(listViewSubItem);
                            listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, readEvent.MemoryBankDataOffset.ToString());
                            listViewItem.SubItems.Add(listViewSubItem);
                            lock (m_InternalTagInfoList.SyncRoot)
                            {
                                m_InternalTagInfoList.Add(tagKey, listViewItem);
                            }


                            // ReadCount is not set on a new row. The count is kept only in the
                            // internal entry until a later read replaces the row.
                            var tagInfo = new TagInfoWrapper(tagID, sensors, sampleInterval, mode, memoryBankDataString);

                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    AddTagToUITagInfoList(tagInfo);
                                }
                                catch (Exception ex)
                                {
                                    _logger.Exception(ex, "Exception updating UITagInfoList");
                                }
                            }));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from the status handler is caught and logged here, so it does not
        /// propagate into the RFID3 event callback.
        /// </summary>
        public void Motorola_Events_StatusNotify(object sender, Symbol.RFID3.Events.StatusEventArgs statusEventArgs)
        {
            try
            {
                Motorola_UpdateStatus(statusEventArgs.StatusEventData);
            }
            catch (Exception ex)
            {
                _logger.Exception(ex, "Exception draining the buffered tags");
            }
        }

        /// <summary>
        /// Exceptions from the read handler are logged and not rethrown.
        /// </summary>
        private void Motorola_Events_ReadNotify(object sender, Symbol.RFID3.Events.ReadEventArgs readEventArgs)
        {
            try
            {
                Motorola_UpdateRead(readEventArgs.ReadEventData);
            }
            catch (Exception ex)
            {
                _logger.Event(ex.Message);
            }
        }

        #region ReaderAPI Event Functions
        /// <summary>
        /// Both methods only queue work on the connect worker. The result appears in
        /// Motorola_Async_OpenCloseConnection_Completed.
        /// </summary>
        private void Motorola_OpenConnection()
        {   
            Motorola_Async_OpenCloseConnection.RunWorkerAsync("Connect");
        }

        private void Motorola_CloseConnection()
        {
            Motorola_Async_OpenCloseConnection.RunWorkerAsync("Disconnect");
        }

        /// <summary>
        /// Runs after a successful connect. Read events carry no tag data, so tags are fetched with
        /// GetReadTags. Status events cover buffer fill, antennas, access, inventory and errors.
        /// Antenna power and the inventory read op are then set.
        /// </summary>
        private void Motorola_SetupEventsAndSettings()
        {
            // Subscribe for reader events.
            Motorola_ReaderAPI.Events.ReadNotify += new Symbol.RFID3.Events.ReadNotifyHandler(Motorola_Events_ReadNotify);
            Motorola_ReaderAPI.Events.AttachTagDataWithReadEvent = false;
            Motorola_ReaderAPI.Events.StatusNotify += new Symbol.RFID3.Events.StatusNotifyHandler(Motorola_Events_StatusNotify);
            Motorola_ReaderAPI.Events.NotifyGPIEvent = true;
            Motorola_ReaderAPI.Events.NotifyAntennaEvent = true;
            Motorola_ReaderAPI.Events.NotifyReaderDisconnectEvent = true;
            Motorola_ReaderAPI.Events.NotifyBufferFullEvent = true;
            Motorola_ReaderAPI.Events.NotifyBufferFullWarningEvent = true;
            Motorola_ReaderAPI.Events.NotifyAccessStartEvent = true;
            Motorola_ReaderAPI.Events.NotifyAccessStopEvent = true;
            Motorola_ReaderAPI.Events.NotifyInventoryStartEvent = true;
            Motorola_ReaderAPI.Events.NotifyInventoryStopEvent = true;
            Motorola_ReaderAPI.Events.NotifyReaderExceptionEvent = true;
            Motorola_ReaderAPI.Events.NotifyTemperatureAlarmEvent = true;

            // Set antenna configurations. Configure Index=0,Antenna ID=1
            ushort[] availableAntennas = Motorola_ReaderAPI.Config.Antennas.AvailableAntennas;
            // Reads the config of the first available antenna. The power index is the position in
            // the reader's power table whose value is 3000; if no entry equals 3000, the antenna
            // power is left as it was.
            Symbol.RFID3.Antennas.Config config = Motorola_ReaderAPI.Config.Antennas[availableAntennas[0]].GetConfig();
            int[] transmitPowerTable = Motorola_ReaderAPI.ReaderCapabilities.TransmitPowerLevelValues;

            //Note: THIS IS VERY IMPORTANT !!!!!
            for (int index = 0; index < transmitPowerTable.Length; index++)
            {
                if (transmitPowerTable[index] == 3000)
                {
                    config.TransmitPowerIndex = (ushort)index;
                    Motorola_ReaderAPI.Config.Antennas[0].SetConfig(config);
                    break;
                }
            }

            Motorola_SetupInventoryTagOp();
        }

        /// <summary>
        /// Removes all pre-filters, then adds one USER-bank read from offset 0 with no password to
        /// the access sequence. A non-empty sequence makes Motorola_ReadInInventory run
        /// PerformSequence, and the tag reports then carry MemoryBankData.
        /// </summary>
        private void Motorola_SetupInventoryTagOp()
        {
            Motorola_ReaderAPI.Actions.PreFilters.DeleteAll();

            // configure read operation on EPC area of the tag. This specific example uses length 0 that will force the reader to read until
            // the first stopping point. This should be configured to a valid length.
            Symbol.RFID3.TagAccess.Sequence.Operation op = new Symbol.RFID3.TagAccess.Sequence.Operation();
            op.AccessOperationCode = ACCESS_OPERATION_CODE.ACCESS_OPERATION_READ;
            op.ReadAccessParams.MemoryBank = MEMORY_BANK.MEMORY_BANK_USER;
            op.ReadAccessParams.ByteCount = 0;
            op.ReadAccessParams.ByteOffset = 0;
            op.ReadAccessParams.AccessPassword = 0;
            // add the sequence
            Motorola_ReaderAPI.Actions.TagAccess.OperationSequence.Add(op);
        }
        #endregion

        #region UI Page Functions
        /// <summary>
        /// Shows the configuration dialog with the first antenna's config, the RF modes and the
        /// singulation settings. Only when it returns Saved together with an antenna config are all
        /// three settings written back.
        /// </summary>
        private string Motorola_ConfigureReaderDialog()
        {
            ValbeVia.ReaderConfig.ReaderConfiguration readerConfig;

            // Get currently supported RF modes and selected RF mode for antenna 1.
            ushort[] availableAntennas = Motorola_ReaderAPI.Config.Antennas.AvailableAntennas;

            // currently using only first antenna
            readerConfig = new ValbeVia.ReaderConfig.ReaderConfiguration(Motorola_ReaderAPI.Config.Antennas[availableAntennas[0]].GetConfig(),
                Motorola_ReaderAPI.ReaderCapabilities.RFModes,
                Motorola_ReaderAPI.Config.Antennas[availableAntennas[0]].GetRFMode(),
                Motorola_ReaderAPI.Config.Antennas[availableAntennas[0]].GetSingulationControl());

            readerConfig.Owner = App.Current.MainWindow;
            readerConfig.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Registers each value from the reader's power table under its table index, counting
            // from 0.
            int i = 0;
            foreach (int iPwr in Motorola_ReaderAPI.ReaderCapabilities.TransmitPowerLevelValues)
            {
                readerConfig.AddToPwrDict(i++, iPwr);

            }

            readerConfig.ShowDialog();

            if ((readerConfig.ReturnMessage == "Saved") &&
                (readerConfig.Motorola_AntConfig != null))
            {
                Motorola_ReaderAPI.Config.Antennas[availableAntennas[0]].SetConfig(readerConfig.Motorola_AntConfig);
                Motorola_ReaderAPI.Config.Antennas[availableAntennas[0]].SetRFMode(readerConfig.Motorola_AntRFMode);
                Motorola_ReaderAPI.Config.Antennas[availableAntennas[0]].SetSingulationControl(readerConfig.Motorola_AntSingCtrl);
            }

            return readerConfig.ReturnMessage;
        }
        #endregion

        #region Inventory
        /// <summary>
        /// Starts a moderated inventory with 500 ms timeouts for new, returning and vanished tags.
        /// Tags still buffered on the reader are purged first. Any exception returns false, and
        /// ReadInventory then closes the connection.
        /// </summary>
        private bool Motorola_ReadInInventory()
        {
            try
            {
                TriggerInfo triggerInfo = new TriggerInfo();
                triggerInfo.TagEventReportInfo.ReportNewTagEvent = TAG_EVENT_REPORT_TRIGGER.MODERATED;
                triggerInfo.TagEventReportInfo.ReportTagBackToVisibilityEvent = TAG_EVENT_REPORT_TRIGGER.MODERATED;
                triggerInfo.TagEventReportInfo.ReportTagInvisibleEvent = TAG_EVENT_REPORT_TRIGGER.MODERATED;
                triggerInfo.TagEventReportInfo.NewTagEventModeratedTimeoutMilliseconds = 500;
                triggerInfo.TagEventReportInfo.TagBackToVisibilityModeratedTimeoutMilliseconds = 500;
                triggerInfo.TagEventReportInfo.TagInvisibleEventModeratedTimeoutMilliseconds = 500;
                
                // The access sequence set up on connect makes this branch the usual one; a plain
                // inventory runs only when the sequence is empty.
                if (Motorola_ReaderAPI.Actions.TagAccess.OperationSequence.Length > 0)
                {
                    Motorola_ReaderAPI.Actions.PurgeTags();
                    Motorola_ReaderAPI.Actions.TagAccess.OperationSequence.PerformSequence(null, triggerInfo, null);
                }
                else
                {
                    Motorola_ReaderAPI.Actions.PurgeTags();
                    Motorola_ReaderAPI.Actions.Inventory.Perform(null, triggerInfo, null);
                }


                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Stops only the access sequence, which is what Motorola_ReadInInventory starts after a
        /// connect. Any exception returns false, and StopInventory then closes the connection.
        /// </summary>
        private bool Motorola_StopInventory()
        {
            try
            {
                Motorola_ReaderAPI.Actions.TagAccess.OperationSequence.StopSequence();
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return false;
            }
        }

        #endregion
        #region Set Tag
        /// <summary>
        /// Function used to set tag flags - writing two most significant bytes.
        /// </summary>
        private void Motorola_SetTagFlags(TagInfoWrapper tagInfo, ProgramConstants.WriteFlagActions flag, string flagBits)
        {
            // Writes two bytes at user byte offset 4: a zero high byte, then the flag byte, so
            // flagBits "04" writes 00 04.
            m_WriteParams.AccessPassword = 0;
            m_WriteParams.MemoryBank = MEMORY_BANK.MEMORY_BANK_USER;
            m_WriteParams.ByteOffset = 4;
            m_WriteParams.WriteDataLength = 2;

            byte[] data = new byte[m_WriteParams.WriteDataLength];
            data[0] = 0;
            data[1] = byte.Parse(flagBits, NumberStyles.HexNumber);

            m_WriteParams.WriteData = data;

            // The write runs on the background worker against m_SelectedTagID, which the calling
            // handler set. The flag argument is not used in this method.
            Motorola_Async_WriteFlagsToTag.RunWorkerAsync(ACCESS_OPERATION_CODE.ACCESS_OPERATION_WRITE);
        }

        /// <summary>
        /// Writes the interval big-endian at user byte offset 6. Formatting as four hex digits and
        /// parsing back gives the same number, so 300 becomes "012C" and then bytes 01 2C.
        /// </summary>
        private void Motorola_SetInterval(ushort sensorSampleInterval)
        {
            int interval = int.Parse(sensorSampleInterval.ToString("X4"), NumberStyles.HexNumber);

            m_WriteParams.AccessPassword = 0;
            m_WriteParams.MemoryBank = MEMORY_BANK.MEMORY_BANK_USER;
            m_WriteParams.ByteOffset = 6;
            m_WriteParams.WriteDataLength = 2;

            byte[] data = new byte[m_WriteParams.WriteDataLength];
            data[0] = (byte)((interval & 0xFF00) >> 8);
            data[1] = (byte)(interval & 0xFF);

            m_WriteParams.WriteData = data;

            Motorola_Async_WriteFlagsToTag.RunWorkerAsync(ACCESS_OPERATION_CODE.ACCESS_OPERATION_WRITE);
        }

        /// <summary>
        /// Function used to read specific tag.
        /// </summary>
        /// <param name="epcHex">of the requested tag.</param>
        /// <param name="totalWords">total words read from the tag</param>
        /// <returns></returns>
        private string Motorola_ReadSpecificTag(string epcHex, int totalWords)
        {
            // Reads user memory through antenna 1 in chunks of at most 30 words and appends each
            // chunk's hex text. For 80 words the chunks are 30, 30 and 20 words at byte offsets 0,
            // 60 and 120.
            var stringBuilder = new StringBuilder();
            
            int totalWordsRemaining = totalWords;
            int offset = 0;
            int maxReadWords = 30;

            try
            {
                while (totalWordsRemaining > 0)
                {
                    int wordsRead = Math.Min(maxReadWords, totalWordsRemaining);
                    int byteOffset = offset * 2;
                    int byteCount = wordsRead * 2;

                    AntennaInfo antennaInfo = new AntennaInfo(new ushort[] { 1 });

                    Symbol.RFID3.TagAccess.ReadAccessParams readAccessParams = new Symbol.RFID3.TagAccess.ReadAccessParams()
                    {
                        MemoryBank = MEMORY_BANK.MEMORY_BANK_USER,
                        ByteOffset = (uint)byteOffset,
                        ByteCount = (uint)byteCount,
                        AccessPassword = 0x0
                    };

                    // Makes up to four attempts per chunk. An exception on the last attempt is
                    // rethrown; an OperationFailureException then ends the whole read with the
                    // chunks gathered so far. A chunk that fails every attempt without an
                    // exception is skipped, and reading moves to the next offset.
                    for (int index = 0; index <= 3; index++)
                    {
                        try
                        {
                            Symbol.RFID3.TagData tagData = Motorola_ReaderAPI.Actions.TagAccess.ReadWait(epcHex, readAccessParams, antennaInfo);
                            if (tagData != null && tagData.OpStatus == ACCESS_OPERATION_STATUS.ACCESS_SUCCESS)
                            {
                                stringBuilder.Append(tagData.MemoryBankData);
                                break;
                            }

                            Console.WriteLine(string.Format("Read failed  (try {0}/{1}) at offset{2}: {3}", index + 1, 3, offset, tagData.OpStatus));
                        }
                        catch (Exception e)
                        {
                            if (index == 3)
                            {
                                throw e;
                            }
                            Console.WriteLine(string.Format("Error reading tag (try {0}/{1}): {2}", index + 1, 3, e.ToString()));
                        }
                    }
                    offset += wordsRead;
                    totalWordsRemaining -= wordsRead;
                }
            }
            catch (Symbol.RFID3.OperationFailureException opException)
            {
                Console.WriteLine(string.Format("Error reading tag: {0}", opException.Result));
            }
            return stringBuilder.ToString();
        }
        #endregion

        #region UI Background Workers
        /// <summary>
        /// Runs on the worker thread. The result string is the contract with the completed handler:
        /// "Connect Succeed" and "Disconnect Succeed" mean success, and any other text is shown to
        /// the user as the failure reason.
        /// </summary>
        private void Motorola_Async_OpenCloseConnection_DoWork(object sender, DoWorkEventArgs workEventArgs)
        {
            if ((string)workEventArgs.Argument == "Connect")
            {
                // The reader object is built on the UI thread, because it needs the address text
                // box, which can only be read there.
                Action method = delegate
                {
                    Motorola_ReaderAPI = new RFIDReader(TextBoxIpAddress.Text, 5084, 0);
                };

                Dispatcher.Invoke(method);

                try
                {
                    // Establish connection to the RFID reader
                    Motorola_ReaderAPI.Connect();
                    Motorola_IsConnected = Motorola_ReaderAPI.IsConnected;

                    if (Motorola_IsConnected)
                    {
                        workEventArgs.Result = "Connect Succeed";
                    }
                    else
                    {
                        workEventArgs.Result = "Connect Failed";
                    }
                }
                catch (Symbol.RFID3.OperationFailureException ex)
                {
                    string additional = " ";

                    // The network-settings hint is added only when the RFID3 back end is the
                    // selected one.
                    if (App.SelectedCommType == App.CommTypes.Motorola)
                    {   
                        additional = " Further Info: Please check your PC Network Settings.";
                    }

                    workEventArgs.Result = ex.StatusDescription + additional;
                }
                catch (Exception ex)
                {
                    workEventArgs.Result = ex.Message;
                }
            }
            else if ((string)workEventArgs.Argument == "Disconnect")
            {
                // Disconnect from the reader
                try
                {
                    // Disconnect is skipped when not connected but still reports success, so the
                    // completed handler resets the buttons either way.
                    if (Motorola_IsConnected)
                    {
                        Motorola_ReaderAPI.Disconnect();
                        Motorola_IsConnected = false;

                        // hopefully this is safe if since we control when this function is called
                        Motorola_ReaderAPI = null;
                    }
                    workEventArgs.Result = "Disconnect Succeed";
                }
                catch (Symbol.RFID3.OperationFailureException ex)
                {
                    workEventArgs.Result = ex.Result;
                }
            }
        }

        /// <summary>
        /// On success, sets up events, antenna power and the read op, then enables Configure and
        /// Read. Any other result returns the window to its closed state and shows the message,
        /// unless it is the disconnect success text.
        /// </summary>
        private void Motorola_Async_OpenCloseConnection_Completed(object sender, RunWorkerCompletedEventArgs connectEventArgs)
        {
            if (connectEventArgs.Result.ToString() == "Connect Succeed")
            {
                OpenCloseButtonText = CloseText;
                TcpStatusText = "TCP Status: Open";
                AppendMessageToStatusBox(string.Format("{0}: {1}", TcpStatusText, connectEventArgs.Result));
                AppendMessageToStatusBox("Setup RoSpecs");

                // Must follow the connect, because it subscribes to the new reader's events and
                // reads its capabilities.
                Motorola_SetupEventsAndSettings();

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        TcpStatusText = "Connected to " + TextBoxIpAddress.Text;
                        AppendMessageToStatusBox("Connected to " + TextBoxIpAddress.Text);
                        EnableOpenClose = true;
                        EnableReadButton = true;
                        EnableConfigButton = true;
                        EnableStopButton = false;
                    }
                    catch (Exception ex)
                    {
                        _logger.Exception(ex, "Exception updating status text");
                    }
                }));
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        TcpStatusText = "TCP Status: Closed";
                        OpenCloseButtonText = OpenText;
                        EnableOpenClose = true;
                        EnableReadButton = false;
                        EnableStopButton = false;

                        if (connectEventArgs.Result.ToString() != "Disconnect Succeed")
                        {
                            AppendMessageToStatusBox(connectEventArgs.Result.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Exception(ex, "Exception updating status text");
                    }
                }));
            }
        }

        /// <summary>
        /// Resets the shared result, then writes m_WriteParams to m_SelectedTagID through antenna
        /// 1, with up to writeRetryCount + 1 attempts. An empty m_SelectedTagID skips the write but
        /// still reports success.
        /// </summary>
        private void Motorola_Async_WriteFlagsToTag_DoWork(object sender, DoWorkEventArgs accessEvent)
        {
            try
            {
                m_AccessOpResult.m_OpCode = (ACCESS_OPERATION_CODE)accessEvent.Argument;
                m_AccessOpResult.m_Result = RFIDResults.RFID_API_SUCCESS;


                if ((ACCESS_OPERATION_CODE)accessEvent.Argument == ACCESS_OPERATION_CODE.ACCESS_OPERATION_WRITE)
                {
                    AntennaInfo antennaInfo = new AntennaInfo(new ushort[] { 1 });

                    if (m_SelectedTagID != string.Empty)
                    {
                        for (int attempt = 0; attempt <= writeRetryCount; attempt++)
                        {
                            try
                            {
                                Motorola_ReaderAPI.Actions.TagAccess.WriteWait(m_SelectedTagID, m_WriteParams, antennaInfo);
                                break;
                            }
                            catch (Exception ex)
                            {
                                // On the last attempt the exception is rethrown. RFID3 operation
                                // and usage errors are copied into the result below; any other
                                // exception type ends the worker with Error set.
                                if (attempt == writeRetryCount)
                                {
                                    throw;
                                }
                                System.Diagnostics.Debug.WriteLine("Try-" + (attempt + 1).ToString() + " Failed ..." + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (OperationFailureException ex)
            {
                m_AccessOpResult.m_Result = ex.Result;
                m_AccessOpResult.m_StatusDescription = ex.StatusDescription;
                m_AccessOpResult.m_VendorMessage = ex.VendorMessage;
            }
            catch (InvalidUsageException ex)
            {
                m_AccessOpResult.m_Result = RFIDResults.RFID_API_PARAM_ERROR;
                m_AccessOpResult.m_StatusDescription = ex.Info;
                m_AccessOpResult.m_VendorMessage = ex.VendorMessage;
            }

            accessEvent.Result = m_AccessOpResult;
        }

        /// <summary>
        /// A worker that ended with an exception is only logged. Otherwise the log gets a success
        /// line or the status and vendor message.
        /// </summary>
        private void Motorola_Async_WriteFlagsToTag_Completed(object sender, RunWorkerCompletedEventArgs accessEvents)
        {
            if (accessEvents.Error != null)
            {
                _logger.Event(accessEvents.Error.Message);
                return;
            }

            AccessOperationResult result = (AccessOperationResult)accessEvents.Result;

            if (result.m_Result == RFIDResults.RFID_API_SUCCESS)
            {
                AppendMessageToStatusBox("Success");

                //// Get the access operation result
                if (result.m_OpCode == ACCESS_OPERATION_CODE.ACCESS_OPERATION_WRITE)
                {
                    _logger.Event("Write Succeed");
                    AppendMessageToStatusBox("Write Succeed");
                }
            }
            else
            {
                _logger.Event(result.m_StatusDescription + " [" + result.m_VendorMessage + "]");
                AppendMessageToStatusBox(string.Format("Fail - {0} [{1}]", result.m_StatusDescription, result.m_VendorMessage));
            }
        }

        /// <summary>
        /// Carries the outcome of one RFID3 access from the worker to its completed handler. It
        /// starts as no-access-in-progress with a read opcode until a write run overwrites it.
        /// </summary>
        internal class AccessOperationResult
        {
            public RFIDResults m_Result;
            public string m_VendorMessage;
            public string m_StatusDescription;
            public ACCESS_OPERATION_CODE m_OpCode;

            public AccessOperationResult()
            {
                m_Result = RFIDResults.RFID_NO_ACCESS_IN_PROGRESS;
                m_OpCode = ACCESS_OPERATION_CODE.ACCESS_OPERATION_READ;
            }
        }

        #endregion
        #endregion

        #region Impinj
        private ImpinjReader Impinj_ReaderAPI;
        private bool Impinj_IsConnected;
        private BackgroundWorker Impinj_Async_OpenCloseConnection;

        /// <summary>
        /// Handles finished Octane tag ops. Write results trigger a stop and a rebuild of the read
        /// sequence, because the write methods removed it. Read results are merged into
        /// m_InternalTagInfoList, keyed by EPC without spaces, and into the bound list through the
        /// Dispatcher.
        /// </summary>
        private void Impinj_ReaderAPI_TagOpCompleted(ImpinjReader reader, TagOpReport report)
        {

            List<TagOpResult> results = report.Results;
            ProgramConstants.TagSensors sensors = ProgramConstants.TagSensors.NONE;
            UInt16 sampleInterval = 0;
            UInt16 mode = 0;
            if (results == null)
            {
                return;
            }

            List<TagWriteOpResult> writeResults = new List<TagWriteOpResult>();
            List<TagReadOpResult> readResults = new List<TagReadOpResult>();

            foreach (TagOpResult result in results)
            {
                TagWriteOpResult writeResult = result as TagWriteOpResult;
                if (writeResult != null)
                {
                    writeResults.Add(writeResult);
                }
                TagReadOpResult readResult = result as TagReadOpResult;
                if (readResult != null)
                {
                    readResults.Add(readResult);
                }
            }

            // Restore the read sequence after any write
            if (writeResults.Any())
            {
                // Because the reader is stopped here, inventory does not resume after a write. The
                // rebuild reapplies the current settings and the read sequence for the next Start.
                Impinj_ReaderAPI.Stop();
                Impinj_SetupEventsAndSettings(Impinj_ReaderAPI.QuerySettings());
                
                
            }

            // Print out any write results
            foreach (TagWriteOpResult o in writeResults)
            {
                AppendMessageToStatusBox("Status: " + o.Result.ToString() + ", when writing to tag with EPC: " + o.Tag.Epc.ToString().Replace(" ", ""));

            }




            // Print out any successful read results
            foreach (TagReadOpResult o in readResults)
            {
                Tag t = o.Tag;



                _logger.Event("EPC: " + t.Epc.ToString().Replace(" ", "") + " Tag Memory Accessed successfully");

                string memoryBankData = o.Data.ToString();

                string tagKey;
                string tagID = t.Epc.ToString().Replace(" ", "");

                bool processed = false;
                lock (m_InternalTagInfoList.SyncRoot)
                {
                    tagKey = tagID;
                    processed = m_InternalTagInfoList.ContainsKey(tagKey);
                }

                if (processed == true)
                {
                    //add new read information into list item 
                    ListViewItem listViewItem = (ListViewItem)m_InternalTagInfoList[tagKey];

                    // read previous tag count value and update it
                    uint tagCount;
                    try
                    {
                        // Seen counts are summed in sub-item 3 as on the RFID3 path. Unparsable
                        // text ends the handling of the whole report, not just this tag.
                        tagCount = UInt32.Parse(listViewItem.SubItems[3].Text) + t.TagSeenCount;
                        m_TagTotalCount += t.TagSeenCount;
                    }
                    catch (FormatException ex)
                    {
                        _logger.Error(ex.Message);
                        return;
                    }

                    listViewItem.SubItems[1].Text = "None";
                    listViewItem.SubItems[2].Text = t.AntennaPortNumber.ToString();
                    listViewItem.SubItems[3].Text = tagCount.ToString();
                    listViewItem.SubItems[4].Text = t.PeakRssiInDbm.ToString();
                    listViewItem.SubItems[5].Text = t.PhaseAngleInRadians.ToString();
                    listViewItem.SubItems[6].Text = t.PcBits.ToString("X");
                    listViewItem.SubItems[7].Text = memoryBankData;
                    // Bank and offset are fixed to USER and 0, because the only read op is the
                    // user-memory read from word 0 set up in Impinj_SetupEventsAndSettings.
                    listViewItem.SubItems[8].Text = "USER";
                    listViewItem.SubItems[9].Text = "0";

                    // Update m_InternalTagInfoList with new key (m_InternalTagInfoList will have one listitem per memory bank)
                    lock (m_InternalTagInfoList.SyncRoot)
                    {
                        // Removing and adding under the same key leaves the same entry in place.
                        m_InternalTagInfoList.Remove(tagKey);
                        m_InternalTagInfoList.Add(tagKey, listViewItem);
                    }

                    // The list is copied into an array with ten spare slots. Those slots stay null
                    // and the search below skips them.
                    var tagArray = new TagInfoWrapper[UITagInfoList.Count + 10];
                    UITagInfoList.CopyTo(tagArray, 0);

                    int listIndex = -1;

                    for (int i = 0; i < tagArray.Length; i++)
                    {
                        if (tagArray[i] != null && tagArray[i].Epc.ToString().Replace(" ", "") == tagID)
                        {
                            listIndex = i;
                            break;
                        }
                    }

                    if (listIndex != -1)
                    {
                        byte[] memoryBankArray = StringToByteArray(memoryBankData);

                        // PCT100 and PCT200 decode sensors, interval and mode from bytes 2-7.
                        // PCT300 decodes only sensors and interval and leaves mode at 0. Other
                        // types keep NONE and 0.
                        if ((TagInfoWrapper.GetTagTypeFromEPC(tagID) == ProgramConstants.PrivevelTagType.PCT100 ||
                            TagInfoWrapper.GetTagTypeFromEPC(tagID) == ProgramConstants.PrivevelTagType.PCT200) && memoryBankArray.Length >= 8)
                        {
                            sensors = (ProgramConstants.TagSensors)((memoryBankArray[2] << 8) + memoryBankArray[3]);
                            sampleInterval = (UInt16)((memoryBankArray[4] << 8) + memoryBankArray[5]);
                            mode = (UInt16)((memoryBankArray[6] << 8) + memoryBankArray[7]);
                        }
                        else if (TagInfoWrapper.GetTagTypeFromEPC(tagID) == ProgramConstants.PrivevelTagType.PCT300 && memoryBankArray.Length >= 6)
                        {
                            sensors = (ProgramConstants.TagSensors)((memoryBankArray[2] << 8) + memoryBankArray[3]);
                            sampleInterval = (UInt16)((memoryBankArray[4] << 8) + memoryBankArray[5]);
                        }
                        
                        var tagInfoWrap = new TagInfoWrapper(tagID, sensors, sampleInterval, mode, memoryBankData);
                        tagInfoWrap.ReadCount = tagCount;

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                UITagInfoList[listIndex] = tagInfoWrap;
                            }
                            catch (Exception ex)
                            {
                                _logger.Exception(ex, "Exception updating UITagInfoList");
                            }
                        }));
                    }
                }
                else
                {
                    //insert new list item
                    ListViewItem listViewItem = new ListViewItem(tagID);
                    ListViewItem.ListViewSubItem listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, "None");
                    listViewItem.SubItems.Add(listViewSubItem);
                    listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, t.AntennaPortNumber.ToString());
                    listViewItem.SubItems.Add(listViewSubItem);
                    listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, t.TagSeenCount.ToString());
                    m_TagTotalCount += t.TagSeenCount;
                    listViewItem.SubItems.Add(listViewSubItem);
                    listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, t.PeakRssiInDbm.ToString());
                    listViewItem.SubItems.Add(listViewSubItem);
                    listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, t.PhaseAngleInRadians.ToString());
                    listViewItem.SubItems.Add(listViewSubItem);
                    listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, t.PcBits.ToString("X"));
                    listViewItem.SubItems.Add(listViewSubItem);
                    listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, memoryBankData);
                    listViewItem.SubItems.Add(listViewSubItem);
                    listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, "USER");
                    listViewItem.SubItems.Add(listViewSubItem);
                    listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, "0");
                    listViewItem.SubItems.Add(listViewSubItem);

                    lock (m_InternalTagInfoList.SyncRoot)
                    {
                        m_InternalTagInfoList.Add(tagKey, listViewItem);
                    }

                    byte[] memoryBankArray = StringToByteArray(memoryBankData);
                    // New rows use the PC-header test, as on the RFID3 path, rather than a
                    // tag-type test.
                    if (TagInfoWrapper.EPCContainsPCHeader(tagID) && memoryBankArray.Length >= 8)
                    {
                        sensors = (ProgramConstants.TagSensors)((memoryBankArray[2] << 8) + memoryBankArray[3]);
                        sampleInterval = (UInt16)((memoryBankArray[4] << 8) + memoryBankArray[5]);
                        mode = (UInt16)((memoryBankArray[6] << 8) + memoryBankArray[7]);
                    }

                    var tagInfo = new TagInfoWrapper(tagID, sensors, sampleInterval, mode, memoryBankData);

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            AddTagToUITagInfoList(tagInfo);
                        }
                        catch (Exception ex)
                        {
                            _logger.Exception(ex, "Exception updating UITagInfoList");
                        }
                    }));
                    
                }
            }
        }
        /// <summary>
        /// Only logs; each tag's line repeats the report's total tag count.
        /// </summary>
        private void Impinj_ReaderAPI_TagsReported(ImpinjReader reader, TagReport report)
        {
            foreach (var tag in report.Tags)
            {
                _logger.Event(string.Format("{0} Tags Reported with EPC: {1}", report.Tags.Count, tag.Epc.ToString().Replace(" ", "")));
            }

        }

        private void Impinj_ReaderAPI_ReaderStopped(ImpinjReader reader, ReaderStoppedEvent e)
        {
            _logger.Event("Impinj Reader Stopped.");
        }

        private void Impinj_ReaderAPI_ReaderStarted(ImpinjReader reader, ReaderStartedEvent e)
        {
            _logger.Event("Impinj Reader Started.");
        }


        #region ReaderAPI Event Functions
        private void Impinj_OpenConnection()
        {
            Impinj_Async_OpenCloseConnection.RunWorkerAsync("Connect");
        }

        private void Impinj_CloseConnection()
        {
            Impinj_Async_OpenCloseConnection.RunWorkerAsync("Disconnect");
        }

        /// <summary>
        /// Applies a settings object and rebuilds the only op sequence. Reports are batched until
        /// the reader stops and include antenna, peak RSSI, phase, seen count and PC bits. Only
        /// antenna 1 is enabled, at 30 dBm.
        /// </summary>
        private void Impinj_SetupEventsAndSettings(Settings settings)
        {
            Impinj_ReaderAPI.DeleteAllOpSequences();

            // First, we enable the forwarding of tag op results. This allows our reader to send updates about our previous add TagOp request.
            // Report options such as this are discussed in more detail in the RFID Application Developer's Guide
            // available on the Impinj Support Center at http://support.impinj.com/.
            settings.Report.Mode = ReportMode.BatchAfterStop;
            settings.Report.IncludeAntennaPortNumber = true;
            settings.Report.IncludePeakRssi = true;
            settings.Report.IncludePhaseAngle = true;
            settings.Report.IncludeSeenCount = true;
            settings.Report.IncludePcBits = true;
            settings.Antennas.DisableAll();
            settings.Antennas.GetAntenna(1).IsEnabled = true;
            settings.Antennas.GetAntenna(1).TxPowerInDbm = 30;
            Impinj_ReaderAPI.ApplySettings(settings);
            

            // Create a new tag op sequence to read the user memory of our tags
            TagOpSequence tagOpSeq = new TagOpSequence();
            // ExecutionCount 0 keeps this op running on every round instead of a fixed number of
            // times. It reads 32 words of user memory from word 0.
            tagOpSeq.ExecutionCount = 0;

            TagReadOp readOp = new TagReadOp();
            readOp.MemoryBank = MemoryBank.User;
            readOp.WordCount = 32;
            readOp.WordPointer = 0;
            tagOpSeq.Ops.Add(readOp);

            // Bit pointer 32 skips the CRC and PC words at the start of the EPC bank, so the
            // target is compared from the EPC itself. Here Data is null.
            tagOpSeq.TargetTag.MemoryBank = MemoryBank.Epc;
            tagOpSeq.TargetTag.BitPointer = 32;
            tagOpSeq.TargetTag.Data = null;
            Impinj_ReaderAPI.AddOpSequence(tagOpSeq);
        }
        #endregion

        #region UI Page Functions
        /// <summary>
        /// Queries the current settings and gives the RF modes and the power table to the dialog.
        /// On Saved with settings, it reruns the setup on the settings object that was handed to
        /// the dialog.
        /// </summary>
        private string Impinj_ConfigureReaderDialog()
        {
            ValbeVia.ReaderConfig.ReaderConfiguration readerConfig;

            // Get currently supported RF modes and selected RF mode for antenna 1.
            Settings settings = Impinj_ReaderAPI.QuerySettings();
            readerConfig = new ValbeVia.ReaderConfig.ReaderConfiguration(settings,
                Impinj_ReaderAPI.ReaderCapabilities.RfModes);

            readerConfig.Owner = App.Current.MainWindow;
            readerConfig.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            int i = 0;
            foreach (TxPowerEntry txPower in Impinj_ReaderAPI.ReaderCapabilities.TxPowers)
            {
                // Power entries are in dBm and are registered as hundredths, so 30.0 dBm is stored
                // as 3000 under its table index.
                readerConfig.AddToPwrDict(i++, (int)(txPower.Dbm * 100));
            }

            readerConfig.ShowDialog();

            if ((readerConfig.ReturnMessage == "Saved") &&
                (readerConfig.Impinj_Settings != null))
            {
                Impinj_SetupEventsAndSettings(settings);
                
            }

            return readerConfig.ReturnMessage;
        }
        #endregion

        #region Inventory
        /// <summary>
        /// Start runs the read sequence set up on connect. Results arrive through TagOpComplete in
        /// batches when the reader stops.
        /// </summary>
        private bool Impinj_ReadInInventory()
        {
            try
            {
                Impinj_ReaderAPI.Start();
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return false;
            }
        }

        private bool Impinj_StopInventory()
        {
            try
            {
                Impinj_ReaderAPI.Stop();
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return false;
            }
        }
        #endregion
        #region Set Tag
        /// <summary>
        /// Function used to set tag flags - writing two most significant bytes.
        /// </summary>
        private void Impinj_SetTagFlags(TagInfoWrapper tagInfo, ProgramConstants.WriteFlagActions flag, string flagBits)
        {   
            // Convert the flag bits to a ushort for the Impinj reader api
            ushort flags = Convert.ToUInt16(flagBits, 16);

            // Deleting every sequence drops the continuous read. Impinj_ReaderAPI_TagOpCompleted
            // restores it when the write result arrives.
            Impinj_ReaderAPI.DeleteAllOpSequences();

            // The flag byte becomes one word at user word 2, the same place as the RFID3 byte
            // offset 4, so "04" writes 0x0004.
            TagWriteOp tagWriteOp = new TagWriteOp
            {
                MemoryBank = MemoryBank.User,
                WordPointer = 2,
                Data = Impinj.OctaneSdk.TagData.FromWord(flags)
            };
            // Create a new tag op sequence to write data to our tag

            TagOpSequence tagOpSequence = new TagOpSequence();

            // The target filter compares the row's EPC from bit 32 of the EPC bank, and
            // ExecutionCount 1 runs the write once.
            tagOpSequence.TargetTag.MemoryBank = MemoryBank.Epc;
            tagOpSequence.TargetTag.BitPointer = 32;
            tagOpSequence.TargetTag.Data = tagInfo.Epc;
            tagOpSequence.ExecutionCount = 1;
            tagOpSequence.Ops.Add(tagWriteOp);
            Impinj_ReaderAPI.AddOpSequence(tagOpSequence);
            AppendMessageToStatusBox("Attempting to write: " + flag.ToString() + " to tag with EPC: " + tagInfo.Epc);
            // Starting the reader performs the write. Because reports are batched until a stop,
            // the write result arrives when the reader stops.
            Impinj_ReaderAPI.Start();
        }

        /// <summary>
        /// Writes the interval big-endian as one word at user word 3, the same place as the RFID3
        /// byte offset 6, so 300 becomes bytes 01 2C.
        /// </summary>
        private void Impinj_SetInterval(TagInfoWrapper tagInfo, ushort sensorSampleInterval)
        {
            int interval = int.Parse(sensorSampleInterval.ToString("X4"), NumberStyles.HexNumber);

            byte[] new_data = new byte[2];
            new_data[0] = (byte)((interval & 0xFF00) >> 8);
            new_data[1] = (byte)(interval & 0xFF);

            Impinj_ReaderAPI.DeleteAllOpSequences();
            TagWriteOp tagWriteOp = new TagWriteOp
            {
                MemoryBank = MemoryBank.User,
                WordPointer = 3,
                Data = Impinj.OctaneSdk.TagData.FromByteArray(new_data)
            };
            // Create a new tag op sequence to write data to our tag

            TagOpSequence tagOpSequence = new TagOpSequence();
            
            tagOpSequence.TargetTag.MemoryBank = MemoryBank.Epc;
            tagOpSequence.TargetTag.BitPointer = 32;
            tagOpSequence.TargetTag.Data = tagInfo.Epc;
            tagOpSequence.ExecutionCount = 1;
            tagOpSequence.Ops.Add(tagWriteOp);
            Impinj_ReaderAPI.AddOpSequence(tagOpSequence);
            AppendMessageToStatusBox("Attempting to write new EPCHex to tag with EPC: " + tagInfo.Epc);
            Impinj_ReaderAPI.Start();
        }

        /// <summary>
        /// Converts the new EPC hex text two digits per byte and writes it into the EPC bank from
        /// word 2, where the EPC follows the CRC and PC words. An odd trailing digit is dropped, so
        /// "3000ABC" gives 30 00 AB.
        /// </summary>
        private void Impinj_WriteEPC(TagInfoWrapper tagInfo, string EPC)
        {
            byte[] epc_data = Enumerable.Range(0, EPC.Length / 2).Select(i => Convert.ToByte(EPC.Substring(i * 2, 2), 16)).ToArray();

            Impinj_ReaderAPI.DeleteAllOpSequences();
            TagWriteOp tagWriteOp = new TagWriteOp
            {
                MemoryBank = MemoryBank.Epc,
                WordPointer = 2,
                Data = Impinj.OctaneSdk.TagData.FromByteArray(epc_data)
            };
            // Create a new tag op sequence to write data to our tag

            TagOpSequence tagOpSequence = new TagOpSequence();

            tagOpSequence.TargetTag.MemoryBank = MemoryBank.Epc;
            tagOpSequence.TargetTag.BitPointer = 32;
            tagOpSequence.TargetTag.Data = tagInfo.Epc;
            tagOpSequence.ExecutionCount = 1;
            tagOpSequence.Ops.Add(tagWriteOp);
            Impinj_ReaderAPI.AddOpSequence(tagOpSequence);
            AppendMessageToStatusBox("Attempting to write new EPC: " + EPC + " to tag with EPC: " + tagInfo.Epc);
            Impinj_ReaderAPI.Start();
        }
        #endregion

        #region UI Background Workers
        /// <summary>
        /// Uses the same result-string contract as the RFID3 worker. The reader object is built on
        /// the UI thread from the address box.
        /// </summary>
        private void Impinj_Async_OpenCloseConnection_DoWork(object sender, DoWorkEventArgs workEventArgs)
        {
            if ((string)workEventArgs.Argument == "Connect")
            {
                Action method = delegate
                {
                    Impinj_ReaderAPI = new ImpinjReader(TextBoxIpAddress.Text, "My Impinj");
                };

                Dispatcher.Invoke(method);

                try
                {
                    // Establish connection to the RFID reader
                    Impinj_ReaderAPI.Connect();
                    Impinj_IsConnected = Impinj_ReaderAPI.IsConnected;

                    if (Impinj_IsConnected)
                    {
                        workEventArgs.Result = "Connect Succeed";
                    }
                    else
                    {
                        workEventArgs.Result = "Connect Failed";
                    }
                }
                catch (Exception ex)
                {
                    workEventArgs.Result = ex.Message;
                }
            }
            else if ((string)workEventArgs.Argument == "Disconnect")
            {
                // Disconnect from the reader
                try
                {
                    if (Impinj_IsConnected)
                    {
                        // Handlers are removed before the disconnect, so a reader being closed no
                        // longer calls into this window. The next connect attaches them again.
                        Impinj_ReaderAPI.ReaderStarted -= Impinj_ReaderAPI_ReaderStarted;
                        Impinj_ReaderAPI.ReaderStopped -= Impinj_ReaderAPI_ReaderStopped;
                        Impinj_ReaderAPI.TagOpComplete -= Impinj_ReaderAPI_TagOpCompleted;
                        Impinj_ReaderAPI.TagsReported -= Impinj_ReaderAPI_TagsReported;

                        Impinj_ReaderAPI.Disconnect();
                        Impinj_IsConnected = false;

                        // hopefully this is safe if since we control when this function is called
                        Impinj_ReaderAPI = null;
                    }
                    workEventArgs.Result = "Disconnect Succeed";
                }
                catch (OctaneSdkException ex)
                {
                    workEventArgs.Result = ex.Message;
                }
            }
        }

        private void Impinj_Async_OpenCloseConnection_Completed(object sender, RunWorkerCompletedEventArgs connectEventArgs)
        {
            if (connectEventArgs.Result.ToString() == "Connect Succeed")
            {
                OpenCloseButtonText = CloseText;
                TcpStatusText = "TCP Status: Open";
                AppendMessageToStatusBox(string.Format("{0}: {1}", TcpStatusText, connectEventArgs.Result));
                AppendMessageToStatusBox("Setup RoSpecs");
                
                // A fresh connection starts from the reader's default settings. The read sequence
                // is built, and then the four event handlers are attached.
                Settings settings = Impinj_ReaderAPI.QueryDefaultSettings();
                Impinj_SetupEventsAndSettings(settings);
                
                Impinj_ReaderAPI.ReaderStarted += Impinj_ReaderAPI_ReaderStarted;
                Impinj_ReaderAPI.ReaderStopped += Impinj_ReaderAPI_ReaderStopped;
                Impinj_ReaderAPI.TagOpComplete += Impinj_ReaderAPI_TagOpCompleted;
                Impinj_ReaderAPI.TagsReported += Impinj_ReaderAPI_TagsReported;

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        TcpStatusText = "Connected to " + TextBoxIpAddress.Text;
                        AppendMessageToStatusBox("Connected to " + TextBoxIpAddress.Text);
                        EnableOpenClose = true;
                        EnableConfigButton = true;
                        EnableReadButton = true;
                        EnableStopButton = false;
                    }
                    catch (Exception ex)
                    {
                        _logger.Exception(ex, "Exception updating status text");
                    }
                }));
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        TcpStatusText = "TCP Status: Closed";
                        OpenCloseButtonText = OpenText;
                        EnableOpenClose = true;
                        EnableReadButton = false;
                        EnableStopButton = false;

                        if (connectEventArgs.Result.ToString() != "Disconnect Succeed")
                        {
                            AppendMessageToStatusBox(connectEventArgs.Result.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Exception(ex, "Exception updating status text");
                    }
                }));
            }
        }
        #endregion
        #endregion

        #region UI Output
        /// <summary>
        /// LLRP inventory updates come from the manager on another thread. On the UI thread, the
        /// row is found by EPC and then replaced or added.
        /// </summary>
        private void HandleTagInventoryUpdatedEvent(object sender, TagInfoEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    int listIndex = -1;

                    foreach(TagInfoWrapper item in UITagInfoList)
                    {
                        if (item.Epc == e.TagInfo.Epc)
                        {
                            listIndex = UITagInfoList.IndexOf(item);
                            break;
                        }
                    }

                    if (listIndex == -1)
                    {
                        AddTagToUITagInfoList(e.TagInfo);
                    }
                    else
                    {
                        UITagInfoList[listIndex] = e.TagInfo;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Exception(ex, "Exception updating UITagInfoList");
                }
            }));
        }

        /// <summary>
        /// A null TagMemory marks a failed read, and only the message is logged. Otherwise the grid
        /// header and rows are replaced.
        /// </summary>
        private void HandleTagMemoryReadEvent(object sender, TagMemoryEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.TagMemory == null)
                {
                    AppendMessageToStatusBox("Read Memory error: " + e.Message);
                    return;
                }

                AppendMessageToStatusBox("Read Memory " + e.Message);

                try
                {
                    TagMemoryEpc = "EPC: " + e.EPC;
                    TagMemoryList = new ObservableCollection<TagMemoryWrapper>(e.TagMemory);
                }
                catch (Exception ex)
                {
                    _logger.Exception(ex, "Exeption updating TagMemoryList");
                }
            }));
        }

        /// <summary>
        /// After an LLRP write result, an Erase started from the row buttons is followed by a
        /// start-time write to the same EPC. The flag is cleared first, so the start-time write's
        /// own result does not start another one.
        /// </summary>
        private void HandleTagMemoryWriteEvent(object sender, TagWriteEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.Success == false)
                {
                    AppendMessageToStatusBox("Write Memory Error: " + e.Message);
                }
                else
                {
                    AppendMessageToStatusBox("Write Memory success");
                }

                // if erasing memory also first write the start time
                if (_isErasingMemory)
                {
                    _isErasingMemory = false;

                    AppendMessageToStatusBox("Setting " + e.EPC + " time");
                    LLRP.LlrpManager.Instance.WriteTagStartTime(LLRP_Command_Callback, e.EPC);
                }
            }));
        }

        // Callback - Async
        void HandleReaderEventNotification(MSG_READER_EVENT_NOTIFICATION msg)
        {
            _logger.Info("OnReaderEventNotification event received.");
            _logger.Debug("OnReaderEventNotification event Msg:{0}", msg?.ReaderEventNotificationData);
           
            // Once the manager marks the operation complete, notifications are ignored. Otherwise
            // the end of an AISpec is reported as that operation timing out.
            if (LLRP.LlrpManager.Instance.OperationComplete)
            {
                return;
            }

            PARAM_AISpecEvent aiSpecEvent = msg?.ReaderEventNotificationData.AISpecEvent;

            if (aiSpecEvent == null || aiSpecEvent.EventType != ENUM_AISpecEventType.End_Of_AISpec)
                return;

            string operation = string.Empty;

            // Maps the ROSpec IDs listed here to the operation named in the log. An AISpec end for
            // any other ID logs nothing.
            switch (aiSpecEvent.ROSpecID)
            {
                case (uint)LLRP.LlrpManager.RoSpecOperation.WriteTagFlags:
                    operation = "Write Flags";
                    break;

                case (uint)LLRP.LlrpManager.RoSpecOperation.ReadTagMemory:
                    operation = "Read Memory";
                    break;

                case (uint)LLRP.LlrpManager.RoSpecOperation.WriteTagStartTime:
                    operation = "Write Start Time";
                    break;

                case (uint)LLRP.LlrpManager.RoSpecOperation.WriteSensorInterval:
                    operation = "Write Sensor Interval";
                    break;

                default:
                    break;
            }

            if (!string.IsNullOrEmpty(operation))
            {
                AppendMessageToStatusBox(operation + " Timeout");
            }


        }
        #endregion

        #region LLRP Reader functions
        /// <summary>
        /// Set by the open callback. TCPConnected reads it to gate the Configure, Read and Stop
        /// buttons.
        /// </summary>
        private bool LLRP_Is_Connected;

        #region ReaderAPI Event Functions
        /// <summary>
        /// The result of the open arrives at LLRP_OpenConnection_Callback.
        /// </summary>
        private void LLRP_OpenConnection()
        {
            LLRP.LlrpManager.Instance.OpenReaderConnection(_readerAddress, LLRP_OpenConnection_Callback);
        }

        private void LLRP_CloseConnection()
        {
            LLRP.LlrpManager.Instance.CloseReaderConnection(LLRP_CloseConnection_Callback);
        }
        #endregion

        #region UI Page Functions
        /// <summary>
        /// The LLRP dialog receives no reader state from this window. The caller logs its
        /// ReturnMessage.
        /// </summary>
        private string LLRP_ConfigureReaderDialog()
        {
            var configWindow = new ValbeVia.ReaderConfig.ReaderConfiguration();

            configWindow.Owner = App.Current.MainWindow;
            configWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            configWindow.ShowDialog();

            return configWindow.ReturnMessage;
        }
        #endregion

        #region Inventory
        /// <summary>
        /// ReadTags only sends the request, so true means it was sent without an exception. The
        /// outcome arrives later through LLRP_Command_Callback.
        /// </summary>
        private bool LLRP_ReadInInventory()
        {
            try
            {
                LLRP.LlrpManager.Instance.ReadTags(LLRP_Command_Callback);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Stops every ROSpec. Inventory stop uses it, and so do the LLRP read and write paths when
        /// an inventory is running.
        /// </summary>
        private bool LLRP_StopInventory()
        {
            try
            {
                LLRP.LlrpManager.Instance.StopRoSpec(LLRP_Command_Callback, LLRP.LlrpManager.RoSpecOperation.All);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return false;
            }
        }
        #endregion
        #region Set Tag
        /// <summary>
        /// The manager builds and sends the write. The tag type and the flag byte from SetTagFlag
        /// are passed along with it.
        /// </summary>
        private bool LLRP_SetTagFlags(TagInfoWrapper tagInfo, ProgramConstants.WriteFlagActions flag, string flagBits)
        {
            try
            {
                LLRP.LlrpManager.Instance.SetFlags(LLRP_Command_Callback, tagInfo.Epc, tagInfo.TagType, flag, flagBits);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return false;
            }
        }

        private bool LLRP_SetInterval(TagInfoWrapper tagInfo, ushort sensorSampleInterval)
        {
            try
            {
                LLRP.LlrpManager.Instance.WriteSensorInterval(LLRP_Command_Callback, tagInfo.Epc, sensorSampleInterval);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return false;
            }
        }
        #endregion

        #region UI Background Workers
        /// <summary>
        /// On success, marks the connection, enables Configure and sends the ROSpec setup; its
        /// result arrives at LLRP_ConfigureReader_Callback, which enables Read. On failure, only
        /// Open is re-enabled.
        /// </summary>
        private void LLRP_OpenConnection_Callback(bool success, string message)
        {
            OpenCloseButtonText = success ? CloseText : OpenText;
            LLRP_Is_Connected = success;
            TcpStatusText = string.Format("TCP Status: {0}", success ? OpenText : "Error");
            AppendMessageToStatusBox(TcpStatusText + ": " + message);

            if (success)
            {
                EnableConfigButton = true;
                TcpStatusText = "TCP Status: Connected";
                LLRP.LlrpManager.Instance.SetupRoSpecs(LLRP_ConfigureReader_Callback);
            }
            else
            {
                EnableConfigButton = false;
                EnableOpenClose = true;
            }
        }

        /// <summary>
        /// Marks the connection closed, greys out Configure, Read and Stop, resets the button to
        /// Open, re-enables it and logs whether the close succeeded.
        /// </summary>
        private void LLRP_CloseConnection_Callback(bool success)
        {
            LLRP_Is_Connected = false;
            EnableConfigButton = false;
            EnableReadButton = false;
            EnableStopButton = false;
            EnableOpenClose = true;

            OpenCloseButtonText = OpenText;
            string msg = success ? "Closed" : "Error Closing";
            _logger.Info("LLRP Manager TCP connection: " + msg);
        }

        /// <summary>
        /// Shared completion for LLRP reads, stops, flag and interval writes and memory reads. It
        /// restores Read and Stop from _isReadingTags, logs the command name, and on a timeout
        /// while connected closes the connection.
        /// </summary>
        private void LLRP_Command_Callback(bool status, string command)
        {
            EnableOpenClose = true;
            EnableReadButton = !_isReadingTags;
            EnableStopButton = _isReadingTags;

            string msg = status ? "command sent" : "command timeout";
            AppendMessageToStatusBox(command + " " + msg);

            // if timeout while we are connected close the connection
            if (!status && LLRP.LlrpManager.Instance.IsConnected)
            {
                LLRP.LlrpManager.Instance.CloseReaderConnection(LLRP_CloseConnection_Callback);
            }
        }

        /// <summary>
        /// Read is enabled only when the ROSpec setup succeeded. A timeout while connected closes
        /// the connection.
        /// </summary>
        private void LLRP_ConfigureReader_Callback(bool success)
        {
            EnableOpenClose = true;
            EnableReadButton = success;
            string msg = success ? "complete" : "command timout!";
            AppendMessageToStatusBox("Setup RoSpecs " + msg);

            // if timeout close the connection
            if (!success && LLRP.LlrpManager.Instance.IsConnected)
            {
                LLRP.LlrpManager.Instance.CloseReaderConnection(LLRP_CloseConnection_Callback);
            }
        }

        /// <summary>
        /// Re-enables Open and logs the stop result. A timeout while connected closes the
        /// connection.
        /// </summary>
        private void LLRP_StopInventory_Callback(bool status)
        {
            EnableOpenClose = true;

            string msg = status ? "command sent" : "Command timeout";
            AppendMessageToStatusBox("Stop " + msg);

            // if timeout close the connection
            if (!status && LLRP.LlrpManager.Instance.IsConnected)
            {
                LLRP.LlrpManager.Instance.CloseReaderConnection(LLRP_CloseConnection_Callback);
            }
        }

        /// <summary>
        /// Closes the connection when a restart timed out while connected. A success changes
        /// nothing.
        /// </summary>
        private void LLRP_RestartRead_Callback(bool status)
        {
            // if timeout close the connection
            if (!status && LLRP.LlrpManager.Instance.IsConnected)
            {
                LLRP.LlrpManager.Instance.CloseReaderConnection(LLRP_CloseConnection_Callback);
            }
        }
        #endregion
        #endregion
    }
}
