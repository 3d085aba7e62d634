/*
 * Holds one queued XPS document for the converter window: its full path, the file name shown in
 * the list, and its conversion status. Each setter raises PropertyChanged so bound views update,
 * and Status also announces StatusString, whose resource text is derived from the status.
 */
using System.ComponentModel;
using System.IO;


namespace XpsToImage
{
    public class DocItem : INotifyPropertyChanged
    {
        string      _fileName;
        string      _pathFileName;
        DocStatus   _status;

        /// <summary>
        /// A new item always starts as Waiting. The fields are set directly, so no change events
        /// fire here. The file name is taken from the path, so a path ending in "a.xps" gives
        /// "a.xps".
        /// </summary>
        public DocItem(string pathFileName)
        {
            _pathFileName = pathFileName;
            _fileName = Path.GetFileName(pathFileName);
            _status = DocStatus.Waiting;
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; this.OnPropertyChanged("FileName"); }
        }
     
        public string PathFileName
        {
            // Setting PathFileName does not update FileName, and setting FileName does not update
            // PathFileName.
            get { return _pathFileName; }
            set { _pathFileName = value; this.OnPropertyChanged("PathFileName"); }
        }

        public DocStatus Status
        {
            get { return _status; }
            set 
            { 
                _status = value; 
                this.OnPropertyChanged("Status");
                // StatusString has no setter of its own and is computed from _status, so it must
                // be announced here or bound text would keep the old status.
                this.OnPropertyChanged("StatusString");
            }
        }
        
        public string StatusString
        {
            get 
            {
                if (_status == DocStatus.Completed)
                {
                    return ResourceXpsImage.StatusCompleted;
                }
                else if (_status == DocStatus.Waiting)
                {
                    return ResourceXpsImage.StatusWaiting;
                }
                else if (_status == DocStatus.InProcess)
                {
                    return ResourceXpsImage.StatusInProcess;
                }
                else if (_status == DocStatus.Error)
                {
                    return ResourceXpsImage.StatusError;
                }
                else
                {
                    // Any other status, including Stopped, is shown with the waiting text.
                    return ResourceXpsImage.StatusWaiting;
                }
            }
        }


        #region INotifyPropertyChanged Members

        protected void OnPropertyChanged(string propertyName)
        {
            // The event is null while nothing is subscribed, so the check skips raising it.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

    }
}
