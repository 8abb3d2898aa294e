/*
 * Runs a firmware-programming station window. It loads XML configuration, opens a relay board and
 * optionally a PLC, and then runs one programming cycle per board. A cycle (Start) reads the PCB
 * barcode from PLC data registers and can check the previous process through a SQL Server stored
 * procedure. It then programs either a Main board through an external remote tool or a Secondary
 * board through cyclone_control_api, writes a CSV log, can send the result to MES, and hands OK/NG
 * back to the handler. With the handler on, a background loop polls two channels' START and DONE
 * devices and runs Start when a START rises; without it, the Start button runs Start on a task.
 * All PLC access goes through the single actUtlType field shared by the UI and polling threads,
 * and model names travel between PC and PLC as ASCII packed two characters per 16-bit word, low
 * byte first.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;
using System.Timers;
using BkLogger;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.ComponentModel;
using System.Windows.Documents;
using Microsoft.Win32;
using ActUtlTypeLib;
using BKARCMProgrammer.Properties;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;
using System.Security.Policy;

namespace BKARCMProgrammer
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
	{
        /// <summary>
        /// Single PLC connection object shared by the UI thread (startup, model selection, handler
        /// toggle) and the polling task. Only WriteDeviceBlock2 takes thisLock around its call.
        /// Device names passed to it are the strings held in PLCInterface.
        /// </summary>
        ActUtlType actUtlType = new ActUtlType();
        /// <summary>
        /// Two handler channels: index 0 is channel 1 and index 1 is channel 2 in the polling loop.
        /// ReadPLCInterface fills the slots from XML, and they are null until it has run.
        /// </summary>
        private PLCInterface[] plcInterfaceList = new PLCInterface[2];

        /// <summary>
        /// All four paths are built from the current working directory when the window is
        /// constructed, so the Config folder must sit under the directory the program is started
        /// from.
        /// </summary>
        public readonly string ModelConfFile = System.Environment.CurrentDirectory + "\\Config\\RCM_Models.xml";
        public readonly string ConfigFile = System.Environment.CurrentDirectory + "\\Config\\Config.xml";
        public readonly string dbInfoFile = System.Environment.CurrentDirectory + "\\Config\\db.xml";
        public readonly string MESDataFile = System.Environment.CurrentDirectory + "\\Config\\MESData.xml";

        /// <summary>
        /// Opened in Window_ContentRendered and closed in Window_Closing. StartMain switches
        /// channels 1 and 2 around the Main download, and StartSecondary and a Secondary model
        /// selection switch every channel off.
        /// </summary>
        RelayWrapper.Relay8CH relayHandler = new RelayWrapper.Relay8CH();
		/// <summary>
		/// Loop flag for ReadPLCDataProc: StartRead sets it and PLCClose clears it. The loop checks
		/// it once per pass, so polling ends after the pass in progress, including any OnStart that
		/// pass is running.
		/// </summary>
		bool bPLCReading = false;

        /// <summary>
        /// Current model and MES data. Model selection shows them, Start and the database methods
        /// read them, and InsertDb may write default codes back into mesData.
        /// </summary>
        public ModelInfo modelInfo = new ModelInfo();
        public MESData mesData = new MESData();
        /// <summary>
        /// Filled by ReadDBInfo before each database use; CheckPreprocess and SaveToDB build their
        /// connection strings from it.
        /// </summary>
        DBConf dbConf;
		public  Config config;

        /// <summary>
        /// Reset and restarted at the top of each Start and read for the elapsed-time label after
        /// each major step.
        /// </summary>
        Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Its Elapsed handler, T32Timer_Elapsed, stops it after the first tick.
        /// </summary>
        private System.Timers.Timer t32Timer = new System.Timers.Timer();
        object thisLock = new object();
        /// <summary>
        /// Set by FetchBarcode and read by the CSV file name, CheckPreprocess and InsertDb in the
        /// same run. It is null until FetchBarcode first runs, and string concatenation treats that
        /// as empty.
        /// </summary>
        private string Barcode;
        /// <summary>
        /// Model list loaded from ModelConfFile with NAME as primary key. It is passed to ModelForm
        /// and SelectModelForm, and replaced by ModelForm's table after editing.
        /// </summary>
        public DataTable modelTable;
        /// <summary>
        /// Task running ReadPLCDataProc; StartRead checks it so that a second loop is not started
        /// while one is still running.
        /// </summary>
        private Task plcReadTask;

        /// <summary>
        /// Picks the status icon in SetPLCStatusIcon: NG shows the red resource, OK the green one,
        /// DEFAULT the gray one.
        /// </summary>
        private enum STATUS
        {
            NG,
            OK,
            DEFAULT
        }

        /// <summary>
        /// Selects the logical station before opening. A return code of 0 from Open means
        /// connected, and any other code gives false. Callers try station 1 up to three times in a
        /// row.
        /// </summary>
        public bool PLCOpen(int stationNumber)
        {
            actUtlType.ActLogicalStationNumber = stationNumber;
            if (actUtlType.Open() == 0)
                return true;
            return false;
        }
        /// <summary>
        /// Reads nine consecutive D words, two characters each with the low byte first, then trims
        /// trailing NULs. Example: MODELINFO[0] = "D1200" with selected_idx 1 reads D1200 to D1208,
        /// and a word 0x4241 adds 'A' then 'B'. SetModeltoPLC packs names the same way, so a name
        /// of up to 18 characters written there reads back unchanged.
        /// </summary>
        public string FetchModelName(PLCInterface plcInterface, int selected_idx)
        {
            int iValue = 0;
            // MODELINFO entries are device names such as "D1200"; Substring(1) drops the leading
            // device letter so the numeric part can be incremented word by word. selected_idx is
            // 1-based; a model ID of 0 or above the MODELINFO length names no block and gives an
            // empty name.
            if (selected_idx < 1 || selected_idx > plcInterface.MODELINFO.Length)
                return "";
            int iStartAddr = int.Parse(plcInterface.MODELINFO[selected_idx-1].Substring(1));
            string modelName = "";

            // 1 word = 2 characters
            for (int i = 0; i < 9; i++)
            {
                // ToString("D4") pads the address to four digits, so address 50 becomes D0050.
                actUtlType.GetDevice("D" + iStartAddr.ToString("D4"), out iValue);

                modelName += (char)(iValue & 0xFF);
                modelName += (char)((iValue >> 8) & 0xFF);
                iStartAddr++;
            }

            // Words past the end of a shorter name hold zero, which gives NUL pairs that TrimEnd
            // removes; SetModelToHandler zeroes the block before each write so this holds.
            modelName = modelName.TrimEnd('\0');
            return modelName;
        }
        /// <summary>
        /// Stores the channel list used by the loop and sets the run flag before starting, so a
        /// newly started loop sees bPLCReading true on its first check.
        /// </summary>
        public void StartRead(PLCInterface[] plcInterface)
        {
            this.plcInterfaceList = plcInterface;
            bPLCReading = true;
            // The polling loop runs on a pool thread, so every UI update inside it has to go
            // through the Dispatcher. A loop that is still running, for example inside OnStart
            // when the handler was switched off, goes on polling, so only one loop runs.
            if (plcReadTask == null || plcReadTask.IsCompleted)
                plcReadTask = Task.Run(() => ReadPLCDataProc());
        }

        /// <summary>
        /// Polls both channels roughly every 100 ms. Each channel has a start latch and a done
        /// latch, so a START or DONE value of 1 is acted on once per rise, not on every pass while
        /// it stays 1. START sets the start latch and clears the done latch, and DONE does the
        /// reverse. OnStart runs the whole cycle on this thread, so neither channel is polled again
        /// until it returns.
        /// </summary>
        private void ReadPLCDataProc()
        {
            int Value1;
            int Value2;
            
            bool bStartFlag1 = false;
            bool bStartFlag2 = false;

            bool bDoneFlag1 = false;
            bool bDoneFlag2 = false;

            int SetStat = 0;

            DisplayText("핸들러 통신 시작합니다.", true);

            // Writes 6 to both READY devices before the first pass; the same value is written
            // again after each DONE.
            actUtlType.SetDevice(this.plcInterfaceList[0].READY, 6);
            actUtlType.SetDevice(this.plcInterfaceList[1].READY, 6);
            while (bPLCReading)
            {
                // 상태 표시등
                if(SetStat%10 < 5)
                    SetPLCStatusIcon(ImgPlcStatus, STATUS.DEFAULT);
                else SetPLCStatusIcon(ImgPlcStatus, STATUS.OK);
                // The icon is gray for five passes and green for the next five, so with the 100 ms
                // sleep it blinks about once a second while the loop runs.
                SetStat++;

                // 1번 채널 시작
                actUtlType.GetDevice(this.plcInterfaceList[0].START, out Value1);
                // Example: START reads 1 on one pass, OnStart runs and bStartFlag1 becomes true,
                // and START still reading 1 on the next pass is ignored. Only a DONE of 1 clears
                // the latch for the next START.
                if (!bStartFlag1 && Value1 == 1)
                {
                    BkLogger.Logger.Instance.Debug("[PLC RX] 1 START " );
                    int ModelID = -1;
                    // MODELID holds the 1-based block number that SetModelToHandler wrote, which
                    // FetchModelName maps back to a MODELINFO entry.
                    actUtlType.GetDevice(this.plcInterfaceList[0].MODELID, out ModelID);
                    OnStart(this.plcInterfaceList[0], ModelID);
                    bStartFlag1 = true;
                    bDoneFlag1 = false;
                }
                // 2번 채널 시작
                actUtlType.GetDevice(this.plcInterfaceList[1].START, out Value2);
                if (!bStartFlag2 && Value2 == 1)
                {
                    BkLogger.Logger.Instance.Debug("[PLC RX] 2 START" );
                    int ModelID = -1;
                    actUtlType.GetDevice(this.plcInterfaceList[1].MODELID, out ModelID);
                    OnStart(this.plcInterfaceList[1], ModelID);                
                    bStartFlag2 = true;
                    bDoneFlag2 = false;
                }

                // 1번 채널 결과 받기
                actUtlType.GetDevice(this.plcInterfaceList[0].DONE, out Value1);
                // On DONE the OK, NG and COMPLETE devices are zeroed before READY is written, so
                // the next cycle starts from cleared result devices.
                if (!bDoneFlag1 && Value1 == 1)
                {
                    BkLogger.Logger.Instance.Debug("[PLC RX] 1 DONE " );
                    actUtlType.SetDevice(this.plcInterfaceList[0].OK, 0);
                    actUtlType.SetDevice(this.plcInterfaceList[0].NG, 0);
                    actUtlType.SetDevice(this.plcInterfaceList[0].COMPLETE, 0);
                    BkLogger.Logger.Instance.Debug($"[PLC TX] 1 OK,NG 0." );
                    
                    actUtlType.SetDevice(this.plcInterfaceList[0].READY, 6);
                    BkLogger.Logger.Instance.Debug($"[PLC TX] 1 Ready" );
                    bDoneFlag1 = true;
                    bStartFlag1 = false;
                }
                // 2번 채널 결과 받기
                actUtlType.GetDevice(this.plcInterfaceList[1].DONE, out Value2);
                if (!bDoneFlag2 && Value2 == 1)
                {
                    BkLogger.Logger.Instance.Debug("[PLC RX] 2 DONE " );
                    actUtlType.SetDevice(this.plcInterfaceList[1].OK, 0);
                    actUtlType.SetDevice(this.plcInterfaceList[1].NG, 0);
                    actUtlType.SetDevice(this.plcInterfaceList[1].COMPLETE, 0);
                    BkLogger.Logger.Instance.Debug($"[PLC TX] 2 OK,NG 0." );

                    actUtlType.SetDevice(this.plcInterfaceList[1].READY, 6);
                    BkLogger.Logger.Instance.Debug($"[PLC TX] 2 Ready" );
                    bDoneFlag2 = true;
                    bStartFlag2 = false;
                }

                Thread.Sleep(100);
            }

            // Reached once bPLCReading is false; the icon is left gray.
            SetPLCStatusIcon(ImgPlcStatus, STATUS.DEFAULT);
            DisplayText("핸들러 통신 종료.", true);
        }
        /// <summary>
        /// Writes 8 to OK or 9 to NG, then 7 to COMPLETE, so the result device already holds its
        /// value when COMPLETE changes. The loop's DONE branch later resets all three to 0.
        /// </summary>
        private void WriteResult(PLCInterface plcInterface, bool bOK)
        {
            if (bOK)
                actUtlType.SetDevice(plcInterface.OK, 8);                
            else
                actUtlType.SetDevice(plcInterface.NG, 9);
            actUtlType.SetDevice(plcInterface.COMPLETE, 7);
        }
        /// <summary>
        /// Clears the loop flag, which ends ReadPLCDataProc after its current pass, and closes the
        /// PLC connection.
        /// </summary>
        private void PLCClose()
        {
            bPLCReading = false;
            actUtlType.Close();
        }

        public MainWindow()
		{
			InitializeComponent();			
        }
        /// <summary>
        /// Invoke is synchronous, so a background caller waits until the UI thread has updated
        /// txtNotify. With bAppend false the whole text is replaced; Start passes an empty message
        /// that way to clear the log at the start of each run. Every message also goes to the
        /// logger at Info level.
        /// </summary>
        public void DisplayText(string msg, bool bAppend = true)
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {

                if (bAppend)
                {
                    txtNotify.AppendText(msg + "\r\n");
                    txtNotify.ScrollToEnd();
                }
                else
                    txtNotify.Text = msg;

                Logger.Instance.Info(msg);
            }));
		}
        /// <summary>
        /// Start uses this for the result label: Gainsboro with empty text at the start of a run,
        /// then MediumSeaGreen with OK or Salmon with NG at the end.
        /// </summary>
        private void SetLableBackground(Label component, System.Windows.Media.Color color, string text)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                SolidColorBrush br = new SolidColorBrush(color);
                component.Background = br;
                component.Content = text;
            }));
        }
        /// <summary>
        /// Converts the chosen icon resource to a bitmap, encodes it as PNG into a memory stream
        /// and decodes that into a BitmapFrame on the caller's thread. Only the Source assignment
        /// is dispatched to the UI thread. The polling loop calls this on every pass.
        /// </summary>
        private void SetPLCStatusIcon(System.Windows.Controls.Image imgControl, STATUS status)
        {
            BitmapFrame bmpFrame = null;

            switch (status)
            {
                case STATUS.OK:
                    using (Bitmap bitmap = Properties.Resources.green.ToBitmap())
                    {
                        MemoryStream memoryStream = new MemoryStream();
                        bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                        bmpFrame = BitmapFrame.Create(memoryStream);
                    }
                    break;
                case STATUS.NG:
                    using (Bitmap bitmap = Properties.Resources.red.ToBitmap())
                    {
                        MemoryStream memoryStream = new MemoryStream();
                        bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                        bmpFrame = BitmapFrame.Create(memoryStream);
                    }
                    break;
                case STATUS.DEFAULT:
                    using (Bitmap bitmap = Properties.Resources.gray.ToBitmap())
                    {
                        MemoryStream memoryStream = new MemoryStream();
                        bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                        bmpFrame = BitmapFrame.Create(memoryStream);
                    }
                    break;
            }
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                imgControl.Source = bmpFrame;
            }));
        }
        /// <summary>
        /// Same conversion as SetPLCStatusIcon, using the checked or unchecked icon; it shows the
        /// UseDB setting.
        /// </summary>
        private void SetStatusIcon(System.Windows.Controls.Image imgControl, bool status)
        {
            BitmapFrame bmpFrame = null;

            if(status)
            {
                using (Bitmap bitmap = Properties.Resources._checked.ToBitmap())
                {
                    MemoryStream memoryStream = new MemoryStream();
                    bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                    bmpFrame = BitmapFrame.Create(memoryStream);
                }
            }
            else
            {
                using (Bitmap bitmap = Properties.Resources._unchecked.ToBitmap())
                {
                    MemoryStream memoryStream = new MemoryStream();
                    bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                    bmpFrame = BitmapFrame.Create(memoryStream);
                }
            }
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                imgControl.Source = bmpFrame;
            }));
        }
        /// <summary>
        /// Sets the bar value on every call. bDone also swaps the bar for the result label: OK runs
        /// end with ReportProgress(100, true), and NG runs make the same swap directly in Start.
        /// </summary>
        private void ReportProgress(int i, bool bDone = false)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                progressbar.Value= i;
                if (bDone)
                {
                    lblResult.Visibility = Visibility.Visible;
                    progressbar.Visibility = Visibility.Hidden;
                }
            }));
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            progressbar.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Startup sequence after the window first renders. Config must load first because the
        /// relay port, UseDB, UsePLC and the PC name used by ReadPLCInterface all come from it. A
        /// missing or unreadable Config.xml, or MESData.xml when UseDB is on, ends the process. If
        /// the relay board fails to open, the method returns early and the PLC setup and model
        /// table load are skipped.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            DisplayText("\r\n--------------- 프로그램을 시작합니다 ----------------");

            string error = "";
            config = ReadConfig(ref error);
            if (config == null)
            {
                MessageBox.Show(error);
                System.Environment.Exit(0);
            }
            // The UseDB indicator reflects the freshly loaded config.
            SetStatusIcon(imgUseDB, config.UseDB);

            if (config.UseDB) {
                if (!ReadMESData(ref error))
                {
                    MessageBox.Show(error);
                    System.Environment.Exit(0);
                }
            }
            else
            {
                Panel1.Visibility = Visibility.Collapsed;
            }

            // The port text goes to OpenDevice as an ANSI string in unmanaged memory along with
            // its length, and the buffer is freed on both branches once OpenDevice has returned.
            string Params = "&&&&" + config.RelayPort;

            IntPtr ptr = Marshal.StringToHGlobalAnsi(Params);
            if (!relayHandler.OpenDevice(ptr, Params.Length))
            {
                DisplayText("Failed to open relay " + config.RelayPort);
                Marshal.FreeHGlobal(ptr);
                return;
            }
            else
            {
                DisplayText("Relay connected.");
                Marshal.FreeHGlobal(ptr);
            }


            // PLC 
            if (config.UsePLC)
            {
                // Three attempts at logical station 1 with no pause between them. A PLC that stays
                // closed only raises a message, and startup carries on without the handler.
                bool bConnected = false;
                if (ReadPLCInterface(ref error))
                {
                    if (!PLCOpen(1))
                    {
                        if (!PLCOpen(1))
                        {
                            if (!PLCOpen(1))
                            {
                                MessageBox.Show("PLC 연결 실패! 네트워크를 확인하세요.");
                            }
                            else { DisplayText("PLC connected."); bConnected = true; }
                        }
                        else { DisplayText("PLC connected."); bConnected = true; }
                    }
                    else { DisplayText("PLC connected."); bConnected = true; }
                }
                else
                {
                    MessageBox.Show(error);
                    System.Environment.Exit(0);
                }

                // On connect, the result devices of both channels are zeroed. Setting IsChecked
                // from code does not raise Click, so cmbUseHandler_Click and InitPLC do not run
                // here and polling is not started; btnStart_Click starts it later.
                if (bConnected)
                {
                    actUtlType.SetDevice(plcInterfaceList[0].OK, 0);
                    actUtlType.SetDevice(plcInterfaceList[0].NG, 0);
                    actUtlType.SetDevice(plcInterfaceList[0].COMPLETE, 0);

                    actUtlType.SetDevice(plcInterfaceList[1].OK, 0);
                    actUtlType.SetDevice(plcInterfaceList[1].NG, 0);
                    actUtlType.SetDevice(plcInterfaceList[1].COMPLETE, 0);

                    cmbUseHandler.IsChecked = true;
                }
            }


            // When the model file exists, its first table becomes modelTable with NAME as primary
            // key, and setting that key throws if two rows share a NAME or one is null. Without
            // the file, modelTable stays an empty table with no columns.
            modelTable = new DataTable();
            if (System.IO.File.Exists(ModelConfFile))
            {
                DataSet dataSet = new DataSet();
                dataSet.ReadXml(ModelConfFile);

                modelTable = dataSet.Tables[0];
                modelTable.PrimaryKey = new DataColumn[] { modelTable.Columns["NAME"] };
            }
            DisplayText("생산 모델을 선택한 후 시작을 눌러주세요.");
            lblResult.Content = "Ready";
        }

        /// <summary>
        /// Opens the PLC with the same three-attempt pattern as startup. On success the polling
        /// task starts before the device resets are written, and the start button is disabled
        /// because cycles then come from the handler. Returns whether the PLC opened.
        /// </summary>
        bool InitPLC()
        {
            bool bConnected = false;
            if (!PLCOpen(1))
            {
                if (!PLCOpen(1))
                {
                    if (!PLCOpen(1))
                    {
                        MessageBox.Show("PLC 연결 실패! 네트워크를 확인하세요.");
                    }
                    else { DisplayText("PLC connected."); bConnected = true; }
                }
                else { DisplayText("PLC connected."); bConnected = true; }
            }
            else { DisplayText("PLC connected."); bConnected = true; }

            if (bConnected)
            {
                StartRead(plcInterfaceList);

                actUtlType.SetDevice(plcInterfaceList[0].OK, 0);
                actUtlType.SetDevice(plcInterfaceList[0].NG, 0);
                actUtlType.SetDevice(plcInterfaceList[0].COMPLETE, 0);
                actUtlType.SetDevice(plcInterfaceList[0].READY, 6);

                actUtlType.SetDevice(plcInterfaceList[1].OK, 0);
                actUtlType.SetDevice(plcInterfaceList[1].NG, 0);
                actUtlType.SetDevice(plcInterfaceList[1].COMPLETE, 0);
                actUtlType.SetDevice(plcInterfaceList[1].READY, 6);

                btnStart.IsEnabled = false;
            }

            return bConnected;
        }

        /// <summary>
        /// Called on the polling thread. The model name read from the PLC is only displayed; Start
        /// works from the modelInfo chosen on the PC.
        /// </summary>
        public void OnStart(PLCInterface plcInterface, int selectedModelId)
        {
            string model = FetchModelName(plcInterface, selectedModelId);
            
            DisplayText(model);
            Start(plcInterface);
        }
        void ReadModelLists()
        {
           
        }
        /// <summary>
        /// Checking the admin box asks for a login, and a cancelled or failed login unchecks the
        /// box again. Unchecking it disables the model, handler and config controls.
        /// </summary>
        private void SetAdmin_Click(object sender, RoutedEventArgs e)
        {
            if (SetAdmin.IsChecked == true)
            {
                LoginForm loginForm = new LoginForm();
                
                if (loginForm.ShowDialog() == true)
                {
                    SetConfig.IsEnabled = true;
                    btnEditModel.IsEnabled = true;
                    cmbUseHandler.IsEnabled = true;
                    SetConfig.IsEnabled = true;
                }
                else
                    SetAdmin.IsChecked = false;
            }
            else
            {
                btnEditModel.IsEnabled = false;
                cmbUseHandler.IsEnabled = false;
                SetConfig.IsEnabled = false;
            }
        }
        /// <summary>
        /// Disables the same three controls whenever it runs while the box is unchecked.
        /// </summary>
        private void SetAdmin_Changed(object sender, RoutedEventArgs e)
        {
            if (SetAdmin.IsChecked == false)
            {
                btnEditModel.IsEnabled = false;
                cmbUseHandler.IsEnabled = false;
                SetConfig.IsEnabled = false;
            }
        }
        /// <summary>
        /// After the dialog reports a save, the config is reloaded, the UseDB icon is refreshed,
        /// and admin mode is left by unchecking SetAdmin.
        /// </summary>
        private void SetConfig_Click(object sender, RoutedEventArgs e)
        {
            ConfigForm configForm = new ConfigForm();
            configForm.Owner = this;
            configForm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            configForm.ShowDialog();
            if(configForm.DialogResult == true)
            {
                string error = "";
                // Config is reloaded from disk after the dialog saves it. A failed read keeps the
                // config that the dialog has just edited and saved.
                Config readConfig = ReadConfig(ref error);
                if (readConfig == null)
                {
                    DisplayText("Failed to read config! " + error);
                    
                }
                else
                    config = readConfig;
                SetStatusIcon(imgUseDB, config.UseDB);
                SetAdmin.IsChecked = false;

            }
        }
        /// <summary>
        /// modelTable is taken back from the form whatever the dialog result, so the form's table
        /// is kept even after a cancel.
        /// </summary>
        private void btnEditModel_Click(object sender, RoutedEventArgs e)
        {

            ModelForm modelForm = new ModelForm(modelTable);
            modelForm.Owner = this;
            modelForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            modelForm.ShowDialog();
            modelTable = modelForm.modelTable;
        }
        /// <summary>
        /// Reads 30 words from the BARCODE start address, giving up to 60 characters with the low
        /// byte of each word first, and trims trailing NULs. The text goes into the Barcode field.
        /// Example: BARCODE "D1300" reads D1300 to D1329.
        /// </summary>
        public bool FetchBarcode(PLCInterface plcInterface)
        {
            int iValue = 0;
            int iStartAddr = int.Parse(plcInterface.BARCODE .Substring(1));
            Barcode = "";

            //30 words
            //60 characters
            for (int i = 0; i < 30; i++)
            {
                actUtlType.GetDevice("D" + iStartAddr.ToString("D4"), out iValue);

                Barcode += (char)(iValue & 0xFF);
                Barcode += (char)((iValue >> 8) & 0xFF);
                iStartAddr++;
            }
            Barcode = Barcode.TrimEnd('\0');
            return true;
        }
        /// <summary>
        /// Writes iSize 16-bit words starting at szDevice, with iData as the first element of the
        /// caller's array passed by reference. An exception is shown in a message box and gives
        /// false; otherwise a return code of 0 means success.
        /// </summary>
        public bool WriteDeviceBlock2(string szDevice, int iSize, ref short iData)
        {
            int ret = -1;
            lock (thisLock)
            {
                try
                {
                    ret = actUtlType.WriteDeviceBlock2(szDevice, iSize, ref iData);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            if (ret == 0)
                return true;
            else return false;

        }
        /// <summary>
        /// Packs the name as ASCII, two characters per word with the first character in the low
        /// byte, and writes ceil(length/2) words starting at sAddress. Example: "ABC" has odd
        /// length, so it splits into "AB" and "C", giving 0x4241 and 0x0043; "ABCD" gives 0x4241
        /// and 0x4443. A name longer than 18 characters writes more than the nine words that the
        /// empty-name branch clears and FetchModelName reads.
        /// </summary>
        public bool SetModeltoPLC(PLCInterface plcInterface, string modelname, string sAddress)
        {
            short[] shorts = new short[9];
            string strSend;
            string[] strSplited;

            // An empty name zeroes nine words one at a time, so a shorter name written next leaves
            // no characters of the old one behind.
            if (modelname == "")
            {
                int iStartAddr = int.Parse(sAddress.Substring(1));
                for (int i = 0; i < 9; i++)
                {
                    actUtlType.SetDevice("D" + iStartAddr.ToString("D4"), 0);
                    iStartAddr++;
                }
                return true;
            }

            strSend = modelname;
            if (strSend.Length % 2 == 0)
            {
                strSplited = new string[strSend.Length / 2];
                shorts = new short[strSplited.Length];

                for (int i = 0; i < strSend.Length / 2; i++)
                {
                    strSplited[i] = strSend.Substring(i * 2, 2);

                }

                for (int i = 0; i < strSplited.Length; i++)
                {
                    // BitConverter.ToInt16 reads the two bytes in machine byte order, which on
                    // little-endian Windows puts the first character in the low byte.
                    short iValue = BitConverter.ToInt16(Encoding.ASCII.GetBytes(strSplited[i]), 0);
                    shorts[i] = iValue;
                }
            }
            else
            { //Last value is 1 character
                strSplited = new string[strSend.Length / 2 + 1];
                shorts = new short[strSplited.Length];

                for (int i = 0; i < strSend.Length / 2 + 1; i++)
                {
                    // (Length-1)/2 two-character pieces come first. For length 5 that is 2, so the
                    // pieces are characters 0-1, 2-3 and then the single character at 4.
                    if (i < (strSend.Length - 1) / 2)
                        strSplited[i] = strSend.Substring(i * 2, 2);
                    else
                        strSplited[i] = strSend.Substring(i * 2, 1);
                }

                for (int i = 0; i < strSplited.Length; i++)
                {
                    if (i < strSplited.Length - 1)
                    {
                        short iValue = BitConverter.ToInt16(Encoding.ASCII.GetBytes(strSplited[i]), 0);
                        shorts[i] = iValue;
                    }
                    else
                    {
                        // The lone last character becomes a word whose high byte is zero.
                        char cValue = Convert.ToChar(strSplited[i].Substring(0, 1));
                        shorts[i] = (short)cValue;
                    }
                }
            }

            // Passing shorts[0] by reference hands the call the start of the array, and
            // shorts.Length sets how many words it writes.
            return WriteDeviceBlock2(sAddress, shorts.Length, ref shorts[0]);
        }
        /// <summary>
        /// Does nothing when the handler is off. Type and Class are compared exactly, case
        /// included, unlike the upper-cased check in Start. Together they pick both the MODELINFO
        /// block and the MODELID value: Main G uses MODELINFO[0] and ID 1, Main B uses MODELINFO[1]
        /// and ID 2, and Secondary uses MODELINFO[4] and ID 5. Each ID is one more than its block
        /// index, which is how FetchModelName finds the same block again. Other combinations write
        /// nothing, and only channel 0's devices are written.
        /// </summary>
        private void SetModelToHandler(string selected_model)
        {
            if (!config.UsePLC)
                return;
            
            BkLogger.Logger.Instance.Debug(modelInfo.Type + " " + modelInfo.Class);

            switch(modelInfo.Type)
            {
                case "Main":
                    if(modelInfo.Class == "G")
                    {
                        // 모델명 레지스터에 모델명 입력
                        SetModeltoPLC(plcInterfaceList[0], "", plcInterfaceList[0].MODELINFO[0]);
                        // The block is zeroed first and given 100 ms before the new name is
                        // written.
                        Thread.Sleep(100);
                        SetModeltoPLC(plcInterfaceList[0], selected_model, plcInterfaceList[0].MODELINFO[0]);
                        // 모델 종류 레지스터에 모델종류 설정
                        actUtlType.SetDevice(plcInterfaceList[0].MODELID, 1);                        
                        BkLogger.Logger.Instance.Debug(plcInterfaceList[0].MODELID + " set 1");
                    }
                    else if(modelInfo.Class == "B")
                    {
                        SetModeltoPLC(plcInterfaceList[0], "", plcInterfaceList[0].MODELINFO[1]);
                        Thread.Sleep(100);
                        SetModeltoPLC(plcInterfaceList[0], selected_model, plcInterfaceList[0].MODELINFO[1]);
                        // 모델 종류 레지스터에 모델종류 설정
                        actUtlType.SetDevice(plcInterfaceList[0].MODELID, 2);
                        BkLogger.Logger.Instance.Debug(plcInterfaceList[0].MODELID + " set 2");
                    }
                    break;
                case "Secondary" :
                    SetModeltoPLC(plcInterfaceList[0], "", plcInterfaceList[0].MODELINFO[4]);
                    Thread.Sleep(100);
                    SetModeltoPLC(plcInterfaceList[0], selected_model, plcInterfaceList[0].MODELINFO[4]);
                    // 모델 종류 레지스터에 모델종류 설정
                    actUtlType.SetDevice(plcInterfaceList[0].MODELID, 5);
                    BkLogger.Logger.Instance.Debug(plcInterfaceList[0].MODELID + " set 5");
                    break;               
            }         
        }

        /// <summary>
        /// Model selection needs a login and then SelectModelForm over modelTable. After OK, the
        /// selection is shown from modelInfo and mesData, a Secondary model switches all relays
        /// off, the model goes to the handler and the start button is enabled. This runs on the UI
        /// thread, so the 500 ms pause and the pauses inside SetModelToHandler hold the window.
        /// </summary>
        private void btnSelectModel_Click(object sender, RoutedEventArgs e)
        {           
            LoginForm loginForm = new LoginForm();
            
            if (loginForm.ShowDialog() == true)
            {
                SelectModelForm selectModelForm = new SelectModelForm(modelTable);
                if (selectModelForm.ShowDialog() == true)
                {
                    txtSelectedModel.Text = modelInfo.NAME;
                    txtLot.Text = mesData.LotNo;
                    txtPartNo.Text = mesData.PartNo;

                    if (modelInfo.Type.ToUpper() == "SECONDARY")
                    {
                        relayHandler.RelayAllOff();
                    }
                    SetModelToHandler(modelInfo.NAME);
                    Thread.Sleep(500);

                    DisplayText(modelInfo.NAME + " 이 선택되었습니다");
                    btnStart.IsEnabled = true;
                }
            }

        }
        /// <summary>
        /// All three selection boxes must be filled. With the handler on, the button only starts
        /// polling, and each cycle then begins when a channel's START rises. With it off, one cycle
        /// runs on a task using channel 0's interface, which Start touches only on PLC paths.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            if (txtLot.Text == "" || txtPartNo.Text == "" || txtSelectedModel.Text == "")
            {
                MessageBox.Show("생산 모델을 선택하세요.");
                return;
            }
            
            if (config.UsePLC)
            {
                if (!bPLCReading)
                    StartRead(plcInterfaceList);
                btnStart.IsEnabled = false;
            }
            else
            {
                Task.Factory.StartNew(() => Start(plcInterfaceList[0]));
            }
        }
        /// <summary>
        /// DirectoryInfo.Create also creates missing parent folders; an existing folder is left as
        /// it is. The method returns true in every case.
        /// </summary>
        private bool CreateDirectory(string dir)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(dir);
            if (dirInfo.Exists == false)
            {
                dirInfo.Create();
            }
            return true;
        }
        /// <summary>
        /// Runs one programming cycle off the UI thread: barcode from the PLC, CSV log,
        /// previous-process check, firmware download for the model type, result display, MES upload
        /// and finally the result to the handler. bOK carries pass/fail from step to step, and once
        /// it is false the steps that need it are skipped, but the result is still shown and, with
        /// the handler on, written to it. okCode 2 from CheckPreprocess means the board already
        /// passed, so the download is skipped and the run counts as OK. The outcome is reported
        /// through the label and WriteResult, not the return value.
        /// </summary>
        public bool Start(object obj)
        {
            string error = "";
            bool bOK = true;
            bool bDBExists = false;
            int okCode = 0;

            PLCInterface plcInterface = (PLCInterface)obj;

            SetLableBackground(lblResult, System.Windows.Media.Colors.Gainsboro, "");

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                btnStart.IsEnabled = false;
                progressbar.Visibility = Visibility.Visible;
            }));
            DisplayText("", false);

            stopwatch.Reset();
            stopwatch.Start();

            // PCB 바코드 읽어서 Barcode에 저장
            if (config.UsePLC)
            {
				Thread.Sleep(3000);
                DisplayText("PCB 바코드 읽는 중 .. ", true);
                bOK = FetchBarcode(plcInterface);
                if (bOK)
                {
                    DisplayText($"PCB 바코드 : {Barcode}");
                }
                else
                {
                    string errorMsg = "Barcode 읽기 실패 ";
                    DisplayText(errorMsg);
                    actUtlType.SetDevice(plcInterface.NG, 1);
                    actUtlType.SetDevice(plcInterface.COMPLETE, 1);
                }
            }

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                TimeSpan ts = stopwatch.Elapsed;
                // Minutes, seconds and hundredths: 65,430 ms elapsed shows as 01:05.43.
                string elapsedTime = String.Format("{0:00}:{1:00}.{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
                TimeElapsed.Content = "경과시간 : " + elapsedTime;
            }));

            // 로그 파일 만들기.
            CreateDirectory(System.Environment.CurrentDirectory + "\\Log\\");
            // The log file path is Log\Type Class\yyyyMM\dd\Barcode_HHmmss.csv under the working
            // directory, so a Main G model writes under Log\Main G. Each level is created if it is
            // missing, and the date parts and the time are each read from DateTime.Now separately.
            string dirPart1 = System.Environment.CurrentDirectory + "\\Log\\" + modelInfo.Type + " " + modelInfo.Class;
            CreateDirectory(dirPart1);
            string dirPart2 = dirPart1 + "\\" + DateTime.Now.ToString("yyyyMM");
            CreateDirectory(dirPart2);
            string dirPart3 = dirPart2 + "\\" + DateTime.Now.ToString("dd");
            CreateDirectory(dirPart3);

            string logFilename = dirPart3 + "\\" + Barcode + "_" + DateTime.Now.ToString("HHmmss") + ".csv";
            // The header row is written only when the run is still OK at this point; every later
            // row is appended to the same file.
            if (bOK)
            {
                using (StreamWriter writer = new StreamWriter(logFilename, true, Encoding.UTF8))
                {
                    string csvString = @"Date,PCB Barcode,Item,Result,Details";
                    writer.WriteLine(csvString);
                }
            }

            // The check runs only when db.xml reads successfully. Otherwise bOK is unchanged, no
            // row is logged, and bDBExists stays false, so no MES result is sent later.
            if(bOK && config.UseDB)
            { 
                if (ReadDBInfo())
                {
                    DisplayText("이전 공정 체크 중... ");
                    bDBExists = CheckPreprocess(ref error, ref okCode);
                    if (bDBExists)
                    {
                        // okCode keeps what CheckPreprocess set, so a board that already passed
                        // (2) skips the download below.
                        bOK = true;
                    }
                    else
                    {
                        DisplayText("이전공정 체크 실패 : " + error);
                        bOK = false;
                    }              
                    using (StreamWriter writer = new StreamWriter(logFilename, true, Encoding.UTF8))
                    {
                        // Row columns are the time, the barcode, the step name, True or False from
                        // bOK, and the error text, which is empty when the check passed.
                        string csvString = String.Format("{0},{1},{2},{3},{4}", DateTime.Now.ToString("HH:mm:ss"), Barcode, "이전 공정 체크", bOK, error);
                        writer.WriteLine(csvString);
                    }

                }
            }

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                TimeSpan ts = stopwatch.Elapsed;
                string elapsedTime = String.Format("경과시간 : {0:00}:{1:00}.{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
                TimeElapsed.Content = elapsedTime;
                BkLogger.Logger.Instance.Debug(elapsedTime);
            }));
            
            // 이미 수행된 상태면 스킵
            if (bOK && okCode != 2)
            {
                // Type is upper-cased here, so "main" and "MAIN" both match; any other type leaves
                // bOK as it was.
                switch (modelInfo.Type.ToUpper())
                {
                    case "MAIN":
                        bOK = StartMain(plcInterface, ref error);
                        break;
                    case "SECONDARY":
                        bOK = StartSecondary(plcInterface, ref error);
                        break;
                }
                using (StreamWriter writer = new StreamWriter(logFilename, true, Encoding.UTF8))
                {
                    string csvString = String.Format("{0},{1},{2},{3},{4}", DateTime.Now.ToString("HH:mm:ss"), Barcode, "펌웨어 다운로드", bOK, "");
                    writer.WriteLine(csvString);
                }
            }
            // error holds the last message set, such as the download tool's output or a failure
            // reason.
            DisplayText(error);

            // Only an OK run saves mesData through IncreaseSerial and uses ReportProgress to swap
            // the bar for the label.
            if (bOK)
            {
                IncreaseSerial();
                ReportProgress(100, true);
                SetLableBackground(lblResult, System.Windows.Media.Colors.MediumSeaGreen, "OK");
            }            
            else
            {
                SetLableBackground(lblResult, System.Windows.Media.Colors.Salmon, "NG");
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    lblResult.Visibility = Visibility.Visible;
                    progressbar.Visibility = Visibility.Hidden;
                }));
            }
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                TimeSpan ts = stopwatch.Elapsed;
                string elapsedTime = String.Format("경과시간 : {0:00}:{1:00}.{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
                TimeElapsed.Content = elapsedTime;
                Logger.Instance.Debug(elapsedTime);
            }));

            // The MES upload happens only when the previous-process check succeeded. It runs after
            // the label has been set, so a failed upload changes bOK for the handler result but
            // not the label already on screen.
            if (bDBExists && config.UseDB)
            {
                DisplayText("MES 로 결과 전송중...");
                bool b = SaveToDB(bOK, ref error);
                DisplayText("MES 결과 전송 " + b.ToString());
                if (!b) bOK = false;
            }

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                TimeSpan ts = stopwatch.Elapsed;
                string elapsedTime = String.Format("경과시간 : {0:00}:{1:00}.{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
                TimeElapsed.Content = elapsedTime;
                BkLogger.Logger.Instance.Debug(elapsedTime);
            }));

            // WriteResult comes after logging and the MES upload, so the handler sees COMPLETE
            // only when the PC side has finished.
            if (config.UsePLC)
            {
                WriteResult(plcInterface, bOK);
                DisplayText("핸들러에 결과 전송");
            }

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                TimeSpan ts = stopwatch.Elapsed;
                string elapsedTime = String.Format("경과시간 : {0:00}:{1:00}.{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
                TimeElapsed.Content = elapsedTime;
                BkLogger.Logger.Instance.Debug(elapsedTime);
            }));

            // With the handler on, the start button stays disabled because cycles come from START.
            if (!config.UsePLC)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    btnStart.IsEnabled = true;
                }));
            }
            return true;
        }
        /// <summary>
        /// Asks the first running t32mppc process to close its main window, then polls up to 5000
        /// times with a 1 ms sleep until no such process is left. Close then releases the Process
        /// object's handle without ending the process.
        /// </summary>
        public void CloseT32()
        {
            string cmdString = "t32mppc.exe";
            Process[] p = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(cmdString));
            if (p.Length > 0)
            {
                p[0].CloseMainWindow();
                for (int i = 0; i < 5000; i++)
                {
                    Process[] pArray = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(cmdString));
                    if (pArray.Length == 0)
                    {
                        BkLogger.Logger.Instance.Info("Killed " + Path.GetFileNameWithoutExtension(cmdString));
                        break;
                    }
                    Thread.Sleep(1);
                }
                p[0].Close();
            }

        }

        /// <summary>
        /// Runs the Main path: the relays and the t32mppc program are started first, then
        /// DownloadMain. Progress goes to 10 and 20 here and to 30 inside DownloadMain.
        /// </summary>
        public bool StartMain(PLCInterface plcInterface, ref string details)
        {
            // Relay channels 1 and 2 are switched on and given 2 s to settle before the debugger
            // starts. They are switched off again if the debugger fails to start, and after the
            // download, whatever the result.
            SetRelay(1, 1);
            SetRelay(2, 1);
            Thread.Sleep(2000);

            // On failure, RunT32's own message in details is replaced by a fixed text.
            if (!RunT32("C:\\T32\\bin\\windows64\\t32mppc.exe", ref details))
            {
                details = "Failed to execute Trace 32! ";
                SetRelay(1, 0);
                SetRelay(2, 0);
                return false;
            }

            ReportProgress(10);
            Thread.Sleep(1000);
            ReportProgress(20);
            DisplayText("F/W 다운로드를 시작합니다...");

            bool bRet = DownloadMain(ref details);

            Thread.Sleep(500);

            SetRelay(1, 0);
            SetRelay(2, 0);

            return bRet;
        }

        /// <summary>
        /// Checks that the model's binary and the remote tool exist, then runs the tool with the
        /// binary path in quotes. Success is judged only from its standard output: any occurrence
        /// of "download OK", in any letter case, passes. The whole output becomes details, which
        /// Start displays.
        /// </summary>
        private bool DownloadMain(ref string details)
        {
            bool bRet = false;

            ReportProgress(30);

            string binary = modelInfo.BinaryFile;
            BkLogger.Logger.Instance.Debug("binary : " + binary);

            if (!File.Exists(binary))
            {
                details = binary + " 을 찾을 수 없습니다.";
                return false;
            }

            if (!File.Exists(System.Environment.CurrentDirectory + "\\T32Remote.exe "))
            {
                details = "T32Remote.exe 파일을 찾을 수 없습니다.";
                return false;
            }

            string remoteCommand = System.Environment.CurrentDirectory + "\\T32Remote.exe ";
            string cmdResult = "";
            RunCmd(remoteCommand, "\"" + binary + "\"", ref cmdResult);
            details = cmdResult;
            if (cmdResult.IndexOf("download OK", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Force-ends every ping.exe through a cmd.exe shell, then stops the timer, so it acts once
        /// each time the timer is started. Elapsed runs on a pool thread.
        /// </summary>
        private void T32Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            string cmdResult = "";
            RunCmd("taskkill.exe /f /im ping.exe", ref cmdResult);
            t32Timer.Stop();
        }

        /// <summary>
        /// Switches every relay off and waits 500 ms, then makes a first call into
        /// cyclone_control_api inside a try. An exception there, for example when the native
        /// library cannot be loaded, fails the step with its message. Progress is then set to 10,
        /// and DownloadSecondary runs after 1 s.
        /// </summary>
        private bool StartSecondary(PLCInterface plcInterface, ref string details)
        {
            relayHandler.RelayAllOff();
            Thread.Sleep(500);

            try
            {
                unsafe { 
                    cyclone_control_api.enumerateAllPorts();
                    Logger.Instance.Info("cyclone SDK Dll version " + cyclone_control_api.version());
                }
            }
            catch (Exception ex)
            {
                details = "cyclone dll 찾을 수 없습니다. " + ex.Message;
                return false;
            }

            DisplayText("F/W 다운로드를 시작합니다...", true);
            ReportProgress(10);

            Thread.Sleep(1000);
            return DownloadSecondary(ref details);
        }
        /// <summary>
        /// Connects to the unit named USB1, where a handle of 0 means failure, starts image 1 and
        /// polls every millisecond until checkCycloneExecutionStatus returns 0. A zero error count
        /// then passes; otherwise the error code for image 1 is reported. The loop has no time
        /// limit, so it ends only when the status reaches 0. All connections are closed before
        /// returning, except when connecting failed.
        /// </summary>
        private bool DownloadSecondary(ref string error)
        {
            UInt32 deviceHandle = 0;
            
            bool done = false;

            deviceHandle = cyclone_control_api.connectToCyclone("USB1");
            if (deviceHandle == 0)
            {
                error = "Failed to open cyclone device!";
                return false;
            }

            // Image 1 is the image started here and the one whose error code is read on failure.
            cyclone_control_api.startImageExecution(deviceHandle, 1);

            DisplayText("Programming Image 1 ... ");

            done = false;
            bool r = false;
            int iterationCount = 0;
            int progress = 11;
            do
            {
                if (cyclone_control_api.checkCycloneExecutionStatus(deviceHandle) == 0)
                {
                    if (cyclone_control_api.getNumberOfErrors(deviceHandle) == 0)
                    {
                        // On success this message still goes back through the error parameter, and
                        // Start displays it.
                        error = "Programming was successful.";
                        r = true;

                    }
                    else
                    {
                        r = false;
                        error = "cyclone Error Code = " + Convert.ToString(cyclone_control_api.getErrorCode(deviceHandle, 1));
                    }
                    done = true;
                }

                // Progress starts at 11 and rises by one every fifth pass, so passes 0, 5 and 10
                // report 11, 12 and 13.
                if(iterationCount % 5 == 0)
                    ReportProgress(progress++);

                //Wait 1ms before checking if the programming has finished.
                Thread.Sleep(1);
                iterationCount++;
            } while (!done);

            cyclone_control_api.disconnectFromAllCyclones();

            return r;
        }
        /// <summary>
        /// OnOff 1 switches the channel on and any other value switches it off. The relay library's
        /// result is returned to the caller.
        /// </summary>
        private bool SetRelay(int Channel, int OnOff)
        {
            bool bRet;
            if (OnOff == 1)
            {
                bRet = relayHandler.RelayOn(Channel);
            }
            else
            {
                bRet = relayHandler.RelayOff(Channel);
            }
            return bRet;
        }
        /// <summary>
        /// If a process with the file's name is already running, nothing is started and true is
        /// returned. Otherwise the file must exist: it is started and then polled every 1 ms, for
        /// up to 100000 passes, until a t32mppc process appears, after which it waits another 500
        /// ms. The first check takes its name from path while the poll uses a fixed name, so the
        /// two agree for the t32mppc path that StartMain passes.
        /// </summary>
        private bool RunT32(string path, ref string error)
        {
            // Use ProcessStartInfo class
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)).Length > 0)
            {
                error = "t32 GUI is already running.";
                return true;
            }

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = path;
            if (File.Exists(startInfo.FileName))
            {
                Process.Start(startInfo);
                for (int i = 0; i < 100000; i++)
                {
                    if (Process.GetProcessesByName("t32mppc").Length > 0)
                    {
                        error = "started t32mppc";
                        // The extra 500 ms after the process appears comes before control returns
                        // to StartMain.
                        Thread.Sleep(500);
                        break;
                    }
                    Thread.Sleep(1);
                }
            }
            else
            {
                error = "t32mppc file is not exist.";
                return false;
            }

            return true;
        }
        /// <summary>
        /// Runs a program directly, with no window and all three streams redirected, which requires
        /// UseShellExecute false. resultValue receives only its standard output. The program and
        /// its arguments are first written to the console.
        /// </summary>
        private void RunCmd(string exe, string arg, ref string resultValue)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            Process pExec = new Process();

            Console.WriteLine(exe);
            Console.WriteLine(arg);

            startInfo.FileName = exe;
            startInfo.Arguments = arg;
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            pExec.StartInfo = startInfo;
            pExec.Start();

            resultValue = "";

            // Standard output is read to the end before WaitForExit. Waiting first could stall
            // once the output pipe buffer fills. Standard error is drained in the background and
            // discarded, so a full error pipe cannot stall the tool either.
            pExec.BeginErrorReadLine();
            resultValue = pExec.StandardOutput.ReadToEnd();

            pExec.WaitForExit();
        }
        /// <summary>
        /// Runs one command line through cmd.exe: the command is written to its standard input, and
        /// closing that input lets cmd exit once the command finishes. resultValue receives cmd's
        /// standard output, read to the end before waiting for exit. The command is logged after it
        /// completes.
        /// </summary>
        private void RunCmd(string cmd, ref string resultValue)
        {
            ProcessStartInfo pro = new ProcessStartInfo();
            Process pExec = new Process();

            pro.FileName = "cmd.exe";
            pro.CreateNoWindow = true;
            pro.UseShellExecute = false;

            pro.RedirectStandardInput = true;
            pro.RedirectStandardOutput = true;
            pro.RedirectStandardError = true;

            pExec.StartInfo = pro;
            pExec.Start();

            resultValue = "";

            pExec.StandardInput.WriteLine(cmd);
            pExec.StandardInput.Close();

            resultValue = pExec.StandardOutput.ReadToEnd();

            pExec.WaitForExit();
            BkLogger.Logger.Instance.Info(cmd);
        }
        /// <summary>
        /// Queries the stored procedure about this barcode before programming. The JSON argument
        /// holds the barcode, a fixed machine code, the software version without dots (1.2.3
        /// becomes 123), the car, M or S from Type, and Class, and it goes in as one parameter
        /// after a literal first argument. The first row decides: column 0 "OK" allows the board,
        /// and column 1 sets okCode to 1 when empty, 2 for pass and 3 for fail, in any letter case;
        /// any other text leaves okCode as it was passed in. Otherwise column 1 holds the reason.
        /// </summary>
        private bool CheckPreprocess(ref string errorMsg, ref int okCode)
        {
            bool bRet = false;
            // SQL Server on port 1433 with the login and database name read from db.xml.
            string connectionString = $"server = {dbConf.IP},1433; uid = {dbConf.UserID}; pwd = {dbConf.Pwd}; database = {dbConf.DBName}";
            SqlConnection conn = new SqlConnection();
            conn.ConnectionString = connectionString;
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to open DB!";
                BkLogger.Logger.Instance.Error("DB connecting error : " + dbConf.IP + " / " + dbConf.DBName);
                return false;
            }

            if (conn.State == ConnectionState.Open)
            {
                string carType="";
                // A type other than Main or Secondary sends an empty car_type.
                if(modelInfo.Type == "Main")
                {
                    carType = "M";
                }
                else if(modelInfo.Type == "Secondary")
                {
                    carType = "S";
                }
                string fwVersion = modelInfo.SwVersion.Replace(".", "");
                string query = "EXEC SP_SMD_IF_PCB_CHECK_SUNROOF '10', @param1";
                string jsonParam = "{\"barcode_no\":\"" + Barcode + "\"";
                jsonParam += ", \"machine_code\":\"EGAM-SUN1-010\"";
                jsonParam += ",\"fw_version\":\"" + fwVersion + "\"";
                jsonParam += ", \"car_kind\":\"" + modelInfo.Car + "\"";
                jsonParam += ", \"car_type\":\"" + carType + "\"";                
                jsonParam += ", \"gubun\":\"" + modelInfo.Class + "\"}";
                BkLogger.Logger.Instance.Debug(query + " : " + jsonParam);
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = query;
                cmd.Parameters.AddWithValue("@param1", jsonParam);
                
                try
                {
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        // Only the first row is read, and no row at all counts as a failure.
                        if (rdr.Read())
                        {
                            string resultMsg = rdr.GetString(0);
                            if (resultMsg.Equals("OK"))
                            {
                                string collectedVerMsg = rdr.GetString(1);
                                DisplayText("작업 이력 : " + collectedVerMsg, true);
                                if (collectedVerMsg == "")
                                {
                                    okCode = 1;
                                }
                                else if (collectedVerMsg.ToLower() == "pass")
                                {
                                    okCode = 2;
                                }
                                else if (collectedVerMsg.ToLower() == "fail")
                                {
                                    okCode = 3;
                                }
                                bRet = true;
                            }
                            else
                            {
                                resultMsg = rdr.GetString(1);
                                errorMsg = "이전 공정 체크 NG : " + resultMsg;

                                bRet = false;
                            }
                        }
                        else
                        {
                            errorMsg = "There is no *** Result matching the ***!";
                            bRet = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure while executing or reading ends here, including a NULL column
                    // read with GetString; the connection is closed after either path.
                    errorMsg = "Failed to get *** Result!";
                    BkLogger.Logger.Instance.Error("DB execute error : " + cmd.CommandText + " : " + e.Message);
                    bRet = false;
                }
                conn.Close();
            }

            return bRet;
        }

        /// <summary>
        /// Opens its own connection, maps the result to Y or N, and inserts one row through
        /// InsertDb; the return says whether the row was stored. errorMsg carries InsertDb's
        /// message back to Start, and a failed insert is also logged here.
        /// </summary>
        public bool SaveToDB(bool result, ref string errorMsg)
        {
            bool bRet = false;
            string rst;
            string connectionString = $"server = {dbConf.IP},1433; uid = {dbConf.UserID}; pwd = {dbConf.Pwd}; database = {dbConf.DBName}";
            SqlConnection conn = new SqlConnection();
            conn.ConnectionString = connectionString;
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to open DB!";
                BkLogger.Logger.Instance.Error("DB connecting error : " + dbConf.IP + " / " + dbConf.DBName);
                return false;
            }
            if (conn.State == ConnectionState.Open)
            {
                if (result) rst = "Y";
                else rst = "N";
                BkLogger.Logger.Instance.Debug("insert data ... ");
                if (!InsertDb(conn, rst, ref errorMsg))
                {
                    BkLogger.Logger.Instance.Error(errorMsg);
                }
                else
                {
                    bRet = true;
                }
                conn.Close();               
            }
            return bRet;
        }
        /// <summary>
        /// Inserts one result row with twelve named parameters. Empty or null plant, work-center
        /// and machine codes are replaced by defaults stored back into mesData, so a later
        /// SaveSMDData writes them to the file. Versions lose their dots as in CheckPreprocess.
        /// </summary>
        private bool InsertDb(SqlConnection sqlConnection, string smdResult, ref string errorMsg)
        {
            bool bRet = false;

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = sqlConnection;
            cmd.CommandText = "insert into SMD_INTERFACE_SUNROOF_FW(plant_code,work_center_code, work_date, barcode_no,machine_code, item_code, RESULT_YN,sw_ver, hw_ver, car_kind, car_type, gubun) "
                          + " values (@param1,@param2,@param3, @param4, @param5, @param6, @param7, @param8, @param9,@param10, @param11, @param12)";            

            if (mesData.PlantCode == null || mesData.PlantCode == "")
                mesData.PlantCode = "1000";
         
            if (mesData.workCenterCode == null || mesData.workCenterCode == "")
                mesData.workCenterCode = "1000";

            if (mesData.machineCode == null || mesData.machineCode == "")
                mesData.machineCode = "EGAM-SUN1-010";

            // The en-US culture keeps the digits and calendar fixed, giving a 14-digit string of
            // year, month, day, hour, minute and second.
            string workDateStr = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.CreateSpecificCulture("en-US"));

            cmd.Parameters.AddWithValue("@param1", mesData.PlantCode);
            cmd.Parameters.AddWithValue("@param2", mesData.workCenterCode);
            cmd.Parameters.AddWithValue("@param3", workDateStr);
            cmd.Parameters.AddWithValue("@param4", Barcode);
            cmd.Parameters.AddWithValue("@param5", mesData.machineCode);
            cmd.Parameters.AddWithValue("@param6", mesData.PartNo);            
            cmd.Parameters.AddWithValue("@param7", smdResult);
            cmd.Parameters.AddWithValue("@param8", modelInfo.SwVersion.Replace(".", ""));
            cmd.Parameters.AddWithValue("@param9", modelInfo.HwVersion.Replace(".", ""));
            cmd.Parameters.AddWithValue("@param10", modelInfo.Car);
            cmd.Parameters.AddWithValue("@param11", modelInfo.Type);
            cmd.Parameters.AddWithValue("@param12", modelInfo.Class);

            BkLogger.Logger.Instance.Debug("@param1 : " + mesData.PlantCode);
            BkLogger.Logger.Instance.Debug("@param2 : " + mesData.workCenterCode);
            BkLogger.Logger.Instance.Debug("@param3 : " + workDateStr);
            BkLogger.Logger.Instance.Debug("@param4 : " + Barcode);
            BkLogger.Logger.Instance.Debug("@param5 : " + mesData.machineCode);
            BkLogger.Logger.Instance.Debug("@param6 : " + mesData.PartNo);
            BkLogger.Logger.Instance.Debug("@param7 : " + smdResult);
            BkLogger.Logger.Instance.Debug("@param8 : " + modelInfo.SwVersion.Replace(".", ""));
            BkLogger.Logger.Instance.Debug("@param9 : " + modelInfo.HwVersion.Replace(".", ""));
            BkLogger.Logger.Instance.Debug("@param10 : " + modelInfo.Car);
            BkLogger.Logger.Instance.Debug("@param11 : " + modelInfo.Type);
            BkLogger.Logger.Instance.Debug("@param12 : " + modelInfo.Class);

            try
            {
                // Success needs exactly one affected row. Otherwise the same command runs up to
                // three more times, reopening the connection first if it is no longer open, and
                // the failure is shown only after the fourth miss. An exception at any attempt
                // goes straight to the catch with bRet false.
                int res = cmd.ExecuteNonQuery();
                if (res == 1)
                {
                    bRet = true;
                    BkLogger.Logger.Instance.Info("DB에 저장 성공");
                }
                else
                {
                    BkLogger.Logger.Instance.Warn("execute returned " + res);
                    BkLogger.Logger.Instance.Info("DB 저장 재시도 ...1");
                    if (cmd.Connection.State != ConnectionState.Open)
                    {
                        BkLogger.Logger.Instance.Info("DB를 재연결합니다.");
                        sqlConnection.Open();
                    }
                    res = cmd.ExecuteNonQuery();
                    BkLogger.Logger.Instance.Info("DB 저장 재시도 결과 : " + res);
                    if (res == 1)
                    {
                        bRet = true;
                    }
                    else
                    {
                        BkLogger.Logger.Instance.Info("DB 저장 재시도 ...2");
                        BkLogger.Logger.Instance.Warn("execute returned " + res);
                        if (cmd.Connection.State != ConnectionState.Open)
                        {
                            BkLogger.Logger.Instance.Info("DB를 재연결합니다.");
                            sqlConnection.Open();
                        }
                        res = cmd.ExecuteNonQuery();
                        BkLogger.Logger.Instance.Info("DB 저장 재시도 결과 : " + res);
                        if (res == 1)
                        {
                            bRet = true;
                        }
                        else
                        {
                            BkLogger.Logger.Instance.Info("DB 저장 재시도 ...3");
                            BkLogger.Logger.Instance.Warn("execute returned " + res);
                            if (cmd.Connection.State != ConnectionState.Open)
                            {
                                BkLogger.Logger.Instance.Info("DB를 재연결합니다.");
                                sqlConnection.Open();
                            }
                            res = cmd.ExecuteNonQuery();
                            BkLogger.Logger.Instance.Info("DB 저장 재시도 결과 : " + res);
                            if (res == 1)
                            {
                                bRet = true;
                            }
                            else
                            {
                                DisplayText("D/B Uploading is failed!");
                                bRet = false;
                            }
                        }
                    }
                }


            }
            catch (Exception e)
            {
                errorMsg = "Failed to get data from DB. \r\nPlease check DB table or fields. " + e.Message;
                BkLogger.Logger.Instance.Error("DB execute error : " + cmd.CommandText);

            }


            return bRet;
        }
        private bool UpdateDb(SqlConnection sqlConnection, string ScannedQR, string qrScanResult, string markingResult, string error_code, ref string errorMsg)
        {
            return false;
        }
        /// <summary>
        /// Only saves mesData to MESDataFile; Start calls it once per OK run.
        /// </summary>
        private void IncreaseSerial()
        {
            SaveSMDData();
        }

        /// <summary>
        /// Reads db.xml on every call, so edits take effect on the next run. The /DBInfo root must
        /// have Addr, User and Pwd, and DBName falls back to a fixed name when it is absent. A
        /// missing file, root or required element, or a load error, returns false and leaves dbConf
        /// as it was.
        /// </summary>
        public bool ReadDBInfo()
        {
            if (File.Exists(dbInfoFile))
            {
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.Load(dbInfoFile);

                    XmlNode root = xmlDoc.SelectSingleNode("/DBInfo");
                    if (root != null)
                    {
                        if( root["Addr"] == null || root["User"] == null || root["Pwd"] == null)
                        {
                            return false;
                        }
                        dbConf.IP = root["Addr"].InnerText;
                        dbConf.UserID = root["User"].InnerText;
                        dbConf.Pwd = root["Pwd"].InnerText;
                        dbConf.DBName = ((root["DBName"] == null) ? "relink":root["DBName"].InnerText);

                        return true;
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Error("MainWindow:ReadDBInfo : " + e.Message + " ---" + dbInfoFile);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Overwrites MESDataFile with mesData serialized as XML; a failure is only logged as a
        /// warning.
        /// </summary>
        public void SaveSMDData()
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(MESDataFile))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(MESData));
                    serializer.Serialize(writer, mesData);
                }
            }
            catch (Exception e)
            {
                string msg = "Failed to save MESData.";
                BkLogger.Logger.Instance.Warn(msg + e.Message);
            }
        }
        /// <summary>
        /// Replaces mesData with the file's contents. On a missing file or a read error, the
        /// current mesData is kept and false is returned with a message in error.
        /// </summary>
        public bool ReadMESData(ref string error)
        {
            if (File.Exists(MESDataFile))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(MESDataFile))
                    {
                        XmlSerializer deserializer = new XmlSerializer(typeof(MESData));
                        mesData = (MESData)deserializer.Deserialize(reader);

                    }
                }
                catch (Exception e)
                {
                    error = "Failed to read MESData.";
                    BkLogger.Logger.Instance.Warn(error + e.Message);
                    return false;
                }
            }
            else
            {
                error = "MESData file could not be found!";
                BkLogger.Logger.Instance.Warn(error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the deserialized Config, or null with a message in error when the file is
        /// missing or unreadable. Window_ContentRendered exits on null, while SetConfig_Click keeps
        /// the config already in memory.
        /// </summary>
        public Config ReadConfig(ref string error)
        {
            Config _config = null;

            if (File.Exists(ConfigFile))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(ConfigFile))
                    {
                        XmlSerializer deserializer = new XmlSerializer(typeof(Config));
                        _config = (Config)deserializer.Deserialize(reader);

                    }
                }
                catch (Exception e)
                {
                    error = "Failed to read config.";
                    BkLogger.Logger.Instance.Warn(error + e.Message);
                    return _config;
                }
            }
            else
            {
                error = "Config file could not be found!";
                BkLogger.Logger.Instance.Warn(error);
                return _config;
            }
            return _config;
        }
        /// <summary>
        /// The file name carries config.PCName, so config must be loaded first; PCName "A" reads
        /// Config\PLCInterfaceA.xml. Each PLCInterface element under Root fills the next slot of
        /// plcInterfaceList, with SEL1 to SEL8 and MODELINFO1 to MODELINFO8 going to indices 0 to
        /// 7. A missing element makes InnerText throw on null, which is caught and reported as a
        /// bad interface file.
        /// </summary>
        public bool ReadPLCInterface(ref string error)
        {
            string PLCInterfaceFilename = System.Environment.CurrentDirectory + "\\Config\\PLCInterface" + config.PCName + ".xml";
            
            if (File.Exists(PLCInterfaceFilename))
            {
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.Load(PLCInterfaceFilename);

                    XmlNodeList nodeList = xmlDoc.SelectSingleNode("/Root").SelectNodes("PLCInterface");
                    int i = 0;
                    foreach (XmlNode node in nodeList)
                    {
                        plcInterfaceList[i] = new PLCInterface();
                        plcInterfaceList[i].MODELID = node["MODELID"].InnerText;
                        plcInterfaceList[i].START = node["START"].InnerText;
                        plcInterfaceList[i].DONE = node["DONE"].InnerText;
                        plcInterfaceList[i].BARCODE = node["BARCODE"].InnerText;
                        plcInterfaceList[i].READY = node["READY"].InnerText;
                        plcInterfaceList[i].COMPLETE = node["COMPLETE"].InnerText;
                        plcInterfaceList[i].OK = node["OK"].InnerText;
                        plcInterfaceList[i].NG = node["NG"].InnerText;
                        for(int m = 0; m < 8; m++)
                        {
                            plcInterfaceList[i].SEL[m] = node["SEL"+(m+1).ToString()].InnerText;
                            plcInterfaceList[i].MODELINFO[m] = node["MODELINFO"+(m+1).ToString()].InnerText;
                        }
                        i++;
                    }
                }
                catch (Exception e)
                {
                    error = "PLC Interface 를 확인하십시오.";
                    BkLogger.Logger.Instance.Warn(e.Message);
                    return false;
                }
            }
            else
            {
                error = "PLC Interface 설정 파일이 없습니다.";
                BkLogger.Logger.Instance.Warn(error + " : " + PLCInterfaceFilename);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the file from scratch, so only the elements listed here survive a save, and a
        /// Config property not written here disappears from Config.xml. UsePLC comes from the
        /// checkbox rather than from config. The element names must match what XmlSerializer
        /// expects when ReadConfig loads the file back.
        /// </summary>
        public void SaveConfig()
        {
            var xDoc = new XDocument();
            var root = new XElement("Config");
            root.Add(new XElement("PCName", config.PCName));
            
            root.Add(new XElement("PSPort", config.PSPort));
            root.Add(new XElement("PSBaudrate", config.PSBaudrate));

            root.Add(new XElement("RelayPort", config.RelayPort));

            root.Add(new XElement("UseDB", config.UseDB));

            root.Add(new XElement("T32Timeout", config.T32Timeout));
            root.Add(new XElement("UsePLC", cmbUseHandler.IsChecked));

            xDoc.Add(root);
            xDoc.Save(ConfigFile);
        }

        private void cmbUseHandler_Click(object sender, RoutedEventArgs e)
        {
            // Turning the handler on reads the device map and opens the PLC through InitPLC, which
            // disables manual start and begins polling. Turning it off stops polling and closes
            // the PLC connection.
            if (cmbUseHandler.IsChecked == true)
            {
                string error = "";
                if (ReadPLCInterface(ref error))
                    InitPLC();
                else
                    MessageBox.Show(error);
            }
            else
            {
                PLCClose();
                Thread.Sleep(500);
                btnStart.IsEnabled = true;
            }
            // The cast relies on the checkbox being two-state, so IsChecked is never null; the
            // choice is saved to Config.xml at once.
            config.UsePLC = (bool)cmbUseHandler.IsChecked;
            SaveConfig();
        }
        /// <summary>
        /// Stops polling and closes the PLC and relay board, ignoring any exception, so SaveConfig
        /// still runs and writes the current handler setting.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                PLCClose();
                relayHandler.CloseDevice(0);
            }
            catch (Exception ex) { }

            SaveConfig();
        }
        /// <summary>
        /// While maximized, an 8-pixel border is used and the restore button replaces the maximize
        /// button; otherwise there is no border and the buttons swap back.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                MainWindowBorder.BorderThickness = new System.Windows.Thickness(8);
                RestoreButton.Visibility = Visibility.Visible;
                MaximizeButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                MainWindowBorder.BorderThickness = new System.Windows.Thickness(0);
                RestoreButton.Visibility = Visibility.Collapsed;
                MaximizeButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The window commands are always enabled; the four handlers below pass them to
        /// SystemCommands.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_Minimize(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.SystemCommands.MinimizeWindow(this);
        }

        private void CommandBinding_Maximize(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.SystemCommands.MaximizeWindow(this);
        }

        private void CommandBinding_Restore(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.SystemCommands.RestoreWindow(this);
        }

        private void CommandBinding_Close(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.SystemCommands.CloseWindow(this);
        }
    }
}
