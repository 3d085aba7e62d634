/*
 * Drives the main window that queues XPS files and converts them to images on a background thread,
 * and can also watch a hot folder for new files. Documents enter _docList in two ways: from the
 * add-files dialog, or from the hot-folder thread, which first moves each file into a Backup
 * subfolder. The convert button starts ConversionThread. That thread keeps taking the next waiting
 * document, passes it to the converter and records its status. The converter's events feed Current
 * and Total and read _bStopConversion. While auto converting is on, a one-second timer refreshes
 * the list and starts a run whenever none is active. Settings are written to XML beside the
 * executable on close and read back in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading;

using System.Reflection;
using System.IO;

using System.ComponentModel;              //used for ProgressChangedEventHandler...


namespace XpsToImage
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>

    public partial class Window1 : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Items stay in the list after conversion, and their Status marks progress.
        /// GetAWaitingDocument relies on this to pick the next one. Adding, removing and looking up
        /// items lock this list, because the UI, conversion and hot-folder threads all touch it.
        /// </summary>
        List<DocItem>               _docList = new List<DocItem>();

        /// <summary>
        /// Replaced by a new thread on each conversion run.
        /// </summary>
        Thread                      JobThread=null;

        /// <summary>
        /// Set by the stop button and cleared at the start of each run. The worker reads it after
        /// each document, and StopChanged reads it to answer the converter.
        /// </summary>
        bool                        _bStopConversion=false;

        /// <summary>
        /// Progress position and range reported by the converter. Both are reset to 0 of 100 when a
        /// run ends.
        /// </summary>
        int                         _current=0;
        int                         _total = 0;

        bool                        _isBusy = false;            //JobThread is running or not

        /// <summary>
        /// Fires every second only while auto converting is enabled. It is created disabled.
        /// </summary>
        DispatcherTimer             _TimerClock;


        /// <summary>
        /// The default save folder is set and created before LoadSettings runs, so a saved path
        /// replaces it. When no settings file exists, the default remains.
        /// </summary>
        public Window1()
        {
            this.InitializeComponent();

            //Make sure the directory exists
            string path = @"c:\temp";

            textBoxSaveFolder.Text = path;


            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            progressBarConvert.Value = 0;
            // Total 100 with Current 0 shows an empty progress range before any run.
            Total = 100;
            Current = 0;

            _TimerClock = new System.Windows.Threading.DispatcherTimer();
            _TimerClock.Interval = new System.TimeSpan(0,0,1);
            _TimerClock.IsEnabled = false;
            _TimerClock.Tick += OnTimedEvent;

            LoadSettings();

            this.Closing += Window1_Closing;
            
            //prompt register dialog
            CheckRegInfo();
        }


        void Windows_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void Window1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Settings are saved on every close, including through the quit button, which calls
            // Close.
            SaveSettings();
        }

        private void  CheckRegInfo()
        {
            // A registered user has the buy button disabled and hidden; otherwise only the demo
            // dialog is shown.
            if (TUPRegCode.IsUserRegistered())
            {
                this.buttonBuyReg.IsEnabled = false;
                this.buttonBuyReg.Visibility = Visibility.Hidden;

            }
            else
            {
                WindowShowDemo win2 = new WindowShowDemo();
                win2.ShowDialog(); 
            }




        }

        /// <summary>
        /// Returns the live list itself, not a copy, and takes no lock.
        /// </summary>
        public List<DocItem> DocList { get { return _docList; } }

        public int Current
        { 
            get { return _current; }
            set 
            {
                _current = value; 
                this.OnPropertyChanged("Current"); 
            }
        }

        public int Total
        {
            get { return _total; }
            set { _total = value; this.OnPropertyChanged("Total"); }
        }

   
        public bool EnableWhenBusy { get { return _isBusy; } }
        public bool EnableWhenNotBusy { get { return !_isBusy; } }
        
        /// <summary>
        /// IsBusy has only a setter, so readers use _isBusy or the two derived properties. Setting
        /// true makes EnableWhenBusy true and EnableWhenNotBusy false, and both are announced so
        /// bound controls swap their enabled state.
        /// </summary>
        public bool IsBusy
        {
            set 
            { 
                _isBusy = value;
                this.OnPropertyChanged("EnableWhenBusy"); 
                this.OnPropertyChanged("EnableWhenNotBusy"); 
            }
        }

        private void NavigateToGarteRio(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.xpsimage.example");
        }

        private void buttonBuyReg_Click(object sender, RoutedEventArgs e)
        {
            WindowRegister  regWnd = new WindowRegister();

            regWnd.Owner = this;
            regWnd.ShowDialog();
        }

        private void buttonQuit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonAddFiles_Click(object sender, RoutedEventArgs e)
        {
            // Several files can be picked at once. The same path may be added more than once,
            // giving separate items.
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

            dlg.Filter = "Xps Documents (*.xps)|*.xps";

            dlg.FilterIndex = 1;

            dlg.Multiselect = true;

            System.Windows.Forms.DialogResult  result = dlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                foreach (string pathFile in dlg.FileNames)
                {
                    //add xps file path to list view
                    lock (_docList)
                    {
                        _docList.Add( new DocItem(pathFile) );
                    }
                }
            }

            // The list view is refreshed by hand because List<T> raises no change notifications.
            // This runs even when the dialog is cancelled.
            listViewXpsFiles.Items.Refresh();

        }

        /// <summary>
        /// Nothing happens when no item is selected.
        /// </summary>
        private void buttonRemoveFiles_Click(object sender, RoutedEventArgs e)
        {
           int n = listViewXpsFiles.SelectedItems.Count;
           
           if (n == 0)
           {
               return;
           }

            foreach (DocItem item in listViewXpsFiles.SelectedItems)
            {
                //remove the item
                lock (_docList)
                {
                    // DocItem does not override Equals, so Remove matches the exact selected
                    // object.
                    _docList.Remove(item);
                }
            }

            listViewXpsFiles.Items.Refresh();
        }

        private void buttonBrowserSaveFolder_Click(object sender, RoutedEventArgs e)
        {
             System.Windows.Forms.FolderBrowserDialog    dlg = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog opens at the current folder, and cancelling keeps the text unchanged.
            dlg.SelectedPath = textBoxSaveFolder.Text;
           
            System.Windows.Forms.DialogResult  result = dlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                textBoxSaveFolder.Text = dlg.SelectedPath;
            }

            
        }

        private void checkBoxEnableAutoConverting_Checked(object sender, RoutedEventArgs e)
        {
            // The handler reads IsChecked rather than assuming a check, so the unchecked state
            // stops the watcher and the timer.
            if (checkBoxEnableAutoConverting.IsChecked == true)
            {
                string folder = textBoxAutoConvertingFolder.Text;

                // A missing folder is refused: the box is unchecked again and nothing is started.
                if (!Directory.Exists(folder))
                {
                    MessageBox.Show(ResourceXpsImage.AutoFolderInvalid);
                    checkBoxEnableAutoConverting.IsChecked = false;
                    return;
                }

                StartHotfolderThread();
                StartTimer();
                
            }
            else
            {
                EndHotfolderThread();
                EndTimer();
            }

        }

        private void buttonBrowserAutoConverting_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog    dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = textBoxAutoConvertingFolder.Text;
           
            System.Windows.Forms.DialogResult  result = dlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                textBoxAutoConvertingFolder.Text = dlg.SelectedPath;
            }
        }

        private void buttonStopConversion_Click(object sender, RoutedEventArgs e)
        {
            // Only a flag is set. The worker finishes the current document, marks it, and leaves
            // its loop.
            _bStopConversion = true;
        }


        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage carries the current position for ProgressUpdate, and TotalChanged
            // reuses the same field for the total.
            this.Current = e.ProgressPercentage;
        }

        private void TotalChanged(object sender, ProgressChangedEventArgs e)
        {
            this.Total = e.ProgressPercentage;
        }

        private void StopChanged(object sender, CancelEventArgs e)
        {
            // Answers the converter's StopConversion query by setting Cancel whenever stop has
            // been pressed.
            e.Cancel = _bStopConversion;
        }

        private EldeZa.ImageFormat       GetImageFormatSelection()
        {
            // Jpeg is the result when no format button is checked.
            EldeZa.ImageFormat   imageFormat = EldeZa.ImageFormat.Jpeg;

            if (radioButtonJpeg.IsChecked == true)
            {
                imageFormat = EldeZa.ImageFormat.Jpeg;
            }
            else if (radioButtonPng.IsChecked == true)
            {
                imageFormat = EldeZa.ImageFormat.Png;
            }
            else if (radioButtonGif.IsChecked == true)
            {
                imageFormat = EldeZa.ImageFormat.Gif;
            }

            return imageFormat;

        }

        private EldeZa.ImageQuality       GetImageQualitySelection()
        {
            // Normal is the result when no quality button is checked.
            EldeZa.ImageQuality   quality = EldeZa.ImageQuality.Normal;

            if (radioButtonQualityLow.IsChecked == true)
            {
                quality = EldeZa.ImageQuality.Low;
            }
            else if (radioButtonQualityNormal.IsChecked == true)
            {
                quality = EldeZa.ImageQuality.Normal;
            }
            else if (radioButtonQualityGood.IsChecked == true)
            {
                quality = EldeZa.ImageQuality.Good;
            }
            else if (radioButtonQualitySuper.IsChecked == true)
            {
                quality = EldeZa.ImageQuality.Super;
            }
            
            return quality;

        }


        private void buttonConvertToImage_Click(object sender, RoutedEventArgs e)
        {
            // Both the button and the timer call this, so a run already in progress makes any
            // further call do nothing.
            if (_isBusy)
            {
                return ;
            }


            string      saveToPath = textBoxSaveFolder.Text;
            
            if (!System.IO.Directory.Exists(saveToPath))
            {
                System.Windows.Forms.MessageBox.Show(ResourceXpsImage.SaveToPathDoesNotExist);
                return ;
            }

            // The selections are read here on the UI thread and handed over in workParams, so the
            // whole run uses fixed values.
            EldeZa.ImageFormat       imageFormat = GetImageFormatSelection();
            EldeZa.ImageQuality      imageQuality = GetImageQualitySelection();

           
            ParameterizedThreadStart    job = new ParameterizedThreadStart(this.ConversionThread);
            JobThread = new Thread(job);

            // The apartment state can only be set before Start.
            JobThread.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the process alive after the window closes.
            // Below-normal priority gives the UI precedence.
            JobThread.IsBackground = true;
            JobThread.Priority = ThreadPriority.BelowNormal;

            workParams work = new workParams(saveToPath, imageFormat, imageQuality);

      
            // The stop flag is cleared and IsBusy set before Start, so a timer tick arriving now
            // sees the run as busy and does not start a second one.
            _bStopConversion = false;
            IsBusy = true;
       
            JobThread.Start(work);

        }

        /// <summary>
        /// Returns the first item in list order that is Waiting or Error, so failed items are
        /// retried by the next run; Completed and Stopped items, and those that failed in this
        /// run, are skipped. Null means the queue is empty.
        /// </summary>
        private DocItem GetAWaitingDocument(List<DocItem> failedItems)
        {
            lock (_docList)
            {
                foreach (DocItem item in _docList)
                {
                    if ((item.Status == DocStatus.Waiting   || 
                        item.Status == DocStatus.Error     ) && !failedItems.Contains(item))
                    {
                        return item;
                    }
                }
            }

            return null;

        }

        /// <summary>
        /// failedItems is new for each run, so a document that throws is tried at most once per
        /// run. For example, with A in Error and B Waiting: A is tried first; if it fails again it
        /// joins failedItems, so the next lookup returns B, and the lookup after that returns null,
        /// ending the loop. Because every lookup rescans the list, files added by the hot folder
        /// during a run are also picked up.
        /// </summary>
        private void ConversionThread(object e)
        {
            workParams work = e as workParams;

            string              saveToPath = work._saveToPath;
            EldeZa.ImageFormat       imageFormat = work._imageFormat;
            EldeZa.ImageQuality      imageQuality = work._imageQuality;
            
            // A new converter and new handler subscriptions are created for each run.
            EldeZa.XpsConverter      converter = new EldeZa.XpsConverter();

            converter.ProgressUpdate += ProgressChanged;
            converter.TotalUpdate += TotalChanged;
            converter.StopConversion += StopChanged;

            List<DocItem> failedItems = new List<DocItem>();
            DocItem item;
            while ( (item = GetAWaitingDocument(failedItems)) != null)
            {
                string  pathFile = item.PathFileName;

                lock (item)
                {
                    item.Status = DocStatus.InProcess;
                }

                try
                {
                    converter.SaveXpsPageToBitmap(pathFile,saveToPath,imageFormat,imageQuality);
                }
                catch (Exception)
                {
                    // The exception is swallowed. The item is only recorded, so the status code
                    // below marks it Error and the loop goes on.
                    failedItems.Add(item);
                }

                lock (item)
                {
                    // A document that ended with Stop pressed is marked Stopped, not Completed,
                    // and the loop then ends. One the converter failed on is marked Error.
                    if (failedItems.Contains(item))
                    {
                        item.Status = DocStatus.Error;
                    }
                    else if (_bStopConversion)
                    {
                        item.Status = DocStatus.Stopped;
                    }
                    else
                    {
                        item.Status = DocStatus.Completed;
                    }
                }

                if (_bStopConversion)
                {
                    break;
                }
            }

            // Clearing busy here lets the timer start the next run, and the progress returns to 0
            // of 100.
            IsBusy = false;
            Total = 100;
            Current = 0;
        }

        #region INotifyPropertyChanged Members

        protected void OnPropertyChanged(string propertyName)
        {
            // The event is null while nothing is subscribed, so the check skips raising it.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        Thread HotfolderThread  = null;

        /// <summary>
        /// The watched folder is read from the text box on the UI thread and passed in as the
        /// thread argument. Its Backup subfolder is created before the thread starts.
        /// </summary>
        void StartHotfolderThread()
        {
            ParameterizedThreadStart job = new ParameterizedThreadStart(this.MoniteringHotfolder);
            HotfolderThread = new Thread(job);

            HotfolderThread.SetApartmentState(ApartmentState.STA);
            HotfolderThread.IsBackground = true;

            string pathHotFolder = textBoxAutoConvertingFolder.Text;
            string pathBackup = Path.Combine(pathHotFolder, "Backup");

            if (!Directory.Exists(pathBackup))
            {
                Directory.CreateDirectory(pathBackup);
            }

            HotfolderThread.Start(pathHotFolder);
        }

        void EndHotfolderThread()
        {
            // The watcher loop never returns by itself, so it is ended here. The field still holds
            // the old thread afterwards.
            if (HotfolderThread != null)
            {
               HotfolderThread.Abort();
                
            }
 
        }

        void StartTimer()
        {
            _TimerClock.Start();
        }

        void EndTimer()
        {
            _TimerClock.Stop();
        }

        void MoniteringHotfolder(object pathParams)
        {
            string  pathFolder = pathParams as string;


            // Backup lies inside the watched folder, but GetFiles without a search option does not
            // look into subfolders, so moved files are not found again.
            string pathBackup = Path.Combine(pathFolder, "Backup");

            while (true)
            {
                string[]    pathFiles = new string[0];
                // A hot folder that is removed or renamed while watched gives no files until it
                // is back.
                try
                {
                    pathFiles = Directory.GetFiles(pathFolder, "*.xps");
                }
                catch (IOException)
                {
                }

                foreach (string pathFile in pathFiles)
                {
                    string  backupPathFile = Path.Combine(pathBackup, Path.GetFileName(pathFile));
                    // A file with the same name already in Backup is deleted first, since
                    // File.Move fails when the target exists. A file still being copied in, or
                    // whose backup is in use, stays in the folder for the next pass.
                    try
                    {
                        if (File.Exists(backupPathFile))
                        {
                            File.Delete(backupPathFile);
                        }

                        File.Move(pathFile, backupPathFile);
                    }
                    catch (IOException)
                    {
                        continue;
                    }

                    lock (_docList)
                    {
                        // The queued item points at the moved copy in Backup, so conversion reads
                        // the file from there.
                        _docList.Add( new DocItem(backupPathFile) );
                    }
                }

                //sleep 4 second, then monitor HotFolder again
                Thread.Sleep(4000);
            }
        }

        void OnTimedEvent(object source, EventArgs e)
        {
            // The refresh happens on every tick, even during a run, so status changes made by the
            // worker appear in the list.
            listViewXpsFiles.Items.Refresh();

            if (_isBusy)
            {
                return ;
            }

            // Starts a run through the button handler, which still checks the save folder itself.
            buttonConvertToImage_Click(this,new RoutedEventArgs());
        }

        string GetUISettingFileName()
        {
            // The settings file lies beside the entry assembly, not in a per-user folder.
            string exeFile = Assembly.GetEntryAssembly().Location;
            string folder = Path.GetDirectoryName(exeFile);
                
            string uiFile = Path.Combine(folder, "uiSettings.xml");

            return uiFile;
        }

        void SaveSettings()
        {
            System.Xml.XmlDocument  doc = new System.Xml.XmlDocument();

            //create the "XML declaration"
            doc.AppendChild(doc.CreateXmlDeclaration("1.0","utf-8","yes"));

            //add settings
            System.Xml.XmlElement            elemSettings = doc.CreateElement("Settings");
            System.Xml.XmlAttribute          attr ;
            
            attr = doc.CreateAttribute("ImageFormat");
            // Enum names are stored with ToString, so LoadSettings can read them back with
            // Enum.Parse.
            attr.Value = GetImageFormatSelection().ToString();
            elemSettings.Attributes.Append(attr);

            attr = doc.CreateAttribute("ImageQuality");
            attr.Value = GetImageQualitySelection().ToString();
            elemSettings.Attributes.Append(attr);

            attr = doc.CreateAttribute("SaveToPath");
            attr.Value = textBoxSaveFolder.Text;
            elemSettings.Attributes.Append(attr);

            attr = doc.CreateAttribute("bAutoConverting");
            // A checked or unchecked box is written as "True" or "False", which Boolean.Parse
            // reads back.
            attr.Value = checkBoxEnableAutoConverting.IsChecked.ToString();
            elemSettings.Attributes.Append(attr);
            
            attr = doc.CreateAttribute("AutoConvertingFolder");
            attr.Value = textBoxAutoConvertingFolder.Text;
            elemSettings.Attributes.Append(attr);

            doc.AppendChild(elemSettings);

            string uiFile = GetUISettingFileName();

            // A folder the user may not write to, such as a protected program folder, keeps no
            // settings rather than failing the close.
            try
            {
                doc.Save(uiFile);
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        void LoadSettings()
        {
            string uiFile = GetUISettingFileName();

            // When no settings file exists, every control keeps its constructor default.
            if (!File.Exists(uiFile))
            {
                return ;
            }

            //Load   
            System.Xml.XmlDocument  doc = new System.Xml.XmlDocument();
            // With no resolver, loading fetches no external resources that the file refers to.
            doc.XmlResolver = null;
            doc.Load(uiFile);

            
            System.Xml.XmlElement   elemSettings = doc.DocumentElement;

            if (elemSettings != null)
            {
                if (elemSettings.HasAttribute("ImageFormat"))
                {
                    EldeZa.ImageFormat   imageFormat = (EldeZa.ImageFormat)Enum.Parse(typeof(EldeZa.ImageFormat), elemSettings.GetAttribute("ImageFormat"));
                    
                    if (imageFormat == EldeZa.ImageFormat.Jpeg)
                    {
                        radioButtonJpeg.IsChecked = true;
                    }
                    else if (imageFormat == EldeZa.ImageFormat.Gif)
                    {
                        radioButtonGif.IsChecked = true;
                    }
                    else if (imageFormat == EldeZa.ImageFormat.Png)
                    {
                        radioButtonPng.IsChecked = true;
                    }
                }
                
                if (elemSettings.HasAttribute("ImageQuality"))
                {
                    EldeZa.ImageQuality   imageQuality = (EldeZa.ImageQuality)Enum.Parse(typeof(EldeZa.ImageQuality), elemSettings.GetAttribute("ImageQuality"));
                    
                    if (imageQuality == EldeZa.ImageQuality.Low)
                    {
                        radioButtonQualityLow.IsChecked = true;
                    }
                    else if (imageQuality == EldeZa.ImageQuality.Normal)
                    {
                        radioButtonQualityNormal.IsChecked = true;
                    }
                    else if (imageQuality == EldeZa.ImageQuality.Good)
                    {
                        radioButtonQualityGood.IsChecked = true;
                    }
                    else if (imageQuality == EldeZa.ImageQuality.Super)
                    {
                        radioButtonQualitySuper.IsChecked = true;
                    }
                }
                
                if (elemSettings.HasAttribute("SaveToPath"))
                {
                    textBoxSaveFolder.Text = elemSettings.GetAttribute("SaveToPath");
                }

                // The folder is restored before the check box, so anything reacting to the check
                // box already sees the restored folder.
                if (elemSettings.HasAttribute("AutoConvertingFolder"))
                {
                    textBoxAutoConvertingFolder.Text = elemSettings.GetAttribute("AutoConvertingFolder");
                }

                if (elemSettings.HasAttribute("bAutoConverting"))
                {
                    checkBoxEnableAutoConverting.IsChecked = Boolean.Parse( elemSettings.GetAttribute("bAutoConverting"));
                }

            }//if (elemSettings != null)
        }
    }
    

    /// <summary>
    /// Carries the save folder, format and quality to the worker as one object, because
    /// ParameterizedThreadStart accepts a single argument.
    /// </summary>
    class workParams 
    {
        public EldeZa.ImageFormat        _imageFormat;
        public string                       _saveToPath = "";
        public EldeZa.ImageQuality       _imageQuality = EldeZa.ImageQuality.Normal;
      
        public workParams(string saveToPath, EldeZa.ImageFormat imageFormat, EldeZa.ImageQuality imageQuality)
        {
            _saveToPath = saveToPath;
            _imageFormat = imageFormat;
            _imageQuality = imageQuality;
        } 
       
    }
}
